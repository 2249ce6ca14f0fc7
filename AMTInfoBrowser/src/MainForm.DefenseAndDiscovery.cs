/*
 * Manages the per-machine network policy tab, adds Intel AMT systems by hand or from discovery,
 * and starts the program in either local discovery mode or mesh server mode. The policy tab is
 * filled by reading the selected system's circuit breaker policies and filters back into check
 * boxes, radio buttons and shared counter and array fields. Applying a policy removes every
 * existing policy and filter before creating and enabling a new one. Startup uses mesh mode when
 * an Ajax cookie is present; otherwise it restores saved systems from settings and starts a mesh
 * control whose node updates add or refresh tree nodes. Discovery runs on a worker thread, and its
 * events and text updates are marshalled back to the UI thread before they touch controls.
 */
using System;
using System.Collections;
using System.Net;
using System.Runtime.Serialization.Formatters;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using ManageabilityStack;
using MeshInterface;

using AMT_Info_Browser.Properties;
using ManageabilityControls;

namespace AMT_Info_Browser {
	public partial class MainForm : System.Windows.Forms.Form {

        #region NETWORK POLICY SETTINGS

        /// <summary>
        /// Rebuilds the policy tab from the selected system's circuit breaker state. It clears the
        /// controls and the four counters, then finds the policy named strPolicyName and reads its
        /// default transmit filter. A drop action marks the allow-services and no-internet choices;
        /// otherwise block-services and no-restriction are marked. It then reads back either drop
        /// or allow filters and ranges, depending on that choice. Any exception ends in
        /// ErrorDisconnection.
        /// </summary>
        private void RefreshNetworkpolicyTab()
        {
          
            try
            {
                TreeNode node = this.mainTreeView.SelectedNode;
                bool blPolicyFound = false;
                AmtSystem computer = (AmtSystem)node.Tag;
                // A null Tag returns before anything is cleared, so the controls keep their
                // previous state.
                if (computer == null) return;

                this.Nopingcheck.Checked = false;
                this.Antispoofingcheck.Checked = false;
                this.Nointernetradio.Checked = false;
                this.Blockservicesradio.Checked = false;
                this.Norestrictionradio.Checked = false;
                this.Allowservicesradio.Checked = false;

                // The counters are reset so a refresh never appends to lists left by an earlier
                // refresh or by SetAllowServices.
                this.iDropFilterCount = 0;
                this.iAllowFilterCount = 0;
                this.iDropRange = 0;
                this.iAllowRange = 0;


                // A system without a circuit breaker keeps the cleared controls and zero counts.
                if (computer.CircuitBreaker == null) return;
                CircuitBreakerPolicyInfoType[] objCircuitBreakerPolicies = computer.CircuitBreaker.GetCircuitBreakerPolicies();
                foreach (CircuitBreakerPolicyInfoType objPolicyInfo in objCircuitBreakerPolicies)
                {
                    if (objPolicyInfo.Policy.PolicyName == this.strPolicyName)
                    {
                        if (objPolicyInfo.Policy.AntiSpoofingFilter.ActionCount)
                        {
                            Antispoofingcheck.Checked = true;
                        }
                        blPolicyFound = true;
                        // The default transmit action also decides which read-back branch runs
                        // below, because Nointernetradio is tested again after the ping scan.
                        if (objPolicyInfo.Policy.DefaultTXFilter.ActionDrop == true)
                        {
                            this.Allowservicesradio.Checked = true;//Allow services communication;
                            this.Nointernetradio.Checked = true;//No Internet Access
                        }
                        else
                        {
                            this.Blockservicesradio.Checked = true;//Block services communication;
                            this.Norestrictionradio.Checked = true;//Allow External communication;
                        }
                        break;
                    }
                }
                if (blPolicyFound == true)
                {
                    CircuitBreakerFilterInfoType[] objCircuitBreakerFilters = computer.CircuitBreaker.GetCircuitBreakerFilters();
                    // The ping filter is recognised only by its exact name, strPingFilterName;
                    // when no filter has that name, the check box stays cleared.
                    Nopingcheck.Checked = false;
                    foreach (CircuitBreakerFilterInfoType objCircuitBreakerFilter in objCircuitBreakerFilters)
                    {
                        if (objCircuitBreakerFilter.Filter.FilterName == this.strPingFilterName)
                        {
                            Nopingcheck.Checked = true;
                            break;
                        }

                    }
                }
                else
                {
                    // With no matching policy the tab shows no restriction, and no filter lists
                    // are read, so the counters stay at zero.
                    Antispoofingcheck.Checked = false;
                    Nopingcheck.Checked = false;
                    Norestrictionradio.Checked = true;
                    return;
                }


                if (Nointernetradio.Checked == false)//Case for enabling services
                {
                    CircuitBreakerFilterInfoType[] objCircuitBreakerFilters = computer.CircuitBreaker.GetCircuitBreakerFilters();
                    foreach (CircuitBreakerFilterInfoType objCircuitBreakerFilter in objCircuitBreakerFilters)
                    {
                        // This inner loop does not step through ports for range filters: it breaks
                        // on its first pass for names starting with DrTcp or with no known prefix.
                        // For FltDrp names it searches for the value whose decimal text equals the
                        // name from index 9 on. For example, a suffix "80" matches when iFilter
                        // reaches 80, while a suffix with a leading zero or outside 0 to 65535
                        // never matches, so the whole range is scanned without a match.
                        for (int iFilter = 0; iFilter <= 65535; iFilter++)
                        {
                            if (objCircuitBreakerFilter.Filter.FilterName.StartsWith("DrTcp"))
                            {
                                // The text after the five-character prefix must read "min-max"; a
                                // suffix "1000-2000" gives min 1000 and max 2000. A missing dash,
                                // non-numeric text or any other exception in the try is swallowed,
                                // and iDropRange is left unchanged.
                                string strTemp = objCircuitBreakerFilter.Filter.FilterName.Substring(5).ToString();
                                string[] strRange = strTemp.Split('-');
                                try
                                {
                                    this.ObjDropRange[this.iDropRange].min = Convert.ToInt32(strRange[0]);
                                    this.ObjDropRange[this.iDropRange].max = Convert.ToInt32(strRange[1]);
                                    this.iDropRange += 1;
                                }
                                catch
                                {
                                }
                                break;
                            }
                            else if (objCircuitBreakerFilter.Filter.FilterName.StartsWith("FltDrp"))
                            {
                                // The length test keeps Substring(9) from throwing on short names.
                                if (objCircuitBreakerFilter.Filter.FilterName.Length > 9 && objCircuitBreakerFilter.Filter.FilterName.Substring(9).CompareTo((iFilter).ToString()) == 0)
                                {
                                    bool Flag = false;
                                    // A port already held in iDropFilters is not added twice. A
                                    // duplicate does not break, so the loop runs on through the
                                    // remaining values without another match.
                                    for (int i = 0; i < this.iDropFilterCount; i++)
                                        if (this.iDropFilters[i] == iFilter)
                                        {
                                            Flag = true;
                                            break;
                                        }
                                    if (Flag == false)
                                    {
                                        this.iDropFilters[this.iDropFilterCount] = iFilter;
                                        this.iDropFilterCount += 1;
                                        break;
                                    }
                                }

                            }
                            else
                                break;
                        }
                    }
                    // Only single dropped ports select block services; ranges alone do not change
                    // the choice here.
                    if (this.iDropFilterCount > 0)
                    {
                        this.Blockservicesradio.Checked = true;//Blockservices radio button selected currently
                    }
                    else
                    {
                        this.Norestrictionradio.Checked = true;//Norestrictions radio button selected currently
                    }
                }
                else//Case for blocking the services
                {
                    // The allow branch mirrors the drop branch with the AlRan and FltAlw prefixes,
                    // but it writes its ranges into the same ObjDropRange array, indexed by
                    // iAllowRange. Only one branch runs per refresh, so the array holds either
                    // drop ranges or allow ranges.
                    CircuitBreakerFilterInfoType[] objCircuitBreakerFilters = computer.CircuitBreaker.GetCircuitBreakerFilters();
                    foreach (CircuitBreakerFilterInfoType objCircuitBreakerFilter in objCircuitBreakerFilters)
                    {
                        for (int iFilter = 0; iFilter <= 65535; iFilter++)
                        {
                            if (objCircuitBreakerFilter.Filter.FilterName.StartsWith("AlRan"))
                            {
                                string strTemp = objCircuitBreakerFilter.Filter.FilterName.Substring(5).ToString();
                                string[] strRange = strTemp.Split('-');
                                try
                                {
                                    // The ranges that every allow policy opens, 67-68 and 137-139,
                                    // are left out of the restored list: 67-68 itself, and allowed
                                    // ranges starting at 137 through 139, dropped whole.
                                    if ((Convert.ToInt32(strRange[0]) < 137 || Convert.ToInt32(strRange[0]) > 139) && strTemp != "67-68")
                                    {
                                        this.ObjDropRange[this.iAllowRange].min = Convert.ToInt32(strRange[0]);
                                        this.ObjDropRange[this.iAllowRange].max = Convert.ToInt32(strRange[1]);
                                        this.iAllowRange += 1;
                                    }
                                }
                                catch
                                {
                                }
                                break;
                            }
                            else if (objCircuitBreakerFilter.Filter.FilterName.StartsWith("FltAlw"))
                            {
                                if (objCircuitBreakerFilter.Filter.FilterName.Length > 9 && objCircuitBreakerFilter.Filter.FilterName.Substring(9).CompareTo((iFilter).ToString()) == 0)
                                {
                                    // Ports 53 and 445 are never restored into iAllowFilters; a
                                    // match on either one breaks out without recording it.
                                    if (iFilter != 53 && iFilter != 445)
                                    {
                                        bool Flag = false;
                                        for (int i = 0; i < this.iAllowFilterCount; i++)
                                            if (this.iAllowFilters[i] == iFilter)
                                            {
                                                Flag = true;
                                                break;
                                            }
                                        if (Flag == false)
                                        {
                                            this.iAllowFilters[this.iAllowFilterCount] = iFilter;
                                            this.iAllowFilterCount += 1;
                                            break;
                                        }
                                    }
                                    else
                                        break;
                                }
                            }
                            else
                                break;
                        }
                    }
                    // Only single allowed ports select allow services; when there are none, the
                    // choice already set from the policy stays.
                    if (this.iAllowFilterCount > 0)
                    {
                        this.Allowservicesradio.Checked = true;//AllowServices radio button selected currently
                    }
                    else
                    {
                        if (Nointernetradio.Checked == false)
                            this.Norestrictionradio.Checked = true;//Norestrictions radio button selected currently
                    }
                }
            }
            catch
            {
                // Any failure here, such as a Tag that is not an AmtSystem or a failed remote
                // call, is handled as a lost connection.
                ErrorDisconnection();
            }
        }

