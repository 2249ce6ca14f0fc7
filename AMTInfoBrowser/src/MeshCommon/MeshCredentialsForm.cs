/*
 * Lists each of the server's meshes with the subject of the administrator certificate the session
 * holds for it, or "none". It also loads a .pfx chosen by the user. After a password prompt, the
 * certificate is kept only if it has a private key and its key hash names a policy the server
 * knows. It is then stored in server.PolicyPasswords under that hash, added to the current user's
 * personal store, and the list is redrawn.
 */
using System;
using System.Drawing;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using MeshInterface;

namespace MeshCommon
{
    /// <summary>
    /// The meshes' administrator certificates that this session holds: with a mesh's
    /// certificate (and its private key) the admin credentials that its computers seal for it
    /// can be read. A certificate (.pfx) is loaded here for the mesh whose identifier is its key
    /// hash, and kept in the user's certificate store too.
    /// </summary>
    public class MeshCredentialsForm : Form
    {
        /// <summary>
        /// Certificates are stored in this server's PolicyPasswords, so they outlast the form and
        /// serve later unseals.
        /// </summary>
        private MeshSwarmServer server;
        private ListView list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };

        // The user's credentials for the server's web service.
        public NetworkCredential Credentials { get; set; }

        public MeshCredentialsForm(MeshSwarmServer server)
        {
            this.server = server;
            Text = "Mesh credentials";
            ClientSize = new Size(480, 240);
            list.Columns.Add("Mesh", 200);
            list.Columns.Add("Administrator certificate", 260);
            Button load = new Button { Text = "Load certificate...", Dock = DockStyle.Bottom };
            load.Click += delegate { Load(); };
            Controls.AddRange(new Control[] { list, load });
            // The list is filled at once to show the certificates the session already holds.
            Fill();
        }

        private void Fill()
        {
            list.Items.Clear();
            // A null mesh list is treated as empty.
            foreach (MeshSwarmServer.MeshSummaryInfo mesh in server.Meshs ?? new MeshSwarmServer.MeshSummaryInfo[0])
            {
                // The lookup key is the mesh id in hex, the same key Load stores under, so a
                // loaded certificate appears beside its mesh.
                X509Certificate2 cert = server.PolicyPasswords[MeshUtils.BytesToHex(mesh.meshid)] as X509Certificate2;
                list.Items.Add(new ListViewItem(new[] { mesh.name, (cert == null) ? "none" : cert.Subject }));
            }
        }

        private void Load()
        {
            using (OpenFileDialog dialog = new OpenFileDialog { Filter = "Certificates (*.pfx)|*.pfx|All files (*.*)|*.*" })
            {
                // Cancelling the file dialog changes nothing.
                if (dialog.ShowDialog(this) != DialogResult.OK) return;
                string password = Prompt("Certificate password", "The certificate's password:");
                // Null means the prompt was dismissed. An empty string is a valid password and
                // goes on to the load.
                if (password == null) return;
                X509Certificate2 cert;
                // PersistKeySet keeps the private key after this object is gone, so the copy added
                // to the store stays usable. Exportable lets it be exported again.
                try { cert = new X509Certificate2(dialog.FileName, password, X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet); }
                catch (CryptographicException e) { MessageBox.Show(this, e.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error); return; }
                string hash = MeshUtils.BytesToHex(MeshUtils.GetKeyHash(cert));
                // The check comes before any storing, so a certificate without its key or for
                // another server's mesh is neither kept nor added to the store.
                if (!cert.HasPrivateKey || !server.PolicyBlocks.ContainsKey(hash)) { MessageBox.Show(this, "This certificate, with its private key, is no mesh's of this server.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning); return; }
                // A certificate loaded earlier for the same mesh is replaced.
                server.PolicyPasswords[hash] = cert;
                X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadWrite);
                store.Add(cert);
                store.Close();
                Fill();
            }
        }

        private string Prompt(string title, string question)
        {
            using (Form f = new Form { Text = title, ClientSize = new Size(300, 86), FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent })
            {
                TextBox box = new TextBox { Bounds = new Rectangle(12, 28, 276, 20), UseSystemPasswordChar = true };
                Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Bounds = new Rectangle(213, 56, 75, 23) };
                f.Controls.AddRange(new Control[] { new Label { Text = question, Bounds = new Rectangle(12, 8, 276, 18) }, box, ok });
                f.AcceptButton = ok;
                // Only OK returns the text. Closing the window any other way gives null.
                return (f.ShowDialog(this) == DialogResult.OK) ? box.Text : null;
            }
        }
    }
}
