// Stand-in for the outside library's typed CIM class IPS_SecIOService: the members called.
using Intel.Manageability.WSManagement;

namespace Intel.Manageability.Cim.Typed
{
    public class IPS_SecIOService : CimBase
    {
        public IPS_SecIOService(WsManClient client) : base(client) { }
        public byte DefaultScreen { get { return GetByte("DefaultScreen"); } set { Set("DefaultScreen", value); } }
    }
}