        /// <summary>
        /// Parses a comma-separated list into the allow fields and then applies the policy at once.
        /// Each entry is either "a-b", stored as a range with the smaller number as min, or a
        /// single port. Reading strRange[1] of an entry with no dash throws, and the catch then
        /// records the first number as a single port. Example: "8080-80,443" gives the range 80 to
        /// 8080 and the single port 443. A null list clears both allow counters before applying.
        /// </summary>
        public void SetAllowServices(AMTServiceOptions serviceOptions)
        {
            string strDropPorts = serviceOptions.strDropPorts;
            string[] strDropPortsRanges;
            if (strDropPorts != null)
            {
                strDropPortsRanges = strDropPorts.Split(',');
                this.iAllowFilterCount = 0;
                this.iAllowRange = 0;
                foreach (string strDropFilter in strDropPortsRanges)
                {
                    string[] strRange = strDropFilter.Split('-');
                    // Empty entries, such as those produced by ",," or a trailing comma, are
                    // skipped.
                    if (strRange[0] != null && strRange[0].Length > 0)
                    {
                        // This conversion sits outside the try, so a non-numeric first part throws
                        // out of the method and nothing is applied.
                        int FromValue = Convert.ToInt32(strRange[0].ToString());
                        try
                        {
                            if (strRange[1] != null)
                            {
                                int ToValue = Convert.ToInt32(strRange[1].ToString());
                                // Equal bounds take the else path, which gives min and max the
                                // same value.
                                if (FromValue < ToValue)
                                {
                                    this.ObjDropRange[this.iAllowRange].min = FromValue;
                                    this.ObjDropRange[this.iAllowRange].max = ToValue;
                                }
                                else
                                {
                                    this.ObjDropRange[this.iAllowRange].min = ToValue;
                                    this.ObjDropRange[this.iAllowRange].max = FromValue;
                                }
                                this.iAllowRange++;
                            }
                        }
                        catch
                        {
                            // The catch also handles a non-numeric second part, so "80-x" is
                            // stored as the single port 80.
                            if (strRange[0].Length > 0)
                            {
                                this.iAllowFilters[this.iAllowFilterCount] = Convert.ToInt32(strRange[0]);
                                this.iAllowFilterCount++;
                            }
                        }
                    }
                }
            }
            else
            {
                this.iAllowRange = 0;
                this.iAllowFilterCount = 0;
            }
            // The sender and arguments are null; the handler reads only the selected tree node.
            applyPolicyButton_Click(null, null);
        }

