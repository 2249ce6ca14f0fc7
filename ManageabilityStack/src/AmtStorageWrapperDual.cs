/*
 * Routes each storage call to AmtStorageWrapper64 or AmtStorageWrapper32, choosing one on every
 * call from Utils.is64Bit(), and passes the arguments and results through unchanged. The class has
 * no fields, so it keeps no session, handle or initialization state of its own. Handles such as
 * SessionHandle come out of one call; the caller must hold them and pass them into the next. Both
 * branches return AmtStorageWrapper.AmtStorageStatus, so callers see one result type whichever
 * wrapper ran. Nothing here enforces an order of calls or checks arguments; any such rule lives in
 * the wrapper that receives the call.
 */
using System;

namespace ManageabilityStack
{
    /// <summary>
    /// Holds only static methods, all with the same shape: test Utils.is64Bit(), then call the
    /// same-named method of the matching wrapper. Adding a method means adding it to both wrappers
    /// with matching parameter lists, because each branch here calls one of them by name.
    /// </summary>
    public class AmtStorageWrapperDual
    {
        //----------------------------------------------------------------------------------------
        // Application Management and Initialization APIs
        //----------------------------------------------------------------------------------------

        public static Int32 Storage_Test()
        {
            // Returns a plain Int32 rather than an AmtStorageStatus, so the caller gets whatever
            // the chosen wrapper's Storage_Test returns, with no interpretation here.
            if (Utils.is64Bit())
                return AmtStorageWrapper64.Storage_Test();
            else
                return AmtStorageWrapper32.Storage_Test();
        }

        public static AmtStorageWrapper.AmtStorageStatus Storage_Initialize(ref UIntPtr LibMajorVersion, ref UIntPtr LibMinorVersion, out UIntPtr LibBuildNumber)
        {
            // The two version arguments are ref, so the wrapper sees the caller's values and may
            // overwrite them. LibBuildNumber is out, and whichever branch runs assigns it, which
            // is what lets the compiler accept it. UIntPtr is 4 bytes in a 32-bit process and 8 in
            // a 64-bit one, so these values change width with the branch taken.
            if (Utils.is64Bit())
                return AmtStorageWrapper64.Storage_Initialize(ref LibMajorVersion, ref LibMinorVersion, out LibBuildNumber);
            else
                return AmtStorageWrapper32.Storage_Initialize(ref LibMajorVersion, ref LibMinorVersion, out LibBuildNumber);
        }

        public static AmtStorageWrapper.AmtStorageStatus Storage_Uninitialize()
        {
            // Only forwards the call. It does not check that Storage_Initialize ran first, and
            // repeated calls each reach the wrapper.
            if (Utils.is64Bit())
                return AmtStorageWrapper64.Storage_Uninitialize();
            else
                return AmtStorageWrapper32.Storage_Uninitialize();
        }

        public static AmtStorageWrapper.AmtStorageStatus Storage_InitializeCOMinThread()
        {
            // No per-thread record is kept here, so any pairing with
            // Storage_UninitializeCOMinThread is left to the caller and the wrapper.
            if (Utils.is64Bit())
                return AmtStorageWrapper64.Storage_InitializeCOMinThread();
            else
                return AmtStorageWrapper32.Storage_InitializeCOMinThread();
        }

        public static AmtStorageWrapper.AmtStorageStatus Storage_UninitializeCOMinThread()
        {
            // Forwards without checking whether Storage_InitializeCOMinThread was called on this
            // thread, since the class tracks no threads.
            if (Utils.is64Bit())
                return AmtStorageWrapper64.Storage_UninitializeCOMinThread();
            else
                return AmtStorageWrapper32.Storage_UninitializeCOMinThread();
        }

