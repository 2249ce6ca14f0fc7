/*
 * Drives the main window's computer tree, its file and export menu actions, and remote power
 * control of Intel AMT machines. Computer nodes carry an AmtSystem in their Tag, and per-computer
 * user choices are kept on that system's own Tag, cast to ISDUUtils.UserOptions. The remote
 * control button reads the radio buttons and records the choice in those options. It then either
 * hands off to OpenTerminal for boot-to-BIOS or image boot, or sends a power command with
 * SendRemoteControl directly. Power state is read on a worker thread (btnGetState_Click, then
 * ReadPowerState) and shown through ShowPowerState, which moves to the UI thread and drops the
 * result if another node is selected by then.
 */
using ManageabilityStack;
using ManageabilityControls;
using MeshCommon;

namespace AMT_Info_Browser
{
    using System;
    using System.IO;
    using System.Text;
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System.Collections;
    using System.Security.Cryptography.X509Certificates;
    using System.Web.SessionState;
    using System.Configuration.Install;
    using System.Threading;
    using System.Windows.Forms;
    using System.Security.Cryptography;
    

    public partial class MainForm : System.Windows.Forms.Form
    {

        /// <summary>
        /// Create the tree node name
        /// </summary>
        private string GetNodeName(TreeNode n)
        {

            // A node without a Tag has no label, so callers must accept a null result.
            if (n.Tag == null) return null;

            // The check compares exact runtime types, so a Tag of a type derived from AmtSystem is
            // not matched and ends in the final null return.
            if (n.Tag.GetType() == typeof(AmtSystem))
            {

                string r = "";
                AmtSystem obj = (AmtSystem)n.Tag;

                // Both MeshId and FrendlyName must be set for the friendly name to be used; if
                // either is null the host name is used instead, e.g. MeshId null with FrendlyName
                // set still gives HostName.
                if ((obj.MeshId != null)&&(obj.FrendlyName!=null))
                {
                    // Without a mesh server the friendly name is returned before MeshInfo is read,
                    // so MeshInfo may be null on this path; with a mesh server MeshInfo is
                    // dereferenced below and must not be null.
                    if (obj.MeshServer == null) return obj.FrendlyName;

                    // Whichever type MeshInfo has, the returned text is FrendlyName; the
                    // powerstate comparison does not change the label.
                    if (obj.MeshInfo.GetType() == typeof(MeshInterface.MeshSwarmServer.NodeSummaryInfo))
                    {
                        MeshInterface.MeshSwarmServer.NodeSummaryInfo nodeinfo = (MeshInterface.MeshSwarmServer.NodeSummaryInfo)obj.MeshInfo;
                        if (nodeinfo.powerstate <= 6) return obj.FrendlyName;
                        return obj.FrendlyName;
                    }
                    else if (obj.MeshInfo.GetType() == typeof(MeshInterface.NodeTrak))
                    {
                        return obj.FrendlyName;
                    } else {
                        return obj.FrendlyName;
                    }
                } else {

                    // r starts empty, so the label is just the host name; a null HostName yields
                    // an empty string, because string concatenation treats null as empty.
                    r += obj.HostName;
                    return r;
                }
            }
            
            // Reached for any Tag whose type is not exactly AmtSystem.
            return null;

        }

        #region TreeCode

        /// <summary>
        /// Delete removes the selected computer after a Yes answer, from both the discovery list
        /// and the tree; Ctrl+F3 reveals the debug information menu item.
        /// </summary>
        private void mainTreeView_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // found is needed because itemtoremove still holds the last item visited when no host
            // name matches, and that item must not be removed.
            bool found = false;
            if (e.KeyCode == System.Windows.Forms.Keys.Delete)
            {
                TreeNode n = mainTreeView.SelectedNode;
                // The root node itself can never be deleted this way.
                if ((n != null) && (n != rootNode))
                {
                    if (MessageBox.Show(this, global::AMT_Info_Browser.Properties.Resources.Removeselectitemmsg, global::AMT_Info_Browser.Properties.Resources.Removeselectitemmsgtle, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        ListViewItem itemtoremove = null;
                        // Every non-root node selected here is assumed to hold an AmtSystem; any
                        // other Tag type makes this cast throw InvalidCastException.
                        AmtSystem corpdevice = (AmtSystem)n.Tag;

                        // Linear search by exact, case-sensitive host name equality; only the
                        // first matching list item is removed, so further items with the same host
                        // name stay.
                        for (int i = 0; i < discoveryListView.Items.Count; i++)
                        {
                            itemtoremove = discoveryListView.Items[i];
                            AmtDiscovery2.AmtDiscoveredComputer CurrentDevice = (AmtDiscovery2.AmtDiscoveredComputer)itemtoremove.Tag;
                            if (corpdevice.HostName == CurrentDevice.Hostname)
                            {
                                found = true; ;
                                break;
                            }
                        }

                        // Example: two list items, neither matching; the loop ends with
                        // itemtoremove on the second item and found false, so nothing is removed.
                        if (itemtoremove != null)
                        {
                            if (found)
                                discoveryListView.Items.Remove(itemtoremove);
                        }

                        ((AmtSystem)(n.Tag)).Disconnect();

                        RemoveDetails();

                        // Only a direct child of rootNode is removed by this call.
                        rootNode.Nodes.Remove(n);
                    }
                }
            }
            else if (e.KeyCode == Keys.F3 && e.Control)
            {
                // e.Handled marks the keystroke as consumed.
                debugInformationToolStripMenuItem.Visible = true;
                e.Handled = true;
            }

        }

