// Stand-in for the outside library's typed CIM class AMT_PETCapabilities: the members called.
using System.Collections.ObjectModel;
using Intel.Manageability.WSManagement;

namespace Intel.Manageability.Cim.Typed
{
    public class AMT_PETCapabilities : CimBase
    {
        public AMT_PETCapabilities(WsManClient client) : base(client) { }
        public byte Entity { get { return GetByte("Entity"); } set { Set("Entity", value); } }
        public byte EntityInstance { get { return GetByte("EntityInstance"); } set { Set("EntityInstance", value); } }
        public byte EventOffset { get { return GetByte("EventOffset"); } set { Set("EventOffset", value); } }
        public byte EventSensorType { get { return GetByte("EventSensorType"); } set { Set("EventSensorType", value); } }
        public byte EventSeverity { get { return GetByte("EventSeverity"); } set { Set("EventSeverity", value); } }
        public byte EventSourceType { get { return GetByte("EventSourceType"); } set { Set("EventSourceType", value); } }
        public byte EventType { get { return GetByte("EventType"); } set { Set("EventType", value); } }
        public byte Index { get { return GetByte("Index"); } set { Set("Index", value); } }
        public byte SensorNumber { get { return GetByte("SensorNumber"); } set { Set("SensorNumber", value); } }
        public byte DeviceAddress { get { return GetByte("DeviceAddress"); } set { Set("DeviceAddress", value); } }
        public bool AssertionEvent { get { return GetBool("AssertionEvent"); } set { Set("AssertionEvent", value); } }
        public bool DeassertionEvent { get { return GetBool("DeassertionEvent"); } set { Set("DeassertionEvent", value); } }
        public static Collection<AMT_PETCapabilities> Enumerate(WsManClient client) { return Enumerate(client, c => new AMT_PETCapabilities(c)); }
    }
}
