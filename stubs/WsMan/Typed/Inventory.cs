// Stand-in for the outside library's typed CIM classes of the hardware inventory: the members
// called.
using System.Collections.ObjectModel;
using Intel.Manageability.WSManagement;

namespace Intel.Manageability.Cim.Typed
{
    public class CIM_BIOSElement : CimBase
    {
        public CIM_BIOSElement(WsManClient client) : base(client) { }
        public string Version { get { return GetString("Version"); } }
    }

    public class CIM_PhysicalPackage : CimBase
    {
        public CIM_PhysicalPackage(WsManClient client) : base(client) { }
        public string Manufacturer { get { return GetString("Manufacturer"); } }
        public string Model { get { return GetString("Model"); } }
        public string Version { get { return GetString("Version"); } }
        public string SerialNumber { get { return GetString("SerialNumber"); } }
    }

    // The computer's case.
    public class CIM_Chassis : CIM_PhysicalPackage { public CIM_Chassis(WsManClient client) : base(client) { } }

    // The main board.
    public class CIM_Card : CIM_PhysicalPackage { public CIM_Card(WsManClient client) : base(client) { } }

    public class CIM_ComputerSystemPackage : CimBase
    {
        public CIM_ComputerSystemPackage(WsManClient client) : base(client) { }
        public string PlatformGUID { get { return GetString("PlatformGUID"); } }
    }

    public class CIM_Processor : CimBase
    {
        public CIM_Processor(WsManClient client) : base(client) { }
        public static Collection<CIM_Processor> Enumerate(WsManClient client) { return Enumerate(client, c => new CIM_Processor(c)); }
        public string Version { get { return GetString("Version"); } }
    }

    // Capacity in bytes, Speed in MHz, MemoryType as the DMTF memory type codes.
    public class CIM_PhysicalMemory : CimBase
    {
        public CIM_PhysicalMemory(WsManClient client) : base(client) { }
        public static Collection<CIM_PhysicalMemory> Enumerate(WsManClient client) { return Enumerate(client, c => new CIM_PhysicalMemory(c)); }
        public ulong Capacity { get { return Get<ulong>("Capacity"); } }
        public ushort MemoryType { get { return Get<ushort>("MemoryType"); } }
        public uint Speed { get { return Get<uint>("Speed"); } }
    }

    // MaxMediaSize in kilobytes.
    public class CIM_MediaAccessDevice : CimBase
    {
        public CIM_MediaAccessDevice(WsManClient client) : base(client) { }
        public static Collection<CIM_MediaAccessDevice> Enumerate(WsManClient client) { return Enumerate(client, c => new CIM_MediaAccessDevice(c)); }
        public ulong MaxMediaSize { get { return Get<ulong>("MaxMediaSize"); } }
        public string ElementName { get { return GetString("ElementName"); } }
    }
}
