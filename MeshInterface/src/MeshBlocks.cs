/*
 * Parses the node and policy blocks that the mesh store keeps, and writes policy blocks back in
 * the same layout. Both Unserialize methods walk a block with a BlockReader: fixed big-endian
 * header fields first, then Records splits the remainder into typed sub-readers that a switch maps
 * onto fields. Any read past an end throws inside BlockReader, and each Unserialize catches every
 * exception and returns null, so a caller gets either a whole object or null.
 * PolicyInfoBlock.Serialize writes the header and record layout that its Unserialize reads.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Collections;
using System.Security.Cryptography.X509Certificates;

namespace MeshInterface
{
    /// <summary>
    /// The body of a node block (NODEINFO/NODEPUSH, the store's type 1), big-endian:
    /// [NodeID 32|u32 Serial|TrustedPolicy 32 (zeros: none)] then records [u16 type|u16 4+n|n bytes]:
    /// 1 computer [u32 AgentVersion|u32 AgentType|u16 n|Name|u16 n|OsDesc], required;
    /// 2 management engine [u8 provisioningstate|u8 provisioningmode|u8 TlsEnabled|PlatformId 16|
    ///   hostmac 6|dedicatedmac 6|Version (rest)]; 3 reflector [u16 HttpPort|u16 TlsPort];
    /// 4 admin credentials (RSA-OAEP for the mesh key of "user\0password\0"); 5 guest account
    /// [u16 n|GuestUser|u16 n|GuestPassword]. Strings are UTF-8; unknown records are skipped.
    /// </summary>
    public class NodeInfoBlock
    {
        public class ComputerInformation { public uint AgentVersion; public uint AgentType; public string Name; public string OsDesc; }
        public class MeInformation
        {
            public int provisioningstate;
            public int provisioningmode;
            public bool TlsEnabled;
            public Guid PlatformId;
            public byte[] hostmac;
            public byte[] dedicatedmac;
            public string Version;
            public string GuestUser = null;
            public string GuestPassword = null;
        }
        public class ReflectorInformation { public ushort HttpPort; public ushort TlsPort; }

        /// <summary>
        /// The caller's array itself, not a copy, so later changes to that array show here.
        /// </summary>
        public byte[] RawBlock;
        public byte[] NodeID;
        public uint Serial;
        public byte[] TrustedPolicy = null;
        public byte[] MeAdminCredentials = null;
        public ComputerInformation ComputerInfo;
        public MeInformation MeInfo = null;
        public ReflectorInformation MeReflector = null;

        public string NodeIdHex { get { return MeshUtils.BytesToHex(NodeID); } }
        public string TrustedPolicyHex { get { return (TrustedPolicy == null) ? null : MeshUtils.BytesToHex(TrustedPolicy); } }

        public static NodeInfoBlock Unserialize(byte[] block)
        {
            try
            {
                BlockReader r = new BlockReader(block, 0, block.Length);
                NodeInfoBlock n = new NodeInfoBlock();
                n.RawBlock = block;
                // Bytes throws when the block is shorter than the 68-byte header (32 + 4 + 32),
                // and the catch turns that into null.
                n.NodeID = r.Bytes(32);
                n.Serial = r.UInt32();
                n.TrustedPolicy = r.Bytes(32);
                // An all-zero policy field is stored as null, so TrustedPolicyHex then returns
                // null too.
                if (Array.TrueForAll(n.TrustedPolicy, b => b == 0)) n.TrustedPolicy = null;
                // Each record gets its own reader bounded to its body, so a field read past a
                // record's end throws even when the block has more bytes. A later record of the
                // same type overwrites the fields of an earlier one; unknown types fall through
                // the switch.
                foreach (BlockReader rec in r.Records())
                {
                    switch (rec.Type)
                    {
                        case 1:
                            n.ComputerInfo = new ComputerInformation();
                            n.ComputerInfo.AgentVersion = rec.UInt32();
                            n.ComputerInfo.AgentType = rec.UInt32();
                            n.ComputerInfo.Name = rec.String();
                            n.ComputerInfo.OsDesc = rec.String();
                            break;
                        case 2:
                            // Record 5 may come first and create MeInfo; reusing it keeps the
                            // guest fields already read.
                            if (n.MeInfo == null) n.MeInfo = new MeInformation();
                            // Each of these three is one byte, so provisioningstate and
                            // provisioningmode range from 0 to 255 and any nonzero byte means TLS
                            // is on.
                            n.MeInfo.provisioningstate = rec.Bytes(1)[0];
                            n.MeInfo.provisioningmode = rec.Bytes(1)[0];
                            n.MeInfo.TlsEnabled = rec.Bytes(1)[0] != 0;
                            // Guid's byte-array constructor reads its first three fields
                            // little-endian, so the Guid's text form does not show the 16 bytes in
                            // wire order.
                            n.MeInfo.PlatformId = new Guid(rec.Bytes(16));
                            n.MeInfo.hostmac = rec.Bytes(6);
                            n.MeInfo.dedicatedmac = rec.Bytes(6);
                            // The version has no length prefix: a record body of exactly 31 bytes
                            // (3 + 16 + 6 + 6) yields an empty string.
                            n.MeInfo.Version = rec.Rest();
                            break;
                        case 3:
                            n.MeReflector = new ReflectorInformation();
                            n.MeReflector.HttpPort = rec.UInt16();
                            n.MeReflector.TlsPort = rec.UInt16();
                            break;
                        case 4:
                            // Kept as the encrypted bytes of the whole record body; nothing here
                            // decrypts them.
                            n.MeAdminCredentials = rec.Bytes(rec.Left);
                            break;
                        case 5:
                            if (n.MeInfo == null) n.MeInfo = new MeInformation();
                            n.MeInfo.GuestUser = rec.String();
                            n.MeInfo.GuestPassword = rec.String();
                            break;
                    }
                }
                // A block without record 1 is rejected, so every NodeInfoBlock returned has
                // ComputerInfo set.
                return (n.ComputerInfo == null) ? null : n;
            }
            catch (Exception) { return null; }
        }
    }

    /// <summary>
    /// The body of a policy block (POLICY, the store's type 17), big-endian:
    /// [PolicyID 32|u32 Serial|u32 WebPermissionFlags1] then records [u16 type|u16 4+n|n bytes]:
    /// 1 Name, 2 Certificate (DER), 3 MeshAdminPrivateCert (PFX), 4 WebService, 5 WebServiceDNS.
    /// Strings are UTF-8; absent records leave the field null.
    /// </summary>
    public class PolicyInfoBlock
    {
        [Flags]
        public enum WebServicePermissionFlags : uint
        {
            WakeupOperationAllowed = 1,
            SleepOperationAllowed = 2,
            ResetOperationAllowed = 4,
            TCPRelayAllowed = 8,
            AlertMessagesAllowed = 16,
            RemoteTerminalAllowed = 32,
            FileTransfersAllowed = 64,
            RemoteDesktopAllowed = 128,
            RemoteControlAllowed = 256,
            LocationTrackingAllowed = 512,
        }

        public byte[] PolicyID;
        public uint Serial;
        public uint WebPermissionFlags1;
        public string Name;
        public X509Certificate2 Certificate = null;
        public byte[] MeshAdminPrivateCert = null;
        public string WebService = null;
        public string WebServiceDNS = null;

        public string PolicyIdHex { get { return MeshUtils.BytesToHex(PolicyID); } }

        // Holds the mesh certificate's private key: this console administers the mesh.
        public bool IsAdmin() { return (Certificate != null) && Certificate.HasPrivateKey; }

        /// <summary>
        /// Tests one bit: with WebPermissionFlags1 = 12, TCPRelayAllowed (8) gives true and
        /// WakeupOperationAllowed (1) gives false.
        /// </summary>
        public bool IsWebServiceAllowed(WebServicePermissionFlags flag) { return (WebPermissionFlags1 & (uint)flag) != 0; }

        public static PolicyInfoBlock Unserialize(byte[] block)
        {
            try
            {
                BlockReader r = new BlockReader(block, 0, block.Length);
                PolicyInfoBlock p = new PolicyInfoBlock();
                p.PolicyID = r.Bytes(32);
                p.Serial = r.UInt32();
                p.WebPermissionFlags1 = r.UInt32();
                foreach (BlockReader rec in r.Records())
                {
                    switch (rec.Type)
                    {
                        // Unlike the node block's strings, policy strings have no u16 length
                        // prefix: the record's whole body is the string.
                        case 1: p.Name = rec.Rest(); break;
                        // Certificate bytes that X509Certificate2 cannot parse throw, and the
                        // whole block comes back null.
                        case 2: p.Certificate = new X509Certificate2(rec.Bytes(rec.Left)); break;
                        case 3: p.MeshAdminPrivateCert = rec.Bytes(rec.Left); break;
                        case 4: p.WebService = rec.Rest(); break;
                        case 5: p.WebServiceDNS = rec.Rest(); break;
                    }
                }
                // No record is required, unlike the node block: a bare 40-byte header yields a
                // policy whose Name is null.
                return p;
            }
            catch (Exception) { return null; }
        }

        /// <summary>
        /// Writes records in type order 1 to 5 and skips null fields, so Unserialize on the result
        /// restores the same fields. The certificate goes out as its DER bytes only, without any
        /// private key it holds.
        /// </summary>
        public byte[] Serialize()
        {
            MemoryStream ms = new MemoryStream();
            // PolicyID must hold at least 32 bytes; only the first 32 are written.
            ms.Write(PolicyID, 0, 32);
            // The cast to int only lets HostToNetworkOrder be reused; the bits are kept, so a
            // Serial of 0x80000000 is written as 80 00 00 00.
            ms.Write(BitConverter.GetBytes(IPAddress.HostToNetworkOrder((int)Serial)), 0, 4);
            ms.Write(BitConverter.GetBytes(IPAddress.HostToNetworkOrder((int)WebPermissionFlags1)), 0, 4);
            WriteRecord(ms, 1, (Name == null) ? null : Encoding.UTF8.GetBytes(Name));
            WriteRecord(ms, 2, (Certificate == null) ? null : Certificate.GetRawCertData());
            WriteRecord(ms, 3, MeshAdminPrivateCert);
            WriteRecord(ms, 4, (WebService == null) ? null : Encoding.UTF8.GetBytes(WebService));
            WriteRecord(ms, 5, (WebServiceDNS == null) ? null : Encoding.UTF8.GetBytes(WebServiceDNS));
            return ms.ToArray();
        }

        /// <summary>
        /// The length field counts the 4-byte header: a 10-byte name is written as 00 01 00 0E and
        /// then its 10 bytes. The short cast keeps the low 16 bits, which the reader takes back as
        /// unsigned.
        /// </summary>
        private static void WriteRecord(MemoryStream ms, short type, byte[] data)
        {
            if (data == null) return;
            ms.Write(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(type)), 0, 2);
            ms.Write(BitConverter.GetBytes(IPAddress.HostToNetworkOrder((short)(4 + data.Length))), 0, 2);
            ms.Write(data, 0, data.Length);
        }
    }

    /// <summary>
    /// Reads big-endian fields and [u16 type|u16 4+n|n bytes] records; throws past its end.
    /// </summary>
    internal class BlockReader
    {
        private byte[] data;
        /// <summary>
        /// start and end bound this reader's part of the array, and ptr is the next byte to read;
        /// sub-readers point into the same array, not into copies.
        /// </summary>
        private int start, ptr, end;
        public int Type;

        public BlockReader(byte[] data, int offset, int length) { this.data = data; start = ptr = offset; end = offset + length; }

        // A record with its 4-byte header.
        public byte[] Whole() { byte[] r = new byte[end - start + 4]; Array.Copy(data, start - 4, r, 0, r.Length); return r; }

        public int Left { get { return end - ptr; } }

        public byte[] Bytes(int n)
        {
            // The check comes before the copy, so a short block throws InvalidDataException
            // instead of reading into the next record, and a failed read leaves ptr unchanged.
            if (n < 0 || n > Left) throw new InvalidDataException();
            byte[] r = new byte[n];
            Array.Copy(data, ptr, r, 0, n);
            ptr += n;
            return r;
        }

        /// <summary>
        /// Big-endian: bytes 01 02 give 258.
        /// </summary>
        public ushort UInt16() { byte[] b = Bytes(2); return (ushort)((b[0] << 8) | b[1]); }
        /// <summary>
        /// C# evaluates the left operand first, so the first UInt16 read becomes the high half.
        /// </summary>
        public uint UInt32() { return ((uint)UInt16() << 16) | UInt16(); }
        /// <summary>
        /// A length-prefixed string: 00 03 followed by three UTF-8 bytes.
        /// </summary>
        public string String() { return Encoding.UTF8.GetString(Bytes(UInt16())); }
        public string Rest() { return Encoding.UTF8.GetString(Bytes(Left)); }

        // Reads every record up front, so a record running past the end fails the whole block.
        public ArrayList Records()
        {
            ArrayList list = new ArrayList();
            while (Left > 0)
            {
                int type = UInt16();
                int len = UInt16();
                // A length below 4 cannot cover its own header and fails the block; exactly 4
                // gives an empty record.
                if (len < 4) throw new InvalidDataException();
                BlockReader rec = new BlockReader(data, ptr, len - 4);
                rec.Type = type;
                // Moves this reader past the body that the sub-reader now covers, so the next loop
                // reads the next record's header.
                Bytes(len - 4);
                list.Add(rec);
            }
            return list;
        }
    }
}
