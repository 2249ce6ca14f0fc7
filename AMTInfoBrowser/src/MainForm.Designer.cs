namespace AMT_Info_Browser
{
    public partial class MainForm : System.Windows.Forms.Form
    {
        private void ApplyControlHelp(System.ComponentModel.ComponentResourceManager resources, System.Windows.Forms.Control control, string name)
        {
            helpProvider1.SetHelpKeyword(control, resources.GetString(name + ".HelpKeyword"));
            helpProvider1.SetHelpNavigator(control, (System.Windows.Forms.HelpNavigator)resources.GetObject(name + ".HelpNavigator"));
            helpProvider1.SetHelpString(control, resources.GetString(name + ".HelpString"));
            helpProvider1.SetShowHelp(control, (bool)resources.GetObject(name + ".ShowHelp"));
            mainToolTip.SetToolTip(control, resources.GetString(name + ".ToolTip"));
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            splitContainer1 = new System.Windows.Forms.SplitContainer();
            toggleViewPanel = new System.Windows.Forms.Panel();
            toggleViewButton = new System.Windows.Forms.Button();
            mainTreeView = new System.Windows.Forms.TreeView();
            treeviewContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(components);
            addComputerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            connectToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            disconnectToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            removeComputerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            exportDataToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            editPolicyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            treeImageList2 = new System.Windows.Forms.ImageList(components);
            localSetupPanel = new System.Windows.Forms.Panel();
            label7 = new System.Windows.Forms.Label();
            localSetupButton = new System.Windows.Forms.Button();
            mainTabControl = new System.Windows.Forms.TabControl();
            discoveryTabPage = new System.Windows.Forms.TabPage();
            networkDiscoveryPanel = new System.Windows.Forms.Panel();
            meshDiscoveryGroupBox = new System.Windows.Forms.GroupBox();
            onlineServicePictureBox = new System.Windows.Forms.PictureBox();
            onlineConnectButton = new System.Windows.Forms.Button();
            onlineServiceLinkLabel = new System.Windows.Forms.LinkLabel();
            label2 = new System.Windows.Forms.Label();
            discoveryGroupBox = new System.Windows.Forms.GroupBox();
            addSelectedComputerButton = new System.Windows.Forms.Button();
            startScanButton = new System.Windows.Forms.Button();
            addComputerButton = new System.Windows.Forms.Button();
            discoveryProgressBar = new System.Windows.Forms.ProgressBar();
            discoveryListView = new System.Windows.Forms.ListView();
            DiscoverCompCol1 = new System.Windows.Forms.ColumnHeader();
            discoveryContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(components);
            addComputerToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            NetworkdiscoveryGrp = new System.Windows.Forms.Label();
            pictureBox2 = new System.Windows.Forms.PictureBox();
            NetworkDiscoveryLabel = new System.Windows.Forms.Label();
            connectionTabPage = new System.Windows.Forms.TabPage();
            GeneralinfoGrp = new System.Windows.Forms.GroupBox();
            alarmClockButton = new System.Windows.Forms.Button();
            webLinkLabel = new System.Windows.Forms.LinkLabel();
            Webinterfacelabel = new System.Windows.Forms.Label();
            viewAccountsButton = new System.Windows.Forms.Button();
            Useraccunknownlabel = new System.Windows.Forms.Label();
            BIOSversionunknownlabel = new System.Windows.Forms.Label();
            Versionunknownlbl = new System.Windows.Forms.Label();
            Useraccountslabel = new System.Windows.Forms.Label();
            Biosversionlabel = new System.Windows.Forms.Label();
            Versionlabel2 = new System.Windows.Forms.Label();
            pictureBox3 = new System.Windows.Forms.PictureBox();
            ConnectionGrp = new System.Windows.Forms.GroupBox();
            txtHostName = new System.Windows.Forms.TextBox();
            connectButton = new System.Windows.Forms.Button();
            txtPassword = new System.Windows.Forms.TextBox();
            txtUserName = new System.Windows.Forms.TextBox();
            Passwrdlabel2 = new System.Windows.Forms.Label();
            Usernamelabel2 = new System.Windows.Forms.Label();
            Hostnamelabel = new System.Windows.Forms.Label();
            ConnectionsettingsGrp = new System.Windows.Forms.Label();
            Connectionsettingstab = new System.Windows.Forms.Label();
            systemDefenseTabPage = new System.Windows.Forms.TabPage();
            FiltersGrp = new System.Windows.Forms.GroupBox();
            FilteroperationsGrp = new System.Windows.Forms.GroupBox();
            Refreshbutton = new System.Windows.Forms.Button();
            Applychangesbutton = new System.Windows.Forms.Button();
            LocalinternetGrp = new System.Windows.Forms.GroupBox();
            Allowselectservicesbutton = new System.Windows.Forms.Button();
            Allowservicesradio = new System.Windows.Forms.RadioButton();
            Norestrictionradio = new System.Windows.Forms.RadioButton();
            Selectservicesbutton = new System.Windows.Forms.Button();
            Blockservicesradio = new System.Windows.Forms.RadioButton();
            Nointernetradio = new System.Windows.Forms.RadioButton();
            Nopingcheck = new System.Windows.Forms.CheckBox();
            Antispoofingcheck = new System.Windows.Forms.CheckBox();
            SystemdefenseGrp = new System.Windows.Forms.Label();
            pictureBox8 = new System.Windows.Forms.PictureBox();
            Systemdefensetab = new System.Windows.Forms.Label();
            remoteControlTabPage = new System.Windows.Forms.TabPage();
            kvmSettingsButton = new System.Windows.Forms.Button();
            kvmClientSetupButton = new System.Windows.Forms.Button();
            startTerminalButton = new System.Windows.Forms.Button();
            RemotecontrolGrp = new System.Windows.Forms.Label();
            kvmStartButton = new System.Windows.Forms.Button();
            pictureBox7 = new System.Windows.Forms.PictureBox();
            Remotecontroltab = new System.Windows.Forms.Label();
            CurrentstateGrp = new System.Windows.Forms.GroupBox();
            Remoterefreshbutton = new System.Windows.Forms.Button();
            Currentstatelabel = new System.Windows.Forms.Label();
            remoteCommandsGroupBox = new System.Windows.Forms.GroupBox();
            Remotectrlbutton = new System.Windows.Forms.Button();
            remoteCmdPowerOnRadioButton = new System.Windows.Forms.RadioButton();
            remoteCmdBootBiosRadioButton = new System.Windows.Forms.RadioButton();
            remoteCmdWarmResetRadioButton = new System.Windows.Forms.RadioButton();
            SettargetimageGrp = new System.Windows.Forms.GroupBox();
            btnImageSelect = new System.Windows.Forms.Button();
            Imageradio = new System.Windows.Forms.RadioButton();
            Floppyradio = new System.Windows.Forms.RadioButton();
            CDradio = new System.Windows.Forms.RadioButton();
            remoteCmdPowerCycleRadioButton = new System.Windows.Forms.RadioButton();
            remoteCmdBootImageRadioButton = new System.Windows.Forms.RadioButton();
            remoteCmdPowerOffRadioButton = new System.Windows.Forms.RadioButton();
            assetTabPage = new System.Windows.Forms.TabPage();
            panel1 = new System.Windows.Forms.Panel();
            pictureBox5 = new System.Windows.Forms.PictureBox();
            groupBox5 = new System.Windows.Forms.GroupBox();
            readNvramButton = new System.Windows.Forms.Button();
            eraseNvramButtton = new System.Windows.Forms.Button();
            writeNvramButton = new System.Windows.Forms.Button();
            assetListView = new System.Windows.Forms.ListView();
            columnHeader2 = new System.Windows.Forms.ColumnHeader();
            columnHeader4 = new System.Windows.Forms.ColumnHeader();
            AssetmngGrp = new System.Windows.Forms.Label();
            AssetMngtab = new System.Windows.Forms.Label();
            eventLogTabPage = new System.Windows.Forms.TabPage();
            EventlogGrp = new System.Windows.Forms.Label();
            EventoperationGrp = new System.Windows.Forms.GroupBox();
            refreshEventLogButton = new System.Windows.Forms.Button();
            exportEventLogButton = new System.Windows.Forms.Button();
            clearEventLogButton = new System.Windows.Forms.Button();
            eventLogListView = new System.Windows.Forms.ListView();
            colEvents = new System.Windows.Forms.ColumnHeader();
            colTime = new System.Windows.Forms.ColumnHeader();
            colSource = new System.Windows.Forms.ColumnHeader();
            colDescription = new System.Windows.Forms.ColumnHeader();
            circleImageList = new System.Windows.Forms.ImageList(components);
            Eventlogtag = new System.Windows.Forms.Label();
            eventLogImagePanel = new System.Windows.Forms.Panel();
            pictureBox9 = new System.Windows.Forms.PictureBox();
            meshCentralTabPage = new System.Windows.Forms.TabPage();
            meshCentralPanel = new System.Windows.Forms.Panel();
            showTunnelsButton = new System.Windows.Forms.Button();
            groupBox1 = new System.Windows.Forms.GroupBox();
            serviceLinkLabel = new System.Windows.Forms.LinkLabel();
            label5 = new System.Windows.Forms.Label();
            swarmServerConnectButton = new System.Windows.Forms.Button();
            label15 = new System.Windows.Forms.Label();
            meshUsernameTextBox = new System.Windows.Forms.TextBox();
            groupBox2 = new System.Windows.Forms.GroupBox();
            panel2 = new System.Windows.Forms.Panel();
            meshCredentialsButton = new System.Windows.Forms.Button();
            localAgentButton = new System.Windows.Forms.Button();
            meshInstallerButton = new System.Windows.Forms.Button();
            newMeshButton = new System.Windows.Forms.Button();
            label4 = new System.Windows.Forms.Label();
            label1 = new System.Windows.Forms.Label();
            pictureBox4 = new System.Windows.Forms.PictureBox();
            meshTabPage = new System.Windows.Forms.TabPage();
            meshPanel = new System.Windows.Forms.Panel();
            createInstallerButton = new System.Windows.Forms.Button();
            editPolicyButton = new System.Windows.Forms.Button();
            groupBox3 = new System.Windows.Forms.GroupBox();
            label6 = new System.Windows.Forms.Label();
            meshNameLabel = new System.Windows.Forms.Label();
            pictureBox11 = new System.Windows.Forms.PictureBox();
            groupBox4 = new System.Windows.Forms.GroupBox();
            meshDataListView = new System.Windows.Forms.ListView();
            columnHeader1 = new System.Windows.Forms.ColumnHeader();
            meshLabel = new System.Windows.Forms.Label();
            label3 = new System.Windows.Forms.Label();
            pictureBox10 = new System.Windows.Forms.PictureBox();
            provisioningTabPage = new System.Windows.Forms.TabPage();
            provisioningPanel = new System.Windows.Forms.Panel();
            groupBox6 = new System.Windows.Forms.GroupBox();
            panel3 = new System.Windows.Forms.Panel();
            manualAmtSetupButton = new System.Windows.Forms.Button();
            secureAmtPasswordButton = new System.Windows.Forms.Button();
            label8 = new System.Windows.Forms.Label();
            label9 = new System.Windows.Forms.Label();
            pictureBox12 = new System.Windows.Forms.PictureBox();
            StatusTextLabel = new System.Windows.Forms.Label();
            mainToolTip = new System.Windows.Forms.ToolTip(components);
            mainMenuStrip = new System.Windows.Forms.MenuStrip();
            fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            loginMeshCentralcomToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            logoutMeshCentralcomToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            toolStripMenuItem3 = new System.Windows.Forms.ToolStripSeparator();
            AddIntelAMTToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            loadComputersToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            saveComputersToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            toolStripMenuItem4 = new System.Windows.Forms.ToolStripSeparator();
            PrintToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            PrintAssetsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            PrintPoliciesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            PrintAssetsPoliciesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            exportToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            assetsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            policiesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            assetsPoliciesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            toolStripMenuItem5 = new System.Windows.Forms.ToolStripSeparator();
            assetCSVToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            motherBoardSerialCSVToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            languageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            englishToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            franceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            germanToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            spanishToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            italianToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            russianToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            japaneseToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            chineseToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            brazilianPortugueseToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            contentsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            intelMEInformationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
            debugInformationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            topPanel = new System.Windows.Forms.Panel();
            pictureBox6 = new System.Windows.Forms.PictureBox();
            pictureBox1 = new System.Windows.Forms.PictureBox();
            openFileDialog = new System.Windows.Forms.OpenFileDialog();
            saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            helpProvider1 = new System.Windows.Forms.HelpProvider();
            connectionTabImageList = new System.Windows.Forms.ImageList(components);
            ofdBootImage = new System.Windows.Forms.OpenFileDialog();
            ofdWriteNVRAM = new System.Windows.Forms.OpenFileDialog();
            sfdReadNVRAM = new System.Windows.Forms.SaveFileDialog();
            mainPrintDialog = new System.Windows.Forms.PrintDialog();
            splitContainer1.Panel1.SuspendLayout();
            splitContainer1.Panel2.SuspendLayout();
            splitContainer1.SuspendLayout();
            toggleViewPanel.SuspendLayout();
            treeviewContextMenuStrip.SuspendLayout();
            localSetupPanel.SuspendLayout();
            mainTabControl.SuspendLayout();
            discoveryTabPage.SuspendLayout();
            networkDiscoveryPanel.SuspendLayout();
            meshDiscoveryGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)onlineServicePictureBox).BeginInit();
            discoveryGroupBox.SuspendLayout();
            discoveryContextMenuStrip.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)pictureBox2).BeginInit();
            connectionTabPage.SuspendLayout();
            GeneralinfoGrp.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)pictureBox3).BeginInit();
            ConnectionGrp.SuspendLayout();
            systemDefenseTabPage.SuspendLayout();
            FiltersGrp.SuspendLayout();
            FilteroperationsGrp.SuspendLayout();
            LocalinternetGrp.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)pictureBox8).BeginInit();
            remoteControlTabPage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)pictureBox7).BeginInit();
            CurrentstateGrp.SuspendLayout();
            remoteCommandsGroupBox.SuspendLayout();
            SettargetimageGrp.SuspendLayout();
            assetTabPage.SuspendLayout();
            panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)pictureBox5).BeginInit();
            groupBox5.SuspendLayout();
            eventLogTabPage.SuspendLayout();
            EventoperationGrp.SuspendLayout();
            eventLogImagePanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)pictureBox9).BeginInit();
            meshCentralTabPage.SuspendLayout();
            meshCentralPanel.SuspendLayout();
            groupBox1.SuspendLayout();
            groupBox2.SuspendLayout();
            panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)pictureBox4).BeginInit();
            meshTabPage.SuspendLayout();
            meshPanel.SuspendLayout();
            groupBox3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)pictureBox11).BeginInit();
            groupBox4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)pictureBox10).BeginInit();
            provisioningTabPage.SuspendLayout();
            provisioningPanel.SuspendLayout();
            groupBox6.SuspendLayout();
            panel3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)pictureBox12).BeginInit();
            mainMenuStrip.SuspendLayout();
            topPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)pictureBox6).BeginInit();
            ((System.ComponentModel.ISupportInitialize)pictureBox1).BeginInit();
            SuspendLayout();

            // splitContainer1
            resources.ApplyResources(splitContainer1, "splitContainer1");
            splitContainer1.BackColor = System.Drawing.SystemColors.InactiveCaption;
            splitContainer1.Name = "splitContainer1";
            resources.ApplyResources(splitContainer1.Panel1, "splitContainer1.Panel1");
            splitContainer1.Panel1.Controls.Add(toggleViewPanel);
            splitContainer1.Panel1.Controls.Add(mainTreeView);
            splitContainer1.Panel1.Controls.Add(localSetupPanel);
            ApplyControlHelp(resources, splitContainer1.Panel1, "splitContainer1.Panel1");
            resources.ApplyResources(splitContainer1.Panel2, "splitContainer1.Panel2");
            splitContainer1.Panel2.Controls.Add(mainTabControl);
            ApplyControlHelp(resources, splitContainer1.Panel2, "splitContainer1.Panel2");
            ApplyControlHelp(resources, splitContainer1, "splitContainer1");

            // toggleViewPanel
            resources.ApplyResources(toggleViewPanel, "toggleViewPanel");
            toggleViewPanel.BackColor = System.Drawing.SystemColors.ActiveCaption;
            toggleViewPanel.Controls.Add(toggleViewButton);
            toggleViewPanel.Name = "toggleViewPanel";
            ApplyControlHelp(resources, toggleViewPanel, "toggleViewPanel");

            // toggleViewButton
            resources.ApplyResources(toggleViewButton, "toggleViewButton");
            toggleViewButton.Name = "toggleViewButton";
            ApplyControlHelp(resources, toggleViewButton, "toggleViewButton");
            toggleViewButton.UseVisualStyleBackColor = true;
            toggleViewButton.Click += new System.EventHandler(toggleViewButton_Click);

            // mainTreeView
            resources.ApplyResources(mainTreeView, "mainTreeView");
            mainTreeView.BackColor = System.Drawing.SystemColors.Window;
            mainTreeView.BorderStyle = System.Windows.Forms.BorderStyle.None;
            mainTreeView.ContextMenuStrip = treeviewContextMenuStrip;
            mainTreeView.ForeColor = System.Drawing.Color.Black;
            mainTreeView.HideSelection = false;
            mainTreeView.ImageList = treeImageList2;
            mainTreeView.Name = "mainTreeView";
            ApplyControlHelp(resources, mainTreeView, "mainTreeView");
            mainTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(mainTreeView_AfterSelect);
            mainTreeView.DoubleClick += new System.EventHandler(mainTreeView_DoubleClick);
            mainTreeView.KeyDown += new System.Windows.Forms.KeyEventHandler(mainTreeView_KeyDown);
            mainTreeView.MouseDown += new System.Windows.Forms.MouseEventHandler(mainTreeView_MouseDown);

            // treeviewContextMenuStrip
            resources.ApplyResources(treeviewContextMenuStrip, "treeviewContextMenuStrip");
            treeviewContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                addComputerToolStripMenuItem,
                connectToolStripMenuItem1,
                disconnectToolStripMenuItem1,
                removeComputerToolStripMenuItem,
                exportDataToolStripMenuItem,
                editPolicyToolStripMenuItem});
            treeviewContextMenuStrip.Name = "ExportContextMenuStrip";
            ApplyControlHelp(resources, treeviewContextMenuStrip, "treeviewContextMenuStrip");

            resources.ApplyResources(addComputerToolStripMenuItem, "addComputerToolStripMenuItem");
            addComputerToolStripMenuItem.Name = "addComputerToolStripMenuItem";
            addComputerToolStripMenuItem.Click += new System.EventHandler(manualAddButton_Click);
            resources.ApplyResources(connectToolStripMenuItem1, "connectToolStripMenuItem1");
            connectToolStripMenuItem1.Name = "connectToolStripMenuItem1";
            connectToolStripMenuItem1.Click += new System.EventHandler(connectToolStripMenuItem1_Click);
            resources.ApplyResources(disconnectToolStripMenuItem1, "disconnectToolStripMenuItem1");
            disconnectToolStripMenuItem1.Name = "disconnectToolStripMenuItem1";
            disconnectToolStripMenuItem1.Click += new System.EventHandler(disconnectToolStripMenuItem1_Click);
            resources.ApplyResources(removeComputerToolStripMenuItem, "removeComputerToolStripMenuItem");
            removeComputerToolStripMenuItem.Name = "removeComputerToolStripMenuItem";
            removeComputerToolStripMenuItem.Click += new System.EventHandler(removeComputerToolStripMenuItem_Click);
            resources.ApplyResources(exportDataToolStripMenuItem, "exportDataToolStripMenuItem");
            exportDataToolStripMenuItem.Name = "exportDataToolStripMenuItem";
            exportDataToolStripMenuItem.Click += new System.EventHandler(exportDataToolStripMenuItem_Click);
            resources.ApplyResources(editPolicyToolStripMenuItem, "editPolicyToolStripMenuItem");
            editPolicyToolStripMenuItem.Name = "editPolicyToolStripMenuItem";
            editPolicyToolStripMenuItem.Click += new System.EventHandler(editPolicyButton_Click);

            // treeImageList2
            treeImageList2.ImageStream = (System.Windows.Forms.ImageListStreamer)resources.GetObject("treeImageList2.ImageStream");
            treeImageList2.TransparentColor = System.Drawing.Color.Transparent;
            for (int index = 0; index <= 27; index++)
            {
                treeImageList2.Images.SetKeyName(index, "");
            }
            treeImageList2.Images.SetKeyName(28, "AccessPoint.ico");
            treeImageList2.Images.SetKeyName(29, "NetworkConnection.ico");
            treeImageList2.Images.SetKeyName(30, "NetworkMap.ico");
            treeImageList2.Images.SetKeyName(31, "Wifin.ico");
            treeImageList2.Images.SetKeyName(32, "Wifi0.ico");
            treeImageList2.Images.SetKeyName(33, "Wifi1.ico");
            treeImageList2.Images.SetKeyName(34, "Wifi2.ico");
            treeImageList2.Images.SetKeyName(35, "Wifi3.ico");
            treeImageList2.Images.SetKeyName(36, "Wifi4.ico");
            treeImageList2.Images.SetKeyName(37, "Wifi5.ico");
            treeImageList2.Images.SetKeyName(38, "WifiLaptop.ico");
            treeImageList2.Images.SetKeyName(39, "Batt-0.ico");
            treeImageList2.Images.SetKeyName(40, "Batt-1.ico");
            treeImageList2.Images.SetKeyName(41, "Batt-2.ico");
            treeImageList2.Images.SetKeyName(42, "Batt-3.ico");
            treeImageList2.Images.SetKeyName(43, "Batt-4.ico");
            treeImageList2.Images.SetKeyName(44, "");
            treeImageList2.Images.SetKeyName(45, "");

            // localSetupPanel
            resources.ApplyResources(localSetupPanel, "localSetupPanel");
            localSetupPanel.BackColor = System.Drawing.Color.Gold;
            localSetupPanel.Controls.Add(label7);
            localSetupPanel.Controls.Add(localSetupButton);
            localSetupPanel.Name = "localSetupPanel";
            ApplyControlHelp(resources, localSetupPanel, "localSetupPanel");

            resources.ApplyResources(label7, "label7");
            label7.Name = "label7";
            ApplyControlHelp(resources, label7, "label7");

            resources.ApplyResources(localSetupButton, "localSetupButton");
            localSetupButton.Name = "localSetupButton";
            ApplyControlHelp(resources, localSetupButton, "localSetupButton");
            localSetupButton.UseVisualStyleBackColor = true;
            localSetupButton.Click += new System.EventHandler(localSetupButton_Click);

            // mainTabControl
            resources.ApplyResources(mainTabControl, "mainTabControl");
            mainTabControl.Controls.Add(discoveryTabPage);
            mainTabControl.Controls.Add(connectionTabPage);
            mainTabControl.Controls.Add(systemDefenseTabPage);
            mainTabControl.Controls.Add(remoteControlTabPage);
            mainTabControl.Controls.Add(assetTabPage);
            mainTabControl.Controls.Add(eventLogTabPage);
            mainTabControl.Controls.Add(meshCentralTabPage);
            mainTabControl.Controls.Add(meshTabPage);
            mainTabControl.Controls.Add(provisioningTabPage);
            mainTabControl.Cursor = System.Windows.Forms.Cursors.Hand;
            mainTabControl.Name = "mainTabControl";
            mainTabControl.SelectedIndex = 0;
            mainTabControl.SizeMode = System.Windows.Forms.TabSizeMode.Fixed;
            ApplyControlHelp(resources, mainTabControl, "mainTabControl");
            mainTabControl.SelectedIndexChanged += new System.EventHandler(tabAMTControl_SelectedIndexChanged);
            mainTabControl.KeyDown += new System.Windows.Forms.KeyEventHandler(MainForm_KeyDown);

            // discoveryTabPage
            resources.ApplyResources(discoveryTabPage, "discoveryTabPage");
            discoveryTabPage.BackColor = System.Drawing.Color.Transparent;
            discoveryTabPage.Controls.Add(networkDiscoveryPanel);
            discoveryTabPage.Cursor = System.Windows.Forms.Cursors.Arrow;
            discoveryTabPage.ForeColor = System.Drawing.SystemColors.HotTrack;
            discoveryTabPage.Name = "discoveryTabPage";
            ApplyControlHelp(resources, discoveryTabPage, "discoveryTabPage");
            discoveryTabPage.UseVisualStyleBackColor = true;

            // networkDiscoveryPanel
            resources.ApplyResources(networkDiscoveryPanel, "networkDiscoveryPanel");
            networkDiscoveryPanel.BackColor = System.Drawing.SystemColors.Window;
            networkDiscoveryPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            networkDiscoveryPanel.Controls.Add(meshDiscoveryGroupBox);
            networkDiscoveryPanel.Controls.Add(discoveryGroupBox);
            networkDiscoveryPanel.Controls.Add(NetworkdiscoveryGrp);
            networkDiscoveryPanel.Controls.Add(pictureBox2);
            networkDiscoveryPanel.Controls.Add(NetworkDiscoveryLabel);
            networkDiscoveryPanel.ForeColor = System.Drawing.SystemColors.HotTrack;
            networkDiscoveryPanel.Name = "networkDiscoveryPanel";
            ApplyControlHelp(resources, networkDiscoveryPanel, "networkDiscoveryPanel");

            // meshDiscoveryGroupBox
            resources.ApplyResources(meshDiscoveryGroupBox, "meshDiscoveryGroupBox");
            meshDiscoveryGroupBox.Controls.Add(onlineServicePictureBox);
            meshDiscoveryGroupBox.Controls.Add(onlineConnectButton);
            meshDiscoveryGroupBox.Controls.Add(onlineServiceLinkLabel);
            meshDiscoveryGroupBox.Controls.Add(label2);
            meshDiscoveryGroupBox.Name = "meshDiscoveryGroupBox";
            meshDiscoveryGroupBox.TabStop = false;
            ApplyControlHelp(resources, meshDiscoveryGroupBox, "meshDiscoveryGroupBox");

            resources.ApplyResources(onlineServicePictureBox, "onlineServicePictureBox");
            onlineServicePictureBox.Image = AMT_Info_Browser.Properties.Resources.MeshCentralSmall;
            onlineServicePictureBox.Name = "onlineServicePictureBox";
            onlineServicePictureBox.TabStop = false;
            ApplyControlHelp(resources, onlineServicePictureBox, "onlineServicePictureBox");
            onlineServicePictureBox.Click += new System.EventHandler(onlineServiceLinkLabel_LinkClicked);

            resources.ApplyResources(onlineConnectButton, "onlineConnectButton");
            onlineConnectButton.ForeColor = System.Drawing.Color.Black;
            onlineConnectButton.Name = "onlineConnectButton";
            ApplyControlHelp(resources, onlineConnectButton, "onlineConnectButton");
            onlineConnectButton.UseVisualStyleBackColor = true;
            onlineConnectButton.Click += new System.EventHandler(loginMeshCentralcomToolStripMenuItem_Click);

            resources.ApplyResources(onlineServiceLinkLabel, "onlineServiceLinkLabel");
            onlineServiceLinkLabel.Name = "onlineServiceLinkLabel";
            ApplyControlHelp(resources, onlineServiceLinkLabel, "onlineServiceLinkLabel");
            ((System.Windows.Forms.Label)onlineServiceLinkLabel).TabStop = true;
            onlineServiceLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(onlineServiceLinkLabel_LinkClicked);

            resources.ApplyResources(label2, "label2");
            label2.ForeColor = System.Drawing.Color.Black;
            label2.Name = "label2";
            ApplyControlHelp(resources, label2, "label2");

            // discoveryGroupBox
            resources.ApplyResources(discoveryGroupBox, "discoveryGroupBox");
            discoveryGroupBox.Controls.Add(addSelectedComputerButton);
            discoveryGroupBox.Controls.Add(startScanButton);
            discoveryGroupBox.Controls.Add(addComputerButton);
            discoveryGroupBox.Controls.Add(discoveryProgressBar);
            discoveryGroupBox.Controls.Add(discoveryListView);
            discoveryGroupBox.Name = "discoveryGroupBox";
            discoveryGroupBox.TabStop = false;
            ApplyControlHelp(resources, discoveryGroupBox, "discoveryGroupBox");

            resources.ApplyResources(addSelectedComputerButton, "addSelectedComputerButton");
            addSelectedComputerButton.AccessibleName = AMT_Info_Browser.Properties.Settings.Default.Addcomputerbutton;
            addSelectedComputerButton.BackColor = System.Drawing.SystemColors.Control;
            addSelectedComputerButton.DataBindings.Add(new System.Windows.Forms.Binding("AccessibleName", AMT_Info_Browser.Properties.Settings.Default, "Addcomputerbutton", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            addSelectedComputerButton.ForeColor = System.Drawing.Color.Black;
            addSelectedComputerButton.Name = "addSelectedComputerButton";
            ApplyControlHelp(resources, addSelectedComputerButton, "addSelectedComputerButton");
            addSelectedComputerButton.UseVisualStyleBackColor = true;
            addSelectedComputerButton.Click += new System.EventHandler(addSelectedComputerButton_Click);

            resources.ApplyResources(startScanButton, "startScanButton");
            startScanButton.BackColor = System.Drawing.SystemColors.Control;
            startScanButton.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
            startScanButton.Name = "startScanButton";
            ApplyControlHelp(resources, startScanButton, "startScanButton");
            startScanButton.UseVisualStyleBackColor = true;
            startScanButton.Click += new System.EventHandler(startDiscoveryButton_Click);

            resources.ApplyResources(addComputerButton, "addComputerButton");
            addComputerButton.AccessibleName = AMT_Info_Browser.Properties.Settings.Default.Addcomputerbutton;
            addComputerButton.BackColor = System.Drawing.SystemColors.Control;
            addComputerButton.DataBindings.Add(new System.Windows.Forms.Binding("AccessibleName", AMT_Info_Browser.Properties.Settings.Default, "Addcomputerbutton", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            addComputerButton.ForeColor = System.Drawing.Color.Black;
            addComputerButton.Name = "addComputerButton";
            ApplyControlHelp(resources, addComputerButton, "addComputerButton");
            addComputerButton.UseVisualStyleBackColor = true;
            addComputerButton.Click += new System.EventHandler(manualAddButton_Click);

            resources.ApplyResources(discoveryProgressBar, "discoveryProgressBar");
            discoveryProgressBar.Name = "discoveryProgressBar";
            ApplyControlHelp(resources, discoveryProgressBar, "discoveryProgressBar");

            resources.ApplyResources(discoveryListView, "discoveryListView");
            discoveryListView.BackColor = System.Drawing.SystemColors.Window;
            discoveryListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
                DiscoverCompCol1});
            discoveryListView.ContextMenuStrip = discoveryContextMenuStrip;
            discoveryListView.FullRowSelect = true;
            discoveryListView.GridLines = true;
            discoveryListView.Name = "discoveryListView";
            discoveryListView.SmallImageList = treeImageList2;
            ApplyControlHelp(resources, discoveryListView, "discoveryListView");
            discoveryListView.UseCompatibleStateImageBehavior = false;
            discoveryListView.View = System.Windows.Forms.View.Details;
            discoveryListView.SelectedIndexChanged += new System.EventHandler(discoveryListView_SelectedIndexChanged);
            discoveryListView.DoubleClick += new System.EventHandler(addSelectedComputerButton_Click);
            discoveryListView.MouseDown += new System.Windows.Forms.MouseEventHandler(discoveryListView_MouseDown);
            discoveryListView.Resize += new System.EventHandler(eventLogListView_SizeChanged);
            resources.ApplyResources(DiscoverCompCol1, "DiscoverCompCol1");

            // discoveryContextMenuStrip
            resources.ApplyResources(discoveryContextMenuStrip, "discoveryContextMenuStrip");
            discoveryContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                addComputerToolStripMenuItem1});
            discoveryContextMenuStrip.Name = "contextMenuStrip1";
            ApplyControlHelp(resources, discoveryContextMenuStrip, "discoveryContextMenuStrip");
            discoveryContextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(mainContextMenuStrip_Opening);
            resources.ApplyResources(addComputerToolStripMenuItem1, "addComputerToolStripMenuItem1");
            addComputerToolStripMenuItem1.Name = "addComputerToolStripMenuItem1";
            addComputerToolStripMenuItem1.Click += new System.EventHandler(addSelectedComputerButton_Click);

            resources.ApplyResources(NetworkdiscoveryGrp, "NetworkdiscoveryGrp");
            NetworkdiscoveryGrp.BackColor = System.Drawing.Color.Transparent;
            NetworkdiscoveryGrp.ForeColor = System.Drawing.SystemColors.WindowText;
            NetworkdiscoveryGrp.Name = "NetworkdiscoveryGrp";
            ApplyControlHelp(resources, NetworkdiscoveryGrp, "NetworkdiscoveryGrp");

            resources.ApplyResources(pictureBox2, "pictureBox2");
            pictureBox2.Name = "pictureBox2";
            pictureBox2.TabStop = false;
            ApplyControlHelp(resources, pictureBox2, "pictureBox2");

            resources.ApplyResources(NetworkDiscoveryLabel, "NetworkDiscoveryLabel");
            NetworkDiscoveryLabel.BackColor = System.Drawing.Color.Transparent;
            NetworkDiscoveryLabel.ForeColor = System.Drawing.SystemColors.WindowText;
            NetworkDiscoveryLabel.Name = "NetworkDiscoveryLabel";
            ApplyControlHelp(resources, NetworkDiscoveryLabel, "NetworkDiscoveryLabel");

            // connectionTabPage
            resources.ApplyResources(connectionTabPage, "connectionTabPage");
            connectionTabPage.BackColor = System.Drawing.SystemColors.Window;
            connectionTabPage.Controls.Add(GeneralinfoGrp);
            connectionTabPage.Controls.Add(pictureBox3);
            connectionTabPage.Controls.Add(ConnectionGrp);
            connectionTabPage.Controls.Add(ConnectionsettingsGrp);
            connectionTabPage.Controls.Add(Connectionsettingstab);
            connectionTabPage.Cursor = System.Windows.Forms.Cursors.Arrow;
            connectionTabPage.ForeColor = System.Drawing.SystemColors.ActiveCaption;
            connectionTabPage.Name = "connectionTabPage";
            ApplyControlHelp(resources, connectionTabPage, "connectionTabPage");
            connectionTabPage.UseVisualStyleBackColor = true;

            // GeneralinfoGrp
            resources.ApplyResources(GeneralinfoGrp, "GeneralinfoGrp");
            GeneralinfoGrp.Controls.Add(alarmClockButton);
            GeneralinfoGrp.Controls.Add(webLinkLabel);
            GeneralinfoGrp.Controls.Add(Webinterfacelabel);
            GeneralinfoGrp.Controls.Add(viewAccountsButton);
            GeneralinfoGrp.Controls.Add(Useraccunknownlabel);
            GeneralinfoGrp.Controls.Add(BIOSversionunknownlabel);
            GeneralinfoGrp.Controls.Add(Versionunknownlbl);
            GeneralinfoGrp.Controls.Add(Useraccountslabel);
            GeneralinfoGrp.Controls.Add(Biosversionlabel);
            GeneralinfoGrp.Controls.Add(Versionlabel2);
            GeneralinfoGrp.ForeColor = System.Drawing.SystemColors.WindowText;
            GeneralinfoGrp.Name = "GeneralinfoGrp";
            GeneralinfoGrp.TabStop = false;
            ApplyControlHelp(resources, GeneralinfoGrp, "GeneralinfoGrp");

            resources.ApplyResources(alarmClockButton, "alarmClockButton");
            alarmClockButton.BackColor = System.Drawing.SystemColors.Control;
            alarmClockButton.Name = "alarmClockButton";
            ApplyControlHelp(resources, alarmClockButton, "alarmClockButton");
            alarmClockButton.UseVisualStyleBackColor = true;
            alarmClockButton.Click += new System.EventHandler(alarmClockButton_Click);

            resources.ApplyResources(webLinkLabel, "webLinkLabel");
            webLinkLabel.Name = "webLinkLabel";
            ApplyControlHelp(resources, webLinkLabel, "webLinkLabel");
            ((System.Windows.Forms.Label)webLinkLabel).TabStop = true;
            webLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(linkHTTPInterface_LinkClicked);

            resources.ApplyResources(Webinterfacelabel, "Webinterfacelabel");
            Webinterfacelabel.Name = "Webinterfacelabel";
            ApplyControlHelp(resources, Webinterfacelabel, "Webinterfacelabel");

            resources.ApplyResources(viewAccountsButton, "viewAccountsButton");
            viewAccountsButton.BackColor = System.Drawing.SystemColors.Control;
            viewAccountsButton.Name = "viewAccountsButton";
            ApplyControlHelp(resources, viewAccountsButton, "viewAccountsButton");
            viewAccountsButton.UseVisualStyleBackColor = true;
            viewAccountsButton.Click += new System.EventHandler(btnViewUsrAcc_Click);

            resources.ApplyResources(Useraccunknownlabel, "Useraccunknownlabel");
            Useraccunknownlabel.Name = "Useraccunknownlabel";
            ApplyControlHelp(resources, Useraccunknownlabel, "Useraccunknownlabel");

            resources.ApplyResources(BIOSversionunknownlabel, "BIOSversionunknownlabel");
            BIOSversionunknownlabel.Name = "BIOSversionunknownlabel";
            ApplyControlHelp(resources, BIOSversionunknownlabel, "BIOSversionunknownlabel");

            resources.ApplyResources(Versionunknownlbl, "Versionunknownlbl");
            Versionunknownlbl.Name = "Versionunknownlbl";
            ApplyControlHelp(resources, Versionunknownlbl, "Versionunknownlbl");

            resources.ApplyResources(Useraccountslabel, "Useraccountslabel");
            Useraccountslabel.Name = "Useraccountslabel";
            ApplyControlHelp(resources, Useraccountslabel, "Useraccountslabel");

            resources.ApplyResources(Biosversionlabel, "Biosversionlabel");
            Biosversionlabel.Name = "Biosversionlabel";
            ApplyControlHelp(resources, Biosversionlabel, "Biosversionlabel");

            resources.ApplyResources(Versionlabel2, "Versionlabel2");
            Versionlabel2.Name = "Versionlabel2";
            ApplyControlHelp(resources, Versionlabel2, "Versionlabel2");

            resources.ApplyResources(pictureBox3, "pictureBox3");
            pictureBox3.Name = "pictureBox3";
            pictureBox3.TabStop = false;
            ApplyControlHelp(resources, pictureBox3, "pictureBox3");

            // ConnectionGrp
            resources.ApplyResources(ConnectionGrp, "ConnectionGrp");
            ConnectionGrp.Controls.Add(txtHostName);
            ConnectionGrp.Controls.Add(connectButton);
            ConnectionGrp.Controls.Add(txtPassword);
            ConnectionGrp.Controls.Add(txtUserName);
            ConnectionGrp.Controls.Add(Passwrdlabel2);
            ConnectionGrp.Controls.Add(Usernamelabel2);
            ConnectionGrp.Controls.Add(Hostnamelabel);
            ConnectionGrp.ForeColor = System.Drawing.SystemColors.WindowText;
            ConnectionGrp.Name = "ConnectionGrp";
            ConnectionGrp.TabStop = false;
            ApplyControlHelp(resources, ConnectionGrp, "ConnectionGrp");

            resources.ApplyResources(txtHostName, "txtHostName");
            txtHostName.BackColor = System.Drawing.SystemColors.Window;
            txtHostName.Name = "txtHostName";
            txtHostName.ReadOnly = true;
            ApplyControlHelp(resources, txtHostName, "txtHostName");

            resources.ApplyResources(connectButton, "connectButton");
            connectButton.BackColor = System.Drawing.SystemColors.Control;
            connectButton.Name = "connectButton";
            ApplyControlHelp(resources, connectButton, "connectButton");
            connectButton.UseVisualStyleBackColor = true;
            connectButton.Click += new System.EventHandler(btnConnect_Click);

            resources.ApplyResources(txtPassword, "txtPassword");
            txtPassword.Name = "txtPassword";
            ApplyControlHelp(resources, txtPassword, "txtPassword");
            txtPassword.UseSystemPasswordChar = true;

            resources.ApplyResources(txtUserName, "txtUserName");
            txtUserName.Name = "txtUserName";
            txtUserName.ReadOnly = true;
            ApplyControlHelp(resources, txtUserName, "txtUserName");

            resources.ApplyResources(Passwrdlabel2, "Passwrdlabel2");
            Passwrdlabel2.Name = "Passwrdlabel2";
            ApplyControlHelp(resources, Passwrdlabel2, "Passwrdlabel2");

            resources.ApplyResources(Usernamelabel2, "Usernamelabel2");
            Usernamelabel2.Name = "Usernamelabel2";
            ApplyControlHelp(resources, Usernamelabel2, "Usernamelabel2");

            resources.ApplyResources(Hostnamelabel, "Hostnamelabel");
            Hostnamelabel.Name = "Hostnamelabel";
            ApplyControlHelp(resources, Hostnamelabel, "Hostnamelabel");

            resources.ApplyResources(ConnectionsettingsGrp, "ConnectionsettingsGrp");
            ConnectionsettingsGrp.BackColor = System.Drawing.Color.Transparent;
            ConnectionsettingsGrp.ForeColor = System.Drawing.SystemColors.WindowText;
            ConnectionsettingsGrp.Name = "ConnectionsettingsGrp";
            ApplyControlHelp(resources, ConnectionsettingsGrp, "ConnectionsettingsGrp");

            resources.ApplyResources(Connectionsettingstab, "Connectionsettingstab");
            Connectionsettingstab.BackColor = System.Drawing.Color.Transparent;
            Connectionsettingstab.ForeColor = System.Drawing.SystemColors.WindowText;
            Connectionsettingstab.Name = "Connectionsettingstab";
            ApplyControlHelp(resources, Connectionsettingstab, "Connectionsettingstab");

            // systemDefenseTabPage
            resources.ApplyResources(systemDefenseTabPage, "systemDefenseTabPage");
            systemDefenseTabPage.BackColor = System.Drawing.SystemColors.Window;
            systemDefenseTabPage.Controls.Add(FiltersGrp);
            systemDefenseTabPage.Controls.Add(SystemdefenseGrp);
            systemDefenseTabPage.Controls.Add(pictureBox8);
            systemDefenseTabPage.Controls.Add(Systemdefensetab);
            systemDefenseTabPage.Cursor = System.Windows.Forms.Cursors.Arrow;
            systemDefenseTabPage.ForeColor = System.Drawing.SystemColors.WindowText;
            systemDefenseTabPage.Name = "systemDefenseTabPage";
            ApplyControlHelp(resources, systemDefenseTabPage, "systemDefenseTabPage");
            systemDefenseTabPage.UseVisualStyleBackColor = true;

            // FiltersGrp
            resources.ApplyResources(FiltersGrp, "FiltersGrp");
            FiltersGrp.Controls.Add(FilteroperationsGrp);
            FiltersGrp.Controls.Add(LocalinternetGrp);
            FiltersGrp.Controls.Add(Nopingcheck);
            FiltersGrp.Controls.Add(Antispoofingcheck);
            FiltersGrp.ForeColor = System.Drawing.SystemColors.ControlText;
            FiltersGrp.Name = "FiltersGrp";
            FiltersGrp.TabStop = false;
            ApplyControlHelp(resources, FiltersGrp, "FiltersGrp");

            resources.ApplyResources(FilteroperationsGrp, "FilteroperationsGrp");
            FilteroperationsGrp.Controls.Add(Refreshbutton);
            FilteroperationsGrp.Controls.Add(Applychangesbutton);
            FilteroperationsGrp.ForeColor = System.Drawing.SystemColors.ControlText;
            FilteroperationsGrp.Name = "FilteroperationsGrp";
            FilteroperationsGrp.TabStop = false;
            ApplyControlHelp(resources, FilteroperationsGrp, "FilteroperationsGrp");

            resources.ApplyResources(Refreshbutton, "Refreshbutton");
            Refreshbutton.BackColor = System.Drawing.SystemColors.Control;
            Refreshbutton.Name = "Refreshbutton";
            ApplyControlHelp(resources, Refreshbutton, "Refreshbutton");
            Refreshbutton.UseVisualStyleBackColor = true;
            Refreshbutton.Click += new System.EventHandler(btnNwPolicyRefreshButton_Click);

            resources.ApplyResources(Applychangesbutton, "Applychangesbutton");
            Applychangesbutton.BackColor = System.Drawing.SystemColors.Control;
            Applychangesbutton.Name = "Applychangesbutton";
            ApplyControlHelp(resources, Applychangesbutton, "Applychangesbutton");
            Applychangesbutton.UseVisualStyleBackColor = true;
            Applychangesbutton.Click += new System.EventHandler(applyPolicyButton_Click);

            resources.ApplyResources(LocalinternetGrp, "LocalinternetGrp");
            LocalinternetGrp.Controls.Add(Allowselectservicesbutton);
            LocalinternetGrp.Controls.Add(Allowservicesradio);
            LocalinternetGrp.Controls.Add(Norestrictionradio);
            LocalinternetGrp.Controls.Add(Selectservicesbutton);
            LocalinternetGrp.Controls.Add(Blockservicesradio);
            LocalinternetGrp.Controls.Add(Nointernetradio);
            LocalinternetGrp.Name = "LocalinternetGrp";
            LocalinternetGrp.TabStop = false;
            ApplyControlHelp(resources, LocalinternetGrp, "LocalinternetGrp");

            resources.ApplyResources(Allowselectservicesbutton, "Allowselectservicesbutton");
            Allowselectservicesbutton.BackColor = System.Drawing.SystemColors.Control;
            Allowselectservicesbutton.Name = "Allowselectservicesbutton";
            ApplyControlHelp(resources, Allowselectservicesbutton, "Allowselectservicesbutton");
            Allowselectservicesbutton.UseVisualStyleBackColor = true;
            Allowselectservicesbutton.Click += new System.EventHandler(AllowSelectedService_Click);

            resources.ApplyResources(Allowservicesradio, "Allowservicesradio");
            Allowservicesradio.Name = "Allowservicesradio";
            Allowservicesradio.TabStop = true;
            ApplyControlHelp(resources, Allowservicesradio, "Allowservicesradio");
            Allowservicesradio.UseVisualStyleBackColor = true;
            Allowservicesradio.CheckedChanged += new System.EventHandler(AllowLimitedServices_CheckedChanged);

            resources.ApplyResources(Norestrictionradio, "Norestrictionradio");
            Norestrictionradio.Name = "Norestrictionradio";
            Norestrictionradio.TabStop = true;
            ApplyControlHelp(resources, Norestrictionradio, "Norestrictionradio");
            Norestrictionradio.UseVisualStyleBackColor = true;

            resources.ApplyResources(Selectservicesbutton, "Selectservicesbutton");
            Selectservicesbutton.BackColor = System.Drawing.SystemColors.Control;
            Selectservicesbutton.Name = "Selectservicesbutton";
            ApplyControlHelp(resources, Selectservicesbutton, "Selectservicesbutton");
            Selectservicesbutton.UseVisualStyleBackColor = true;
            Selectservicesbutton.Click += new System.EventHandler(SelectDesiredAcess_Click);

            resources.ApplyResources(Blockservicesradio, "Blockservicesradio");
            Blockservicesradio.Name = "Blockservicesradio";
            Blockservicesradio.TabStop = true;
            ApplyControlHelp(resources, Blockservicesradio, "Blockservicesradio");
            Blockservicesradio.UseVisualStyleBackColor = true;
            Blockservicesradio.CheckedChanged += new System.EventHandler(CheckLimitedServices_CheckedChanged);

            resources.ApplyResources(Nointernetradio, "Nointernetradio");
            Nointernetradio.Name = "Nointernetradio";
            Nointernetradio.TabStop = true;
            ApplyControlHelp(resources, Nointernetradio, "Nointernetradio");
            Nointernetradio.UseVisualStyleBackColor = true;

            resources.ApplyResources(Nopingcheck, "Nopingcheck");
            Nopingcheck.ForeColor = System.Drawing.SystemColors.WindowText;
            Nopingcheck.Name = "Nopingcheck";
            ApplyControlHelp(resources, Nopingcheck, "Nopingcheck");
            Nopingcheck.UseVisualStyleBackColor = true;

            resources.ApplyResources(Antispoofingcheck, "Antispoofingcheck");
            Antispoofingcheck.ForeColor = System.Drawing.SystemColors.WindowText;
            Antispoofingcheck.Name = "Antispoofingcheck";
            ApplyControlHelp(resources, Antispoofingcheck, "Antispoofingcheck");
            Antispoofingcheck.UseVisualStyleBackColor = true;

            resources.ApplyResources(SystemdefenseGrp, "SystemdefenseGrp");
            SystemdefenseGrp.BackColor = System.Drawing.Color.Transparent;
            SystemdefenseGrp.ForeColor = System.Drawing.SystemColors.WindowText;
            SystemdefenseGrp.Name = "SystemdefenseGrp";
            ApplyControlHelp(resources, SystemdefenseGrp, "SystemdefenseGrp");

            resources.ApplyResources(pictureBox8, "pictureBox8");
            pictureBox8.Name = "pictureBox8";
            pictureBox8.TabStop = false;
            ApplyControlHelp(resources, pictureBox8, "pictureBox8");

            resources.ApplyResources(Systemdefensetab, "Systemdefensetab");
            Systemdefensetab.BackColor = System.Drawing.Color.Transparent;
            Systemdefensetab.ForeColor = System.Drawing.SystemColors.WindowText;
            Systemdefensetab.Name = "Systemdefensetab";
            ApplyControlHelp(resources, Systemdefensetab, "Systemdefensetab");

            // remoteControlTabPage
            resources.ApplyResources(remoteControlTabPage, "remoteControlTabPage");
            remoteControlTabPage.BackColor = System.Drawing.SystemColors.Window;
            remoteControlTabPage.Controls.Add(kvmSettingsButton);
            remoteControlTabPage.Controls.Add(kvmClientSetupButton);
            remoteControlTabPage.Controls.Add(startTerminalButton);
            remoteControlTabPage.Controls.Add(RemotecontrolGrp);
            remoteControlTabPage.Controls.Add(kvmStartButton);
            remoteControlTabPage.Controls.Add(pictureBox7);
            remoteControlTabPage.Controls.Add(Remotecontroltab);
            remoteControlTabPage.Controls.Add(CurrentstateGrp);
            remoteControlTabPage.Controls.Add(remoteCommandsGroupBox);
            remoteControlTabPage.Cursor = System.Windows.Forms.Cursors.Arrow;
            remoteControlTabPage.ForeColor = System.Drawing.SystemColors.ActiveCaption;
            remoteControlTabPage.Name = "remoteControlTabPage";
            ApplyControlHelp(resources, remoteControlTabPage, "remoteControlTabPage");
            remoteControlTabPage.UseVisualStyleBackColor = true;

            resources.ApplyResources(kvmSettingsButton, "kvmSettingsButton");
            kvmSettingsButton.BackColor = System.Drawing.SystemColors.Control;
            kvmSettingsButton.ForeColor = System.Drawing.SystemColors.WindowText;
            kvmSettingsButton.Name = "kvmSettingsButton";
            ApplyControlHelp(resources, kvmSettingsButton, "kvmSettingsButton");
            kvmSettingsButton.UseVisualStyleBackColor = true;
            kvmSettingsButton.Click += new System.EventHandler(kvmSettingsButton_Click);

            resources.ApplyResources(kvmClientSetupButton, "kvmClientSetupButton");
            kvmClientSetupButton.BackColor = System.Drawing.SystemColors.Control;
            kvmClientSetupButton.ForeColor = System.Drawing.SystemColors.WindowText;
            kvmClientSetupButton.Name = "kvmClientSetupButton";
            ApplyControlHelp(resources, kvmClientSetupButton, "kvmClientSetupButton");
            kvmClientSetupButton.UseVisualStyleBackColor = true;
            kvmClientSetupButton.Click += new System.EventHandler(gradientKVMSetup_Click);

            resources.ApplyResources(startTerminalButton, "startTerminalButton");
            startTerminalButton.BackColor = System.Drawing.SystemColors.Control;
            startTerminalButton.ForeColor = System.Drawing.SystemColors.WindowText;
            startTerminalButton.Name = "startTerminalButton";
            ApplyControlHelp(resources, startTerminalButton, "startTerminalButton");
            startTerminalButton.UseVisualStyleBackColor = true;
            startTerminalButton.Click += new System.EventHandler(startTerminalButton_Click);

            resources.ApplyResources(RemotecontrolGrp, "RemotecontrolGrp");
            RemotecontrolGrp.BackColor = System.Drawing.Color.Transparent;
            RemotecontrolGrp.ForeColor = System.Drawing.SystemColors.WindowText;
            RemotecontrolGrp.Name = "RemotecontrolGrp";
            ApplyControlHelp(resources, RemotecontrolGrp, "RemotecontrolGrp");

            resources.ApplyResources(kvmStartButton, "kvmStartButton");
            kvmStartButton.BackColor = System.Drawing.SystemColors.Control;
            kvmStartButton.ForeColor = System.Drawing.SystemColors.WindowText;
            kvmStartButton.Name = "kvmStartButton";
            ApplyControlHelp(resources, kvmStartButton, "kvmStartButton");
            kvmStartButton.UseVisualStyleBackColor = true;
            kvmStartButton.Click += new System.EventHandler(gradientStartKVM_Click);

            resources.ApplyResources(pictureBox7, "pictureBox7");
            pictureBox7.Name = "pictureBox7";
            pictureBox7.TabStop = false;
            ApplyControlHelp(resources, pictureBox7, "pictureBox7");

            resources.ApplyResources(Remotecontroltab, "Remotecontroltab");
            Remotecontroltab.BackColor = System.Drawing.Color.Transparent;
            Remotecontroltab.ForeColor = System.Drawing.SystemColors.WindowText;
            Remotecontroltab.Name = "Remotecontroltab";
            ApplyControlHelp(resources, Remotecontroltab, "Remotecontroltab");

            // CurrentstateGrp
            resources.ApplyResources(CurrentstateGrp, "CurrentstateGrp");
            CurrentstateGrp.Controls.Add(Remoterefreshbutton);
            CurrentstateGrp.Controls.Add(Currentstatelabel);
            CurrentstateGrp.ForeColor = System.Drawing.SystemColors.WindowText;
            CurrentstateGrp.Name = "CurrentstateGrp";
            CurrentstateGrp.TabStop = false;
            ApplyControlHelp(resources, CurrentstateGrp, "CurrentstateGrp");

            resources.ApplyResources(Remoterefreshbutton, "Remoterefreshbutton");
            Remoterefreshbutton.BackColor = System.Drawing.SystemColors.Control;
            Remoterefreshbutton.ForeColor = System.Drawing.SystemColors.WindowText;
            Remoterefreshbutton.Name = "Remoterefreshbutton";
            ApplyControlHelp(resources, Remoterefreshbutton, "Remoterefreshbutton");
            Remoterefreshbutton.UseVisualStyleBackColor = true;
            Remoterefreshbutton.Click += new System.EventHandler(btnGetState_Click);

            resources.ApplyResources(Currentstatelabel, "Currentstatelabel");
            Currentstatelabel.ForeColor = System.Drawing.SystemColors.WindowText;
            Currentstatelabel.Name = "Currentstatelabel";
            ApplyControlHelp(resources, Currentstatelabel, "Currentstatelabel");

            // remoteCommandsGroupBox
            resources.ApplyResources(remoteCommandsGroupBox, "remoteCommandsGroupBox");
            remoteCommandsGroupBox.Controls.Add(Remotectrlbutton);
            remoteCommandsGroupBox.Controls.Add(remoteCmdPowerOnRadioButton);
            remoteCommandsGroupBox.Controls.Add(remoteCmdBootBiosRadioButton);
            remoteCommandsGroupBox.Controls.Add(remoteCmdWarmResetRadioButton);
            remoteCommandsGroupBox.Controls.Add(SettargetimageGrp);
            remoteCommandsGroupBox.Controls.Add(remoteCmdPowerCycleRadioButton);
            remoteCommandsGroupBox.Controls.Add(remoteCmdBootImageRadioButton);
            remoteCommandsGroupBox.Controls.Add(remoteCmdPowerOffRadioButton);
            remoteCommandsGroupBox.ForeColor = System.Drawing.SystemColors.WindowText;
            remoteCommandsGroupBox.Name = "remoteCommandsGroupBox";
            remoteCommandsGroupBox.TabStop = false;
            ApplyControlHelp(resources, remoteCommandsGroupBox, "remoteCommandsGroupBox");

            resources.ApplyResources(Remotectrlbutton, "Remotectrlbutton");
            Remotectrlbutton.BackColor = System.Drawing.SystemColors.Control;
            Remotectrlbutton.ForeColor = System.Drawing.Color.Black;
            Remotectrlbutton.Name = "Remotectrlbutton";
            ApplyControlHelp(resources, Remotectrlbutton, "Remotectrlbutton");
            Remotectrlbutton.UseVisualStyleBackColor = true;
            Remotectrlbutton.Click += new System.EventHandler(btnRemoteControl_Click);

            resources.ApplyResources(remoteCmdPowerOnRadioButton, "remoteCmdPowerOnRadioButton");
            remoteCmdPowerOnRadioButton.Name = "remoteCmdPowerOnRadioButton";
            ApplyControlHelp(resources, remoteCmdPowerOnRadioButton, "remoteCmdPowerOnRadioButton");
            remoteCmdPowerOnRadioButton.UseVisualStyleBackColor = true;
            remoteCmdPowerOnRadioButton.CheckedChanged += new System.EventHandler(RemoteControl_CheckedChanged);

            resources.ApplyResources(remoteCmdBootBiosRadioButton, "remoteCmdBootBiosRadioButton");
            remoteCmdBootBiosRadioButton.Name = "remoteCmdBootBiosRadioButton";
            ApplyControlHelp(resources, remoteCmdBootBiosRadioButton, "remoteCmdBootBiosRadioButton");
            remoteCmdBootBiosRadioButton.UseVisualStyleBackColor = true;
            remoteCmdBootBiosRadioButton.CheckedChanged += new System.EventHandler(RemoteControl_CheckedChanged);

            resources.ApplyResources(remoteCmdWarmResetRadioButton, "remoteCmdWarmResetRadioButton");
            remoteCmdWarmResetRadioButton.Name = "remoteCmdWarmResetRadioButton";
            ApplyControlHelp(resources, remoteCmdWarmResetRadioButton, "remoteCmdWarmResetRadioButton");
            remoteCmdWarmResetRadioButton.UseVisualStyleBackColor = true;
            remoteCmdWarmResetRadioButton.CheckedChanged += new System.EventHandler(RemoteControl_CheckedChanged);

            // SettargetimageGrp
            resources.ApplyResources(SettargetimageGrp, "SettargetimageGrp");
            SettargetimageGrp.Controls.Add(btnImageSelect);
            SettargetimageGrp.Controls.Add(Imageradio);
            SettargetimageGrp.Controls.Add(Floppyradio);
            SettargetimageGrp.Controls.Add(CDradio);
            SettargetimageGrp.Name = "SettargetimageGrp";
            SettargetimageGrp.TabStop = false;
            ApplyControlHelp(resources, SettargetimageGrp, "SettargetimageGrp");

            resources.ApplyResources(btnImageSelect, "btnImageSelect");
            btnImageSelect.BackColor = System.Drawing.SystemColors.Control;
            btnImageSelect.Name = "btnImageSelect";
            ApplyControlHelp(resources, btnImageSelect, "btnImageSelect");
            btnImageSelect.UseVisualStyleBackColor = false;
            btnImageSelect.Click += new System.EventHandler(btnImageSelect_Click);

            resources.ApplyResources(Imageradio, "Imageradio");
            Imageradio.Name = "Imageradio";
            ApplyControlHelp(resources, Imageradio, "Imageradio");
            Imageradio.UseVisualStyleBackColor = true;
            Imageradio.CheckedChanged += new System.EventHandler(radioImageFile_CheckedChanged);

            resources.ApplyResources(Floppyradio, "Floppyradio");
            Floppyradio.Checked = true;
            Floppyradio.Name = "Floppyradio";
            Floppyradio.TabStop = true;
            ApplyControlHelp(resources, Floppyradio, "Floppyradio");
            Floppyradio.UseVisualStyleBackColor = true;
            Floppyradio.CheckedChanged += new System.EventHandler(RadioFloppy_CheckedChanged);

            resources.ApplyResources(CDradio, "CDradio");
            CDradio.Name = "CDradio";
            ApplyControlHelp(resources, CDradio, "CDradio");
            CDradio.UseVisualStyleBackColor = true;
            CDradio.CheckedChanged += new System.EventHandler(RadioCD_CheckedChanged);

            resources.ApplyResources(remoteCmdPowerCycleRadioButton, "remoteCmdPowerCycleRadioButton");
            remoteCmdPowerCycleRadioButton.Name = "remoteCmdPowerCycleRadioButton";
            ApplyControlHelp(resources, remoteCmdPowerCycleRadioButton, "remoteCmdPowerCycleRadioButton");
            remoteCmdPowerCycleRadioButton.UseVisualStyleBackColor = true;
            remoteCmdPowerCycleRadioButton.CheckedChanged += new System.EventHandler(RemoteControl_CheckedChanged);

            resources.ApplyResources(remoteCmdBootImageRadioButton, "remoteCmdBootImageRadioButton");
            remoteCmdBootImageRadioButton.Name = "remoteCmdBootImageRadioButton";
            ApplyControlHelp(resources, remoteCmdBootImageRadioButton, "remoteCmdBootImageRadioButton");
            remoteCmdBootImageRadioButton.UseVisualStyleBackColor = true;
            remoteCmdBootImageRadioButton.CheckedChanged += new System.EventHandler(RemoteControl_CheckedChanged);

            resources.ApplyResources(remoteCmdPowerOffRadioButton, "remoteCmdPowerOffRadioButton");
            remoteCmdPowerOffRadioButton.Checked = true;
            remoteCmdPowerOffRadioButton.Name = "remoteCmdPowerOffRadioButton";
            remoteCmdPowerOffRadioButton.TabStop = true;
            ApplyControlHelp(resources, remoteCmdPowerOffRadioButton, "remoteCmdPowerOffRadioButton");
            remoteCmdPowerOffRadioButton.UseVisualStyleBackColor = true;
            remoteCmdPowerOffRadioButton.CheckedChanged += new System.EventHandler(RemoteControl_CheckedChanged);

            // assetTabPage
            resources.ApplyResources(assetTabPage, "assetTabPage");
            assetTabPage.BackColor = System.Drawing.SystemColors.Window;
            assetTabPage.Controls.Add(panel1);
            assetTabPage.Controls.Add(groupBox5);
            assetTabPage.Controls.Add(assetListView);
            assetTabPage.Controls.Add(AssetmngGrp);
            assetTabPage.Controls.Add(AssetMngtab);
            assetTabPage.Cursor = System.Windows.Forms.Cursors.Arrow;
            assetTabPage.ForeColor = System.Drawing.SystemColors.WindowText;
            assetTabPage.Name = "assetTabPage";
            ApplyControlHelp(resources, assetTabPage, "assetTabPage");
            assetTabPage.UseVisualStyleBackColor = true;

            resources.ApplyResources(panel1, "panel1");
            panel1.Controls.Add(pictureBox5);
            panel1.Name = "panel1";
            ApplyControlHelp(resources, panel1, "panel1");

            resources.ApplyResources(pictureBox5, "pictureBox5");
            pictureBox5.Image = AMT_Info_Browser.Properties.Resources.SystemConfig;
            pictureBox5.Name = "pictureBox5";
            pictureBox5.TabStop = false;
            ApplyControlHelp(resources, pictureBox5, "pictureBox5");

            resources.ApplyResources(groupBox5, "groupBox5");
            groupBox5.Controls.Add(readNvramButton);
            groupBox5.Controls.Add(eraseNvramButtton);
            groupBox5.Controls.Add(writeNvramButton);
            groupBox5.ForeColor = System.Drawing.SystemColors.WindowText;
            groupBox5.Name = "groupBox5";
            groupBox5.TabStop = false;
            ApplyControlHelp(resources, groupBox5, "groupBox5");

            resources.ApplyResources(readNvramButton, "readNvramButton");
            readNvramButton.BackColor = System.Drawing.SystemColors.Control;
            readNvramButton.Name = "readNvramButton";
            ApplyControlHelp(resources, readNvramButton, "readNvramButton");
            readNvramButton.UseVisualStyleBackColor = true;
            readNvramButton.Click += new System.EventHandler(btnReadNVRAM_Click);

            resources.ApplyResources(eraseNvramButtton, "eraseNvramButtton");
            eraseNvramButtton.BackColor = System.Drawing.SystemColors.Control;
            eraseNvramButtton.Name = "eraseNvramButtton";
            ApplyControlHelp(resources, eraseNvramButtton, "eraseNvramButtton");
            eraseNvramButtton.UseVisualStyleBackColor = true;
            eraseNvramButtton.Click += new System.EventHandler(btnEraseNVRAM_Click);

            resources.ApplyResources(writeNvramButton, "writeNvramButton");
            writeNvramButton.BackColor = System.Drawing.SystemColors.Control;
            writeNvramButton.Name = "writeNvramButton";
            ApplyControlHelp(resources, writeNvramButton, "writeNvramButton");
            writeNvramButton.UseVisualStyleBackColor = true;
            writeNvramButton.Click += new System.EventHandler(btnWriteNVRAM_Click);

            resources.ApplyResources(assetListView, "assetListView");
            assetListView.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            assetListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
                columnHeader2,
                columnHeader4});
            assetListView.FullRowSelect = true;
            assetListView.Name = "assetListView";
            assetListView.SmallImageList = treeImageList2;
            ApplyControlHelp(resources, assetListView, "assetListView");
            assetListView.UseCompatibleStateImageBehavior = false;
            assetListView.View = System.Windows.Forms.View.Details;
            resources.ApplyResources(columnHeader2, "columnHeader2");
            resources.ApplyResources(columnHeader4, "columnHeader4");

            resources.ApplyResources(AssetmngGrp, "AssetmngGrp");
            AssetmngGrp.BackColor = System.Drawing.Color.Transparent;
            AssetmngGrp.ForeColor = System.Drawing.SystemColors.WindowText;
            AssetmngGrp.Name = "AssetmngGrp";
            ApplyControlHelp(resources, AssetmngGrp, "AssetmngGrp");

            resources.ApplyResources(AssetMngtab, "AssetMngtab");
            AssetMngtab.BackColor = System.Drawing.Color.Transparent;
            AssetMngtab.ForeColor = System.Drawing.SystemColors.WindowText;
            AssetMngtab.Name = "AssetMngtab";
            ApplyControlHelp(resources, AssetMngtab, "AssetMngtab");

            // eventLogTabPage
            resources.ApplyResources(eventLogTabPage, "eventLogTabPage");
            eventLogTabPage.BackColor = System.Drawing.SystemColors.Window;
            eventLogTabPage.Controls.Add(EventlogGrp);
            eventLogTabPage.Controls.Add(EventoperationGrp);
            eventLogTabPage.Controls.Add(eventLogListView);
            eventLogTabPage.Controls.Add(Eventlogtag);
            eventLogTabPage.Controls.Add(eventLogImagePanel);
            eventLogTabPage.Cursor = System.Windows.Forms.Cursors.Arrow;
            eventLogTabPage.ForeColor = System.Drawing.SystemColors.ActiveCaption;
            eventLogTabPage.Name = "eventLogTabPage";
            ApplyControlHelp(resources, eventLogTabPage, "eventLogTabPage");
            eventLogTabPage.UseVisualStyleBackColor = true;

            resources.ApplyResources(EventlogGrp, "EventlogGrp");
            EventlogGrp.BackColor = System.Drawing.Color.Transparent;
            EventlogGrp.ForeColor = System.Drawing.SystemColors.WindowText;
            EventlogGrp.Name = "EventlogGrp";
            ApplyControlHelp(resources, EventlogGrp, "EventlogGrp");

            resources.ApplyResources(EventoperationGrp, "EventoperationGrp");
            EventoperationGrp.Controls.Add(refreshEventLogButton);
            EventoperationGrp.Controls.Add(exportEventLogButton);
            EventoperationGrp.Controls.Add(clearEventLogButton);
            EventoperationGrp.ForeColor = System.Drawing.SystemColors.WindowText;
            EventoperationGrp.Name = "EventoperationGrp";
            EventoperationGrp.TabStop = false;
            ApplyControlHelp(resources, EventoperationGrp, "EventoperationGrp");

            resources.ApplyResources(refreshEventLogButton, "refreshEventLogButton");
            refreshEventLogButton.BackColor = System.Drawing.SystemColors.Control;
            refreshEventLogButton.Name = "refreshEventLogButton";
            ApplyControlHelp(resources, refreshEventLogButton, "refreshEventLogButton");
            refreshEventLogButton.UseVisualStyleBackColor = true;
            refreshEventLogButton.Click += new System.EventHandler(btnRefresh_Click);

            resources.ApplyResources(exportEventLogButton, "exportEventLogButton");
            exportEventLogButton.BackColor = System.Drawing.SystemColors.Control;
            exportEventLogButton.Name = "exportEventLogButton";
            ApplyControlHelp(resources, exportEventLogButton, "exportEventLogButton");
            exportEventLogButton.UseVisualStyleBackColor = true;
            exportEventLogButton.Click += new System.EventHandler(ExportData_Click);

            resources.ApplyResources(clearEventLogButton, "clearEventLogButton");
            clearEventLogButton.BackColor = System.Drawing.SystemColors.Control;
            clearEventLogButton.Name = "clearEventLogButton";
            ApplyControlHelp(resources, clearEventLogButton, "clearEventLogButton");
            clearEventLogButton.UseVisualStyleBackColor = true;
            clearEventLogButton.Click += new System.EventHandler(btnClear_Click);

            resources.ApplyResources(eventLogListView, "eventLogListView");
            eventLogListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
                colEvents,
                colTime,
                colSource,
                colDescription});
            eventLogListView.FullRowSelect = true;
            eventLogListView.GridLines = true;
            eventLogListView.Name = "eventLogListView";
            eventLogListView.SmallImageList = circleImageList;
            ApplyControlHelp(resources, eventLogListView, "eventLogListView");
            eventLogListView.UseCompatibleStateImageBehavior = false;
            eventLogListView.View = System.Windows.Forms.View.Details;
            eventLogListView.SizeChanged += new System.EventHandler(eventLogListView_SizeChanged);
            resources.ApplyResources(colEvents, "colEvents");
            resources.ApplyResources(colTime, "colTime");
            resources.ApplyResources(colSource, "colSource");
            resources.ApplyResources(colDescription, "colDescription");

            circleImageList.ImageStream = (System.Windows.Forms.ImageListStreamer)resources.GetObject("circleImageList.ImageStream");
            circleImageList.TransparentColor = System.Drawing.Color.Transparent;
            circleImageList.Images.SetKeyName(0, "GreenCircle.bmp");
            circleImageList.Images.SetKeyName(1, "YellowCircle.bmp");
            circleImageList.Images.SetKeyName(2, "RedCircle.bmp");
            circleImageList.Images.SetKeyName(3, "GrayBlock.png");

            resources.ApplyResources(Eventlogtag, "Eventlogtag");
            Eventlogtag.BackColor = System.Drawing.Color.Transparent;
            Eventlogtag.ForeColor = System.Drawing.SystemColors.WindowText;
            Eventlogtag.Name = "Eventlogtag";
            ApplyControlHelp(resources, Eventlogtag, "Eventlogtag");

            resources.ApplyResources(eventLogImagePanel, "eventLogImagePanel");
            eventLogImagePanel.Controls.Add(pictureBox9);
            eventLogImagePanel.Name = "eventLogImagePanel";
            ApplyControlHelp(resources, eventLogImagePanel, "eventLogImagePanel");

            resources.ApplyResources(pictureBox9, "pictureBox9");
            pictureBox9.Image = AMT_Info_Browser.Properties.Resources.EventLog;
            pictureBox9.Name = "pictureBox9";
            pictureBox9.TabStop = false;
            ApplyControlHelp(resources, pictureBox9, "pictureBox9");

            // meshCentralTabPage
            resources.ApplyResources(meshCentralTabPage, "meshCentralTabPage");
            meshCentralTabPage.Controls.Add(meshCentralPanel);
            meshCentralTabPage.Name = "meshCentralTabPage";
            ApplyControlHelp(resources, meshCentralTabPage, "meshCentralTabPage");
            meshCentralTabPage.UseVisualStyleBackColor = true;

            resources.ApplyResources(meshCentralPanel, "meshCentralPanel");
            meshCentralPanel.BackColor = System.Drawing.SystemColors.Window;
            meshCentralPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            meshCentralPanel.Controls.Add(showTunnelsButton);
            meshCentralPanel.Controls.Add(groupBox1);
            meshCentralPanel.Controls.Add(groupBox2);
            meshCentralPanel.Controls.Add(label4);
            meshCentralPanel.Controls.Add(label1);
            meshCentralPanel.Controls.Add(pictureBox4);
            meshCentralPanel.Name = "meshCentralPanel";
            ApplyControlHelp(resources, meshCentralPanel, "meshCentralPanel");

            resources.ApplyResources(showTunnelsButton, "showTunnelsButton");
            showTunnelsButton.ForeColor = System.Drawing.Color.Black;
            showTunnelsButton.Name = "showTunnelsButton";
            ApplyControlHelp(resources, showTunnelsButton, "showTunnelsButton");
            showTunnelsButton.UseVisualStyleBackColor = true;
            showTunnelsButton.Click += new System.EventHandler(showTunnelsButton_Click);

            resources.ApplyResources(groupBox1, "groupBox1");
            groupBox1.Controls.Add(serviceLinkLabel);
            groupBox1.Controls.Add(label5);
            groupBox1.Controls.Add(swarmServerConnectButton);
            groupBox1.Controls.Add(label15);
            groupBox1.Controls.Add(meshUsernameTextBox);
            groupBox1.ForeColor = System.Drawing.Color.Black;
            groupBox1.Name = "groupBox1";
            groupBox1.TabStop = false;
            ApplyControlHelp(resources, groupBox1, "groupBox1");

            resources.ApplyResources(serviceLinkLabel, "serviceLinkLabel");
            serviceLinkLabel.Name = "serviceLinkLabel";
            ApplyControlHelp(resources, serviceLinkLabel, "serviceLinkLabel");
            ((System.Windows.Forms.Label)serviceLinkLabel).TabStop = true;
            serviceLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(serviceLinkLabel_LinkClicked);

            resources.ApplyResources(label5, "label5");
            label5.Name = "label5";
            ApplyControlHelp(resources, label5, "label5");

            resources.ApplyResources(swarmServerConnectButton, "swarmServerConnectButton");
            swarmServerConnectButton.Name = "swarmServerConnectButton";
            ApplyControlHelp(resources, swarmServerConnectButton, "swarmServerConnectButton");
            swarmServerConnectButton.UseVisualStyleBackColor = true;
            swarmServerConnectButton.Click += new System.EventHandler(loginMeshCentralcomToolStripMenuItem_Click);

            resources.ApplyResources(label15, "label15");
            label15.Name = "label15";
            ApplyControlHelp(resources, label15, "label15");

            resources.ApplyResources(meshUsernameTextBox, "meshUsernameTextBox");
            meshUsernameTextBox.Name = "meshUsernameTextBox";
            meshUsernameTextBox.ReadOnly = true;
            ApplyControlHelp(resources, meshUsernameTextBox, "meshUsernameTextBox");

            resources.ApplyResources(groupBox2, "groupBox2");
            groupBox2.Controls.Add(panel2);
            groupBox2.Name = "groupBox2";
            groupBox2.TabStop = false;
            ApplyControlHelp(resources, groupBox2, "groupBox2");

            resources.ApplyResources(panel2, "panel2");
            panel2.Controls.Add(meshCredentialsButton);
            panel2.Controls.Add(localAgentButton);
            panel2.Controls.Add(meshInstallerButton);
            panel2.Controls.Add(newMeshButton);
            panel2.Name = "panel2";
            ApplyControlHelp(resources, panel2, "panel2");

            resources.ApplyResources(meshCredentialsButton, "meshCredentialsButton");
            meshCredentialsButton.ForeColor = System.Drawing.Color.Black;
            meshCredentialsButton.Image = AMT_Info_Browser.Properties.Resources.People;
            meshCredentialsButton.Name = "meshCredentialsButton";
            ApplyControlHelp(resources, meshCredentialsButton, "meshCredentialsButton");
            meshCredentialsButton.UseVisualStyleBackColor = true;
            meshCredentialsButton.Click += new System.EventHandler(meshCredentialsButton_Click);

            resources.ApplyResources(localAgentButton, "localAgentButton");
            localAgentButton.ForeColor = System.Drawing.Color.Black;
            localAgentButton.Image = AMT_Info_Browser.Properties.Resources.Computer2;
            localAgentButton.Name = "localAgentButton";
            ApplyControlHelp(resources, localAgentButton, "localAgentButton");
            localAgentButton.UseVisualStyleBackColor = true;
            localAgentButton.Click += new System.EventHandler(localAgentButton_Click);

            resources.ApplyResources(meshInstallerButton, "meshInstallerButton");
            meshInstallerButton.ForeColor = System.Drawing.Color.Black;
            meshInstallerButton.Image = AMT_Info_Browser.Properties.Resources.Computer2;
            meshInstallerButton.Name = "meshInstallerButton";
            ApplyControlHelp(resources, meshInstallerButton, "meshInstallerButton");
            meshInstallerButton.UseVisualStyleBackColor = true;
            meshInstallerButton.Click += new System.EventHandler(meshInstallerButton_Click);

            resources.ApplyResources(newMeshButton, "newMeshButton");
            newMeshButton.ForeColor = System.Drawing.Color.Black;
            newMeshButton.Image = AMT_Info_Browser.Properties.Resources.NetworkMap;
            newMeshButton.Name = "newMeshButton";
            ApplyControlHelp(resources, newMeshButton, "newMeshButton");
            newMeshButton.UseVisualStyleBackColor = true;
            newMeshButton.Click += new System.EventHandler(newMeshButton_Click);

            resources.ApplyResources(label4, "label4");
            label4.BackColor = System.Drawing.Color.Transparent;
            label4.ForeColor = System.Drawing.SystemColors.WindowText;
            label4.Name = "label4";
            ApplyControlHelp(resources, label4, "label4");

            resources.ApplyResources(label1, "label1");
            label1.BackColor = System.Drawing.Color.Transparent;
            label1.ForeColor = System.Drawing.SystemColors.WindowText;
            label1.Name = "label1";
            ApplyControlHelp(resources, label1, "label1");

            resources.ApplyResources(pictureBox4, "pictureBox4");
            pictureBox4.Image = AMT_Info_Browser.Properties.Resources.MeshCentral;
            pictureBox4.Name = "pictureBox4";
            pictureBox4.TabStop = false;
            ApplyControlHelp(resources, pictureBox4, "pictureBox4");
            pictureBox4.DoubleClick += new System.EventHandler(pictureBox4_DoubleClick);

            // meshTabPage
            resources.ApplyResources(meshTabPage, "meshTabPage");
            meshTabPage.Controls.Add(meshPanel);
            meshTabPage.Name = "meshTabPage";
            ApplyControlHelp(resources, meshTabPage, "meshTabPage");
            meshTabPage.UseVisualStyleBackColor = true;

            resources.ApplyResources(meshPanel, "meshPanel");
            meshPanel.BackColor = System.Drawing.SystemColors.Window;
            meshPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            meshPanel.Controls.Add(createInstallerButton);
            meshPanel.Controls.Add(editPolicyButton);
            meshPanel.Controls.Add(groupBox3);
            meshPanel.Controls.Add(groupBox4);
            meshPanel.Controls.Add(meshLabel);
            meshPanel.Controls.Add(label3);
            meshPanel.Controls.Add(pictureBox10);
            meshPanel.Name = "meshPanel";
            ApplyControlHelp(resources, meshPanel, "meshPanel");

            resources.ApplyResources(createInstallerButton, "createInstallerButton");
            createInstallerButton.ForeColor = System.Drawing.Color.Black;
            createInstallerButton.Name = "createInstallerButton";
            ApplyControlHelp(resources, createInstallerButton, "createInstallerButton");
            createInstallerButton.UseVisualStyleBackColor = true;
            createInstallerButton.Click += new System.EventHandler(createInstallerButton_Click);

            resources.ApplyResources(editPolicyButton, "editPolicyButton");
            editPolicyButton.ForeColor = System.Drawing.Color.Black;
            editPolicyButton.Name = "editPolicyButton";
            ApplyControlHelp(resources, editPolicyButton, "editPolicyButton");
            editPolicyButton.UseVisualStyleBackColor = true;
            editPolicyButton.Click += new System.EventHandler(editPolicyButton_Click);

            resources.ApplyResources(groupBox3, "groupBox3");
            groupBox3.Controls.Add(label6);
            groupBox3.Controls.Add(meshNameLabel);
            groupBox3.Controls.Add(pictureBox11);
            groupBox3.Name = "groupBox3";
            groupBox3.TabStop = false;
            ApplyControlHelp(resources, groupBox3, "groupBox3");

            resources.ApplyResources(label6, "label6");
            label6.ForeColor = System.Drawing.Color.Black;
            label6.Name = "label6";
            ApplyControlHelp(resources, label6, "label6");

            resources.ApplyResources(meshNameLabel, "meshNameLabel");
            meshNameLabel.ForeColor = System.Drawing.Color.Black;
            meshNameLabel.Name = "meshNameLabel";
            ApplyControlHelp(resources, meshNameLabel, "meshNameLabel");

            resources.ApplyResources(pictureBox11, "pictureBox11");
            pictureBox11.Image = AMT_Info_Browser.Properties.Resources.Padlock2;
            pictureBox11.Name = "pictureBox11";
            pictureBox11.TabStop = false;
            ApplyControlHelp(resources, pictureBox11, "pictureBox11");
            pictureBox11.DoubleClick += new System.EventHandler(pictureBox11_DoubleClick);

            resources.ApplyResources(groupBox4, "groupBox4");
            groupBox4.Controls.Add(meshDataListView);
            groupBox4.Name = "groupBox4";
            groupBox4.TabStop = false;
            ApplyControlHelp(resources, groupBox4, "groupBox4");

            resources.ApplyResources(meshDataListView, "meshDataListView");
            meshDataListView.BorderStyle = System.Windows.Forms.BorderStyle.None;
            meshDataListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
                columnHeader1});
            meshDataListView.FullRowSelect = true;
            meshDataListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            meshDataListView.MultiSelect = false;
            meshDataListView.Name = "meshDataListView";
            meshDataListView.SmallImageList = treeImageList2;
            ApplyControlHelp(resources, meshDataListView, "meshDataListView");
            meshDataListView.UseCompatibleStateImageBehavior = false;
            meshDataListView.View = System.Windows.Forms.View.List;
            resources.ApplyResources(columnHeader1, "columnHeader1");

            resources.ApplyResources(meshLabel, "meshLabel");
            meshLabel.BackColor = System.Drawing.Color.Transparent;
            meshLabel.ForeColor = System.Drawing.SystemColors.WindowText;
            meshLabel.Name = "meshLabel";
            ApplyControlHelp(resources, meshLabel, "meshLabel");

            resources.ApplyResources(label3, "label3");
            label3.BackColor = System.Drawing.Color.Transparent;
            label3.ForeColor = System.Drawing.SystemColors.WindowText;
            label3.Name = "label3";
            ApplyControlHelp(resources, label3, "label3");

            resources.ApplyResources(pictureBox10, "pictureBox10");
            pictureBox10.Image = AMT_Info_Browser.Properties.Resources.Mesh;
            pictureBox10.Name = "pictureBox10";
            pictureBox10.TabStop = false;
            ApplyControlHelp(resources, pictureBox10, "pictureBox10");

            // provisioningTabPage
            resources.ApplyResources(provisioningTabPage, "provisioningTabPage");
            provisioningTabPage.Controls.Add(provisioningPanel);
            provisioningTabPage.Name = "provisioningTabPage";
            ApplyControlHelp(resources, provisioningTabPage, "provisioningTabPage");
            provisioningTabPage.UseVisualStyleBackColor = true;

            resources.ApplyResources(provisioningPanel, "provisioningPanel");
            provisioningPanel.BackColor = System.Drawing.SystemColors.Window;
            provisioningPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            provisioningPanel.Controls.Add(groupBox6);
            provisioningPanel.Controls.Add(label8);
            provisioningPanel.Controls.Add(label9);
            provisioningPanel.Controls.Add(pictureBox12);
            provisioningPanel.Name = "provisioningPanel";
            ApplyControlHelp(resources, provisioningPanel, "provisioningPanel");

            resources.ApplyResources(groupBox6, "groupBox6");
            groupBox6.Controls.Add(panel3);
            groupBox6.Name = "groupBox6";
            groupBox6.TabStop = false;
            ApplyControlHelp(resources, groupBox6, "groupBox6");

            resources.ApplyResources(panel3, "panel3");
            panel3.Controls.Add(manualAmtSetupButton);
            panel3.Controls.Add(secureAmtPasswordButton);
            panel3.Name = "panel3";
            ApplyControlHelp(resources, panel3, "panel3");

            resources.ApplyResources(manualAmtSetupButton, "manualAmtSetupButton");
            manualAmtSetupButton.ForeColor = System.Drawing.Color.Black;
            manualAmtSetupButton.Image = AMT_Info_Browser.Properties.Resources.Computer2;
            manualAmtSetupButton.Name = "manualAmtSetupButton";
            ApplyControlHelp(resources, manualAmtSetupButton, "manualAmtSetupButton");
            manualAmtSetupButton.UseVisualStyleBackColor = true;
            manualAmtSetupButton.Click += new System.EventHandler(manualAmtSetupButton_Click);

            resources.ApplyResources(secureAmtPasswordButton, "secureAmtPasswordButton");
            secureAmtPasswordButton.ForeColor = System.Drawing.Color.Black;
            secureAmtPasswordButton.Image = AMT_Info_Browser.Properties.Resources.key;
            secureAmtPasswordButton.Name = "secureAmtPasswordButton";
            ApplyControlHelp(resources, secureAmtPasswordButton, "secureAmtPasswordButton");
            secureAmtPasswordButton.UseVisualStyleBackColor = true;
            secureAmtPasswordButton.Click += new System.EventHandler(secureAmtPasswordButton_Click);

            resources.ApplyResources(label8, "label8");
            label8.BackColor = System.Drawing.Color.Transparent;
            label8.ForeColor = System.Drawing.SystemColors.WindowText;
            label8.Name = "label8";
            ApplyControlHelp(resources, label8, "label8");

            resources.ApplyResources(label9, "label9");
            label9.BackColor = System.Drawing.Color.Transparent;
            label9.ForeColor = System.Drawing.SystemColors.WindowText;
            label9.Name = "label9";
            ApplyControlHelp(resources, label9, "label9");

            resources.ApplyResources(pictureBox12, "pictureBox12");
            pictureBox12.Image = AMT_Info_Browser.Properties.Resources.NetworkPolicies;
            pictureBox12.Name = "pictureBox12";
            pictureBox12.TabStop = false;
            ApplyControlHelp(resources, pictureBox12, "pictureBox12");

            // StatusTextLabel
            resources.ApplyResources(StatusTextLabel, "StatusTextLabel");
            StatusTextLabel.Name = "StatusTextLabel";
            ApplyControlHelp(resources, StatusTextLabel, "StatusTextLabel");

            mainToolTip.IsBalloon = true;

            // mainMenuStrip
            resources.ApplyResources(mainMenuStrip, "mainMenuStrip");
            mainMenuStrip.BackColor = System.Drawing.SystemColors.Control;
            mainMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                fileToolStripMenuItem,
                languageToolStripMenuItem,
                helpToolStripMenuItem});
            mainMenuStrip.Name = "mainMenuStrip";
            ApplyControlHelp(resources, mainMenuStrip, "mainMenuStrip");

            resources.ApplyResources(fileToolStripMenuItem, "fileToolStripMenuItem");
            fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                loginMeshCentralcomToolStripMenuItem,
                logoutMeshCentralcomToolStripMenuItem,
                toolStripMenuItem3,
                AddIntelAMTToolStripMenuItem,
                loadComputersToolStripMenuItem,
                saveComputersToolStripMenuItem,
                toolStripMenuItem4,
                PrintToolStripMenuItem,
                exportToolStripMenuItem,
                toolStripMenuItem1,
                exitToolStripMenuItem});
            fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            fileToolStripMenuItem.DropDownOpening += new System.EventHandler(fileToolStripMenuItem_DropDownOpening);
            resources.ApplyResources(loginMeshCentralcomToolStripMenuItem, "loginMeshCentralcomToolStripMenuItem");
            loginMeshCentralcomToolStripMenuItem.Name = "loginMeshCentralcomToolStripMenuItem";
            loginMeshCentralcomToolStripMenuItem.Click += new System.EventHandler(loginMeshCentralcomToolStripMenuItem_Click);
            resources.ApplyResources(logoutMeshCentralcomToolStripMenuItem, "logoutMeshCentralcomToolStripMenuItem");
            logoutMeshCentralcomToolStripMenuItem.Name = "logoutMeshCentralcomToolStripMenuItem";
            logoutMeshCentralcomToolStripMenuItem.Click += new System.EventHandler(loginMeshCentralcomToolStripMenuItem_Click);
            resources.ApplyResources(toolStripMenuItem3, "toolStripMenuItem3");
            toolStripMenuItem3.Name = "toolStripMenuItem3";
            resources.ApplyResources(AddIntelAMTToolStripMenuItem, "AddIntelAMTToolStripMenuItem");
            AddIntelAMTToolStripMenuItem.Name = "AddIntelAMTToolStripMenuItem";
            AddIntelAMTToolStripMenuItem.Click += new System.EventHandler(AddIntelAMTToolStripMenuItem_Click);
            resources.ApplyResources(loadComputersToolStripMenuItem, "loadComputersToolStripMenuItem");
            loadComputersToolStripMenuItem.Name = "loadComputersToolStripMenuItem";
            loadComputersToolStripMenuItem.Click += new System.EventHandler(loadComputersToolStripMenuItem_Click);
            resources.ApplyResources(saveComputersToolStripMenuItem, "saveComputersToolStripMenuItem");
            saveComputersToolStripMenuItem.Name = "saveComputersToolStripMenuItem";
            saveComputersToolStripMenuItem.Click += new System.EventHandler(saveComputersToolStripMenuItem_Click);
            resources.ApplyResources(toolStripMenuItem4, "toolStripMenuItem4");
            toolStripMenuItem4.Name = "toolStripMenuItem4";

            resources.ApplyResources(PrintToolStripMenuItem, "PrintToolStripMenuItem");
            PrintToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                PrintAssetsToolStripMenuItem,
                PrintPoliciesToolStripMenuItem,
                PrintAssetsPoliciesToolStripMenuItem});
            PrintToolStripMenuItem.Name = "PrintToolStripMenuItem";
            resources.ApplyResources(PrintAssetsToolStripMenuItem, "PrintAssetsToolStripMenuItem");
            PrintAssetsToolStripMenuItem.Name = "PrintAssetsToolStripMenuItem";
            PrintAssetsToolStripMenuItem.Click += new System.EventHandler(PrintAssetsToolStripMenuItem_Click);
            resources.ApplyResources(PrintPoliciesToolStripMenuItem, "PrintPoliciesToolStripMenuItem");
            PrintPoliciesToolStripMenuItem.Name = "PrintPoliciesToolStripMenuItem";
            PrintPoliciesToolStripMenuItem.Click += new System.EventHandler(PrintPoliciesToolStripMenuItem_Click);
            resources.ApplyResources(PrintAssetsPoliciesToolStripMenuItem, "PrintAssetsPoliciesToolStripMenuItem");
            PrintAssetsPoliciesToolStripMenuItem.Name = "PrintAssetsPoliciesToolStripMenuItem";
            PrintAssetsPoliciesToolStripMenuItem.Click += new System.EventHandler(PrintAssetsPoliciesToolStripMenuItem_Click);

            resources.ApplyResources(exportToolStripMenuItem, "exportToolStripMenuItem");
            exportToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                assetsToolStripMenuItem,
                policiesToolStripMenuItem,
                assetsPoliciesToolStripMenuItem,
                toolStripMenuItem5,
                assetCSVToolStripMenuItem,
                motherBoardSerialCSVToolStripMenuItem});
            exportToolStripMenuItem.Name = "exportToolStripMenuItem";
            resources.ApplyResources(assetsToolStripMenuItem, "assetsToolStripMenuItem");
            assetsToolStripMenuItem.Name = "assetsToolStripMenuItem";
            assetsToolStripMenuItem.Click += new System.EventHandler(ExportAssetsToolStripMenuItem_Click);
            resources.ApplyResources(policiesToolStripMenuItem, "policiesToolStripMenuItem");
            policiesToolStripMenuItem.Name = "policiesToolStripMenuItem";
            policiesToolStripMenuItem.Click += new System.EventHandler(ExportPoliciesToolStripMenuItem_Click);
            resources.ApplyResources(assetsPoliciesToolStripMenuItem, "assetsPoliciesToolStripMenuItem");
            assetsPoliciesToolStripMenuItem.Name = "assetsPoliciesToolStripMenuItem";
            assetsPoliciesToolStripMenuItem.Click += new System.EventHandler(ExportAssetsPoliciesToolStripMenuItem_Click);
            resources.ApplyResources(toolStripMenuItem5, "toolStripMenuItem5");
            toolStripMenuItem5.Name = "toolStripMenuItem5";
            resources.ApplyResources(assetCSVToolStripMenuItem, "assetCSVToolStripMenuItem");
            assetCSVToolStripMenuItem.Name = "assetCSVToolStripMenuItem";
            assetCSVToolStripMenuItem.Click += new System.EventHandler(exportDataToolStripMenuItem_Click);
            resources.ApplyResources(motherBoardSerialCSVToolStripMenuItem, "motherBoardSerialCSVToolStripMenuItem");
            motherBoardSerialCSVToolStripMenuItem.Name = "motherBoardSerialCSVToolStripMenuItem";
            motherBoardSerialCSVToolStripMenuItem.Click += new System.EventHandler(exportMotherBoardSeriToolStripMenuItem_Click);
            resources.ApplyResources(toolStripMenuItem1, "toolStripMenuItem1");
            toolStripMenuItem1.Name = "toolStripMenuItem1";
            resources.ApplyResources(exitToolStripMenuItem, "exitToolStripMenuItem");
            exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            exitToolStripMenuItem.Click += new System.EventHandler(exitToolStripMenuItem_Click);

            resources.ApplyResources(languageToolStripMenuItem, "languageToolStripMenuItem");
            languageToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                englishToolStripMenuItem,
                franceToolStripMenuItem,
                germanToolStripMenuItem,
                spanishToolStripMenuItem,
                italianToolStripMenuItem,
                russianToolStripMenuItem,
                japaneseToolStripMenuItem,
                chineseToolStripMenuItem1,
                brazilianPortugueseToolStripMenuItem});
            languageToolStripMenuItem.Name = "languageToolStripMenuItem";
            languageToolStripMenuItem.DropDownOpening += new System.EventHandler(languageToolStripMenuItem_DropDownOpening);
            resources.ApplyResources(englishToolStripMenuItem, "englishToolStripMenuItem");
            englishToolStripMenuItem.Name = "englishToolStripMenuItem";
            englishToolStripMenuItem.Click += new System.EventHandler(englishToolStripMenuItem_Click);
            resources.ApplyResources(franceToolStripMenuItem, "franceToolStripMenuItem");
            franceToolStripMenuItem.Name = "franceToolStripMenuItem";
            franceToolStripMenuItem.Click += new System.EventHandler(franceToolStripMenuItem_Click);
            resources.ApplyResources(germanToolStripMenuItem, "germanToolStripMenuItem");
            germanToolStripMenuItem.Name = "germanToolStripMenuItem";
            germanToolStripMenuItem.Click += new System.EventHandler(germanToolStripMenuItem_Click);
            resources.ApplyResources(spanishToolStripMenuItem, "spanishToolStripMenuItem");
            spanishToolStripMenuItem.Name = "spanishToolStripMenuItem";
            spanishToolStripMenuItem.Click += new System.EventHandler(spanishToolStripMenuItem_Click);
            resources.ApplyResources(italianToolStripMenuItem, "italianToolStripMenuItem");
            italianToolStripMenuItem.Name = "italianToolStripMenuItem";
            italianToolStripMenuItem.Click += new System.EventHandler(italianToolStripMenuItem_Click);
            resources.ApplyResources(russianToolStripMenuItem, "russianToolStripMenuItem");
            russianToolStripMenuItem.Name = "russianToolStripMenuItem";
            russianToolStripMenuItem.Click += new System.EventHandler(russianToolStripMenuItem_Click);
            resources.ApplyResources(japaneseToolStripMenuItem, "japaneseToolStripMenuItem");
            japaneseToolStripMenuItem.Name = "japaneseToolStripMenuItem";
            japaneseToolStripMenuItem.Click += new System.EventHandler(japaneseToolStripMenuItem_Click);
            resources.ApplyResources(chineseToolStripMenuItem1, "chineseToolStripMenuItem1");
            chineseToolStripMenuItem1.Name = "chineseToolStripMenuItem1";
            chineseToolStripMenuItem1.Click += new System.EventHandler(chineseToolStripMenuItem1_Click);
            resources.ApplyResources(brazilianPortugueseToolStripMenuItem, "brazilianPortugueseToolStripMenuItem");
            brazilianPortugueseToolStripMenuItem.Name = "brazilianPortugueseToolStripMenuItem";
            brazilianPortugueseToolStripMenuItem.Click += new System.EventHandler(brazilianPortugueseToolStripMenuItem_Click);

            resources.ApplyResources(helpToolStripMenuItem, "helpToolStripMenuItem");
            helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                contentsToolStripMenuItem,
                intelMEInformationToolStripMenuItem,
                toolStripMenuItem2,
                debugInformationToolStripMenuItem,
                aboutToolStripMenuItem});
            helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            resources.ApplyResources(contentsToolStripMenuItem, "contentsToolStripMenuItem");
            contentsToolStripMenuItem.Name = "contentsToolStripMenuItem";
            contentsToolStripMenuItem.Click += new System.EventHandler(contentsToolStripMenuItem_Click);
            resources.ApplyResources(intelMEInformationToolStripMenuItem, "intelMEInformationToolStripMenuItem");
            intelMEInformationToolStripMenuItem.Name = "intelMEInformationToolStripMenuItem";
            intelMEInformationToolStripMenuItem.Click += new System.EventHandler(intelMEInformationToolStripMenuItem_Click);
            resources.ApplyResources(toolStripMenuItem2, "toolStripMenuItem2");
            toolStripMenuItem2.Name = "toolStripMenuItem2";
            resources.ApplyResources(debugInformationToolStripMenuItem, "debugInformationToolStripMenuItem");
            debugInformationToolStripMenuItem.Name = "debugInformationToolStripMenuItem";
            debugInformationToolStripMenuItem.Click += new System.EventHandler(debugInformationToolStripMenuItem_Click);
            resources.ApplyResources(aboutToolStripMenuItem, "aboutToolStripMenuItem");
            aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            aboutToolStripMenuItem.Click += new System.EventHandler(aboutToolStripMenuItem_Click);

            // topPanel
            resources.ApplyResources(topPanel, "topPanel");
            topPanel.BackgroundImage = AMT_Info_Browser.Properties.Resources.Header_Center;
            topPanel.Controls.Add(pictureBox6);
            topPanel.Controls.Add(pictureBox1);
            topPanel.Name = "topPanel";
            ApplyControlHelp(resources, topPanel, "topPanel");

            resources.ApplyResources(pictureBox6, "pictureBox6");
            pictureBox6.Image = AMT_Info_Browser.Properties.Resources.Header_intel;
            pictureBox6.Name = "pictureBox6";
            pictureBox6.TabStop = false;
            ApplyControlHelp(resources, pictureBox6, "pictureBox6");

            resources.ApplyResources(pictureBox1, "pictureBox1");
            pictureBox1.Image = AMT_Info_Browser.Properties.Resources.Header_New01;
            pictureBox1.Name = "pictureBox1";
            pictureBox1.TabStop = false;
            ApplyControlHelp(resources, pictureBox1, "pictureBox1");

            // dialogs and image lists
            resources.ApplyResources(openFileDialog, "openFileDialog");
            saveFileDialog.DefaultExt = "txt";
            resources.ApplyResources(saveFileDialog, "saveFileDialog");
            resources.ApplyResources(helpProvider1, "helpProvider1");
            connectionTabImageList.ImageStream = (System.Windows.Forms.ImageListStreamer)resources.GetObject("connectionTabImageList.ImageStream");
            connectionTabImageList.TransparentColor = System.Drawing.Color.Transparent;
            connectionTabImageList.Images.SetKeyName(0, "Tab_small_Normal.jpg");
            connectionTabImageList.Images.SetKeyName(1, "Tab_small_Selected.jpg");
            resources.ApplyResources(ofdBootImage, "ofdBootImage");
            ofdWriteNVRAM.FileName = "openFileDialog1";
            resources.ApplyResources(ofdWriteNVRAM, "ofdWriteNVRAM");
            resources.ApplyResources(sfdReadNVRAM, "sfdReadNVRAM");
            mainPrintDialog.UseEXDialog = true;

            // MainForm
            resources.ApplyResources(this, "$this");
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            BackColor = System.Drawing.SystemColors.Window;
            Controls.Add(splitContainer1);
            Controls.Add(topPanel);
            Controls.Add(mainMenuStrip);
            DoubleBuffered = true;
            ForeColor = System.Drawing.Color.Black;
            MainMenuStrip = mainMenuStrip;
            Name = "MainForm";
            ApplyControlHelp(resources, this, "$this");
            FormClosing += new System.Windows.Forms.FormClosingEventHandler(MainForm_FormClosing);
            Load += new System.EventHandler(MainForm_Load);
            KeyDown += new System.Windows.Forms.KeyEventHandler(MainForm_KeyDown);
            Resize += new System.EventHandler(eventLogListView_SizeChanged);

            splitContainer1.Panel1.ResumeLayout(false);
            splitContainer1.Panel2.ResumeLayout(false);
            splitContainer1.ResumeLayout(false);
            toggleViewPanel.ResumeLayout(false);
            treeviewContextMenuStrip.ResumeLayout(false);
            localSetupPanel.ResumeLayout(false);
            mainTabControl.ResumeLayout(false);
            discoveryTabPage.ResumeLayout(false);
            networkDiscoveryPanel.ResumeLayout(false);
            meshDiscoveryGroupBox.ResumeLayout(false);
            meshDiscoveryGroupBox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)onlineServicePictureBox).EndInit();
            discoveryGroupBox.ResumeLayout(false);
            discoveryContextMenuStrip.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)pictureBox2).EndInit();
            connectionTabPage.ResumeLayout(false);
            connectionTabPage.PerformLayout();
            GeneralinfoGrp.ResumeLayout(false);
            GeneralinfoGrp.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)pictureBox3).EndInit();
            ConnectionGrp.ResumeLayout(false);
            ConnectionGrp.PerformLayout();
            systemDefenseTabPage.ResumeLayout(false);
            systemDefenseTabPage.PerformLayout();
            FiltersGrp.ResumeLayout(false);
            FiltersGrp.PerformLayout();
            FilteroperationsGrp.ResumeLayout(false);
            LocalinternetGrp.ResumeLayout(false);
            LocalinternetGrp.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)pictureBox8).EndInit();
            remoteControlTabPage.ResumeLayout(false);
            remoteControlTabPage.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)pictureBox7).EndInit();
            CurrentstateGrp.ResumeLayout(false);
            remoteCommandsGroupBox.ResumeLayout(false);
            remoteCommandsGroupBox.PerformLayout();
            SettargetimageGrp.ResumeLayout(false);
            SettargetimageGrp.PerformLayout();
            assetTabPage.ResumeLayout(false);
            assetTabPage.PerformLayout();
            panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)pictureBox5).EndInit();
            groupBox5.ResumeLayout(false);
            eventLogTabPage.ResumeLayout(false);
            eventLogTabPage.PerformLayout();
            EventoperationGrp.ResumeLayout(false);
            eventLogImagePanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)pictureBox9).EndInit();
            meshCentralTabPage.ResumeLayout(false);
            meshCentralPanel.ResumeLayout(false);
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            groupBox2.ResumeLayout(false);
            panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)pictureBox4).EndInit();
            meshTabPage.ResumeLayout(false);
            meshPanel.ResumeLayout(false);
            groupBox3.ResumeLayout(false);
            groupBox3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)pictureBox11).EndInit();
            groupBox4.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)pictureBox10).EndInit();
            provisioningTabPage.ResumeLayout(false);
            provisioningPanel.ResumeLayout(false);
            groupBox6.ResumeLayout(false);
            panel3.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)pictureBox12).EndInit();
            mainMenuStrip.ResumeLayout(false);
            mainMenuStrip.PerformLayout();
            topPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)pictureBox6).EndInit();
            ((System.ComponentModel.ISupportInitialize)pictureBox1).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
