/*
 * Builds a fixed-size About dialog with the program's name and version and the version of each of
 * three linked libraries. Each library's version is read from a type it defines.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace AMT_Info_Browser
{
    /// <summary>
    /// The program's name, version and the versions of its libraries.
    /// </summary>
    public class AboutForm : Form
    {
        public AboutForm()
        {
            Text = "About " + Application.ProductName;
            ClientSize = new Size(360, 150);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Label text = new Label { Bounds = new Rectangle(12, 12, 336, 96) };
            // Each library's version comes from the assembly that holds the named type. It shows
            // the library actually loaded, which can differ from the program's own version.
            text.Text = Application.ProductName + " " + Application.ProductVersion + "\r\n\r\n" +
                "ManageabilityStack " + typeof(ManageabilityStack.AmtSystem).Assembly.GetName().Version + "\r\n" +
                "ManageabilityControls " + typeof(ManageabilityControls.TerminalForm).Assembly.GetName().Version + "\r\n" +
                "MeshInterface " + typeof(MeshInterface.MeshSwarmServer).Assembly.GetName().Version;
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Bounds = new Rectangle(273, 115, 75, 23) };
            Controls.AddRange(new Control[] { text, ok });
            // OK is both the accept and the cancel button, so Enter and Escape both close the
            // dialog with DialogResult.OK.
            AcceptButton = CancelButton = ok;
        }
    }
}
