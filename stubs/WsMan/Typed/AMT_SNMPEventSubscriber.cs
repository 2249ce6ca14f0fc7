// Stand-in for the outside library's typed CIM class AMT_SNMPEventSubscriber: the members called.
using System.Collections.ObjectModel;
using Intel.Manageability.WSManagement;

namespace Intel.Manageability.Cim.Typed
{
    public class AMT_SNMPEventSubscriber : CimBase
    {
        public AMT_SNMPEventSubscriber(WsManClient client) : base(client) { }
        public string AccessInfo { get { return GetString("AccessInfo"); } set { Set("AccessInfo", value); } }
        public string CommunityString { get { return GetString("CommunityString"); } set { Set("CommunityString", value); } }
        public string CreationClassName { get { return GetString("CreationClassName"); } set { Set("CreationClassName", value); } }
        public string Name { get { return GetString("Name"); } set { Set("Name", value); } }
        public byte PolicyID { get { return GetByte("PolicyID"); } set { Set("PolicyID", value); } }
        public string SystemCreationClassName { get { return GetString("SystemCreationClassName"); } set { Set("SystemCreationClassName", value); } }
        public string SystemName { get { return GetString("SystemName"); } set { Set("SystemName", value); } }
        public ushort InfoFormat { get { return ushort.Parse(GetString("InfoFormat")); } set { Set("InfoFormat", value); } }
        public static Collection<AMT_SNMPEventSubscriber> Enumerate(WsManClient client) { return Enumerate(client, c => new AMT_SNMPEventSubscriber(c)); }
    }
}
