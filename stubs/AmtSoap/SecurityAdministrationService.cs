// Stand-in for the generated SOAP client proxy of the management firmware's security
// administration service: the calls that ManageabilityStack makes (stubs/AmtDevice answers them).
using System.Web.Services;
using System.Web.Services.Protocols;

namespace ManageabilityStack
{
    [WebServiceBinding(Name = "SecurityAdministrationSoap", Namespace = Ns)]
    public class SecurityAdministrationService : SoapHttpClientProtocol
    {
        public const string Ns = "urn:amt-device:SecurityAdministration";

        private object[] Call(string method, params object[] args) { return Invoke(method, args); }

        [SoapDocumentMethod(Ns + "/EnumerateUserAclEntries", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public uint EnumerateUserAclEntries(out uint[] Handles) { object[] r = Call("EnumerateUserAclEntries"); Handles = (uint[])r[1] ?? new uint[0]; return (uint)r[0]; }

        // The firmware never gives a password back.
        [SoapDocumentMethod(Ns + "/GetUserAclEntry", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public uint GetUserAclEntry(uint Handle, out string Username, out uint[] Realms)
        {
            object[] r = Call("GetUserAclEntry", Handle);
            // A missing realm list becomes an empty array here, where a generated proxy would
            // return null.
            Username = (string)r[1]; Realms = (uint[])r[2] ?? new uint[0];
            return (uint)r[0];
        }

        [SoapDocumentMethod(Ns + "/AddUserAclEntry", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public uint AddUserAclEntry(string Username, string Password, uint[] Realms, out uint Handle)
        {
            object[] r = Call("AddUserAclEntry", Username, Password, Realms);
            Handle = (uint)r[1];
            return (uint)r[0];
        }

        [SoapDocumentMethod(Ns + "/RemoveUserAclEntry", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public uint RemoveUserAclEntry(uint Handle) { return (uint)Call("RemoveUserAclEntry", Handle)[0]; }

        [SoapDocumentMethod(Ns + "/GetEnabledInterfaces", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public uint GetEnabledInterfaces(out bool SerialOverLAN, out bool IdeRedirection)
        {
            object[] r = Call("GetEnabledInterfaces");
            SerialOverLAN = (bool)r[1]; IdeRedirection = (bool)r[2];
            return (uint)r[0];
        }

        [SoapDocumentMethod(Ns + "/SetEnabledInterfaces", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public uint SetEnabledInterfaces(bool SerialOverLAN, bool IdeRedirection) { return (uint)Call("SetEnabledInterfaces", SerialOverLAN, IdeRedirection)[0]; }

        [SoapDocumentMethod(Ns + "/SetAdminAclEntry", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public uint SetAdminAclEntry(string Username, string Password) { return (uint)Call("SetAdminAclEntry", Username, Password)[0]; }

        [SoapDocumentMethod(Ns + "/CommitChanges", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public uint CommitChanges() { return (uint)Call("CommitChanges")[0]; }
    }
}
