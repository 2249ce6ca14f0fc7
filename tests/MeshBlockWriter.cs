using System;
using System.Text;
using MeshServerStandIn;

namespace AMTInfoBrowser.Tests
{
    // Writes node blocks in the layout that NodeInfoBlock.Unserialize reads.
    static class MeshBlockWriter
    {
        // A record [u16 type|u16 4+n|n bytes]; the store's data records have the same form.
        public static byte[] Record(int type, params byte[][] parts) { return new BlockWriter().Record(type, new BlockWriter().Bytes(Concat(parts))).ToArray(); }

        public static byte[] U16(int v) { return new BlockWriter().UInt16(v).ToArray(); }
        public static byte[] U32(uint v) { return new BlockWriter().UInt32(v).ToArray(); }
        public static byte[] Str(string s) { return new BlockWriter().String(s).ToArray(); }

        public static byte[] Concat(params byte[][] parts)
        {
            BlockWriter w = new BlockWriter();
            foreach (byte[] p in parts) w.Bytes(p);
            return w.ToArray();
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
