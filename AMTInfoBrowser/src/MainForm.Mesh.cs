/*
 * Mirrors a mesh server connection in the main form's tree view. Connection, mesh, node and tunnel
 * events from the server are passed to the UI thread and shown under rootNode2: its children are
 * meshes tagged with MeshSummaryInfo, and their children are computers tagged with AmtSystem. On
 * connect, rootNode2 replaces the local tree. On disconnect, the handlers are detached,
 * swarmserver is cleared and rootNode and local mode come back. The button and menu handlers read
 * the selected node's tag and the server's PolicyBlocks, keyed by a mesh id in hex, to open
 * wizards, policy and certificate views, terminals and links.
 */
using System;
using System.Net;
using System.Collections;
using System.Windows.Forms;
using System.Diagnostics;
using System.ComponentModel;
using Microsoft.Win32;
using MeshInterface;
using ManageabilityStack;
using ManageabilityControls;
using MeshCommon;
using MeshCommon.Wizard;

namespace AMT_Info_Browser
{
    public partial class MainForm
    {
        private void server_OnConnectionStateChanged(MeshSwarmServer sender)
        {
            // This check runs before the call is passed to the UI thread. Once an earlier
            // disconnect has set swarmserver to null, or the form is being disposed, later state
            // events do nothing.
            if (this.Disposing || swarmserver == null) return;
            // A disconnect while AjaxCookie is set ends the whole application, and this happens on
            // whichever thread raised the event.
            if ((sender.CurrentState == MeshSwarmServer.State.Disconnected) && (AjaxCookie != null)) Application.Exit();
            // Invoke blocks the server's thread until this handler has run on the UI thread with
            // the same sender.
            if (this.InvokeRequired) { this.Invoke(new MeshSwarmServer.OnServerChangedHandler(server_OnConnectionStateChanged), new object[] { sender }); return; }
            if (swarmserver.CurrentState == MeshSwarmServer.State.Connected)
            {
                // The current mode is closed first. Then rootNode2, named after the service, is
                // added and selected. Calling mainTreeView_AfterSelect directly refreshes the
                // detail panels for it.
                CloseCurrentMode();
                {
                    rootNode2.Text = swarmserver.ServiceInfo.Name;
                    mainTreeView.Nodes.Add(rootNode2);
                    mainTreeView.SelectedNode = rootNode2;
                    mainTreeView_AfterSelect(this, null);
                }
            }
            if (swarmserver.CurrentState == MeshSwarmServer.State.Disconnected)
            {
                // The connection, debug, error, mesh and node handlers are detached before
                // swarmserver is set to null. After that, the null guards at the top of the
                // handlers make them return early.
                swarmserver.OnConnectionStateChanged -= new MeshSwarmServer.OnServerChangedHandler(server_OnConnectionStateChanged);
                swarmserver.OnDebug -= new MeshSwarmServer.OnDebugHandler(server_OnDebug);
                swarmserver.OnError -= new MeshSwarmServer.OnErrorCodeHandler(server_OnError);
                swarmserver.OnMeshInfoChanged -= new MeshSwarmServer.OnMeshChangedHandler(server_OnMeshInfoChanged);
                swarmserver.OnNodeInfoChanged -= new MeshSwarmServer.OnNodeInfoChangedHandler(swarmserver_OnMeshNodeInfoChanged);
                swarmserver = null;

                // The tree is swapped back only when rootNode2 is the first node, that is, when
                // mesh mode is on screen. BeginUpdate and EndUpdate keep the tree from repainting
                // between the remove and the add.
                if ((mainTreeView.Nodes.Count > 0) && (mainTreeView.Nodes[0] == rootNode2))
                {
                    mainTreeView.BeginUpdate();
                    mainTreeView.Nodes.Remove(rootNode2);
                    mainTreeView.Nodes.Add(rootNode);
                    mainTreeView.SelectedNode = rootNode;
                    mainTreeView.EndUpdate();
                    // Local mode is set up only after rootNode is back in the tree and selected.
                    SetupLocalMode();
                }
            }
        }

