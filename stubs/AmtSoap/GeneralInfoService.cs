// Stand-in for the generated SOAP client proxy of the management firmware's general information
// service: the calls that ManageabilityStack makes, as document/literal SOAP over HTTP to the
// service's address on the device (stubs/AmtDevice answers them).
using System.Web.Services;
using System.Web.Services.Protocols;

namespace ManageabilityStack
{
    [WebServiceBinding(Name = "GeneralInfoSoap", Namespace = Ns)]
    public class GeneralInfoService : SoapHttpClientProtocol
    {
        public const string Ns = "urn:amt-device:GeneralInfo";

        [SoapDocumentMethod(Ns + "/GetCoreVersion", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public uint GetCoreVersion(out string Version)
        {
            object[] r = Invoke("GetCoreVersion", new object[0]);
            Version = (string)r[1];
            return (uint)r[0];
        }
    }
}
