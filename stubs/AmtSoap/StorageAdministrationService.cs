// Stand-in for the generated SOAP client proxy of the management firmware's third-party storage
// administration service: the calls that ManageabilityStack makes (stubs/AmtDevice answers them).
// The storage holds the blocks of applications of registered enterprises; an application may
// register once its vendor and name have an allocation entry (FPACL), which caps its blocks.
using System.Web.Services;
using System.Web.Services.Protocols;

namespace ManageabilityStack
{
    public class GlobalStorageAttributesType { public uint TotalStorage, TotalAllocatedStorage; }

    [WebServiceBinding(Name = "StorageAdministrationSoap", Namespace = Ns)]
    public class StorageAdministrationService : SoapHttpClientProtocol
    {
        public const string Ns = "urn:amt-device:StorageAdministration";

        private object[] Call(string method, params object[] args) { return Invoke(method, args); }

        [SoapDocumentMethod(Ns + "/GetGlobalStorageAttributes", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public uint GetGlobalStorageAttributes(out GlobalStorageAttributesType Attributes) { object[] r = Call("GetGlobalStorageAttributes"); Attributes = (GlobalStorageAttributesType)r[1]; return (uint)r[0]; }

        [SoapDocumentMethod(Ns + "/AddStorageEaclEntry", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public uint AddStorageEaclEntry(string EnterpriseName, out uint Handle) { object[] r = Call("AddStorageEaclEntry", EnterpriseName); Handle = (uint)r[1]; return (uint)r[0]; }

        [SoapDocumentMethod(Ns + "/EnumerateStorageEaclEntries", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public uint EnumerateStorageEaclEntries(out uint[] Handles) { object[] r = Call("EnumerateStorageEaclEntries"); Handles = (uint[])r[1] ?? new uint[0]; return (uint)r[0]; }

        [SoapDocumentMethod(Ns + "/GetStorageEaclEntry", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public uint GetStorageEaclEntry(uint Handle, out string EnterpriseName) { object[] r = Call("GetStorageEaclEntry", Handle); EnterpriseName = (string)r[1]; return (uint)r[0]; }

        [SoapDocumentMethod(Ns + "/RemoveStorageEaclEntry", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public uint RemoveStorageEaclEntry(uint Handle) { return (uint)Call("RemoveStorageEaclEntry", Handle)[0]; }

        [SoapDocumentMethod(Ns + "/AddStorageFpaclEntry", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public uint AddStorageFpaclEntry(string VendorName, string ApplicationName, uint AllocationSize, out uint Handle) { object[] r = Call("AddStorageFpaclEntry", VendorName, ApplicationName, AllocationSize); Handle = (uint)r[1]; return (uint)r[0]; }

        [SoapDocumentMethod(Ns + "/EnumerateStorageAllocEntries", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public uint EnumerateStorageAllocEntries(out uint[] Handles) { object[] r = Call("EnumerateStorageAllocEntries"); Handles = (uint[])r[1] ?? new uint[0]; return (uint)r[0]; }

        [SoapDocumentMethod(Ns + "/GetStorageAllocEntry", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public uint GetStorageAllocEntry(uint Handle, out string VendorName, out string ApplicationName, out uint AllocationSize)
        {
            object[] r = Call("GetStorageAllocEntry", Handle);
            VendorName = (string)r[1]; ApplicationName = (string)r[2]; AllocationSize = (uint)r[3];
            return (uint)r[0];
        }
    }
}
