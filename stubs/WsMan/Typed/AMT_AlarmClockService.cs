// Stand-in for the outside library's typed CIM class AMT_AlarmClockService: the members called.
using Intel.Manageability.WSManagement;

namespace Intel.Manageability.Cim.Typed
{
    public class AMT_AlarmClockService : CimBase
    {
        public AMT_AlarmClockService(WsManClient client) : base(client) { }
        // When the firmware next powers the computer up: UTC, "yyyy-MM-ddTHH:mm:ssZ"; empty for none.
        public string NextAMTAlarmTime { get { return GetString("NextAMTAlarmTime"); } set { Set("NextAMTAlarmTime", value); } }
    }
}
