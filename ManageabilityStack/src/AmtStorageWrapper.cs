/*
 * Declares the native storage library's entry points twice, once for its 64-bit build and once for
 * its 32-bit build, with the same signatures in both, so a caller picks the class that matches the
 * process (IntPtr.Size of 8 or 4) and makes the same calls. Every entry point except Storage_Test
 * and Storage_GetLastNetworkError returns the shared AmtStorageStatus. The runtime loads a DLL
 * only when one of its methods is first called, so a missing file or one of the wrong bitness
 * fails then, with DllNotFoundException or BadImageFormatException.
 */
using System;
using System.Runtime.InteropServices;

namespace ManageabilityStack
{
    /// <summary>
    /// Holds only the status enum, so both import classes return one type and callers compare
    /// against one Success whichever build they use. Any other code the library returns still
    /// converts to the enum without error; it simply has no name, and ToString gives its number.
    /// </summary>
    public class AmtStorageWrapper
    {
        // The native storage library's status codes.
        public enum AmtStorageStatus : uint { Success = 0 }
    }

    /// <summary>
    /// The entry points of the native third-party storage library, 64-bit build.
    /// </summary>
    public static class AmtStorageWrapper64
    {
        /// <summary>
        /// Being const lets the name appear inside the DllImport attributes. The name has no path,
        /// so Windows' usual DLL search applies, beginning with the application directory.
        /// </summary>
        const string Library = "AmtStorage64.dll";
        /// <summary>
        /// Takes no arguments and returns a plain Int32, not a status. Since it needs no session, a
        /// call to it makes the runtime load the DLL, so a load failure shows up before any other
        /// call.
        /// </summary>
        [DllImport(Library)] public static extern Int32 Storage_Test();
        /// <summary>
        /// With ref, the caller's current values go in and the library may overwrite them; with
        /// out, nothing goes in. All three are pointer-sized, so they are 8 bytes wide here.
        /// </summary>
        [DllImport(Library)] public static extern AmtStorageWrapper.AmtStorageStatus Storage_Initialize(ref UIntPtr LibMajorVersion, ref UIntPtr LibMinorVersion, out UIntPtr LibBuildNumber);
        [DllImport(Library)] public static extern AmtStorageWrapper.AmtStorageStatus Storage_Uninitialize();
        [DllImport(Library)] public static extern AmtStorageWrapper.AmtStorageStatus Storage_InitializeCOMinThread();
        [DllImport(Library)] public static extern AmtStorageWrapper.AmtStorageStatus Storage_UninitializeCOMinThread();
        /// <summary>
        /// Under DllImport's default CharSet, the string parameters cross as null-terminated ANSI
        /// copies, and a null string becomes a null pointer. The IntPtr names and AuthInfo cross as
        /// raw addresses, so the caller allocates and frees that memory and chooses its encoding.
        /// </summary>
        [DllImport(Library)] public static extern AmtStorageWrapper.AmtStorageStatus Storage_RegisterApplicationEx(out IntPtr SessionHandle, String Username, String Password, String TargetUrl, IntPtr MachineUUID, IntPtr VendorName, IntPtr AppName, IntPtr EnterpriseName, IntPtr AuthInfo);
        /// <summary>
        /// The ref UInt32 count lets the library read the caller's value and write a new one.
        /// AppHandles is a raw address, so the caller owns that memory and must keep it valid for
        /// the whole call.
        /// </summary>
        [DllImport(Library)] public static extern AmtStorageWrapper.AmtStorageStatus Storage_GetRegisteredApplications(IntPtr SessionHandle, UInt32 StartIndex, out UIntPtr TotalRegisteredAppCount, ref UInt32 AppHandleCount, IntPtr AppHandles);
        [DllImport(Library)] public static extern AmtStorageWrapper.AmtStorageStatus Storage_GetCurrentApplicationHandle(IntPtr SessionHandle, out IntPtr AppHandle);
        [DllImport(Library)] public static extern AmtStorageWrapper.AmtStorageStatus Storage_GetApplicationAttributes(IntPtr SessionHandle, UInt32 ApplicationBeingRequested, IntPtr ApplicationAttributes);
        [DllImport(Library)] public static extern AmtStorageWrapper.AmtStorageStatus Storage_UnregisterApplication(IntPtr SessionHandle);
        [DllImport(Library)] public static extern AmtStorageWrapper.AmtStorageStatus Storage_RemoveApplication(IntPtr SessionHandle);
        [DllImport(Library)] public static extern AmtStorageWrapper.AmtStorageStatus Storage_GetBytesAvailable(IntPtr SessionHandle, out IntPtr BytesAvailable);
        /// <summary>
        /// By default, BlockHidden is marshalled as a 4-byte Win32 BOOL. The handle comes back as
        /// an IntPtr, while the block calls below take a UInt32. In a 64-bit process,
        /// IntPtr.ToInt32 throws OverflowException when the value exceeds Int32.MaxValue.
        /// </summary>
        [DllImport(Library)] public static extern AmtStorageWrapper.AmtStorageStatus Storage_AllocateBlock(IntPtr SessionHandle, UInt32 BytesRequested, bool BlockHidden, IntPtr BlockName, out IntPtr BlockHandle);
        /// <summary>
        /// Here the in/out count is a ref UIntPtr, 8 bytes in this class, so the caller's variable
        /// must be a UIntPtr and not a UInt32.
        /// </summary>
        [DllImport(Library)] public static extern AmtStorageWrapper.AmtStorageStatus Storage_GetAllocatedBlocks(IntPtr SessionHandle, UInt32 BlockOwnerApplication, UInt32 StartIndex, out UIntPtr TotalAllocatedBlockCount, ref UIntPtr BlockHandleCount, IntPtr BlockHandles);
        /// <summary>
        /// Passes the address of the caller's IntPtr, so the library can read the pointer stored
        /// there and replace it. Only the pointer value crosses; the memory it points to is not
        /// marshalled.
        /// </summary>
        [DllImport(Library)] public static extern AmtStorageWrapper.AmtStorageStatus Storage_GetBlockAttributes(IntPtr SessionHandle, UInt32 BlockHandle, ref IntPtr BlockAttributes);
        [DllImport(Library)] public static extern AmtStorageWrapper.AmtStorageStatus Storage_DeallocateBlock(IntPtr SessionHandle, UInt32 BlockHandle);
        /// <summary>
        /// The byte array is passed as a pointer to its first element and stays pinned for the
        /// call. ByteCount travels separately, and the marshaller does not check it against
        /// Data.Length.
        /// </summary>
        [DllImport(Library)] public static extern AmtStorageWrapper.AmtStorageStatus Storage_WriteBlock(IntPtr SessionHandle, UInt32 BlockHandle, UInt32 ByteOffset, UInt32 ByteCount, out UIntPtr BytesWritten, Byte[] Data);
        /// <summary>
        /// Unlike the write, the target here is a raw IntPtr. The caller supplies the memory and
        /// copies the bytes out afterwards, for example with Marshal.Copy.
        /// </summary>
        [DllImport(Library)] public static extern AmtStorageWrapper.AmtStorageStatus Storage_ReadBlock(IntPtr SessionHandle, UInt32 BlockHandle, UInt32 ByteOffset, UInt32 ByteCount, out UIntPtr BytesRead, IntPtr Data);
        [DllImport(Library)] public static extern AmtStorageWrapper.AmtStorageStatus Storage_LockBlock(IntPtr SessionHandle, UInt32 BlockHandle);
        [DllImport(Library)] public static extern AmtStorageWrapper.AmtStorageStatus Storage_UnlockBlock(IntPtr SessionHandle, UInt32 BlockHandle);
        /// <summary>
        /// The name is a managed string here, converted to an ANSI copy for the call, whereas
        /// AllocateBlock takes its name as a raw IntPtr.
        /// </summary>
        [DllImport(Library)] public static extern AmtStorageWrapper.AmtStorageStatus Storage_SetBlockName(IntPtr SessionHandle, UInt32 BlockHandle, string BlockName);
        [DllImport(Library)] public static extern AmtStorageWrapper.AmtStorageStatus Storage_SetBlockVisibility(IntPtr SessionHandle, UInt32 BlockHandle, bool BlockHidden);
        [DllImport(Library)] public static extern AmtStorageWrapper.AmtStorageStatus Storage_AddPermissionsGroup(IntPtr SessionHandle, UInt32 BlockHandle, UInt32 GroupPermissions, IntPtr GroupName, out IntPtr GroupHandle);
        /// <summary>
        /// All three trailing values are pointer-sized. GroupHandles is passed by ref, so the
        /// library receives the address of the caller's pointer variable.
        /// </summary>
        [DllImport(Library)] public static extern AmtStorageWrapper.AmtStorageStatus Storage_GetPermissionsGroups(IntPtr SessionHandle, UInt32 BlockHandle, UInt32 StartIndex, out IntPtr TotalGroupCount, ref IntPtr GroupHandleCount, ref IntPtr GroupHandles);
        [DllImport(Library)] public static extern AmtStorageWrapper.AmtStorageStatus Storage_GetPermissionsGroupAttributes(IntPtr SessionHandle, UInt32 BlockHandle, UInt32 GroupHandle, ref IntPtr GroupAttributes);
        [DllImport(Library)] public static extern AmtStorageWrapper.AmtStorageStatus Storage_RemovePermissionsGroup(IntPtr SessionHandle, UInt32 BlockHandle, UInt32 GroupHandle);
        [DllImport(Library)] public static extern AmtStorageWrapper.AmtStorageStatus Storage_SetPermissionsGroupName(IntPtr SessionHandle, UInt32 BlockHandle, UInt32 GroupHandle, string GroupName);
        [DllImport(Library)] public static extern AmtStorageWrapper.AmtStorageStatus Storage_SetPermissionsGroupPermissions(IntPtr SessionHandle, UInt32 BlockHandle, UInt32 GroupHandle, IntPtr Permissions);
        /// <summary>
        /// A UInt32 array is blittable and is passed as a pointer to its first element.
        /// MemberHandleCount is sent separately and is not checked against the array's length.
        /// </summary>
        [DllImport(Library)] public static extern AmtStorageWrapper.AmtStorageStatus Storage_AddPermissionsGroupMembers(IntPtr SessionHandle, UInt32 BlockHandle, UInt32 GroupHandle, UInt32 MemberHandleCount, UInt32[] MemberHandles);
        [DllImport(Library)] public static extern AmtStorageWrapper.AmtStorageStatus Storage_GetPermissionsGroupMembers(IntPtr SessionHandle, UInt32 BlockHandle, UInt32 GroupHandle, UInt32 StartIndex, out UIntPtr TotalMemberCount, ref UInt32 MemberHandleCount, IntPtr MemberHandles);
        [DllImport(Library)] public static extern AmtStorageWrapper.AmtStorageStatus Storage_RemovePermissionsGroupMembers(IntPtr SessionHandle, UInt32 BlockHandle, UInt32 GroupHandle, UInt32 MemberHandleCount, UInt32[] MemberHandles);
        [DllImport(Library)] public static extern AmtStorageWrapper.AmtStorageStatus Storage_GetTimeoutValues(IntPtr SessionHandle, out UIntPtr RegistrationTimeout, out UIntPtr LockTimeout);
        [DllImport(Library)] public static extern AmtStorageWrapper.AmtStorageStatus Storage_GetHostUUID(out IntPtr Uuid);
        /// <summary>
        /// Takes credentials and a target URL as strings rather than a session handle. Version
        /// comes back as a pointer value whose contents the caller must read.
        /// </summary>
        [DllImport(Library)] public static extern AmtStorageWrapper.AmtStorageStatus Storage_GetAPIVersion(string Username, string Password, string TargetUrl, out IntPtr Version);
        [DllImport(Library)] public static extern AmtStorageWrapper.AmtStorageStatus Storage_GetAPIVersionEx(IntPtr Version, string Username, string Password, string TargetUrl, IntPtr AuthInfo);
        [DllImport(Library)] public static extern AmtStorageWrapper.AmtStorageStatus Storage_GetBlockWriteEraseLimit(IntPtr SessionHandle, UInt32 BlockHandle, out UIntPtr WriteEraseLimit);
        /// <summary>
        /// Returns void, so it is the one call with no status to check; its only result is the
        /// pointer-sized NetworkError.
        /// </summary>
        [DllImport(Library)] public static extern void Storage_GetLastNetworkError(IntPtr SessionHandle, out UIntPtr NetworkError);
    }

