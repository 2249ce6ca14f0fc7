using System;
using System.Windows.Forms;
using ManageabilityStack;
using MeshInterface;

namespace MeshCommon.Wizard
{
    /// <summary>
    /// Host-based setup of this computer's own firmware through the local engine's driver: the
    /// user gives the new administrator password, the engine is set up in client control mode,
    /// and the caller is told the result and the password.
    /// </summary>
    public class HostBasedProvisioningPanel : PasswordPanel
    {
        public delegate void OnSetupCompletedHandler(HostBasedProvisioningPanel sender, AmtCallStatus status, string password);

        private OnSetupCompletedHandler completed;

        // The local agent (meshControl) goes on reporting this computer as before.
        public static void PerformSetup(Form owner, OnSetupCompletedHandler completed, MeshControl meshControl)
        {
            HostBasedProvisioningPanel panel = new HostBasedProvisioningPanel { completed = completed };
            using (MeshWizardForm wizard = new MeshWizardForm(panel) { Text = "Set up this computer" }) wizard.ShowDialog(owner);
        }

        public HostBasedProvisioningPanel() : base("This computer's management firmware is set up for remote management with this administrator password") { }

        public override bool Finish()
        {
            string password = NewPassword();
            if (password == null) return false;
            HeciWrapper.AMTSTATUS status;
            using (HeciWrapper engine = new HeciWrapper()) status = HostBasedSetup.SetupMEI(engine, password);
            if (status != HeciWrapper.AMTSTATUS.AMT_STATUS_SUCCESS) Refuse("The management engine refused the setup (" + status + ").");
            completed(this, (status == HeciWrapper.AMTSTATUS.AMT_STATUS_SUCCESS) ? AmtCallStatus.SUCCESS : AmtCallStatus.NOT_PERMITTED, password);
            return true;
        }
    }
}
