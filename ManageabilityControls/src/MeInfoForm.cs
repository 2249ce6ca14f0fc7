/*
 * Shows what a HeciWrapper reports about the management engine (versions, provisioning settings,
 * audit record, trusted hashes and local account) as grouped name/value rows in a two-column list,
 * and offers an unprovision action. When the dialog is shown, UpdateInfo clears and refills the
 * list and starts an asynchronous check whose callback shows or hides the unprovision button. That
 * callback may arrive on another thread and is marshalled back with Invoke. The context menu and
 * Ctrl+A select or copy rows. Closing sets a flag that makes late callbacks return early, then
 * disposes the engine and sets it to null.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ManageabilityStack;

namespace ManageabilityControls
{
    public partial class MeInfoForm : Form
    {
        /// <summary>
        /// Engine every query goes through. FormClosing disposes it whether the form made it or a
        /// caller passed it in, so a passed-in instance is spent once the dialog closes.
        /// </summary>
        private HeciWrapper ManagementEngine;
        /// <summary>
        /// Set in FormClosing before the engine is disposed, so the async callback can tell that
        /// the controls are going away.
        /// </summary>
        bool closing = false;
        public MeInfoForm()
        {
            // This form creates its own wrapper here; FormClosing disposes it.
            ManagementEngine = new HeciWrapper();
            InitializeComponent();
        }

        /// <summary>
        /// A null argument is allowed; UpdateInfo then shows only the not-supported rows and hides
        /// the unprovision button.
        /// </summary>
        public MeInfoForm(HeciWrapper ManagementEngine)
        {
            this.ManagementEngine = ManagementEngine;
            InitializeComponent();
        }

        // Runs once the dialog is shown. Under Mono, Load comes while the dialog's window is still
        // being made, before the form knows its thread, so the engine's answer would be taken on
        // the engine's thread and the unprovision button's window made there, never drawn.
        private void MeInfoForm_Load(object sender, EventArgs e)
        {
            if (this.Owner != null) this.Icon = this.Owner.Icon;
            UpdateInfo();
            mainListView.Focus();
        }

        private void UpdateInfo()
        {
           // Items are cleared so that the refresh after unprovisioning rebuilds the rows rather
           // than appending to them.
           mainListView.Items.Clear();
            // Reached when a null engine was passed in, or after closing has disposed and cleared
            // it. Two message rows with no group are shown, and the button is hidden.
            if (ManagementEngine == null)
            {
                AddValue(Properties.Resources.NotSupported, "", null);
                AddValue(Properties.Resources.NotAdministrator, "", null);
                unProvisionButton.Visible = false;
                return;
            }

            // A null Versions result gets the same fallback as a missing engine.
            MeCoreVersions versions = ManagementEngine.Versions;
            if (versions == null)
            {
                AddValue(Properties.Resources.NotSupported, "", null);
                AddValue(Properties.Resources.NotAdministrator, "", null);
                unProvisionButton.Visible = false;
                return;
            }

            
            // Runs in the background, so the button keeps its current visibility until the
            // callback sets it.
            HostBasedSetup.IsHostBasedUnprovisionPossibleAsync(IsHostBasedUnprovisionPossibleAsyncCallback);
            
            if (ManagementEngine.MeInfo != null)
                ManagementEngine.MeInfo.GetAmtState();

            ListViewGroup aboutGroup = new ListViewGroup(Properties.Resources.Versions);
            mainListView.Groups.Add(aboutGroup);
            // Joins the three parts with dots. For example, major 7, minor 1 and hotfix 20 give
            // "7.1.20".
            AddValue(Properties.Resources.HeciVersion, ManagementEngine.major.ToString() + "." + ManagementEngine.minor.ToString() + "." + ManagementEngine.hotfix, aboutGroup);
            AddValue(Properties.Resources.BiosVersion, versions.BiosVersion, aboutGroup);

            // Each entry in the Versions table becomes one row, with its value cast to string.
            foreach (string Name in versions.Versions.Keys)
                AddValue(Name, (string)versions.Versions[Name], aboutGroup);
                        
            // With no MeInfo, only the version group is shown.
            if (ManagementEngine.MeInfo == null) return;

            ListViewGroup provisioningGroup = new ListViewGroup(Properties.Resources.Provisioning);

            MeProvisioningMode mode = ManagementEngine.MeInfo.GetProvisioningMode();
            // The group is added only after a mode is returned, so no empty provisioning header
            // appears.
            if (mode == null) return;
            mainListView.Groups.Add(provisioningGroup);
            AddValue(Properties.Resources.ProvisioningMode, mode.ProvisioningMode.ToString(), provisioningGroup);

            HeciMeInfo.ProvisioningStateEnum state = ManagementEngine.MeInfo.GetProvisioningState();
            // An Error state is left out rather than shown as a row.
            if (state != HeciMeInfo.ProvisioningStateEnum.Error)
                AddValue(Properties.Resources.ProvisioningState, state.ToString(), provisioningGroup);

            MeMacAddresses macAddr = ManagementEngine.MeInfo.GetMacAddresses();
            if (macAddr != null)
            {
                // Each MAC address is listed only when present and is shown as hex text.
                if (macAddr.Host != null)
                    AddValue(Properties.Resources.HostMac, Utils.BytesToHex(macAddr.Host), provisioningGroup);
                if (macAddr.Dedicated != null)
                    AddValue(Properties.Resources.DedicatedMac, Utils.BytesToHex(macAddr.Dedicated), provisioningGroup);
                    
            }

            // Information below is only available on 2.5.x and beyond.
            if (ManagementEngine.GetVersion().CompareTo(2.5M) < 0) return;

            // Reached only when the version is 2.5 or above.
            bool amtConfiguration = ManagementEngine.MeInfo.GetZeroTouchEnabled();
            // The boolean is turned into the localized Enabled or Disabled text.
            AddValue(Properties.Resources.RemoteConfiguration, amtConfiguration ? Properties.Resources.Enabled : Properties.Resources.Disabled, provisioningGroup);
            
            string pkifqdn = ManagementEngine.MeInfo.GetPkiFqdnSuffix();            
            // A missing suffix is shown as the NoElement text rather than an empty cell. The
            // configuration server below is handled the same way.
            if (pkifqdn == null) pkifqdn = Properties.Resources.NoElement;
            AddValue(Properties.Resources.PkiFqdnSuffix, pkifqdn.ToString(), provisioningGroup);

            HeciMeInfo.RandomGeneratorStatus randomGenerator = ManagementEngine.MeInfo.GetRandomGeneratorStatus();
            if (randomGenerator != HeciMeInfo.RandomGeneratorStatus.Error)
            {
                AddValue(Properties.Resources.RandomGenerator, randomGenerator.ToString(), provisioningGroup);
            }

            string configurationServerFqdn = ManagementEngine.MeInfo.GetConfigurationServerFqdn();
            if (configurationServerFqdn == null) configurationServerFqdn = Properties.Resources.NoElement;
            AddValue(Properties.Resources.ConfigurationServer, configurationServerFqdn, provisioningGroup);

            byte currentControlMode = 0;
            byte[] allowedControlModes = null;
            // Both control-mode rows are added only when the call reports SUCCESS; otherwise the
            // default values are never shown.
            if (HostBasedSetup.GetCurrentControlModes(out currentControlMode, out allowedControlModes, ManagementEngine) == ManageabilityStack.AmtCallStatus.SUCCESS)
            {
                AddValue("Current Control Mode", HostBasedSetup.GetControlModeString(currentControlMode), provisioningGroup);
                AddValue("Allowed Control Mode(s)", HostBasedSetup.GetControlModesString(allowedControlModes), provisioningGroup);
            }

            MeAuditRecord mear = ManagementEngine.MeInfo.GetAuditRecord();
            // The audit record gets its own group only when the engine returns one.
            if (mear != null)
            {
                ListViewGroup auditRecordGroup = new ListViewGroup(Properties.Resources.ProvisioningAuditRecord);
                this.mainListView.Groups.Add(auditRecordGroup);

                AddValue(Properties.Resources.TlsMode, mear.ProvisioningTLSMode.ToString(), auditRecordGroup);
                AddValue(Properties.Resources.TlsStartTime, mear.TlsStartTime.ToString(), auditRecordGroup);
                AddValue(Properties.Resources.ProvisioningServer, mear.ProvServerIP.ToString(), auditRecordGroup);
                AddValue(Properties.Resources.SecureDNS, mear.SecureDNS.ToString(), auditRecordGroup);
                AddValue(Properties.Resources.ServerFQDN, mear.ProvServerFQDN, auditRecordGroup);
                AddValue(Properties.Resources.OemDefault, mear.IsOemDefault.ToString(), auditRecordGroup);
                AddValue(Properties.Resources.HostInitiated, mear.HostInitiated.ToString(), auditRecordGroup);
            }

            // Numbers the certificate groups from 1. The first hash entry gets a title formatted
            // with "1", the second with "2", and so on.
            int count = 1;
            MeHashEntry[] hashEntries = ManagementEngine.MeInfo.EnumerateHashHandles();
            foreach (MeHashEntry handle in hashEntries)
            {
                ListViewGroup handleGroup = new ListViewGroup(
                    string.Format(Properties.Resources.TrustedConfigurationCertificateTitle, count.ToString())
                    );
                this.mainListView.Groups.Add(handleGroup);

                AddValue(Properties.Resources.Name, handle.Name, handleGroup);
                // The row name includes the hash algorithm, and the hash bytes are shown as hex.
                AddValue(string.Format("{0} ({1})", Properties.Resources.Hash, handle.HashAlgorithm.ToString()), Utils.BytesToHex(handle.Hash), handleGroup);
                AddValue(Properties.Resources.Default, handle.IsDefault.ToString(), handleGroup);
                AddValue(Properties.Resources.Active, handle.IsActive.ToString(), handleGroup);
                count++;
            }

            // Index 0 is shown as the username and index 1 as the password, so the array must hold
            // at least two entries.
            string[] credentials = ManagementEngine.MeInfo.GetLocalSystemAccount();
            if (credentials != null)
            {
                ListViewGroup credentialsGroup = new ListViewGroup("Local System Account");
                this.mainListView.Groups.Add(credentialsGroup);

                AddValue("Username", credentials[0], credentialsGroup);
                AddValue("Password", credentials[1], credentialsGroup);
            }
        }

        /// <summary>
        /// Runs on whatever thread the async check completes on. It does nothing once the form is
        /// closing. Off the UI thread, it calls itself through Invoke so that the button is touched
        /// only on the UI thread. The delegate type borrowed for this has the same bool signature.
        /// </summary>
        void IsHostBasedUnprovisionPossibleAsyncCallback(bool ispossible)
        {         
            if (closing) return;
            if (this.InvokeRequired)
            {
                HostBasedSetup.IsHostBasedSetupPossibleAsyncCallback cb = new HostBasedSetup.IsHostBasedSetupPossibleAsyncCallback(IsHostBasedUnprovisionPossibleAsyncCallback);
                this.Invoke(cb, new Object[] { ispossible });
                return;
            }
            
            // An ObjectDisposedException is ignored, since the button may already be gone when the
            // callback arrives.
            try
            {
                unProvisionButton.Visible = ispossible;
            }
            catch (System.ObjectDisposedException)
            {
            }
        }

        /// <summary>
        /// The name goes in the first column (item.Text) and the value in SubItems[1]. Both copy
        /// handlers read these two positions.
        /// </summary>
        private void AddValue(string name, string value, ListViewGroup group)
        {
            ListViewItem item = new ListViewItem(new string[] { name, value });
            item.Group = group;
            mainListView.Items.Add(item);
        }

        private void selectAllToolStripMenuItem2_Click(object sender, EventArgs e)
        {
            // Selects the first row, then sends Home and Shift+End so that the list extends the
            // selection to the last row.
            if (this.mainListView.Items.Count == 0) return;
            this.mainListView.Focus();
            this.mainListView.Items[0].Selected = true;
            SendKeys.Send("{HOME}");
            SendKeys.Send("+{END}");
        }

        private void copySelectedNamesValuesToolStripMenuItem2_Click(object sender, EventArgs e)
        {
            if (mainListView.SelectedItems.Count == 0) return;
            string list = "";
            foreach (ListViewItem item in mainListView.SelectedItems)
            {
                // Puts a tab between name and value and CRLF after each row. For example, rows A/1
                // and B/2 give "A\t1\r\nB\t2\r\n".
                list += item.Text + "\t" + item.SubItems[1].Text + "\r\n";
            }
            Clipboard.SetDataObject(list);
        }

        private void copySelectedValuesOnlyToolStripMenuItem2_Click(object sender, EventArgs e)
        {
            if (mainListView.SelectedItems.Count == 0) return;
            string list = "";
            foreach (ListViewItem item in mainListView.SelectedItems)
            {
                // Copies only the value column, one per line, with CRLF after each.
                list += item.SubItems[1].Text + "\r\n";
            }
            Clipboard.SetDataObject(list);
        }

        private void contextMenuStrip_Opening(object sender, CancelEventArgs e)
        {
            // The copy items need a selection, and Select All needs at least one row.
            copySelectedValuesOnlyToolStripMenuItem2.Enabled = mainListView.SelectedItems.Count > 0;
            copySelectedNamesValuesToolStripMenuItem2.Enabled = mainListView.SelectedItems.Count > 0;
            selectAllToolStripMenuItem2.Enabled = mainListView.Items.Count > 0;
        }

        private void mainListView_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Control && e.KeyCode == Keys.A)
            {
                if (this.mainListView.Items.Count == 0) return;
                // Marked handled so the list's own Ctrl+A processing does not run alongside the
                // same selection steps used by the menu item.
                e.Handled = true;
                this.mainListView.Focus();
                this.mainListView.Items[0].Selected = true;
                SendKeys.Send("{HOME}");
                SendKeys.Send("+{END}");
            }
        }

        private void unProvisionButton_Click(object sender, EventArgs e)
        {
            // The status is shown as its enum name. UpdateInfo then rebuilds the list and starts a
            // fresh unprovision-possible check.
            HeciWrapper.AMTSTATUS status = HostBasedSetup.UnProvisionMEI(ManagementEngine);
            MessageBox.Show(status.ToString(), "Intel AMT Setup");
            UpdateInfo();
        }

        private void MeInfoForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The flag is set before disposal so that a callback arriving afterwards returns at
            // once. Nulling the field sends any later UpdateInfo call into the null-engine branch.
            closing = true;
            if (ManagementEngine != null)
            {
                ManagementEngine.Dispose();
                ManagementEngine = null;
            }
        }
    }
}
