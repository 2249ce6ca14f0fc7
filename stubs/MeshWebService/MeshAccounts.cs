// Stand-in for the generated SOAP client of the mesh server's account web service
// (MeshAccounts.asmx): the calls that MeshService makes, as document/literal SOAP over HTTP(S).
// stubs/MeshServer answers them.
using System.Web.Services;
using System.Web.Services.Protocols;

namespace MeshInterface.MeshWebService
{
    [WebServiceBinding(Name = "MeshAccountsSoap", Namespace = "http://tempuri.org/")]
    public class MeshAccounts : SoapHttpClientProtocol
    {
        const string Ns = "http://tempuri.org/";

        [SoapDocumentMethod(Ns + "GetChallenge", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public byte[] GetChallenge() { return (byte[])Invoke("GetChallenge", new object[0])[0]; }

        [SoapDocumentMethod(Ns + "GetMeshUserRights", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string[] GetMeshUserRights(byte[] signature) { return (string[])Invoke("GetMeshUserRights", new object[] { signature })[0]; }

        [SoapDocumentMethod(Ns + "SetMeshUserRights", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public bool SetMeshUserRights(byte[] signature, string username, short rights) { return (bool)Invoke("SetMeshUserRights", new object[] { signature, username, rights })[0]; }

        [SoapDocumentMethod(Ns + "DeleteMesh", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public bool DeleteMesh(byte[] signature) { return (bool)Invoke("DeleteMesh", new object[] { signature })[0]; }

        [SoapDocumentMethod(Ns + "GetCiraChallenge", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public byte[] GetCiraChallenge() { return (byte[])Invoke("GetCiraChallenge", new object[0])[0]; }

        [SoapDocumentMethod(Ns + "BindCiraCertificate", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public int BindCiraCertificate(byte[] signature, byte[] ciraSignature) { return (int)Invoke("BindCiraCertificate", new object[] { signature, ciraSignature })[0]; }

        [SoapDocumentMethod(Ns + "UnBindCiraCertificate", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public bool UnBindCiraCertificate(byte[] signature, byte[] nodeid) { return (bool)Invoke("UnBindCiraCertificate", new object[] { signature, nodeid })[0]; }
    }
}