        public static AmtStorageWrapper.AmtStorageStatus Storage_RegisterApplicationEx(
            out IntPtr SessionHandle,
            String Username,
            String Password,
            String TargetUrl,
            IntPtr MachineUUID,
            IntPtr VendorName,
            IntPtr AppName,
            IntPtr EnterpriseName,
            IntPtr AuthInfo
            )
        {
            // SessionHandle is out and is set by the chosen wrapper; it is the value that the
            // session-based methods below take as their first argument. The credentials and URL
            // are managed strings. The machine, vendor, application, enterprise and auth arguments
            // are raw IntPtr values, so the caller owns the memory behind them and must keep it
            // valid for the call.
            if (Utils.is64Bit())
                return AmtStorageWrapper64.Storage_RegisterApplicationEx(out SessionHandle, Username, Password, TargetUrl, MachineUUID, VendorName, AppName, EnterpriseName, AuthInfo);
            else
                return AmtStorageWrapper32.Storage_RegisterApplicationEx(out SessionHandle, Username, Password, TargetUrl, MachineUUID, VendorName, AppName, EnterpriseName, AuthInfo);
        }

        public static AmtStorageWrapper.AmtStorageStatus Storage_GetRegisteredApplications(
            IntPtr SessionHandle,
            UInt32 StartIndex,
            out UIntPtr TotalRegisteredAppCount,
            ref UInt32 AppHandleCount,
            IntPtr AppHandles
            )
        {
            // TotalRegisteredAppCount is out. AppHandleCount is ref UInt32, so the caller's count
            // goes into the wrapper and may come back changed. AppHandles is a raw pointer to
            // memory the caller owns. StartIndex is forwarded unchanged.
            if (Utils.is64Bit())
                return AmtStorageWrapper64.Storage_GetRegisteredApplications(SessionHandle, StartIndex, out TotalRegisteredAppCount, ref AppHandleCount, AppHandles);
            else
                return AmtStorageWrapper32.Storage_GetRegisteredApplications(SessionHandle, StartIndex, out TotalRegisteredAppCount, ref AppHandleCount, AppHandles);
        }

        public static AmtStorageWrapper.AmtStorageStatus Storage_GetCurrentApplicationHandle(
            IntPtr SessionHandle,
            out IntPtr AppHandle
            )
        {
            // AppHandle is out and is filled by the chosen wrapper for the given session; no
            // handle is cached here.
            if (Utils.is64Bit())
                return AmtStorageWrapper64.Storage_GetCurrentApplicationHandle(SessionHandle, out AppHandle);
            else
                return AmtStorageWrapper32.Storage_GetCurrentApplicationHandle(SessionHandle, out AppHandle);
        }

        public static AmtStorageWrapper.AmtStorageStatus Storage_GetApplicationAttributes(
            IntPtr SessionHandle,
            UInt32 ApplicationBeingRequested,
            IntPtr ApplicationAttributes
            )
        {
            // ApplicationAttributes is a pointer passed by value, so any result lands in memory
            // the caller supplies rather than in a returned object. ApplicationBeingRequested is a
            // UInt32, not the IntPtr form that handles take when they are returned elsewhere.
            if (Utils.is64Bit())
                return AmtStorageWrapper64.Storage_GetApplicationAttributes(SessionHandle, ApplicationBeingRequested, ApplicationAttributes);
            else
                return AmtStorageWrapper32.Storage_GetApplicationAttributes(SessionHandle, ApplicationBeingRequested, ApplicationAttributes);
        }

        public static AmtStorageWrapper.AmtStorageStatus Storage_UnregisterApplication(
            IntPtr SessionHandle
            )
        {
            // Only the session handle is forwarded, the same as in Storage_RemoveApplication;
            // whatever tells the two apart happens in the wrappers.
            if (Utils.is64Bit())
                return AmtStorageWrapper64.Storage_UnregisterApplication(SessionHandle);
            else
                return AmtStorageWrapper32.Storage_UnregisterApplication(SessionHandle);
        }

        public static AmtStorageWrapper.AmtStorageStatus Storage_RemoveApplication(
            IntPtr SessionHandle
            )
        {
            // Has the same single-argument shape as Storage_UnregisterApplication and forwards
            // only the session handle.
            if (Utils.is64Bit())
                return AmtStorageWrapper64.Storage_RemoveApplication(SessionHandle);
            else
                return AmtStorageWrapper32.Storage_RemoveApplication(SessionHandle);
        }

