// Stand-in for the outside library's typed CIM class CIM_PowerManagementService: the members called.
using Intel.Manageability.WSManagement;

namespace Intel.Manageability.Cim.Typed
{
    public class CIM_PowerManagementService : CimBase
    {
        public CIM_PowerManagementService(WsManClient client) : base(client) { }
        public uint RequestPowerStateChange(ushort PowerState) { return Invoke("RequestPowerStateChange", null, "PowerState", PowerState); }
    }
}
