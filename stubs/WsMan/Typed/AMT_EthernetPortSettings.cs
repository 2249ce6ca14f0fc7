// Stand-in for the outside library's typed CIM class AMT_EthernetPortSettings: the members called.
using System.Collections.ObjectModel;
using Intel.Manageability.WSManagement;

namespace Intel.Manageability.Cim.Typed
{
    public class AMT_EthernetPortSettings : CimBase
    {
        public AMT_EthernetPortSettings(WsManClient client) : base(client) { }
        public static Collection<AMT_EthernetPortSettings> Enumerate(WsManClient client) { return Enumerate(client, c => new AMT_EthernetPortSettings(c)); }

        public bool IPAddressExist { get { return Exist("IPAddress"); } }
        public string IPAddress { get { return GetString("IPAddress"); } set { Set("IPAddress", value); } }
        public void RemoveIPAddress() { Remove("IPAddress"); }
        public bool SubnetMaskExist { get { return Exist("SubnetMask"); } }
        public string SubnetMask { get { return GetString("SubnetMask"); } set { Set("SubnetMask", value); } }
        public void RemoveSubnetMask() { Remove("SubnetMask"); }
        public bool DefaultGatewayExist { get { return Exist("DefaultGateway"); } }
        public string DefaultGateway { get { return GetString("DefaultGateway"); } set { Set("DefaultGateway", value); } }
        public void RemoveDefaultGateway() { Remove("DefaultGateway"); }
        public bool PrimaryDNSExist { get { return Exist("PrimaryDNS"); } }
        public string PrimaryDNS { get { return GetString("PrimaryDNS"); } set { Set("PrimaryDNS", value); } }
        public void RemovePrimaryDNS() { Remove("PrimaryDNS"); }
        public bool SecondaryDNSExist { get { return Exist("SecondaryDNS"); } }
        public string SecondaryDNS { get { return GetString("SecondaryDNS"); } set { Set("SecondaryDNS", value); } }
        public void RemoveSecondaryDNS() { Remove("SecondaryDNS"); }
        public bool MACAddressExist { get { return Exist("MACAddress"); } }
        public string MACAddress { get { return GetString("MACAddress"); } }
        public bool DHCPEnabled { get { return GetBool("DHCPEnabled"); } set { Set("DHCPEnabled", value); } }
        public bool SharedStaticIpExist { get { return Exist("SharedStaticIp"); } }
        public bool SharedStaticIp { get { return GetBool("SharedStaticIp"); } }
        public bool SharedDynamicIPExist { get { return Exist("SharedDynamicIP"); } }
        public bool SharedDynamicIP { get { return GetBool("SharedDynamicIP"); } }
        public bool IpSyncEnabledExist { get { return Exist("IpSyncEnabled"); } }
        public bool IpSyncEnabled { set { Set("IpSyncEnabled", value); } }
    }
}
