// Stand-in for the generated SOAP client proxy of the management firmware's remote control
// service: the calls that ManageabilityStack makes (stubs/AmtDevice answers them).
using System.Web.Services;
using System.Web.Services.Protocols;

namespace ManageabilityStack
{
    [WebServiceBinding(Name = "RemoteControlSoap", Namespace = Ns)]
    public class RemoteControlService : SoapHttpClientProtocol
    {
        public const string Ns = "urn:amt-device:RemoteControl";

        [SoapDocumentMethod(Ns + "/GetSystemPowerState", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public uint GetSystemPowerState(out uint SystemPowerState)
        {
            object[] r = Invoke("GetSystemPowerState", new object[0]);
            SystemPowerState = (uint)r[1];
            return (uint)r[0];
        }

        [SoapDocumentMethod(Ns + "/RemoteControl", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public uint RemoteControl(byte Command, uint IanaOemNumber, uint SpecialCommand, uint SpecialCommandParameter, uint BootOptions, uint OEMParameters)
        {
            return (uint)Invoke("RemoteControl", new object[] { Command, IanaOemNumber, SpecialCommand, SpecialCommandParameter, BootOptions, OEMParameters })[0];
        }
    }
}