    /// <summary>
    /// The entry points of the native third-party storage library, 32-bit build.
    /// </summary>
    public static class AmtStorageWrapper32
    {
        /// <summary>
        /// These are the same entry points for the 32-bit build. A 64-bit process cannot load this
        /// DLL, and a 32-bit process cannot load the 64-bit one; either mismatch raises
        /// BadImageFormatException.
        /// </summary>
        const string Library = "AmtStorage32.dll";
        [DllImport(Library)] public static extern Int32 Storage_Test();
        /// <summary>
        /// In this class every IntPtr and UIntPtr is 4 bytes wide, so the version values and every
        /// later handle, count and pointer cross as 32-bit values.
        /// </summary>
        [DllImport(Library)] public static extern AmtStorageWrapper.AmtStorageStatus Storage_Initialize(ref UIntPtr LibMajorVersion, ref UIntPtr LibMinorVersion, out UIntPtr LibBuildNumber);
        [DllImport(Library)] public static extern AmtStorageWrapper.AmtStorageStatus Storage_Uninitialize();
        [DllImport(Library)] public static extern AmtStorageWrapper.AmtStorageStatus Storage_InitializeCOMinThread();
        [DllImport(Library)] public static extern AmtStorageWrapper.AmtStorageStatus Storage_UninitializeCOMinThread();
        /// <summary>
        /// On x86 the default DllImport calling convention is Winapi, which is stdcall there, and
        /// these declarations use that default. On x64 there is a single convention, so the setting
        /// has no effect in the 64-bit class.
        /// </summary>
        [DllImport(Library)] public static extern AmtStorageWrapper.AmtStorageStatus Storage_RegisterApplicationEx(out IntPtr SessionHandle, String Username, String Password, String TargetUrl, IntPtr MachineUUID, IntPtr VendorName, IntPtr AppName, IntPtr EnterpriseName, IntPtr AuthInfo);
        [DllImport(Library)] public static extern AmtStorageWrapper.AmtStorageStatus Storage_GetRegisteredApplications(IntPtr SessionHandle, UInt32 StartIndex, out UIntPtr TotalRegisteredAppCount, ref UInt32 AppHandleCount, IntPtr AppHandles);
        [DllImport(Library)] public static extern AmtStorageWrapper.AmtStorageStatus Storage_GetCurrentApplicationHandle(IntPtr SessionHandle, out IntPtr AppHandle);
        [DllImport(Library)] public static extern AmtStorageWrapper.AmtStorageStatus Storage_GetApplicationAttributes(IntPtr SessionHandle, UInt32 ApplicationBeingRequested, IntPtr ApplicationAttributes);
        [DllImport(Library)] public static extern AmtStorageWrapper.AmtStorageStatus Storage_UnregisterApplication(IntPtr SessionHandle);
        [DllImport(Library)] public static extern AmtStorageWrapper.AmtStorageStatus Storage_RemoveApplication(IntPtr SessionHandle);
        [DllImport(Library)] public static extern AmtStorageWrapper.AmtStorageStatus Storage_GetBytesAvailable(IntPtr SessionHandle, out IntPtr BytesAvailable);
        /// <summary>
        /// In this process the returned block handle already fits in 32 bits, so IntPtr.ToInt32
        /// cannot overflow when it is narrowed.
        /// </summary>
        [DllImport(Library)] public static extern AmtStorageWrapper.AmtStorageStatus Storage_AllocateBlock(IntPtr SessionHandle, UInt32 BytesRequested, bool BlockHidden, IntPtr BlockName, out IntPtr BlockHandle);
        /// <summary>
        /// Here the ref UIntPtr count is 4 bytes, the same size as the UInt32 counts of the other
        /// listing calls.
        /// </summary>
        [DllImport(Library)] public static extern AmtStorageWrapper.AmtStorageStatus Storage_GetAllocatedBlocks(IntPtr SessionHandle, UInt32 BlockOwnerApplication, UInt32 StartIndex, out UIntPtr TotalAllocatedBlockCount, ref UIntPtr BlockHandleCount, IntPtr BlockHandles);
        [DllImport(Library)] public static extern AmtStorageWrapper.AmtStorageStatus Storage_GetBlockAttributes(IntPtr SessionHandle, UInt32 BlockHandle, ref IntPtr BlockAttributes);
        [DllImport(Library)] public static extern AmtStorageWrapper.AmtStorageStatus Storage_DeallocateBlock(IntPtr SessionHandle, UInt32 BlockHandle);
        [DllImport(Library)] public static extern AmtStorageWrapper.AmtStorageStatus Storage_WriteBlock(IntPtr SessionHandle, UInt32 BlockHandle, UInt32 ByteOffset, UInt32 ByteCount, out UIntPtr BytesWritten, Byte[] Data);
        [DllImport(Library)] public static extern AmtStorageWrapper.AmtStorageStatus Storage_ReadBlock(IntPtr SessionHandle, UInt32 BlockHandle, UInt32 ByteOffset, UInt32 ByteCount, out UIntPtr BytesRead, IntPtr Data);
        [DllImport(Library)] public static extern AmtStorageWrapper.AmtStorageStatus Storage_LockBlock(IntPtr SessionHandle, UInt32 BlockHandle);
        [DllImport(Library)] public static extern AmtStorageWrapper.AmtStorageStatus Storage_UnlockBlock(IntPtr SessionHandle, UInt32 BlockHandle);
        [DllImport(Library)] public static extern AmtStorageWrapper.AmtStorageStatus Storage_SetBlockName(IntPtr SessionHandle, UInt32 BlockHandle, string BlockName);
        [DllImport(Library)] public static extern AmtStorageWrapper.AmtStorageStatus Storage_SetBlockVisibility(IntPtr SessionHandle, UInt32 BlockHandle, bool BlockHidden);
        [DllImport(Library)] public static extern AmtStorageWrapper.AmtStorageStatus Storage_AddPermissionsGroup(IntPtr SessionHandle, UInt32 BlockHandle, UInt32 GroupPermissions, IntPtr GroupName, out IntPtr GroupHandle);
        [DllImport(Library)] public static extern AmtStorageWrapper.AmtStorageStatus Storage_GetPermissionsGroups(IntPtr SessionHandle, UInt32 BlockHandle, UInt32 StartIndex, out IntPtr TotalGroupCount, ref IntPtr GroupHandleCount, ref IntPtr GroupHandles);
        [DllImport(Library)] public static extern AmtStorageWrapper.AmtStorageStatus Storage_GetPermissionsGroupAttributes(IntPtr SessionHandle, UInt32 BlockHandle, UInt32 GroupHandle, ref IntPtr GroupAttributes);
        [DllImport(Library)] public static extern AmtStorageWrapper.AmtStorageStatus Storage_RemovePermissionsGroup(IntPtr SessionHandle, UInt32 BlockHandle, UInt32 GroupHandle);
        [DllImport(Library)] public static extern AmtStorageWrapper.AmtStorageStatus Storage_SetPermissionsGroupName(IntPtr SessionHandle, UInt32 BlockHandle, UInt32 GroupHandle, string GroupName);
        [DllImport(Library)] public static extern AmtStorageWrapper.AmtStorageStatus Storage_SetPermissionsGroupPermissions(IntPtr SessionHandle, UInt32 BlockHandle, UInt32 GroupHandle, IntPtr Permissions);
        [DllImport(Library)] public static extern AmtStorageWrapper.AmtStorageStatus Storage_AddPermissionsGroupMembers(IntPtr SessionHandle, UInt32 BlockHandle, UInt32 GroupHandle, UInt32 MemberHandleCount, UInt32[] MemberHandles);
        [DllImport(Library)] public static extern AmtStorageWrapper.AmtStorageStatus Storage_GetPermissionsGroupMembers(IntPtr SessionHandle, UInt32 BlockHandle, UInt32 GroupHandle, UInt32 StartIndex, out UIntPtr TotalMemberCount, ref UInt32 MemberHandleCount, IntPtr MemberHandles);
        [DllImport(Library)] public static extern AmtStorageWrapper.AmtStorageStatus Storage_RemovePermissionsGroupMembers(IntPtr SessionHandle, UInt32 BlockHandle, UInt32 GroupHandle, UInt32 MemberHandleCount, UInt32[] MemberHandles);
        [DllImport(Library)] public static extern AmtStorageWrapper.AmtStorageStatus Storage_GetTimeoutValues(IntPtr SessionHandle, out UIntPtr RegistrationTimeout, out UIntPtr LockTimeout);
        [DllImport(Library)] public static extern AmtStorageWrapper.AmtStorageStatus Storage_GetHostUUID(out IntPtr Uuid);
        [DllImport(Library)] public static extern AmtStorageWrapper.AmtStorageStatus Storage_GetAPIVersion(string Username, string Password, string TargetUrl, out IntPtr Version);
        [DllImport(Library)] public static extern AmtStorageWrapper.AmtStorageStatus Storage_GetAPIVersionEx(IntPtr Version, string Username, string Password, string TargetUrl, IntPtr AuthInfo);
        [DllImport(Library)] public static extern AmtStorageWrapper.AmtStorageStatus Storage_GetBlockWriteEraseLimit(IntPtr SessionHandle, UInt32 BlockHandle, out UIntPtr WriteEraseLimit);
        /// <summary>
        /// As in the 64-bit class, there is no status; NetworkError comes back as a 4-byte value
        /// here.
        /// </summary>
        [DllImport(Library)] public static extern void Storage_GetLastNetworkError(IntPtr SessionHandle, out UIntPtr NetworkError);
    }
}
