// Stand-in for the outside library's typed CIM class AMT_EventManagerService: the members called.
using System.Collections.ObjectModel;
using Intel.Manageability.WSManagement;

namespace Intel.Manageability.Cim.Typed
{
    public class AMT_EventManagerService : CimBase
    {
        public AMT_EventManagerService(WsManClient client) : base(client) { }
        public string DefaultCommunityString { get { return GetString("DefaultCommunityString"); } set { Set("DefaultCommunityString", value); } }
    }
}
