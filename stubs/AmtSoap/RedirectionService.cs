// Stand-in for the generated SOAP client proxy of the management firmware's redirection service
// and its data types: the calls that ManageabilityStack makes (stubs/AmtDevice answers them).
using System.Web.Services;
using System.Web.Services.Protocols;

namespace IAMT
{
    [WebServiceBinding(Name = "RedirectionSoap", Namespace = Ns)]
    public class RedirectionService : SoapHttpClientProtocol
    {
        public const string Ns = "urn:amt-device:Redirection";

        [SoapDocumentMethod(Ns + "/GetIderSessionLog", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public uint GetIderSessionLog(out IderSessionLogEntryType[] LogData)
        {
            object[] r = Invoke("GetIderSessionLog", new object[0]);
            LogData = (IderSessionLogEntryType[])r[1] ?? new IderSessionLogEntryType[0];
            return (uint)r[0];
        }

        [SoapDocumentMethod(Ns + "/GetRedirectionListenerState", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public uint GetRedirectionListenerState(out bool Enabled) { object[] r = Invoke("GetRedirectionListenerState", new object[0]); Enabled = (bool)r[1]; return (uint)r[0]; }

        [SoapDocumentMethod(Ns + "/SetRedirectionListenerState", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public uint SetRedirectionListenerState(bool Enabled) { return (uint)Invoke("SetRedirectionListenerState", new object[] { Enabled })[0]; }
    }

    // One storage redirection session: the console's IPv4 address (as IPAddress.Address holds it),
    // its port, and the firmware clock when it began.
    public class IderSessionLogEntryType { public long ConsoleAddress; public ushort Port; public uint TimeStamp; }
    public class GenInfoIderSessionLogEntryType { public long ConsoleAddress; public ushort Port; public uint TimeStamp; }
}
