// Stand-in for the mesh server (a server that commands other machines): its users, meshes and
// nodes, read from meshserver.xml, and the node and policy blocks made from them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml.Serialization;
using MeshInterface;

namespace MeshServerStandIn
{
    public class MeshServerData
    {
        [XmlElement("User")] public List<UserData> Users = new List<UserData>();
        [XmlElement("Mesh")] public List<MeshData> Meshes = new List<MeshData>();
        [XmlElement("Node")] public List<NodeData> Nodes = new List<NodeData>();

        // Reads the file; certificate file names are taken relative to it.
        public static MeshServerData Load(string path)
        {
            MeshServerData data;
            using (FileStream fs = File.OpenRead(path)) data = (MeshServerData)new XmlSerializer(typeof(MeshServerData)).Deserialize(fs);
            string dir = Path.GetDirectoryName(Path.GetFullPath(path));
            foreach (MeshData m in data.Meshes) m.Load(dir);
            return data;
        }

        public MeshData GetMesh(string name) { return Meshes.Find(m => m.Name == name); }
        public MeshData GetMesh(byte[] id) { return Meshes.Find(m => MeshUtils.ByteArrayCompare(m.Id, id)); }
        public NodeData GetNode(byte[] id) { return Nodes.Find(n => string.Compare(n.Id, MeshUtils.BytesToHex(id), true) == 0); }
    }

    public class UserData
    {
        [XmlAttribute] public string Name;
        [XmlAttribute] public string Password;
        [XmlElement("Access")] public List<AccessData> Access = new List<AccessData>();
    }

    public class AccessData
    {
        [XmlAttribute] public string Mesh;
        [XmlAttribute] public ushort Rights;
    }

    public class MeshData
    {
        [XmlAttribute] public string Name;
        [XmlAttribute] public string Certificate;
        [XmlAttribute] public string AdminCertificate;
        [XmlAttribute] public uint Serial = 1;
        [XmlAttribute] public uint WebPermissions;
        [XmlAttribute] public string WebService;

        [XmlIgnore] public byte[] Id;
        [XmlIgnore] public PolicyInfoBlock Policy;
        [XmlIgnore] public X509Certificate2 Cert;

        internal void Load(string dir)
        {
            Cert = new X509Certificate2(Path.Combine(dir, Certificate));
            Id = MeshUtils.GetKeyHash(Cert);
            Policy = new PolicyInfoBlock();
            Policy.PolicyID = Id;
            Policy.Serial = Serial;
            Policy.Name = Name;
            Policy.WebPermissionFlags1 = WebPermissions;
            Policy.WebService = WebService;
            Policy.Certificate = Cert;
            if (AdminCertificate != null) Policy.MeshAdminPrivateCert = File.ReadAllBytes(Path.Combine(dir, AdminCertificate));
        }
    }

    public class NodeData
    {
        [XmlAttribute] public string Id;
        [XmlAttribute] public string Mesh;
        [XmlAttribute] public string Name;
        [XmlAttribute] public string Description = "";
        [XmlAttribute] public string Os = "";
        [XmlAttribute] public string Address = "127.0.0.1";
        [XmlAttribute] public uint Power;
        [XmlAttribute] public uint AgentVersion = 1;
        [XmlAttribute] public uint Serial = 1;
        [XmlAttribute] public int AgentPort;     // the node's agent (stubs/MeshAgent) on 127.0.0.1; 0: none
        public AmtData Amt;

        [XmlIgnore] public byte[] NodeId { get { return MeshUtils.HexToBytes(Id); } }

        // The node block body, in NodeInfoBlock's layout; the admin credentials are sealed for the mesh's key.
        public byte[] ToBlock(MeshData mesh)
        {
            BlockWriter w = new BlockWriter();
            w.Bytes(NodeId).UInt32(Serial).Bytes(mesh.Id);
            w.Record(1, new BlockWriter().UInt32(AgentVersion).UInt32(0).String(Name).String(Os));
            if (Amt != null)
            {
                w.Record(2, new BlockWriter().Bytes(new byte[] { (byte)Amt.State, (byte)Amt.Mode, (byte)(Amt.Tls ? 1 : 0) }).Bytes(new byte[16 + 12]).Bytes(Encoding.UTF8.GetBytes(Amt.Version)));
                if (Amt.User != null)
                {
                    RSACryptoServiceProvider key = (RSACryptoServiceProvider)mesh.Cert.PublicKey.Key;
                    w.Record(4, new BlockWriter().Bytes(key.Encrypt(Encoding.UTF8.GetBytes(Amt.User + "\0" + Amt.Password + "\0"), true)));
                }
                if (Amt.GuestUser != null) w.Record(5, new BlockWriter().String(Amt.GuestUser).String(Amt.GuestPassword));
            }
            return w.ToArray();
        }
    }

    public class AmtData
    {
        [XmlAttribute] public bool Tls;
        [XmlAttribute] public int Mode;
        [XmlAttribute] public int State;
        [XmlAttribute] public string Version = "";
        [XmlAttribute] public string User;
        [XmlAttribute] public string Password;
        [XmlAttribute] public string GuestUser;
        [XmlAttribute] public string GuestPassword;
    }

    /// <summary>
    /// Writes big-endian fields, strings as [u16 n|UTF-8] and records as [u16 type|u16 4+n|n bytes].
    /// </summary>
    public class BlockWriter
    {
        private MemoryStream ms = new MemoryStream();
        public BlockWriter Bytes(byte[] b) { ms.Write(b, 0, b.Length); return this; }
        public BlockWriter UInt16(int v) { return Bytes(new byte[] { (byte)(v >> 8), (byte)v }); }
        public BlockWriter UInt32(uint v) { return UInt16((int)(v >> 16)).UInt16((int)(v & 0xFFFF)); }
        public BlockWriter String(string s) { byte[] b = Encoding.UTF8.GetBytes(s ?? ""); return UInt16(b.Length).Bytes(b); }
        public BlockWriter Record(int type, BlockWriter body) { byte[] b = body.ToArray(); return UInt16(type).UInt16(4 + b.Length).Bytes(b); }
        public byte[] ToArray() { return ms.ToArray(); }
    }
}
