/*
 * Reads the managed computer's hardware inventory from its firmware over WS-Management and copies
 * the CIM instances into plain holder classes kept in fields. Every getter calls FetchCache first,
 * so the first getter pays for all the queries and later ones only read fields until ClearCache
 * empties them. A failure partway through goes to the WS-Management error handler, yet the cache
 * is still marked filled. The parts read before the failure are then returned, and the rest stay
 * null until ClearCache.
 */
using System;
using System.Linq;
using Intel.Manageability.Cim.Typed;

namespace ManageabilityStack
{
    public class AmtHardwareBios { public string Version; }

    public class AmtHardwareComputerSystem
    {
        public string Manufacturer, Product, Version, SerialNumber;
        public Guid UUID;
    }

    public class AmtHardwareBaseBoard { public string Manufacturer, Product, Version, SerialNumber; }

    public class AmtHardwareProcessor { public string Version; }

    public class AmtHardwareMemoryModule
    {
        // The memory types, numbered as in the DMTF schema.
        public enum MemoryType { Unknown = 0, Other = 1, DRAM = 2, SDRAM = 17, DDR = 20, DDR2 = 21, DDR3 = 24 }

        // In kilobytes; 0 for an empty slot. Speed in MHz.
        public ulong Size;
        /// <summary>
        /// This is cast straight from the firmware's number, so a value the enum lacks is kept and
        /// prints as a bare number.
        /// </summary>
        public MemoryType Type;
        public uint Speed;
    }

    // MaxMediaSize in bytes.
    public class AmtHardwareMediaDevice { public ulong MaxMediaSize; public string ModelNumber; }

    /// <summary>
    /// The computer's hardware inventory, as its firmware reports it over WS-Management: read
    /// once and kept until ClearCache. A part that could not be read is null.
    /// </summary>
    public class AmtAssets
    {
        private AmtSystem system;
        /// <summary>
        /// FetchCache sets this even when the fetch failed, and only ClearCache resets it.
        /// </summary>
        private bool cached = false;
        private AmtHardwareBios bios;
        private AmtHardwareComputerSystem computerSystem;
        private AmtHardwareBaseBoard baseBoard;
        private AmtHardwareProcessor[] processors;
        private AmtHardwareMemoryModule[] memoryModules;
        private AmtHardwareMediaDevice[] mediaDevices;

        public AmtAssets(AmtSystem system) { this.system = system; }

        public bool IsCached() { return cached; }

        public void ClearCache()
        {
            cached = false;
            // Dropping every part makes the next getter read them all again, rather than mixing
            // old and new data.
            bios = null; computerSystem = null; baseBoard = null; processors = null; memoryModules = null; mediaDevices = null;
        }

        public void FetchCache()
        {
            if (cached) return;
            try
            {
                CIM_BIOSElement b = new CIM_BIOSElement(system.WsMan.Client);
                b.Get();
                bios = new AmtHardwareBios { Version = b.Version };
                CIM_Chassis chassis = new CIM_Chassis(system.WsMan.Client);
                chassis.Get();
                CIM_ComputerSystemPackage package = new CIM_ComputerSystemPackage(system.WsMan.Client);
                package.Get();
                // The computer system's maker, model, version and serial number come from the
                // chassis instance, and its UUID from the package's PlatformGUID. A Guid that
                // cannot be built from it throws into the catch below.
                computerSystem = new AmtHardwareComputerSystem { Manufacturer = chassis.Manufacturer, Product = chassis.Model, Version = chassis.Version, SerialNumber = chassis.SerialNumber, UUID = new Guid(package.PlatformGUID) };
                CIM_Card card = new CIM_Card(system.WsMan.Client);
                card.Get();
                baseBoard = new AmtHardwareBaseBoard { Manufacturer = card.Manufacturer, Product = card.Model, Version = card.Version, SerialNumber = card.SerialNumber };
                processors = CIM_Processor.Enumerate(system.WsMan.Client).Select(p => new AmtHardwareProcessor { Version = p.Version }).ToArray();
                // Capacity / 1024 gives Size in kilobytes: a Capacity of 4294967296 becomes
                // 4194304.
                memoryModules = CIM_PhysicalMemory.Enumerate(system.WsMan.Client).Select(m => new AmtHardwareMemoryModule { Size = m.Capacity / 1024, Type = (AmtHardwareMemoryModule.MemoryType)m.MemoryType, Speed = m.Speed }).ToArray();
                // MaxMediaSize is multiplied by 1024 to give bytes: 500000 becomes 512000000.
                mediaDevices = CIM_MediaAccessDevice.Enumerate(system.WsMan.Client).Select(m => new AmtHardwareMediaDevice { MaxMediaSize = m.MaxMediaSize * 1024, ModelNumber = m.ElementName }).ToArray();
            }
            catch (Exception e) { system.WsMan.WsmanException(e); }
            // This line is reached after success or after a handled failure, so the getters never
            // retry a failed fetch.
            cached = true;
        }

        public AmtHardwareBios GetBios() { FetchCache(); return bios; }
        public AmtHardwareComputerSystem GetComputerSystem() { FetchCache(); return computerSystem; }
        public AmtHardwareBaseBoard GetBaseBoard() { FetchCache(); return baseBoard; }
        public AmtHardwareProcessor[] GetProcessors() { FetchCache(); return processors; }
        public AmtHardwareMemoryModule[] GetMemoryModules() { FetchCache(); return memoryModules; }
        public AmtHardwareMediaDevice[] GetMediaDevices() { FetchCache(); return mediaDevices; }
    }
}
