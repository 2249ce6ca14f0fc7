/*
 * Presents a dialog for choosing which services' ports are allowed or blocked on a managed system,
 * and hands the choice back to the main form. The constructor turns the current drop filters and
 * port ranges into two views: well-known ports tick the service check boxes, and all other ports
 * plus ranges fill the free-text port box. On Submit, the ticked services and the typed text are
 * joined into one comma-separated string in strDropPorts. The form then passes itself to the main
 * form and closes with OK. A key filter keeps the text box to digits, commas and dashes forming
 * ports up to 65535.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Configuration.Install;
using System.Web;
using System.Drawing;
using System.Security;
using ManageabilityStack;
namespace AMT_Info_Browser
{
    public class AMTServiceOptions : System.Windows.Forms.Form
    {
        #region Private Declarations
        /// <summary>
        /// Chooses the mode: true blocks the selected ports and hides the DHCP and DNS boxes; false
        /// allows them, keeping DHCP and DNS ticked and locked.
        /// </summary>
        public bool boBlockPorts = false;
        public MainForm ObjAMTForm = null; 
        public CircuitBreakerFilterType[] DropFilters;
        string strAllowedPorts = "";
        string[] strPorts;
        string strBlockPorts;
        /// <summary>
        /// Set by Submit_Click before the main form is called with this form; null when nothing is
        /// ticked and the text box is empty.
        /// </summary>
        public string strDropPorts;
        /// <summary>
        /// Stays null when there are no ranges, which the checks below use to decide whether to
        /// append ranges.
        /// </summary>
        public string portRange = null;
        public ManageabilityStack.AmtSystem computer;
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.GroupBox customGroupBox1;
        private System.Windows.Forms.Button Submit;
        private System.Windows.Forms.CheckBox CheckHTTP;
        private System.Windows.Forms.CheckBox CheckRemoteDesktop;
        private System.Windows.Forms.CheckBox CheckDNS;
        private System.Windows.Forms.CheckBox CheckDHCP;
        private System.Windows.Forms.CheckBox CheckSSL;
        private System.Windows.Forms.CheckBox CheckTelnet;
        private System.Windows.Forms.CheckBox CheckSMTP;
        private System.Windows.Forms.TextBox BlockPorts;
        private System.Windows.Forms.Label PortText;
        private System.Windows.Forms.CheckBox CheckFTP;
        private System.Windows.Forms.Label Selectserviceslabel;
        private System.Windows.Forms.Button gradientButton1;
        #endregion
        #region Constructor
        /// <summary>
        /// DropFilt holds DropFilterCount single ports, and DropFilterRange is how many entries of
        /// the main form's ObjDropRange to read. InitializeComponent must run before the check
        /// boxes and text box are touched below.
        /// </summary>
        public AMTServiceOptions(MainForm ObjForm, ManageabilityStack.AmtSystem system, int[] DropFilt, int DropFilterCount, int DropFilterRange, bool BlockPorts)
        {
            computer = system;
            ObjAMTForm = ObjForm;
            boBlockPorts = BlockPorts;
            InitializeComponent();
            string str;
            string[] strSplt;
            bool boFound;
            string newStr;
            for (int i = 0; i < DropFilterRange; i++)
            {
                // Each range is written as "min-max", comma-separated, using the first
                // DropFilterRange entries of the main form's ObjDropRange.
                portRange = portRange + ((portRange == null) ? "" : ",") + ObjForm.ObjDropRange[i].min.ToString() + "-" + ObjForm.ObjDropRange[i].max.ToString();
            }
            if (boBlockPorts == true)
            {
                CheckDHCP.Visible = false;
                CheckDNS.Visible = false;
            }
            else
            {
                CheckDHCP.Enabled = false;
                CheckDNS.Enabled = false;
                CheckDHCP.Checked = true;
                CheckDNS.Checked = true;
            }            
            // The boxes are synced to existing filters only when some exist; with none, they keep
            // the state set by the mode branch above or by UpdateCheckCheckBox at the end.
            if (DropFilterCount != 0)
            {
                for (int i = 0; i < DropFilterCount; i++)
                {   
                    // get our new string
                    str = DropFilt[i].ToString();
                    if (i != (DropFilterCount-1))
                        strAllowedPorts = strAllowedPorts + str + ",";
                    else
                        strAllowedPorts = strAllowedPorts + str;
                }

                if (portRange != null)
                    strAllowedPorts = strAllowedPorts + "," + portRange;

                vUpdateCheckBoxes();
            }

            // The list is reassigned to the ports that have check boxes, so the loop below moves
            // only other ports to the text box. Port 110 is skipped as well, since Submit adds it
            // together with 25 for the SMTP box.
            strAllowedPorts = "80,3389,443,23,25,21";

            strSplt = strAllowedPorts.Split(',');
            for (int i = 0; i < DropFilterCount; i++)
            {
                boFound = false;
                foreach (string strNewPort in strSplt)
                {
                    if (strNewPort.CompareTo(DropFilt[i].ToString()) == 0 || DropFilt[i] == 110)
                    {
                        boFound = true;
                        break;
                    }
                }
                if (boFound == false)
                {
                    newStr = DropFilt[i].ToString();
                    // Each kept port carries a trailing comma. For example, filters {80, 110,
                    // 8080} with range 1000-2000 give strBlockPorts "8080," and box text
                    // "8080,1000-2000"; without the range the text stays "8080,".
                    strBlockPorts = strBlockPorts + newStr + ",";
                }
            }
            if (portRange != null)
            {
                if (strBlockPorts != null)
                {
                    this.BlockPorts.Text = strBlockPorts + portRange;
                }
                else
                {
                    this.BlockPorts.Text = portRange;
                }
            }
            else
            {
                if (strBlockPorts != null)
                {
                    this.BlockPorts.Text = strBlockPorts;
                }
            }

            // With no filters and no ranges at all, every service box starts ticked.
            if (DropFilterRange == 0 && DropFilterCount == 0)
            {
                UpdateCheckCheckBox();
            }
        }
        
        public void UpdateCheckCheckBox()
        {
            CheckHTTP.Checked = true;
            CheckRemoteDesktop.Checked = true;
            CheckSSL.Checked = true;
            CheckTelnet.Checked = true;
            CheckSMTP.Checked = true;            
            CheckFTP.Checked = true;
            CheckDHCP.Checked = true;
            CheckDNS.Checked = true;
        }
        
        /// <summary>
        /// Clears five of the service boxes, then ticks each one whose port appears as an exact
        /// item in strAllowedPorts; a range item such as "20-25" matches none of them.
        /// </summary>
        public void vUpdateCheckBoxes()
        {
            strPorts = strAllowedPorts.Split(',');
            CheckHTTP.Checked = false;
            CheckRemoteDesktop.Checked = false;
            CheckSSL.Checked = false;
            CheckTelnet.Checked = false;
            CheckSMTP.Checked = false;
            foreach (string str in strPorts)
            {
                if (str == "80")
                    CheckHTTP.Checked = true;
                if (str == "3389")
                    CheckRemoteDesktop.Checked = true;
                if (str == "443")
                    CheckSSL.Checked = true;
                if (str == "23")
                    CheckTelnet.Checked = true;
                if (str == "25")
                    CheckSMTP.Checked = true;                
                if (str == "21")
                    CheckFTP.Checked = true;
               
            }
      
        }
        #endregion 

        private void Submit_Click(object sender, System.EventArgs e)
        {
            // "00" marks that nothing is ticked yet. Each ticked box appends its port with a
            // trailing comma, so the first ticked box replaces the marker.
            string strPortNumbers = "00";
            if (CheckHTTP.Checked == true)
                strPortNumbers = "80,";
            if (CheckRemoteDesktop.Checked == true)
            {
                if (strPortNumbers == "00")
                {
                    strPortNumbers = "3389,";
                }
                else
                    strPortNumbers = strPortNumbers + "3389,";
            }
            if (CheckSSL.Checked == true)
            {
                if (strPortNumbers == "00")
                {
                    strPortNumbers = "443,";
                }
                else
                    strPortNumbers = strPortNumbers + "443,";
            }
            if (CheckTelnet.Checked == true)
            {
                if (strPortNumbers == "00")
                {
                    strPortNumbers = "23,";
                }
                else
                    strPortNumbers = strPortNumbers + "23,";
            }
            if (CheckSMTP.Checked == true)
            {
                if (strPortNumbers == "00")
                {
                    // SMTP stands for both 25 and 110, matching the constructor, which keeps 110
                    // out of the text box.
                    strPortNumbers = "25,110,";
                }
                else
                    strPortNumbers = strPortNumbers + "25,110,";
            }            
            if (CheckFTP.Checked == true)
            {
                if (strPortNumbers == "00")
                {
                    strPortNumbers = "21,";
                }
                else
                    strPortNumbers = strPortNumbers + "21,";
            }           

            

            // Example: HTTP and SMTP ticked with text "8080" give "80,25,110,8080"; with empty
            // text the trailing comma is kept, giving "80,25,110,".
            if (strPortNumbers != "00")
            {
                if (strPortNumbers.EndsWith(","))
                {
                    if (BlockPorts.Text.ToString().Length != 0)
                        strPortNumbers = strPortNumbers + BlockPorts.Text.ToString();
                }
                else
                {
                    if (BlockPorts.Text.ToString().Length != 0)
                        strPortNumbers = BlockPorts.Text.ToString();
                    else
                        strPortNumbers = null;
                }
                strDropPorts = strPortNumbers;
            }
            else
            {
                if (BlockPorts.Text.ToString().Length == 0)
                    strDropPorts = null;
                else
                    strDropPorts = BlockPorts.Text.ToString();
            }
            // In block mode the main form is first called with false. If that returns false, the
            // DHCP warning is shown, and only a Yes answer repeats the call with true.
            if (boBlockPorts == true)
            {
                if (!ObjAMTForm.boSetBlockLimitedServices(this, false))
                {
                    if (MessageBox.Show(Properties.Resources.DHCPwarningmsg, Properties.Resources.DHCPwarningmsgtle, MessageBoxButtons.YesNo) == DialogResult.Yes)
                        ObjAMTForm.boSetBlockLimitedServices(this, true);
                }
            }
            else
                ObjAMTForm.SetAllowServices(this);
            // Setting DialogResult on a modally shown form closes it; it is set to OK even when
            // the user answered No above.
            DialogResult = System.Windows.Forms.DialogResult.OK;
        }

        private void AMTServiceOptions_Load(object sender, System.EventArgs e)
        {
            // Borrows the owner's icon when the dialog is shown with an owner.
            if(Owner != null)
                Icon = Owner.Icon;
        }

        private void BlockPorts_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {   
            char c = e.KeyChar;

            const char VKW_COMMA = ',';
            const char VKW_MINUS = '-';
            // Ctrl+V arrives as control character 22; blocking it keeps pasted text from bypassing
            // the checks below.
            const char VKW_PASTE = (char)22;
            const int BACK_SPACE = 8;

            //
            // don't allow 'CTRL V' paste

            if (VKW_PASTE == c)
            {
                e.Handled = true;
                return;
            }

            // The checks below look only at the last character of the current text.
            int textLength = BlockPorts.Text.Length;
            //
            // only allow numbers, ',', '-', and BACKSPACE

            if ((!(c >= '0' && c <= '9')) &&
                (VKW_COMMA != c && VKW_MINUS != c) &&
                (BACK_SPACE != c))
            {
                e.Handled = true;
                return;
            }

            //
            // don't allow: ',' or '-', or '--', ',--'

            if (0 == textLength)
            {
                if (VKW_COMMA == c || VKW_MINUS == c)
                {
                    e.Handled = true;
                    return;
                }
            }
            else
            {
                if (VKW_MINUS == BlockPorts.Text[textLength - 1])
                {
                    if (VKW_MINUS == c || VKW_COMMA == c)
                    {
                        e.Handled = true;
                        return;
                    }
                }

                if (VKW_COMMA == BlockPorts.Text[textLength - 1])
                {
                    if (VKW_MINUS == c || VKW_COMMA == c)
                    {
                        e.Handled = true;
                        return;
                    }
                }

                // Walking back from the end, a comma before any dash means the current item has no
                // dash yet. Reaching a dash first rejects the key, so each item is either a single
                // port or one range such as 100-200.
                if (VKW_MINUS == c)
                {
                    int index = textLength;

                    //
                    // search back for a ',' or '-'
                    // if a '-' comes first, than don't
                    // allow the '-'

                    for (; index > 0; --index)
                    {
                        char g = BlockPorts.Text[index - 1];
                        if (VKW_COMMA == g)
                        {
                            break; // found a ',' first
                        }

                        if (VKW_MINUS == g)
                        {
                            e.Handled = true; // found a '-' first
                            return;
                        }
                    }
                }

                //
                // only allow integers to range of port number [0-65535]

                if (c >= '0' && c <= '9')
                {
                    // The typed digit is the ones place, and each earlier digit of the current
                    // item is added at the next power of ten. For example, text "6553" plus '6'
                    // gives 6, 36, 536, 5536, then 65536, which exceeds 65535 and is rejected.
                    long portNo = (long)(c - '0');


                    int index = textLength;
                    int count = 0;
                    int pre_sum = 1;

                    for (; index > 0; --index)
                    {
                        char g = BlockPorts.Text[index - 1];
                        if (VKW_COMMA == g || VKW_MINUS == g)
                        {
                            break; // found a ',' or '-' first
                        }

                        // If the current item already holds more than five digits, the key is
                        // rejected regardless of value.
                        if (++count > 5) // more then 5 digits (65535)
                        {
                            e.Handled = true;
                            return;
                        }
                        pre_sum *= 10;
                        portNo += (long)(g - '0') * pre_sum;
                        if (portNo > 65535)
                        {
                            e.Handled = true;
                            return;
                        }
                    }
                }
            }
        }

        private void gradientButton1_Click(object sender, System.EventArgs e)
        {
            // Closes the dialog without calling the main form, leaving strDropPorts as it was.
            DialogResult = DialogResult.Cancel;
        }

        private void Selectserviceslabel_Click(object sender, System.EventArgs e)
        {

        }

        /// <summary>
        /// Releases designer-owned components before the base form cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Designer-generated: creates the controls, loads their text and layout from the form's
        /// resources, and wires the Load, KeyPress and button Click handlers.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AMTServiceOptions));
            this.customGroupBox1 = new System.Windows.Forms.GroupBox();
            this.Selectserviceslabel = new System.Windows.Forms.Label();
            this.CheckFTP = new System.Windows.Forms.CheckBox();
            this.CheckSMTP = new System.Windows.Forms.CheckBox();
            this.CheckTelnet = new System.Windows.Forms.CheckBox();
            this.BlockPorts = new System.Windows.Forms.TextBox();
            this.CheckSSL = new System.Windows.Forms.CheckBox();
            this.PortText = new System.Windows.Forms.Label();
            this.CheckRemoteDesktop = new System.Windows.Forms.CheckBox();
            this.CheckDNS = new System.Windows.Forms.CheckBox();
            this.CheckDHCP = new System.Windows.Forms.CheckBox();
            this.CheckHTTP = new System.Windows.Forms.CheckBox();
            this.Submit = new System.Windows.Forms.Button();
            this.gradientButton1 = new System.Windows.Forms.Button();
            this.customGroupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // customGroupBox1
            // 
            resources.ApplyResources(this.customGroupBox1, "customGroupBox1");
            this.customGroupBox1.Controls.Add(this.Selectserviceslabel);
            this.customGroupBox1.Controls.Add(this.CheckFTP);
            this.customGroupBox1.Controls.Add(this.CheckSMTP);
            this.customGroupBox1.Controls.Add(this.CheckTelnet);
            this.customGroupBox1.Controls.Add(this.BlockPorts);
            this.customGroupBox1.Controls.Add(this.CheckSSL);
            this.customGroupBox1.Controls.Add(this.PortText);
            this.customGroupBox1.Controls.Add(this.CheckRemoteDesktop);
            this.customGroupBox1.Controls.Add(this.CheckDNS);
            this.customGroupBox1.Controls.Add(this.CheckDHCP);
            this.customGroupBox1.Controls.Add(this.CheckHTTP);
            this.customGroupBox1.Name = "customGroupBox1";
            this.customGroupBox1.TabStop = false;
            // 
            // Selectserviceslabel
            // 
            resources.ApplyResources(this.Selectserviceslabel, "Selectserviceslabel");
            this.Selectserviceslabel.BackColor = System.Drawing.Color.Transparent;
            this.Selectserviceslabel.ForeColor = System.Drawing.SystemColors.WindowText;
            this.Selectserviceslabel.Name = "Selectserviceslabel";
            this.Selectserviceslabel.Click += new System.EventHandler(this.Selectserviceslabel_Click);
            // 
            // CheckFTP
            // 
            resources.ApplyResources(this.CheckFTP, "CheckFTP");
            this.CheckFTP.Name = "CheckFTP";
            this.CheckFTP.UseVisualStyleBackColor = true;
            // 
            // CheckSMTP
            // 
            resources.ApplyResources(this.CheckSMTP, "CheckSMTP");
            this.CheckSMTP.Name = "CheckSMTP";
            this.CheckSMTP.UseVisualStyleBackColor = true;
            // 
            // CheckTelnet
            // 
            resources.ApplyResources(this.CheckTelnet, "CheckTelnet");
            this.CheckTelnet.Name = "CheckTelnet";
            this.CheckTelnet.UseVisualStyleBackColor = true;
            // 
            // BlockPorts
            // 
            resources.ApplyResources(this.BlockPorts, "BlockPorts");
            this.BlockPorts.Name = "BlockPorts";
            this.BlockPorts.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.BlockPorts_KeyPress);
            // 
            // CheckSSL
            // 
            resources.ApplyResources(this.CheckSSL, "CheckSSL");
            this.CheckSSL.Name = "CheckSSL";
            this.CheckSSL.UseVisualStyleBackColor = true;
            // 
            // PortText
            // 
            resources.ApplyResources(this.PortText, "PortText");
            this.PortText.Name = "PortText";
            // 
            // CheckRemoteDesktop
            // 
            resources.ApplyResources(this.CheckRemoteDesktop, "CheckRemoteDesktop");
            this.CheckRemoteDesktop.Name = "CheckRemoteDesktop";
            this.CheckRemoteDesktop.UseVisualStyleBackColor = true;
            // 
            // CheckDNS
            // 
            resources.ApplyResources(this.CheckDNS, "CheckDNS");
            this.CheckDNS.Name = "CheckDNS";
            this.CheckDNS.UseVisualStyleBackColor = true;
            // 
            // CheckDHCP
            // 
            resources.ApplyResources(this.CheckDHCP, "CheckDHCP");
            this.CheckDHCP.Name = "CheckDHCP";
            this.CheckDHCP.UseVisualStyleBackColor = true;
            // 
            // CheckHTTP
            // 
            resources.ApplyResources(this.CheckHTTP, "CheckHTTP");
            this.CheckHTTP.Name = "CheckHTTP";
            this.CheckHTTP.UseVisualStyleBackColor = true;
            // 
            // Submit
            // 
            resources.ApplyResources(this.Submit, "Submit");
            this.Submit.BackColor = System.Drawing.SystemColors.Control;
            this.Submit.Name = "Submit";
            this.Submit.UseVisualStyleBackColor = true;
            this.Submit.Click += new System.EventHandler(this.Submit_Click);
            // 
            // gradientButton1
            // 
            resources.ApplyResources(this.gradientButton1, "gradientButton1");
            this.gradientButton1.BackColor = System.Drawing.SystemColors.Control;
            this.gradientButton1.Name = "gradientButton1";
            this.gradientButton1.UseVisualStyleBackColor = true;
            this.gradientButton1.Click += new System.EventHandler(this.gradientButton1_Click);
            // 
            // AMTServiceOptions
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.gradientButton1);
            this.Controls.Add(this.Submit);
            this.Controls.Add(this.customGroupBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "AMTServiceOptions";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.Load += new System.EventHandler(this.AMTServiceOptions_Load);
            this.customGroupBox1.ResumeLayout(false);
            this.customGroupBox1.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