        public static AmtStorageWrapper.AmtStorageStatus Storage_GetBytesAvailable(
            IntPtr SessionHandle,
            out IntPtr BytesAvailable
            )
        {
            // BytesAvailable is an out IntPtr, so its width follows the process bitness, like the
            // other pointer-sized results.
            if (Utils.is64Bit())
                return AmtStorageWrapper64.Storage_GetBytesAvailable(SessionHandle, out BytesAvailable);
            else
                return AmtStorageWrapper32.Storage_GetBytesAvailable(SessionHandle, out BytesAvailable);
        }

        //----------------------------------------------------------------------------------------
        // Block Management APIs
        //----------------------------------------------------------------------------------------

        // The block owner is automatically added as one of the allowed writers
        // and readers to the REGION.
        //
        public static AmtStorageWrapper.AmtStorageStatus Storage_AllocateBlock(
            IntPtr SessionHandle,
            UInt32 BytesRequested,
            bool BlockHidden,
            IntPtr BlockName,
            out IntPtr BlockHandle
            )
        {
            // BlockHandle comes back as an out IntPtr, while the block methods below take
            // BlockHandle as UInt32, so callers convert between the two. BlockName is a raw
            // pointer here, whereas Storage_SetBlockName takes a managed string.
            if (Utils.is64Bit())
                return AmtStorageWrapper64.Storage_AllocateBlock(SessionHandle, BytesRequested, BlockHidden, BlockName, out BlockHandle);
            else
                return AmtStorageWrapper32.Storage_AllocateBlock(SessionHandle, BytesRequested, BlockHidden, BlockName, out BlockHandle);
        }

        public static AmtStorageWrapper.AmtStorageStatus Storage_GetAllocatedBlocks(
            IntPtr SessionHandle,
            UInt32 BlockOwnerApplication,
            UInt32 StartIndex,
            out UIntPtr TotalAllocatedBlockCount,
            ref UIntPtr BlockHandleCount,
            IntPtr BlockHandles
            )
        {
            // Unlike Storage_GetRegisteredApplications, the count passed in and out is ref UIntPtr
            // rather than ref UInt32, so the caller supplies a pointer-sized value. BlockHandles
            // points at memory the caller owns.
            if (Utils.is64Bit())
                return AmtStorageWrapper64.Storage_GetAllocatedBlocks(SessionHandle, BlockOwnerApplication, StartIndex, out TotalAllocatedBlockCount, ref BlockHandleCount, BlockHandles);
            else
                return AmtStorageWrapper32.Storage_GetAllocatedBlocks(SessionHandle, BlockOwnerApplication, StartIndex, out TotalAllocatedBlockCount, ref BlockHandleCount, BlockHandles);
        }

        public static AmtStorageWrapper.AmtStorageStatus Storage_GetBlockAttributes(
            IntPtr SessionHandle,
            UInt32 BlockHandle,
            ref IntPtr BlockAttributes
            )
        {
            // BlockAttributes is ref IntPtr, so the wrapper may replace the pointer itself rather
            // than only write through it.
            if (Utils.is64Bit())
                return AmtStorageWrapper64.Storage_GetBlockAttributes(SessionHandle, BlockHandle, ref BlockAttributes);
            else
                return AmtStorageWrapper32.Storage_GetBlockAttributes(SessionHandle, BlockHandle, ref BlockAttributes);
        }

        public static AmtStorageWrapper.AmtStorageStatus Storage_DeallocateBlock(
            IntPtr SessionHandle,
            UInt32 BlockHandle
            )
        {
            // Forwards only the session and block handle. No local bookkeeping of allocated blocks
            // needs updating, because the class keeps none.
            if (Utils.is64Bit())
                return AmtStorageWrapper64.Storage_DeallocateBlock(SessionHandle, BlockHandle);
            else
                return AmtStorageWrapper32.Storage_DeallocateBlock(SessionHandle, BlockHandle);
        }

