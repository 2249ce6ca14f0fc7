using System;
using System.IO;
using System.Net;
using System.Text;

namespace AMTInfoBrowser.Tests
{
    // Writes node blocks in the layout that NodeInfoBlock.Unserialize reads.
    static class MeshBlockWriter
    {
        // A record [u16 type|u16 4+n|n bytes]; the store's data records have the same form.
        public static byte[] Record(int type, params byte[][] parts)
        {
            MemoryStream ms = new MemoryStream();
            foreach (byte[] p in parts) ms.Write(p, 0, p.Length);
            return Concat(U16(type), U16(4 + (int)ms.Length), ms.ToArray());
        }

        public static byte[] U16(int v) { return BitConverter.GetBytes(IPAddress.HostToNetworkOrder((short)v)); }
        public static byte[] U32(uint v) { return BitConverter.GetBytes(IPAddress.HostToNetworkOrder((int)v)); }
        public static byte[] Str(string s) { byte[] b = Encoding.UTF8.GetBytes(s); return Concat(U16(b.Length), b); }

        public static byte[] Concat(params byte[][] parts)
        {
            MemoryStream ms = new MemoryStream();
            foreach (byte[] p in parts) ms.Write(p, 0, p.Length);
            return ms.ToArray();
        }

        public static byte[] Id(byte fill) { byte[] id = new byte[32]; for (int i = 0; i < 32; i++) id[i] = fill; return id; }

        // A node block body: identity, serial, trusted policy and a computer record, then the given records.
        public static byte[] Node(byte[] nodeid, uint serial, byte[] policy, string name, params byte[][] records)
        {
            byte[] computer = Record(1, U32(7), U32(1), Str(name), Str("Windows NT 6.1.7601"));
            return Concat(nodeid, U32(serial), policy ?? new byte[32], computer, Concat(records));
        }

        public static byte[] MeRecord(int state, int mode, bool tls, string version)
        {
            return Record(2, new byte[] { (byte)state, (byte)mode, (byte)(tls ? 1 : 0) }, Guid.Parse("11223344-5566-7788-99aa-bbccddeeff00").ToByteArray(), new byte[] { 1, 2, 3, 4, 5, 6 }, new byte[] { 6, 5, 4, 3, 2, 1 }, Encoding.UTF8.GetBytes(version));
        }
    }
}
