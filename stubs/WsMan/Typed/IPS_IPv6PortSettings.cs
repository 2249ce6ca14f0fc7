// Stand-in for the outside library's typed CIM class IPS_IPv6PortSettings: the members called.
using Intel.Manageability.WSManagement;

namespace Intel.Manageability.Cim.Typed
{
    public class IPS_IPv6PortSettings : CimBase
    {
        public IPS_IPv6PortSettings(WsManClient client) : base(client) { }
        public bool InstanceIDExist { get { return Exist("InstanceID"); } }
        public string InstanceID { get { return GetString("InstanceID"); } }
        // Each entry "address,type,state".
        public bool CurrentAddressInfoExist { get { return Exist("CurrentAddressInfo"); } }
        public string[] CurrentAddressInfo { get { return GetStrings("CurrentAddressInfo"); } }
        public bool InterfaceIDTypeExist { get { return Exist("InterfaceIDType"); } }
        public uint InterfaceIDType { get { return Get<uint>("InterfaceIDType"); } }
        public bool ManualInterfaceIDExist { get { return Exist("ManualInterfaceID"); } }
        public string ManualInterfaceID { get { return GetString("ManualInterfaceID"); } }
        public bool IPv6AddressExist { get { return Exist("IPv6Address"); } }
        public string IPv6Address { get { return GetString("IPv6Address"); } }
        public bool CurrentPrimaryDNSExist { get { return Exist("CurrentPrimaryDNS"); } }
        public string CurrentPrimaryDNS { get { return GetString("CurrentPrimaryDNS"); } }
        public bool PrimaryDNSExist { get { return Exist("PrimaryDNS"); } }
        public string PrimaryDNS { get { return GetString("PrimaryDNS"); } }
        public bool CurrentSecondaryDNSExist { get { return Exist("CurrentSecondaryDNS"); } }
        public string CurrentSecondaryDNS { get { return GetString("CurrentSecondaryDNS"); } }
        public bool SecondaryDNSExist { get { return Exist("SecondaryDNS"); } }
        public string SecondaryDNS { get { return GetString("SecondaryDNS"); } }
        public bool CurrentDefaultRouterExist { get { return Exist("CurrentDefaultRouter"); } }
        public string CurrentDefaultRouter { get { return GetString("CurrentDefaultRouter"); } }
        public bool DefaultRouterExist { get { return Exist("DefaultRouter"); } }
        public string DefaultRouter { get { return GetString("DefaultRouter"); } }
    }
}