        public static AmtStorageWrapper.AmtStorageStatus Storage_WriteBlock(
            IntPtr SessionHandle,
            UInt32 BlockHandle,
            UInt32 ByteOffset,
            UInt32 ByteCount,
            out UIntPtr BytesWritten,
            Byte[] Data
            )
        {
            // Data is a managed byte array, while Storage_ReadBlock takes an IntPtr buffer.
            // ByteOffset and ByteCount are forwarded unchecked, so this method does not compare
            // ByteCount with Data.Length. BytesWritten is set by the chosen wrapper.
            if (Utils.is64Bit())
                return AmtStorageWrapper64.Storage_WriteBlock(SessionHandle, BlockHandle, ByteOffset, ByteCount, out BytesWritten, Data);
            else
                return AmtStorageWrapper32.Storage_WriteBlock(SessionHandle, BlockHandle, ByteOffset, ByteCount, out BytesWritten, Data);
        }

        public static AmtStorageWrapper.AmtStorageStatus Storage_ReadBlock(
            IntPtr SessionHandle,
            UInt32 BlockHandle,
            UInt32 ByteOffset,
            UInt32 ByteCount,
            out UIntPtr BytesRead,
            IntPtr Data
            )
        {
            // The caller must supply a Data buffer the wrapper can write into. ByteOffset and
            // ByteCount are not checked against that buffer here, and BytesRead carries whatever
            // value the wrapper returns.
            if (Utils.is64Bit())
                return AmtStorageWrapper64.Storage_ReadBlock(SessionHandle, BlockHandle, ByteOffset, ByteCount, out BytesRead, Data);
            else
                return AmtStorageWrapper32.Storage_ReadBlock(SessionHandle, BlockHandle, ByteOffset, ByteCount, out BytesRead, Data);
        }

        public static AmtStorageWrapper.AmtStorageStatus Storage_LockBlock(
           IntPtr SessionHandle,
           UInt32 BlockHandle
           )
        {
            // Lock state is not tracked here, so matching each lock with a later
            // Storage_UnlockBlock is left to the caller and the wrapper.
            if (Utils.is64Bit())
                return AmtStorageWrapper64.Storage_LockBlock(SessionHandle, BlockHandle);
            else
                return AmtStorageWrapper32.Storage_LockBlock(SessionHandle, BlockHandle);
        }

        public static AmtStorageWrapper.AmtStorageStatus Storage_UnlockBlock(
          IntPtr SessionHandle,
          UInt32 BlockHandle
          )
        {
            // Forwards regardless of whether this class saw a matching Storage_LockBlock, since it
            // records no locks.
            if (Utils.is64Bit())
                return AmtStorageWrapper64.Storage_UnlockBlock(SessionHandle, BlockHandle);
            else
                return AmtStorageWrapper32.Storage_UnlockBlock(SessionHandle, BlockHandle);
        }

         //Use this for block discovery. Can be used to change existing block name.
         public static AmtStorageWrapper.AmtStorageStatus Storage_SetBlockName(
            IntPtr SessionHandle,
            UInt32 BlockHandle,
            string BlockName
            )
        {
            // BlockName is a managed string here. Any marshaling or encoding of it is done by the
            // wrapper, not in this method.
            if (Utils.is64Bit())
                return AmtStorageWrapper64.Storage_SetBlockName(SessionHandle, BlockHandle, BlockName);
            else
                return AmtStorageWrapper32.Storage_SetBlockName(SessionHandle, BlockHandle, BlockName);
        }

