/*
 * Reaches the firmware's third-party storage in two ways: the administration calls go to the SOAP
 * service and return enterprise and allocation entries, while application and block calls go
 * through the native storage library. Every native call on applications or blocks runs inside
 * Session, which registers as an application, hands the session pointer to a delegate and
 * unregisters in a finally block, so no session outlives the method that opened it. Register
 * initializes the library through a static flag before registering. AmtStorageBlock keeps its
 * AmtStorage and application, so ReadBlock, WriteBlock and Remove each open a session of their
 * own.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ManageabilityStack
{
    public class AmtEnterprise { public uint Handle; public string Name; }
    /// <summary>
    /// An allocation entry: the vendor and application names it lets register, and its size, as
    /// GetStorageAllocations and AddStorageFpaclEntry fill them.
    /// </summary>
    public class AmtStorageAlloc { public uint Handle; public string SnrpEntryVendorName, SnrpEntryApplicationName; public uint Size; }
    /// <summary>
    /// Register reads only Enterprise, Vendor and Name; Handle is filled by LocateApplication and
    /// GetRegisteredApplications and is what GetStorageBlocks passes to the library.
    /// </summary>
    public class AmtApplication { public uint Handle; public string Enterprise, Vendor, Name; }

    /// <summary>
    /// A block of an application's storage, read and written whole.
    /// </summary>
    public class AmtStorageBlock
    {
        public uint Handle;
        public string Name;
        /// <summary>
        /// ReadBlock allocates and returns exactly Size bytes, so a block whose Size was never set
        /// reads as an empty array.
        /// </summary>
        public uint Size;
        private AmtStorage storage;
        private AmtApplication application;

        /// <summary>
        /// Only AmtStorage creates blocks, giving each the storage and application whose session
        /// its calls run in.
        /// </summary>
        internal AmtStorageBlock(AmtStorage storage, AmtApplication application) { this.storage = storage; this.application = application; }

        public byte[] ReadBlock()
        {
            // The array is made before the session opens; if registration fails the delegate never
            // runs and the caller gets Size zero bytes, as the status is not returned.
            byte[] data = new byte[Size];
            storage.Session(application, session =>
            {
                // Unmanaged buffer of Size bytes for the library to fill, freed in the finally
                // block even when the copy throws.
                IntPtr buffer = Marshal.AllocHGlobal((int)Size);
                UIntPtr read;
                try
                {
                    AmtStorageWrapper.AmtStorageStatus status = AmtStorageWrapperDual.Storage_ReadBlock(session, Handle, 0, Size, out read, buffer);
                    Marshal.Copy(buffer, data, 0, data.Length);
                    return status;
                }
                finally { Marshal.FreeHGlobal(buffer); }
            });
            return data;
        }

        public AmtStorageWrapper.AmtStorageStatus WriteBlock(byte[] data)
        {
            UIntPtr written;
            // Writes the whole array from offset 0; the length comes from data, not from Size.
            return storage.Session(application, session => AmtStorageWrapperDual.Storage_WriteBlock(session, Handle, 0, (uint)data.Length, out written, data));
        }

        /// <summary>
        /// Deallocates the block in a session registered as its application.
        /// </summary>
        public AmtStorageWrapper.AmtStorageStatus Remove() { return storage.Session(application, session => AmtStorageWrapperDual.Storage_DeallocateBlock(session, Handle)); }
    }

    /// <summary>
    /// The firmware's third-party storage: its administration (the registered enterprises, the
    /// allocation entries that let a vendor's application register, the space) over SOAP, and
    /// the applications' blocks through the native storage library, in a session registered as
    /// the application.
    /// </summary>
    public class AmtStorage
    {
        private AmtSystem system;
        private StorageAdministrationService service;

        /// <summary>
        /// Static, so one successful Storage_Initialize serves every AmtStorage in the process; it
        /// stays false after a failed attempt, and the next Register tries again.
        /// </summary>
        private static bool initialized;

        public AmtStorage(AmtSystem system, StorageAdministrationService service)
        {
            this.system = system;
            this.service = service;
        }

        public GlobalStorageAttributesType GetStorageAttributes()
        {
            GlobalStorageAttributesType attributes;
            service.GetGlobalStorageAttributes(out attributes);
            return attributes;
        }

        public AmtEnterprise[] GetEnterpriseEntries()
        {
            uint[] handles;
            // A nonzero status gives null, while a firmware with no entries gives an empty array.
            if (service.EnumerateStorageEaclEntries(out handles) != 0) return null;
            AmtEnterprise[] entries = Array.ConvertAll(handles, h => new AmtEnterprise { Handle = h });
            // Each name takes a call of its own whose status is not checked, so an entry whose
            // lookup fails keeps a null Name.
            foreach (AmtEnterprise e in entries) service.GetStorageEaclEntry(e.Handle, out e.Name);
            return entries;
        }

        public AmtEnterprise AddEnterpriseEntry(string name)
        {
            uint handle;
            // Null when the firmware refuses the name; otherwise the entry carries the handle the
            // firmware assigned.
            return (service.AddStorageEaclEntry(name, out handle) == 0) ? new AmtEnterprise { Handle = handle, Name = name } : null;
        }

        public AmtCallStatus RemoveEnterpriseEntry(AmtEnterprise entry) { return (AmtCallStatus)service.RemoveStorageEaclEntry(entry.Handle); }

        public AmtStorageAlloc[] GetStorageAllocations()
        {
            uint[] handles;
            if (service.EnumerateStorageAllocEntries(out handles) != 0) return null;
            AmtStorageAlloc[] entries = Array.ConvertAll(handles, h => new AmtStorageAlloc { Handle = h });
            // Filled the same way as the enterprise entries: one call per handle, status
            // unchecked.
            foreach (AmtStorageAlloc a in entries) service.GetStorageAllocEntry(a.Handle, out a.SnrpEntryVendorName, out a.SnrpEntryApplicationName, out a.Size);
            return entries;
        }

        public AmtStorageAlloc AddStorageFpaclEntry(string vendor, string application, uint size)
        {
            uint handle;
            return (service.AddStorageFpaclEntry(vendor, application, size, out handle) == 0) ? new AmtStorageAlloc { Handle = handle, SnrpEntryVendorName = vendor, SnrpEntryApplicationName = application, Size = size } : null;
        }

        // The application, registered if it is new; null where it may not register.
        public AmtApplication LocateApplication(string enterprise, string vendor, string name)
        {
            AmtApplication application = new AmtApplication { Enterprise = enterprise, Vendor = vendor, Name = name };
            IntPtr session;
            // Registering is how the handle is learned, and it registers an application the
            // firmware did not yet know.
            if (Register(application, out session) != AmtStorageWrapper.AmtStorageStatus.Success) return null;
            IntPtr handle;
            AmtStorageWrapperDual.Storage_GetCurrentApplicationHandle(session, out handle);
            // Unregistered here directly, not through Session, since the session is only needed
            // for the handle.
            AmtStorageWrapperDual.Storage_UnregisterApplication(session);
            application.Handle = (uint)handle;
            return application;
        }

        // The applications registered, read in a session of the first enterprise and allocation entry
        // (which registers that application where it was not); null when none can register.
        public AmtApplication[] GetRegisteredApplications()
        {
            AmtEnterprise[] enterprises = GetEnterpriseEntries();
            AmtStorageAlloc[] allocations = GetStorageAllocations();
            // A session needs an enterprise and an allowed vendor and application, so with either
            // list missing or empty nothing can be read.
            if (enterprises == null || enterprises.Length == 0 || allocations == null || allocations.Length == 0) return null;
            List<AmtApplication> list = new List<AmtApplication>();
            Session(new AmtApplication { Enterprise = enterprises[0].Name, Vendor = allocations[0].SnrpEntryVendorName, Name = allocations[0].SnrpEntryApplicationName }, session =>
            {
                UIntPtr total;
                // count starts as the capacity of the handles buffer, 64, and the loop reads as
                // many handles as count holds after the call.
                uint count = 64;
                // handles holds 64 four-byte handles (256 bytes); attributes holds three 64-byte
                // ANSI fields (192 bytes), read below at offsets 0, 64 and 128 as enterprise,
                // vendor and name.
                IntPtr handles = Marshal.AllocHGlobal(4 * 64), attributes = Marshal.AllocHGlobal(3 * 64);
                try
                {
                    AmtStorageWrapper.AmtStorageStatus status = AmtStorageWrapperDual.Storage_GetRegisteredApplications(session, 0, out total, ref count, handles);
                    // A failed listing stops the loop before any handle is read, leaving the list
                    // empty.
                    for (int i = 0; status == AmtStorageWrapper.AmtStorageStatus.Success && i < count; i++)
                    {
                        uint handle = (uint)Marshal.ReadInt32(handles, 4 * i);
                        // An application whose attributes cannot be read is left out rather than
                        // failing the whole listing.
                        if (AmtStorageWrapperDual.Storage_GetApplicationAttributes(session, handle, attributes) != AmtStorageWrapper.AmtStorageStatus.Success) continue;
                        list.Add(new AmtApplication { Handle = handle, Enterprise = Marshal.PtrToStringAnsi(attributes), Vendor = Marshal.PtrToStringAnsi(attributes + 64), Name = Marshal.PtrToStringAnsi(attributes + 128) });
                    }
                    return status;
                }
                finally { Marshal.FreeHGlobal(handles); Marshal.FreeHGlobal(attributes); }
            });
            // When the session cannot open, the result is an empty array, not null.
            return list.ToArray();
        }

        // Removes the application with its blocks.
        public AmtCallStatus RemoveApplication(AmtApplication application)
        {
            // Any status other than Success, including a failed registration, becomes
            // FAILED_WEB_CALL.
            return (Session(application, session => AmtStorageWrapperDual.Storage_RemoveApplication(session)) == AmtStorageWrapper.AmtStorageStatus.Success) ? AmtCallStatus.SUCCESS : AmtCallStatus.FAILED_WEB_CALL;
        }

        public AmtStorageBlock[] GetStorageBlocks(AmtApplication application)
        {
            List<AmtStorageBlock> blocks = new List<AmtStorageBlock>();
            Session(application, session =>
            {
                // Here count is pointer-sized and again starts at 64, the capacity of the handles
                // buffer.
                UIntPtr total, count = (UIntPtr)64;
                IntPtr handles = Marshal.AllocHGlobal(4 * 64);
                try
                {
                    // Lists the application's blocks from index 0 using the handle set on the
                    // application.
                    AmtStorageWrapper.AmtStorageStatus status = AmtStorageWrapperDual.Storage_GetAllocatedBlocks(session, application.Handle, 0, out total, ref count, handles);
                    for (int i = 0; status == AmtStorageWrapper.AmtStorageStatus.Success && i < (int)count; i++)
                    {
                        AmtStorageBlock block = new AmtStorageBlock(this, application) { Handle = (uint)Marshal.ReadInt32(handles, 4 * i) };
                        IntPtr attributes = IntPtr.Zero;
                        // The library returns the attributes pointer itself; a block whose
                        // attributes fail is skipped.
                        if (AmtStorageWrapperDual.Storage_GetBlockAttributes(session, block.Handle, ref attributes) != AmtStorageWrapper.AmtStorageStatus.Success) continue;
                        block.Name = Marshal.PtrToStringAnsi(attributes);
                        // The block's name is the ANSI string at offset 0 and its size a 32-bit
                        // value at offset 64.
                        block.Size = (uint)Marshal.ReadInt32(attributes, 64);
                        blocks.Add(block);
                    }
                    return status;
                }
                finally { Marshal.FreeHGlobal(handles); }
            });
            return blocks.ToArray();
        }

        public AmtStorageWrapper.AmtStorageStatus AllocateBlock(string enterprise, string vendor, string application, Guid machine, string name, uint size, out AmtStorageBlock block)
        {
            // Builds an application from the three names and allocates in a session registered as
            // it.
            return AllocateBlock(new AmtApplication { Enterprise = enterprise, Vendor = vendor, Name = application }, name, size, out block);
        }

        public AmtStorageWrapper.AmtStorageStatus AllocateBlock(AmtApplication application, string name, uint size, out AmtStorageBlock block)
        {
            AmtStorageBlock allocated = null;
            // An out parameter cannot be assigned inside a lambda, so the delegate sets the local
            // allocated and block is set from it afterwards.
            AmtStorageWrapper.AmtStorageStatus result = Session(application, session =>
            {
                // The ANSI copy of the name is freed in the finally block once the call returns or
                // throws.
                IntPtr blockName = Marshal.StringToHGlobalAnsi(name), handle;
                try
                {
                    AmtStorageWrapper.AmtStorageStatus status = AmtStorageWrapperDual.Storage_AllocateBlock(session, size, false, blockName, out handle);
                    if (status == AmtStorageWrapper.AmtStorageStatus.Success) allocated = new AmtStorageBlock(this, application) { Handle = (uint)handle, Name = name, Size = size };
                    return status;
                }
                finally { Marshal.FreeHGlobal(blockName); }
            });
            // Null unless the allocation succeeded in a session that registered.
            block = allocated;
            return result;
        }

        private AmtStorageWrapper.AmtStorageStatus Register(AmtApplication application, out IntPtr session)
        {
            if (!initialized)
            {
                UIntPtr major = UIntPtr.Zero, minor = UIntPtr.Zero, build;
                initialized = AmtStorageWrapperDual.Storage_Initialize(ref major, ref minor, out build) == AmtStorageWrapper.AmtStorageStatus.Success;
            }
            // The three ANSI strings are freed in the finally block whether registration succeeds,
            // fails or throws.
            IntPtr vendor = Marshal.StringToHGlobalAnsi(application.Vendor), name = Marshal.StringToHGlobalAnsi(application.Name), enterprise = Marshal.StringToHGlobalAnsi(application.Enterprise);
            // Registers with the system's account and web address; session is only usable when the
            // status is Success.
            try { return AmtStorageWrapperDual.Storage_RegisterApplicationEx(out session, system.Username, system.Password, system.WebURL, IntPtr.Zero, vendor, name, enterprise, IntPtr.Zero); }
            finally { Marshal.FreeHGlobal(vendor); Marshal.FreeHGlobal(name); Marshal.FreeHGlobal(enterprise); }
        }

        // Runs the calls in a session registered as the application.
        internal AmtStorageWrapper.AmtStorageStatus Session(AmtApplication application, Func<IntPtr, AmtStorageWrapper.AmtStorageStatus> calls)
        {
            IntPtr session;
            AmtStorageWrapper.AmtStorageStatus status = Register(application, out session);
            // A failed registration returns its status without running the calls, so no unregister
            // is attempted on a session that does not exist.
            if (status != AmtStorageWrapper.AmtStorageStatus.Success) return status;
            // The finally block unregisters even when the calls throw, so each Session call opens
            // and closes exactly one registration.
            try { return calls(session); }
            finally { AmtStorageWrapperDual.Storage_UnregisterApplication(session); }
        }
    }
}