        /// <summary>
        /// RefreshNetworkpolicyTab has its own catch; this one also sends any exception that
        /// escapes it to ErrorDisconnection.
        /// </summary>
        private void btnNwPolicyRefreshButton_Click(object sender, EventArgs e)
        {
            try
            {
                RefreshNetworkpolicyTab();
            }
            catch
            {
                ErrorDisconnection();
            }
        }

        /// <summary>
        /// Applies the policy to the selected system, then writes the system back into the selected
        /// node's Tag. If nothing is selected, the exception is thrown inside the try and ends in
        /// ErrorDisconnection.
        /// </summary>
        private void applyPolicyButton_Click(object sender, EventArgs e)
        {
            try
            {
                TreeNode node = this.mainTreeView.SelectedNode;
                AmtSystem computer = (AmtSystem)node.Tag;
                // Nothing is applied when no machine is selected or when it does not answer on the
                // network.
                if ((computer == null) || !ISDUUtils.GetNetworkStatus(computer))
                    return;
                // Passing true makes ApplyPolicy refresh the tab after the new policy is enabled.
                ApplyPolicy(computer, true);
                this.mainTreeView.SelectedNode.Tag = computer;
            }
            catch
            {
                ErrorDisconnection();
            }
        }


        /// <summary>
        /// Replaces the system's whole circuit breaker setup. Every policy is removed, with an
        /// active one disabled first, and then every filter is removed, so the new policy starts
        /// from an empty set. If GetPolicy returns null, the system is left with no policies and no
        /// filters. When boRefreshFlag is set, the tab is re-read only after a successful create
        /// and enable.
        /// </summary>
        private void ApplyPolicy(AmtSystem computer, bool boRefreshFlag)
        {
            CircuitBreakerPolicyInfoType[] objCircuitBreakerPolicyInfoArray = computer.CircuitBreaker.GetCircuitBreakerPolicies();
            foreach (CircuitBreakerPolicyInfoType objCircuitBreakerPolicyInfo in objCircuitBreakerPolicyInfoArray)
            {
                if (computer.CircuitBreaker.IsPolicyActive(objCircuitBreakerPolicyInfo.PolicyCreationHandle, 0) == true)
                {
                    computer.CircuitBreaker.CircuitBreakerDisablePolicy();
                    computer.CircuitBreaker.CircuitBreakerRemovePolicy(objCircuitBreakerPolicyInfo.PolicyCreationHandle);
                }
                else
                    computer.CircuitBreaker.CircuitBreakerRemovePolicy(objCircuitBreakerPolicyInfo.PolicyCreationHandle);
            }
            CircuitBreakerFilterInfoType[]  objCircuitBreakerFilterInfoTypeArray = computer.CircuitBreaker.GetCircuitBreakerFilters();
            foreach (CircuitBreakerFilterInfoType objCircuitBreakerFilterInfoType in objCircuitBreakerFilterInfoTypeArray)
            {
                computer.CircuitBreaker.CircuitBreakerRemoveFilter(objCircuitBreakerFilterInfoType.FilterCreationHandle);
            }

            CircuitBreakerPolicyType objPolicy = GetPolicy(computer);
            if (objPolicy != null)
            {
                uint PolicyCreationHandle = computer.CircuitBreaker.CircuitBreakerCreatePolicy(objPolicy);
                // An invalid handle marks a failed create. The policy is then not enabled,
                // and the user is shown a message instead.
                if (PolicyCreationHandle != AmtCircuitbreaker.InvalidHandle)
                {
                    computer.CircuitBreaker.CircuitBreakerEnablePolicy(PolicyCreationHandle, 0);
                    if (true == boRefreshFlag)
                        RefreshNetworkpolicyTab();
                }
                else
                {
                    MessageBox.Show(Resources.SDremoveandtryagainmsg);
                }
            }
        }

