// Stand-in for the certificate window of Windows (X509Certificate2UI), which Mono leaves
// unimplemented (NotImplementedException). Compiled into AMTInfoBrowser, where it takes the place
// of System.Security's class for the mesh panel's "show the policy's certificate". The window
// lists the certificate's fields, read only.
using System.Drawing;
using System.Windows.Forms;

namespace System.Security.Cryptography.X509Certificates
{
    public static class X509Certificate2UI
    {
        public static void DisplayCertificate(X509Certificate2 certificate, IntPtr hwndParent)
        {
            using (Form window = new Form { Text = "Certificate", ClientSize = new Size(480, 200), StartPosition = FormStartPosition.CenterParent, MinimizeBox = false })
            {
                ListView fields = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
                fields.Columns.Add("Field", 120);
                fields.Columns.Add("Value", 340);
                foreach (string[] field in new[] {
                    new[] { "Subject", certificate.Subject }, new[] { "Issuer", certificate.Issuer },
                    new[] { "Serial number", certificate.SerialNumber },
                    new[] { "Valid from", certificate.NotBefore.ToString() }, new[] { "Valid to", certificate.NotAfter.ToString() },
                    new[] { "Public key", certificate.PublicKey.Oid.FriendlyName }, new[] { "Thumbprint", certificate.Thumbprint } })
                    fields.Items.Add(new ListViewItem(field));
                window.Controls.Add(fields);
                window.ShowDialog(Control.FromHandle(hwndParent));
            }
        }
    }
}
