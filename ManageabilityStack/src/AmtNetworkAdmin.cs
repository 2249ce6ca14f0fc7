namespace ManageabilityStack
{
    /// <summary>
    /// The firmware's network settings: the TCP/IP parameters and domain name of firmware before
    /// 2.5, and its wired interface (AmtNetworkAdminInterface, handle 0).
    /// </summary>
    public class AmtNetworkAdmin
    {
        // The modes as the firmware numbers them.
        public enum DhcpMode { DhcpModeDisabled = 1, DhcpModeEnabled = 2 }

        private NetworkAdministrationService service;
        public AmtNetworkAdminInterface Wired { get; private set; }

        public AmtNetworkAdmin(AmtSystem system, NetworkAdministrationService service)
        {
            this.service = system.Service(service);
            Wired = new AmtNetworkAdminInterface(system, this.service, this, 0);
        }

        public AmtCallStatus GetTcpIpParameters(out DhcpMode mode, out StaticIPv4ParametersType parameters)
        {
            uint m;
            AmtCallStatus status = (AmtCallStatus)service.GetTcpIpParameters(out m, out parameters);
            mode = (DhcpMode)m;
            return status;
        }

        public string GetDomainName()
        {
            string name;
            return ((AmtCallStatus)service.GetDomainName(out name) == AmtCallStatus.SUCCESS) ? name : null;
        }
    }
}