        #endregion

        #region MANUAL ADD SYSTEM
        /// <summary>
        /// Shows the add-system dialog and, on OK, adds a system with the entered host and
        /// credentials on port 16992, the Intel AMT non-TLS port, tagged with fresh user options.
        /// </summary>
        private void manualAddButton_Click(object sender, EventArgs e) {
			TreeNode node = this.mainTreeView.SelectedNode;
			AmtSystem computer = (AmtSystem) node.Tag;

			using(AddSystemForm frm=new AddSystemForm(false))
				if(frm.ShowDialog(this)==DialogResult.OK)
					{
					computer = new AmtSystem(frm.Hostname,16992, frm.Username, frm.Password ,frm.RememberPassword,false);
					computer.Tag = new ISDUUtils.UserOptions();
					AddComputer(computer);
					if (rootNode != null) rootNode.Expand();
				}
		}
		#endregion

        /// <summary>
        /// Chooses between mesh mode and local mode. With an Ajax cookie it builds the server info
        /// from SwarmServerAddr when that is set, or else from the host name, and turns on
        /// automatic mesh and node updates. All handlers are subscribed before Connect, so events
        /// raised while connecting reach them. Without a cookie SetupLocalMode runs instead. Both
        /// paths then check for updates and show the local setup panel only when host-based setup
        /// is possible.
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e)
        {


            if (AjaxCookie == null)
            {
                SetupLocalMode();
            }
            else
            {
                MeshServiceInfo info;
                if (SwarmServerAddr != null)
                    info = new MeshServiceInfo("MeshServer", new IPEndPoint(SwarmServerAddr, SwarmServerPort), SwarmServerHashHex, null, false, null);
                else
                    info = new MeshServiceInfo("MeshServer", SwarmServerHost, SwarmServerPort, SwarmServerHashHex, null, false, null);
                swarmserver = new MeshSwarmServer(info, AjaxCookie);
                swarmserver.AutoUpdateMeshs = true;
                swarmserver.AutoUpdateNodes = true;
                swarmserver.AutoLoadMeshBlocks = true;
               swarmserver.AutoLoadNodeBlocks = true;
                swarmserver.OnConnectionStateChanged += new MeshSwarmServer.OnServerChangedHandler(server_OnConnectionStateChanged);
                swarmserver.OnDebug += new MeshSwarmServer.OnDebugHandler(server_OnDebug);
                swarmserver.OnError += new MeshSwarmServer.OnErrorCodeHandler(server_OnError);
                swarmserver.OnMeshInfoChanged += new MeshSwarmServer.OnMeshChangedHandler(server_OnMeshInfoChanged);
                swarmserver.OnNodeInfoChanged += new MeshSwarmServer.OnNodeInfoChangedHandler(swarmserver_OnMeshNodeInfoChanged);
                swarmserver.OnFullTunnelListChange += new MeshSwarmServer.OnFullTunnelListChangeHandler(swarmserver_OnFullTunnelListChange);
                swarmserver.Connect();
            }

            ManageabilityControls.AutoUpdate.AutoUpdateCheck(this);
            localSetupPanel.Visible = HostBasedSetup.IsHostBasedSetupPossible();
        }

