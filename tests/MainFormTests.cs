/*
 * Drives the program's MainForm against an AmtDevice started on port 16992, reaching the form's
 * private controls by reflection, and starts a mesh server, a mesh agent, an x11vnc process or a
 * report server where a test needs one. Each test gets a fresh instance: the constructor starts
 * the device, empties the temp folder and the static said list, and opens the form, while Dispose
 * stops the modal timer, closes the form and stops whatever else was started. Dialogs block the
 * click that opens them, so a test queues answers with OnModal before it clicks. A WinForms timer,
 * ticking inside the dialog's message loop, then gives each new modal window the next answer, or
 * closes it as unanswered. The texts of answered message boxes land in said for the test to
 * compare, and Wait polls with message pumping for asynchronous results.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Windows.Forms;
using AMT_Info_Browser;
using AmtDeviceStandIn;
using ManageabilityStack;
using MeshAgentStandIn;
using MeshServerStandIn;
using Xunit;

namespace AMTInfoBrowser.Tests
{
    // The program's main window on the firmware stand-in at 127.0.0.1:16992, the port that the
    // program gives the computers it adds.
    [Collection("MeshStore")]
    public class MainFormTests : IDisposable
    {
        /// <summary>
        /// A fresh device for each test, because xUnit builds a new instance of the class for every
        /// test; the constructor starts it on 16992 and Dispose stops it.
        /// </summary>
        AmtDevice device = new AmtDevice("admin", "P@ssw0rd", "8.1.20");
        MainForm form;
        // Mono's file dialog, clicked OK in, never returns once the folder that it last used is
        // gone, so the tests' folder stays, emptied before each test.
        string folder = Path.Combine(Path.GetTempPath(), "mainform-tests");

        /// <summary>
        /// The order matters: the device must be listening before the form can connect to it, said
        /// is static and so is cleared here, and MainSettings is emptied before MainForm is built
        /// so that every test's window starts from the same saved settings.
        /// </summary>
        public MainFormTests()
        {
            device.Start(16992);
            said.Clear();
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
            Directory.CreateDirectory(folder);
            AMT_Info_Browser.Properties.Settings.Default.MainSettings = "";
            form = new MainForm();
            form.Show();
        }

        /// <summary>
        /// Tears down in order: the modal timer first, so that it answers nothing that closing
        /// brings up, then the form, the registered mesh service and its server, the VNC server,
        /// any control settings a test changed, the serial drivers' exit flag, and last the device.
        /// </summary>
        public void Dispose()
        {
            if (modals != null) modals.Stop();
            if (!form.IsDisposed) form.Close();
            if (meshServer != null) { MeshInterface.MeshServiceInfo.RemoveCustomService(meshService); meshServer.Stop(); }
            if (x11vnc != null) x11vnc.Kill();
            ManageabilityControls.Properties.Settings.Default.Reset();
            // Closing the program's window stops every serial link (as the program ends).
            SerialHighDriver.globalexit = false;
            device.Stop();
        }

        /// <summary>
        /// Reaches the designer's private controls and other fields by name; a wrong name makes
        /// GetField return null, and the call then throws.
        /// </summary>
        static object Field(object o, string name) { return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).GetValue(o); }
        /// <summary>
        /// Click, Push and ShowTab look up the control through Field on every call, so they act on
        /// whichever window form holds, also after a test reopens it.
        /// </summary>
        void Click(string item) { ((ToolStripItem)Field(form, item)).PerformClick(); }
        void Push(string button) { ((Button)Field(form, button)).PerformClick(); }
        void ShowTab(string page) { ((TabControl)Field(form, "mainTabControl")).SelectedTab = (TabPage)Field(form, page); }
        /// <summary>
        /// rootNode holds the computers added by hand or loaded from a file; rootNode2, under
        /// Online, holds the mesh server's meshes and nodes.
        /// </summary>
        TreeNode Computers { get { return (TreeNode)Field(form, "rootNode"); } }

        /// <summary>
        /// Polls up to 400 times at 50 ms, about 20 seconds, pumping window messages in between so
        /// the form's callbacks and timers run; the last check is asserted, so a timeout fails the
        /// test.
        /// </summary>
        static void Wait(Func<bool> done)
        {
            for (int i = 0; i < 400 && !done(); i++) { Application.DoEvents(); Thread.Sleep(50); }
            Assert.True(done());
        }

        /// <summary>
        /// A single WinForms timer serves the whole test. It ticks on the UI thread even while a
        /// dialog's ShowDialog blocks a click, which is how queued answers reach modal windows.
        /// </summary>
        System.Windows.Forms.Timer modals;
        /// <summary>
        /// The modal window answered last; it is skipped until it is hidden, so that it is not
        /// answered twice.
        /// </summary>
        Form last;
        /// <summary>
        /// Answers in the order the windows are expected to appear; each OnModal call adds to the
        /// end.
        /// </summary>
        System.Collections.Generic.Queue<Action<Form>> answers = new System.Collections.Generic.Queue<Action<Form>>();

        // The next modal windows (dialogs and message boxes), in turn, are answered by actions; one
        // that none is left for is closed, and what it said noted.
        void OnModal(params Action<Form>[] actions)
        {
            foreach (Action<Form> a in actions) answers.Enqueue(a);
            // Any window answered before is closed by now; shown again, it is a new one.
            last = null;
            // The timer is created once; later calls only queue more answers.
            if (modals != null) return;
            // Counts the ticks in a row that a modal window has waited; it is reset whenever no
            // modal window is open or one is answered.
            int unexpected = 0;
            modals = new System.Windows.Forms.Timer { Interval = 200 };
            modals.Tick += delegate
            {
                if (last != null && !last.Visible) last = null;
                // The window opened last is taken, so a message box over a dialog is answered
                // before the dialog.
                Form modal = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible && f != last);
                if (modal == null) { unexpected = 0; return; }
                // A file dialog is answered once it has listed its folder.
                if (modal.GetType().GetField("owner", BindingFlags.NonPublic | BindingFlags.Instance)?.FieldType == typeof(CommonDialog) && ++unexpected < 8) return;
                // With no answer queued, a window gets ten ticks, about two seconds, before the
                // default answer closes it.
                if (answers.Count == 0 && ++unexpected < 10) return;
                last = modal;
                unexpected = 0;
                // Answered after this tick, so that a window that the answer opens gets its own.
                Action<Form> act = (answers.Count > 0) ? answers.Dequeue() : (Action<Form>)(m => { FieldInfo text = m.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance); said.Add("unanswered: " + m.Text + " " + (text == null ? "" : text.GetValue(m))); m.Close(); });
                // An answer that fails closes its window, noted, so that the test goes on to fail.
                MethodInvoker run = delegate { try { act(modal); } catch (Exception e) { said.Add("failed: " + e.Message); modal.Close(); } };
                // File dialogs are answered within the tick itself; every other window gets its
                // answer posted with BeginInvoke.
                if (modal.GetType().GetField("owner", BindingFlags.NonPublic | BindingFlags.Instance)?.FieldType == typeof(CommonDialog)) run();
                else modal.BeginInvoke(run);
            };
            modals.Start();
        }

        // What the message boxes answered said.
        static System.Collections.Generic.List<string> said = new System.Collections.Generic.List<string>();

        /// <summary>
        /// Notes a message box's text, read from the private msgbox_text field, then clicks the
        /// button whose caption matches once any &amp; mnemonic marker is dropped. A dialog without
        /// that field notes nothing, and a missing button makes First throw.
        /// </summary>
        static void Answer(Form modal, string button)
        {
            FieldInfo text = modal.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            if (text != null) said.Add((string)text.GetValue(modal));
            modal.Controls.OfType<Button>().First(b => b.Text.Replace("&", "") == button).PerformClick();
        }

        // A file dialog (Mono draws its own) given a file name.
        static Action<Form> Save(string path)
        {
            // Serves open and save dialogs alike: it types the path into the file name box and
            // clicks the dialog's accept button, both reached through the private fields of the
            // FileDialog that owns the form.
            return modal =>
            {
                FileDialog dialog = (FileDialog)modal.GetType().GetField("owner", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(modal);
                ((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog)).Text = path;
                ((Button)typeof(FileDialog).GetField("openSaveButton", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog)).PerformClick();
            };
        }

        static Action<Form> Press(string button) { return modal => Answer(modal, button); }

        // The window that asks for a mesh computer's admin password, given one.
        static Action<Form> AdminPassword(string password) { return modal => { modal.Controls.OfType<TextBox>().ElementAt(1).Text = password; Answer(modal, "OK"); }; }

        // The computer added by hand, selected and connected.
        AmtSystem Connect()
        {
            // Adds the computer only when the list is empty, so a test that already added one
            // reuses it.
            if (Computers.Nodes.Count == 0) AddByHand("P@ssw0rd");
            ((TreeView)Field(form, "mainTreeView")).SelectedNode = Computers.Nodes[0];
            Push("connectButton");
            // The tree node's Tag holds the AmtSystem that the button connects.
            AmtSystem computer = (AmtSystem)Computers.Nodes[0].Tag;
            // Once the caches are fetched the window is filled again, the System Defense tab from
            // the device's policies; the BIOS version shows it is done, before a test sets a tab.
            Wait(() => computer.State == AmtSystemObjState.Connected && ((Control)Field(form, "connectButton")).Text == "Disconnect" && ((Control)Field(form, "BIOSversionunknownlabel")).Text == "LS.86A.0042.2026.0105");
            return computer;
        }

        void AddByHand(string password)
        {
            // Queued before the click, because the add dialog opens modally inside it; the text
            // boxes are host, user and password, in that order.
            OnModal(modal =>
            {
                TextBox[] boxes = modal.Controls.OfType<TextBox>().ToArray();
                boxes[0].Text = "127.0.0.1"; boxes[1].Text = "admin"; boxes[2].Text = password;
                modal.AcceptButton.PerformClick();
            });
            Push("addComputerButton");
        }

        [Fact]
        public void ConnectingShowsTheFirmwareAndDisconnecting()
        {
            AddByHand("P@ssw0rd");
            TreeNode node = Computers.Nodes.Cast<TreeNode>().Single();
            ((TreeView)Field(form, "mainTreeView")).SelectedNode = node;
            Push("connectButton");
            // The account count label fills in later than the button text, so both are awaited
            // before the labels are read.
            Wait(() => ((Control)Field(form, "connectButton")).Text == "Disconnect" && ((Control)Field(form, "Useraccunknownlabel")).Text == "1 account");
            // The version shows the major and minor parts of the device's 8.1.20, and the web link
            // uses port 16992.
            Assert.Equal(new[] { "8.1", "LS.86A.0042.2026.0105", "http://127.0.0.1:16992/" }, new[] { "Versionunknownlbl", "BIOSversionunknownlabel", "webLinkLabel" }.Select(n => ((Control)Field(form, n)).Text));
            Push("connectButton");
            Wait(() => ((AmtSystem)node.Tag).State == AmtSystemObjState.Disconnected);
            Assert.Equal("Connect", ((Control)Field(form, "connectButton")).Text);
        }

        [Fact]
        public void ComputersAreAddedRemovedSavedLoadedAndKept()
        {
            AddByHand("P@ssw0rd");
            Assert.Equal("127.0.0.1", Computers.Nodes.Cast<TreeNode>().Single().Text);
            string file = Path.Combine(folder, "computers.xml");
            // Save fills the save dialog here and, further on, the open dialog of Load with the
            // same file.
            OnModal(Save(file));
            Click("saveComputersToolStripMenuItem");
            Assert.Contains("127.0.0.1", File.ReadAllText(file));
            ((TreeView)Field(form, "mainTreeView")).SelectedNode = Computers.Nodes[0];
            Click("removeComputerToolStripMenuItem");
            Assert.Empty(Computers.Nodes);
            OnModal(Save(file));
            Click("loadComputersToolStripMenuItem");
            Assert.Equal("127.0.0.1", Computers.Nodes.Cast<TreeNode>().Single().Text);
            // Closing keeps the list; the next start shows it again.
            form.Close();
            // The new window reads the list that closing the old one kept.
            form = new MainForm();
            form.Show();
            Assert.Equal("127.0.0.1", Computers.Nodes.Cast<TreeNode>().Single().Text);
            // After a removal the root is selected, so that a computer can be added again.
            ((TreeView)Field(form, "mainTreeView")).SelectedNode = Computers.Nodes[0];
            Click("removeComputerToolStripMenuItem");
            AddByHand("P@ssw0rd");
            Assert.Equal("127.0.0.1", Computers.Nodes.Cast<TreeNode>().Single().Text);
            // Delete, answered Yes, removes it too while discovery has found a computer; the row
            // found, named as this machine names the address, stays.
            ManageabilityStack.Properties.Settings.Default.DiscoveryRange = "127.0.0.1/32";
            ListView found = (ListView)Field(form, "discoveryListView");
            Push("startScanButton");
            Wait(() => found.Items.Count == 1);
            TreeView tree = (TreeView)Field(form, "mainTreeView");
            tree.SelectedNode = Computers.Nodes[0];
            OnModal(Press("Yes"));
            // OnKeyDown is protected, so the Delete key reaches the tree through reflection; the
            // Yes queued above answers the confirmation it raises.
            typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(tree, new object[] { new KeyEventArgs(Keys.Delete) });
            Assert.Empty(Computers.Nodes);
            Assert.Single(found.Items);
        }

        [Fact]
        public void DiscoveryFindsTheFirmwareAndAddsIt()
        {
            ManageabilityStack.Properties.Settings.Default.DiscoveryRange = "127.0.0.1/32";
            ListView found = (ListView)Field(form, "discoveryListView");
            Push("startScanButton");
            Wait(() => found.Items.Count == 1);
            found.Items[0].Selected = true;
            // Found on the TLS port, it is added with that port.
            ((AmtDiscovery2.AmtDiscoveredComputer)found.Items[0].Tag).UseTls = true;
            // Only the password is typed, into the third box of the add dialog; the other boxes
            // are left as the dialog fills them.
            OnModal(modal => { modal.Controls.OfType<TextBox>().ToArray()[2].Text = "P@ssw0rd"; modal.AcceptButton.PerformClick(); });
            Push("addSelectedComputerButton");
            // The computer found is named as this machine names the address.
            Assert.Equal(System.Net.Dns.GetHostEntry("127.0.0.1").HostName, Computers.Nodes.Cast<TreeNode>().Single().Text);
            Assert.Equal(16993, ((AmtSystem)Computers.Nodes[0].Tag).Port);
        }

        [Fact]
        public void TheLocalAgentsComputerConnectsWithItsPolicysCredentials()
        {
            // The mesh's certificate, which the computer's credentials are sealed for, is the
            // user's, with its private key (Mono's store keeps the key only as certmgr imports it).
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("certmgr", "-importKey -c -p mesh My mesh-lab.pfx") { UseShellExecute = false, RedirectStandardOutput = true }).WaitForExit();
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            store.Add(new X509Certificate2("mesh-lab.cer"));
            // An agent named LAB-PC2 on port 16990 with the data from meshserver.xml; the reopened
            // window is expected to list LAB-PC1 with the user and password taken from the policy.
            MeshAgent agent = new MeshAgent(MeshServerData.Load("meshserver.xml"), "LAB-PC2");
            agent.Start(16990);
            try
            {
                // The window is opened again after the agent is running, and the node is awaited
                // only in the new window.
                form.Close();
                form = new MainForm();
                form.Show();
                Wait(() => Computers.Nodes.Cast<TreeNode>().Any(n => n.Text == "LAB-PC1"));
                TreeNode node = Computers.Nodes.Cast<TreeNode>().Single(n => n.Text == "LAB-PC1");
                Assert.Equal(new[] { "admin", "P@ssw0rd" }, new[] { ((AmtSystem)node.Tag).Username, ((AmtSystem)node.Tag).Password });
                ((TreeView)Field(form, "mainTreeView")).SelectedNode = node;
                // The tree's double-click handler is called directly, with the form as sender, and
                // connects the selected node.
                form.GetType().GetMethod("mainTreeView_DoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { form, EventArgs.Empty });
                Wait(() => ((AmtSystem)node.Tag).State == AmtSystemObjState.Connected);
            }
            finally { form.Close(); agent.Stop(); store.Remove(new X509Certificate2("mesh-lab.pfx", "mesh")); store.Close(); }
        }

        [Fact]
        public void TheAccountsAndTheAlarmClock()
        {
            Connect();
            // The firmware gives no password back: the dialog takes the account with a new one.
            string[] accounts = null;
            // Reads the account list, selects the first account, gives it a new password and adds
            // it, then closes the dialog with OK.
            OnModal(modal =>
            {
                ListView list = modal.Controls.OfType<ListView>().Single();
                accounts = list.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
                list.Items[0].Selected = true;
                modal.Controls.OfType<TextBox>().ToArray()[1].Text = "N3w-Pass!";
                Answer(modal, "Add / Change");
                Answer(modal, "OK");
            });
            Push("viewAccountsButton");
            Assert.Equal(new[] { "operator" }, accounts);
            // The device keeps its one account, now with the password typed in the dialog.
            Assert.Equal(new[] { "operator", "N3w-Pass!" }, new[] { device.Security.Users.Values.Single().Name, device.Security.Users.Values.Single().Password });
            // An alarm a minute ago powers the computer that is off up.
            device.PowerState = 5;
            // The alarm dialog sets the time and closes; the OK then answers the message box that
            // follows.
            OnModal(modal => { modal.Controls.OfType<DateTimePicker>().Single().Value = DateTime.Now.AddMinutes(-1); Answer(modal, "Set"); Answer(modal, "Close"); }, Press("OK"));
            Push("alarmClockButton");
            Assert.NotEqual("", device.WsMan.Instances("AMT_AlarmClockService")[0]["NextAMTAlarmTime", 0]);
            uint state;
            // 0 is the value that the power-on command further on also leaves in PowerState, so
            // the alarm has powered the device on.
            new RemoteControlHandler(device).GetSystemPowerState(out state);
            Assert.Equal(0u, state);
        }

        [Fact]
        public void TheRemoteControlTabReadsAndChangesThePower()
        {
            Connect();
            ((TabControl)Field(form, "mainTabControl")).SelectedIndex = 2;
            Wait(() => ((Control)Field(form, "Currentstatelabel")).Text == "PowerOn");
            ((RadioButton)Field(form, "remoteCmdPowerOffRadioButton")).Checked = true;
            // Each power command asks for confirmation, answered Yes before the button is pushed.
            OnModal(Press("Yes"));
            Push("Remotectrlbutton");
            Assert.Equal(5, device.PowerState);
            // The label follows the device only once the tab reads the state again.
            Wait(() => ((Control)Field(form, "Currentstatelabel")).Text == "PowerOff");
            ((RadioButton)Field(form, "remoteCmdPowerOnRadioButton")).Checked = true;
            OnModal(Press("Yes"));
            Push("Remotectrlbutton");
            Assert.Equal(0, device.PowerState);
            // Boot to BIOS setup: the special command 0xC1 with its BIOS setup bit, shown in the terminal.
            device.Redirection.Start(16994);
            ((RadioButton)Field(form, "remoteCmdBootBiosRadioButton")).Checked = true;
            OnModal(Press("Yes"));
            Push("Remotectrlbutton");
            Assert.Equal(new uint[] { 0xC1, 8, 0 }, device.BootOptions);
            ((Form)((AmtSystem)Computers.Nodes[0].Tag).ControlForm).Close();
            // With no computer selected, another tab shows nothing of one.
            ((TreeView)Field(form, "mainTreeView")).SelectedNode = null;
            // Nothing is asserted here: showing the tab with no selection must simply not throw.
            ShowTab("eventLogTabPage");
        }

        [Fact]
        public void TheEventLogIsReadExportedAndCleared()
        {
            Connect();
            ShowTab("eventLogTabPage");
            int records = device.Events.Log.Count;
            Assert.NotEqual(0, records);
            ListView log = (ListView)Field(form, "eventLogListView");
            Push("refreshEventLogButton");
            Assert.Equal(records, log.Items.Count);
            string file = Path.Combine(folder, "EventLog.csv");
            OnModal(Save(file));
            Push("exportEventLogButton");
            Assert.Equal(records + 1, File.ReadAllLines(file).Length);
            // Clearing raises a message answered with OK; afterwards both the device's log and the
            // list are empty.
            OnModal(Press("OK"));
            Push("clearEventLogButton");
            Assert.Empty(device.Events.Log);
            Assert.Empty(log.Items);
        }

        [Fact]
        public void TheAssetsTabShowsTheInventory()
        {
            Connect();
            ShowTab("assetTabPage");
            ListView assets = (ListView)Field(form, "assetListView");
            // The inventory arrives after the tab is shown, so the check waits for any cell that
            // holds the device's serial.
            Wait(() => assets.Items.Cast<ListViewItem>().Any(i => i.SubItems.Cast<ListViewItem.ListViewSubItem>().Any(c => c.Text == "LS8100-0001")));
        }

        [Fact]
        public void TheSystemDefenseTabAppliesAPolicy()
        {
            Connect();
            ShowTab("systemDefenseTabPage");
            ((RadioButton)Field(form, "Nointernetradio")).Checked = true;
            ((CheckBox)Field(form, "Nopingcheck")).Checked = true;
            Push("Applychangesbutton");
            // Exactly one policy, named SystemDefense, whose key is among the active ones; the
            // filters include one named NoPing, which comes from the ping box.
            CircuitBreakerPolicyType policy = device.CircuitBreaker.Policies.Values.Single();
            Assert.Equal(new object[] { "SystemDefense", true }, new object[] { policy.PolicyName, device.CircuitBreaker.Active.ContainsValue(device.CircuitBreaker.Policies.Keys.Single()) });
            Assert.Contains(device.CircuitBreaker.Filters.Values, f => f.FilterName == "NoPing");
            // The tab shows the computer's policy again once read back.
            ((CheckBox)Field(form, "Nopingcheck")).Checked = false;
            ((RadioButton)Field(form, "Norestrictionradio")).Checked = true;
            // The boxes were changed only in the window; Refresh reads the device's policy back
            // and ticks them again.
            Push("Refreshbutton");
            Assert.True(((CheckBox)Field(form, "Nopingcheck")).Checked);
            Assert.True(((RadioButton)Field(form, "Nointernetradio")).Checked);
        }

        // x11vnc serving the test's X display on a port, ended with the test.
        System.Diagnostics.Process x11vnc;
        /// <summary>
        /// x11vnc listens on localhost only, without a password and for any number of clients; the
        /// method returns once a TCP connect to the port succeeds, and Dispose kills the process.
        /// </summary>
        void ServeTheScreen(int port)
        {
            x11vnc = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("x11vnc", "-display " + Environment.GetEnvironmentVariable("DISPLAY") + " -rfbport " + port + " -localhost -nopw -forever -quiet") { UseShellExecute = false });
            Wait(() => { try { new System.Net.Sockets.TcpClient("127.0.0.1", port).Close(); return true; } catch (System.Net.Sockets.SocketException) { return false; } });
        }

        // The viewer program: a script that keeps the VNC server's greeting in the file "greeting".
        string Viewer { get { return Path.Combine(folder, "viewer"); } }
        string Greeting { get { return Path.Combine(folder, "greeting"); } }
        /// <summary>
        /// The script gets its argument as host::port and splits it with bash parameter expansion,
        /// opens the address on descriptor 3 through /dev/tcp, and reads twelve bytes, the length
        /// of an RFB version greeting such as RFB 003.008 and a newline. It writes to a .part file
        /// and renames it, so a waiting check never sees a partial file.
        /// </summary>
        void WriteViewer()
        {
            File.WriteAllText(Viewer, "#!/bin/bash\nexec 3<>/dev/tcp/${1%%::*}/${1##*::}\nhead -c 12 <&3 > " + Greeting + ".part && mv " + Greeting + ".part " + Greeting + "\n");
            // The script must be executable for the program to start it.
            System.Diagnostics.Process.Start("chmod", "+x " + Viewer).WaitForExit();
        }

        [Fact]
        public void TheRemoteDesktopViewerStartsThroughTheFirmware()
        {
            Connect();
            ShowTab("remoteControlTabPage");
            OnModal(modal =>
            {
                // The second checkbox is ticked and the RFB password typed; afterwards the device
                // reports Is5900PortEnabled as true.
                modal.Controls.OfType<CheckBox>().ElementAt(1).Checked = true;
                modal.Controls.OfType<TextBox>().Single().Text = "Vnc-P4ss";
                Answer(modal, "OK");
            });
            Push("kvmSettingsButton");
            Assert.Equal(new[] { "true", "Vnc-P4ss" }, new[] { "Is5900PortEnabled", "RFBPassword" }.Select(n => device.WsMan.Instances("IPS_KVMRedirectionSettingData")[0][n, 0]));
            // A viewer that is not there is named in the message.
            OnModal(modal => { modal.Controls.OfType<TextBox>().Single().Text = Viewer; Answer(modal, "OK"); }, Press("OK"));
            // The setup dialog takes the viewer path. The start that follows fails because the
            // file does not exist yet, and its message is answered with the queued OK, leaving one
            // entry in said.
            Push("kvmClientSetupButton");
            Push("kvmStartButton");
            Assert.Contains(Viewer, said.Single());
            WriteViewer();
            // The device's redirection forwards VNC to 16995, where x11vnc serves the display, so
            // the greeting the script reads has come through the device.
            device.Redirection.VncPort = 16995;
            device.Redirection.Start(16994);
            ServeTheScreen(16995);
            Push("kvmStartButton");
            Wait(() => File.Exists(Greeting));
            Assert.Equal("RFB 003.008\n", File.ReadAllText(Greeting));
        }

        // The service options dialog: only the boxes given stay ticked, the ports typed as a user would.
        static Action<Form> Services(string typed, params string[] boxes)
        {
            // Sets each of the six boxes and ticks only those named, so whatever the dialog showed
            // before does not matter.
            return modal =>
            {
                foreach (string box in new[] { "CheckHTTP", "CheckRemoteDesktop", "CheckSSL", "CheckTelnet", "CheckSMTP", "CheckFTP" })
                    ((CheckBox)Field(modal, box)).Checked = boxes.Contains(box);
                TextBox ports = (TextBox)Field(modal, "BlockPorts");
                // Each character goes through the box's protected OnKeyPress, where a KeyPress
                // handler may set Handled to refuse it; accepted characters are appended as typing
                // would append them. For 80x80,1000-2000- the x and the last dash are refused,
                // leaving 8080,1000-2000.
                foreach (char c in typed)
                {
                    KeyPressEventArgs key = new KeyPressEventArgs(c);
                    typeof(TextBox).GetMethod("OnKeyPress", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(ports, new object[] { key });
                    if (!key.Handled) ports.AppendText(c.ToString());
                }
                ((Button)Field(modal, "Submit")).PerformClick();
            };
        }

        [Fact]
        public void TheServiceOptionsBlockOrAllowServices()
        {
            Connect();
            ShowTab("systemDefenseTabPage");
            Func<string[]> filters = () => device.CircuitBreaker.Filters.Values.Select(f => f.FilterName).OrderBy(n => n).ToArray();
            ((RadioButton)Field(form, "Blockservicesradio")).Checked = true;
            // Port 53 keeps the computer's name lookups: refused, unless the user insists.
            OnModal(Services("53"), Press("No"));
            // Port 53 brings up a warning, answered No, so the device gets no policy and said
            // holds only that warning.
            Push("Selectservicesbutton");
            Assert.Equal(new[] { AMT_Info_Browser.Properties.Resources.DHCPwarningmsg }, said);
            Assert.Empty(device.CircuitBreaker.Policies);
            // A letter and a second dash are refused as they are typed.
            OnModal(Services("80x80,1000-2000-", "CheckHTTP"));
            Push("Selectservicesbutton");
            // HTTP gives TCP 80, the typed 8080 gives both TCP and UDP, and the range gives a TCP
            // range filter; the names are compared sorted.
            Assert.Equal(new[] { "DrTcp1000-2000", "FltDrpTCP80", "FltDrpTCP8080", "FltDrpUDP8080" }, filters());
            Push("Refreshbutton");
            // said serves as the failure message, showing any message box that came up during the
            // refresh.
            Assert.True(((RadioButton)Field(form, "Blockservicesradio")).Checked, string.Join("|", said));
            ((RadioButton)Field(form, "Allowservicesradio")).Checked = true;
            ((CheckBox)Field(form, "Antispoofingcheck")).Checked = true;
            // Allow mode with SSL ticked and two ranges: the filters allow TCP 443 and the range
            // 9100-9110, and no drop filter is left over from block mode.
            OnModal(Services("67-90,9100-9110", "CheckSSL"));
            Push("Allowselectservicesbutton");
            CircuitBreakerPolicyType policy = device.CircuitBreaker.Policies.Values.Single();
            Assert.True(policy.DefaultTXFilter.ActionDrop && policy.AntiSpoofingFilter.ActionCount, string.Join("|", said));
            Assert.Contains("FltAlwTCP443", filters());
            Assert.Contains("AlRan9100-9110", filters());
            Assert.DoesNotContain(filters(), f => f.StartsWith("FltDrp") || f.StartsWith("DrTcp"));
            Push("Refreshbutton");
            Assert.True(((RadioButton)Field(form, "Allowservicesradio")).Checked && ((CheckBox)Field(form, "Antispoofingcheck")).Checked, string.Join("|", said));
            // The dialog shows the allowed service and ranges again.
            string shown = null;
            // Closing without Submit only reads back what the dialog shows for the allow policy.
            OnModal(modal => { shown = ((TextBox)Field(modal, "BlockPorts")).Text + " " + ((CheckBox)Field(modal, "CheckSSL")).Checked; modal.Close(); });
            Push("Allowselectservicesbutton");
            Assert.Equal("67-90,9100-9110 True", shown);
        }

        [Fact]
        public void TheTerminalOpensFromTheRemoteControlTab()
        {
            device.Redirection.Start(16994);
            ManageabilityControls.TerminalForm terminal = OpenTheTerminal(Connect());
            // User consent: a refused code ends the request, so that the next try asks for a new code.
            Action<Form> code = modal => { modal.Controls.OfType<TextBox>().Single().Text = (uint.Parse(device.UserConsent.Code) + (said.Count == 0 ? 1u : 0u)).ToString(); Answer(modal, "OK"); };
            // On the first try said is empty, so the code typed is the device's code plus one, and
            // it is refused. The OK that closes the refusal message adds to said, so the second
            // try types the code itself. With a code of 4711, the tries type 4712 and then 4711.
            OnModal(code, Press("OK"), code, Press("OK"));
            ((ToolStripMenuItem)Field(terminal, "userConsentToolStripMenuItem")).PerformClick();
            ((ToolStripMenuItem)Field(terminal, "userConsentToolStripMenuItem")).PerformClick();
            Assert.Equal(new[] { "The code was refused.", "User consent given." }, said);
            terminal.Close();
        }

        // The terminal, from the remote control tab, shows the computer's serial console.
        ManageabilityControls.TerminalForm OpenTheTerminal(AmtSystem computer)
        {
            // The button opens the terminal as the computer's ControlForm; Serial console on the
            // second line shows that the redirection reached the screen.
            ShowTab("remoteControlTabPage");
            Push("startTerminalButton");
            ManageabilityControls.TerminalForm terminal = (ManageabilityControls.TerminalForm)computer.ControlForm;
            ManageabilityControls.TerminalControl screen = ((ManageabilityControls.TerminalAutoSizeControl)Field(terminal, "terminalAutoSizeControl")).Terminal;
            Wait(() => screen.GetLine(1).Contains("Serial console"));
            return terminal;
        }

        [Fact]
        public void TheComputerBootsFromACdImage()
        {
            device.Redirection.Start(16994);
            AmtSystem computer = Connect();
            // Seventeen 2048-byte sectors. Sector 16 is where ISO 9660 puts the primary volume
            // descriptor, written here as type 1, CD001 and version 1, with the 32-byte
            // space-padded volume name at offset 40.
            byte[] iso = new byte[17 * 2048];
            System.Text.Encoding.ASCII.GetBytes("\u0001CD001\u0001").CopyTo(iso, 16 * 2048);
            System.Text.Encoding.ASCII.GetBytes("LAB_BOOT".PadRight(32)).CopyTo(iso, 16 * 2048 + 40);
            string file = Path.Combine(folder, "boot.iso");
            System.IO.File.WriteAllBytes(file, iso);
            ShowTab("remoteControlTabPage");
            ((RadioButton)Field(form, "remoteCmdBootImageRadioButton")).Checked = true;
            ((RadioButton)Field(form, "Imageradio")).Checked = true;
            // Save fills the image file dialog that the select button opens.
            OnModal(Save(file));
            ((Button)Field(form, "btnImageSelect")).PerformClick();
            OnModal(Press("Yes"));
            Push("Remotectrlbutton");
            // The device reports booting from the redirected CD, with the volume name read from
            // the image.
            Assert.Equal("the redirected CD, volume LAB_BOOT", device.BootedFrom);
            ((Form)computer.ControlForm).Close();
        }

        [Fact]
        public void ThirdPartyStorageIsWrittenReadAndErased()
        {
            Connect();
            ShowTab("assetTabPage");
            string file = Path.Combine(folder, "notes.txt");
            // An empty file is refused with a message, answered by the first queued OK; only the
            // second write, with text in the file, stores a block.
            File.WriteAllText(file, "");
            OnModal(Save(file), Press("OK"));
            Push("writeNvramButton");
            File.WriteAllText(file, "kept in the firmware");
            OnModal(Save(file));
            Push("writeNvramButton");
            Assert.Contains(device.Storage.Blocks.Values, b => b.Name == "myStorageBlock");
            string back = Path.Combine(folder, "back.txt");
            OnModal(Save(back));
            Push("readNvramButton");
            Assert.Equal("kept in the firmware", File.ReadAllText(back));
            // The first OK answers the erase's success message; the second stays queued for the
            // message that the read after erasure shows.
            OnModal(Press("OK"), Press("OK"));
            Push("eraseNvramButtton");
            Assert.Empty(device.Storage.Blocks);
            Push("readNvramButton");
            Assert.Equal(new[] { AMT_Info_Browser.Properties.Resources.Fileemptymsg, AMT_Info_Browser.Properties.Resources.Erasesuccessmsg, AMT_Info_Browser.Properties.Resources.NodataNVRAM }, said);
        }

        [Fact]
        public void TheReportsAreExported()
        {
            AddByHand("P@ssw0rd");
            // Before connecting there are no assets, so the report menu only shows a message.
            OnModal(Press("OK"));
            Click("assetsPoliciesToolStripMenuItem");
            Assert.Equal(new[] { AMT_Info_Browser.Properties.Resources.Nodatamsg }, said);
            Connect();
            // The report is built from the cached assets, so the fetch is awaited first.
            Wait(() => ((AmtSystem)Computers.Nodes[0].Tag).Assets.IsCached());
            string file = Path.Combine(folder, "Report.txt");
            OnModal(Save(file));
            Click("assetsPoliciesToolStripMenuItem");
            Assert.Contains("Host Name: 127.0.0.1\r\n", File.ReadAllText(file));
            Assert.Contains("MB Serial Number: BSN-0042\r\n", File.ReadAllText(file));
            // The export itself shows no message, so said still holds only the earlier one.
            Assert.Single(said);
            Assert.Contains("Policy Name: No Policies are active.", File.ReadAllText(file));
            // Printed to the default queue: cups-pdf writes the page to ~/PDF.
            string pdfs = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PDF");
            // Files already in the folder are counted first, so only a new file counts as printed.
            int printed = Directory.Exists(pdfs) ? Directory.GetFiles(pdfs).Length : 0;
            // The OK answers the window that printing brings up.
            OnModal(Press("OK"));
            Click("PrintAssetsPoliciesToolStripMenuItem");
            Wait(() => Directory.Exists(pdfs) && Directory.GetFiles(pdfs).Length > printed);
            file = Path.Combine(folder, "ExportData.csv");
            OnModal(Save(file));
            Click("assetCSVToolStripMenuItem");
            Assert.Contains("LB-Q87", File.ReadAllText(file));
            file = Path.Combine(folder, "ExportMotherBoardData.csv");
            OnModal(Save(file));
            Click("motherBoardSerialCSVToolStripMenuItem");
            // The board serial export is a single line: the serial followed by a comma and a
            // space.
            Assert.Equal(new[] { "BSN-0042, " }, File.ReadAllLines(file));
            // A board that can't be read leaves the memory and disks unread too: the report still comes.
            device.WsMan.Instances("CIM_Card").Clear();
            ((AmtSystem)Computers.Nodes[0].Tag).Assets.ClearCache();
            // With the card entries removed and the cache cleared, the report is fetched anew and
            // still written.
            file = Path.Combine(folder, "Report2.txt");
            OnModal(Save(file));
            Click("assetsPoliciesToolStripMenuItem");
            Assert.Contains("Host Name: 127.0.0.1\r\n", File.ReadAllText(file));
        }

        // The mesh server stand-in, registered as a custom service, as MeshServer.exe --register does.
        MeshServer meshServer;
        MeshInterface.MeshServiceInfo meshService;

        /// <summary>
        /// Starts at most one server per test, on a free port, and registers it with that port and
        /// its key hash so the login dialog lists it; Dispose unregisters and stops it.
        /// </summary>
        void StartMeshServer()
        {
            if (meshServer == null)
            {
                meshServer = new MeshServer(MeshServerData.Load("meshserver.xml"), new X509Certificate2("server.pfx", "meshserver"));
                meshServer.Start(0);
                meshService = new MeshInterface.MeshServiceInfo("Mesh server stand-in", "127.0.0.1", meshServer.Port, meshServer.KeyHash, new Uri("https://127.0.0.1:" + meshServer.Port + "/"), false, null);
                MeshInterface.MeshServiceInfo.AddCustomService(meshService);
            }
        }

        // Logs in; the windows that follow are answered by then.
        void LogIn(string user, string password, params Action<Form>[] then)
        {
            StartMeshServer();
            // Picks the server entry by name and by this server's port, then types the user and
            // password into the two boxes.
            OnModal(modal =>
            {
                ComboBox servers = modal.Controls.OfType<ComboBox>().Single();
                servers.SelectedItem = servers.Items.Cast<MeshInterface.MeshServiceInfo>().Single(i => i.Name == meshService.Name && i.Port == meshService.Port);
                TextBox[] boxes = modal.Controls.OfType<TextBox>().ToArray();
                boxes[0].Text = user; boxes[1].Text = password;
                Answer(modal, "Log in");
            });
            // Queued after the login answer, so these answers take the windows that come after
            // logging in.
            OnModal(then);
            Click("loginMeshCentralcomToolStripMenuItem");
        }

        // Logged in as the mesh's administrator, once the tree shows the mesh and its computer.
        void LogInAsAdmin()
        {
            LogIn("admin", "P@ssw0rd");
            // Done once the online root is in the tree, with one mesh holding one computer.
            Wait(() => Tree.Nodes.Contains(Online) && Online.Nodes.Count == 1 && Online.Nodes[0].Nodes.Count == 1);
        }

        TreeNode Online { get { return (TreeNode)Field(form, "rootNode2"); } }
        TreeView Tree { get { return (TreeView)Field(form, "mainTreeView"); } }

        [Fact]
        public void TheMeshServerLoginShowsItsMeshesAndNodes()
        {
            LogIn("admin", "wrong", Press("OK"));
            // A failed login shows one message and leaves the form with no swarmserver.
            Wait(() => said.Count == 1 && Field(form, "swarmserver") == null);
            Assert.Equal("Invalid username / password", said.Single());
            // A user who may only look sees the mesh, its computer with a management engine, and its permissions.
            LogIn("viewer", "viewer");
            Wait(() => Tree.Nodes.Contains(Online) && Online.Nodes.Count == 1 && Online.Nodes[0].Nodes.Count == 1);
            Assert.Equal(new[] { "Mesh server stand-in", "Lab", "LAB-PC1" }, new[] { Online.Text, Online.Nodes[0].Text, Online.Nodes[0].Nodes[0].Text });
            Tree.SelectedNode = Online.Nodes[0];
            // The mesh panel lists ten permission rows for this user.
            Assert.Equal(10, ((ListView)Field(form, "meshDataListView")).Items.Count);
            Click("logoutMeshCentralcomToolStripMenuItem");
            Wait(() => Tree.Nodes.Contains(Computers) && !Tree.Nodes.Contains(Online));
        }

        [Fact]
        public void TheMeshServicePanelMakesAMeshAndAnInstaller()
        {
            LogInAsAdmin();
            Tree.SelectedNode = Online;
            // A mesh without a name is refused; named, the server keeps it and the tree shows it.
            OnModal(wizard =>
            {
                // The first Finish, with no name, opens a message box while this action is still
                // running; the timer answers it with the queued OK, and then the name is typed and
                // Finish pressed again.
                Answer(wizard, "Finish");
                wizard.Controls[0].Controls.OfType<TextBox>().Single().Text = "Test mesh";
                Answer(wizard, "Finish");
            }, Press("OK"));
            Push("newMeshButton");
            Assert.Equal(new[] { "The mesh needs a name." }, said);
            Assert.Contains(meshServer.Data.Meshes, m => m.Name == "Test mesh");
            Wait(() => Online.Nodes.Cast<TreeNode>().Any(n => n.Text == "Test mesh"));
            string installer = Path.Combine(folder, "meshagent.install");
            // Finish closes the installer wizard, then Save names the file the installer is
            // written to.
            OnModal(Press("Finish"), Save(installer));
            Push("meshInstallerButton");
            Assert.Contains("Server=127.0.0.1:" + meshServer.Port, File.ReadAllLines(installer));
            // The mesh's administrator certificate, loaded once with a wrong password.
            string[] listed = null;
            // Types a password into the dialog's single text box and confirms it.
            Action<Form> password(string text) => modal => { modal.Controls.OfType<TextBox>().Single().Text = text; Answer(modal, "OK"); };
            string pfx = Path.GetFullPath("mesh-lab.pfx");
            // Each Load opens a file dialog and then a password dialog. The first load gets the
            // wrong password, with an OK for the message that follows; the second gets the right
            // one.
            OnModal(credentials =>
            {
                Answer(credentials, "Load certificate...");
                Answer(credentials, "Load certificate...");
                listed = credentials.Controls.OfType<ListView>().Single().Items.Cast<ListViewItem>().Select(i => i.Text + ": " + i.SubItems[1].Text).ToArray();
                credentials.Close();
            }, Save(pfx), password("wrong"), Press("OK"), Save(pfx), password("mesh"));
            Push("meshCredentialsButton");
            Assert.Contains("Lab: " + new X509Certificate2("mesh-lab.cer").Subject, listed);
            Assert.Contains("Test mesh: CN=Test mesh", listed);
            Assert.Equal(2, said.Count);
            // The certificates put in the user's store here are removed again, so that later tests
            // start without them.
            X509Store store = new X509Store(StoreName.My);
            store.Open(OpenFlags.ReadWrite);
            store.RemoveRange(store.Certificates.Find(X509FindType.FindBySubjectName, "Test mesh", false));
            store.Remove(new X509Certificate2("mesh-lab.pfx", "mesh"));
            store.Close();
        }

        [Fact]
        public void TheMeshPanelEditsThePolicyAndMakesAnInstaller()
        {
            LogInAsAdmin();
            Tree.SelectedNode = Online.Nodes[0];
            ListView permissions = (ListView)Field(form, "meshDataListView");
            // Row 8 of the permissions shows image 45 before the edit and 44 after it.
            Assert.Equal(45, permissions.Items[8].ImageIndex);
            // Remote control allowed, once after an empty name is refused.
            OnModal(edit =>
            {
                TextBox name = edit.Controls.OfType<TextBox>().First();
                name.Text = "";
                // With the name cleared, OK is refused with a message answered by the queued OK;
                // the dialog stays open, so the name is restored and item 8 ticked.
                Answer(edit, "OK");
                name.Text = "Lab";
                edit.Controls.OfType<CheckedListBox>().Single().SetItemChecked(8, true);
                Answer(edit, "OK");
            }, Press("OK"));
            Push("editPolicyButton");
            Assert.Equal(new[] { "The mesh needs a name." }, said);
            MeshData lab = meshServer.Data.Meshes.Single(m => m.Name == "Lab");
            // The server's copy of the policy changes asynchronously; serial 2 shows that the edit
            // has arrived.
            Wait(() => lab.Policy.Serial == 2);
            Assert.Equal(511u, lab.Policy.WebPermissionFlags1);
            // Reselecting the mesh reloads the panel, repeated until it shows the new image.
            Wait(() => { Tree.SelectedNode = null; Tree.SelectedNode = Online.Nodes[0]; return permissions.Items[8].ImageIndex == 44; });
            string installer = Path.Combine(folder, "meshagent.install");
            OnModal(Press("Finish"), Save(installer));
            Push("createInstallerButton");
            Assert.Contains("MeshId=" + lab.Policy.PolicyIdHex, File.ReadAllLines(installer));
            // The policy's certificate, shown from the mesh panel's picture.
            string[] shown = null;
            OnModal(window => { shown = window.Controls.OfType<ListView>().Single().Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text).ToArray(); window.Close(); });
            // The handler is called directly with a null sender; the window it opens lists the
            // details of the policy's certificate.
            form.GetType().GetMethod("pictureBox11_DoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty });
            Assert.Contains(lab.Policy.Certificate.Thumbprint, shown);
        }

        // LAB-PC1 has a guest account, so its firmware is reached at once: through the server's tunnels.
        [Fact]
        public void AMeshComputerIsReachedThroughTheServersTunnels()
        {
            LogInAsAdmin();
            TreeNode pc1 = Online.Nodes[0].Nodes[0];
            Tree.SelectedNode = pc1;
            // The mesh's certificate is not loaded, so the admin password is asked for: none given, nothing is done.
            OnModal(AdminPassword(""));
            Push("connectButton");
            Assert.Equal(AmtSystemObjState.Disconnected, ((AmtSystem)pc1.Tag).State);
            OnModal(AdminPassword("P@ssw0rd"));
            Push("connectButton");
            // Connecting puts a new computer object in the tree.
            AmtSystem computer = (AmtSystem)pc1.Tag;
            Wait(() => computer.State == AmtSystemObjState.Connected && ((Control)Field(form, "connectButton")).Text == "Disconnect");
            Assert.Equal("127.0.0.1", computer.HostName);
            Assert.NotEqual(16992, computer.Port);
            device.Redirection.Start(16994);
            OpenTheTerminal(computer).Close();
            // The remote desktop: the viewer reaches the computer's standard VNC port through its own tunnel.
            WriteViewer();
            // The viewer setting is written directly, without the setup dialog, and x11vnc listens
            // on 5900 itself.
            ManageabilityControls.Properties.Settings.Default.VncViewer = Viewer;
            ServeTheScreen(5900);
            Push("kvmStartButton");
            Wait(() => File.Exists(Greeting));
            Assert.Equal("RFB 003.008\n", File.ReadAllText(Greeting));
            Tree.SelectedNode = Online;
            Push("showTunnelsButton");
            MeshCommon.TunnelViewerForm viewer = Application.OpenForms.OfType<MeshCommon.TunnelViewerForm>().Single();
            ListView tunnels = viewer.Controls.OfType<ListView>().Single();
            // One tunnel per port in use, read from the third column: the firmware's 16992, the
            // redirection's 16994 and VNC's 5900.
            Assert.Equal(new[] { "LAB-PC1 16992", "LAB-PC1 16994", "LAB-PC1 5900" }, tunnels.Items.Cast<ListViewItem>().Select(i => i.Text + " " + i.SubItems[2].Text).OrderBy(t => t));
            // The terminal's tunnel closed here is set up again the next time.
            tunnels.Items.Cast<ListViewItem>().Single(i => i.SubItems[2].Text == "16994").Selected = true;
            // The viewer's one button closes the selected tunnel, leaving two.
            viewer.Controls.OfType<Button>().Single().PerformClick();
            Assert.Equal(2, tunnels.Items.Count);
            Tree.SelectedNode = pc1;
            OpenTheTerminal(computer).Close();
            viewer.Close();
        }

        // Without a guest account, LAB-PC1's panel offers the secure password wizard. Then this
        // computer's engine (the driver stand-in): unprovisioned from its information dialog, and set up again.
        [Fact]
        public void AMeshComputerGetsANewPasswordAndThisComputerIsSetUp()
        {
            StartMeshServer();
            meshServer.Data.Nodes[0].Amt.GuestUser = null;
            LogInAsAdmin();
            TreeNode pc1 = Online.Nodes[0].Nodes[0];
            Tree.SelectedNode = pc1;
            AmtSystem computer = (AmtSystem)pc1.Tag;
            Func<string, string, Action<Form>> passwords = (password, again) => wizard =>
            {
                TextBox[] boxes = wizard.Controls[0].Controls.OfType<TextBox>().ToArray();
                boxes[0].Text = password; boxes[1].Text = again;
                Answer(wizard, "Finish");
            };
            // The wizard first gets two passwords that differ, refused with a message answered OK,
            // then two that match; the admin password answers the connection that follows.
            OnModal(wizard => { passwords("N3w-P@ssw0rd", "N3w-P@ssword")(wizard); passwords("N3w-P@ssw0rd", "N3w-P@ssw0rd")(wizard); }, Press("OK"), AdminPassword("P@ssw0rd"));
            Push("secureAmtPasswordButton");
            Assert.Equal(new[] { "The two passwords differ." }, said);
            Assert.Equal("N3w-P@ssw0rd", device.Password);
            // The computer reconnects with the new password once the device has it.
            Wait(() => computer.State == AmtSystemObjState.Connected && computer.Password == "N3w-P@ssw0rd");
            Click("logoutMeshCentralcomToolStripMenuItem");
            Wait(() => Tree.Nodes.Contains(Computers));
            MeInfoFormTests.Engine("AMT=8.1.20\tFlash=8.1.20", "2", "1");
            // The information dialog shows Unprovision once it has read the engine. The OK answers
            // the message that unprovisioning shows, and the passwords answer the setup wizard
            // that the local setup button opens.
            OnModal(info =>
            {
                Button unprovision = info.Controls.OfType<Button>().Single(b => b.Text == "Unprovision");
                Wait(() => unprovision.Visible);
                unprovision.PerformClick();
                info.Close();
            }, Press("OK"), passwords("P@ssw0rd", "P@ssw0rd"));
            Click("intelMEInformationToolStripMenuItem");
            Assert.True(((Control)Field(form, "localSetupPanel")).Visible);
            Push("localSetupButton");
            System.Text.StringBuilder answer = new System.Text.StringBuilder(256);
            // The answer read back is expected to be 0, a space and the password the setup wizard
            // was given.
            MeInfoFormTests.HeciCall("get AdminPassword", answer, 256);
            Assert.Equal("0 P@ssw0rd", answer.ToString());
            Assert.Equal(new object[] { "127.0.0.1", "admin", "P@ssw0rd" }, Computers.Nodes.Cast<TreeNode>().Select(n => (AmtSystem)n.Tag).Select(c => new object[] { c.HostName, c.Username, c.Password }).Single());
        }

        [Fact]
        public void TheLanguageMenuReopensTheWindowInTheOtherCulture()
        {
            System.Globalization.CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
            try
            {
                // Switching language asks to reopen the window; Yes closes and disposes it.
                OnModal(Press("Yes"));
                Click("germanToolStripMenuItem");
                Assert.True(form.IsDisposed);
                Assert.Equal("de", Thread.CurrentThread.CurrentUICulture.Name);
                // The program opens the window again, now in German.
                form = new MainForm();
                form.Show();
                Assert.Equal("&Datei", ((ToolStripItem)Field(form, "fileToolStripMenuItem")).Text);
            }
            finally { Thread.CurrentThread.CurrentUICulture = culture; }
        }

        [Fact]
        public void AboutDebugInformationAndToggleView()
        {
            string about = null;
            // The about box's title is noted, and the box is closed.
            OnModal(modal => { about = modal.Text; modal.Close(); });
            Click("aboutToolStripMenuItem");
            Assert.StartsWith("About ", about);
            Click("debugInformationToolStripMenuItem");
            Assert.Contains(Application.OpenForms.Cast<Form>(), f => f is AmtDebugForm);
            SplitContainer split = (SplitContainer)Field(form, "splitContainer1");
            Push("toggleViewButton");
            // Toggling collapses one of the two panels.
            Assert.True(split.Panel1Collapsed || split.Panel2Collapsed);
        }

        [Fact]
        public void ACrashIsLoggedAndReported()
        {
            ReportServerStandIn.ReportServer server = new ReportServerStandIn.ReportServer(Path.Combine(folder, "latest.txt"), Path.Combine(folder, "reports.log"));
            // Start(0) returns the port it chose, which goes into the crash report address.
            ManageabilityControls.Properties.Settings.Default.CrashReportUrl = "http://127.0.0.1:" + server.Start(0) + "/crash";
            string directory = Environment.CurrentDirectory;
            try
            {
                // The exception file is written to the working directory, so that directory is
                // pointed at the test folder and restored in finally.
                Environment.CurrentDirectory = folder;
                OnModal(Press("OK"));
                // ExceptionSink is called as a thread exception handler would be; the queued OK
                // answers the message it shows.
                typeof(MainForm).Assembly.GetType("AMT_Info_Browser.Program").GetMethod("ExceptionSink").Invoke(null, new object[] { this, new ThreadExceptionEventArgs(new InvalidOperationException("lab crash")) });
                Assert.Contains("System.InvalidOperationException: lab crash", File.ReadAllText(Path.Combine(folder, "Exceptions-SystemDefense.txt")));
                // The server logs the request with the message URL-encoded, the space written as
                // %20.
                Assert.Contains("lab%20crash", File.ReadAllText(server.LogFile));
            }
            finally { Environment.CurrentDirectory = directory; server.Stop(); }
        }
    }
}
