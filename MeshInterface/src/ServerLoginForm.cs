/*
 * Builds a fixed-size login dialog in code and returns the user's input through properties read
 * after it closes. The constructor fills the server list and preselects one entry.
 * ShowServerSelection can hide that row, and Username can prefill the name box before the dialog
 * is shown.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MeshInterface
{
    /// <summary>
    /// Asks which mesh server to log in to (when the choice is shown) and the user name and
    /// password for it.
    /// </summary>
    public class ServerLoginForm : Form
    {
        /// <summary>
        /// Drop-down-list style lets the user pick a server but not type one, so Server returns one
        /// of the listed objects or null.
        /// </summary>
        private ComboBox serverComboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(100, 12), Width = 220 };
        private Label serverLabel = new Label { Text = "Server:", Location = new Point(12, 15), AutoSize = true };
        private TextBox userTextBox = new TextBox { Location = new Point(100, 42), Width = 220 }, passwordTextBox = new TextBox { UseSystemPasswordChar = true, Location = new Point(100, 72), Width = 220 };
        /// <summary>
        /// Because DialogResult is set, a click on either button closes a dialog shown with
        /// ShowDialog and returns OK or Cancel without any click handler.
        /// </summary>
        private Button okButton = new Button { Text = "Log in", DialogResult = DialogResult.OK, Location = new Point(164, 108) }, cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(245, 108) };

        public ServerLoginForm(MeshServiceInfo[] servers, MeshServiceInfo selected)
        {
            Text = "Mesh Server Login";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(332, 143);
            Controls.Add(new Label { Text = "User name:", Location = new Point(12, 45), AutoSize = true });
            Controls.Add(new Label { Text = "Password:", Location = new Point(12, 75), AutoSize = true });
            Controls.AddRange(new Control[] { serverLabel, serverComboBox, userTextBox, passwordTextBox, okButton, cancelButton });
            AcceptButton = okButton;
            CancelButton = cancelButton;
            // The items are the MeshServiceInfo objects themselves, so each one shows as its
            // ToString text.
            serverComboBox.Items.AddRange(servers);
            serverComboBox.SelectedItem = selected;
        }

        public MeshServiceInfo Server { get { return (MeshServiceInfo)serverComboBox.SelectedItem; } }
        public string Username { get { return userTextBox.Text; } set { userTextBox.Text = value; } }
        public string Password { get { return passwordTextBox.Text; } }
        /// <summary>
        /// Write-only. Hiding the server row leaves the layout and size unchanged, and Server still
        /// returns the preselected item.
        /// </summary>
        public bool ShowServerSelection { set { serverComboBox.Visible = serverLabel.Visible = value; } }
    }
}