        void SetupLocalMode()
        {
            discovery.OnDiscoveryEvent += this.AmtDiscoveryEventSink;
            // The first-run report is sent once per application version. The version is stored
            // only when SendHTTPRequest succeeds, so a failed send is retried on the next start.
            if (!Settings.Default.FirstRunReport.Equals(ISDUUtils.AppVersion.ToString()))
            {
                if (ISDUUtils.SendHTTPRequest())
                {
                    Settings.Default.FirstRunReport = ISDUUtils.AppVersion.ToString();
                    Settings.Default.Save();
                }
            }
            byte[] setting = ISDUUtils.HexToBytes(Settings.Default.MainSettings);
            // An empty byte array is handled as no saved settings: nothing is restored and no
            // error is shown.
            if ((setting != null) && (setting.Length == 0)) setting = null;
            if (setting != null)
            {
                ArrayList settings = null;
                try
                {
                    // A blob that fails to deserialize, or that is not an ArrayList, throws here
                    // and leaves settings null.
                    settings = (ArrayList)Utils.UnserializeSoap(setting);
                }
                catch (Exception)
                {
                }
                if (settings == null)
                {
                    // Unreadable settings delete the SystemDefenseSystems subkey (false means no
                    // error if the subkey is missing) and inform the user; no systems are
                    // restored.
                    Application.UserAppDataRegistry.DeleteSubKey("SystemDefenseSystems", false);
                    MessageBox.Show(Resources.MainForm_Reg_ErrStr, Resources.MainForm_RegSetting, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
                else
                {
                    foreach (object o in settings)
                    {
                        // Only entries whose exact type is AmtSerialSystemSettings are used; other
                        // types are skipped, and so are entries flagged Switchbox.
                        if (o.GetType() != typeof(AmtSerialSystemSettings)) continue;
                        AmtSerialSystemSettings info = (AmtSerialSystemSettings)o;
                        if(!info.Switchbox)AddComputer(info.GetSystem());
                    }
                }
            }
            rootNode.Expand();
            // The mesh control is created after the saved systems are added, so its updates are
            // checked against the restored nodes.
            meshControl = new MeshControl(meshControl_OnNodeStateUpdated, null, null, false);
        }

        /// <summary>
        /// Mirrors a mesh node into the tree. Updates without Intel AMT info, and actions other
        /// than Add and Change, are ignored. When a node's NodeIdHex equals a system's MeshId, only
        /// that system's MeshInfo is updated. Otherwise a new system is built on port 16993 when
        /// TLS is enabled, or 16992 when it is not, starting with user "admin" and an empty
        /// password that RaiseToAdmin may replace.
        /// </summary>
        void meshControl_OnNodeStateUpdated(MeshControl sender, MeshControl.ActionCode action, NodeTrak node)
        {
            if ((node == null) || (node.NodeInfo == null) || (node.NodeInfo.MeInfo == null)) return;
            if ((action != MeshControl.ActionCode.Add) && (action != MeshControl.ActionCode.Change)) return;

            // Correct the thread
            if (this.InvokeRequired == true)
            {
                try
                {
                    // The handler re-enters itself on the UI thread and returns. If the form is
                    // disposed, the exception is swallowed and the update dropped.
                    this.Invoke(new MeshControl.NodeUpdateHandler(meshControl_OnNodeStateUpdated), sender, action, node);
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
            }

            try
            {
                // Update the events
                ArrayList nodes = new ArrayList(this.rootNode.Nodes);
                // The children are copied so the loop reads a fixed list.
                AmtSystem computer = null;
                foreach (TreeNode n in nodes)
                {
                    if (n.Tag == null) continue;
                    computer = (AmtSystem)n.Tag;
                    if (computer.MeshId == node.NodeIdHex)
                    {
                        computer.MeshInfo = node;
                        // The selection handler is run again, with null arguments, only when the
                        // updated system is the selected one.
                        if (mainTreeView.SelectedNode == n) mainTreeView_AfterSelect(this, null);
                        return;
                    }
                }

                // Doesn't exist so create it. Use API at behalf of the user if possible.
                computer = new AmtSystem(node.GetIntelAmtAddress().ToString(), (node.NodeInfo.MeInfo.TlsEnabled ? 16993 : 16992), "admin", "", false, false);
                computer.Tag = new ISDUUtils.UserOptions();
                computer.MeshId = node.NodeIdHex;
                computer.MeshInfo = node;
                computer.MeshServer = swarmserver;
                computer.FrendlyName = node.NodeInfo.ComputerInfo.Name;
                computer.UseTls = node.NodeInfo.MeInfo.TlsEnabled;
				// The result is not checked: the system is added either way, keeping the default
				// credentials when no matching certificate or credentials are found.
				RaiseToAdmin(computer);
                AddComputer(computer);
                if (rootNode != null) rootNode.Expand();
            }
            catch (NullReferenceException)
            {
            }
        }


		/// <summary>
		/// Tries to fill a mesh system's credentials from the node's encrypted admin credentials.
		/// It takes the node info from the system's MeshInfo, or else from the global store by
		/// MeshId. It then looks for a certificate with a private key in the current user's
		/// personal store whose key hash equals TrustedPolicyHex, and decrypts with that key. It
		/// returns true only after setting both Username and Password; any missing piece returns
		/// false and leaves the credentials unchanged.
		/// </summary>
		public static bool RaiseToAdmin(AmtSystem computer) {
			if(computer.MeshId==null) return false;
			NodeInfoBlock nib = null;
			if(computer.MeshInfo!=null) {
				NodeTrak _NodeTrak = ((NodeTrak)computer.MeshInfo);
				if(_NodeTrak.NodeInfo==null) return false;
				nib = _NodeTrak.NodeInfo;
			} else {
				MeshStore store = MeshStore.GetGlobalStore();
				// With no global store no credentials are known.
				if(store==null) return false;
				NodeTrak node = (NodeTrak) store.Nodes[computer.MeshId];
				if((node==null)||(node.NodeInfo==null)||(node.NodeInfo.MeInfo==null)) return false;
				nib = node.NodeInfo;
			}
			if(nib==null) return false;

			// We know this hash so we probably have this certificate!
			X509Certificate2 cert = null;
			X509Store certStore=null;
			certStore = new X509Store(StoreName.My, StoreLocation.CurrentUser);
			certStore.Open(OpenFlags.ReadWrite);
			// The loop does not stop at a match, so when several certificates match, the last one
			// enumerated is used.
			foreach (X509Certificate2 certa in certStore.Certificates) {
				if (certa.HasPrivateKey == false) continue;
				string hash = MeshUtils.BytesToHex(MeshUtils.GetKeyHash(certa));
				if (hash == nib.TrustedPolicyHex) cert = certa;
			}
			certStore.Close();
			if(cert==null) return false;

			if(computer.MeshServer!=null)
			{
				MeshSwarmServer _MeshSwarmServer = (MeshSwarmServer)computer.MeshServer;
				// The found certificate is recorded on the system's mesh server, keyed by the
				// policy hash, before decryption is tried.
				_MeshSwarmServer.PolicyPasswords[nib.TrustedPolicyHex]=cert;
			}
			// We found a certificate for this system, raise in admin
            RSACryptoServiceProvider rsa = (RSACryptoServiceProvider) cert.PrivateKey;
			byte[] decrypedCred = null;
			try
			{
				// Passing true selects OAEP padding. Any decryption failure is swallowed and
				// reported as false.
				decrypedCred = rsa.Decrypt(nib.MeAdminCredentials, true);
			}
			catch(Exception)
			{
			}
            if (decrypedCred == null) return false;
			string decred = Encoding.UTF8.GetString(decrypedCred);
            // The last character is dropped and the rest is split on NUL, which must give exactly
            // two parts: user, then password. Example: "user\0pass\0" becomes "user\0pass" and
            // then ["user", "pass"]; a password containing a NUL gives three parts and returns
            // false.
            string[] parts = (decred.Substring(0, decred.Length - 1)).Split(new char[]{'\0'});
			if (parts.Length != 2) return false;
			computer.Username = parts[0];
			computer.Password = parts[1];
			return true;
		}

        #region DISCOVERY

		/// <summary>
		/// Handles discovery events, moving itself to the UI thread with Invoke. On the UI thread,
		/// events are handled only while bConnectionFlag is set, so events arriving after a stop
		/// are dropped. Done and Progress hide or show the progress bar and resize the list by the
		/// bar's height; each is guarded by Visible so the height changes stay paired. New adds a
		/// row unless one with the same first-column text already exists. Discovery advances the
		/// bar by one.
		/// </summary>
		private void AmtDiscoveryEventSink(AmtDiscovery2 amtDiscovery, IPEndPoint ep, AmtDiscovery2.AmtDiscoveryEvent e, AmtDiscovery2.AmtDiscoveredComputer computer){

			// Events that arrive once the form is disposing are dropped before any marshalling.
			if(disposing) return;

			if (this.InvokeRequired)
			{
				try
				{
					this.Invoke(new AmtDiscovery2.AmtDiscoveryEventHandler(this.AmtDiscoveryEventSink),new object[] { amtDiscovery, ep, e, computer});
				}
				catch (ObjectDisposedException)
				{
				}
			}
			else if (bConnectionFlag)
				{
				if (e == AmtDiscovery2.AmtDiscoveryEvent.Done)
				{
					startScanButton.Text = Resources.MainForm_DiscoveryBtn_Start;
					startScanButton.Refresh();
					if (discoveryProgressBar.Visible == true)
					{
						discoveryProgressBar.Visible = false;
						discoveryListView.Height += discoveryProgressBar.Height;
					}
				}
				else if (e == AmtDiscovery2.AmtDiscoveryEvent.Progress)
				{
					if (discoveryProgressBar.Visible==false)
					{
						discoveryListView.Height-=discoveryProgressBar.Height;
						discoveryProgressBar.Visible=true;
					}
				} 
				else if (e == AmtDiscovery2.AmtDiscoveryEvent.New)
				{
					ListViewItem node = new ListViewItem(new[]{computer.Hostname + " - " + computer.Info, Resources.Connectionstatus3 }, 0);
					node.Tag = computer;
					// This lock pairs with the clear in startDiscoveryButton_Click on the same
					// list.
					lock(discoveryListView)
						{
						for(int foo=0;foo<discoveryListView.Items.Count;foo++){
							if(node.SubItems[0].Text == discoveryListView.Items[foo].SubItems[0].Text){
								return;
							}	            
						}
						discoveryListView.Items.Add(node);
					}
				}
				else if (e == AmtDiscovery2.AmtDiscoveryEvent.Discovery)
				{
					// Each Discovery event counts one step toward the Maximum set from
					// CalcNoOfMachines.
					discoveryProgressBar.Increment(1);
				}
			}
		}

		/// <summary>
		/// Worker-thread body: updates the button through SetText, which marshals to the UI thread,
		/// then starts discovery on port 16992.
		/// </summary>
		private void StartDiscoveryThread()
		{
			SetText(Resources.Stopscanbtton); 
			discovery.Start(16992);
		}

		/// <summary>
		/// Re-enables the scan button that startDiscoveryButton_Click disabled, so the scan can be
		/// stopped only once the worker has begun. When called off the UI thread, it re-invokes
		/// itself through Invoke.
		/// </summary>
		private void SetText(string text) 
		{
			if (this.startScanButton.InvokeRequired) 
			{
				SetTextCallback d = new SetTextCallback(SetText); 
				this.Invoke(d, new object[] {text});
			} 
			else 
			{
				this.startScanButton.Text = Resources.Stopscanbtton;
				this.startScanButton.Enabled=true;
				this.startScanButton.Update();
			}
		}

		/// <summary>
		/// Toggles scanning. Starting computes the machine count for the progress bar: -1 shows the
		/// no-adapter message, and an exception is reported as a crash and shown to the user. It
		/// then clears the list, sets bConnectionFlag and starts the worker with the button
		/// disabled. Stopping clears the flag first so late events are ignored, stops discovery,
		/// aborts and drops the worker, and restores the list height if the bar was showing.
		/// </summary>
		private void startDiscoveryButton_Click(object sender, EventArgs e)
		{
			if(discovery.IsRunning==false)
			{
                int NoOfMachines;
                try
                {
                    NoOfMachines = (int)discovery.CalcNoOfMachines();
                    if (NoOfMachines == -1)
                    {
                        MessageBox.Show(Resources.Noadaptererrormsg, Resources.Noadaptererrormsgtle);
                        return;
                    }
                    this.discoveryProgressBar.Maximum=NoOfMachines;
                }
                catch (Exception excp)
                {
                    ManageabilityControls.AutoUpdate.ReportCrash(Application.ProductName, excp.ToString());
                    MessageBox.Show(Resources.Chknwconfigmsg + excp.ToString(), Resources.Chknwconfigmsgtle);
                    return;
                }
                //Sets Progress Bar to Zero Status
                discoveryProgressBar.Value=0;
                lock(discoveryListView)
                {
                    discoveryListView.Items.Clear();
                }
                // The flag is set before the worker starts, so its first events are not dropped by
                // the sink.
                bConnectionFlag = true;
                DiscoveryThread = new Thread(new ThreadStart(this.StartDiscoveryThread));
                DiscoveryThread.Start();
                startScanButton.Enabled = false;
            }
            else
            {
                bConnectionFlag = false;
                discovery.Stop();
                DiscoveryThread.Abort();
                DiscoveryThread = null;
                if (discoveryProgressBar.Visible == true)
                {
                    discoveryProgressBar.Visible = false;
                    discoveryListView.Height += discoveryProgressBar.Height;
                }
				discoveryProgressBar.Update();
				this.startScanButton.Text = Resources.Startscanbutton;
                startScanButton.Update();
            }
		}

		private void discoveryListView_SelectedIndexChanged(object sender, EventArgs e)
		{
            // The add button is enabled only when the first selected row carries a discovered
            // computer in its Tag.
            addSelectedComputerButton.Enabled = (discoveryListView.SelectedItems.Count >= 1) && (discoveryListView.SelectedItems[0].Tag != null);
		}
        #endregion

		/// <summary>
		/// Puts a system into the tree under rootNode in sorted order, after turning on
		/// WS-Management support and automatic cache fetching and subscribing the state and fetch
		/// handlers. Each call adds another subscription, so a system passed in twice gets each
		/// event twice. If rootNode is null, the system is set up but not shown.
		/// </summary>
		private void AddComputer(AmtSystem computer)
		{
			int icon = GetIconIndex(computer);
			string str = computer.HostName;
			if(computer.FrendlyName!=null) str = computer.FrendlyName;
			TreeNode node = new TreeNode("",icon,icon);
			computer.WsManSupport = true;
			computer.AutoFetchCache = true;
			computer.OnStateChanged +=new AmtSystem.ObjectStateHandler(SystemStateChangedHandler);
			computer.OnFetchCompleted += new AmtSystem.FetchHandler(FetchHandler);

			// The Tag is set before the node text is computed from the node.
			node.Tag = computer;
			node.Text = GetNodeName(node);
			if (rootNode != null) ISDUUtils.AddTreeNodeSorted(rootNode , node);
		}

        /// <summary>
        /// Does the same setup as the private overload, but inserts under the given parent node and
        /// invalidates the tree when running on Mono.
        /// </summary>
        public void AddComputer(AmtSystem computer , TreeNode node)
        {
            int icon = GetIconIndex(computer);
            string str = computer.HostName;
            if (computer.FrendlyName != null) str = computer.FrendlyName;
            TreeNode Child_Node = new TreeNode("", icon, icon);
            computer.WsManSupport = true;
            computer.AutoFetchCache = true;
            computer.OnStateChanged += new AmtSystem.ObjectStateHandler(SystemStateChangedHandler);
            computer.OnFetchCompleted += new AmtSystem.FetchHandler(FetchHandler);

            Child_Node.Tag = computer;
            Child_Node.Text = GetNodeName(Child_Node);
            ISDUUtils.AddTreeNodeSorted(node, Child_Node);

            // Force a full refresh of the tree display
            if (MeshUtils.IsMono() == true) mainTreeView.Invalidate();
        }
    }
}
