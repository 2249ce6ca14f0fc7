// Stand-in for the generated SOAP client proxy of the management firmware's remote access
// administration service and its data types: the calls that ManageabilityStack makes
// (stubs/AmtDevice answers them).
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace ManageabilityStack
{
    [WebServiceBinding(Name = "RemoteAccessAdminSoap", Namespace = Ns)]
    public class RemoteAccessAdminService : SoapHttpClientProtocol
    {
        public const string Ns = "urn:amt-device:RemoteAccessAdmin";

        private object[] Call(string method, params object[] args) { return Invoke(method, args); }

        [SoapDocumentMethod(Ns + "/EnumerateMpServers", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public uint EnumerateMpServers(out uint[] Handles) { object[] r = Call("EnumerateMpServers"); Handles = (uint[])r[1] ?? new uint[0]; return (uint)r[0]; }

        [SoapDocumentMethod(Ns + "/GetMpServer", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public uint GetMpServer(uint Handle, out MpsAddressType Address, out ushort Port, out AuthType Authentication)
        {
            object[] r = Call("GetMpServer", Handle);
            Address = (MpsAddressType)r[1]; Port = (ushort)r[2]; Authentication = (AuthType)r[3];
            return (uint)r[0];
        }

        [SoapDocumentMethod(Ns + "/AddMpServer", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public uint AddMpServer(MpsAddressType Address, ushort Port, AuthType Authentication, out uint Handle)
        {
            object[] r = Call("AddMpServer", Address, Port, Authentication);
            Handle = (uint)r[1];
            return (uint)r[0];
        }

        [SoapDocumentMethod(Ns + "/UpdateMpServer", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public uint UpdateMpServer(uint Handle, MpsAddressType Address, ushort Port, AuthType Authentication) { return (uint)Call("UpdateMpServer", Handle, Address, Port, Authentication)[0]; }

        [SoapDocumentMethod(Ns + "/RemoveMpServer", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public uint RemoveMpServer(uint Handle) { return (uint)Call("RemoveMpServer", Handle)[0]; }

        [SoapDocumentMethod(Ns + "/EnumerateRemoteAccessPolicies", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public uint EnumerateRemoteAccessPolicies(out uint[] Handles) { object[] r = Call("EnumerateRemoteAccessPolicies"); Handles = (uint[])r[1] ?? new uint[0]; return (uint)r[0]; }

        [SoapDocumentMethod(Ns + "/GetRemoteAccessPolicy", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public uint GetRemoteAccessPolicy(uint Handle, out uint TunnelLifeTime, out uint Trigger, out uint[] MpServers, out byte[] ExtendedData)
        {
            object[] r = Call("GetRemoteAccessPolicy", Handle);
            // A missing server list becomes an empty array here, where a generated proxy would
            // return null. ExtendedData keeps its null, as in a generated proxy.
            TunnelLifeTime = (uint)r[1]; Trigger = (uint)r[2]; MpServers = (uint[])r[3] ?? new uint[0]; ExtendedData = (byte[])r[4];
            return (uint)r[0];
        }

        [SoapDocumentMethod(Ns + "/AddRemoteAccessPolicy", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public uint AddRemoteAccessPolicy(uint Trigger, uint TunnelLifeTime, uint[] MpServers, byte[] ExtendedData, out uint Handle)
        {
            object[] r = Call("AddRemoteAccessPolicy", Trigger, TunnelLifeTime, MpServers, ExtendedData);
            Handle = (uint)r[1];
            return (uint)r[0];
        }

        [SoapDocumentMethod(Ns + "/UpdateRemoteAccessPolicy", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public uint UpdateRemoteAccessPolicy(uint Handle, uint TunnelLifeTime, uint[] MpServers, byte[] ExtendedData) { return (uint)Call("UpdateRemoteAccessPolicy", Handle, TunnelLifeTime, MpServers, ExtendedData)[0]; }

        [SoapDocumentMethod(Ns + "/RemoveRemoteAccessPolicy", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public uint RemoveRemoteAccessPolicy(uint Handle) { return (uint)Call("RemoveRemoteAccessPolicy", Handle)[0]; }

        [SoapDocumentMethod(Ns + "/CloseRemoteAccessConnection", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public uint CloseRemoteAccessConnection() { return (uint)Call("CloseRemoteAccessConnection")[0]; }

        // Source 0: connections started from the BIOS, 1: from the operating system.
        [SoapDocumentMethod(Ns + "/EnableUserInitiatedInterface", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public uint EnableUserInitiatedInterface(uint Source, bool Enabled) { return (uint)Call("EnableUserInitiatedInterface", Source, Enabled)[0]; }

        [SoapDocumentMethod(Ns + "/GetUserInitiatedInterfaceConfiguration", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public uint GetUserInitiatedInterfaceConfiguration(uint Source, out bool Enabled) { object[] r = Call("GetUserInitiatedInterfaceConfiguration", Source); Enabled = (bool)r[1]; return (uint)r[0]; }
    }

    // A server's address: its name, or an IP address with the name in its certificate.
    public class MpsAddressType
    {
        [XmlElement("HostName", typeof(string)), XmlElement("IpAddress", typeof(IpAddressType))]
        public object Item;
    }

    public class IpAddressType { public NodeAddressType Ip; public string CN; }

    public class AuthType
    {
        [XmlElement("MutualAuth", typeof(MutualAuthType)), XmlElement("UserNamePwd", typeof(UserNamePwdType))]
        public object Item;
    }

    public class MutualAuthType { public uint TlsCertHandle; }
    public class UserNamePwdType { public string UserName, Password; }
}
