/*
 * Shows a read-only text snapshot of the global mesh store. The snapshot has an address-to-node
 * table, then optional policy blocks, then one block per node with its state, push-block details,
 * detected addresses and links. Refresh (F5) and every View toggle are wired to the same click
 * handler, which calls PerformDump, and Load calls it once after restoring the toggles from
 * Settings. Each dump writes the toggles back to Settings and rebuilds the whole text from
 * scratch, so nothing is cached between calls. The address keys are copied under a lock, and each
 * link list is enumerated while its own lock is held.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Net;
using System.Collections;
using MeshInterface.Properties;

namespace MeshInterface
{
    /// <summary>
    /// Modeless viewer with no public API beyond its constructor. All output comes from PerformDump
    /// reading MeshStore.globalstore when the dump runs.
    /// </summary>
    public class DebugDumpForm : Form
    {
        /// <summary>
        /// Fills the client area below the menu and uses Courier New, a fixed-width font, so the
        /// padded columns built with {0, 32} and {1, -20} line up.
        /// </summary>
        private TextBox mainTextBox;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem fileToolStripMenuItem;
        private ToolStripMenuItem exitToolStripMenuItem;
        private ToolStripMenuItem refreshToolStripMenuItem;
        private ToolStripSeparator toolStripMenuItem1;
        private ToolStripMenuItem viewToolStripMenuItem;
        private ToolStripMenuItem computerInfoToolStripMenuItem;
        private ToolStripMenuItem mEInfoToolStripMenuItem;
        private ToolStripMenuItem detectedAddressesToolStripMenuItem;
        private ToolStripMenuItem outboundLinksToolStripMenuItem;
        private ToolStripMenuItem inboundLinksToolStripMenuItem;
        /// <summary>
        /// When checked, PerformDump skips nodes that have no links and no detected addresses.
        /// Unlike the Policies toggle, it is read from the menu item itself.
        /// </summary>
        private ToolStripMenuItem activeNodesOnlyToolStripMenuItem;
        private ToolStripSeparator toolStripMenuItem2;
        private ToolStripMenuItem policiesToolStripMenuItem;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// InitializeComponent builds the menus and wires Load and all the Click handlers. No store
        /// data is read until Load runs.
        /// </summary>
        public DebugDumpForm()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        /// <summary>
        /// The checks must be restored before the first dump. PerformDump saves the current check
        /// states, so dumping first would overwrite the saved options with the designer defaults,
        /// which are all checked.
        /// </summary>
        private void DebugDumpForm_Load(object sender, EventArgs e)
        {
            // Restore view options
            this.policiesToolStripMenuItem.Checked = Settings.Default.SDPolicies;
            this.activeNodesOnlyToolStripMenuItem.Checked = Settings.Default.SDActiveNodes;
            this.computerInfoToolStripMenuItem.Checked = Settings.Default.SDCompInfo;
            this.mEInfoToolStripMenuItem.Checked = Settings.Default.SDMeInfo;
            this.detectedAddressesToolStripMenuItem.Checked = Settings.Default.SDDetectedAddr;
            this.outboundLinksToolStripMenuItem.Checked = Settings.Default.SDOutLinks;
            this.inboundLinksToolStripMenuItem.Checked = Settings.Default.SDInLinks;

            // Perform the dump
            PerformDump();
        }

        /// <summary>
        /// Close on a modeless form also disposes it, so the Settings saved by the last dump are
        /// all that carry over.
        /// </summary>
        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Shared handler for File &gt; Refresh and all seven View toggles. Any of them simply
        /// reruns the full dump with the current check states.
        /// </summary>
        private void refreshToolStripMenuItem_Click(object sender, EventArgs e)
        {
            PerformDump();
        }

        /// <summary>
        /// Rebuilds the whole text from the store on every call. Each View toggle has CheckOnClick,
        /// so its Checked value has already flipped when its Click handler routes here. Saving
        /// first persists every toggle change immediately.
        /// </summary>
        private void PerformDump()
        {
            // Save view options
            Settings.Default.SDPolicies = this.policiesToolStripMenuItem.Checked;
            Settings.Default.SDActiveNodes = this.activeNodesOnlyToolStripMenuItem.Checked;
            Settings.Default.SDCompInfo = this.computerInfoToolStripMenuItem.Checked;
            Settings.Default.SDMeInfo = this.mEInfoToolStripMenuItem.Checked;
            Settings.Default.SDDetectedAddr = this.detectedAddressesToolStripMenuItem.Checked;
            Settings.Default.SDOutLinks = this.outboundLinksToolStripMenuItem.Checked;
            Settings.Default.SDInLinks = this.inboundLinksToolStripMenuItem.Checked;
            // Persists the user settings on every dump, including a plain F5 refresh where no
            // toggle changed.
            Settings.Default.Save();

            // A single static store instance, read live. Its node, address and policy tables can
            // change while the text is being built.
            MeshStore store = MeshStore.globalstore;
            StringBuilder sb = new StringBuilder();

            // Perform address to node conversion
            ArrayList addrArray;
            // Copies the keys under the table's lock so the loop walks a fixed snapshot while the
            // store keeps changing. Each entry is then read again by key outside the lock.
            lock (store.Addresses) { addrArray = new ArrayList(store.Addresses.Keys); }
            foreach (string addr in addrArray)
            {
                // Addresses maps an address string to a TargetTrak. An address removed after the
                // key snapshot was taken would come back null from this lookup.
                TargetTrak targetTrak = (TargetTrak)store.Addresses[addr];
                // Node is null when the address has not been matched to a node. That case prints
                // the "Unknown" row below.
                NodeTrak nodeTrak = targetTrak.Node;
                // Printed with ToLongTimeString, which shows the time of day only, with no date.
                DateTime lastUpdate = targetTrak.LastUpdate;

                // Build the flags
                string flagsStr = "";
                // Flag letters are appended in a fixed order: K (session key), B (agent blob), A
                // (active). For example, a target with a session key that is active shows "KA".
                if (targetTrak.UdpSessionKey != null) flagsStr += "K";
                if (targetTrak.AgentIfBlob != null) flagsStr += "B";
                if (targetTrak.Active) flagsStr += "A";

                // Show this peer
                if (nodeTrak == null)
                {
                    // {0, 32} right-aligns the address in 32 columns so the arrows line up. {1,
                    // -20} on the next lines left-aligns the name in 20 columns.
                    sb.AppendFormat("{0, 32} -> Unknown\r\n", addr);
                }
                else
                {
                    // Shows the computer name when a push block is present, otherwise the hex node
                    // id. A trailing "*" after the power value marks low state confidence.
                    if (nodeTrak.NodeInfo != null) { sb.AppendFormat("{0, 32} -> {1, -20} {2}, {3}/{4}{5} {6}\r\n", addr, nodeTrak.NodeInfo.ComputerInfo.Name, lastUpdate.ToLongTimeString(), nodeTrak.state.ToString(), nodeTrak.power.ToString(), nodeTrak.stateConfidence ? "" : "*", flagsStr); }
                    else { sb.AppendFormat("{0, 32} -> {1, -20} {2}, {3}/{4}{5} {6}\r\n", addr, nodeTrak.NodeIdHex, lastUpdate.ToLongTimeString(), nodeTrak.state.ToString(), nodeTrak.power.ToString(), nodeTrak.stateConfidence ? "" : "*", flagsStr); }
                }
            }
            // A blank line ends the address table, before the policy and node sections.
            sb.Append("\r\n");

            // Reads the saved setting rather than the menu item. The two match because the
            // settings were just written from the menus.
            if (Settings.Default.SDPolicies == true)
            {
                // Dump the policies
                foreach (PolicyInfoBlock policy in store.Policies.Values)
                {
                    sb.AppendFormat("### {0}\r\n", policy.Name);
                    sb.AppendFormat("POLICY 0x{0}\r\n", policy.PolicyIdHex);
                    sb.AppendFormat("    Serial    : {0}\r\n", policy.Serial.ToString());
                    sb.Append("\r\n");
                }
            }

            // Dump node data
            foreach (object nodeTrakObj in store.Nodes.Values)
            {
                NodeTrak nodeTrak = (NodeTrak)nodeTrakObj;
                // "Active only" hides nodes with no outbound links, no inbound links and no
                // detected addresses.
                if (activeNodesOnlyToolStripMenuItem.Checked && nodeTrak.OutTargets == null && nodeTrak.InTargets == null && nodeTrak.DetectedAddresses.Count == 0) continue;
                if (nodeTrak.NodeInfo != null) sb.AppendFormat("*** {0}\r\n", nodeTrak.NodeInfo.ComputerInfo.Name);
                // The NODE header is printed for every node that passes the filter. The "***" name
                // line above it appears only when a push block exists.
                sb.AppendFormat("NODE 0x{0}\r\n", nodeTrak.NodeIdHex);
                string stateStr = "";
                // Low confidence is reported only for states other than responsive.
                if (!(nodeTrak.state == LinkTrak.ConnectionState.AgentRunning && nodeTrak.power == LinkTrak.PowerState.S0) && !nodeTrak.stateConfidence) { stateStr = " (Low Confidence)"; }
                sb.AppendFormat("    State     : {0}/{1}{2}\r\n", nodeTrak.state.ToString(), nodeTrak.power.ToString(), stateStr);
                // LastSeen uses the default DateTime.ToString, so the date and time format follow
                // the current culture.
                sb.AppendFormat("    LastSeen  : {0}\r\n", nodeTrak.LastSeen.ToString());
                if (nodeTrak.NodeInfo == null) { sb.AppendFormat("    Empty Push Block\r\n", nodeTrak.NodeInfo); }
                else
                {
                    if (nodeTrak.NodeInfo.TrustedPolicyHex != null)
                    {
                        // Policies is keyed by the hex policy id. The indexer yields null for a
                        // missing key, and the cast keeps it null.
                        PolicyInfoBlock policy = (PolicyInfoBlock)store.Policies[nodeTrak.NodeInfo.TrustedPolicyHex];
                        // When the trusted policy is not in the local store, the raw hex id is
                        // shown instead of a name.
                        if (policy == null) sb.AppendFormat("    Trusted   : 0x{0}\r\n", nodeTrak.NodeInfo.TrustedPolicyHex);
                        else sb.AppendFormat("    Trusted   : {0}\r\n", policy.Name);

                    }
                    // The Computer Info toggle is only consulted when a push block exists. Nodes
                    // with no NodeInfo show only "Empty Push Block".
                    if (computerInfoToolStripMenuItem.Checked)
                    {
                        sb.AppendFormat("    OS        : {0}\r\n", nodeTrak.NodeInfo.ComputerInfo.OsDesc);
                        sb.AppendFormat("    Agent Vers: {0}\r\n", nodeTrak.NodeInfo.ComputerInfo.AgentVersion);
                        sb.AppendFormat("    Agent Type: {0}\r\n", nodeTrak.NodeInfo.ComputerInfo.AgentType);
                    }
                    if (nodeTrak.NodeInfo.MeInfo != null && mEInfoToolStripMenuItem.Checked)
                    {
                        // The ME section needs both a MeInfo record and the ME Info toggle. The
                        // state text is derived from the whole NodeInfo, not just MeInfo.
                        sb.AppendFormat("    ME State  : {0}\r\n", MeshUtils.GetIntelAmtState(nodeTrak.NodeInfo));
                        if (nodeTrak.NodeInfo.MeInfo.GuestUser != null) sb.AppendFormat("    ME User   : {0}\r\n", nodeTrak.NodeInfo.MeInfo.GuestUser);
                        if (nodeTrak.NodeInfo.MeInfo.GuestPassword != null) sb.AppendFormat("    ME Pass   : {0}\r\n", nodeTrak.NodeInfo.MeInfo.GuestPassword);
                        // Guid.Empty means no platform id was recorded, so the line is left out.
                        if (nodeTrak.NodeInfo.MeInfo.PlatformId != Guid.Empty) sb.AppendFormat("    ME ID     : {0}\r\n", nodeTrak.NodeInfo.MeInfo.PlatformId.ToString());
                        IPAddress imeAddr = nodeTrak.GetIntelAmtAddress();
                        // The address comes from the node itself and may be null, in which case no
                        // address line is written.
                        if (imeAddr != null) sb.AppendFormat("    ME Address: {0}\r\n", imeAddr.ToString());
                        // Host and dedicated MACs share one line, each converted to hex and given
                        // a 0x prefix.
                        sb.AppendFormat("    ME MAC    : 0x{0}, 0x{1}\r\n", MeshUtils.BytesToHex(nodeTrak.NodeInfo.MeInfo.hostmac), MeshUtils.BytesToHex(nodeTrak.NodeInfo.MeInfo.dedicatedmac));
                    }
                }
                // Each detected address gets its own "Detected" line under the node.
                if (nodeTrak.DetectedAddresses != null && nodeTrak.DetectedAddresses.Count != 0 && detectedAddressesToolStripMenuItem.Checked)
                {
                    foreach (string addr in nodeTrak.DetectedAddresses) sb.AppendFormat("    Detected  : {0}\r\n", addr);
                }

                if (nodeTrak.OutTargets != null && nodeTrak.OutTargets.Count != 0 && outboundLinksToolStripMenuItem.Checked)
                {
                    // Holds the list's lock for the whole enumeration, so changes made under the
                    // same lock cannot invalidate the iterator.
                    lock (nodeTrak.OutTargets)
                    {
                        foreach (LinkTrak linkTrak in nodeTrak.OutTargets)
                        {
                            // Argument {0} (the peer name) is printed last, after state and power,
                            // so the fixed-width fields stay aligned.
                            sb.AppendFormat("    Out Link  : S:{1}, P:{2}, {0}\r\n", store.GetNodeName(linkTrak.Target), linkTrak.State.ToString(), linkTrak.Power.ToString());
                        }
                    }
                }
                // Inbound links name the link's Source, while outbound links name its Target. The
                // list is locked while it is enumerated, as for outbound links.
                if (nodeTrak.InTargets != null && nodeTrak.InTargets.Count != 0 && inboundLinksToolStripMenuItem.Checked)
                {
                    lock (nodeTrak.InTargets)
                    {
                        foreach (LinkTrak linkTrak in nodeTrak.InTargets)
                        {
                            sb.AppendFormat("    In Link   : S:{1}, P:{2}, {0}\r\n", store.GetNodeName(linkTrak.Source), linkTrak.State.ToString(), linkTrak.Power.ToString());
                        }
                    }
                }
                // A blank line ends each node block.
                sb.Append("\r\n");
            }
            // Replaces the whole text box content with the new dump in one assignment.
            mainTextBox.Text = sb.ToString();
            // Puts the caret at the start so the new text is not left selected.
            mainTextBox.Select(0, 0);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // InitializeComponent never assigns components, so it stays null here. The controls
            // are released by base.Dispose.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DebugDumpForm));
            this.mainTextBox = new System.Windows.Forms.TextBox();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.refreshToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.viewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.activeNodesOnlyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
            this.computerInfoToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mEInfoToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.detectedAddressesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.outboundLinksToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.inboundLinksToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.policiesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.menuStrip1.SuspendLayout();
            this.SuspendLayout();
            //
            // mainTextBox
            //
            this.mainTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mainTextBox.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.mainTextBox.Location = new System.Drawing.Point(0, 24);
            this.mainTextBox.Multiline = true;
            this.mainTextBox.Name = "mainTextBox";
            this.mainTextBox.ReadOnly = true;
            this.mainTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.mainTextBox.Size = new System.Drawing.Size(751, 667);
            this.mainTextBox.TabIndex = 0;
            //
            // menuStrip1
            //
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.viewToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(751, 24);
            this.menuStrip1.TabIndex = 1;
            this.menuStrip1.Text = "menuStrip1";
            //
            // fileToolStripMenuItem
            //
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.refreshToolStripMenuItem,
            this.toolStripMenuItem1,
            this.exitToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(37, 20);
            this.fileToolStripMenuItem.Text = "&File";
            //
            // refreshToolStripMenuItem
            //
            this.refreshToolStripMenuItem.Name = "refreshToolStripMenuItem";
            this.refreshToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F5;
            this.refreshToolStripMenuItem.Size = new System.Drawing.Size(132, 22);
            this.refreshToolStripMenuItem.Text = "&Refresh";
            this.refreshToolStripMenuItem.Click += new System.EventHandler(this.refreshToolStripMenuItem_Click);
            //
            // toolStripMenuItem1
            //
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(129, 6);
            //
            // exitToolStripMenuItem
            //
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(132, 22);
            this.exitToolStripMenuItem.Text = "E&xit";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            //
            // viewToolStripMenuItem
            //
            this.viewToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.policiesToolStripMenuItem,
            this.activeNodesOnlyToolStripMenuItem,
            this.toolStripMenuItem2,
            this.computerInfoToolStripMenuItem,
            this.mEInfoToolStripMenuItem,
            this.detectedAddressesToolStripMenuItem,
            this.outboundLinksToolStripMenuItem,
            this.inboundLinksToolStripMenuItem});
            this.viewToolStripMenuItem.Name = "viewToolStripMenuItem";
            this.viewToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
            this.viewToolStripMenuItem.Text = "&View";
            //
            // activeNodesOnlyToolStripMenuItem
            //
            this.activeNodesOnlyToolStripMenuItem.Checked = true;
            this.activeNodesOnlyToolStripMenuItem.CheckOnClick = true;
            this.activeNodesOnlyToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.activeNodesOnlyToolStripMenuItem.Name = "activeNodesOnlyToolStripMenuItem";
            this.activeNodesOnlyToolStripMenuItem.Size = new System.Drawing.Size(177, 22);
            this.activeNodesOnlyToolStripMenuItem.Text = "&Active Nodes Only";
            this.activeNodesOnlyToolStripMenuItem.Click += new System.EventHandler(this.refreshToolStripMenuItem_Click);
            //
            // toolStripMenuItem2
            //
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            this.toolStripMenuItem2.Size = new System.Drawing.Size(174, 6);
            //
            // computerInfoToolStripMenuItem
            //
            this.computerInfoToolStripMenuItem.Checked = true;
            this.computerInfoToolStripMenuItem.CheckOnClick = true;
            this.computerInfoToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.computerInfoToolStripMenuItem.Name = "computerInfoToolStripMenuItem";
            this.computerInfoToolStripMenuItem.Size = new System.Drawing.Size(177, 22);
            this.computerInfoToolStripMenuItem.Text = "&Computer Info";
            this.computerInfoToolStripMenuItem.Click += new System.EventHandler(this.refreshToolStripMenuItem_Click);
            //
            // mEInfoToolStripMenuItem
            //
            this.mEInfoToolStripMenuItem.Checked = true;
            this.mEInfoToolStripMenuItem.CheckOnClick = true;
            this.mEInfoToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.mEInfoToolStripMenuItem.Name = "mEInfoToolStripMenuItem";
            this.mEInfoToolStripMenuItem.Size = new System.Drawing.Size(177, 22);
            this.mEInfoToolStripMenuItem.Text = "&ME Info";
            this.mEInfoToolStripMenuItem.Click += new System.EventHandler(this.refreshToolStripMenuItem_Click);
            //
            // detectedAddressesToolStripMenuItem
            //
            this.detectedAddressesToolStripMenuItem.Checked = true;
            this.detectedAddressesToolStripMenuItem.CheckOnClick = true;
            this.detectedAddressesToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.detectedAddressesToolStripMenuItem.Name = "detectedAddressesToolStripMenuItem";
            this.detectedAddressesToolStripMenuItem.Size = new System.Drawing.Size(177, 22);
            this.detectedAddressesToolStripMenuItem.Text = "Detected Addresses";
            this.detectedAddressesToolStripMenuItem.Click += new System.EventHandler(this.refreshToolStripMenuItem_Click);
            //
            // outboundLinksToolStripMenuItem
            //
            this.outboundLinksToolStripMenuItem.Checked = true;
            this.outboundLinksToolStripMenuItem.CheckOnClick = true;
            this.outboundLinksToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.outboundLinksToolStripMenuItem.Name = "outboundLinksToolStripMenuItem";
            this.outboundLinksToolStripMenuItem.Size = new System.Drawing.Size(177, 22);
            this.outboundLinksToolStripMenuItem.Text = "Outbound Links";
            this.outboundLinksToolStripMenuItem.Click += new System.EventHandler(this.refreshToolStripMenuItem_Click);
            //
            // inboundLinksToolStripMenuItem
            //
            this.inboundLinksToolStripMenuItem.Checked = true;
            this.inboundLinksToolStripMenuItem.CheckOnClick = true;
            this.inboundLinksToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.inboundLinksToolStripMenuItem.Name = "inboundLinksToolStripMenuItem";
            this.inboundLinksToolStripMenuItem.Size = new System.Drawing.Size(177, 22);
            this.inboundLinksToolStripMenuItem.Text = "Inbound Links";
            this.inboundLinksToolStripMenuItem.Click += new System.EventHandler(this.refreshToolStripMenuItem_Click);
            //
            // policiesToolStripMenuItem
            //
            this.policiesToolStripMenuItem.Checked = true;
            this.policiesToolStripMenuItem.CheckOnClick = true;
            this.policiesToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.policiesToolStripMenuItem.Name = "policiesToolStripMenuItem";
            this.policiesToolStripMenuItem.Size = new System.Drawing.Size(177, 22);
            this.policiesToolStripMenuItem.Text = "Policies";
            this.policiesToolStripMenuItem.Click += new System.EventHandler(this.refreshToolStripMenuItem_Click);
            //
            // DebugDumpForm
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(751, 691);
            this.Controls.Add(this.mainTextBox);
            this.Controls.Add(this.menuStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "DebugDumpForm";
            this.Text = "Mesh Store Dump";
            this.Load += new System.EventHandler(this.DebugDumpForm_Load);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
