// Stand-in for the outside library's typed CIM class IPS_HostBasedSetupService: the members called.
using System.Linq;
using Intel.Manageability.WSManagement;

namespace Intel.Manageability.Cim.Typed
{
    public class IPS_HostBasedSetupService : CimBase
    {
        public IPS_HostBasedSetupService(WsManClient client) : base(client) { }
        public uint CurrentControlMode { get { return Get<uint>("CurrentControlMode"); } }
        public byte[] AllowedControlModes { get { return GetStrings("AllowedControlModes").Select(byte.Parse).ToArray(); } }
        public uint DisableClientControlMode() { return Invoke("DisableClientControlMode", null); }
    }
}
