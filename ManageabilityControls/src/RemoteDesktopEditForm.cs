/*
 * Shows the firmware's two remote desktop switches as read from computer.RemoteDesktop when the
 * dialog opens, and writes both back when OK is pressed. The password box can be typed in only
 * while the port 5900 box is checked. Only the status from SetEnabled decides whether the dialog
 * closes: on anything but SUCCESS an error box shows the status name and the dialog stays open.
 * Cancel closes it without writing anything.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ManageabilityStack;

namespace ManageabilityControls
{
    /// <summary>
    /// The firmware's remote desktop settings: enabled or not, and whether it is also served on
    /// the standard VNC port 5900, which needs a password of its own (left as it was when empty).
    /// </summary>
    public class RemoteDesktopEditForm : Form
    {
        private AmtSystem computer;
        private CheckBox enabledCheckBox = new CheckBox { Text = "Remote desktop enabled", Location = new Point(12, 12), AutoSize = true };
        private CheckBox port5900CheckBox = new CheckBox { Text = "Also on the standard VNC port (5900)", Location = new Point(12, 40), AutoSize = true };
        private TextBox passwordTextBox = new TextBox { UseSystemPasswordChar = true, Location = new Point(130, 68), Width = 180 };
        /// <summary>
        /// OK has no DialogResult of its own; the click handler sets it only after the writes have
        /// succeeded, so a failed write leaves the form open.
        /// </summary>
        private Button okButton = new Button { Text = "OK", Location = new Point(154, 105) }, cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(235, 105) };

        public RemoteDesktopEditForm(AmtSystem computer)
        {
            this.computer = computer;
            Text = "Remote Desktop Settings - " + computer.HostName;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(322, 140);
            Controls.Add(new Label { Text = "VNC password:", Location = new Point(30, 71), AutoSize = true });
            Controls.AddRange(new Control[] { enabledCheckBox, port5900CheckBox, passwordTextBox, okButton, cancelButton });
            AcceptButton = okButton;
            CancelButton = cancelButton;
            enabledCheckBox.Checked = computer.RemoteDesktop.GetEnabled();
            port5900CheckBox.Checked = computer.RemoteDesktop.GetPort5900Enabled();
            port5900CheckBox.CheckedChanged += delegate { passwordTextBox.Enabled = port5900CheckBox.Checked; };
            // Set once here because CheckedChanged fires only on later changes, so the box starts
            // out matching the value just read.
            passwordTextBox.Enabled = port5900CheckBox.Checked;
            okButton.Click += delegate
            {
                AmtCallStatus status = computer.RemoteDesktop.SetEnabled(enabledCheckBox.Checked);
                // Both calls run before the status is checked, so the port 5900 setting is written
                // whatever SetEnabled returned.
                computer.RemoteDesktop.SetPort5900(port5900CheckBox.Checked, (passwordTextBox.Text.Length == 0) ? null : passwordTextBox.Text);
                if (status != AmtCallStatus.SUCCESS) { MessageBox.Show(this, status.ToString(), Text, MessageBoxButtons.OK, MessageBoxIcon.Error); return; }
                DialogResult = DialogResult.OK;
            };
        }
    }
}
