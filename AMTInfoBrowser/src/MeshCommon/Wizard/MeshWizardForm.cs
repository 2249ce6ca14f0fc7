using System;
using System.Drawing;
using System.Net;
using System.Windows.Forms;
using MeshInterface;

namespace MeshCommon.Wizard
{
    /// <summary>
    /// A step of a wizard: the controls that ask what it needs, Start, run when the wizard opens
    /// with its session, and Finish, which does its work (false, with the reason shown, keeps the
    /// wizard open).
    /// </summary>
    public class WizardPanel : UserControl
    {
        public MeshWizardForm Wizard;
        public virtual void Start() { }
        public virtual bool Finish() { return true; }

        protected bool Refuse(string reason)
        {
            MessageBox.Show(this, reason, Wizard.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return false;
        }
    }

    /// <summary>
    /// A step that asks for a new administrator password, twice.
    /// </summary>
    public class PasswordPanel : WizardPanel
    {
        private TextBox passwordTextBox = new TextBox { Bounds = new Rectangle(140, 52, 300, 20), UseSystemPasswordChar = true };
        private TextBox confirmTextBox = new TextBox { Bounds = new Rectangle(140, 78, 300, 20), UseSystemPasswordChar = true };

        protected PasswordPanel(string question)
        {
            Controls.AddRange(new Control[] {
                new Label { Text = question + " (eight characters or more):", Bounds = new Rectangle(12, 12, 436, 32) },
                new Label { Text = "Password:", Bounds = new Rectangle(12, 55, 120, 18) }, passwordTextBox,
                new Label { Text = "Again:", Bounds = new Rectangle(12, 81, 120, 18) }, confirmTextBox });
        }

        // The password given; null, with the reason shown, when it is too short or the two differ.
        protected string NewPassword()
        {
            if (passwordTextBox.Text.Length < 8) { Refuse("The password needs eight characters or more."); return null; }
            if (passwordTextBox.Text != confirmTextBox.Text) { Refuse("The two passwords differ."); return null; }
            return passwordTextBox.Text;
        }
    }

    /// <summary>
    /// The window of a wizard: its panel, and Finish and Cancel. The panel works with the mesh
    /// server session (web_server or web_linked_server) and the user's credentials.
    /// </summary>
    public class MeshWizardForm : Form
    {
        public NetworkCredential Credentials;
        public MeshSwarmServer web_server, web_linked_server;

        public MeshSwarmServer Server { get { return web_server ?? web_linked_server; } }

        public MeshWizardForm(WizardPanel panel)
        {
            Text = "Mesh wizard";
            ClientSize = new Size(460, 300);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            panel.Wizard = this;
            panel.Bounds = new Rectangle(0, 0, 460, 262);
            Button finish = new Button { Text = "Finish", Bounds = new Rectangle(292, 268, 75, 23) };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Bounds = new Rectangle(373, 268, 75, 23) };
            finish.Click += delegate { if (panel.Finish()) DialogResult = DialogResult.OK; };
            Load += delegate { panel.Start(); };
            Controls.AddRange(new Control[] { panel, finish, cancel });
            AcceptButton = finish;
            CancelButton = cancel;
        }
    }
}
