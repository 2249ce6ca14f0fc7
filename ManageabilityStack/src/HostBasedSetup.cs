// Setup of this computer's own management firmware from the host, through the local engine
// (HeciWrapper): whether it is possible, the setup, the control modes, and unprovisioning.
using System;
using System.Threading;

namespace ManageabilityStack
{
    public static class HostBasedSetup
    {
        public delegate void IsHostBasedSetupPossibleAsyncCallback(bool possible);

        static readonly string[] ControlModes = { "None", "Client Control Mode", "Admin Control Mode" };

        // Host-based setup needs firmware 6.0 or later that is not set up yet.
        public static bool IsHostBasedSetupPossible()
        {
            using (HeciWrapper engine = new HeciWrapper())
                return engine.MeInfo != null && engine.GetVersion() >= 6 && engine.MeInfo.GetProvisioningState() == HeciMeInfo.ProvisioningStateEnum.PreProvisioning;
        }

        // The host may unprovision firmware that it set up: set up, in client control mode. Answers on another thread.
        public static void IsHostBasedUnprovisionPossibleAsync(IsHostBasedSetupPossibleAsyncCallback callback)
        {
            new Thread(delegate ()
            {
                byte current; byte[] allowed;
                using (HeciWrapper engine = new HeciWrapper())
                    callback(engine.MeInfo != null && engine.MeInfo.GetProvisioningState() == HeciMeInfo.ProvisioningStateEnum.PostProvisioning && GetCurrentControlModes(out current, out allowed, engine) == AmtCallStatus.SUCCESS && current == 1);
            }) { IsBackground = true }.Start();
        }

        // The current control mode (0 none, 1 client, 2 admin) and the modes allowed.
        public static AmtCallStatus GetCurrentControlModes(out byte current, out byte[] allowed, HeciWrapper engine)
        {
            string mode = engine.Get("ControlMode"), modes = engine.Get("AllowedControlModes");
            current = 0; allowed = null;
            if (mode == null || modes == null) return AmtCallStatus.UNSUPPORTED;
            current = byte.Parse(mode);
            allowed = Array.ConvertAll(modes.Split(','), byte.Parse);
            return AmtCallStatus.SUCCESS;
        }

        public static string GetControlModeString(byte mode) { return (mode < ControlModes.Length) ? ControlModes[mode] : mode.ToString(); }

        public static string GetControlModesString(byte[] modes) { return string.Join(", ", Array.ConvertAll(modes, GetControlModeString)); }

        // Sets the firmware up from the host, in client control mode, with this admin password.
        public static HeciWrapper.AMTSTATUS SetupMEI(HeciWrapper engine, string password)
        {
            string value;
            return engine.Call("setup " + password, out value);
        }

        public static HeciWrapper.AMTSTATUS UnProvisionMEI(HeciWrapper engine)
        {
            string value;
            return engine.Call("unprovision", out value);
        }
    }
}