         public static AmtStorageWrapper.AmtStorageStatus Storage_SetBlockVisibility(
            IntPtr SessionHandle,
            UInt32 BlockHandle,
            bool BlockHidden
            )
        {
            // BlockHidden is the same kind of flag that Storage_AllocateBlock takes when a block
            // is created, and it is forwarded unchanged.
            if (Utils.is64Bit())
                return AmtStorageWrapper64.Storage_SetBlockVisibility(SessionHandle, BlockHandle, BlockHidden);
            else
                return AmtStorageWrapper32.Storage_SetBlockVisibility(SessionHandle, BlockHandle, BlockHidden);
        }


        //----------------------------------------------------------------------------------------
        // Security Management APIs
        //----------------------------------------------------------------------------------------

        public static AmtStorageWrapper.AmtStorageStatus Storage_AddPermissionsGroup(
            IntPtr SessionHandle,
            UInt32 BlockHandle,
            UInt32 GroupPermissions,
            IntPtr GroupName,
            out IntPtr GroupHandle
            )
        {
            // GroupPermissions is a UInt32 here, but Storage_SetPermissionsGroupPermissions takes
            // Permissions as an IntPtr. GroupHandle comes back as an out IntPtr, while the later
            // group methods take GroupHandle as UInt32.
            if (Utils.is64Bit())
                return AmtStorageWrapper64.Storage_AddPermissionsGroup(SessionHandle, BlockHandle, GroupPermissions, GroupName, out GroupHandle);
            else
                return AmtStorageWrapper32.Storage_AddPermissionsGroup(SessionHandle, BlockHandle, GroupPermissions, GroupName, out GroupHandle);
        }

        public static AmtStorageWrapper.AmtStorageStatus Storage_GetPermissionsGroups(
            IntPtr SessionHandle,
            UInt32 BlockHandle,
            UInt32 StartIndex,
            out IntPtr TotalGroupCount,
            ref IntPtr GroupHandleCount,
            ref IntPtr GroupHandles
            )
        {
            // All three count and list arguments are IntPtr here, and GroupHandleCount and
            // GroupHandles are both ref. This differs from the UInt32 or UIntPtr counts that the
            // other listing methods use.
            if (Utils.is64Bit())
                return AmtStorageWrapper64.Storage_GetPermissionsGroups(SessionHandle, BlockHandle, StartIndex, out TotalGroupCount, ref GroupHandleCount, ref GroupHandles);
            else
                return AmtStorageWrapper32.Storage_GetPermissionsGroups(SessionHandle, BlockHandle, StartIndex, out TotalGroupCount, ref GroupHandleCount, ref GroupHandles);
        }

        public static AmtStorageWrapper.AmtStorageStatus Storage_GetPermissionsGroupAttributes(
            IntPtr SessionHandle,
            UInt32 BlockHandle,
            UInt32 GroupHandle,
            ref IntPtr GroupAttributes
            )
        {
            // GroupAttributes is ref IntPtr, following the same pattern as
            // Storage_GetBlockAttributes, so the wrapper may hand back a different pointer.
            if (Utils.is64Bit())
                return AmtStorageWrapper64.Storage_GetPermissionsGroupAttributes(SessionHandle, BlockHandle, GroupHandle, ref GroupAttributes);
            else
                return AmtStorageWrapper32.Storage_GetPermissionsGroupAttributes(SessionHandle, BlockHandle, GroupHandle, ref GroupAttributes);
        }

        public static AmtStorageWrapper.AmtStorageStatus Storage_RemovePermissionsGroup(
            IntPtr SessionHandle,
            UInt32 BlockHandle,
            UInt32 GroupHandle
            )
        {
            // Takes the block handle as well as the group handle, as every group method here does;
            // both are forwarded as given.
            if (Utils.is64Bit())
                return AmtStorageWrapper64.Storage_RemovePermissionsGroup(SessionHandle, BlockHandle, GroupHandle);
            else
                return AmtStorageWrapper32.Storage_RemovePermissionsGroup(SessionHandle, BlockHandle, GroupHandle);
        }

