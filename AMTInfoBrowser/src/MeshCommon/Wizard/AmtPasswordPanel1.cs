using System;
using System.Threading;
using System.Windows.Forms;
using ManageabilityStack;

namespace MeshCommon.Wizard
{
    /// <summary>
    /// A new administrator password for a mesh computer's firmware: the firmware is reached with
    /// the admin credentials that the computer has (AskMeshPasswordForm.RaiseToAdmin), through
    /// the mesh server's tunnel when the computer is the server's, the new password is set, and
    /// the computer is connected again with it.
    /// </summary>
    public class AmtPasswordPanel1 : PasswordPanel
    {
        private AmtSystem computer;

        public AmtPasswordPanel1(AmtSystem computer) : base("The new administrator password of " + (computer.FrendlyName ?? computer.HostName)) { this.computer = computer; }

        public override bool Finish()
        {
            string password = NewPassword();
            if (password == null) return false;
            if (!AskMeshPasswordForm.RaiseToAdmin(computer)) return Refuse("The computer's administrator credentials are not known.");
            if (computer.MeshServer != null) MeshTunnelHelper.SetupMeshTunnels(computer, MeshTunnelHelper.MeshTunnelType.Admin);
            if (computer.State != AmtSystemObjState.Connected) { computer.Connect(); Wait(); }
            if (computer.State != AmtSystemObjState.Connected) return Refuse("The computer's firmware could not be reached.");
            AmtCallStatus status = computer.SecurityAdmin.SetAdminAclEntry(computer.Username, password);
            if (status != AmtCallStatus.SUCCESS) return Refuse("The firmware refused the password (" + status + ").");
            computer.Password = password;
            computer.Disconnect();
            computer.Connect();
            return true;
        }

        private void Wait()
        {
            for (int i = 0; i < 600 && computer.State == AmtSystemObjState.Connecting; i++) { Application.DoEvents(); Thread.Sleep(50); }
        }
    }
}
