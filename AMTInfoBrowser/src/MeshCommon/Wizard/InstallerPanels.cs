using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using MeshInterface;

namespace MeshCommon.Wizard
{
    /// <summary>
    /// An agent installer: what an agent needs to join a mesh, saved where the user says as a
    /// text file, a line each:
    ///   MeshName=the mesh's name
    ///   MeshId=the mesh's identifier (its certificate's key hash), hexadecimal
    ///   Server=the mesh server's host:port
    ///   ServerKeyHash=the key hash of the mesh server's certificate, hexadecimal
    ///   PolicyCertificate=the mesh's certificate (without its private key), base64
    /// </summary>
    public class InstallerPanel : WizardPanel
    {
        protected ComboBox meshComboBox = new ComboBox { Bounds = new Rectangle(12, 56, 436, 21), DropDownStyle = ComboBoxStyle.DropDownList };
        protected Label textLabel = new Label { Bounds = new Rectangle(12, 12, 436, 40) };
        private string fileName;

        protected InstallerPanel(string text, string fileName)
        {
            this.fileName = fileName;
            textLabel.Text = text;
            Controls.AddRange(new Control[] { textLabel, meshComboBox });
        }

        // The meshes of the session's server, by name, once the wizard opens.
        public override void Start()
        {
            MeshSwarmServer server = Wizard.Server;
            if (server == null || meshComboBox.Items.Count > 0) return;
            foreach (MeshSwarmServer.MeshSummaryInfo m in server.Meshs ?? new MeshSwarmServer.MeshSummaryInfo[0])
            {
                PolicyInfoBlock p = server.PolicyBlocks[MeshUtils.BytesToHex(m.meshid)] as PolicyInfoBlock;
                if (p != null) meshComboBox.Items.Add(new MeshUtils.DropDownItem(m.name, 0, p));
            }
            if (meshComboBox.Items.Count > 0) meshComboBox.SelectedIndex = 0;
        }

        public override bool Finish()
        {
            if (meshComboBox.SelectedItem == null) return Refuse("Choose a mesh.");
            return Save((PolicyInfoBlock)((MeshUtils.DropDownItem)meshComboBox.SelectedItem).Tag);
        }

        protected bool Save(PolicyInfoBlock policy)
        {
            MeshServiceInfo service = (Wizard.Server == null) ? null : Wizard.Server.ServiceInfo;
            if (service == null || policy.Certificate == null) return Refuse("The mesh server session or the mesh's certificate is missing.");
            using (SaveFileDialog dialog = new SaveFileDialog { FileName = fileName, Filter = "Agent installers (*.install)|*.install|All files (*.*)|*.*" })
            {
                if (dialog.ShowDialog(this) != DialogResult.OK) return false;
                StringBuilder s = new StringBuilder();
                s.AppendLine("MeshName=" + policy.Name).AppendLine("MeshId=" + policy.PolicyIdHex).AppendLine("Server=" + service.Host + ":" + service.Port);
                s.AppendLine("ServerKeyHash=" + service.Hash).AppendLine("PolicyCertificate=" + Convert.ToBase64String(policy.Certificate.GetRawCertData()));
                try { File.WriteAllText(dialog.FileName, s.ToString()); }
                catch (Exception e) { return Refuse(e.Message); }
                return true;
            }
        }
    }

    // An installer for a mesh that the user chooses.
    public class InstallerSelectPanel1 : InstallerPanel
    {
        public InstallerSelectPanel1() : base("The installer lets an agent join the mesh chosen here.", "meshagent.install") { }
    }

    // The installer of this computer's own agent, for a mesh that the user chooses; saved as the
    // local agent's file.
    public class LocalInstallerPanel1 : InstallerPanel
    {
        public LocalInstallerPanel1() : base("This computer's agent joins the mesh chosen here, with the installer saved for it.", "localagent.install") { }
    }

    // The installer of a given mesh.
    public class NormalInstallerPanel1 : InstallerPanel
    {
        public NormalInstallerPanel1(PolicyInfoBlock policy) : base("The installer lets an agent join the mesh " + policy.Name + ".", "meshagent.install")
        {
            meshComboBox.Items.Add(new MeshUtils.DropDownItem(policy.Name, 0, policy));
            meshComboBox.SelectedIndex = 0;
            meshComboBox.Enabled = false;
        }
    }
}
