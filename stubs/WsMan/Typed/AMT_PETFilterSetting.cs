// Stand-in for the outside library's typed CIM class AMT_PETFilterSetting: the members called.
using System.Collections.ObjectModel;
using Intel.Manageability.WSManagement;

namespace Intel.Manageability.Cim.Typed
{
    public class AMT_PETFilterSetting : CimBase
    {
        public AMT_PETFilterSetting(WsManClient client) : base(client) { }
        public byte PolicyID { get { return GetByte("PolicyID"); } set { Set("PolicyID", value); } }
        public byte DeviceAddress { get { return GetByte("DeviceAddress"); } set { Set("DeviceAddress", value); } }
        public byte SensorNumber { get { return GetByte("SensorNumber"); } set { Set("SensorNumber", value); } }
        public byte Entity { get { return GetByte("Entity"); } set { Set("Entity", value); } }
        public byte EntityInstance { get { return GetByte("EntityInstance"); } set { Set("EntityInstance", value); } }
        public byte EventOffset { get { return GetByte("EventOffset"); } set { Set("EventOffset", value); } }
        public byte EventSensorType { get { return GetByte("EventSensorType"); } set { Set("EventSensorType", value); } }
        public byte EventSeverity { get { return GetByte("EventSeverity"); } set { Set("EventSeverity", value); } }
        public byte EventSourceType { get { return GetByte("EventSourceType"); } set { Set("EventSourceType", value); } }
        public byte EventType { get { return GetByte("EventType"); } set { Set("EventType", value); } }
        public bool SendAlert { get { return GetBool("SendAlert"); } set { Set("SendAlert", value); } }
        public bool LogOnEvent { get { return GetBool("LogOnEvent"); } set { Set("LogOnEvent", value); } }
        public bool EnableFilter { get { return GetBool("EnableFilter"); } set { Set("EnableFilter", value); } }
        public bool OEMFilter { get { return GetBool("OEMFilter"); } set { Set("OEMFilter", value); } }
        public string ElementName { get { return GetString("ElementName"); } set { Set("ElementName", value); } }
        public string InstanceID { get { return GetString("InstanceID"); } set { Set("InstanceID", value); } }
        public static Collection<AMT_PETFilterSetting> Enumerate(WsManClient client) { return Enumerate(client, c => new AMT_PETFilterSetting(c)); }
    }
}
