// Stand-in for the outside library's typed CIM class AMT_AgentPresenceWatchdog: the members called.
using System.Collections.ObjectModel;
using Intel.Manageability.WSManagement;

namespace Intel.Manageability.Cim.Typed
{
    public class AMT_AgentPresenceWatchdog : CimBase
    {
        public AMT_AgentPresenceWatchdog(WsManClient client) : base(client) { }
        public string DeviceID { get { return GetString("DeviceID"); } }
        public ushort CurrentState { get { return Get<ushort>("CurrentState"); } }
        public ushort TimeoutInterval { get { return Get<ushort>("TimeoutInterval"); } }
        public static Collection<AMT_AgentPresenceWatchdog> Enumerate(WsManClient client) { return Enumerate(client, c => new AMT_AgentPresenceWatchdog(c)); }
    }
}
