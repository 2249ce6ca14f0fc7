using System;
using Intel.Manageability.Cim.Typed;

namespace ManageabilityStack
{
    /// <summary>
    /// The firmware's remote desktop (KVM; firmware 6.0 and later, over WS-Management): whether it
    /// is enabled, whether the firmware also serves it on the standard VNC port 5900 (with a
    /// password of its own), and the proxy through which a VNC viewer on this computer reaches
    /// the screen over the redirection port.
    /// </summary>
    public class AmtRemoteDesktop
    {
        private AmtSystem system;
        public KvmRedirectionProxy Proxy;

        public AmtRemoteDesktop(AmtSystem system)
        {
            this.system = system;
            Proxy = new KvmRedirectionProxy(system);
        }

        public bool GetEnabled()
        {
            CIM_KVMRedirectionSAP sap = new CIM_KVMRedirectionSAP(system.WsMan.Client);
            sap.Get();
            return sap.EnabledState == 2;
        }

        public AmtCallStatus SetEnabled(bool enabled) { return (AmtCallStatus)new CIM_KVMRedirectionSAP(system.WsMan.Client).RequestStateChange((ushort)(enabled ? 2 : 3)); }

        public bool GetPort5900Enabled()
        {
            IPS_KVMRedirectionSettingData settings = new IPS_KVMRedirectionSettingData(system.WsMan.Client);
            settings.Get();
            return settings.Is5900PortEnabled;
        }

        // A null password leaves the one set before.
        public void SetPort5900(bool enabled, string password)
        {
            IPS_KVMRedirectionSettingData settings = new IPS_KVMRedirectionSettingData(system.WsMan.Client);
            settings.Get();
            settings.Is5900PortEnabled = enabled;
            if (password != null) settings.RFBPassword = password;
            settings.Put();
        }
    }
}
