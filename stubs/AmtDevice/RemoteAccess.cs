// Stand-in for a management firmware: remote access, the management presence servers that it
// connects out to and the rules that start a connection, held as CIM instances (a server, its
// credentials and the context that joins them; a rule and one link to each of its servers) and
// read by SOAP too. It makes no outside connection.
using System.Linq;
using System.Xml.Linq;
using ManageabilityStack;

namespace AmtDeviceStandIn
{
    public class RemoteAccessHandler
    {
        private WsManService wsman;
        const string Server = "AMT_ManagementPresenceRemoteSAP", Context = "AMT_RemoteAccessCredentialContext", Password = "AMT_MPSUsernamePassword", Certificate = "AMT_PublicKeyCertificate";

        public RemoteAccessHandler(WsManService wsman)
        {
            this.wsman = wsman;
            // A trusted certificate for mutual authentication with a server.
            wsman.Add(Certificate).Set("ElementName", "Management server certificate");
            CimInstance userInitiated = wsman.Add("AMT_UserInitiatedConnectionService").Set("EnabledState", 32771);
            wsman.AddMethod("AMT_UserInitiatedConnectionService", "RequestStateChange", delegate (CimInstance input, CimInstance output)
            {
                ushort s = ushort.Parse(input["RequestedState", 0]);
                if (s < 32768 || s > 32771) return 1;
                userInitiated.Set("EnabledState", s);
                return 0;
            });
            wsman.AddMethod("AMT_RemoteAccessService", "AddMpServer", delegate (CimInstance input, CimInstance output)
            {
                CimInstance server = AddServer(input["AccessInfo", 0], input["InfoFormat", 0], input["Port", 0], input["CN", 0], (input["AuthMethod", 0] == "2") ? input["Username", 0] : null, input["Password", 0], input["MpsCertificate", 0]);
                if (server == null) return 1;
                output.Set("MpServer", WsManService.ReferenceText(Server, server));
                return 0;
            });
            wsman.AddMethod("AMT_RemoteAccessService", "AddRemoteAccessPolicyRule", delegate (CimInstance input, CimInstance output)
            {
                CimInstance rule = wsman.Add("AMT_RemoteAccessPolicyRule").Set("Trigger", input["Trigger", 0]).Set("TunnelLifeTime", input["TunnelLifeTime", 0]);
                if (input.ContainsKey("ExtendedData")) rule.Set("ExtendedData", input["ExtendedData", 0]);
                foreach (string server in input.ContainsKey("MpServer") ? input["MpServer"] : new System.Collections.Generic.List<string>()) wsman.Add("AMT_RemoteAccessPolicyAppliesToMPS").Set("PolicySet", WsManService.ReferenceText("AMT_RemoteAccessPolicyRule", rule)).Set("ManagedElement", server);
                output.Set("PolicyRule", WsManService.ReferenceText("AMT_RemoteAccessPolicyRule", rule));
                return 0;
            });
            // Closing a connection does nothing in this stub and always reports success, since no
            // connection to a server is ever opened; the firmware's method ends an open
            // connection.
            wsman.AddMethod("AMT_RemoteAccessService", "CloseRemoteAccessConnection", delegate (CimInstance input, CimInstance output) { return 0; });
        }

        // A server with a user name and password, or with the certificate that a reference names;
        // null when neither is given.
        private CimInstance AddServer(string accessInfo, string infoFormat, string port, string cn, string user, string secret, string certificate)
        {
            lock (wsman)
            {
                if (user == null && (certificate == null || !wsman.Instances(Certificate).Contains(wsman.Resolve(certificate)))) return null;
                CimInstance server = wsman.Add(Server).Set("AccessInfo", accessInfo).Set("InfoFormat", infoFormat).Set("Port", port);
                server.Set("Name", server["InstanceID", 0]);
                if (cn != null) server.Set("CN", cn);
                if (user != null) certificate = WsManService.ReferenceText(Password, wsman.Add(Password).Set("RemoteID", user).Set("Secret", secret ?? ""));
                wsman.Add(Context).Set("ElementProvidingContext", WsManService.ReferenceText(Server, server)).Set("ElementInContext", certificate);
                return server;
            }
        }

        private CimInstance Credentials(CimInstance server)
        {
            CimInstance context = wsman.Instances(Context).First(c => c["ElementProvidingContext", 0] == WsManService.ReferenceText(Server, server));
            return wsman.Resolve(context["ElementInContext", 0]);
        }

        public uint EnumerateMpServers(out uint[] Handles) { lock (wsman) Handles = wsman.Instances(Server).Select(WsManService.Handle).ToArray(); return 0; }

        public uint GetMpServer(uint Handle, out MpsAddressType Address, out ushort Port, out AuthType Authentication)
        {
            Address = null; Port = 0; Authentication = null;
            lock (wsman)
            {
                CimInstance server = wsman.ByHandle(Server, Handle);
                if (server == null) return 1;
                string info = server["AccessInfo", 0];
                Address = new MpsAddressType { Item = (server["InfoFormat", 0] == "201") ? (object)info : new IpAddressType { CN = server["CN", 0], Ip = new NodeAddressType { Item = info, ItemElementName = (server["InfoFormat", 0] == "4") ? EventItemChoiceType.IPv6Address : EventItemChoiceType.IPv4Address } } };
                Port = ushort.Parse(server["Port", 0]);
                CimInstance c = Credentials(server);
                Authentication = new AuthType { Item = c.ContainsKey("RemoteID") ? (object)new UserNamePwdType { UserName = c["RemoteID", 0], Password = c["Secret", 0] } : new MutualAuthType { TlsCertHandle = WsManService.Handle(c) } };
            }
            return 0;
        }

        public uint AddMpServer(MpsAddressType Address, ushort Port, AuthType Authentication, out uint Handle)
        {
            IpAddressType ip = Address.Item as IpAddressType;
            UserNamePwdType user = Authentication.Item as UserNamePwdType;
            MutualAuthType mutual = Authentication.Item as MutualAuthType;
            CimInstance certificate = (mutual == null) ? null : wsman.ByHandle(Certificate, mutual.TlsCertHandle);
            CimInstance server = AddServer((ip == null) ? (string)Address.Item : ip.Ip.Item, (ip == null) ? "201" : (ip.Ip.ItemElementName == EventItemChoiceType.IPv6Address) ? "4" : "3", Port.ToString(), (ip == null) ? null : ip.CN,
                (user == null) ? null : user.UserName, (user == null) ? null : user.Password, (certificate == null) ? null : WsManService.ReferenceText(Certificate, certificate));
            Handle = (server == null) ? 0 : WsManService.Handle(server);
            return (server == null) ? 1u : 0u;
        }

        public uint RemoveMpServer(uint Handle)
        {
            CimInstance server = wsman.ByHandle(Server, Handle);
            if (server == null) return 1;
            wsman.Handle(new XElement("Delete", WsManService.Reference(Server, server)));
            return 0;
        }
    }
}