        // A mesh computer whose serial-over-LAN or remote desktop tunnel was closed (from the
        // tunnel viewer) forgets its port, so that the next use sets up a new tunnel.
        private void swarmserver_OnFullTunnelListChange(MeshSwarmServer sender)
        {
            // BeginInvoke queues the call and returns at once, unlike the other handlers here,
            // which wait with Invoke.
            if (this.InvokeRequired) { this.BeginInvoke(new MeshSwarmServer.OnFullTunnelListChangeHandler(swarmserver_OnFullTunnelListChange), new object[] { sender }); return; }
            // Collects the local port of each full tunnel this server still holds. ToArray takes a
            // snapshot, so the loop walks a copy rather than the server's list.
            ArrayList ports = new ArrayList();
            foreach (MeshTcpTunnel t in sender.TcpFullTunnels.ToArray()) ports.Add(t.localport);
            // Walks the two levels under rootNode2: mesh nodes, then the computer nodes below
            // each.
            foreach (TreeNode mesh in rootNode2.Nodes)
            {
                foreach (TreeNode n in mesh.Nodes)
                {
                    AmtSystem computer = n.Tag as AmtSystem;
                    // Skips nodes that hold no AmtSystem and computers that belong to a different
                    // server.
                    if (computer == null || computer.MeshServer != sender) continue;
                    // Example: a computer with RedirectionOverridePort 5000 keeps it while a
                    // tunnel on local port 5000 is listed. Once that tunnel is gone, the port
                    // drops to 0, which startTerminalButton_Click reads as a signal to build a new
                    // tunnel.
                    if (!ports.Contains(computer.RedirectionOverridePort)) computer.RedirectionOverridePort = 0;
                    if (!ports.Contains(computer.RemoteDesktopOverridePort)) computer.RemoteDesktopOverridePort = 0;
                }
            }
        }

        private void server_OnMeshInfoChanged(MeshSwarmServer sender, MeshSwarmServer.MeshSummaryInfo mesh)
        {
            // Updates are ignored unless this form still has a server and the sender reports
            // Connected.
            if (this.Disposing || (swarmserver == null) || (sender.CurrentState != MeshSwarmServer.State.Connected)) return;
            if (this.InvokeRequired) { this.Invoke(new MeshSwarmServer.OnMeshChangedHandler(server_OnMeshInfoChanged), new object[] { sender, mesh }); return; }

            // Update the mesh tree
            ArrayList unusedMeshNodes = new ArrayList(rootNode2.Nodes);
            // Every mesh node starts out in unusedMeshNodes, and each match found here is taken
            // off that list; the nodes left over are removed after the loop. Example: the tree has
            // A and B and the server lists B and C. B is kept and renamed if needed, C is added in
            // sorted order, and A is removed.
            foreach (MeshSwarmServer.MeshSummaryInfo meshinfo in sender.Meshs)
            {
                // PolicyBlocks is indexed by the mesh id converted to hex with
                // ISDUUtils.BytesToHex.
                PolicyInfoBlock mpib = (PolicyInfoBlock)sender.PolicyBlocks[ISDUUtils.BytesToHex(meshinfo.meshid)];
                if (mpib == null) return;

                TreeNode meshTreeNode = ISDUUtils.GetNodeWithTagRec(mainTreeView, meshinfo);
                // A mesh with no node tagged with it yet gets a new node with image indices 4 and
                // 5, added in sorted order under rootNode2.
                if (meshTreeNode == null)
                {
                    TreeNode n = new TreeNode(meshinfo.name, 4, 5);
                    n.Tag = meshinfo;
                    ISDUUtils.AddTreeNodeSorted(rootNode2, n);
                    rootNode2.Expand();
                }
                else
                {
                    if (meshTreeNode.Text != meshinfo.name) meshTreeNode.Text = meshinfo.name;
                    unusedMeshNodes.Remove(meshTreeNode);
                }
            }

            // Remove no longer used mesh nodes
            foreach (TreeNode n in unusedMeshNodes) n.Remove();

            // Update policy blocks in windows
            foreach (PolicyInfoBlock mpib in swarmserver.PolicyBlocks.Values) MeshCommon.PolicyInfoForm.UpdatePolicyInfoForm(mpib);
        }

