/*
 * Holds the main window's controls and session state, builds the tree with one root for the
 * computers, and keeps each computer's node and the detail tabs in step with its connection state.
 * State-change and fetch events can arrive on any thread. SystemStateChangedHandler posts them to
 * the UI thread and refreshes the node's icon and text. Then, only when that computer is the
 * selected node's tag, it either runs ErrorDisconnection on an error or redraws the details
 * through mainTreeView_AfterSelect. The constructor sizes the filter arrays to MaxFilters and
 * removes the panel-style tab pages.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using ManageabilityStack;
using MeshInterface;

namespace AMT_Info_Browser
{
    /// <summary>
    /// The main window's fields, construction, and what keeps the tree and the details in step
    /// with the computers' states.
    /// </summary>
    public partial class MainForm : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button toggleViewButton, localSetupButton, onlineConnectButton, addSelectedComputerButton, startScanButton, addComputerButton, alarmClockButton, viewAccountsButton, Refreshbutton, Applychangesbutton, kvmSettingsButton, kvmClientSetupButton, startTerminalButton, kvmStartButton, Remoterefreshbutton, Remotectrlbutton, readNvramButton, eraseNvramButtton, refreshEventLogButton, exportEventLogButton, clearEventLogButton, showTunnelsButton, swarmServerConnectButton, meshCredentialsButton, localAgentButton, meshInstallerButton, newMeshButton, createInstallerButton, editPolicyButton, manualAmtSetupButton, secureAmtPasswordButton;
        private System.Windows.Forms.ColumnHeader DiscoverCompCol1, columnHeader2, columnHeader4, colEvents, colTime, colSource, colDescription, columnHeader1;
        private System.Windows.Forms.ContextMenuStrip treeviewContextMenuStrip;
        private System.Windows.Forms.GroupBox meshDiscoveryGroupBox, discoveryGroupBox, GeneralinfoGrp, ConnectionGrp, FiltersGrp, FilteroperationsGrp, LocalinternetGrp, CurrentstateGrp, remoteCommandsGroupBox, SettargetimageGrp, groupBox5, EventoperationGrp, groupBox1, groupBox2, groupBox3, groupBox4, groupBox6;
        private System.Windows.Forms.HelpProvider helpProvider1;
        private System.Windows.Forms.ImageList treeImageList2, circleImageList, connectionTabImageList;
        private System.Windows.Forms.Label label7, label2, NetworkdiscoveryGrp, NetworkDiscoveryLabel, Webinterfacelabel, Useraccunknownlabel, BIOSversionunknownlabel, Versionunknownlbl, Useraccountslabel, Biosversionlabel, Versionlabel2, Passwrdlabel2, Usernamelabel2, Hostnamelabel, ConnectionsettingsGrp, Connectionsettingstab, SystemdefenseGrp, Systemdefensetab, RemotecontrolGrp, Remotecontroltab, Currentstatelabel, AssetmngGrp, AssetMngtab, EventlogGrp, Eventlogtag, label5, label15, label4, label1, label6, meshNameLabel, meshLabel, label3, label8, label9, StatusTextLabel;
        private System.Windows.Forms.LinkLabel onlineServiceLinkLabel, webLinkLabel, serviceLinkLabel;
        private System.Windows.Forms.ListView assetListView, eventLogListView, meshDataListView;
        private System.Windows.Forms.MenuStrip mainMenuStrip;
        private System.Windows.Forms.OpenFileDialog openFileDialog, ofdWriteNVRAM;
        private System.Windows.Forms.Panel toggleViewPanel, localSetupPanel, networkDiscoveryPanel, panel1, eventLogImagePanel, meshCentralPanel, panel2, meshPanel, provisioningPanel, panel3, topPanel;
        private System.Windows.Forms.PictureBox onlineServicePictureBox, pictureBox2, pictureBox3, pictureBox8, pictureBox7, pictureBox5, pictureBox9, pictureBox4, pictureBox11, pictureBox10, pictureBox12, pictureBox6, pictureBox1;
        private System.Windows.Forms.ProgressBar discoveryProgressBar;
        private System.Windows.Forms.RadioButton Norestrictionradio, remoteCmdPowerOnRadioButton, remoteCmdBootBiosRadioButton, remoteCmdWarmResetRadioButton, Floppyradio, CDradio, remoteCmdPowerCycleRadioButton, remoteCmdBootImageRadioButton, remoteCmdPowerOffRadioButton;
        private System.Windows.Forms.SaveFileDialog sfdReadNVRAM;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.TabPage discoveryTabPage, connectionTabPage, systemDefenseTabPage, remoteControlTabPage, assetTabPage, eventLogTabPage, meshCentralTabPage, meshTabPage, provisioningTabPage;
        private System.Windows.Forms.TextBox txtHostName, txtPassword, txtUserName, meshUsernameTextBox;
        private System.Windows.Forms.ToolStripMenuItem addComputerToolStripMenuItem1, fileToolStripMenuItem, loginMeshCentralcomToolStripMenuItem, logoutMeshCentralcomToolStripMenuItem, AddIntelAMTToolStripMenuItem, loadComputersToolStripMenuItem, saveComputersToolStripMenuItem, PrintToolStripMenuItem, PrintAssetsToolStripMenuItem, PrintPoliciesToolStripMenuItem, PrintAssetsPoliciesToolStripMenuItem, exportToolStripMenuItem, assetsToolStripMenuItem, policiesToolStripMenuItem, assetsPoliciesToolStripMenuItem, assetCSVToolStripMenuItem, motherBoardSerialCSVToolStripMenuItem, exitToolStripMenuItem, languageToolStripMenuItem, englishToolStripMenuItem, franceToolStripMenuItem, germanToolStripMenuItem, spanishToolStripMenuItem, italianToolStripMenuItem, russianToolStripMenuItem, japaneseToolStripMenuItem, chineseToolStripMenuItem1, brazilianPortugueseToolStripMenuItem, helpToolStripMenuItem, contentsToolStripMenuItem, intelMEInformationToolStripMenuItem, debugInformationToolStripMenuItem, aboutToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem3, toolStripMenuItem4, toolStripMenuItem5, toolStripMenuItem1, toolStripMenuItem2;
        private System.Windows.Forms.ToolTip mainToolTip;

        // Remote control options that keep no state of their own in UserOptions (no case of SetRemoteControlTabOptions).
        private const uint INDEX_GRP_BOX_TARGET_IMAGE_ENABLED = 13, INDEX_GRP_BOX_NETWORK_PORT_ENABLED = 14, INDEX_GRP_BOX_REMOTE_CTRL_CMD_ENABLED = 15, INDEX_SHOW_CONSOLE_ENABLED = 16;
        private const uint INDEX_BOOT_WITH_BIOS_CHECKED = 10, INDEX_CYCLE_POWER_CHECKED = 11, INDEX_WARM_RESET_CHECKED = 12;
        // The most filters and port ranges that the System Defense policy holds, each kind.
        private const int MaxFilters = 256;

        private string hostname, usrname, pwd;
        private AmtNetworkAdmin NwSettings;
        /// <summary>
        /// SystemStateChangedHandler checks this flag with IsDisposed so that a late state event
        /// neither touches nor posts to a form being torn down.
        /// </summary>
        private bool disposing, bConnectionFlag;
        /// <summary>
        /// The discovery object is made with the form, so it exists before any scan is started.
        /// </summary>
        private AmtDiscovery2 discovery = new AmtDiscovery2();
        private Thread DiscoveryThread;
        private MeshControl meshControl;
        private MeshSwarmServer swarmserver;
        // A mesh server session handed to the program (its cookie and server); none by default.
        private string AjaxCookie, SwarmServerHost, SwarmServerHashHex;
        /// <summary>
        /// The mesh server's address and port, kept beside the host name and hash in the fields
        /// above.
        /// </summary>
        private System.Net.IPAddress SwarmServerAddr;
        private int SwarmServerPort;
        // 0: only serverinfo may be logged in to; 1: the first two known services; otherwise any.
        private int ServerRestrictionMode = 2;
        private MeshServiceInfo serverinfo;
        private System.Net.NetworkCredential Credentials;
        private string strPingFilterName = "NoPing";

        public MainForm()
        {
            // Must run first: Title copies the designer's Text, and the tab pages and tree used
            // below are made by InitializeComponent.
            InitializeComponent();
            Title = Text;
            strPolicyName = "SystemDefense";
            // The drop filters, allow filters and drop ranges each get MaxFilters (256) slots, the
            // most the policy holds of each kind.
            iDropFilters = new int[MaxFilters];
            iAllowFilters = new int[MaxFilters];
            ObjDropRange = new DropRange[MaxFilters];
            // The discovery, mesh server, mesh and provisioning pages' panels take the tabs' place
            // (mainTreeView_AfterSelect); the computer's tabs stay: connection, system defense,
            // remote control, assets, event log.
            foreach (TabPage page in new[] { discoveryTabPage, meshCentralTabPage, meshTabPage, provisioningTabPage }) mainTabControl.TabPages.Remove(page);
            // Image 0 on both the normal and selected index keeps the root's icon unchanged when
            // it is selected.
            rootNode = new TreeNode(Properties.Resources.IntelAMTComputers, 0, 0);
            rootNode2 = new TreeNode("", 4, 4);
            mainTreeView.Nodes.Add(rootNode);
            // Selecting the root at start gives AfterSelect a node from the first redraw on.
            mainTreeView.SelectedNode = rootNode;
        }

        // The computer's icon: 1 disconnected, 2 connecting, 3 connected, 6 to 8 the same through a mesh server.
        private int GetIconIndex(AmtSystem computer)
        {
            // Any state other than Connected or Connecting, Error included, maps to 1
            // (disconnected).
            int icon = (computer.State == AmtSystemObjState.Connected) ? 3 : ((computer.State == AmtSystemObjState.Connecting) ? 2 : 1);
            // Computers reached through a mesh server use the second set, five places on. For
            // example, Connecting through a server gives 2 + 5 = 7, and Connected gives 8.
            return (computer.MeshServer != null) ? icon + 5 : icon;
        }

        // The computer's node shows its state and name.
        private void vUpdateTreeDiscoverListView(AmtSystem computer)
        {
            // The node is found by a recursive search for the one whose Tag is this computer
            // object.
            TreeNode node = ISDUUtils.GetNodeWithTagRec(mainTreeView, computer);
            // A computer with no node in the tree is ignored.
            if (node == null) return;
            // Both indexes are set so the icon does not change when the node is selected.
            node.ImageIndex = node.SelectedImageIndex = GetIconIndex(computer);
            node.Text = GetNodeName(node);
        }

        // A computer's state changed, on any thread: its node follows, and so do the details when it is the one shown.
        private void SystemStateChangedHandler(AmtSystem computer)
        {
            // The flag and IsDisposed are checked before any marshalling, so events after close
            // are dropped rather than posted.
            if (disposing || IsDisposed) return;
            // Events from worker threads are re-posted to the UI thread with BeginInvoke, so the
            // caller never waits on the UI. The posted call runs this method again on the right
            // thread.
            if (InvokeRequired) { BeginInvoke(new AmtSystem.ObjectStateHandler(SystemStateChangedHandler), computer); return; }
            vUpdateTreeDiscoverListView(computer);
            // The tree is always updated, but the details are redrawn only when this computer's
            // node is the selected one.
            if (mainTreeView.SelectedNode == null || mainTreeView.SelectedNode.Tag != computer) return;
            // An Error state goes through ErrorDisconnection. Any other state redraws the current
            // selection by calling AfterSelect with a null event argument.
            if (computer.State == AmtSystemObjState.Error) ErrorDisconnection(); else mainTreeView_AfterSelect(this, null);
        }

        // The computer's caches are filled: the details shown are read again.
        private void FetchHandler(AmtSystem computer) { SystemStateChangedHandler(computer); }
    }
}