        /// <summary>
        /// Fetches the power state when the tab at index 2 is chosen, but only for a connected
        /// system reached without a mesh server; any exception is swallowed so a tab switch never
        /// fails.
        /// </summary>
        private void tabAMTControl_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            TreeNode treenode = this.mainTreeView.SelectedNode;

            // Nothing is done unless the selected node holds exactly an AmtSystem.
            if ((treenode == null) || (treenode.Tag == null) || (treenode.Tag.GetType() != typeof(AmtSystem))) return;

            AmtSystem obj = (AmtSystem)treenode.Tag;

            // If we selected the Remote Control tab, display the power state.
            try
            {
                if (mainTabControl.SelectedIndex == 2)
                {
                    // btnGetState_Click reads the selected node again and starts a background
                    // read, so the tab switch does not wait for the device.
                    if ((obj.MeshServer == null) && (obj.State == AmtSystemObjState.Connected)) btnGetState_Click(this, null);
                }
            }
            catch
            { 
            }
        }

        #endregion

        #region Form Events

        private void AddIntelAMTToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            // Passes the menu click straight to the manual add button handler with the same sender
            // and arguments.
            manualAddButton_Click(sender, e);
        }

        private void saveComputersToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            // With no root node there are no computers to save.
            if (rootNode == null) return;

            saveFileDialog.Title = "Save Intel AMT Computers";
            saveFileDialog.DefaultExt = "xml";
            saveFileDialog.FileName = "computers.xml";
            saveFileDialog.Filter = "XML Files (*.xml)|*.xml";
            if (saveFileDialog.ShowDialog(this) == DialogResult.OK)
            {
                // Only direct children of rootNode whose Tag is exactly AmtSystem are saved, each
                // as an AmtSerialSystemSettings snapshot; a child with a null Tag would throw
                // here.
                ArrayList Devices = new ArrayList();
                foreach (TreeNode n in rootNode.Nodes)
                {
                    if (n.Tag.GetType() == typeof(AmtSystem))
                    {
                            AmtSystem obj = (AmtSystem)n.Tag;
                            Devices.Add(new AmtSerialSystemSettings(obj));
                    }
                }
                // FileMode.Create truncates an existing file, so the saved list replaces the old
                // one completely.
                FileStream FS = new FileStream(saveFileDialog.FileName, System.IO.FileMode.Create);
                // The XML text is encoded with Encoding.Default, the system ANSI code page, and
                // the load handler decodes with the same encoding, so both sides must keep
                // matching.
                byte[] data = System.Text.Encoding.Default.GetBytes(ISDUUtils.Serialize(Devices.ToArray(typeof(AmtSerialSystemSettings)), typeof(AmtSerialSystemSettings[])));
                FS.Write(data, 0, data.Length);
                FS.Close();
            }
        }

        private void loadComputersToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            openFileDialog.Title = "Open Intel AMT Computers";
            openFileDialog.DefaultExt = "xml";
            openFileDialog.FileName = "computers.xml";
            openFileDialog.Filter = "XML Files (*.xml)|*.xml";
            if (openFileDialog.ShowDialog(this) == DialogResult.OK)
            {
                // The whole file is read into a buffer sized from its length; the int cast limits
                // this to files under 2 GB.
                FileStream FS = new FileStream(openFileDialog.FileName, System.IO.FileMode.Open);
                byte[] data = new byte[FS.Length];
                FS.Read(data, 0, (int)FS.Length);
                FS.Close();
                String str = System.Text.Encoding.Default.GetString(data);
                // The XML is turned back into an AmtSerialSystemSettings array, the same type the
                // save handler writes.
                AmtSerialSystemSettings[] Devices = (AmtSerialSystemSettings[])ISDUUtils.Unserialize(str, typeof(AmtSerialSystemSettings[]));

                foreach (AmtSerialSystemSettings d in Devices)
                {
                    TreeNode treenode = new TreeNode(d.Hostname + " / " + d.Username, 16, 16);
                    // Each entry is rebuilt into a live system by GetSystem and handed to
                    // AddComputer, which owns inserting it into the tree.
                    AddComputer(d.GetSystem());
                }
            }
        }

        private void exitToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            // Application.Exit closes every open form of the application and ends its message
            // loops.
            Application.Exit();
        }


        private void disconnectToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            foreach (ListViewItem n in discoveryListView.SelectedItems)
            {
                AmtSystem obj = (AmtSystem)n.Tag;
                // Systems already in the Disconnected state are skipped, so a second click sends
                // no second Disconnect.
                if (obj.State != AmtSystemObjState.Disconnected) obj.Disconnect();
            }
        }

        private void ExportData_Click(object sender, System.EventArgs e)
        {
            saveFileDialog.Title = "Export as CSV file";
            saveFileDialog.DefaultExt = "csv";
            saveFileDialog.FileName = "EventLog.csv";
            saveFileDialog.Filter = "Comma Seperated Values (*.csv)|*.csv";

            if (saveFileDialog.ShowDialog(this) == DialogResult.OK)
            {
                try
                {
                    // An existing file is deleted first; if that fails, for example because it is
                    // locked, a message is shown and nothing is written.
                    if (File.Exists(saveFileDialog.FileName))
                        File.Delete(saveFileDialog.FileName);
                }

                catch
                {
                    MessageBox.Show(global::AMT_Info_Browser.Properties.Resources.Filenotopenmsg);
                    return;
                }

                string csvfilename = saveFileDialog.FileName;
                StreamWriter outStream = null;
                try
                {
                    // append is false, so the writer starts a new file.
                    outStream = new StreamWriter(csvfilename, false);
                    
                    // Header row: column captions joined by ", " with a line break after the last,
                    // e.g. columns Time, Source, Text give "Time, Source, Text".
                    for (int i = 0; i < eventLogListView.Columns.Count; i++)
                    {
                        outStream.Write(eventLogListView.Columns[i].Text);
                        if (i == eventLogListView.Columns.Count - 1)
                        {
                            outStream.Write(outStream.NewLine);
                        }

                        else
                        {
                            outStream.Write(", ");
                        }
                    }

                    // Each row writes its subitems by column index; a row with fewer subitems than
                    // columns throws, which the catch below reports as a failed export.
                    for (int i = 0; i < eventLogListView.Items.Count; i++)
                    {
                        for (int j = 0; j < eventLogListView.Columns.Count; j++)
                        {
                            outStream.Write(eventLogListView.Items[i].SubItems[j].Text);
                            if (j == eventLogListView.Columns.Count - 1)
                            {
                                outStream.Write(outStream.NewLine);
                            }
                            else
                            {
                                outStream.Write(", ");
                            }
                        }

                    }
                    // The stream is closed before the success message so the file is complete when
                    // the user sees it.
                    outStream.Close();
                    MessageBox.Show(global::AMT_Info_Browser.Properties.Resources.Exportcompletedmsg, global::   AMT_Info_Browser.Properties.Resources.Exportcompletedmsgtle); 
                }
                catch
                {
                    // On failure the writer is closed to release the file handle; whatever was
                    // written before the error stays in the file.
                    if (outStream != null) outStream.Close();
                    MessageBox.Show(global::AMT_Info_Browser.Properties.Resources.Exportfailmsg, global::AMT_Info_Browser.Properties.Resources.Exportfailmsgtle);
                }

            }
        }

        /// <summary>
        /// Releases the runtime callable wrapper of a COM object through Marshal.ReleaseComObject;
        /// a non-COM argument makes that call throw, and the empty catch ignores it.
        /// </summary>
        void NAR(object o)
        {
            try
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(o);
            }
            catch{}
            finally { o = null; }
        }

        private void exportDataToolStripMenuItem_Click(object sender, System.EventArgs e)
        {

            // Collects the AmtSystem tags of the tree through ISDUUtils.GetNodeTagsofTypeRec,
            // starting from rootNode.
            ArrayList Devices = ISDUUtils.GetNodeTagsofTypeRec(rootNode, typeof(AmtSystem));
            if (Devices == null || Devices.Count == 0)
            {

                MessageBox.Show(global::AMT_Info_Browser.Properties.Resources.Nodatamsg, global::AMT_Info_Browser.Properties.Resources.Nodatamsgtle);
                return;

            }

            // The same no-data message covers both an empty tree and a tree where no system is
            // Connected.
            int connectedSystems = 0;
            foreach (AmtSystem obj in Devices)
            {
                if (obj.State == AmtSystemObjState.Connected) connectedSystems++;
            }

            if (connectedSystems == 0)
            {
                MessageBox.Show(global::AMT_Info_Browser.Properties.Resources.Nodatamsg, global::AMT_Info_Browser.Properties.Resources.Nodatamsgtle);
                return;
            }

            saveFileDialog.Title = "Export Data";
            saveFileDialog.DefaultExt = "csv";
            saveFileDialog.FileName = "ExportData.csv";
            saveFileDialog.Filter = "Comma Seperated Values (*.csv)|*.csv";

            // Cancelling the dialog ends the export with nothing written.
            if (saveFileDialog.ShowDialog(this) != DialogResult.OK) return;

            try
            {
                // A file that already exists is removed first, so ExportConfig starts from a file
                // name that is not present; a failed delete aborts with a message.
                if (File.Exists(saveFileDialog.FileName)) File.Delete(saveFileDialog.FileName);
            }
            catch
            {
                MessageBox.Show(global::AMT_Info_Browser.Properties.Resources.Filenotopenmsg);
                return;
            }

            // Every connected system is exported in tree order to the same file name; the first
            // false result from ExportConfig stops the rest.
            foreach (AmtSystem obj in Devices)
            {
                if (obj.State == AmtSystemObjState.Connected)
                {
                    if (!ISDUUtils.ExportConfig(obj, saveFileDialog.FileName)) break;
                }
            }


        }


        #endregion

        private void btnRemoteControl_Click(object sender, System.EventArgs e)
        {
            try
            {
                // With no selected node this dereference throws and the catch at the end routes it
                // to ErrorDisconnection; a Tag that is not an AmtSystem fails the cast the same
                // way.
                AmtSystem Computer = (AmtSystem)mainTreeView.SelectedNode.Tag;
                if ((Computer == null) || (Computer.State == AmtSystemObjState.Disconnected || Computer.State == AmtSystemObjState.Error)) return;
                // If the network check fails the click ends silently, with no message.
                if (ISDUUtils.GetNetworkStatus(Computer) == false) return;

                // For a floppy or CD drive boot, the CdromRedirect and FloppyRedirect values in
                // the per-user application registry key are overwritten before the command is
                // prepared.
                if ((remoteCmdBootImageRadioButton.Checked == true) && (Floppyradio.Checked ||CDradio.Checked||Imageradio.Checked))
                {
                    if (Floppyradio.Checked || CDradio.Checked)
                    {
                        System.Windows.Forms.Application.UserAppDataRegistry.SetValue("CdromRedirect", "");
                        System.Windows.Forms.Application.UserAppDataRegistry.SetValue("FloppyRedirect", "");
                    }
                }

                // This reading is shown at once and handed to OpenTerminal, which uses it to pick
                // between reset and power up; underscores in the state name become spaces, e.g.
                // "A_B" shows as "A B".
                AmtRemoteControl.AmtPowerStates CurrentPowerState = Computer.Remote.GetSystemPowerState();

                Currentstatelabel.Text = CurrentPowerState.ToString().Replace("_", " ");

                // Image boot path: the chosen source is recorded in ImageOptions and OpenTerminal
                // does the work; when no source radio is checked the click ends here.
                if (remoteCmdBootImageRadioButton.Enabled && remoteCmdBootImageRadioButton.Checked)
                {
                    if (Floppyradio.Checked)
                    {
                        ((ISDUUtils.UserOptions)(Computer.Tag)).ImageOptions = ISDUUtils.AmtImageReboot.RebootWithFloppy;
                    }
                    else if (CDradio.Checked)
                    {
                        
                        ((ISDUUtils.UserOptions)(Computer.Tag)).ImageOptions = ISDUUtils.AmtImageReboot.RebootWithCDDrive;
                    }
                    else if (Imageradio.Checked)
                    {
                        // An image boot needs ImageOptions to be RebootWithCDImage or
                        // RebootWithFloppyImage already, set when the image file was chosen;
                        // otherwise the user is asked to pick one and nothing is sent.
                        if (((ISDUUtils.UserOptions)(Computer.Tag)).ImageOptions != ISDUUtils.AmtImageReboot.RebootWithCDImage &&((ISDUUtils.UserOptions)(Computer.Tag)).ImageOptions != ISDUUtils.AmtImageReboot.RebootWithFloppyImage)
                        {
                            MessageBox.Show(global::AMT_Info_Browser.Properties.Resources.Imageselect, global::AMT_Info_Browser.Properties.Resources.Imageselecttitle);
                            return;
                        }
                    }
                    else { return; }
                    ((ISDUUtils.UserOptions)(Computer.Tag)).RebootOptions = ISDUUtils.AmtRebootOption.None;
                    mainTreeView.SelectedNode.Tag = Computer;
                    // RebootOptions was just set to None, so OpenTerminal skips its BIOS branch
                    // and takes the image branch when the image radio is enabled.
                    OpenTerminal(CurrentPowerState);
                    ((ISDUUtils.UserOptions)(Computer.Tag)).BootConsoleEnabled = false;
                    mainTreeView.SelectedNode.Tag = Computer;
                    // Returning here skips the power state refresh at the end of the method.
                    return;
                }

                // Every choice except power off goes this way; power off is handled in the else
                // branch below.
                if (remoteCmdPowerOffRadioButton.Checked == false)
                {

                    // Check if we need to change any settings before issuing the reboot
                    if (remoteCmdBootBiosRadioButton.Checked == true)
                    {
                        ((ISDUUtils.UserOptions)(Computer.Tag)).RebootOptions = ISDUUtils.AmtRebootOption.BootWithBIOS;
                        mainTreeView.SelectedNode.Tag = Computer;
                        // For boot to BIOS, OpenTerminal chooses between reset and power up from
                        // CurrentPowerState and sends the command itself.
                        OpenTerminal(CurrentPowerState);
                    }
                    else
                    {
                        if (remoteCmdWarmResetRadioButton.Checked == true)
                        {
                            ((ISDUUtils.UserOptions)(Computer.Tag)).RebootOptions = ISDUUtils.AmtRebootOption.Reset;
                        }
                        else if (remoteCmdPowerCycleRadioButton.Checked == true)
                        {
                            ((ISDUUtils.UserOptions)(Computer.Tag)).RebootOptions = ISDUUtils.AmtRebootOption.CyclePwrOFFOn;
                        }
                        else if (remoteCmdPowerOnRadioButton.Checked == true)
                        {
                            ((ISDUUtils.UserOptions)(Computer.Tag)).RebootOptions = ISDUUtils.AmtRebootOption.PowerUp;
                        }

                        // The state is read again just before the command is chosen, so the sleep
                        // checks below use a current value rather than the one read at the start.
                        CurrentPowerState = Computer.Remote.GetSystemPowerState();
                        Currentstatelabel.Text = CurrentPowerState.ToString().Replace("_", " ");
                        // AG_RESET is the default command; each branch below replaces it and fills
                        // the three message texts for its option.
                        byte op = AmtRemoteControl.AG_RESET;
                        string message = "", messagetitle = "", messagefail = "";

                        if (((ISDUUtils.UserOptions)(Computer.Tag)).RebootOptions == ISDUUtils.AmtRebootOption.Reset)
                        {
                            messagetitle = global::AMT_Info_Browser.Properties.Resources.Resetconfirmationmsgtle;
                            message = global::AMT_Info_Browser.Properties.Resources.Resetconfirmationmsg;
                            messagefail = global::AMT_Info_Browser.Properties.Resources.Resetfailmsg;
                            // A reset cannot wake a sleeping machine, so for PowerSleep or PowerSleepSuspend
                            // the reset turns into a power up.
                            if ((CurrentPowerState == AmtRemoteControl.AmtPowerStates.PowerSleep) || (CurrentPowerState == AmtRemoteControl.AmtPowerStates.PowerSleepSuspend))
                            {
                                // Example: Reset chosen while the machine is in PowerSleep; the
                                // dialog still shows the reset texts, but AG_POWER_UP is sent, and
                                // because op is no longer AG_RESET the open terminal form is kept.
                                op = AmtRemoteControl.AG_POWER_UP;
                            }
                        }
                        if (((ISDUUtils.UserOptions)(Computer.Tag)).RebootOptions == ISDUUtils.AmtRebootOption.PowerUp)
                        {
                            messagetitle = global::AMT_Info_Browser.Properties.Resources.Powerupconfirmationmsgtle;
                            message = global::AMT_Info_Browser.Properties.Resources.Powerupconfirmationmsg;
                            messagefail = global::AMT_Info_Browser.Properties.Resources.Powerupfailmsg;
                            // Power up sends AG_POWER_UP whatever the current state is.
                            op = AmtRemoteControl.AG_POWER_UP;
                        }

                        if (((ISDUUtils.UserOptions)(Computer.Tag)).RebootOptions == ISDUUtils.AmtRebootOption.CyclePwrOFFOn)
                        {
                            // Power cycle sends AG_CYCLE_PWR_OFF_ON unless the check below remaps
                            // it.
                            op = AmtRemoteControl.AG_CYCLE_PWR_OFF_ON;
                            messagetitle = global::AMT_Info_Browser.Properties.Resources.Powercycleconfirmationtle;
                            message = global::AMT_Info_Browser.Properties.Resources.Powercycleconfirmation;
                            messagefail = global::AMT_Info_Browser.Properties.Resources.Powercyclefail;
                            // A power cycle of a machine in PowerSleepSuspend is sent as a power up instead;
                            // PowerSleep is not remapped here, unlike the reset case.
                            if (CurrentPowerState == AmtRemoteControl.AmtPowerStates.PowerSleepSuspend)
                            {
                                op = AmtRemoteControl.AG_POWER_UP;
                            }
                        }

                        // Answering No sends nothing, but the image option is still reset to
                        // NoImageReboot below.
                        if (MessageBox.Show(this, message, messagetitle, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                        {
                            // Only a real reset disposes the terminal form and clears ControlForm;
                            // a power up or power cycle leaves it open.
                            if (op == AmtRemoteControl.AG_RESET)
                            {
                                if (Computer.ControlForm != null)
                                {
                                    ((TerminalForm)Computer.ControlForm).DisposeTerminal();
                                    Computer.ControlForm = null;
                                }
                            }
                            // The command goes out with the same fixed arguments as the power-down
                            // command; only op differs between them.
                            AmtCallStatus result = Computer.Remote.SendRemoteControl(op, 343, 0, 0, 0, 0);
                            // BUFFER_TOO_SMALL is treated as success along with SUCCESS; any other
                            // status is shown to the user with the failure text.
                            if ((result != AmtCallStatus.SUCCESS) && (result != AmtCallStatus.BUFFER_TOO_SMALL))
                            {
                                MessageBox.Show(messagefail + " : " + result.ToString());
                            }

                            // After a confirmed command the state is read here and again at the
                            // end of the method, so two background reads are started.
                            btnGetState_Click(this, null);
                        }
                        ((ISDUUtils.UserOptions)(Computer.Tag)).ImageOptions = ISDUUtils.AmtImageReboot.NoImageReboot;
                         // The selected node's Tag is set to Computer again after ImageOptions is
                         // cleared.
                         mainTreeView.SelectedNode.Tag = Computer;
                    }
                }
                else
                {
                    // Power off asks for its own confirmation and uses only the AG_POWER_DOWN
                    // command.
                    if (MessageBox.Show(global::AMT_Info_Browser.Properties.Resources.Powerdownconfirmation, global::AMT_Info_Browser.Properties.Resources.Powerdownconfirmationtle, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                    {
                        const byte op = AmtRemoteControl.AG_POWER_DOWN;

                        // An open terminal is shut down first: serial is stopped, the thread
                        // pauses 100 ms, the form is closed and the reference cleared, all before
                        // the power-down is sent.
                        if (Computer.ControlForm != null)
                        {
                            ((TerminalForm)Computer.ControlForm).StopSerial();
                            Thread.Sleep(100);
                            ((TerminalForm)Computer.ControlForm).Close();
                            Computer.ControlForm = null;
                        }

                        AmtCallStatus result = Computer.Remote.SendRemoteControl(op, 343, 0, 0, 0, 0);
                        if ((result != AmtCallStatus.SUCCESS) && (result != AmtCallStatus.BUFFER_TOO_SMALL))
                        {
                            // The failure text and the status name are joined directly, with no
                            // separator between them.
                            MessageBox.Show(global::AMT_Info_Browser.Properties.Resources.Powerdownfailmsg + result.ToString());
                        }
                    }
                }

                // Every path that reaches here refreshes the shown power state; the image boot
                // path and the early returns do not.
                btnGetState_Click(this, null);
            }
            catch (Exception)
            {
                // Any exception in the whole handler, including one from a dialog or the terminal
                // form, is treated as a lost connection.
                ErrorDisconnection();
            }
        }

        /// <summary>
        /// Works on the selected node's system, so the caller must have left the same computer
        /// selected; the BIOS branch resets or powers up into setup, and the image branch boots
        /// from a redirected image.
        /// </summary>
        private void OpenTerminal(AmtRemoteControl.AmtPowerStates CurrentPowerState)
        {
            TreeNode treenode = this.mainTreeView.SelectedNode;
            AmtSystem Computer = (AmtSystem)treenode.Tag;
            // The BIOS branch needs the BIOS radio enabled and RebootOptions set to BootWithBIOS;
            // otherwise the image branch runs when the image radio is enabled.
            if (remoteCmdBootBiosRadioButton.Enabled && ((ISDUUtils.UserOptions)(Computer.Tag)).RebootOptions == ISDUUtils.AmtRebootOption.BootWithBIOS)
            {
                ((ISDUUtils.UserOptions)(Computer.Tag)).ImageOptions = ISDUUtils.AmtImageReboot.NoImageReboot;
                byte op = AmtRemoteControl.AG_POWER_UP;
                // Boot to BIOS must reset a machine that is running (PowerOn or PowerSleepLight), but must
                // power up a machine in any other state; a reset sent to a machine that is off
                // would not boot it into setup.
                if (((CurrentPowerState == AmtRemoteControl.AmtPowerStates.PowerOn) || (CurrentPowerState == AmtRemoteControl.AmtPowerStates.PowerSleepLight)))
                {
                    // Example: state PowerSleepLight gives AG_RESET; any other state, including
                    // Unknown, keeps AG_POWER_UP.
                    op = AmtRemoteControl.AG_RESET;
                }

                // The connection is checked only after op is chosen; a system that is not
                // Connected returns without a message.
                if (Computer == null || Computer.State != AmtSystemObjState.Connected) return;

                if (MessageBox.Show(global::AMT_Info_Browser.Properties.Resources.Bootbiosconfirmation, global::AMT_Info_Browser.Properties.Resources.Bootbiosconfirmationtle, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                {
                    // When reached through a mesh server, a SOL tunnel is set up once and its port
                    // kept in RedirectionOverridePort; a nonzero port means an existing tunnel is
                    // reused.
                    if (Computer.MeshServer != null)
                    {
                        if (Computer.RedirectionOverridePort == 0)
                            Computer.RedirectionOverridePort = MeshTunnelHelper.SetupMeshTunnels(Computer, MeshTunnelHelper.MeshTunnelType.SOL);
                    }
                    // The terminal form is shown before the command is sent.
                    TerminalForm.ShowRemotingForm(Computer, this, true);

                    // For AmtRev 1 the terminal's serial session is stopped, with a 100 ms pause,
                    // before the boot command goes out.
                    if (Computer.AmtRev == 1)
                    {
                        if (Computer.ControlForm != null) ((TerminalForm)Computer.ControlForm).StopSerial();
                        Thread.Sleep(100);
                    }
                    // This call passes boot arguments that the plain power commands leave at zero.
                    AmtCallStatus result = Computer.Remote.SendRemoteControl(op, 343, 0xC1, 8, 0, 1);
                    if ((result != AmtCallStatus.SUCCESS) && (result != AmtCallStatus.BUFFER_TOO_SMALL))
                    {
                        MessageBox.Show(global::AMT_Info_Browser.Properties.Resources.Bootbiosfailmsg, global::AMT_Info_Browser.Properties.Resources.Bootbiosfailmsgtle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
            }
            else if (remoteCmdBootImageRadioButton.Enabled)
            {
                // Same connection rule as the BIOS branch: a system that is not Connected gets no
                // prompt.
                if (Computer == null || Computer.State != AmtSystemObjState.Connected) return;
                // The prompt reuses the reset confirmation text under the remote terminal access
                // title.
                if (MessageBox.Show(global::AMT_Info_Browser.Properties.Resources.Resetconfirmationmsg, global::AMT_Info_Browser.Properties.Resources.RemoteTerminalAccess, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                {
                    if (Computer.MeshServer != null)
                    {
                        if (Computer.RedirectionOverridePort == 0)
                            Computer.RedirectionOverridePort = MeshTunnelHelper.SetupMeshTunnels(Computer, MeshTunnelHelper.MeshTunnelType.SOL);
                    }
                    // Redirection is stopped so both image slots can be set before it is
                    // restarted.
                    TerminalForm tf = TerminalForm.ShowRemotingForm(Computer, this, true);
                    tf.StopRedirect();
                    // Both slots are always filled: the chosen file goes into its slot, and the
                    // other gets blank.img or blank.iso from the startup folder, e.g. a CD image
                    // gives ISO = ofdBootImage.FileName and floppy = blank.img.
                    if (((ISDUUtils.UserOptions)(Computer.Tag)).ImageOptions == ISDUUtils.AmtImageReboot.RebootWithFloppyImage)
                    {
                        tf.SetFloppyImage(new FileInfo(ofdBootImage.FileName));
                    }
                    else
                    {
                        tf.SetFloppyImage(new FileInfo(Application.StartupPath + "\\blank.img"));
                    }

                    if (((ISDUUtils.UserOptions)(Computer.Tag)).ImageOptions == ISDUUtils.AmtImageReboot.RebootWithCDImage)
                    {
                        tf.SetIsoImage(new FileInfo(ofdBootImage.FileName));
                    }
                    else
                    {
                        tf.SetIsoImage(new FileInfo(Application.StartupPath + "\\blank.iso"));
                    }
                    
                    // The boot is sent through the terminal form's own menu handlers, and only if
                    // redirection restarts; if it does not, nothing is sent and no message is
                    // shown.
                    if (tf.StartRedirect())
                    {
                        if (((ISDUUtils.UserOptions)(Computer.Tag)).ImageOptions == ISDUUtils.AmtImageReboot.RebootWithFloppyImage) 
                            tf.remoteBootToRedirectFloppyToolStripMenuItem_Click(this, null);
                        if (((ISDUUtils.UserOptions)(Computer.Tag)).ImageOptions == ISDUUtils.AmtImageReboot.RebootWithCDImage) 
                            tf.remoteBootToRedirectCDToolStripMenuItem_Click(this, null);
                    }
                }
            }
            else
            {
                // With neither the BIOS radio nor the image radio enabled, no terminal is opened.
                return;
            }
        }

        /// <summary>
        /// Starts a background read so the UI thread does not wait on the device; with no node
        /// selected the dereference throws.
        /// </summary>
        private void btnGetState_Click(object sender, System.EventArgs e)
        {
            TreeNode node = this.mainTreeView.SelectedNode;
            AmtSystem obj = (AmtSystem)node.Tag;
            new Thread(new ParameterizedThreadStart(ReadPowerState)).Start(obj);
        }

        /// <summary>
        /// Runs on the worker thread; if reading the state fails, Unknown is shown instead.
        /// </summary>
        private void ReadPowerState(object obj)
        {
            AmtSystem computer = (AmtSystem)obj;
            try
            {
                ShowPowerState(computer, computer.Remote.GetSystemPowerState());
            }
            catch
            {
                // The window may be gone by now; then there is nothing to show the state in.
                try { ShowPowerState(computer, AmtRemoteControl.AmtPowerStates.Unknown); } catch (Exception) { }
            }
        }
        /// <summary>
        /// Matches ShowPowerState's signature so a worker thread can pass it to Invoke.
        /// </summary>
        internal delegate void ShowPowerStateHandler(AmtSystem computer, AmtRemoteControl.AmtPowerStates sysPowerState);

        private void ShowPowerState(AmtSystem computer, AmtRemoteControl.AmtPowerStates sysPowerState)
        {
            // Invoke blocks the worker until the UI thread has run this same method, which then
            // takes the else branch.
            if (this.InvokeRequired) { this.Invoke(new ShowPowerStateHandler(ShowPowerState), new object[] { computer, sysPowerState }); }
            else
            {
                TreeNode treenode;
                try
                {
                    // If the form has already been disposed there is nowhere to show the result,
                    // so it is dropped.
                    treenode = this.mainTreeView.SelectedNode;
                }
                catch (ObjectDisposedException) { return; }
                if ((treenode == null) || (treenode.Tag == null) || (treenode.Tag.GetType() != typeof(AmtSystem))) return;
                AmtSystem sysinfo = (AmtSystem)treenode.Tag;
                // The result is shown only if the same computer object is still selected; a
                // reading for a computer the user has left is discarded.
                if (computer != sysinfo) return;
                if ((computer == null) || (computer.State == AmtSystemObjState.Disconnected || computer.State == AmtSystemObjState.Error))
                {
                    // A disconnected or failed system shows the default label text instead of a
                    // state.
                    Currentstatelabel.Text = global::AMT_Info_Browser.Properties.Resources.Currentstatelabel;
                }
                else
                {
                    // A raw value of 255 leaves the label as it was; any other value is shown by
                    // name with underscores turned into spaces.
                    if ((int)sysPowerState != 255)
                    {
                        Currentstatelabel.Text = sysPowerState.ToString().Replace("_", " ");
                    }
                }
            }
        }

        private void radPwrOn_CheckedChanged_1(object sender, EventArgs e)
        {
            // Passes the fixed value 8 to SetRemoteControlTabOptions whenever this radio's checked
            // state changes.
            SetRemoteControlTabOptions(8);
        }

    }
}