        public static AmtStorageWrapper.AmtStorageStatus Storage_SetPermissionsGroupName(
            IntPtr SessionHandle,
            UInt32 BlockHandle,
            UInt32 GroupHandle,
            string GroupName
            )
        {
            // GroupName is a managed string, unlike the IntPtr name given to
            // Storage_AddPermissionsGroup.
            if (Utils.is64Bit())
                return AmtStorageWrapper64.Storage_SetPermissionsGroupName(SessionHandle, BlockHandle, GroupHandle, GroupName);
            else
                return AmtStorageWrapper32.Storage_SetPermissionsGroupName(SessionHandle, BlockHandle, GroupHandle, GroupName);
        }

        public static AmtStorageWrapper.AmtStorageStatus Storage_SetPermissionsGroupPermissions(
            IntPtr SessionHandle,
            UInt32 BlockHandle,
            UInt32 GroupHandle,
            IntPtr Permissions
            )
        {
            // Permissions is a pointer passed by value, so the data it refers to is caller-owned
            // and must stay valid for the call.
            if (Utils.is64Bit())
                return AmtStorageWrapper64.Storage_SetPermissionsGroupPermissions(SessionHandle, BlockHandle, GroupHandle, Permissions);
            else
                return AmtStorageWrapper32.Storage_SetPermissionsGroupPermissions(SessionHandle, BlockHandle, GroupHandle, Permissions);
        }

        public static AmtStorageWrapper.AmtStorageStatus Storage_AddPermissionsGroupMembers(
            IntPtr SessionHandle,
            UInt32 BlockHandle,
            UInt32 GroupHandle,
            UInt32 MemberHandleCount,
            UInt32[] MemberHandles
            )
        {
            // MemberHandleCount is passed separately from MemberHandles and is not compared with
            // MemberHandles.Length here; both go to the wrapper as given.
            if (Utils.is64Bit())
                return AmtStorageWrapper64.Storage_AddPermissionsGroupMembers(SessionHandle, BlockHandle, GroupHandle, MemberHandleCount, MemberHandles);
            else
                return AmtStorageWrapper32.Storage_AddPermissionsGroupMembers(SessionHandle, BlockHandle, GroupHandle, MemberHandleCount, MemberHandles);
        }

        public static AmtStorageWrapper.AmtStorageStatus Storage_GetPermissionsGroupMembers(
            IntPtr SessionHandle,
            UInt32 BlockHandle,
            UInt32 GroupHandle,
            UInt32 StartIndex,
            out UIntPtr TotalMemberCount,
            ref UInt32 MemberHandleCount,
            IntPtr MemberHandles
            )
        {
            // Has the same listing shape as Storage_GetRegisteredApplications: an out UIntPtr
            // total, a ref UInt32 count that may come back changed, and a caller-owned pointer for
            // the handles.
            if (Utils.is64Bit())
                return AmtStorageWrapper64.Storage_GetPermissionsGroupMembers(SessionHandle, BlockHandle, GroupHandle, StartIndex, out TotalMemberCount, ref MemberHandleCount, MemberHandles);
            else
                return AmtStorageWrapper32.Storage_GetPermissionsGroupMembers(SessionHandle, BlockHandle, GroupHandle, StartIndex, out TotalMemberCount, ref MemberHandleCount, MemberHandles);
        }

        public static AmtStorageWrapper.AmtStorageStatus Storage_RemovePermissionsGroupMembers(
            IntPtr SessionHandle,
            UInt32 BlockHandle,
            UInt32 GroupHandle,
            UInt32 MemberHandleCount,
            UInt32[] MemberHandles
            )
        {
            // Mirrors the arguments of Storage_AddPermissionsGroupMembers, and again the count is
            // not checked against the array length.
            if (Utils.is64Bit())
                return AmtStorageWrapper64.Storage_RemovePermissionsGroupMembers(SessionHandle, BlockHandle, GroupHandle, MemberHandleCount, MemberHandles);
            else
                return AmtStorageWrapper32.Storage_RemovePermissionsGroupMembers(SessionHandle, BlockHandle, GroupHandle, MemberHandleCount, MemberHandles);
        }

