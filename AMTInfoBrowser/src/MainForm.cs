/*
 * Drives the main window for a tree of AmtSystem, mesh and root nodes. Selecting a node swaps the
 * right-hand panel, and for a connected system it fills the event-log, asset and status controls
 * and enables its commands. RemoveDetails and EnableControlsAfterConnect together decide which
 * command controls are enabled. The connect button toggles a system: a disconnected one is rebuilt
 * from the credential boxes, re-tagged on its tree node and connected directly or over mesh
 * tunnels, and a connected one is torn down. On closing, every system under both roots is
 * disconnected and disposed.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Forms;
using ManageabilityStack;
using ManageabilityControls;
using MeshCommon;
using System.Security.Cryptography.X509Certificates;
using MeshInterface;

namespace AMT_Info_Browser
{
    // <summary>
    // Class representing the main form of the application
    // </summary>
    public partial class MainForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Fills the selected system's tab from data it has already cached, and shows "Loading"
        /// placeholders where a cache is not ready. mainTreeView_AfterSelect calls RemoveDetails
        /// first, so the placeholder row is added to an empty list and any label not overwritten
        /// here keeps its default.
        /// </summary>
        private void UpdateTabAssets(AmtSystem computer)
        {
            // With no Events service nothing on the tab is touched, so labels and buttons stay as
            // RemoveDetails left them.
            if ((computer == null) || (computer.Events == null)) return;

            if (computer.Events.IsCached())
            {
                ArrayList items = new ArrayList();
                // This path reads with false, unlike the refresh button, which passes true.
                AmtEvent[] eventLog = computer.Events.GetEventLog(false);
                // The selection is remembered by row position, not by event, so after a rebuild
                // the same position is reselected even if it now holds a different entry.
                int selectedItem = -1;
                if (eventLogListView.SelectedIndices.Count == 1)
                {
                    selectedItem = eventLogListView.SelectedIndices[0];
                }
                if (eventLog != null)
                {
                    // The first column is a 1-based row counter in log order, not an identifier
                    // taken from the event.
                    int i = 1;
                    foreach (AmtEvent e in eventLog)
                    {
                        // Severity picks the icon: below 5 gives image 0, 5 to 10 gives 1, above
                        // 10 gives 2. For example, severity 8 gives 1 and 12 gives 2.
                        // btnRefresh_Click uses the same mapping, so change both together.
                        int imageIndex = 1;
                        if (e.EventSeverity < 5) imageIndex = 0;
                        if (e.EventSeverity > 10) imageIndex = 2;
                        // "G" is the general date and long time format of the current culture.
                        ListViewItem evt = new ListViewItem(new string[] { i.ToString(), e.TimeStamp.ToString("G"), e.EntityTypeStr, e.EventDetailStr }, imageIndex);
                        // The AmtEvent is kept on the row so other handlers can get back the event
                        // behind a list entry.
                        evt.Tag = e;
                        items.Add(evt);
                        i++;
                    }
                }
                // Batching the clear and refill between BeginUpdate and EndUpdate redraws the list
                // once instead of once per item.
                eventLogListView.BeginUpdate();
                eventLogListView.Items.Clear();
                eventLogListView.Items.AddRange((ListViewItem[])items.ToArray(typeof(ListViewItem)));
                // A remembered index is restored only if it still exists. If row 7 was selected
                // and the log now has 5 entries, nothing is selected.
                if ((selectedItem != -1) && (selectedItem < eventLogListView.Items.Count)) eventLogListView.SelectedIndices.Add(selectedItem);
                eventLogListView.EndUpdate();
            }
            else
            {
                // Image index 3 marks the placeholder row shown until the event cache is filled.
                ListViewItem item = new ListViewItem(new string[] { "", AMT_Info_Browser.Properties.Resources.Loading, "", "" }, 3);
                eventLogListView.Items.Add(item);
            }

            // Update values
            Versionunknownlbl.Text = computer.AmtRev + "." + computer.AmtRevMin;
            // Each service block writes its label only when that service object exists; otherwise
            // the label keeps its RemoveDetails default.
            if (computer.Assets != null)
            {
                if (computer.Assets.IsCached())
                {
                    AmtHardwareBios biosDetails = computer.Assets.GetBios();
                    // A null BIOS result leaves the label at its default rather than blanking it.
                    if (biosDetails != null) BIOSversionunknownlabel.Text = biosDetails.Version;
                }
                else
                {
                    BIOSversionunknownlabel.Text = AMT_Info_Browser.Properties.Resources.Loading;
                }
            }
            if (computer.SecurityAdmin != null)
            {
                if (computer.SecurityAdmin.IsCached())
                {
                    AmtSecurityAdmin.AmtUserAcl[] aclEntries = null;
                    // The out array may come back null, which is counted as zero accounts.
                    computer.SecurityAdmin.GetUserAclEntries(out aclEntries);
                    int accountNum = 0;
                    if (aclEntries != null) accountNum = aclEntries.Length;
                    // Three wordings: 0 uses the "none" text, 1 the singular text, and any other
                    // count is prefixed, e.g. 3 becomes "3 " followed by the plural text.
                    if (accountNum == 0) Useraccunknownlabel.Text = AMT_Info_Browser.Properties.Resources.Account_Num_None;
                    else if (accountNum == 1) Useraccunknownlabel.Text = AMT_Info_Browser.Properties.Resources.Account_Num_One;
                    else Useraccunknownlabel.Text = accountNum.ToString() + " " + AMT_Info_Browser.Properties.Resources.Account_Num_Multiple;
                }
                else
                {
                    Useraccunknownlabel.Text = AMT_Info_Browser.Properties.Resources.Loading;
                }
            }
            // Systems reached through a mesh server show a placeholder instead of a direct web
            // address.
            if (computer.MeshServer == null)
            {
                webLinkLabel.Text = computer.WebURL;
            }
            else
            {
                webLinkLabel.Text = "(Mesh Route)";
            }
            assetListView.Enabled = true;
            UpdateAssetLog(computer);

            //------------------
            // Update values
            //------------------
            string enabled = AMT_Info_Browser.Properties.Resources.Node_AMTSys_Enabled;
            string disabled = AMT_Info_Browser.Properties.Resources.Node_AMTSys_Disabled;

            if (computer.AmtRev > (uint)1  &&  computer.Redirection != null )
            {
                bool rt = computer.Redirection.GetRedirectionListenerState();
            }
            else
            {
                string strTemp = AMT_Info_Browser.Properties.Resources.Node_AMTSys_StaUnk;
            }

            // Any exception from the live state query is swallowed, so a failure leaves the state
            // label as it was and the tab update still finishes.
            try
            {
                // The power state is queried live only for a directly reached, connected system
                // with a Remote service; every other case shows the default text.
                if ((computer != null)&&(computer.State == AmtSystemObjState.Connected)&& (computer.Remote != null) && (computer.MeshServer == null)) 
                {
                    // Reuses the Get State button handler, passing this form and null event
                    // arguments.
                    btnGetState_Click(this, null);
                }
                else
                {
                    Currentstatelabel.Text = AMT_Info_Browser.Properties.Resources.Currentstatelabel; //Default
                }
            }
            catch
            {

            }
            // Re-checked on every update because RemoveDetails unchecks it.
            Norestrictionradio.Checked = true;
        }

        /// <summary>
        /// Resets every detail label to its resource default, empties both lists and disables every
        /// command control. EnableControlsAfterConnect turns these controls back on, so a control
        /// added to one method usually needs adding to the other. It runs on each selection before
        /// a connected system is filled in.
        /// </summary>
        private void RemoveDetails()
        {
            Versionunknownlbl.Text = AMT_Info_Browser.Properties.Resources.Versionunknownlbl;
            BIOSversionunknownlabel.Text = AMT_Info_Browser.Properties.Resources.BIOSversionunknownlabel;
            Useraccunknownlabel.Text = AMT_Info_Browser.Properties.Resources.Useraccunknownlabel;
            webLinkLabel.Text = AMT_Info_Browser.Properties.Resources.linkHTTPInterface;
            assetListView.Items.Clear();
            eventLogListView.Items.Clear();
            refreshEventLogButton.Enabled = false;
            clearEventLogButton.Enabled = false;
            exportEventLogButton.Enabled = false;
            remoteCmdBootImageRadioButton.Enabled = false;
            remoteCmdPowerOffRadioButton.Enabled = false;
            remoteCmdPowerOnRadioButton.Enabled = false;
            remoteCmdBootBiosRadioButton.Enabled = false;
            remoteCmdPowerCycleRadioButton.Enabled = false;
            remoteCmdWarmResetRadioButton.Enabled = false;
            Remotectrlbutton.Enabled = false;
            remoteCmdBootImageRadioButton.Enabled = false;
            // Chained assignment disables all three remote-desktop buttons at once.
            kvmStartButton.Enabled = kvmSettingsButton.Enabled = kvmClientSetupButton.Enabled =false;
            startTerminalButton.Enabled = false;
            Currentstatelabel.Text = AMT_Info_Browser.Properties.Resources.Currentstatelabel;
            Applychangesbutton.Enabled = false;
            Refreshbutton.Enabled = false;
            // Left unchecked here; UpdateTabAssets checks it again for a connected system.
            Norestrictionradio.Checked = false;
            readNvramButton.Enabled = false;
            writeNvramButton.Enabled = false;
            eraseNvramButtton.Enabled = false;
            Remoterefreshbutton.Enabled = false;
            FiltersGrp.Enabled = false;
            FilteroperationsGrp.Enabled = false;
            viewAccountsButton.Enabled = false;
            alarmClockButton.Enabled = false;
        }

        /// <summary>  
        /// Updates the UI with appropriate data based on the AMT version 
        /// </summary>
        /// <param name="computer">The target platform to connect</param>
        private void EnableControlsAfterConnect(AmtSystem computer)
        {
            // Called only after RemoveDetails for a Connected system, so everything disabled there
            // is re-enabled, some controls conditionally.
            viewAccountsButton.Enabled = true;
            // The alarm clock needs core version 6.0 or later; a 5.x system leaves it disabled.
            alarmClockButton.Enabled = computer.CoreVersion >= 6.0f;
            remoteCmdBootImageRadioButton.Enabled = true;
            remoteCmdPowerOffRadioButton.Enabled = true;
            remoteCmdPowerOnRadioButton.Enabled = true;
            remoteCmdBootBiosRadioButton.Enabled = true;
            remoteCmdPowerCycleRadioButton.Enabled = true;
            remoteCmdWarmResetRadioButton.Enabled = true;
            refreshEventLogButton.Enabled = true;
            clearEventLogButton.Enabled = true;
            exportEventLogButton.Enabled = true;
            Remotectrlbutton.Enabled = true;
            remoteCmdBootImageRadioButton.Enabled = true;
            Remoterefreshbutton.Enabled = true;
            readNvramButton.Enabled = true;
            writeNvramButton.Enabled = true;
            eraseNvramButtton.Enabled = true;
            Applychangesbutton.Enabled = true;
            Refreshbutton.Enabled = true;
            // Both filter groups depend only on whether the system exposes a CircuitBreaker
            // service.
            FiltersGrp.Enabled =  FilteroperationsGrp.Enabled =
                (computer.CircuitBreaker != null);
            // Setup AMT Remote Desktop controls
            kvmStartButton.Enabled = RemoteDesktopViewerForm.RunViewerPossible(computer);
            startTerminalButton.Enabled = true;
            // KVM client setup and settings share the same 6.0 core-version gate as the alarm
            // clock, while starting the viewer is decided by RunViewerPossible.
            kvmClientSetupButton.Enabled = kvmSettingsButton.Enabled = (computer.CoreVersion >= 6.0f);
        }

        /// <summary>
        /// Rereads the event log from the device and rebuilds the list. Any exception, including a
        /// missing selection or a tag that is not an AmtSystem, ends in ErrorDisconnection.
        /// </summary>
        private void btnRefresh_Click(object sender, EventArgs e)
        {
            try
            {
                TreeNode tnDevType = mainTreeView.SelectedNode;
                AmtSystem computer = (AmtSystem)tnDevType.Tag;
                // Only a fully connected system is refreshed; connecting or disconnected systems
                // are left unchanged.
                if ((computer == null) || (computer.State != AmtSystemObjState.Connected)) return;
                // A false network status means fetches are disabled, so the list is left as it
                // was.
                if (ISDUUtils.GetNetworkStatus(computer) == false) return; // We are in an error state, fetch is disabled.

                AmtEvent[] eventLog = computer.Events.GetEventLog(true);
                // The log is unfrozen with false after it has been read.
                AmtCallStatus event_ret = computer.Events.FreezeEventLog(false);  // 22 feb for tr#mli000174
                ArrayList items = new ArrayList();
                // The same position-based reselection as UpdateTabAssets.
                int selectedItem = -1;
                if (eventLogListView.SelectedIndices.Count == 1)
                {
                    selectedItem = eventLogListView.SelectedIndices[0];
                }
                // When no log comes back, items stays empty and the list is cleared below.
                if (eventLog == null)
                {
                    eventLogListView.EndUpdate();
                }
                else
                {
                    int i = 1;
                    foreach (AmtEvent e1 in eventLog)
                    {
                        int imageIndex = 1;
                        // Same severity-to-icon mapping as UpdateTabAssets: below 5, 5 to 10,
                        // above 10.
                        if (e1.EventSeverity < 5) imageIndex = 0;
                        if (e1.EventSeverity > 10) imageIndex = 2;
                        ListViewItem evt = new ListViewItem(new string[] { i.ToString(), e1.TimeStamp.ToString("G"), e1.EntityTypeStr, e1.EventDetailStr }, imageIndex);
                        evt.Tag = e1;
                        items.Add(evt);
                        i++;
                    }
                }
                eventLogListView.BeginUpdate();
                eventLogListView.Items.Clear();
                eventLogListView.Items.AddRange((ListViewItem[])items.ToArray(typeof(ListViewItem)));
                if ((selectedItem != -1) && (selectedItem < eventLogListView.Items.Count)) eventLogListView.SelectedIndices.Add(selectedItem);
                eventLogListView.EndUpdate();
            }
            catch { ErrorDisconnection(); }
        }

        /// <summary>
        /// Asks for confirmation before touching the selection; Cancel leaves the device log and
        /// the list untouched.
        /// </summary>
        private void btnClear_Click(object sender, EventArgs e)
        {
            if (System.Windows.Forms.MessageBox.Show(this, "Confirm clear event log?", "Event Log", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.Cancel) return;
            try
            {
                TreeNode tnDevType = mainTreeView.SelectedNode;
                AmtSystem computer = (AmtSystem)tnDevType.Tag;
                // Clearing is refused while the system is Disconnected or Connecting.
                if ((computer == null) || (computer.State == AmtSystemObjState.Disconnected) || (computer.State == AmtSystemObjState.Connecting)) { return; }
                if (ISDUUtils.GetNetworkStatus(computer) == false) { return; }// We are in an error state, fetch is disabled.
                // The log is unfrozen before the clear is requested.
                AmtCallStatus event_ret = computer.Events.FreezeEventLog(false); // 22 feb for tr#mli000174
                AmtCallStatus clr_ret = computer.Events.ClearLog();
                // A failed clear only shows a message; the list below is still emptied.
                if (clr_ret != AmtCallStatus.SUCCESS)
                    System.Windows.Forms.MessageBox.Show(AMT_Info_Browser.Properties.Resources.Eventlogclearfailmsg);
                // Emptied regardless of the clear result, so after a failure a refresh shows what
                // the device still holds.
                eventLogListView.Items.Clear();
                // Pending security-admin changes are committed after the clear.
                if (computer.SecurityAdmin != null) computer.SecurityAdmin.CommitChanges();
            }
            catch { ErrorDisconnection(); }
        }

        /// <summary>
        /// Toggles the selected system. A Disconnected one is rebuilt from the entered credentials
        /// and connected; a Connected or Connecting one is disconnected and the UI reset. Any
        /// exception ends in ErrorDisconnection.
        /// </summary>
        private void btnConnect_Click(object sender, EventArgs e)
        {
            try
            {
                // The boxes are read first; for mesh systems these values are then replaced by the
                // object's own.
                hostname = txtHostName.Text.ToString();
                usrname = txtUserName.Text;
                pwd = txtPassword.Text;
                //
                TreeNode tnDevType = mainTreeView.SelectedNode;
                AmtSystem computer = (AmtSystem)tnDevType.Tag;
                // A mesh computer keeps its own address and credentials; the boxes may show another's.
                if (computer.MeshId != null) { hostname = computer.HostName; usrname = computer.Username; pwd = computer.Password; }

                if (computer.MeshId == null)
                {
                    // For direct systems all three boxes must be non-empty; a value of spaces
                    // alone still passes this test.
                    if ((hostname == "") || (usrname == "") || (pwd == ""))
                    {
                        System.Windows.Forms.MessageBox.Show(AMT_Info_Browser.Properties.Resources.NWsettingerrormsg, AMT_Info_Browser.Properties.Resources.NWsettingerrormsgtle);
                        return;
                    }
                }

                //if the system is not connected
                if (computer.State == AmtSystemObjState.Disconnected)
                {
                    // The old object's handlers are removed before it is replaced, so it no longer
                    // raises events into this form.
                    computer.OnFetchCompleted -= FetchHandler;
                    computer.OnStateChanged -= SystemStateChangedHandler;
                    AmtSystem newComputer = null;
                    // Create a new system and move over the tag
                    newComputer = new AmtSystem(hostname, computer.Port, usrname, pwd, computer.RememberPassword, false);
                    newComputer.Tag = computer.Tag;
                    newComputer.UseTls = computer.UseTls;
                    newComputer.AutoFetchCache = true;
                    newComputer.MeshId = computer.MeshId;            // Move over the meshid
                    newComputer.MeshInfo = computer.MeshInfo;        // Move over the node info
                    newComputer.MeshServer = computer.MeshServer;    // Move over the mesh info
                    newComputer.FrendlyName = computer.FrendlyName;  // Move over the user assigned name
                    // Swapping the node's Tag makes every later lookup through the selected node
                    // reach the new object.
                    computer = newComputer;
                    // Update the tree with the new system.
                    tnDevType.Tag = computer;
                    // Handlers are attached after the swap so state and fetch events come from the
                    // new object.
                    computer.OnStateChanged += new AmtSystem.ObjectStateHandler(SystemStateChangedHandler);
                    computer.OnFetchCompleted += new AmtSystem.FetchHandler(FetchHandler);
                }

                //if the system is not connected
                if (computer.State == AmtSystemObjState.Disconnected)
                {
                    // A failure to create the network admin object is reported and shown, but the
                    // connection attempt below still goes ahead.
                    try
                    {
                        NwSettings = new AmtNetworkAdmin(computer, new NetworkAdministrationService("Intel"));
                    }
                    catch (Exception ex)
                    {
                        ManageabilityControls.AutoUpdate.ReportCrash(System.Windows.Forms.Application.ProductName, ex.ToString());
                        MessageBox.Show(ex.Message + "\n\n" + ex.GetType().ToString() + "\n" + ex.StackTrace, AMT_Info_Browser.Properties.Resources.Exception);
                    }

                    // Three paths. A direct mesh node with no stored password must pass
                    // RaiseToAdmin before connecting. Any other direct system connects at once. A
                    // mesh-routed system must pass RaiseToAdmin, and its tunnels are then set up
                    // before connecting.
                    if (computer.MeshServer == null)
                    {
                        // Perform direct connection
                        if ((computer.MeshId != null) && ((computer.Password == null) || (computer.Password.Length == 0))) {
                            if (AskMeshPasswordForm.RaiseToAdmin(computer)) {
                                computer.Connect();
                            }
                        } else {
                            computer.Connect();
                        }
                    }
                    else
                    {
                        // Connection over the mesh requires the credentials.
                        if (AskMeshPasswordForm.RaiseToAdmin(computer) == true)
                        {
                            // Tunnels are set up before Connect so the connection has a route
                            // through the mesh.
                            MeshTunnelHelper.SetupMeshTunnels(computer, MeshTunnelHelper.MeshTunnelType.Admin);
                            computer.Connect();
                        }
                    }
                }
                else if ((computer.State == AmtSystemObjState.Connected) || (computer.State == AmtSystemObjState.Connecting))
                {
                    //turn off active items
                    TerminalForm.DisposeRemotingForm(computer);
                    // Terminal forms are closed before disconnecting, and RemoveDetails then
                    // clears and disables the tab.
                    computer.Disconnect();
                    RemoveDetails();

                    // Update the tree with the new system.
                    tnDevType.Tag = computer;
                    // Do the same to all other UI elements
                    connectButton.Text = AMT_Info_Browser.Properties.Resources.Connectbutton;

                    // Refreshes the tree and discovery list for this system after the disconnect.
                    vUpdateTreeDiscoverListView(computer);
                }
            }
            catch { ErrorDisconnection(); }
        }

        private uint GetUintForIP(TextBox TextBoxControl)
        {
            uint result;
            byte[] IPAddressBytes = new byte[4];
            string defaultIP = "0.0.0.0";
            string[] fourBytes = new string[4];
            if ((TextBoxControl.Text.Trim() == "") || (TextBoxControl.Text == null))
                fourBytes = defaultIP.Split('.');
            else
                fourBytes = TextBoxControl.Text.Split('.');

            try
            {
                for (byte i = 0; i < 4; i++)
                    IPAddressBytes[i] = Convert.ToByte(fourBytes[i]);
                Array.Reverse(IPAddressBytes);
                result = BitConverter.ToUInt32(IPAddressBytes, 0);
            }
            catch
            {
                throw;
            }
            return result;
        }

        //Cleanup before the UI close
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e) {
            // Both flags are set before CloseCurrentMode runs the teardown.
            disposing = true;
            SerialHighDriver.globalexit = true;
            CloseCurrentMode();
        }

        /// <summary>
        /// Tears down in order: dispose the mesh control, save settings, detach and stop discovery,
        /// then disconnect, close terminal forms for and dispose every AmtSystem under each root
        /// before clearing and removing that root.
        /// </summary>
        private void CloseCurrentMode()
        {
            // Dispose the mesh control
            if (meshControl != null) meshControl.Dispose();
            meshControl = null;

            // Save any unsaved settings
            SaveSettings();

            // Clean up the network scanner
            discovery.OnDiscoveryEvent -= AmtDiscoveryEventSink;
            // Stopping reuses the start button handler, which is called only while discovery is
            // running.
            if (discovery.IsRunning) startDiscoveryButton_Click(this, null);

            // Clean up all AmtSystem objects
            ArrayList systems = ISDUUtils.GetNodeTagsofTypeRec(rootNode, typeof(AmtSystem));
            // The systems are gathered recursively from the whole subtree, so systems in nested
            // nodes are cleaned up too.
            foreach (AmtSystem system in systems)
            {
                system.Disconnect();
                TerminalForm.DisposeRemotingForm(system);
                system.Dispose();
            }
            rootNode.Nodes.Clear();
            rootNode.Remove();

            // Clean up all AmtSystem objects
            systems = ISDUUtils.GetNodeTagsofTypeRec(rootNode2, typeof(AmtSystem));
            foreach (AmtSystem system in systems)
            {
                system.Disconnect();
                TerminalForm.DisposeRemotingForm(system);
                system.Dispose();
            }
            rootNode2.Nodes.Clear();
            rootNode2.Remove();
        }

        /// <summary>
        /// Chooses the right-hand panel for the selected node: network discovery for the first
        /// root, mesh central for the second, a mesh panel for mesh summaries, and for systems
        /// either provisioning or the main tabs. Each swap adds the new control and removes index
        /// 0, which relies on Panel2 holding exactly one control.
        /// </summary>
        private void mainTreeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Layout is suspended for the whole switch and resumed at the end.
            mainTabControl.SuspendLayout();

            // Make sure the right side panel is appropriate for this selection.
            if (mainTreeView.SelectedNode == rootNode) {
                // Make sure the network panel is shown
                if (splitContainer1.Panel2.Controls.Contains(networkDiscoveryPanel) == false) { splitContainer1.Panel2.Controls.Add(networkDiscoveryPanel); splitContainer1.Panel2.Controls.RemoveAt(0); }
                // The network root shows the bare title; the other branches append a node, mesh or
                // system name.
                this.Text = Title;
            } else if (mainTreeView.SelectedNode == rootNode2) {
                // Make sure the mesh panel is shown
                if (splitContainer1.Panel2.Controls.Contains(meshCentralPanel) == false) { splitContainer1.Panel2.Controls.Add(meshCentralPanel); splitContainer1.Panel2.Controls.RemoveAt(0); }
                this.Text = Title + " - " + mainTreeView.SelectedNode.Text;
                // A mesh service with no URL shows an empty link.
                if (swarmserver.ServiceInfo.Url != null) { serviceLinkLabel.Text = swarmserver.ServiceInfo.Url.ToString(); } else { serviceLinkLabel.Text = ""; }
                meshUsernameTextBox.Text = swarmserver.Username;
            } else if ((mainTreeView.SelectedNode.Tag != null) && (mainTreeView.SelectedNode.Tag.GetType() == typeof(MeshSwarmServer.MeshSummaryInfo))) {
                // Make sure the mesh server panel is shown
                MeshSwarmServer.MeshSummaryInfo meshinfo = (MeshSwarmServer.MeshSummaryInfo)mainTreeView.SelectedNode.Tag;
                if (splitContainer1.Panel2.Controls.Contains(meshPanel) == false) { splitContainer1.Panel2.Controls.Add(meshPanel); splitContainer1.Panel2.Controls.RemoveAt(0); }
                this.Text = Title + " - " + meshinfo.name;
                meshNameLabel.Text = meshinfo.name;
                UpdateMeshInfo(meshinfo);
            } else if ((mainTreeView.SelectedNode.Tag != null) && (mainTreeView.SelectedNode.Tag.GetType() == typeof(AmtSystem))) {
                TreeNode tnDevType = mainTreeView.SelectedNode;
                AmtSystem computer = (AmtSystem)tnDevType.Tag;

                // If this is an onboard node still in provisioning mode, show the provisioning panel
                if ((computer.MeshId != null) && computer.MeshInfo.GetType() == typeof(NodeTrak) && ((NodeTrak)computer.MeshInfo).NodeInfo.MeInfo.GuestUser == null)
                {
                    // Shown when a mesh node's ME info has no guest user yet.
                    if (splitContainer1.Panel2.Controls.Contains(provisioningPanel) == false) {
                        splitContainer1.Panel2.Controls.Add(provisioningPanel);
                        splitContainer1.Panel2.Controls.RemoveAt(0);
                    }

                    // Set AMT password button visible if AMT hasn't been fully provisioned. secureAmtPasswordButton will setup AMT correctly.
                    NodeTrak nt = (NodeTrak)computer.MeshInfo;
                    // Exactly one setup button is visible: provisioning state 2 shows the
                    // secure-password button, any other state shows manual setup.
                    secureAmtPasswordButton.Visible = (nt.NodeInfo.MeInfo.provisioningstate == 2);
                    manualAmtSetupButton.Visible = !(nt.NodeInfo.MeInfo.provisioningstate == 2);
                } else if ((computer.MeshId != null) && computer.MeshInfo.GetType() == typeof(MeshSwarmServer.NodeSummaryInfo) && ((MeshSwarmServer.NodeSummaryInfo)computer.MeshInfo).pushblock.MeInfo.GuestUser == null) {
                    if (splitContainer1.Panel2.Controls.Contains(provisioningPanel) == false) {
                        splitContainer1.Panel2.Controls.Add(provisioningPanel);
                        splitContainer1.Panel2.Controls.RemoveAt(0);
                    }

                    // Set AMT password button visible if AMT hasn't been fully provisioned. secureAmtPasswordButton will setup AMT correctly.
                    MeshSwarmServer.NodeSummaryInfo ni = (MeshSwarmServer.NodeSummaryInfo)computer.MeshInfo;
                    // Same state-2 rule as the NodeTrak branch above.
                    secureAmtPasswordButton.Visible = (ni.pushblock.MeInfo.provisioningstate == 2);
                    manualAmtSetupButton.Visible = !(ni.pushblock.MeInfo.provisioningstate == 2);
                } else {
                    // Make sure the main intel AMT tab is shown.
                    if ((splitContainer1.Panel2.Controls.Contains(networkDiscoveryPanel) == true) || (splitContainer1.Panel2.Controls.Contains(meshCentralPanel) == true) || (splitContainer1.Panel2.Controls.Contains(meshPanel) == true) || (splitContainer1.Panel2.Controls.Contains(provisioningPanel) == true)) {
                        // The main tabs are brought back only when one of the four other panels is
                        // showing.
                        splitContainer1.Panel2.Controls.Add(mainTabControl);
                        splitContainer1.Panel2.Controls.RemoveAt(0);
                    }
                    // The host box is always read-only here, and the password is editable only for
                    // directly reached systems.
                    if (computer.MeshServer == null) txtHostName.Text = computer.HostName; else txtHostName.Text = "(Mesh Route)";
                    txtUserName.Text = computer.Username;
                    txtPassword.Text = computer.Password;
                    txtHostName.Enabled = false;
                    txtPassword.Enabled = (computer.MeshServer == null);
                    // The title prefers the user-assigned name and falls back to the host name.
                    if (computer.FrendlyName != null)
                    {
                        this.Text = Title + " - " + computer.FrendlyName;
                    }
                    else
                    {
                        this.Text = Title + " - " + computer.HostName;
                    }
                    // Each state calls RemoveDetails; only Connected then fills the tab and
                    // re-enables commands, in that order.
                    if (computer.State == AmtSystemObjState.Disconnected)
                    {
                        connectButton.Text = AMT_Info_Browser.Properties.Resources.Connectbutton;
                        connectButton.Enabled = true;
                        connectButton.Refresh();
                        RemoveDetails();
                    }
                    else if (computer.State == AmtSystemObjState.Connected)
                    {
                        connectButton.Text = AMT_Info_Browser.Properties.Resources.Disconnectbutton;
                        connectButton.Enabled = true;
                        connectButton.Refresh();
                        RemoveDetails();
                        UpdateTabAssets(computer);
                        RefreshNetworkpolicyTab();
                        EnableControlsAfterConnect(computer);
                    }
                    else if (computer.State == AmtSystemObjState.Connecting)
                    {
                        connectButton.Text = AMT_Info_Browser.Properties.Resources.Abortconnection;
                        connectButton.Enabled = true;
                        connectButton.Refresh();
                        RemoveDetails();
                    }
                }
            }
            mainTabControl.ResumeLayout();
        }

        
        /// <summary>
        /// Shows the account dialog for a connected system and, on OK, replaces all ACL entries
        /// with the dialog's array. Root and mesh nodes return early, and exceptions are reported
        /// and shown.
        /// </summary>
        private void btnViewUsrAcc_Click(object sender, EventArgs e)
        {
            if ((mainTreeView == null) || (mainTreeView.SelectedNode == null)) return;
            TreeNode tnDevType = mainTreeView.SelectedNode;
            if (tnDevType.Tag.GetType() != typeof(AmtSystem)) return;
            AmtSystem computer = (AmtSystem)tnDevType.Tag;
            if ((computer == null) || (computer.State != AmtSystemObjState.Connected)) { return; }

            try
            {
                if (computer.SecurityAdmin == null) return;
                AmtSecurityAdmin.AmtUserAcl[] aclEntries;
                computer.SecurityAdmin.GetUserAclEntries(out aclEntries);
                // The using block disposes the dialog whether or not it is accepted.
                using (AccessControlSetupForm dlg = new AccessControlSetupForm(aclEntries, true))
                {
                    if (dlg.ShowDialog(this) == DialogResult.OK)
                    {
                        computer.SecurityAdmin.ResetUserAclEntries(dlg.aclArray);
                    }
                }
            }
            catch (Exception ex)
            {
                ManageabilityControls.AutoUpdate.ReportCrash(System.Windows.Forms.Application.ProductName, ex.ToString());
                MessageBox.Show(ex.Message + "\n\n" + ex.GetType().ToString() + "\n" + ex.StackTrace, AMT_Info_Browser.Properties.Resources.Exception);
            }

        }

        /// <summary>
        /// Opens the system's WebURL with the shell's default handler, only while the selected
        /// system is connected.
        /// </summary>
        private void linkHTTPInterface_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if ((mainTreeView == null) || (mainTreeView.SelectedNode == null)) return;
            TreeNode tnDevType = mainTreeView.SelectedNode;
            if (tnDevType.Tag.GetType() != typeof(AmtSystem)) return;
            AmtSystem computer = (AmtSystem)tnDevType.Tag;
            if ((computer != null) && (computer.State == AmtSystemObjState.Connected))
            {
                try
                {
                    // We should use WebURL instead of "http://" for TR #336127 
                    System.Diagnostics.Process.Start(computer.WebURL);
                }
                catch (Exception ex)
                {
                    ManageabilityControls.AutoUpdate.ReportCrash(System.Windows.Forms.Application.ProductName, ex.ToString());
                    MessageBox.Show(ex.Message + "\n\n" + ex.GetType().ToString() + "\n" + ex.StackTrace, AMT_Info_Browser.Properties.Resources.Exception);
                }
            }
        }
    }

}
