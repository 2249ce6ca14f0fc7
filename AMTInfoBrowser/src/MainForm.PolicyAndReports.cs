/*
 * Builds and applies the Circuit Breaker network-filter policy that the main form sends to a
 * selected AMT machine, and handles the remaining tree, menu and tab actions. The port lists and
 * ranges parsed by boSetBlockLimitedServices are kept in the public iDrop*, iAllow* and
 * ObjDropRange fields. GetPolicy later reads those fields together with the radio buttons and
 * check boxes and turns them into filter handles on the machine. Each other handler takes the
 * AmtSystem from the selected tree node's Tag. NVRAM failures are treated as lost communication
 * and routed through ErrorDisconnection, which disconnects the machine and resets the form.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Security.Principal;
using System.Reflection.Emit;

using System.Deployment.Application;
using System.Deployment.Internal;

using Microsoft.Win32;

using ManageabilityStack;
using ManageabilityControls;
using MeshInterface;
using MeshCommon;

namespace AMT_Info_Browser
{
    /// <summary>
    /// This class represents the Main Form of the application
    /// </summary>
    public partial class MainForm : System.Windows.Forms.Form
    {
        #region Constants

        /// <summary>
        /// Report headers passed to ISDUUtils.PrintAssetsAndPolicy; the choice of header matches
        /// which of assets and policies the menu item asks for.
        /// </summary>
        private const string ASSETS_SUMM_HEADER = "ASSETS SUMMARY FOR AMT MACHINES CONNECTED: \n\n";
        private const string POLICIES_SUMM_HEADER = "POLICIES SUMMARY FOR AMT MACHINES CONNECTED: \n\n";
        private const string ASSETS_AND_POLICIES_SUMM_HEADER = "ASSETS AND POLICIES SUMMARY FOR AMT MACHINES CONNECTED: \n\n";

        #endregion Constants

        #region private data members

        /// <summary>
        /// Used as the caption of the error message box shown by ErrorDisconnection.
        /// </summary>
        private string Title;
        private System.Windows.Forms.TabControl mainTabControl;
        private System.Windows.Forms.TreeView mainTreeView;
        private System.Windows.Forms.Button connectButton;
        private System.Windows.Forms.ListView discoveryListView;
        private System.Windows.Forms.SaveFileDialog saveFileDialog;
        private System.Windows.Forms.ContextMenuStrip discoveryContextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem exportDataToolStripMenuItem;
        private System.Windows.Forms.CheckBox Nopingcheck;
        private System.Windows.Forms.CheckBox Antispoofingcheck;
        private System.Windows.Forms.RadioButton Nointernetradio;
        private System.Windows.Forms.RadioButton Blockservicesradio;
        private System.Windows.Forms.Button Selectservicesbutton;
        private System.Windows.Forms.RadioButton Imageradio;
        private System.Windows.Forms.Button btnImageSelect;
        private System.Windows.Forms.OpenFileDialog ofdBootImage;
        private System.Windows.Forms.ToolStripMenuItem connectToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem disconnectToolStripMenuItem1;
        private System.Windows.Forms.Button Allowselectservicesbutton;
        private System.Windows.Forms.RadioButton Allowservicesradio;
        private System.Windows.Forms.ToolStripMenuItem removeComputerToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem addComputerToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem editPolicyToolStripMenuItem;
        private System.Windows.Forms.Button writeNvramButton;
        private System.Windows.Forms.PrintDialog mainPrintDialog;
        #endregion //private data members

        #region public data members

        /// <summary>
        /// Tree roots compared by reference in the menu handlers: rootNode gets only the
        /// add-computer item, and rootNode2 routes disconnect to the mesh login handler.
        /// </summary>
        public System.Windows.Forms.TreeNode rootNode;
        public System.Windows.Forms.TreeNode rootNode2;
        /// <summary>
        /// Copied unchanged into PolicyName of every policy GetPolicy builds.
        /// </summary>
        private string strPolicyName;

        /// <summary>
        /// Single ports and port ranges for the block-services and allow-services policies.
        /// boSetBlockLimitedServices writes the iDrop* fields and ObjDropRange in place, so those
        /// arrays must already be large enough for every entry. The counts say how many leading
        /// slots are valid.
        /// </summary>
        public int[] iDropFilters;
        public int iDropFilterCount;
        public int iDropRange;
        public DropRange[] ObjDropRange;
        public int iAllowRange;
        public int[] iAllowFilters;
        public int iAllowFilterCount;

        #endregion

        /// <summary>
        /// Builds a Circuit Breaker policy for one machine from the current form controls, creating
        /// each filter on the machine as it goes and storing the returned handles. It returns null
        /// when nothing would be enforced: no service mode is chosen, or allow-services has no
        /// ports or ranges, and both anti-spoofing and no-ping are unchecked. The handle array is
        /// sized by a counting pass before a filling pass. Both passes must apply the same rules,
        /// or the index runs past the array or leaves empty slots.
        /// </summary>
        public CircuitBreakerPolicyType GetPolicy(AmtSystem computer)
        {
            CircuitBreakerPolicyType pt = new CircuitBreakerPolicyType();
            pt.AntiSpoofingFilter = new CircuitBreakerAntiSpoofingFilterType();
            // The anti-spoofing filter always exists; the check box decides whether matches are
            // counted and raise events.
            if (Antispoofingcheck.Checked == false)
            {
                ((CircuitBreakerAntiSpoofingFilterType)pt.AntiSpoofingFilter).ActionCount = false;
                ((CircuitBreakerAntiSpoofingFilterType)pt.AntiSpoofingFilter).ActionEventOnMatch = false;
            }
            else
            {
                ((CircuitBreakerAntiSpoofingFilterType)pt.AntiSpoofingFilter).ActionCount = true;
                ((CircuitBreakerAntiSpoofingFilterType)pt.AntiSpoofingFilter).ActionEventOnMatch = true;
            }
            // Default receive and transmit filters start with counting, dropping and events all
            // off. Only the no-internet and allow-services branches later turn on dropping for
            // outgoing traffic.
            pt.DefaultRXFilter = new CircuitBreakerDefaultFilterType();
            ((CircuitBreakerAntiSpoofingFilterType)pt.DefaultRXFilter).ActionCount = false;
            ((CircuitBreakerDefaultFilterType)pt.DefaultRXFilter).ActionDrop = false;
            ((CircuitBreakerAntiSpoofingFilterType)pt.DefaultRXFilter).ActionEventOnMatch = false;
            pt.DefaultTXFilter = new CircuitBreakerDefaultFilterType();
            ((CircuitBreakerAntiSpoofingFilterType)pt.DefaultTXFilter).ActionCount = false;
            ((CircuitBreakerDefaultFilterType)pt.DefaultTXFilter).ActionDrop = false;
            ((CircuitBreakerAntiSpoofingFilterType)pt.DefaultTXFilter).ActionEventOnMatch = false;

            pt.PolicyName = strPolicyName;
            // Precedence is fixed at 1 for every policy built here.
            pt.PolicyPrecedence = 1;
            
            uint nFilters = 0;
            
            // No-internet mode drops all outgoing traffic by default and creates exactly three
            // permitting filters. The first is either the no-ping or the allow-ping filter,
            // depending on the check box.
            if (Nointernetradio.Checked == true)
            {
                ((CircuitBreakerAntiSpoofingFilterType)pt.DefaultTXFilter).ActionCount = true;
                ((CircuitBreakerDefaultFilterType)pt.DefaultTXFilter).ActionDrop = true;

                // Must equal the number of handles assigned below: slots 0, 1 and 2.
                nFilters += 3;
                pt.FilterCreationHandles = new uint[nFilters];

                if (Nopingcheck.Checked == true)
                    pt.FilterCreationHandles[0] = computer.CircuitBreaker.CircuitBreakerCreateFilter(ISDUUtils.GetNoPingFilter(computer));
                else
                    pt.FilterCreationHandles[0] = computer.CircuitBreaker.CircuitBreakerCreateFilter(ISDUUtils.GetAllowPingFilter(computer));

                pt.FilterCreationHandles[1] = computer.CircuitBreaker.CircuitBreakerCreateFilter(ISDUUtils.GetAllowARP());

                pt.FilterCreationHandles[2] = computer.CircuitBreaker.CircuitBreakerCreateFilter(ISDUUtils.GetFilterToAllowAllTCPPorts(computer));
            }
            else if (Blockservicesradio.Checked == true)
            {
                // Block-services mode keeps the default filters passing traffic and adds one drop
                // filter per entry. Counting example: no-ping checked, ports 80 and 3389, and one
                // range give 1 + 1 + 2 + 1 = 5 handles.
                if (Nopingcheck.Checked == true)
                {
                    nFilters++;
                }

                for (int i = 0; i < iDropFilterCount; i++)
                {
                    // Ports 80, 443, 25, 21 and 110 get only a TCP filter. Any other port gets
                    // both a TCP and a UDP filter, which is why this branch adds 2.
                    if (iDropFilters[i] == 80 || iDropFilters[i] == 443 || iDropFilters[i] == 25 || iDropFilters[i] == 21 || iDropFilters[i] == 110)
                    {
                        nFilters++;
                    }                    
                    else
                        nFilters += 2;
                    
                }
                // Each range becomes one TCP drop filter covering min to max.
                nFilters += Convert.ToUInt32(iDropRange);

                pt.FilterCreationHandles = new uint[nFilters];
                int Filterindex = 0;

                // When no-ping is on, its filter takes slot 0 and the port filters start at slot
                // 1; otherwise they start at 0.
                if (Nopingcheck.Checked == true)
                {
                    pt.FilterCreationHandles[0] = computer.CircuitBreaker.CircuitBreakerCreateFilter(ISDUUtils.GetNoPingFilter(computer));
                    Filterindex = 1;
                }
         
                for (int i = 0; i < iDropFilterCount; i++)
                {
                   if (iDropFilters[i] == 80 || iDropFilters[i] == 443 || iDropFilters[i] == 25 || iDropFilters[i] == 21 || iDropFilters[i] == 110)
                    {
                        pt.FilterCreationHandles[Filterindex] = computer.CircuitBreaker.CircuitBreakerCreateFilter(ISDUUtils.GetFilterToDropPortOnTCP(computer, iDropFilters[i]));
                        Filterindex++;
                    }
                    else
                    {
                        pt.FilterCreationHandles[Filterindex] = computer.CircuitBreaker.CircuitBreakerCreateFilter(ISDUUtils.GetFilterToDropPortOnTCP(computer, iDropFilters[i]));
                    
                        Filterindex++;
                        pt.FilterCreationHandles[Filterindex] = computer.CircuitBreaker.CircuitBreakerCreateFilter(ISDUUtils.GetFilterToDropPortOnUDP(computer, iDropFilters[i]));
                        Filterindex++;
                    }                    
                }
                for (int i = 0; i < iDropRange; i++)
                {
                    pt.FilterCreationHandles[Filterindex] = computer.CircuitBreaker.CircuitBreakerCreateFilter(ISDUUtils.GetFilterToDropPortOnTCP(computer, ObjDropRange[i].min, ObjDropRange[i].max));
                    Filterindex++;
                }
               
            }
            else if (Allowservicesradio.Checked == true)
            {
                // Allow-services mode drops outgoing traffic by default, so nine fixed filters
                // always come first. They allow ping or not, ARP, and the listed ports: 53 on TCP,
                // 137 to 139 on TCP and UDP, 445 on TCP, 53 on UDP, and 67 to 68 on TCP and UDP.
                // User entries follow. Example: ports 443 and 8080 with no range give 9 + 1 + 2 =
                // 12 handles.
                if (iAllowFilterCount > 0 || iAllowRange>0)
                {
                    ((CircuitBreakerAntiSpoofingFilterType)pt.DefaultTXFilter).ActionCount = true;
                    ((CircuitBreakerDefaultFilterType)pt.DefaultTXFilter).ActionDrop = true;

                    nFilters += 9;
                    
                    for (int i = 0; i < iAllowFilterCount; i++)
                    {
                        // Same TCP-only rule for 80, 443, 25, 21 and 110 as in block mode; other
                        // ports take two slots.
                        if (iAllowFilters[i] == 80 || iAllowFilters[i] == 443 || iAllowFilters[i] == 25 || iAllowFilters[i] == 21 || iAllowFilters[i] == 110)
                        {
                            nFilters++;
                        }
                        else
                            nFilters += 2;

                    }
                    nFilters += Convert.ToUInt32(iAllowRange);

                    pt.FilterCreationHandles = new uint[nFilters];

                    if (Nopingcheck.Checked == true)
                        pt.FilterCreationHandles[0] = computer.CircuitBreaker.CircuitBreakerCreateFilter(ISDUUtils.GetNoPingFilter(computer));
                    else
                        pt.FilterCreationHandles[0] = computer.CircuitBreaker.CircuitBreakerCreateFilter(ISDUUtils.GetAllowPingFilter(computer));

                    pt.FilterCreationHandles[1] = computer.CircuitBreaker.CircuitBreakerCreateFilter(ISDUUtils.GetAllowARP());

                    pt.FilterCreationHandles[2] = computer.CircuitBreaker.CircuitBreakerCreateFilter(ISDUUtils.GetFilterToAllowPortOnTCP(computer, 53));

                    pt.FilterCreationHandles[3] = computer.CircuitBreaker.CircuitBreakerCreateFilter(ISDUUtils.GetFilterToAllowPortOnTCP(computer, 137, 139));

                    pt.FilterCreationHandles[4] = computer.CircuitBreaker.CircuitBreakerCreateFilter(ISDUUtils.GetFilterToAllowPortOnUDP(computer, 137, 139));

                    pt.FilterCreationHandles[5] = computer.CircuitBreaker.CircuitBreakerCreateFilter(ISDUUtils.GetFilterToAllowPortOnTCP(computer, 445));

                    pt.FilterCreationHandles[6] = computer.CircuitBreaker.CircuitBreakerCreateFilter(ISDUUtils.GetFilterToAllowPortOnUDP(computer,53));

                    pt.FilterCreationHandles[7] = computer.CircuitBreaker.CircuitBreakerCreateFilter(ISDUUtils.GetFilterToAllowPortOnTCP(computer, 67,68));

                    pt.FilterCreationHandles[8] = computer.CircuitBreaker.CircuitBreakerCreateFilter(ISDUUtils.GetFilterToAllowPortOnUDP(computer, 67, 68));
                    
                    // User allow filters start right after the nine fixed slots 0 to 8.
                    int Filterindex = 9;

                    for (int i = 0; i < iAllowFilterCount; i++)
                    {
                        if (iAllowFilters[i] == 80 || iAllowFilters[i] == 443 || iAllowFilters[i] == 25 || iAllowFilters[i] == 21 || iAllowFilters[i] == 110)
                        {
                            pt.FilterCreationHandles[Filterindex] = computer.CircuitBreaker.CircuitBreakerCreateFilter(ISDUUtils.GetFilterToAllowPortOnTCP(computer, iAllowFilters[i]));
                            Filterindex++;
                        }
                        else
                        {
                            pt.FilterCreationHandles[Filterindex] = computer.CircuitBreaker.CircuitBreakerCreateFilter(ISDUUtils.GetFilterToAllowPortOnTCP(computer, iAllowFilters[i]));

                            Filterindex++;
                            pt.FilterCreationHandles[Filterindex] = computer.CircuitBreaker.CircuitBreakerCreateFilter(ISDUUtils.GetFilterToAllowPortOnUDP(computer, iAllowFilters[i]));
                            Filterindex++;
                        }
                    }
                    // Loops over iAllowRange entries but reads the bounds from ObjDropRange, the
                    // array boSetBlockLimitedServices fills.
                    for (int i = 0; i < iAllowRange; i++)
                    {
                        pt.FilterCreationHandles[Filterindex] = computer.CircuitBreaker.CircuitBreakerCreateFilter(ISDUUtils.GetFilterToAllowPortOnTCP(computer, ObjDropRange[i].min, ObjDropRange[i].max));
                        Filterindex++;
                    }
                }
                else
                {
                    // Allow-services with no ports or ranges falls back to the same handling as
                    // when no service mode is chosen.
                    if (Antispoofingcheck.Checked == false && Nopingcheck.Checked == false)
                        return null;
                    else
                    {
                        // When only anti-spoofing is checked, no filter handles are assigned, and
                        // the policy carries just the anti-spoofing and default filter settings.
                        if (Nopingcheck.Checked == true)
                        {
                            pt.FilterCreationHandles = new uint[1];
                            pt.FilterCreationHandles[0] = computer.CircuitBreaker.CircuitBreakerCreateFilter(ISDUUtils.GetNoPingFilter(computer));
                        }
                        
                    }
                }
            }
            else
            {
                // No service radio button checked: the policy is only worth building if
                // anti-spoofing or no-ping is on.
                if (Antispoofingcheck.Checked == false && Nopingcheck.Checked == false)
                    return null;
                else
                {
                    if (Nopingcheck.Checked == true)
                    {
                        pt.FilterCreationHandles = new uint[1];
                        pt.FilterCreationHandles[0] = computer.CircuitBreaker.CircuitBreakerCreateFilter(ISDUUtils.GetNoPingFilter(computer));
                    }
                }
            }
            return pt;

        }

        private void contentsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Opens the compiled help file by relative name, so it resolves against the process
            // working directory.
            Help.ShowHelp(this, "Intel® System Defense Utility.chm");
        }
        /// <summary>
        /// Parses the dialog's comma-separated port text into the drop fields, then applies the
        /// policy through applyPolicyButton_Click. Each entry is a single port such as "80" or a
        /// range such as "9000-8000". A reversed range is stored swapped, here as min 8000 and max
        /// 9000. When boAllow is false, any port or range bound equal to 53, 67 or 68 aborts the
        /// parse and returns false. The count being built is reset and the policy is not applied. A
        /// null string clears both counts and still applies.
        /// </summary>
        public bool boSetBlockLimitedServices(AMTServiceOptions serviceOptions, bool boAllow)
        {
            string s1 = serviceOptions.strDropPorts;
            if (s1 != null)
            {
                // Both allow and block mode write into iDropFilters, iDropFilterCount, iDropRange
                // and ObjDropRange.
                string[] s2 = s1.Split(',');
                iDropFilterCount = 0;
                iDropRange = 0;
                foreach (string s3 in s2)
                {
                    string[] s4 = s3.Split('-');
                    // Empty entries, such as the one produced by a trailing comma, are skipped. A
                    // non-numeric start throws out of the method, because this conversion sits
                    // outside the try block.
                    if (s4[0] != null && s4[0].Length > 0)
                    {
                        int iStart = Convert.ToInt32(s4[0].ToString());


                        if ((boAllow == false) && ((iStart == 53)||(iStart == 67)||(iStart == 68)))
                        {
                            iDropRange = 0;
                            return false;
                        }

                        // An entry without a '-' has only one element, so reading s4[1] throws
                        // IndexOutOfRangeException. The catch then records the entry as a single
                        // port. A non-numeric end after a '-' also ends up in the catch.
                        try
                        {
                            if (s4[1] != null)
                            {
                                int iEnd = Convert.ToInt32(s4[1].ToString());

                                if ((boAllow == false) && ((iEnd == 53) || (iEnd == 67) || (iEnd == 68)))
                                {
                                    iDropRange = 0;
                                    return false;
                                }
                                if (iStart <= iEnd)
                                {
                                    ObjDropRange[iDropRange].min = iStart;
                                    ObjDropRange[iDropRange].max = iEnd;
                                }
                                else
                                {
                                    ObjDropRange[iDropRange].min = iEnd;
                                    ObjDropRange[iDropRange].max = iStart;
                                }
                                iDropRange++;
                            }
                        }
                        catch
                        {
                            if (s4[0].Length != 0)
                            {
                                // Single-port path: the port is stored first and then checked, so
                                // a rejected port leaves its value in the array while the count is
                                // reset to zero.
                                iDropFilters[iDropFilterCount] = Convert.ToInt32(s4[0]);

                                if ((boAllow == false) && ((iDropFilters[iDropFilterCount] == 53) || (iDropFilters[iDropFilterCount] == 67) || (iDropFilters[iDropFilterCount] == 68)))
                                {
                                    iDropFilterCount = 0;
                                    return false;
                                }

                                iDropFilterCount++;
                            }
                        }
                    }
                }
            }
            else
                iDropFilterCount = iDropRange = 0;

            // Called with null sender and arguments, so that handler must not rely on them.
            applyPolicyButton_Click(null, null);
            return true;

        }

        /// <summary>
        /// Opens the service-options dialog in block mode, passing the current drop port array,
        /// count and range count. Any exception from the dialog is reported through the crash
        /// reporter and shown to the user instead of propagating.
        /// </summary>
        private void SelectDesiredAcess_Click(object sender, EventArgs e)
        {
            if (mainTreeView.SelectedNode == null)
                return;
            AmtSystem temp = (AmtSystem)mainTreeView.SelectedNode.Tag;
            AMTServiceOptions op = new AMTServiceOptions(this, temp, iDropFilters, iDropFilterCount, iDropRange, true);

            try
            {
                System.Windows.Forms.DialogResult result = op.ShowDialog(this);
            }
            catch (Exception exception)
            {
                ManageabilityControls.AutoUpdate.ReportCrash(Application.ProductName, exception.ToString());
                MessageBox.Show(exception.ToString(), Properties.Resources.Filtercreationfailmsg);
            }            
        }

        /// <summary>
        /// The block-services port selector is only usable while its radio button is selected.
        /// </summary>
        private void CheckLimitedServices_CheckedChanged(object sender, EventArgs e)
        {
            if (Blockservicesradio.Checked == true)
            {
                Selectservicesbutton.Enabled = true;
            }
            else
                Selectservicesbutton.Enabled = false;
        }

        /// <summary>
        /// Lets the user pick a boot image and records it for the selected machine. Filter index 2
        /// is the floppy entry and otherwise the CD entry, and the extension must match the chosen
        /// filter. Picking one kind clears the other registry value, so only one redirect path is
        /// stored. The machine's UserOptions Tag records which reboot image to use. Reads
        /// SelectedNode without a null check.
        /// </summary>
        private void btnImageSelect_Click(object sender, EventArgs e)
        {
            ofdBootImage.Filter = "CD Images (*.iso)|*.iso|Floppy Images (*.img)|*.img";
            AmtSystem computer = (AmtSystem)mainTreeView.SelectedNode.Tag;
            if (ofdBootImage.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    FileInfo fi = new FileInfo(ofdBootImage.FileName);
                    if (!fi.Exists)
                    {
                        MessageBox.Show(Properties.Resources.Redirectfilemsg);
                    }
                    else
                    {
                        if (ofdBootImage.FilterIndex == 2)
                        {
                            if (ofdBootImage.FileName.ToLower().EndsWith("img"))
                            {
                                Application.UserAppDataRegistry.SetValue("FloppyRedirect", ofdBootImage.FileName);
                                Application.UserAppDataRegistry.SetValue("CdromRedirect", "");
                                ((ISDUUtils.UserOptions)computer.Tag).ImageOptions = ISDUUtils.AmtImageReboot.RebootWithFloppyImage;
                            }
                            else
                                MessageBox.Show(Properties.Resources.Floppyimgmsg);
                        }
                        else
                        {
                            if (ofdBootImage.FileName.ToLower().EndsWith("iso"))
                            {
                                Application.UserAppDataRegistry.SetValue("CdromRedirect", ofdBootImage.FileName);
                                Application.UserAppDataRegistry.SetValue("FloppyRedirect", "");
                                ((ISDUUtils.UserOptions)computer.Tag).ImageOptions = ISDUUtils.AmtImageReboot.RebootWithCDImage;
                            }
                            else
                                MessageBox.Show(Properties.Resources.Cdisomsg);
                        }

                    }                    
                }
                catch (Exception exception)
                {
                    ManageabilityControls.AutoUpdate.ReportCrash(Application.ProductName, exception.ToString());
                    MessageBox.Show(Properties.Resources.Origerrormsg + exception.Message);
                }
            }
            // Writes the same AmtSystem object back to the node's Tag whether or not the dialog
            // was confirmed.
            mainTreeView.SelectedNode.Tag = computer;
        }

        private void radioImageFile_CheckedChanged(object sender, EventArgs e)
        {
            // The image picker button follows the image radio button, then the remote-control tab
            // options are refreshed.
            btnImageSelect.Enabled = Imageradio.Checked;
            SetRemoteControlTabOptions(5);
        }
        /// <summary>
        /// Launches the remote desktop viewer only for a connected AmtSystem that has a
        /// RemoteDesktop object. For a mesh-managed machine the KVM tunnel is set up once, and its
        /// port is kept in RemoteDesktopOverridePort, so later launches reuse it while it is
        /// non-zero.
        /// </summary>
        private void gradientStartKVM_Click(object sender, EventArgs e)
        {
            if (mainTreeView.SelectedNode == null) return;

            // launch remote desktop console
            if (mainTreeView.SelectedNode.Tag != null && mainTreeView.SelectedNode.Tag.GetType() == typeof(AmtSystem))
            {
                TreeNode selectedNode = mainTreeView.SelectedNode;
                AmtSystem system = (AmtSystem)mainTreeView.SelectedNode.Tag;
                if ((system.State == AmtSystemObjState.Connected) && (system.RemoteDesktop != null))
                {
                    if ((system.MeshServer != null) && (system.RemoteDesktopOverridePort == 0))
                        system.RemoteDesktopOverridePort = MeshTunnelHelper.SetupMeshTunnels(system, MeshTunnelHelper.MeshTunnelType.KVM);

                    RemoteDesktopViewerForm.RunViewer(system);
                }
            }
        }
        /// <summary>
        /// After the KVM setup dialog is confirmed, the tree selection handler is rerun with null
        /// arguments so the tabs reflect the new settings.
        /// </summary>
        private void gradientKVMSetup_Click(object sender, EventArgs e)
        {
            RemoteDesktopViewerForm remoteDesktopViewerForm = new RemoteDesktopViewerForm();
            if (remoteDesktopViewerForm.ShowDialog(this) == DialogResult.OK)
                this.mainTreeView_AfterSelect(this, null);
        }

        private void aboutToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            new AboutForm().ShowDialog(this);
        }

        /// <summary>
        /// Reads NVRAM on a connected machine whose network status check passes; otherwise it
        /// returns silently. Any exception, including a missing selection, is handled as a lost
        /// connection by ErrorDisconnection.
        /// </summary>
        private void btnReadNVRAM_Click(object sender, EventArgs e)
        {
            try
            {
                AmtSystem computer = (AmtSystem)mainTreeView.SelectedNode.Tag;
                if((computer == null) || (computer.State != AmtSystemObjState.Connected))
                {
                    return;
                }
                if (!ISDUUtils.GetNetworkStatus(computer))
                {
                    return;
                }
                ISDUUtils.ReadFromNVRAM(computer);
            }
            catch
            {
                ErrorDisconnection();
            }
        }

        /// <summary>
        /// Same guards as the read handler, then erases NVRAM; any failure disconnects through
        /// ErrorDisconnection.
        /// </summary>
        private void btnEraseNVRAM_Click(object sender, EventArgs e)
        {
            try
            {
                AmtSystem computer = (AmtSystem)mainTreeView.SelectedNode.Tag;
                if ((computer == null) || (computer.State != AmtSystemObjState.Connected))
                {
                    return;
                }
                if (!ISDUUtils.GetNetworkStatus(computer))
                {
                    return;
                }
                ISDUUtils.EraseNRAM(computer);
            }
            catch
            {
                ErrorDisconnection();
            }
        }
        private void btnWriteNVRAM_Click(object sender, EventArgs e)
        {
            try
            {
                AmtSystem computer = (AmtSystem)mainTreeView.SelectedNode.Tag;
                if ((computer == null) || (computer.State != AmtSystemObjState.Connected))
                {
                    return;
                }
                if (!ISDUUtils.GetNetworkStatus(computer))
                {
                    return;
                }
                // The button is disabled for the duration of the synchronous write and re-enabled
                // on both the success and the exception path.
                this.writeNvramButton.Enabled = false;
                ISDUUtils.WriteToNVRAM(computer);
                this.writeNvramButton.Enabled = true;
            }
            catch
            {
                this.writeNvramButton.Enabled = true;
                ErrorDisconnection();
            }
        }
        /// <summary>
        /// The print and export handlers all pass the tree's first root node. Printing supplies the
        /// print dialog and no save dialog; exporting does the reverse. The two flags choose
        /// assets, policies, or both.
        /// </summary>
        private void PrintAssetsToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            ISDUUtils.PrintAssetsAndPolicy(true, false, ASSETS_SUMM_HEADER, mainTreeView.Nodes[0], this.mainPrintDialog, null);
        }

        private void PrintPoliciesToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            ISDUUtils.PrintAssetsAndPolicy(false, true, POLICIES_SUMM_HEADER, mainTreeView.Nodes[0], this.mainPrintDialog, null);
        }

        private void PrintAssetsPoliciesToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            ISDUUtils.PrintAssetsAndPolicy(true, true, ASSETS_AND_POLICIES_SUMM_HEADER, mainTreeView.Nodes[0], this.mainPrintDialog, null);
        }

        private void ExportAssetsToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            ISDUUtils.PrintAssetsAndPolicy(true, false, ASSETS_SUMM_HEADER, mainTreeView.Nodes[0], null, this.saveFileDialog);
        }

        private void ExportPoliciesToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            ISDUUtils.PrintAssetsAndPolicy(false, true, POLICIES_SUMM_HEADER, mainTreeView.Nodes[0], null, this.saveFileDialog);
        }

        private void ExportAssetsPoliciesToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            ISDUUtils.PrintAssetsAndPolicy(true, true, ASSETS_AND_POLICIES_SUMM_HEADER, mainTreeView.Nodes[0], null, this.saveFileDialog);
        }

        /// <summary>
        /// Connects only a disconnected system on a non-root node. It first switches to the first
        /// tab so the connect handler's output appears there.
        /// </summary>
        private void connectToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            TreeNode node = mainTreeView.SelectedNode;

            if (node != null && node != rootNode)
            {
                AmtSystem selectedSystem = (AmtSystem)node.Tag;

                if (selectedSystem != null && (selectedSystem.State == AmtSystemObjState.Disconnected))
                {
                    mainTabControl.SelectedIndex = 0;
                    this.btnConnect_Click(null, null);
                    mainTabControl.Refresh();
                }
            }
        }

        /// <summary>
        /// On the mesh root node, the disconnect menu item runs the mesh login menu handler. On an
        /// AmtSystem that is connected or connecting, it disconnects the system and resets the
        /// remote-control options, detail view, connect button text and tree and discovery list
        /// entry.
        /// </summary>
        private void disconnectToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            TreeNode node = mainTreeView.SelectedNode;

            if (node == null)
                return;
            if (node == rootNode2)
                loginMeshCentralcomToolStripMenuItem_Click(this, null);
            else if (node.Tag.GetType() == typeof(AmtSystem))
            {
                AmtSystem selectedSystem = (AmtSystem)node.Tag;
                if (selectedSystem != null && (selectedSystem.State == AmtSystemObjState.Connected || selectedSystem.State == AmtSystemObjState.Connecting))
                {
                    selectedSystem.Disconnect();
                    node.Tag = selectedSystem;
                    RefreshRemoteControlTabOptions();
                    RemoveDetails();
                    connectButton.Text = Properties.Resources.Connectbutton;
                    connectButton.Invalidate();
                    vUpdateTreeDiscoverListView(selectedSystem);
                }
            }
        }

        /// <summary>
        /// The allow-services port selector is only usable while its radio button is selected.
        /// </summary>
        private void AllowLimitedServices_CheckedChanged(object sender, EventArgs e)
        {
            if (Allowservicesradio.Checked)
                Allowselectservicesbutton.Enabled = true;
            else
                Allowselectservicesbutton.Enabled = false;
        }

        /// <summary>
        /// Opens the service-options dialog in allow mode with the allow port array and counts,
        /// reporting and showing any exception.
        /// </summary>
        private void AllowSelectedService_Click(object sender, EventArgs e)
        {
            if (mainTreeView.SelectedNode == null)
                return;
            AmtSystem temp = (AmtSystem)mainTreeView.SelectedNode.Tag;
            AMTServiceOptions op = new AMTServiceOptions(this, temp, iAllowFilters, iAllowFilterCount, iAllowRange, false);

            try
            {
                System.Windows.Forms.DialogResult result = op.ShowDialog(this);
            }
            catch (Exception exception)
            {
                ManageabilityControls.AutoUpdate.ReportCrash(Application.ProductName, exception.ToString());
                MessageBox.Show(exception.ToString(), Properties.Resources.Filtercreationfailmsg);
            }

        }

        /// <summary>
        /// This fuction after getting error message assumes that there was a communication error and disconnects the connection to
        /// selected Platform.
        /// </summary>
        public void ErrorDisconnection()
        {
            // The message is shown before anything is changed. If the selected node has no
            // AmtSystem, the form is left as it was.
            MessageBox.Show(this, Properties.Resources.ErrorcommunicatePC, Title, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            TreeNode node = mainTreeView.SelectedNode;
            AmtSystem temp = (AmtSystem)node.Tag;
            if (temp == null) return;
            temp.Disconnect();
            // The tree icon is recomputed from the now disconnected state.
            node.ImageIndex = node.SelectedImageIndex = GetIconIndex(temp);
            RemoveDetails();
            connectButton.Text = Properties.Resources.Connectbutton;
            node.Tag = temp;
            mainTabControl.Refresh();
        }

        /// <summary>
        /// Selects the node under the right-click so the context menu acts on it, then shows only
        /// the menu items that apply to that kind of node. A click on empty space hides them all.
        /// Mesh summary nodes only offer policy editing.
        /// </summary>
        private void mainTreeView_MouseDown(object sender, MouseEventArgs e)
        {
            TreeNode node = mainTreeView.GetNodeAt(e.X, e.Y);
            if (null == node)
            {
                addComputerToolStripMenuItem.Visible = false;
                connectToolStripMenuItem1.Visible = false;
                disconnectToolStripMenuItem1.Visible = false;
                removeComputerToolStripMenuItem.Visible = false;
                exportDataToolStripMenuItem.Visible = false;
                editPolicyToolStripMenuItem.Visible = false;
            }
            else if (node == rootNode)
            {
                mainTreeView.SelectedNode = node;
                addComputerToolStripMenuItem.Visible = true;
                connectToolStripMenuItem1.Visible = false;
                disconnectToolStripMenuItem1.Visible = false;
                removeComputerToolStripMenuItem.Visible = false;
                exportDataToolStripMenuItem.Visible = false;
                editPolicyToolStripMenuItem.Visible = false;
            }
            else if (node == rootNode2)
            {
                mainTreeView.SelectedNode = node;
                addComputerToolStripMenuItem.Visible = false;
                connectToolStripMenuItem1.Visible = false;
                disconnectToolStripMenuItem1.Visible = true;
                removeComputerToolStripMenuItem.Visible = false;
                exportDataToolStripMenuItem.Visible = false;
                editPolicyToolStripMenuItem.Visible = false;
            }
            else if (node.Tag.GetType() == typeof(MeshInterface.MeshSwarmServer.MeshSummaryInfo))
            {
                mainTreeView.SelectedNode = node;
                addComputerToolStripMenuItem.Visible = false;
                connectToolStripMenuItem1.Visible = false;
                disconnectToolStripMenuItem1.Visible = false;
                removeComputerToolStripMenuItem.Visible = false;
                exportDataToolStripMenuItem.Visible = false;
                editPolicyToolStripMenuItem.Visible = true;
            }
            else
            {
                AmtSystem computer = (AmtSystem)node.Tag;
                mainTreeView.SelectedNode = node;
                addComputerToolStripMenuItem.Visible = false;
                // Connect is offered for a disconnected machine that is not mesh-managed, or that
                // is a mesh node whose pushed ME info has a guest user.
                connectToolStripMenuItem1.Visible =
                    ((computer.State == AmtSystemObjState.Disconnected) && 
                    ((computer.MeshServer == null) || 
                     ((computer.MeshInfo.GetType() == typeof(MeshInterface.MeshSwarmServer.NodeSummaryInfo)) &&
                      ((MeshInterface.MeshSwarmServer.NodeSummaryInfo)computer.MeshInfo).pushblock.MeInfo.GuestUser != null)));
                disconnectToolStripMenuItem1.Visible = computer.State == AmtSystemObjState.Connected || computer.State == AmtSystemObjState.Connecting;
                // Only machines without a MeshId can be removed, and export appears exactly when
                // disconnect does, that is, while connected or connecting.
                removeComputerToolStripMenuItem.Visible = (computer.MeshId == null);
                exportDataToolStripMenuItem.Visible = disconnectToolStripMenuItem1.Visible;
                editPolicyToolStripMenuItem.Visible = false;
            }
        }

        /// <summary>
        /// Context menu items in the discovery list are all shown only when the click hits an item
        /// and at most one item is selected. Empty space or a multi-selection hides every item.
        /// </summary>
        private void discoveryListView_MouseDown(object sender, MouseEventArgs e)
        {
            ListViewItem node = discoveryListView.GetItemAt(e.X, e.Y);
            int i;
            if (null == node)
            {
                for (i = 0; i < discoveryContextMenuStrip.Items.Count; i++)
                    discoveryContextMenuStrip.Items[i].Visible = false;
            }
            else
            {
                if (discoveryListView.SelectedItems.Count > 1)
                {
                    for (i = 0; i < discoveryContextMenuStrip.Items.Count; i++)
                        discoveryContextMenuStrip.Items[i].Visible = false;
                }
                else
                {
                    for (i = 0; i < discoveryContextMenuStrip.Items.Count; i++)
                        discoveryContextMenuStrip.Items[i].Visible = true;                   
                }
            }
        }
    }
}