        private void swarmserver_OnMeshNodeInfoChanged(MeshSwarmServer sender, MeshSwarmServer.NodeSummaryInfo node)
        {
            if (sender.CurrentState != MeshSwarmServer.State.Connected) return;

            if (this.InvokeRequired)
            {
                this.Invoke(new MeshSwarmServer.OnNodeInfoChangedHandler(swarmserver_OnMeshNodeInfoChanged), new object[] { sender, node });
                return;
            }

            // The changed node's mesh is looked up by its meshid. If no tree node under rootNode2
            // carries that mesh, nothing is shown for it and the call ends.
            MeshSwarmServer.MeshSummaryInfo meshinfo = sender.GetMeshSummaryInfo(node.meshid);
            TreeNode mesh = rootNode2;
            TreeNode meshn = ISDUUtils.GetNodeWithTagRec(mesh, meshinfo);
            if (meshn == null)
            {
                return;
            }

            // This is read before anything is added, so a mesh that had no computers is expanded
            // when its first ones appear. A mesh the user has collapsed and that already has
            // children is left as it is.
            bool lastchild = meshn.Nodes.Count == 0;

            // This uses the same sweep as the mesh list. Each existing computer node is a
            // candidate for removal until a listed node matches it.
            ArrayList nodesToRemove = new ArrayList(meshn.Nodes);
            if (meshinfo.nodes != null)
            {
                foreach (MeshSwarmServer.NodeSummaryInfo info in meshinfo.nodes)
                {
                    // Only nodes that report Intel AMT and carry a push block with MeInfo are
                    // shown. Any other node is skipped, and if it already has a tree node, that
                    // node is removed at the end.
                    if (!info.intelamt || info.pushblock == null || info.pushblock.MeInfo == null) continue;
                    // Matching uses the NodeSummaryInfo reference stored in AmtSystem.MeshInfo;
                    // see GetNodeWithComputer.
                    TreeNode tn = GetNodeWithComputer(meshn, info);
                    if (tn == null)
                    {
                        // Add this machine to the mesh list
                        string hexid = ISDUUtils.BytesToHex(info.nodeid);
                        // The guest user from MeInfo, if present, becomes the AMT user name, and
                        // the password starts empty.
                        string GUser = "";
                        if (info.pushblock.MeInfo.GuestUser != null) GUser = info.pushblock.MeInfo.GuestUser;
                        // Port 16993 is used with TLS and 16992 without, the same choice as
                        // addSelectedComputerButton_Click makes.
                        AmtSystem ns = new AmtSystem(info.computername, (info.intelamttls == true) ? 16993 : 16992, GUser, "", false, false);
                        ns.UseTls = info.intelamttls;
                        ns.MeshId = hexid;
                        // Setting MeshServer marks the computer as reached through this server.
                        // The terminal handler and the tunnel-list handler both test it.
                        ns.MeshServer = sender;
                        ns.MeshInfo = info;
                        ns.FrendlyName = info.computername;
                        AddComputer(ns, meshn);
                    }
                    else
                    {
                        // Update this machine to the mesh list
                        AmtSystem ns = (AmtSystem)tn.Tag;
                        // An existing computer keeps its AmtSystem object and connection state.
                        // Only its names, TLS flag and user name are refreshed.
                        ns.HostName = ns.FrendlyName = info.computername;
                        ns.UseTls = info.intelamttls;

                        if (info.pushblock.MeInfo.GuestUser != null) ns.Username = info.pushblock.MeInfo.GuestUser;

                        nodesToRemove.Remove(tn);

                        // Refreshes the detail panel when the changed computer is the selected
                        // one.
                        if (mainTreeView.SelectedNode == tn) mainTreeView_AfterSelect(this, null);

                        // Disconnect any poll connection if they are not synchronized
                        if ((ns.State != AmtSystemObjState.Disconnected) && ((info.pushblock.MeInfo == null) || (info.pushblock.MeInfo.GuestUser == null))) ns.Disconnect();
                    }
                }
            }
            if (lastchild) { meshn.Expand(); }

            // Removes computers that are no longer listed for this mesh or no longer meet the
            // checks above.
            foreach (TreeNode n in nodesToRemove) n.Remove();
        }

