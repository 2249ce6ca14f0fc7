// Stand-in for a management firmware: the managed computer's hardware inventory, as CIM
// instances.
namespace AmtDeviceStandIn
{
    public static class Inventory
    {
        public static void Add(WsManService wsman)
        {
            wsman.Add("CIM_BIOSElement").Set("Version", "LS.86A.0042.2026.0105");
            wsman.Add("CIM_Chassis").Set("Manufacturer", "Lab Systems").Set("Model", "LS-8100").Set("Version", "1.0").Set("SerialNumber", "LS8100-0001");
            wsman.Add("CIM_ComputerSystemPackage").Set("PlatformGUID", "6b29fc40-ca47-1067-b31d-00dd010662da");
            wsman.Add("CIM_Card").Set("Manufacturer", "Lab Systems").Set("Model", "LB-Q87").Set("Version", "1.02").Set("SerialNumber", "BSN-0042");
            wsman.Add("CIM_Processor").Set("Version", "Quad-core processor 3.2 GHz");
            // Two 4 GB DDR3 modules and an empty slot.
            for (int i = 0; i < 2; i++) wsman.Add("CIM_PhysicalMemory").Set("Capacity", 4294967296).Set("MemoryType", 24).Set("Speed", 1600);
            wsman.Add("CIM_PhysicalMemory").Set("Capacity", 0).Set("MemoryType", 0).Set("Speed", 0);
            // Size in kilobytes.
            wsman.Add("CIM_MediaAccessDevice").Set("MaxMediaSize", 488386584).Set("ElementName", "LAB SSD 500GB");
        }
    }
}
