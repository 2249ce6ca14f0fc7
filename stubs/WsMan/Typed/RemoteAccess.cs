// Stand-in for the outside library's typed CIM classes of remote access (the management presence
// servers that the firmware connects out to, their credentials and the rules that start a
// connection): the members called.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Linq;
using Intel.Manageability.WSManagement;

namespace Intel.Manageability.Cim.Typed
{
    public class AMT_RemoteAccessService : CimBase
    {
        public AMT_RemoteAccessService(WsManClient client) : base(client) { }

        // AccessInfoFormat: 3 IPv4, 4 IPv6, 201 FQDN; AuthMethod: 1 mutual TLS with MpsCertificate, 2 user name and password.
        public uint AddMpServer(string AccessInfo, ushort InfoFormat, ushort Port, uint AuthMethod, CimReference MpsCertificate, string Username, string Password, string CN, out CimReference MpServer)
        {
            Dictionary<string, List<string>> o = new Dictionary<string, List<string>>();
            uint r = Invoke("AddMpServer", o, "AccessInfo", AccessInfo, "InfoFormat", InfoFormat, "Port", Port, "AuthMethod", AuthMethod, "MpsCertificate", MpsCertificate, "Username", Username, "Password", Password, "CN", CN);
            MpServer = o.ContainsKey("MpServer") ? CimReference.FromXml(XElement.Parse(o["MpServer"][0])) : null;
            return r;
        }

        public uint AddRemoteAccessPolicyRule(ushort Trigger, uint TunnelLifeTime, byte[] ExtendedData, CimReference[] MpServer, out CimReference PolicyRule)
        {
            Dictionary<string, List<string>> o = new Dictionary<string, List<string>>();
            uint r = Invoke("AddRemoteAccessPolicyRule", o, "Trigger", Trigger, "TunnelLifeTime", TunnelLifeTime, "ExtendedData", ExtendedData, "MpServer", MpServer);
            PolicyRule = o.ContainsKey("PolicyRule") ? CimReference.FromXml(XElement.Parse(o["PolicyRule"][0])) : null;
            return r;
        }

        public uint CloseRemoteAccessConnection() { return Invoke("CloseRemoteAccessConnection", null); }
    }

    public class AMT_ManagementPresenceRemoteSAP : CimBase
    {
        public AMT_ManagementPresenceRemoteSAP(WsManClient client) : base(client) { }
        public string Name { get { return GetString("Name"); } }
        public string AccessInfo { get { return GetString("AccessInfo"); } set { Set("AccessInfo", value); } }
        public ushort InfoFormat { get { return Get<ushort>("InfoFormat"); } set { Set("InfoFormat", value); } }
        public ushort Port { get { return Get<ushort>("Port"); } set { Set("Port", value); } }
        public bool CNExist { get { return Exist("CN"); } }
        public string CN { get { return GetString("CN"); } set { Set("CN", value); } }
    }

    public class AMT_MPSUsernamePassword : CimBase
    {
        public AMT_MPSUsernamePassword(WsManClient client) : base(client) { }
        public bool RemoteIDExist { get { return Exist("RemoteID"); } }
        public string RemoteID { get { return GetString("RemoteID"); } set { Set("RemoteID", value); } }
        public bool SecretExist { get { return Exist("Secret"); } }
        public string Secret { get { return GetString("Secret"); } set { Set("Secret", value); } }
    }

    public class AMT_PublicKeyCertificate : CimBase
    {
        public AMT_PublicKeyCertificate(WsManClient client) : base(client) { }
        public static Collection<AMT_PublicKeyCertificate> Enumerate(WsManClient client) { return Enumerate(client, c => new AMT_PublicKeyCertificate(c)); }
        public string InstanceID { get { return GetString("InstanceID"); } }
    }

    // Joins a server (ElementProvidingContext) to its credentials (ElementInContext).
    public class AMT_RemoteAccessCredentialContext : CimBase
    {
        public AMT_RemoteAccessCredentialContext(WsManClient client) : base(client) { }
        public static Collection<AMT_RemoteAccessCredentialContext> Enumerate(WsManClient client) { return Enumerate(client, c => new AMT_RemoteAccessCredentialContext(c)); }
        public CimReference ElementProvidingContext { get { return GetReference("ElementProvidingContext"); } set { Set("ElementProvidingContext", value); } }
        public CimReference ElementInContext { get { return GetReference("ElementInContext"); } set { Set("ElementInContext", value); } }
    }

    // Trigger: 0 user initiated, 1 alert, 2 periodic (ExtendedData then holds the period).
    public class AMT_RemoteAccessPolicyRule : CimBase
    {
        public AMT_RemoteAccessPolicyRule(WsManClient client) : base(client) { }
        public ushort Trigger { get { return Get<ushort>("Trigger"); } }
        public uint TunnelLifeTime { get { return Get<uint>("TunnelLifeTime"); } }
        public bool ExtendedDataExist { get { return Exist("ExtendedData"); } }
        public byte[] ExtendedData { get { return GetBytes("ExtendedData"); } }
    }

    // Joins a rule (PolicySet) to one server that it may connect to (ManagedElement).
    public class AMT_RemoteAccessPolicyAppliesToMPS : CimBase
    {
        public AMT_RemoteAccessPolicyAppliesToMPS(WsManClient client) : base(client) { }
        public static Collection<AMT_RemoteAccessPolicyAppliesToMPS> Enumerate(WsManClient client) { return Enumerate(client, c => new AMT_RemoteAccessPolicyAppliesToMPS(c)); }
        public CimReference PolicySet { get { return GetReference("PolicySet"); } }
        public CimReference ManagedElement { get { return GetReference("ManagedElement"); } }
    }

    // EnabledState: 32768 + 1 when connections may be started from the BIOS, + 2 from the operating system.
    public class AMT_UserInitiatedConnectionService : CimBase
    {
        public AMT_UserInitiatedConnectionService(WsManClient client) : base(client) { }
        public static Collection<AMT_UserInitiatedConnectionService> Enumerate(WsManClient client) { return Enumerate(client, c => new AMT_UserInitiatedConnectionService(c)); }
        public ushort EnabledState { get { return Get<ushort>("EnabledState"); } }

        public uint RequestStateChange(ushort RequestedState, string TimeoutPeriod, out CimReference Job)
        {
            Job = null;
            return Invoke("RequestStateChange", null, "RequestedState", RequestedState, "TimeoutPeriod", TimeoutPeriod);
        }
    }
}