        /// <summary>
        /// Only a BADCREDENTIALS error is shown to the user. The check comes before marshaling, so
        /// other codes never cost an Invoke.
        /// </summary>
        private void server_OnError(MeshSwarmServer sender, MeshErrorCodes code, int extra)
        {
            // Only a bad-credentials error gets past this check.
            if (code != MeshErrorCodes.BADCREDENTIALS) return;
            if (this.InvokeRequired) { this.Invoke(new MeshSwarmServer.OnErrorCodeHandler(server_OnError), new object[] { sender, code, extra }); return; }
            MessageBox.Show(this, MeshUtils.TraslateErrorCode(code), "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        private void server_OnDebug(MeshSwarmServer sender, string message)
        {
            if (this.Disposing) return;
            if (this.InvokeRequired) { this.Invoke(new MeshSwarmServer.OnDebugHandler(server_OnDebug), new object[] { sender, message }); return; }
        }

        /// <summary>
        /// Login is offered only while no server is attached, and logout only while one is. Adding,
        /// loading and saving computers are enabled only in local mode.
        /// </summary>
        private void fileToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
        {
            loginMeshCentralcomToolStripMenuItem.Visible = (swarmserver == null);
            logoutMeshCentralcomToolStripMenuItem.Visible = (swarmserver != null);
            AddIntelAMTToolStripMenuItem.Enabled = (swarmserver == null);
            loadComputersToolStripMenuItem.Enabled = (swarmserver == null);
            saveComputersToolStripMenuItem.Enabled = (swarmserver == null);
        }

        /// <summary>
        /// Scans direct children only and returns the first node whose AmtSystem tag holds this
        /// exact NodeSummaryInfo reference, or null. The exact-type check excludes subclasses of
        /// AmtSystem.
        /// </summary>
        TreeNode GetNodeWithComputer(TreeNode node, MeshInterface.MeshSwarmServer.NodeSummaryInfo nsi)
        {
            foreach (TreeNode n in node.Nodes)
            {
                if ((n.Tag == null) || (n.Tag.GetType() != typeof(AmtSystem))) continue;
                AmtSystem s = (AmtSystem)n.Tag;
                if (s.MeshInfo == nsi) return n;
            }
            return null;
        }

        private System.Net.NetworkCredential GetCredentials()
        {
            if (swarmserver.ServiceInfo.DomainAuth == false) return null;
            int i = swarmserver.Username.IndexOf('\\');
            if (i < 0) return new NetworkCredential(swarmserver.Username, swarmserver.Password);
            return new NetworkCredential(swarmserver.Username.Substring(i + 1), swarmserver.Password, swarmserver.Username.Substring(0, i));
        }

        private void newMeshButton_Click(object sender, EventArgs e)
        {
            // The create-mesh wizard runs without the local installer option. On OK, the mesh list
            // is requested again so the tree can pick up the new mesh.
            using (CreateMeshPanel2 panel = new CreateMeshPanel2())
            {
                panel.ShowLocalInstallerOption = false;
                using (MeshWizardForm f = new MeshWizardForm(panel))
                {
                    f.Credentials = GetCredentials();
                    f.web_linked_server = swarmserver;
                    if (f.ShowDialog(this) == DialogResult.OK)
                    {
                        if (swarmserver != null) swarmserver.QueryMeshList();
                    }
                }
            }
        }

        private void meshInstallerButton_Click(object sender, EventArgs e)
        {
            // The installer wizard starts from the installer selection panel and uses the domain
            // credentials from GetCredentials.
            using (MeshWizardForm f = new MeshWizardForm(new InstallerSelectPanel1()))
            {
                f.Credentials = GetCredentials();
                f.web_server = swarmserver;
                f.ShowDialog(this);
            }
        }

        private void localAgentButton_Click(object sender, EventArgs e)
        {
            // Same wizard, started on the local agent installer panel.
            using (MeshWizardForm f = new MeshWizardForm(new LocalInstallerPanel1()))
            {
                f.Credentials = GetCredentials();
                f.web_server = swarmserver;
                f.ShowDialog(this);
            }
        }

        private void meshCredentialsButton_Click(object sender, EventArgs e)
        {
            // The credentials form gets the server object and, for domain services, the split
            // login from GetCredentials.
            using (MeshCredentialsForm f = new MeshCredentialsForm(swarmserver))
            {
                f.Credentials = GetCredentials();
                f.ShowDialog(this);
            }
        }

        private void serviceLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The fixed default address is used when the service reports no ServiceInfo.
            string url = "https://meshcentral.com/";
            if (swarmserver.ServiceInfo != null) url = swarmserver.ServiceInfo.Url.ToString();
            Navigate(url);
        }

        private void Navigate(string url)
        {
            // Process.Start hands the address to the shell. A Win32Exception is caught so that a
            // missing handler does not raise an unhandled error.
            try
            {
                Process.Start(url);
            }
            catch (System.ComponentModel.Win32Exception)
            {
                // Browser not found, do nothing.
            }
        }

        private void createInstallerButton_Click(object sender, EventArgs e)
        {
            // Acts only when a mesh node is selected and that mesh has a policy block; otherwise
            // the click does nothing.
            if ((mainTreeView.SelectedNode.Tag.GetType() != typeof(MeshSwarmServer.MeshSummaryInfo))) return;
            MeshSwarmServer.MeshSummaryInfo meshsummary = (MeshSwarmServer.MeshSummaryInfo)mainTreeView.SelectedNode.Tag;
            PolicyInfoBlock mpib = (PolicyInfoBlock)swarmserver.PolicyBlocks[ISDUUtils.BytesToHex(meshsummary.meshid)];
            if (mpib == null) return;
            using (MeshWizardForm f = new MeshWizardForm(new NormalInstallerPanel1(mpib)))
            {
                f.web_server = swarmserver;
                f.ShowDialog(this);
            }
        }

        private void editPolicyButton_Click(object sender, EventArgs e)
        {
            // Same guard as createInstallerButton_Click: the selected node must be a mesh with a
            // policy block.
            if ((mainTreeView.SelectedNode.Tag.GetType() != typeof(MeshSwarmServer.MeshSummaryInfo))) return;
            MeshSwarmServer.MeshSummaryInfo meshsummary = (MeshSwarmServer.MeshSummaryInfo)mainTreeView.SelectedNode.Tag;
            PolicyInfoBlock mpib = (PolicyInfoBlock)swarmserver.PolicyBlocks[ISDUUtils.BytesToHex(meshsummary.meshid)];
            if (mpib == null) return;
            using (PolicyEditForm f = new PolicyEditForm(mpib))
            {
                f.SwarmServer = swarmserver;
                // On OK, the detail panels are redrawn through mainTreeView_AfterSelect.
                if (f.ShowDialog(this) == DialogResult.OK)
                {
                    mpib = f.Policy;
                    mainTreeView_AfterSelect(this, null);
                }
            }
        }

        /// <summary>
        /// Rebuilds the permission list for a mesh from its policy block. Rows are added only when
        /// the policy names a web service or a web service DNS entry; otherwise the list stays
        /// empty. Each of the ten rows uses image index 44 when IsWebServiceAllowed returns true
        /// for its flag, and 45 when it returns false.
        /// </summary>
        public void UpdateMeshInfo(MeshSwarmServer.MeshSummaryInfo mesh)
        {
            PolicyInfoBlock mpib = (PolicyInfoBlock)swarmserver.PolicyBlocks[ISDUUtils.BytesToHex(mesh.meshid)];
            if (mpib == null) return;

            meshDataListView.Items.Clear();
            if ((mpib.WebService != null) || (mpib.WebServiceDNS != null))
            {
                meshDataListView.Items.Add(new ListViewItem(AMT_Info_Browser.Properties.Resources.WakeupOperations, mpib.IsWebServiceAllowed(PolicyInfoBlock.WebServicePermissionFlags.WakeupOperationAllowed) ? 44 : 45));
                meshDataListView.Items.Add(new ListViewItem(AMT_Info_Browser.Properties.Resources.SleepOperations, mpib.IsWebServiceAllowed(PolicyInfoBlock.WebServicePermissionFlags.SleepOperationAllowed) ? 44 : 45));
                meshDataListView.Items.Add(new ListViewItem(AMT_Info_Browser.Properties.Resources.ResetOffOperations, mpib.IsWebServiceAllowed(PolicyInfoBlock.WebServicePermissionFlags.ResetOperationAllowed) ? 44 : 45));
                meshDataListView.Items.Add(new ListViewItem(AMT_Info_Browser.Properties.Resources.TcpRelayOperations, mpib.IsWebServiceAllowed(PolicyInfoBlock.WebServicePermissionFlags.TCPRelayAllowed) ? 44 : 45));
                meshDataListView.Items.Add(new ListViewItem(AMT_Info_Browser.Properties.Resources.AlertMessagesAllowed, mpib.IsWebServiceAllowed(PolicyInfoBlock.WebServicePermissionFlags.AlertMessagesAllowed) ? 44 : 45));
                meshDataListView.Items.Add(new ListViewItem(AMT_Info_Browser.Properties.Resources.RemoteTerminalAccess, mpib.IsWebServiceAllowed(PolicyInfoBlock.WebServicePermissionFlags.RemoteTerminalAllowed) ? 44 : 45));
                meshDataListView.Items.Add(new ListViewItem(AMT_Info_Browser.Properties.Resources.RemoteFileSystemAccess, mpib.IsWebServiceAllowed(PolicyInfoBlock.WebServicePermissionFlags.FileTransfersAllowed) ? 44 : 45));
                meshDataListView.Items.Add(new ListViewItem(AMT_Info_Browser.Properties.Resources.RemoteDesktopAccess, mpib.IsWebServiceAllowed(PolicyInfoBlock.WebServicePermissionFlags.RemoteDesktopAllowed) ? 44 : 45));
                meshDataListView.Items.Add(new ListViewItem(AMT_Info_Browser.Properties.Resources.RemoteManagementAccess, mpib.IsWebServiceAllowed(PolicyInfoBlock.WebServicePermissionFlags.RemoteControlAllowed) ? 44 : 45));
                meshDataListView.Items.Add(new ListViewItem(AMT_Info_Browser.Properties.Resources.RemoteLocationAccess, mpib.IsWebServiceAllowed(PolicyInfoBlock.WebServicePermissionFlags.LocationTrackingAllowed) ? 44 : 45));
            }
        }

        private void pictureBox11_DoubleClick(object sender, EventArgs e)
        {
            // Same mesh and policy-block guard as the other mesh buttons. Any exception from the
            // certificate dialog is caught and ignored.
            if ((mainTreeView.SelectedNode.Tag.GetType() != typeof(MeshSwarmServer.MeshSummaryInfo))) return;
            MeshSwarmServer.MeshSummaryInfo meshsummary = (MeshSwarmServer.MeshSummaryInfo)mainTreeView.SelectedNode.Tag;
            PolicyInfoBlock mpib = (PolicyInfoBlock)swarmserver.PolicyBlocks[ISDUUtils.BytesToHex(meshsummary.meshid)];
            if (mpib == null) return;

            try
            {
                System.Security.Cryptography.X509Certificates.X509Certificate2UI.DisplayCertificate(mpib.Certificate, this.Handle);
            }
            catch (Exception) { }
        }

        private void showTunnelsButton_Click(object sender, EventArgs e)
        {
            // Opens the tunnel viewer for the current server. Closing tunnels there raises the
            // tunnel-list event handled in swarmserver_OnFullTunnelListChange.
            MeshCommon.TunnelViewerForm.ShowForm(swarmserver);
        }

        private void pictureBox4_DoubleClick(object sender, EventArgs e)
        {
            // Same default-address rule as serviceLinkLabel_LinkClicked.
            string url = "https://meshcentral.com/";
            if (swarmserver.ServiceInfo != null) url = swarmserver.ServiceInfo.Url.ToString();
            Navigate(url);
        }

        private void startTerminalButton_Click(object sender, EventArgs e)
        {
            if (mainTreeView.SelectedNode == null) return;
            if ((mainTreeView.SelectedNode.Tag != null) && (mainTreeView.SelectedNode.Tag.GetType() == typeof(AmtSystem)))
            {
                // The terminal needs the redirection library. The error message names the DLL that
                // matches the process bitness.
                if (AmtRedirectorWrapper.CheckRedirectionWrapper() == false)
                {
                    if (Utils.is64Bit())
                    {
                        MessageBox.Show("IMRSDK_x64.dll file not found.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else
                    {
                        MessageBox.Show("IMRSDK.dll file not found.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    return;
                }
                TreeNode n = mainTreeView.SelectedNode;
                AmtSystem ns = (AmtSystem)mainTreeView.SelectedNode.Tag;
                // A terminal opens only for a computer already in the Connected state.
                if (ns.State == AmtSystemObjState.Connected)
                {
                    // Setup a mesh sub-server tunnel if needed
                    if ((ns.MeshServer != null) && (ns.RedirectionOverridePort == 0))
                    {
                        ns.RedirectionOverridePort = MeshCommon.MeshTunnelHelper.SetupMeshTunnels(ns, MeshCommon.MeshTunnelHelper.MeshTunnelType.SOL);
                    }
                    TerminalForm f = TerminalForm.ShowRemotingForm(ns, this, true);
                    // Power-state polling is turned off in the terminal for computers reached
                    // through a mesh server.
                    if (ns.MeshServer != null) f.powerPollState = false;
                }
            }
        }

        private void secureAmtPasswordButton_Click(object sender, EventArgs e)
        {
            // Requires a selected node whose tag is exactly an AmtSystem.
            if ((mainTreeView.SelectedNode == null) || (mainTreeView.SelectedNode.Tag == null) || (mainTreeView.SelectedNode.Tag.GetType() != typeof(AmtSystem))) return;

            TreeNode n = mainTreeView.SelectedNode;
            AmtSystem ns = (AmtSystem)n.Tag;

            using (MeshWizardForm f = new MeshWizardForm(new AmtPasswordPanel1(ns)))
            {
                // The password wizard gets the server through web_linked_server.
                f.web_linked_server = swarmserver;
                f.ShowDialog(this);
            }
        }

        private void addSelectedComputerButton_Click(object sender, EventArgs e)
        {
            // Only the first selected discovery item is used, and items without a tag are ignored.
            if ((discoveryListView.SelectedItems.Count == 0) || (discoveryListView.SelectedItems[0].Tag == null)) return;
            AmtDiscovery2.AmtDiscoveredComputer dc = (AmtDiscovery2.AmtDiscoveredComputer)discoveryListView.SelectedItems[0].Tag;
            using (AddSystemForm f = new AddSystemForm(false))
            {
                f.Hostname = dc.Hostname;
                if (f.ShowDialog(this) == DialogResult.OK)
                {
                    // The port follows the TLS that the discovered computer reports: 16993 with
                    // TLS, 16992 without.
                    AmtSystem ns = new AmtSystem(f.Hostname, dc.UseTls ? 16993 : 16992, f.Username, f.Password, f.RememberPassword, false);
                    ns.UseTls = dc.UseTls;
                    // Each computer added by hand gets a fresh UserOptions object in its Tag.
                    ns.Tag = new ISDUUtils.UserOptions();
                    AddComputer(ns);
                    if (rootNode != null) rootNode.Expand();
                }
            }
        }

        /// <summary>
        /// The two overloads differ only in the event-argument type, so either signature can be
        /// attached to an event.
        /// </summary>
        private void onlineServiceLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) { Navigate("https://meshcentral.com/"); }
        private void onlineServiceLinkLabel_LinkClicked(object sender, EventArgs e) { Navigate("https://meshcentral.com/"); }

        private void mainTreeView_DoubleClick(object sender, EventArgs e)
        {
            // Double-clicking a computer node acts like the Connect button.
            if (mainTreeView.SelectedNode != null && mainTreeView.SelectedNode.Tag != null && (mainTreeView.SelectedNode.Tag.GetType() == typeof(AmtSystem))) { btnConnect_Click(this, null); }
        }

        private void intelMEInformationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (MeInfoForm f = new MeInfoForm())
            {
                f.ShowDialog(this);
            }

            bool oldVisibility = localSetupPanel.Visible;
            localSetupPanel.Visible = HostBasedSetup.IsHostBasedSetupPossible();
            if (oldVisibility == false && localSetupPanel.Visible == true)
            {
                ArrayList nodesToRemove = new ArrayList(rootNode.Nodes);
                AmtSystem ns = null;
                foreach (TreeNode n in nodesToRemove)
                {
                    if (n.Tag == null)
                        continue;
                    ns = (AmtSystem)n.Tag;
                    if (ns.HostName.Equals("127.0.0.1"))
                    {
                        n.Remove();
                    }
                }
            }
        }

        private void RemoteControl_CheckedChanged(object sender, EventArgs e)
        {
            // The target-image group is enabled only for the boot-image option. Each checked radio
            // button then passes its own set of option values to SetRemoteControlTabOptions.
            SettargetimageGrp.Enabled = this.remoteCmdBootImageRadioButton.Checked;
            if (this.remoteCmdBootImageRadioButton.Checked)
            {
                SetRemoteControlTabOptions(1u);
                SetRemoteControlTabOptions(INDEX_GRP_BOX_TARGET_IMAGE_ENABLED);
                SetRemoteControlTabOptions(INDEX_GRP_BOX_NETWORK_PORT_ENABLED);
                SetRemoteControlTabOptions(INDEX_GRP_BOX_REMOTE_CTRL_CMD_ENABLED);
            }
            if (this.remoteCmdPowerOffRadioButton.Checked)
            {
                SetRemoteControlTabOptions(9u);
                SetRemoteControlTabOptions(INDEX_SHOW_CONSOLE_ENABLED);
            }
            if (this.remoteCmdBootBiosRadioButton.Checked)
            {
                SetRemoteControlTabOptions(INDEX_BOOT_WITH_BIOS_CHECKED);
                SetRemoteControlTabOptions(INDEX_SHOW_CONSOLE_ENABLED);
            }
            if (this.remoteCmdPowerCycleRadioButton.Checked)
            {
                SetRemoteControlTabOptions(INDEX_CYCLE_POWER_CHECKED);
                SetRemoteControlTabOptions(INDEX_SHOW_CONSOLE_ENABLED);
            }
            if (this.remoteCmdWarmResetRadioButton.Checked)
            {
                SetRemoteControlTabOptions(INDEX_WARM_RESET_CHECKED);
            }
        }

        private void debugInformationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            AmtDebugForm.ShowForm();
        }

        private void MainForm_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+F3 reveals the hidden debug menu item. Setting Handled stops the key from being
            // processed further.
            if ((e.KeyCode == Keys.F3) && (e.Control))
            {
                debugInformationToolStripMenuItem.Visible = true;
                e.Handled = true;
            }
        }

        private void manualAmtSetupButton_Click(object sender, EventArgs e)
        {
            // Opens the provisioning page inside the bundled help file.
            Help.ShowHelp(this, "Intel® System Defense Utility.chm", "AmtFiles\\Workspace\\Provisioning.htm");
        }
    }
}
