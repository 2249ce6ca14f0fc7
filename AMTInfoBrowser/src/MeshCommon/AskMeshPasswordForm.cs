/*
 * Fills a computer's Username and Password from the first source that works, tried in order. First
 * comes the local agent path through MainForm.RaiseToAdmin, then credentials unsealed with the
 * mesh certificate held by the server session, and last a modal prompt. Each success writes both
 * fields on the computer and returns true. The prompt returns false on Cancel or an empty
 * password.
 */
using System;
using System.Drawing;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;
using ManageabilityStack;
using MeshInterface;

namespace MeshCommon
{
    /// <summary>
    /// Gets a mesh computer's admin credentials: those sealed in its node information for its
    /// mesh's certificate (a local agent's node: MainForm.RaiseToAdmin; a mesh server's node: the
    /// certificate that the server session holds for the mesh), or else the user's.
    /// </summary>
    public class AskMeshPasswordForm : Form
    {
        /// <summary>
        /// The user name box starts filled with "admin", so usually only the password needs typing.
        /// </summary>
        private TextBox userTextBox = new TextBox { Bounds = new Rectangle(100, 40, 248, 20), Text = "admin" };
        private TextBox passwordTextBox = new TextBox { Bounds = new Rectangle(100, 66, 248, 20), UseSystemPasswordChar = true };

        public AskMeshPasswordForm(AmtSystem computer)
        {
            Text = "Administrator password";
            ClientSize = new Size(360, 130);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Bounds = new Rectangle(192, 98, 75, 23) };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Bounds = new Rectangle(273, 98, 75, 23) };
            Controls.AddRange(new Control[] {
                new Label { Text = "The management firmware of " + (computer.FrendlyName ?? computer.HostName) + ":", Bounds = new Rectangle(12, 12, 336, 18) },
                new Label { Text = "User name:", Bounds = new Rectangle(12, 43, 86, 18) }, userTextBox,
                new Label { Text = "Password:", Bounds = new Rectangle(12, 69, 86, 18) }, passwordTextBox, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public static bool RaiseToAdmin(AmtSystem computer)
        {
            MeshSwarmServer.NodeSummaryInfo node = computer.MeshInfo as MeshSwarmServer.NodeSummaryInfo;
            // The local path is tried only for nodes that are not server summaries: MeshInfo is
            // null or a NodeTrak. If it fails, node is null, the unseal step is skipped, and the
            // dialog follows.
            if (node == null && (computer.MeshInfo == null || computer.MeshInfo is NodeTrak) && AMT_Info_Browser.MainForm.RaiseToAdmin(computer)) return true;
            // A server node whose credentials cannot be unsealed also falls through to the dialog.
            if (node != null && Unseal(computer, node.pushblock, computer.MeshServer as MeshSwarmServer)) return true;
            using (AskMeshPasswordForm f = new AskMeshPasswordForm(computer))
            {
                // Cancel or an empty password returns false and leaves the computer's credentials
                // as they were.
                if (f.ShowDialog() != DialogResult.OK || f.passwordTextBox.Text.Length == 0) return false;
                computer.Username = f.userTextBox.Text;
                computer.Password = f.passwordTextBox.Text;
                return true;
            }
        }

        // The credentials are the user name and password, each ended by a zero, encrypted with
        // RSA-OAEP for the mesh's certificate.
        private static bool Unseal(AmtSystem computer, NodeInfoBlock node, MeshSwarmServer server)
        {
            // Any missing piece returns false, so RaiseToAdmin falls back to asking the user.
            if (node == null || node.MeAdminCredentials == null || server == null) return false;
            X509Certificate2 cert = server.PolicyPasswords[node.TrustedPolicyHex] as X509Certificate2;
            if (cert == null || !cert.HasPrivateKey) return false;
            string[] parts;
            // The second Decrypt argument selects OAEP padding. Trailing zeros are trimmed before
            // the split, so "admin\0pw\0" gives ["admin", "pw"].
            try { parts = Encoding.UTF8.GetString(((RSACryptoServiceProvider)cert.PrivateKey).Decrypt(node.MeAdminCredentials, true)).TrimEnd('\0').Split('\0'); }
            catch (CryptographicException) { return false; }
            // A result with anything but exactly one user and one password is rejected. For
            // example, an embedded zero in the password gives three parts.
            if (parts.Length != 2) return false;
            computer.Username = parts[0];
            computer.Password = parts[1];
            return true;
        }
    }
}
