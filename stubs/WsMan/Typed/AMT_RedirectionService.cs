// Stand-in for the outside library's typed CIM class AMT_RedirectionService: the members called.
using Intel.Manageability.WSManagement;

namespace Intel.Manageability.Cim.Typed
{
    public class AMT_RedirectionService : CimBase
    {
        public AMT_RedirectionService(WsManClient client) : base(client) { }
        public bool AccessLogExist { get { return Exist("AccessLog"); } }
        // Each entry "MM/dd/yyyy, HH:mm:ss, address:port".
        public string[] AccessLog { get { return GetStrings("AccessLog"); } }
        public bool ListenerEnabled { get { return GetBool("ListenerEnabled"); } set { Set("ListenerEnabled", value); } }
    }
}
