/*
 * Edits a mesh policy's name, web service, web service DNS, and one check box per
 * WebServicePermissionFlags value, checked where the policy allows it. OK does not close the
 * dialog by itself. Push checks the name, builds a copy of the policy, raises its serial, writes
 * the edited fields and permission bits, and pushes it when SwarmServer is set. Only then does it
 * set DialogResult to close the dialog.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using MeshInterface;

namespace MeshCommon
{
    /// <summary>
    /// Edits a mesh's policy: its name, web service and what the web service may do. OK pushes
    /// the edited policy, its serial one higher, to the mesh server (SwarmServer), which keeps it
    /// and hands it to the mesh's computers; Policy is then the new policy.
    /// </summary>
    public class PolicyEditForm : Form
    {
        private TextBox nameTextBox, webServiceTextBox, webServiceDnsTextBox;
        private CheckedListBox permissions = new CheckedListBox { Bounds = new Rectangle(12, 96, 336, 170), CheckOnClick = true };
        /// <summary>
        /// The enum's values are read once and shared by every instance. Their order sets the check
        /// box order, which Push reads back.
        /// </summary>
        private static readonly PolicyInfoBlock.WebServicePermissionFlags[] Flags = Enum.GetValues(typeof(PolicyInfoBlock.WebServicePermissionFlags)).Cast<PolicyInfoBlock.WebServicePermissionFlags>().ToArray();

        public MeshSwarmServer SwarmServer { get; set; }
        public PolicyInfoBlock Policy { get; private set; }

        public PolicyEditForm(PolicyInfoBlock policy)
        {
            Policy = policy;
            Text = "Edit policy";
            ClientSize = new Size(360, 310);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            nameTextBox = new TextBox { Text = policy.Name, Bounds = new Rectangle(120, 12, 228, 20) };
            webServiceTextBox = new TextBox { Text = policy.WebService, Bounds = new Rectangle(120, 38, 228, 20) };
            webServiceDnsTextBox = new TextBox { Text = policy.WebServiceDNS, Bounds = new Rectangle(120, 64, 228, 20) };
            foreach (PolicyInfoBlock.WebServicePermissionFlags f in Flags) permissions.Items.Add(f, policy.IsWebServiceAllowed(f));
            // OK has no DialogResult of its own, so a refused name keeps the dialog open.
            Button ok = new Button { Text = "OK", Bounds = new Rectangle(192, 278, 75, 23) };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Bounds = new Rectangle(273, 278, 75, 23) };
            ok.Click += delegate { Push(); };
            Controls.AddRange(new Control[] {
                new Label { Text = "Name:", Bounds = new Rectangle(12, 15, 100, 18) }, nameTextBox,
                new Label { Text = "Web service:", Bounds = new Rectangle(12, 41, 100, 18) }, webServiceTextBox,
                new Label { Text = "Web service DNS:", Bounds = new Rectangle(12, 67, 100, 18) }, webServiceDnsTextBox, permissions, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        private void Push()
        {
            if (nameTextBox.Text.Trim().Length == 0) { MessageBox.Show(this, "The mesh needs a name.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning); return; }
            // Round-tripping through Serialize and Unserialize gives a separate copy. Policy stays
            // unchanged unless Push reaches its end.
            PolicyInfoBlock p = PolicyInfoBlock.Unserialize(Policy.Serialize());
            p.Certificate = Policy.Certificate;
            // The serial goes one higher than the edited policy's, for example 7 becomes 8.
            p.Serial = Policy.Serial + 1;
            p.Name = nameTextBox.Text.Trim();
            // An empty box becomes null, which clears the field in the pushed policy.
            p.WebService = (webServiceTextBox.Text.Length == 0) ? null : webServiceTextBox.Text;
            p.WebServiceDNS = (webServiceDnsTextBox.Text.Length == 0) ? null : webServiceDnsTextBox.Text;
            // The checked flags are added up. With single-bit values, checking 1 and 4 gives 5.
            // The sum is taken as a long before the cast to uint.
            p.WebPermissionFlags1 = (uint)permissions.CheckedItems.Cast<PolicyInfoBlock.WebServicePermissionFlags>().Sum(f => (long)f);
            // Without a SwarmServer, the edit only changes Policy and the dialog's result.
            if (SwarmServer != null) SwarmServer.PushPolicy(p);
            Policy = p;
            DialogResult = DialogResult.OK;
        }
    }
}
