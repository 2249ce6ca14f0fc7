// Stand-in for a management firmware: its third-party storage. The administration answers SOAP
// (StorageAdministrationService); applications reach their blocks through the native storage
// library stand-in (stubs/AmtStorage), which posts one request a call to /StorageService: lines
// of text, the first the operation, the answer's first the status (0 success, 1 refused), data
// in hex. An application registers under a registered enterprise with an allocation entry for
// its vendor and name; its blocks together stay within that entry's size and the free storage.
using System;
using System.Collections.Generic;
using System.Linq;
using ManageabilityStack;

namespace AmtDeviceStandIn
{
    public class StorageHandler
    {
        public class Application { public string Enterprise, Vendor, Name; }
        public class Block { public uint Application; public string Name; public byte[] Data; }

        public uint TotalStorage = 262144;
        public Dictionary<uint, string> Enterprises = new Dictionary<uint, string>();
        public Dictionary<uint, string[]> Allocations = new Dictionary<uint, string[]>(); // vendor, application, size
        public Dictionary<uint, Application> Applications = new Dictionary<uint, Application>();
        public Dictionary<uint, Block> Blocks = new Dictionary<uint, Block>();
        private uint nextHandle = 1;

        private uint Allocated { get { return (uint)Blocks.Values.Sum(b => b.Data.Length); } }

        public uint GetGlobalStorageAttributes(out GlobalStorageAttributesType Attributes)
        {
            lock (this) Attributes = new GlobalStorageAttributesType { TotalStorage = TotalStorage, TotalAllocatedStorage = Allocated };
            return 0;
        }

        public uint AddStorageEaclEntry(string EnterpriseName, out uint Handle)
        {
            lock (this)
            {
                Handle = 0;
                if (string.IsNullOrEmpty(EnterpriseName) || Enterprises.ContainsValue(EnterpriseName)) return 1;
                Enterprises[Handle = nextHandle++] = EnterpriseName;
            }
            return 0;
        }

        public uint EnumerateStorageEaclEntries(out uint[] Handles) { lock (this) Handles = Enterprises.Keys.ToArray(); return 0; }
        public uint GetStorageEaclEntry(uint Handle, out string EnterpriseName) { lock (this) return Enterprises.TryGetValue(Handle, out EnterpriseName) ? 0u : 1u; }

        // An enterprise that applications still use stays.
        public uint RemoveStorageEaclEntry(uint Handle)
        {
            lock (this)
            {
                string name;
                if (!Enterprises.TryGetValue(Handle, out name) || Applications.Values.Any(a => a.Enterprise == name)) return 1;
                Enterprises.Remove(Handle);
            }
            return 0;
        }

        public uint AddStorageFpaclEntry(string VendorName, string ApplicationName, uint AllocationSize, out uint Handle)
        {
            lock (this)
            {
                Handle = 0;
                if (AllocationSize > TotalStorage || Allocations.Values.Any(a => a[0] == VendorName && a[1] == ApplicationName)) return 1;
                Allocations[Handle = nextHandle++] = new[] { VendorName, ApplicationName, AllocationSize.ToString() };
            }
            return 0;
        }

        public uint EnumerateStorageAllocEntries(out uint[] Handles) { lock (this) Handles = Allocations.Keys.ToArray(); return 0; }

        public uint GetStorageAllocEntry(uint Handle, out string VendorName, out string ApplicationName, out uint AllocationSize)
        {
            string[] a;
            lock (this) Allocations.TryGetValue(Handle, out a);
            VendorName = a?[0]; ApplicationName = a?[1]; AllocationSize = (a == null) ? 0 : uint.Parse(a[2]);
            return (a == null) ? 1u : 0u;
        }

        // The library's requests; the first argument after a registration is the application's handle.
        public string Handle(string[] r)
        {
            lock (this)
            {
                Application app;
                Block block;
                uint handle = (r.Length > 1 && uint.TryParse(r[1], out handle)) ? handle : 0;
                switch (r[0])
                {
                    case "register": // enterprise, vendor, application
                        if (!Enterprises.ContainsValue(r[1]) || !Allocations.Values.Any(a => a[0] == r[2] && a[1] == r[3])) return "1";
                        KeyValuePair<uint, Application> known = Applications.FirstOrDefault(a => a.Value.Enterprise == r[1] && a.Value.Vendor == r[2] && a.Value.Name == r[3]);
                        if (known.Value != null) return "0\n" + known.Key;
                        Applications[nextHandle] = new Application { Enterprise = r[1], Vendor = r[2], Name = r[3] };
                        return "0\n" + nextHandle++;
                    case "applications":
                        return "0" + string.Concat(Applications.Keys.Select(k => "\n" + k));
                    case "application": // handle: enterprise, vendor, name
                        return Applications.TryGetValue(uint.Parse(r[2]), out app) ? "0\n" + app.Enterprise + "\n" + app.Vendor + "\n" + app.Name : "1";
                    case "remove": // the application and its blocks
                        if (!Applications.Remove(handle)) return "1";
                        foreach (uint b in Blocks.Where(b => b.Value.Application == handle).Select(b => b.Key).ToList()) Blocks.Remove(b);
                        return "0";
                    case "blocks":
                        return "0" + string.Concat(Blocks.Where(b => b.Value.Application == handle).Select(b => "\n" + b.Key));
                    case "block": // handle: name, size
                        return (Blocks.TryGetValue(uint.Parse(r[2]), out block) && block.Application == handle) ? "0\n" + block.Name + "\n" + block.Data.Length : "1";
                    case "allocate": // size, name
                        {
                            app = Applications[handle];
                            uint size = uint.Parse(r[2]), used = (uint)Blocks.Values.Where(b => b.Application == handle).Sum(b => b.Data.Length);
                            uint limit = uint.Parse(Allocations.Values.First(a => a[0] == app.Vendor && a[1] == app.Name)[2]);
                            if (used + size > limit || Allocated + size > TotalStorage) return "1";
                            Blocks[nextHandle] = new Block { Application = handle, Name = r[3], Data = new byte[size] };
                            return "0\n" + nextHandle++;
                        }
                    case "deallocate":
                        return (Blocks.TryGetValue(uint.Parse(r[2]), out block) && block.Application == handle && Blocks.Remove(uint.Parse(r[2]))) ? "0" : "1";
                    case "write": // block, offset, hex
                        {
                            byte[] data = Enumerable.Range(0, r[4].Length / 2).Select(i => Convert.ToByte(r[4].Substring(i * 2, 2), 16)).ToArray();
                            int offset = int.Parse(r[3]);
                            if (!Blocks.TryGetValue(uint.Parse(r[2]), out block) || block.Application != handle || offset + data.Length > block.Data.Length) return "1";
                            Array.Copy(data, 0, block.Data, offset, data.Length);
                            return "0";
                        }
                    case "read": // block, offset, count
                        {
                            int offset = int.Parse(r[3]), count = int.Parse(r[4]);
                            if (!Blocks.TryGetValue(uint.Parse(r[2]), out block) || block.Application != handle || offset + count > block.Data.Length) return "1";
                            return "0\n" + BitConverter.ToString(block.Data, offset, count).Replace("-", "");
                        }
                }
                return "1";
            }
        }
    }
}
