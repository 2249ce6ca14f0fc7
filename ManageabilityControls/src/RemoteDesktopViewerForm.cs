/*
 * Keeps the VNC viewer program, a path or a name, in the user setting VncViewer and starts it on a
 * loopback address. The dialog edits only that setting: the text box is filled from it, Browse
 * replaces the text with the chosen file, OK stores and saves it, and Cancel leaves it unchanged.
 * RunViewerPossible and RunViewer are static and need no form instance; RunViewer reads
 * RemoteDesktop.Proxy, which RunViewerPossible checks is not null.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using ManageabilityControls.Properties;
using ManageabilityStack;

namespace ManageabilityControls
{
    /// <summary>
    /// The remote desktop viewer: RunViewer starts the VNC viewer program of this computer on the
    /// firmware's screen, through the computer's redirection proxy, or straight to the port that
    /// a tunnel gives (RemoteDesktopOverridePort). As a dialog it sets up which viewer program
    /// to start.
    /// </summary>
    public class RemoteDesktopViewerForm : Form
    {
        private TextBox viewerTextBox = new TextBox { Location = new Point(12, 32), Width = 300 };
        private Button browseButton = new Button { Text = "Browse...", Location = new Point(318, 30) };
        private Button okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(237, 70) }, cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(318, 70) };

        public RemoteDesktopViewerForm()
        {
            Text = "Remote Desktop Viewer";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(405, 105);
            Controls.Add(new Label { Text = "VNC viewer program:", Location = new Point(12, 12), AutoSize = true });
            Controls.AddRange(new Control[] { viewerTextBox, browseButton, okButton, cancelButton });
            AcceptButton = okButton;
            CancelButton = cancelButton;
            viewerTextBox.Text = Settings.Default.VncViewer;
            browseButton.Click += delegate
            {
                using (OpenFileDialog dialog = new OpenFileDialog { FileName = viewerTextBox.Text })
                    if (dialog.ShowDialog(this) == DialogResult.OK) viewerTextBox.Text = dialog.FileName;
            };
            // OK's DialogResult closes the dialog only after this handler has run, so the new
            // program is saved before ShowDialog returns.
            okButton.Click += delegate { Settings.Default.VncViewer = viewerTextBox.Text; Settings.Default.Save(); };
        }

        public static bool RunViewerPossible(AmtSystem computer) { return computer.State == AmtSystemObjState.Connected && computer.RemoteDesktop != null; }

        public static void RunViewer(AmtSystem computer)
        {
            int port = (computer.RemoteDesktopOverridePort != 0) ? computer.RemoteDesktopOverridePort : computer.RemoteDesktop.Proxy.Start();
            // A Win32Exception, as when the program cannot be found, is shown with the program's
            // name; other exceptions propagate to the caller.
            try { Process.Start(Settings.Default.VncViewer, "127.0.0.1::" + port); }
            catch (System.ComponentModel.Win32Exception e) { MessageBox.Show(e.Message + ": " + Settings.Default.VncViewer, "Remote Desktop", MessageBoxButtons.OK, MessageBoxIcon.Error); }
        }
    }
}