        public static AmtStorageWrapper.AmtStorageStatus Storage_GetTimeoutValues(
            IntPtr SessionHandle,
            out UIntPtr RegistrationTimeout,
            out UIntPtr LockTimeout
            )
        {
            // Both timeouts are out parameters assigned by the chosen wrapper, and they are
            // pointer-sized like the other results.
            if (Utils.is64Bit())
                return AmtStorageWrapper64.Storage_GetTimeoutValues(SessionHandle, out RegistrationTimeout, out LockTimeout);
            else
                return AmtStorageWrapper32.Storage_GetTimeoutValues(SessionHandle, out RegistrationTimeout, out LockTimeout);
        }

        // Gets The System UUID 
        public static AmtStorageWrapper.AmtStorageStatus Storage_GetHostUUID(
            out IntPtr Uuid
            )
        {
            // Takes no session handle, unlike most calls here, so as far as this method is
            // concerned it can be made before Storage_RegisterApplicationEx.
            if (Utils.is64Bit())
                return AmtStorageWrapper64.Storage_GetHostUUID(out Uuid);
            else
                return AmtStorageWrapper32.Storage_GetHostUUID(out Uuid);
        }
        //TargetUrl: Targeted MEBX, e.g. http://127.0.0.1:16992/wsman
        public static AmtStorageWrapper.AmtStorageStatus Storage_GetAPIVersion(
            string Username, string Password, string TargetUrl,
            out IntPtr Version
            )
        {
            // Returns Version through an out IntPtr and takes no session handle. The credentials
            // and URL are forwarded as managed strings.
            if (Utils.is64Bit())
                return AmtStorageWrapper64.Storage_GetAPIVersion(Username, Password, TargetUrl, out Version);
            else
                return AmtStorageWrapper32.Storage_GetAPIVersion(Username, Password, TargetUrl, out Version);
        }

        //Obtain the API Version of AMT device
        //Username: AMT admin username, use "admin"
        //Password: AMT admin password
        //TargetUrl: Targeted MEBX, e.g. http://127.0.0.1:16992/wsman
        public static AmtStorageWrapper.AmtStorageStatus Storage_GetAPIVersionEx(
            IntPtr Version,
            string Username, string Password, string TargetUrl, 
            IntPtr AuthInfo
            )
        {
            // Unlike Storage_GetAPIVersion, Version is passed in by value, so the result goes into
            // memory the caller points at, and an extra AuthInfo pointer is forwarded.
            if (Utils.is64Bit())
                return AmtStorageWrapper64.Storage_GetAPIVersionEx(Version, Username, Password, TargetUrl, AuthInfo);
            else
                return AmtStorageWrapper32.Storage_GetAPIVersionEx(Version, Username, Password, TargetUrl, AuthInfo);
        }

        public static AmtStorageWrapper.AmtStorageStatus Storage_GetBlockWriteEraseLimit(
            IntPtr SessionHandle,
            UInt32 BlockHandle,
            out UIntPtr WriteEraseLimit
            )
        {
            // WriteEraseLimit is an out UIntPtr that the wrapper assigns for the given block.
            if (Utils.is64Bit())
                return AmtStorageWrapper64.Storage_GetBlockWriteEraseLimit(SessionHandle, BlockHandle, out WriteEraseLimit);
            else
                return AmtStorageWrapper32.Storage_GetBlockWriteEraseLimit(SessionHandle, BlockHandle, out WriteEraseLimit);
        }

        public static void Storage_GetLastNetworkError(
            IntPtr SessionHandle,
            out UIntPtr NetworkError
            )
        {
            // Returns void, unlike every other method here, so the only result is the out
            // NetworkError. Both branches assign it, which C# requires before the method returns.
            if (Utils.is64Bit())
                AmtStorageWrapper64.Storage_GetLastNetworkError(SessionHandle, out NetworkError);
            else
                AmtStorageWrapper32.Storage_GetLastNetworkError(SessionHandle, out NetworkError);
        }
    }

}
