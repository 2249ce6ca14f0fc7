// Stand-in for the outside library's typed CIM class IPS_OptInService: the members called.
using Intel.Manageability.WSManagement;

namespace Intel.Manageability.Cim.Typed
{
    public class IPS_OptInService : CimBase
    {
        public IPS_OptInService(WsManClient client) : base(client) { }
        public uint OptInRequired { get { return Get<uint>("OptInRequired"); } set { Set("OptInRequired", value); } }
        public uint OptInState { get { return Get<uint>("OptInState"); } }
        public uint CanModifyOptInPolicy { get { return Get<uint>("CanModifyOptInPolicy"); } }
        public uint StartOptIn() { return Invoke("StartOptIn", null); }
        public uint CancelOptIn() { return Invoke("CancelOptIn", null); }
        public uint SendOptInCode(uint OptInCode) { return Invoke("SendOptInCode", null, "OptInCode", OptInCode); }
    }
}
