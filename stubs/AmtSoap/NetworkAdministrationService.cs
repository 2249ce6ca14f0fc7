// Stand-in for the generated SOAP client proxy of the management firmware's network
// administration service and its data types: the calls that ManageabilityStack makes
// (stubs/AmtDevice answers them). IPv4 addresses are uints whose high byte is the first number.
using System.Web.Services;
using System.Web.Services.Protocols;

namespace ManageabilityStack
{
    [WebServiceBinding(Name = "NetworkAdministrationSoap", Namespace = Ns)]
    public class NetworkAdministrationService : SoapHttpClientProtocol
    {
        public const string Ns = "urn:amt-device:NetworkAdministration";

        public NetworkAdministrationService() { }
        public NetworkAdministrationService(string userAgent) { UserAgent = userAgent; }

        private object[] Call(string method, params object[] args) { return Invoke(method, args); }

        [SoapDocumentMethod(Ns + "/GetDomainName", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public uint GetDomainName(out string DomainName) { object[] r = Call("GetDomainName"); DomainName = (string)r[1]; return (uint)r[0]; }

        // DhcpMode: 1 static, 2 DHCP.
        [SoapDocumentMethod(Ns + "/GetTcpIpParameters", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public uint GetTcpIpParameters(out uint DhcpMode, out StaticIPv4ParametersType StaticIPv4Parameters)
        {
            object[] r = Call("GetTcpIpParameters");
            DhcpMode = (uint)r[1]; StaticIPv4Parameters = (StaticIPv4ParametersType)r[2];
            return (uint)r[0];
        }

        [SoapDocumentMethod(Ns + "/SetTcpIpParameters", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public uint SetTcpIpParameters(uint DhcpMode, StaticIPv4ParametersType StaticIPv4Parameters) { return (uint)Call("SetTcpIpParameters", DhcpMode, StaticIPv4Parameters)[0]; }

        [SoapDocumentMethod(Ns + "/GetInterfaceSettings", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public uint GetInterfaceSettings(uint InterfaceHandle, out InterfaceDescriptorGetType InterfaceDescriptor)
        {
            object[] r = Call("GetInterfaceSettings", InterfaceHandle);
            InterfaceDescriptor = (InterfaceDescriptorGetType)r[1];
            return (uint)r[0];
        }

        [SoapDocumentMethod(Ns + "/SetInterfaceSettings", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public uint SetInterfaceSettings(uint InterfaceHandle, InterfaceDescriptorSetType InterfaceDescriptor) { return (uint)Call("SetInterfaceSettings", InterfaceHandle, InterfaceDescriptor)[0]; }

        [SoapDocumentMethod(Ns + "/GetVlanParameters", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public uint GetVlanParameters(uint InterfaceHandle, bool Wired, out bool VLanMode, out ushort VLanTag)
        {
            object[] r = Call("GetVlanParameters", InterfaceHandle, Wired);
            VLanMode = (bool)r[1]; VLanTag = (ushort)r[2];
            return (uint)r[0];
        }

        [SoapDocumentMethod(Ns + "/SetVlanParameters", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public uint SetVlanParameters(uint InterfaceHandle, bool Wired, bool VLanMode, ushort VLanTag) { return (uint)Call("SetVlanParameters", InterfaceHandle, Wired, VLanMode, VLanTag)[0]; }

        [SoapDocumentMethod(Ns + "/Get8021XWiredProfile", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public uint Get8021XWiredProfile(uint InterfaceHandle, out XProfileType XProfile) { object[] r = Call("Get8021XWiredProfile", InterfaceHandle); XProfile = (XProfileType)r[1]; return (uint)r[0]; }

        [SoapDocumentMethod(Ns + "/Set8021XWiredProfile", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public uint Set8021XWiredProfile(uint InterfaceHandle, XProfileType XProfile) { return (uint)Call("Set8021XWiredProfile", InterfaceHandle, XProfile)[0]; }
    }

    public class IPv4ParametersType { public uint LocalAddress, SubnetMask, DefaultGatewayAddress, PrimaryDnsAddress, SecondaryDnsAddress; }
    public class StaticIPv4ParametersType : IPv4ParametersType { public string DomainName; }

    public enum InterfaceModeType { SEPARATE_MAC_ADDRESS, SHARED_MAC_ADDRESS }

    public class InterfaceDescriptorGetType
    {
        public string HardwareAddressDescription, MACAddress;
        public InterfaceModeType InterfaceMode;
        public bool DhcpEnabled;
        public IPv4ParametersType IPv4Parameters;
    }

    // A null IPv4Parameters asks for DHCP.
    public class InterfaceDescriptorSetType
    {
        public InterfaceModeType InterfaceMode;
        public IPv4ParametersType IPv4Parameters;
    }

    // An 802.1X profile of a wired interface, opaque to its callers.
    public class XProfileType { }
}
