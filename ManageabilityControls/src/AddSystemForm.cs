/*
 * Collects a host name, user name and password for the caller to read back through the properties
 * after the dialog closes. OK stays disabled until both the host name and the user name are
 * non-blank after trimming, while the password may be empty.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ManageabilityControls
{
    /// <summary>
    /// Asks for a computer's host name and the account that logs in to its firmware, and whether
    /// to keep the password between runs. With hostFixed the host name is shown, not edited.
    /// </summary>
    public class AddSystemForm : Form
    {
        private TextBox hostTextBox = new TextBox(), userTextBox = new TextBox { Text = "admin" }, passwordTextBox = new TextBox { UseSystemPasswordChar = true };
        private CheckBox rememberCheckBox = new CheckBox { Text = "Remember the password", AutoSize = true };
        private Button okButton = new Button { Text = "OK", DialogResult = DialogResult.OK }, cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };

        public AddSystemForm(bool hostFixed)
        {
            Text = "Add Computer";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(330, 170);
            string[] labels = { "Host name:", "User name:", "Password:" };
            TextBox[] boxes = { hostTextBox, userTextBox, passwordTextBox };
            // The rows are 30 pixels apart, and each label sits 3 pixels below its box's top so
            // the texts line up.
            for (int i = 0; i < boxes.Length; i++)
            {
                Controls.Add(new Label { Text = labels[i], Location = new Point(12, 15 + i * 30), AutoSize = true });
                boxes[i].SetBounds(100, 12 + i * 30, 218, 20);
                // A change to any of the three boxes re-tests OK. Setting Hostname also raises
                // TextChanged, so a caller giving the host name with the default user enables OK.
                boxes[i].TextChanged += delegate { okButton.Enabled = Hostname.Length > 0 && Username.Length > 0; };
                Controls.Add(boxes[i]);
            }
            hostTextBox.ReadOnly = hostFixed;
            rememberCheckBox.Location = new Point(100, 102);
            okButton.SetBounds(162, 135, 75, 23);
            cancelButton.SetBounds(243, 135, 75, 23);
            // The default "admin" was set before the handlers were attached, so OK starts disabled
            // until a host name arrives.
            okButton.Enabled = false;
            Controls.AddRange(new Control[] { rememberCheckBox, okButton, cancelButton });
            AcceptButton = okButton;
            CancelButton = cancelButton;
        }

        /// <summary>
        /// Only the read value is trimmed; the setter stores the text as given.
        /// </summary>
        public string Hostname { get { return hostTextBox.Text.Trim(); } set { hostTextBox.Text = value; } }
        public string Username { get { return userTextBox.Text.Trim(); } }
        public string Password { get { return passwordTextBox.Text; } }
        public bool RememberPassword { get { return rememberCheckBox.Checked; } }
    }
}
