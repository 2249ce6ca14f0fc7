// Stand-in for the outside library's typed CIM class AMT_BootCapabilities: the members called.
using Intel.Manageability.WSManagement;

namespace Intel.Manageability.Cim.Typed
{
    public class AMT_BootCapabilities : CimBase
    {
        public AMT_BootCapabilities(WsManClient client) : base(client) { }
        public bool ForceDiagnosticBootExist { get { return Exist("ForceDiagnosticBoot"); } }
        public bool ForceDiagnosticBoot { get { return GetString("ForceDiagnosticBoot") == "true"; } set { Set("ForceDiagnosticBoot", value); } }
    }
}
