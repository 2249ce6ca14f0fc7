/*
 * Runs a terminal window for a serial-over-LAN session with a managed computer, or for a serial
 * link carried over a stream passed in directly. On load it turns saved settings into menu check
 * marks, fills the floppy and CD-ROM redirect menus from local drives, and then either hooks the
 * computer's state changes and connects, or starts the serial driver on the stream at once. When
 * the computer reports Connected, the state handler calls StartSerial, which attaches the driver's
 * events and creates the TCP redirector; StopSerial undoes both steps. A background thread polls
 * power state and redirector statistics every five seconds and passes them to SetPowerStateLabel
 * on the UI thread through Invoke. Relay callbacks copy bytes from accepted TCP clients into the
 * serial driver, and FormClosed tears everything down in a fixed order before saving settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using ManageabilityStack;

using Microsoft.Win32;
using System.IO;
using System.Net.Sockets;
using ManageabilityControls.Properties;
using System.Threading;


namespace ManageabilityControls
{
    public partial class TerminalForm : Form
    {
        /// <summary>
        /// The order of steps matters here. Saved image paths are resolved before the drive scan,
        /// so a saved path wins over the first drive found. The Simplified and LocalTerminalMode
        /// blocks run after the serial-port block, so each mode can hide more items on top of what
        /// earlier blocks hid.
        /// </summary>
        private void TerminalForm_Load(object sender, EventArgs e)
        {
            // A silent form is pushed far off-screen and out of the taskbar instead of being
            // hidden, so it still loads and its handlers still run.
            if (Silent) { this.Left = 20000; ShowInTaskbar = false; }

            // Adjust size to fit screen (small).
            if (this.Height + 80 >= SystemInformation.PrimaryMonitorSize.Height) this.Height = SystemInformation.PrimaryMonitorSize.Height - 80;

            // Set some options
            string kt = Settings.Default.KeyTranslation;
            // A missing or empty setting falls back to "ANSI". Only the exact string "VT100"
            // selects UTF-8 emulation; any other value checks the ANSI item instead.
            if (kt == null || kt.Length == 0) kt = "ANSI";
            bool vt100 = (kt.CompareTo("VT100") == 0);
            aNSIExtendedASCIIToolStripMenuItem.Checked = !vt100;
            vT100UTF8ToolStripMenuItem.Checked = vt100;
            // The control reads the checked menu item, so the emulation mode and the menu can't
            // disagree.
            terminalControl.UTF8TerminalEmulation = vT100UTF8ToolStripMenuItem.Checked;

            kt = Settings.Default.SpecialKeyTranslation;
            // Only "Intel", "Alternate" and "VT100+" check an item; any other stored value leaves
            // all three unchecked.
            if (kt == null || kt.Length == 0) kt = "Intel";
            vT100IntelToolStripMenuItem.Checked = kt.Equals("Intel");
            alternateToolStripMenuItem.Checked = kt.Equals("Alternate");
            vT100F1ESCOPToolStripMenuItem.Checked = kt.Equals("VT100+");

            // Values 1, 2 and 3 each check exactly one of three items. Any other value leaves the
            // designer's check states as they are.
            switch (Settings.Default.RedirectStart)
            {
                case 1: { immediatelyToolStripMenuItem.Checked = true; gracefullyToolStripMenuItem.Checked = false; onResetToolStripMenuItem.Checked = false; break; }
                case 2: { immediatelyToolStripMenuItem.Checked = false; gracefullyToolStripMenuItem.Checked = true; onResetToolStripMenuItem.Checked = false; break; }
                case 3: { immediatelyToolStripMenuItem.Checked = false; gracefullyToolStripMenuItem.Checked = false; onResetToolStripMenuItem.Checked = true; break; }
            }

            // Start setup redirection
            if (floppyImagePath != null && floppyImagePath.Length > 0)
            {
                // A value of one or two characters is treated as a drive name such as "A:" and
                // shown as is. A longer value is an image file, and only its file name is shown.
                // If FileInfo throws, the path is set to null, so the drive scan below can pick a
                // drive in its place.
                if (floppyImagePath.Length > 2)
                {
                    try { floppyPathLabel.Text = (new FileInfo(floppyImagePath)).Name; }
                    catch (Exception) { floppyImagePath = null; }
                }
                else { floppyPathLabel.Text = floppyImagePath; }
                // The image-file item is checked only when a long path survived. For example,
                // "C:\img\boot.img" checks it and shows "boot.img", while "A:" leaves it
                // unchecked.
                redirectToImageFileToolStripMenuItem.Checked = (floppyImagePath != null && floppyImagePath.Length > 2);
            }
            if (cdromImagePath != null && cdromImagePath.Length > 0)
            {
                if (cdromImagePath.Length > 2)
                {
                    try { cdromPathLabel.Text = (new FileInfo(cdromImagePath)).Name; }
                    catch (Exception) { cdromImagePath = null; }
                }
                else { cdromPathLabel.Text = cdromImagePath; }
                redirectToImageFileToolStripMenuItem1.Checked = (cdromImagePath != null && cdromImagePath.Length > 2);
            }

            // These items stay hidden unless the scan below finds at least one drive of the
            // matching kind.
            toolStripMenuItem4.Visible = false;
            toolStripMenuItem5.Visible = false;

            // Each new item is inserted at index 0, so drives found later end up above earlier
            // ones. For example, CD-ROM drives D and E are listed with E first.
            for (char c = 'A'; c <= 'Z'; c++)
            {
                // Mono refuses a drive letter that names no drive, where Windows answers NoRootDirectory.
                DriveInfo di;
                try { di = new DriveInfo(c.ToString()); } catch (ArgumentException) { continue; }
                if (di.DriveType == DriveType.Removable)
                {
                    // Only removable drives on A or B count as floppies; removable drives on other
                    // letters get no menu item.
                    if (c == 'A' || c == 'B')
                    {
                        // Floppy
                        ToolStripMenuItem tsmi = new ToolStripMenuItem(string.Format(Resources.Term_Tool_Redirect, c + ":"));
                        tsmi.Tag = c.ToString();
                        tsmi.Click += new System.EventHandler(redirectDriveMenuItem1_Click);
                        changeTargetFloppyToolStripMenuItem.DropDownItems.Insert(0, tsmi);
                        toolStripMenuItem4.Visible = true;
                        // With no path set yet, the lowest floppy letter found becomes the target
                        // and its item is checked. Later floppy letters fall into the else branch.
                        if (floppyImagePath == null)
                        {
                            floppyImagePath = c + ":";
                            floppyPathLabel.Text = floppyImagePath;
                            tsmi.Checked = true;
                        }
                        else
                        {
                            // An item is checked only when the current path names this exact
                            // drive. For example, "B:" checks B's item, and an image file path
                            // checks none.
                            if (floppyImagePath != null && floppyImagePath.Length == 2 && floppyImagePath[0] == c) tsmi.Checked = true;
                        }
                    }
                }
                // CD-ROM drives are taken from any letter and follow the same first-found and
                // match-by-letter rules as floppies.
                if (di.DriveType == DriveType.CDRom)
                {
                    // CDROM
                    ToolStripMenuItem tsmi = new ToolStripMenuItem(string.Format(Resources.Term_Tool_Redirect, c + ":"));
                    tsmi.Tag = c.ToString();
                    tsmi.Click += new System.EventHandler(redirectDriveMenuItem2_Click);
                    changeTargetCDROMToolStripMenuItem.DropDownItems.Insert(0, tsmi);
                    toolStripMenuItem5.Visible = true;
                    if (cdromImagePath == null)
                    {
                        cdromImagePath = c + ":";
                        cdromPathLabel.Text = cdromImagePath;
                        tsmi.Checked = true;
                    }
                    else
                    {
                        if (cdromImagePath != null && cdromImagePath.Length == 2 && cdromImagePath[0] == c) tsmi.Checked = true;
                    }
                }
            }

            // Start redirection
            if (computer != null)
            {
                // Hook the computer object state change
                if (computerOwner == true)
                {
                    // Only the owning form subscribes and starts the connection. The handler is
                    // also called once directly, so the labels show the current state before any
                    // change event fires.
                    computer.OnStateChanged += new AmtSystem.ObjectStateHandler(SystemStateChangedHandler);
                    SystemStateChangedHandler(computer);

                    // Start the connection
                    if (computer.State != AmtSystemObjState.Connected) computer.Connect();
                }

                // Start power state polling
                StartPowerPolling();
            }
            else
            {
                // A stream with no computer means a plain serial terminal. Computer-only menus are
                // hidden, and StartSerial wraps NetStream instead of a redirector.
                if (NetStream != null) {
                    // Serial port terminal.
                    runScriptToolStripMenuItem.Visible = false;
                    scriptingToolStripMenuItem.Visible = false;
                    captureToolStripMenuItem.Visible = false;
                    serialPacketsToolStripMenuItem.Visible = false;
                    redirectionToolStripMenuItem.Visible = false;
                    resetToolStripMenuItem.Visible = false;
                    connectSOLToolStripMenuItem.Visible = false;
                    disconnectSOLToolStripMenuItem.Visible = false;
                    toolStripMenuItem9.Visible = false;
                    debugFeaturesToolStripMenuItem.Visible = false;
                    serialPanel.Visible = false;
                    bottomPanel.Visible = false;
                    toolStripMenuItem11.Visible = false;
                    advancedPropertiesToolStripMenuItem.Visible = false;

                    // Start the serial redirection
                    StartSerial();
                }
            }

            // Simplified mode hides advanced and debug items, adding to whatever earlier blocks
            // already hid.
            if (Simplified == true)
            {
                serialPacketsToolStripMenuItem.Visible = false;
                debugFeaturesToolStripMenuItem.Visible = false;
                tcprPanel.Visible = false;
                toolStripMenuItem2.Visible = false;
                customCommandToolStripMenuItem.Visible = false;
                toolStripMenuItem7.Visible = false;
                showRedirectionStatsToolStripMenuItem.Visible = false;
                immediatelyToolStripMenuItem.Visible = false;
                scriptingToolStripMenuItem.Visible = false;
                runScriptToolStripMenuItem.Visible = false;
                toolStripMenuItem11.Visible = false;
                advancedPropertiesToolStripMenuItem.Visible = false;
            }

            // Local terminal mode hides redirection, reset, scripting and the status strip,
            // leaving just the terminal screen.
            if (LocalTerminalMode == true)
            {
                serialPacketsToolStripMenuItem.Visible = false;
                redirectionToolStripMenuItem.Visible = false;
                resetToolStripMenuItem.Visible = false;
                debugFeaturesToolStripMenuItem.Visible = false;
                bottomPanel.Visible = false;
                serialPanel.Visible = false;
                statusStrip.Visible = false;
                connectSOLToolStripMenuItem.Visible = false;
                disconnectSOLToolStripMenuItem.Visible = false;
                toolStripMenuItem9.Visible = false;
                scriptingToolStripMenuItem.Visible = false;
                runScriptToolStripMenuItem.Visible = false;
                toolStripMenuItem11.Visible = false;
                advancedPropertiesToolStripMenuItem.Visible = false;
            }

            // Set the font on the terminal screen.
            terminalAutoSizeControl.Font = Settings.Default.TerminalFont;
        }

        /// <summary>
        /// Only one poll thread is created; a call while powerPollThread is set does nothing.
        /// </summary>
        public void StartPowerPolling()
        {
            if (powerPollThread == null)
            {
                powerPollThread = new Thread(PowerStatePollingLoop);
                powerPollThread.Start();
            }
            return;
        }

        /// <summary>
        /// Stopping sets the exit flag, waits 100 ms and drops the reference without joining. A
        /// loop still inside its five-second sleep notices the flag when it wakes.
        /// </summary>
        public void StopPowerPolling()
        {
            if (powerPollThread != null) { powerPollThreadExit = true; Thread.Sleep(100); powerPollThread = null; }
            return;
        }

        /// <summary>
        /// Each accepted client gets its own 256-byte buffer, stored under the client key in
        /// relayClientsBuffers, and then its first read starts. The accept is re-armed last. If
        /// relayListener has been cleared, as FormClosed does, the callback returns at once; an
        /// exception ends this accept chain without a message.
        /// </summary>
        public void ListenerAsyncCallback(IAsyncResult ar)
        {
            if (relayListener == null) { return; }

            try
            {
                TcpClient client = relayListener.EndAcceptTcpClient(ar);
                NetworkStream ns = client.GetStream();
                byte[] buffer = new byte[256];
                relayClientsBuffers[client] = buffer;
                ns.BeginRead(buffer, 0, 256, ReceiveAsyncCallback, client);
                relayListener.BeginAcceptTcpClient(ListenerAsyncCallback, null);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// The client arrives as the async state. Its buffer is looked up by that key, so each
        /// client reads into its own array.
        /// </summary>
        public void ReceiveAsyncCallback(IAsyncResult ar)
        {
            TcpClient client = (TcpClient)ar.AsyncState;

            try
            {
                NetworkStream ns = client.GetStream();
                byte[] buffer = (byte[])relayClientsBuffers[client];
                int bytesRead = ns.EndRead(ar);
                // A zero-byte read means the peer closed its side, so the entry is removed and the
                // client closed.
                if (bytesRead == 0) { relayClientsBuffers.Remove(client); client.Close(); return; } // This client has closed the connection.
                byte[] data = new byte[bytesRead];
                // The buffer is reused by the next BeginRead, so exactly bytesRead bytes are
                // copied into a fresh array before the write. For example, a 10-byte read sends a
                // 10-byte array.
                Array.Copy(buffer, data, bytesRead);
                serial.Write(data);
                // The next read is issued on the same buffer, which keeps the chain going until
                // the client closes or an exception removes it. Closing a client in FormClosed
                // ends its chain this way.
                ns.BeginRead(buffer, 0, 256, ReceiveAsyncCallback, client);
            }
            catch (Exception) { relayClientsBuffers.Remove(client); client.Close(); }
        }

        /// <summary>
        /// Runs on the poll thread. The exit flag is checked between every remote call, so a stop
        /// request takes effect without waiting for the remaining calls. When the computer isn't
        /// Connected, the loop only sleeps.
        /// </summary>
        private void PowerStatePollingLoop()
        {
            while (powerPollThreadExit == false)
            {
                // Query the power state
                if (computer.State == AmtSystemObjState.Connected)
                {
                    if (powerPollThreadExit) return;
                    // The power query runs only while polling is enabled and Remote exists. A
                    // failed call forces Unknown, so the label shows that state instead of the
                    // last good value.
                    if (powerPollState == true && computer.Remote != null)
                    {
                        AmtCallStatus s = computer.Remote.GetSystemPowerStateEx(out CurrentPowerState, out g_BatteryPower, out g_OsLockup);
                        if (s != AmtCallStatus.SUCCESS) { CurrentPowerState = AmtRemoteControl.AmtPowerStates.Unknown; }
                    }
                    if (powerPollThreadExit) return;
                    // Redirector statistics are fetched whether or not power polling is enabled. A
                    // null result makes SetPowerStateLabel show the disabled state.
                    RedirectorStats = computer.RedirectorWrapper.GetRedirectorStats();
                    if (powerPollThreadExit) return;
                    // Invoke runs the label update on the UI thread and blocks until it finishes.
                    // ObjectDisposedException or InvalidOperationException means the form can't
                    // take the call, and the thread ends.
                    try { Invoke(new ThreadStart(SetPowerStateLabel)); }
                    catch (ObjectDisposedException) { return; }
                    catch (InvalidOperationException) { return; }
                }
                if (powerPollThreadExit) return;
                Thread.Sleep(5000);
            }
        }

        /// <summary>
        /// Runs on the UI thread and reads the fields the poll thread wrote. The power text comes
        /// from PowerStates indexed by the enum's integer value. Battery or plugged-in text is
        /// added only for mobile systems, and lockup text only when that flag is set; neither is
        /// added for Unknown.
        /// </summary>
        private void SetPowerStateLabel()
        {
            string s;

            // Set power state label
            if (powerPollState)
            {
                s = PowerStates[(int)CurrentPowerState];
                if (CurrentPowerState != AmtRemoteControl.AmtPowerStates.Unknown)
                {
                    if (computer.IsMobile) { if (g_BatteryPower == true) { s += Resources.Term_BatteryPower; } else { s += Resources.Term_PluggedIn; } }
                    if (g_OsLockup == true) s += Resources.Term_OsLockup;
                }
                powerStateLabel.Text = s;
                // Power-up stays enabled in every state except PowerOn.
                powerUpToolStripMenuItem.Enabled = (CurrentPowerState != AmtRemoteControl.AmtPowerStates.PowerOn);
            }
            else
            {
                powerStateLabel.Text = Resources.Term_PowerIndicatorDisabled;
                powerUpToolStripMenuItem.Enabled = true;
            }

            // Set redirection statistics
            int numConnections, h1, t1;
            // Transfer counts are shown after integer division by 1024. For example, an h1 of 5000
            // shows as "4".
            if (tcpRedirect != null)
            {
                tcpRedirect.GetStats(out numConnections, out h1, out t1);
                // The labels turn green while at least one TCP connection exists. Otherwise the
                // text tells apart "no mappings configured" from "mappings but no connections".
                if (numConnections != 0)
                {
                    tcpLabel1.Text = numConnections + Resources.Term_TCP;
                    tcpLabel1.BackColor = System.Drawing.Color.LightGreen;
                    tcpLabel2.BackColor = System.Drawing.Color.LightGreen;
                }
                else
                {
                    tcpLabel1.BackColor = System.Drawing.Color.Transparent;
                    tcpLabel2.BackColor = System.Drawing.Color.Transparent;
                    if (tcpRedirect.redirectorList.Count == 0)
                    {
                        tcpLabel1.Text = Resources.Term_SetPwrState_NoMapping;
                    }
                    else
                    {
                        tcpLabel1.Text = Resources.Term_SetPwrState_NoTCP;
                    }
                }
                tcpLabel2.Text = string.Format(Resources.Term_TcpRedirectTransfer, (h1 / 1024).ToString(), (t1 / 1024).ToString());
            }
            // The disk picture is chosen by comparing with the previous poll's counters. A rise in
            // received bytes picks picture 4, otherwise a rise in sent bytes picks picture 3, and
            // otherwise an active session shows picture 2. Received wins when both rose; for
            // example, received going from 100 to 150 shows picture 4 even if sent also grew.
            if (RedirectorStats == null)
            {
                redirectStatusLabel.Text = Resources.Term_SetPwrState_IDER_Dis;
                if (harddiskPictureBox.Image != hdPictureBox1.Image) harddiskPictureBox.Image = hdPictureBox1.Image;
            }
            else
            {
                s = "";
                if ((RedirectorStats.data_transfer == true) || (RedirectorStats.data_sent != 0))
                {
                    s += string.Format(Resources.Term_SetPwrState_IDER_Act_Format, RedirectorStats.data_sent, RedirectorStats.data_received);
                    if (old_data_received < RedirectorStats.data_received)
                    {
                        if (harddiskPictureBox.Image != hdPictureBox4.Image) harddiskPictureBox.Image = hdPictureBox4.Image;
                    }
                    else if (old_data_sent < RedirectorStats.data_sent)
                    {
                        if (harddiskPictureBox.Image != hdPictureBox3.Image) harddiskPictureBox.Image = hdPictureBox3.Image;
                    }
                    else
                    {
                        if (harddiskPictureBox.Image != hdPictureBox2.Image) harddiskPictureBox.Image = hdPictureBox2.Image;
                    }
                }
                else
                {
                    s += Resources.Term_SetPwrState_IDER_DT_Dis;
                    if (harddiskPictureBox.Image != hdPictureBox1.Image) harddiskPictureBox.Image = hdPictureBox1.Image;
                }
                redirectStatusLabel.Text = s;
                // The counters are saved only while stats are non-null. After a null period, the
                // comparison resumes from the last non-null values.
                old_data_sent = RedirectorStats.data_sent;
                old_data_received = RedirectorStats.data_received;
            }
        }

        /// <summary>
        /// The Tag holds the bare letter, so appending ":" gives a drive path such as "A:". The
        /// choice is saved to settings at once. The exact-type test then unchecks every plain menu
        /// item in the drop-down except the one clicked, and skips separators.
        /// </summary>
        private void redirectDriveMenuItem1_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem tsmi = (ToolStripMenuItem)sender;
            floppyPathLabel.Text = (string)tsmi.Tag + ":";
            floppyImagePath = floppyPathLabel.Text;
            // Store settings.
            Settings.Default.FloppyRedirect = floppyImagePath;
            Settings.Default.Save();
            foreach (object o in changeTargetFloppyToolStripMenuItem.DropDownItems)
            {
                if (o.GetType() == typeof(ToolStripMenuItem))
                {
                    ToolStripMenuItem otsmi = (ToolStripMenuItem)o;
                    otsmi.Checked = (tsmi == otsmi);
                }
            }
        }

        /// <summary>
        /// Same flow as the floppy handler, for the CD-ROM menu and the CdromRedirect setting.
        /// </summary>
        private void redirectDriveMenuItem2_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem tsmi = (ToolStripMenuItem)sender;
            cdromPathLabel.Text = (string)tsmi.Tag + ":";
            cdromImagePath = cdromPathLabel.Text;
            // Store settings.
            Settings.Default.CdromRedirect = cdromImagePath;
            Settings.Default.Save();
            foreach (object o in changeTargetCDROMToolStripMenuItem.DropDownItems)
            {
                if (o.GetType() == typeof(ToolStripMenuItem))
                {
                    ToolStripMenuItem otsmi = (ToolStripMenuItem)o;
                    otsmi.Checked = (tsmi == otsmi);
                }
            }
        }

        /// <summary>
        /// The form is modeless and owned by this form, and it receives this form as its
        /// constructor argument.
        /// </summary>
        private void sendKeyCodeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            sendKeyCodeForm keyCodeForm = new sendKeyCodeForm(this);
            keyCodeForm.Show(this);
        }

        /// <summary>
        /// When the item is unchecked, this sends a ping and an "INFO" data block but does not
        /// check the item itself. When it is checked, the item is unchecked and the stored feature
        /// string is cleared.
        /// </summary>
        private void packetCodesActiveToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (packetCodesActiveToolStripMenuItem.Checked == false)
            {
                serial.Ping();
                serial.WriteDataBlock("INFO", null);
            }
            else
            {
                packetCodesActiveToolStripMenuItem.Checked = false;
                SerialAgentSupportedFeatures = "";
            }
        }

        /// <summary>
        /// The dialog opens only while a serial session exists; otherwise the click does nothing.
        /// It receives the shared redirector and computer.
        /// </summary>
        private void tCPPortRedirectorToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (serial != null)
            {
                var f = new TcpRedirectForm(tcpRedirect, computer);
                f.Show(this);
            }
        }

        /// <summary>
        /// Unlike the TCP redirector dialog, this form is shown without an owner.
        /// </summary>
        private void processMonitorToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (serial != null)
            {
                ProcessMonitorForm f = new ProcessMonitorForm(serial, computer);
                f.Show();
            }
        }

        /// <summary>
        /// TerminalDisposed is set first, so the state handler and StopSerial skip UI work while
        /// the form closes.
        /// </summary>
        private void TerminalForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            TerminalDisposed = true;

            // Stop capturing if needed.
            if (CaptureStream != null)
            {
                CaptureStream.Close();
                CaptureStream = null;
                captureTerminalDataToolStripMenuItem.Checked = false;
            }

            // Stop all relays. The clients are listed first, as closing them makes their reads remove them.
            foreach (TcpClient client in relayClientsBuffers.Keys.Cast<TcpClient>().ToArray()) { client.Close(); }
            relayClientsBuffers.Clear();
            // Clearing relayListener after Stop makes any pending accept callback return early.
            if (relayListener != null) relayListener.Stop();
            relayListener = null;

            // Store mapping settings.
            if (tcpRedirect != null)
            {
                // The mappings are read here, before the redirector is disposed further down.
                string mapstring = tcpRedirect.GetMappingString();
                Settings.Default.TcpMappings = mapstring;
            }

            // Stop power polling if needed.
            if (powerPollThread != null)
            {
                // Same signal-and-wait sequence as StopPowerPolling, done inline.
                powerPollThreadExit = true;
                Thread.Sleep(100);
                powerPollThread = null;
            }

            // With TerminalDisposed already true, StopSerial only detaches and disposes the
            // driver. The redirector is left for the next block to dispose.
            StopSerial();

            // Close the TCP redirector if active
            if (tcpRedirect != null)
            {
                tcpRedirect.Dispose();
                tcpRedirect = null;
            }

            // Close the computer object if we are the owner
            if (computerOwner)
            {
                // Only an owned computer is disconnected and disposed; a borrowed one is left to
                // its owner.
                computer.Disconnect();
                computer.Dispose();
                computer = null;
            }

            // Close the network pipe of one is used
            if (NetStream != null)
            {
                NetStream.Close();
                NetStream = null;
            }

            // Save any settings
            Settings.Default.Save();
        }

        /// <summary>
        /// Recomputed every time the menu opens. Without a connected computer that has Remote,
        /// every item is disabled. Otherwise all items are enabled and then narrowed by power state
        /// and version. The agent-commands item depends only on Watchdog, whatever the connection
        /// state.
        /// </summary>
        private void resetToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
        {
            if ((computer == null) || (computer.State != AmtSystemObjState.Connected) || (computer.Remote == null))
            {
                foreach (var i in resetToolStripMenuItem.DropDownItems) { ToolStripItem tsmi = (ToolStripItem)i; tsmi.Enabled = false; }
            }
            else
            {
                foreach (var i in resetToolStripMenuItem.DropDownItems) { ToolStripItem tsmi = (ToolStripItem)i; tsmi.Enabled = true; }
                // Both boot-to-redirect items need redirector statistics and a machine that is
                // neither hibernating nor suspended.
                remoteBootToRedirectCDToolStripMenuItem.Enabled = remoteBootToRedirectFloppyToolStripMenuItem.Enabled = ((RedirectorStats != null) && (CurrentPowerState != AmtRemoteControl.AmtPowerStates.PowerSleepHibernate) && (CurrentPowerState != AmtRemoteControl.AmtPowerStates.PowerSleepSuspend));
                if (CurrentPowerState != AmtRemoteControl.AmtPowerStates.PowerOn) { powerUpToolStripMenuItem.Enabled = true; } else { powerUpToolStripMenuItem.Enabled = false; }

                // Disable BIOS setup options while the machine sleeps
                remoteBIOSSetupToolStripMenuItem.Enabled = (CurrentPowerState != AmtRemoteControl.AmtPowerStates.PowerSleepLight && CurrentPowerState != AmtRemoteControl.AmtPowerStates.PowerSleepSuspend && CurrentPowerState != AmtRemoteControl.AmtPowerStates.PowerSleep);
                // The secure CD boot item is shown only when CoreVersion is at least 8.1.
                remoteRebootToRedirectSecureCDToolStripMenuItem.Visible = (computer.CoreVersion >= 8.1);
            }
            agentCommandsToolStripMenuItem.Enabled = (computer != null) && (computer.Watchdog != null);
        }

        /// <summary>
        /// This can be called from outside the UI thread, so Invoke runs the real handler on the UI
        /// thread and waits. The parameter hides the field of the same name.
        /// </summary>
        private void SystemStateChangedHandler(AmtSystem computer)
        {
            if ((TerminalDisposed == false) && (computer != null)) { Invoke(new AmtSystem.ObjectStateHandler(SystemStateChangedHandlerEx), computer); }
        }

        /// <summary>
        /// TerminalDisposed is checked again because the form may have closed while the Invoke call
        /// was queued.
        /// </summary>
        private void SystemStateChangedHandlerEx(AmtSystem computer)
        {
            if (TerminalDisposed == true) return;
            switch (computer.State)
            {
                case AmtSystemObjState.Connected:
                    // Hash check, make sure TLS certificate hash is what we expected.
                    if (HashCheck != null)
                    {
                        System.Security.Cryptography.X509Certificates.X509Certificate2[] certs = computer.GetTlsCertificates();
                        // The check fails when TLS is off, when there are no certificates, or when
                        // the first certificate's thumbprint differs after lowercasing both sides.
                        // For example, "AB12" matches "ab12". On failure the connection is dropped
                        // and nothing else in this case runs, so serial never starts.
                        if (computer.UseTls == false || certs == null || certs.Length == 0 || certs[0].Thumbprint.ToLower().CompareTo(HashCheck.ToLower()) != 0)
                        {
                            computer.Disconnect();
                            MessageBox.Show(this, "Invalid certificate hash. Connection Failed.", "Terminal", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                            break;
                        }
                    }

                    // If open redirection is required, start it here.
                    if (OpenRedirect == true)
                    {
                        // Activate the redirection listener
                        computer.Redirection.SetRedirectionListenerState(true);

                        // Make sure the interfaces are enabled in AMT
                        AmtSecurityAdmin.EnabledInterfaces i = computer.SecurityAdmin.GetEnabledInterfaces();
                        // The current interface flags are read, serial-over-LAN and IDE
                        // redirection are turned on, and all flags are written back, so other
                        // interface flags keep their values.
                        i.SerialOverLAN = true;
                        i.IdeRedirection = true;
                        computer.SecurityAdmin.SetEnabledInterfaces(i);
                    }

                    // Connection completed, start the DOS terminal
                    WriteSilentStatus("Connected");
                    padlockPictureBox.Visible = computer.UseTls;
                    string tlsMsg = "";
                    if (computer.UseTls) tlsMsg = Resources.Term_StateChgH_TLS;
                    solLabel.Text = tlsMsg + Resources.Term_MsgBox_StartSerial_1;
                    // Serial starts only when AmtRev isn't 1. The label is then set from whether
                    // serial exists, which also covers a StartSerial that failed and called
                    // StopSerial.
                    if (computer.AmtRev != 1) StartSerial();
                    if (serial != null)
                    {
                        solLabel.Text = tlsMsg + Resources.Term_SOL_Conn;
                    }
                    else
                    {
                        solLabel.Text = tlsMsg + Resources.Term_SOL_Disconn;
                    }

                    if (AutoStartScript != null)
                    {
                        scriptingToolStripMenuItem_Click(this, null);
                        // This relies on the scripting click handler to create scriptingForm
                        // before the script runs.
                        scriptingForm.RunScript(AutoStartScript);
                    }

                    // Only AMT revisions above 8 reveal soft remote commands; this code never
                    // hides them again.
                    if (computer.AmtRev > 8) softRemoteCommandsToolStripMenuItem.Visible = true;

                    // Check to see if we can support boot to diagonistic
                    if (computer.Remote != null)
                    {
                        Intel.Manageability.Cim.Typed.AMT_BootCapabilities bootCapabilities;
                        bootCapabilities = computer.Remote.GetBootCapabilities();
                        // The diagnostic reboot item needs both the capability to exist and to be
                        // enabled. A null capabilities object hides the item.
                        remoteRebootToDiagnosticToolStripMenuItem.Visible = (bootCapabilities != null && bootCapabilities.ForceDiagnosticBootExist == true && bootCapabilities.ForceDiagnosticBoot == true);
                    }
                    else
                    {
                        remoteRebootToDiagnosticToolStripMenuItem.Visible = false;
                    }

                    break;

                case AmtSystemObjState.Connecting:
                    // Still connecting...
                    WriteSilentStatus("Connecting...");
                    solLabel.Text = Resources.Term_Web_Conn;
                    // Serial is stopped while connecting, so the next Connected state starts a
                    // fresh driver.
                    StopSerial();
                    break;

                case AmtSystemObjState.Disconnected:
                    // Got disconnected.
                    solLabel.Text = Resources.Term_Web_Disconn;
                    StopSerial();
                    // A silent form closes itself on disconnect.
                    if (Silent == true) { DisposeTerminal(); }
                    break;

                case AmtSystemObjState.Error:
                    // Oops, we got an error!
                    solLabel.Text = Resources.Term_Web_Err;
                    StopSerial();
                    break;
            }
        }

        public void WriteSilentStatus(string status)
        {
            if (!Silent) return;
            // Active only in silent mode. Each call appends one UTF-8 line, such as "<time> -
            // <host>: Connected." ending in CRLF, to script.log in the current working directory.
            // The file is opened and closed on every call, and ReadWrite sharing lets other
            // openers share it.
            string msg = string.Format("{0} - {1}: {2}.\r\n", DateTime.Now.ToString(), computer.HostName, status);
            FileStream stream = new FileStream("script.log", FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
            byte[] b = System.Text.Encoding.UTF8.GetBytes(msg);
            stream.Write(b, 0, b.Length);
            stream.Close();
        }

        /// <summary>
        /// Shows or hides the serial packet and TCP redirection features.
        /// </summary>
        public bool EnableOutpostFeatures { get { return enableOutpostFeatures; } set { enableOutpostFeatures = value; serialPacketsToolStripMenuItem.Visible = value; tcprPanel.Visible = value; } }

        private void connectSOLToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // A computer that isn't connected is reconnected, and the Connected state then starts
            // serial. With no computer, or one already connected, serial starts directly.
            if ((computer != null) && (computer.State != AmtSystemObjState.Connected))
            {
                computer.Connect();
            }
            else
            {
                StartSerial();
            }
        }

        private void disconnectSOLToolStripMenuItem_Click(object sender, EventArgs e)
        {
            StopSerial();
        }

        private void fileToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
        {
            // Connect and disconnect enable each other: exactly one is enabled, depending on
            // whether a driver exists.
            connectSOLToolStripMenuItem.Enabled = (serial == null);
            disconnectSOLToolStripMenuItem.Enabled = (serial != null);
            userConsentToolStripMenuItem.Visible = ((computer != null) && (computer.AmtRev >= 6));
            // User consent is shown for AMT revision 6 and later, and enabled only when the opt-in
            // information is available.
            userConsentToolStripMenuItem.Enabled = ((computer != null) && (computer.AmtRev >= 6) && (computer.UserConsent != null) && (computer.UserConsent.OptInRequired != null));
        }

        /// <summary>
        /// Does nothing if a driver already exists. NetStream is preferred over the computer's
        /// redirector. If the constructor throws, an error is shown and serial stays null, so the
        /// steps below are skipped.
        /// </summary>
        private void StartSerial()
        {
            if (serial == null)
            {
                try
                {
                    if (NetStream != null)
                        serial = new SerialHighDriver(NetStream);
                    else
                        serial = new SerialHighDriver(computer.RedirectorWrapper);
                }
                catch (Exception)
                {
                    serial = null;
                    MessageBox.Show(this, Resources.Term_MsgBox_StartSerial_0, Resources.Term_MsgBox_StartSerial_1, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                }

                if (serial != null)
                {
                    // Startup the serial port
                    serial.ProcessCharEvent += new SerialHighDriver.ProcessCharHandler(ProcessCharHandler);
                    // The events are attached before Start, and StopSerial detaches the same five.
                    serial.ProcessDataBlockEvent += new SerialHighDriver.ProcessDataBlockHandler(ProcessDataBlockHandler);
                    serial.ProcessDataBlockProgressEvent += new SerialHighDriver.ProcessDataBlockProgressHandler(ProcessDataBlockProgressHandler);
                    serial.ProcessEscapeEvent += new SerialHighDriver.ProcessEscapeHandler(ProcessEscapeHandler);
                    serial.ProcessSpecialEvent += new SerialHighDriver.ProcessSpecialHandler(ProcessSpecialEventSink);
                    if (!TerminalDisposed)
                    {
                        // Start TCP redirector
                        if (tcpRedirect == null)
                        {
                            string mapstring = Settings.Default.TcpMappings;
                            // An empty saved mapping is passed as null, so empty and missing
                            // settings reach TcpRedirector the same way. An existing redirector is
                            // reused.
                            if (mapstring != null && mapstring.Length == 0) mapstring = null;
                            tcpRedirect = new TcpRedirector(serial, mapstring);
                        }

                        // Reset the terminal state
                        terminalControl.ResetScreen();
                    }

                    AmtRedirectorWrapper.IMRResult ret = serial.Start();
                    // A failed Start calls StopSerial, which detaches the events, disposes the
                    // driver and, while the form is alive, disposes the redirector created above.
                    if (ret != AmtRedirectorWrapper.IMRResult.Success)
                    {
                        MessageBox.Show(this, "Unable to connect to serial-over-lan port (" + ret.ToString() + "). Check that the redirection port is enabled and serial-over-lan feature is turned on.", "Serial-over-LAN", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        StopSerial();
                    }
                    else
                    {
                        solLabel.Text = Resources.Term_SOL_Conn;
                    }
                }
            }
        }

        /// <summary>
        /// Same setup as StartSerial but for a driver set elsewhere. It does nothing when serial is
        /// null and never builds a driver itself.
        /// </summary>
        private void StartExistingSerial()
        {
            if (serial != null)
            {
                // Startup the serial port
                serial.ProcessCharEvent += new SerialHighDriver.ProcessCharHandler(ProcessCharHandler);
                serial.ProcessDataBlockEvent += new SerialHighDriver.ProcessDataBlockHandler(ProcessDataBlockHandler);
                serial.ProcessDataBlockProgressEvent += new SerialHighDriver.ProcessDataBlockProgressHandler(ProcessDataBlockProgressHandler);
                serial.ProcessEscapeEvent += new SerialHighDriver.ProcessEscapeHandler(ProcessEscapeHandler);
                serial.ProcessSpecialEvent += new SerialHighDriver.ProcessSpecialHandler(ProcessSpecialEventSink);

                if (!TerminalDisposed)
                {
                    // Start TCP redirector
                    if (tcpRedirect == null)
                    {
                        string mapstring = Settings.Default.TcpMappings;
                        if (mapstring != null && mapstring.Length == 0) mapstring = null;
                        tcpRedirect = new TcpRedirector(serial, mapstring);
                    }

                    // Reset the terminal state
                    terminalControl.ResetScreen();
                }

                AmtRedirectorWrapper.IMRResult ret = serial.Start();
                if (ret != AmtRedirectorWrapper.IMRResult.Success)
                {
                    MessageBox.Show(this, "Serial-over-LAN error: " + ret.ToString(), "Serial-over-LAN", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    StopSerial();
                }
                else
                {
                    solLabel.Text = Resources.Term_SOL_Conn;
                }
            }
        }

        public void StopSerial()
        {
            if (serial != null)
            {
                // Remove the event handlers
                serial.ProcessCharEvent -= new SerialHighDriver.ProcessCharHandler(ProcessCharHandler);
                serial.ProcessDataBlockEvent -= new SerialHighDriver.ProcessDataBlockHandler(ProcessDataBlockHandler);
                serial.ProcessDataBlockProgressEvent -= new SerialHighDriver.ProcessDataBlockProgressHandler(ProcessDataBlockProgressHandler);
                serial.ProcessEscapeEvent -= new SerialHighDriver.ProcessEscapeHandler(ProcessEscapeHandler);
                serial.ProcessSpecialEvent -= new SerialHighDriver.ProcessSpecialHandler(ProcessSpecialEventSink);

                // Stop our local serial port redirector
                serial.Dispose();
                // Setting serial to null makes repeated calls do nothing and lets StartSerial
                // build a new driver.
                serial = null;

                // While the form is closing, the redirector and screen are left alone; FormClosed
                // disposes the redirector itself.
                if (!TerminalDisposed)
                {
                    // Close the TCP redirector if active
                    if (tcpRedirect != null)
                    {
                        tcpRedirect.Dispose();
                        tcpRedirect = null;
                    }

                    // Handle the UI state
                    terminalControl.ResetScreen();
                    solLabel.Text = Resources.Term_SOL_Disconn;
                }
            }
        }

        /// <summary>
        /// This handler and the ANSI one keep exactly one item checked. The setting is stored but
        /// not saved here; it is persisted when Settings.Default.Save runs, for example when the
        /// form closes.
        /// </summary>
        private void vT100UTF8ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            vT100UTF8ToolStripMenuItem.Checked = true;
            aNSIExtendedASCIIToolStripMenuItem.Checked = false;
            Settings.Default.KeyTranslation = "VT100";
            terminalControl.UTF8TerminalEmulation = true;
        }

        private void aNSIExtendedASCIIToolStripMenuItem_Click(object sender, EventArgs e)
        {
            vT100UTF8ToolStripMenuItem.Checked = false;
            aNSIExtendedASCIIToolStripMenuItem.Checked = true;
            Settings.Default.KeyTranslation = "ANSI";
            terminalControl.UTF8TerminalEmulation = false;
        }
    }
}
