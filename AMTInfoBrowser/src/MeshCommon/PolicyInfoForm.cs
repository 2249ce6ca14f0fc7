/*
 * Shows a policy as read-only text. Each window registers in a shared static list while open, so
 * UpdatePolicyInfoForm can refill every window showing a policy with the same identifier when a
 * newer version arrives.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using MeshInterface;

namespace MeshCommon
{
    /// <summary>
    /// A mesh's policy: its name, identifier, serial, permissions, web service and certificate.
    /// Open windows follow the policy as the server changes it (UpdatePolicyInfoForm).
    /// </summary>
    public class PolicyInfoForm : Form
    {
        /// <summary>
        /// Shared by all windows. A window adds itself in its constructor and removes itself on
        /// FormClosed.
        /// </summary>
        private static List<PolicyInfoForm> open = new List<PolicyInfoForm>();
        private PolicyInfoBlock policy;
        private TextBox text = new TextBox { Multiline = true, ReadOnly = true, Dock = DockStyle.Fill, ScrollBars = ScrollBars.Vertical };

        public PolicyInfoForm(PolicyInfoBlock policy)
        {
            Text = "Policy";
            ClientSize = new Size(420, 280);
            Controls.Add(text);
            Fill(policy);
            open.Add(this);
            FormClosed += delegate { open.Remove(this); };
        }

        public static void UpdatePolicyInfoForm(PolicyInfoBlock policy)
        {
            // Windows are matched by PolicyIdHex, not by object, so a new serial of a policy
            // replaces the old one. ToArray takes a copy of the list before refilling.
            foreach (PolicyInfoForm f in open.Where(f => f.policy.PolicyIdHex == policy.PolicyIdHex).ToArray()) f.Fill(policy);
        }

        private void Fill(PolicyInfoBlock policy)
        {
            this.policy = policy;
            // Only the allowed flags are listed, comma-separated. A policy allowing none shows an
            // empty list.
            string permissions = string.Join(", ", Enum.GetValues(typeof(PolicyInfoBlock.WebServicePermissionFlags)).Cast<PolicyInfoBlock.WebServicePermissionFlags>().Where(policy.IsWebServiceAllowed).Select(p => p.ToString()));
            text.Text = string.Format("Name: {0}\r\nIdentifier: {1}\r\nSerial: {2}\r\nPermissions: {3}\r\nWeb service: {4} ({5})\r\nCertificate: {6}",
                policy.Name, policy.PolicyIdHex, policy.Serial, permissions, policy.WebService, policy.WebServiceDNS, (policy.Certificate == null) ? "" : policy.Certificate.Subject);
        }
    }
}
