// Stand-in for the outside library's typed CIM classes of the remote desktop (KVM): the members called.
using Intel.Manageability.WSManagement;

namespace Intel.Manageability.Cim.Typed
{
    // EnabledState 2: enabled, 3: disabled.
    public class CIM_KVMRedirectionSAP : CimBase
    {
        public CIM_KVMRedirectionSAP(WsManClient client) : base(client) { }
        public ushort EnabledState { get { return Get<ushort>("EnabledState"); } }
        public uint RequestStateChange(ushort RequestedState) { return Invoke("RequestStateChange", null, "RequestedState", RequestedState); }
    }

    public class IPS_KVMRedirectionSettingData : CimBase
    {
        public IPS_KVMRedirectionSettingData(WsManClient client) : base(client) { }
        public bool Is5900PortEnabled { get { return GetBool("Is5900PortEnabled"); } set { Set("Is5900PortEnabled", value); } }
        // Written only; the firmware never gives it back.
        public string RFBPassword { set { Set("RFBPassword", value); } }
    }
}
