/*
 * Exercises the global MeshStore through its public entry points. Raw buffers built with
 * MeshBlockWriter go in through AddData, policies through SetPolicyBlock, and contacts and links
 * through SetTargetContact, SetTargetBlocks and SetMetadata. Each test then reads the result back
 * from the store's lookups and from the events it raised. The three store events are all written
 * into one list of strings, so a test can assert their exact order. A few tests check MeshUtils
 * helpers on their own: identity encoding, file hashing and status strings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using MeshInterface;
using Xunit;
using static AMTInfoBrowser.Tests.MeshBlockWriter;

namespace AMTInfoBrowser.Tests
{
    // MeshStore is one global store: these tests run one at a time, each on a new store.
    [Collection("MeshStore")]
    public class MeshStoreTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance of this class for each test, so this initializer and the
        /// event subscriptions run once per test.
        /// </summary>
        MeshStore store = MeshStore.GetGlobalStoreCreate();
        /// <summary>
        /// The test's event log: each entry is a short string, compared in order against the
        /// expected list.
        /// </summary>
        List<string> events = new List<string>();
        /// <summary>
        /// The certificate is loaded with its private key. Later tests depend on this, since only a
        /// policy holding this key can open sealed admin credentials.
        /// </summary>
        static readonly X509Certificate2 AdminCert = new X509Certificate2("data/mesh-admin.pfx", "test", X509KeyStorageFlags.Exportable);
        /// <summary>
        /// Used as the policy id and as each node's trusted policy, so nodes built with it trust
        /// the block that Policy() builds.
        /// </summary>
        static readonly byte[] MeshId = MeshUtils.GetKeyHash(AdminCert);

        public MeshStoreTests()
        {
            // The node id is shortened to its first two hex digits; for example, Id(0xAB) is
            // logged as "Added AB".
            store.OnNodeStateUpdated += (s, a, n) => events.Add(a + " " + n.NodeIdHex.Substring(0, 2));
            // The entry is the action, the word "policy" and the policy's name, for example "Added
            // policy Lab mesh".
            store.OnPolicyUpdated += (s, a, p) => events.Add(a + " policy " + p.Name);
            // A null node means the address is no longer tracked, and " gone" is appended.
            store.OnNodeTargetUpdated += (s, addr, n) => events.Add("target " + addr + (n == null ? " gone" : ""));
        }

        public void Dispose() { store.Dispose(); }

        /// <summary>
        /// Only the serial and the certificate vary; the tests that only care about serial ordering
        /// pass a null certificate. The flags allow wakeup and TCP relay only, so remote desktop
        /// tests as not allowed.
        /// </summary>
        static PolicyInfoBlock Policy(uint serial, X509Certificate2 cert)
        {
            PolicyInfoBlock p = new PolicyInfoBlock();
            p.PolicyID = MeshId; p.Serial = serial; p.Name = "Lab mesh";
            p.WebPermissionFlags1 = (uint)(PolicyInfoBlock.WebServicePermissionFlags.WakeupOperationAllowed | PolicyInfoBlock.WebServicePermissionFlags.TCPRelayAllowed);
            p.WebService = "https://127.0.0.1/mesh"; p.Certificate = cert;
            return p;
        }

        [Fact]
        public void NodeAndPolicyBlocksFedThroughAddDataComeBackOutWithTheirFields()
        {
            // A certificate rebuilt from the raw data holds no private key. The test expects the
            // thumbprint to match but IsAdmin() to be false.
            byte[] policy = Policy(3, new X509Certificate2(AdminCert.GetRawCertData())).Serialize();
            // The records are: type 2 for the ME info, type 3 for two u16 ports, type 4 for the
            // sealed admin credential bytes, and type 5 for the guest user and password. Type 99
            // is unknown; it must not stop parsing and must survive into SaveNodeBlocks.
            byte[] node = Node(Id(0xAB), 5, MeshId, "LAB-PC",
                MeRecord(2, 1, true, "8.1.20"), Record(3, U16(16992), U16(0)), Record(4, new byte[] { 9, 8, 7 }),
                Record(5, Str("guest"), Str("guestpw")), Record(99, new byte[] { 1 }));
            // Data record type 17 carries a policy and type 1 carries a node. Because the policy
            // comes first, its "Added" event comes first.
            byte[] data = Concat(Record(17, policy), Record(1, node));

            store.AddData(data);

            // The policy is keyed by the hex of its id.
            PolicyInfoBlock p = (PolicyInfoBlock)store.Policies[MeshUtils.BytesToHex(MeshId)];
            // No DNS name was set, so WebServiceDNS stays null.
            Assert.Equal(new object[] { "Lab mesh", 3u, "https://127.0.0.1/mesh", null, false }, new object[] { p.Name, p.Serial, p.WebService, p.WebServiceDNS, p.IsAdmin() });
            Assert.Equal(AdminCert.Thumbprint, p.Certificate.Thumbprint);
            Assert.True(p.IsWebServiceAllowed(PolicyInfoBlock.WebServicePermissionFlags.TCPRelayAllowed));
            Assert.False(p.IsWebServiceAllowed(PolicyInfoBlock.WebServicePermissionFlags.RemoteDesktopAllowed));

            // Nodes are keyed by the hex of their 32-byte id.
            NodeTrak nt = store.GetNodeTrak(MeshUtils.BytesToHex(Id(0xAB)));
            NodeInfoBlock n = nt.NodeInfo;
            // Agent version 7 and agent type 1 come from the computer record that Node() always
            // writes.
            Assert.Equal(new object[] { 5u, p.PolicyIdHex, "LAB-PC", "Windows NT 6.1.7601", 7u, 1u }, new object[] { n.Serial, n.TrustedPolicyHex, n.ComputerInfo.Name, n.ComputerInfo.OsDesc, n.ComputerInfo.AgentVersion, n.ComputerInfo.AgentType });
            Assert.Equal(new object[] { 2, 1, true, "8.1.20", "guest", "guestpw" }, new object[] { n.MeInfo.provisioningstate, n.MeInfo.provisioningmode, n.MeInfo.TlsEnabled, n.MeInfo.Version, n.MeInfo.GuestUser, n.MeInfo.GuestPassword });
            // hostmac is read from the first 6-byte group of the ME record; the reversed group
            // after it is not checked here.
            Assert.Equal("010203040506", MeshUtils.BytesToHex(n.MeInfo.hostmac));
            Assert.Equal(new ushort[] { 16992, 0 }, new ushort[] { n.MeReflector.HttpPort, n.MeReflector.TlsPort });
            Assert.Equal(new byte[] { 9, 8, 7 }, n.MeAdminCredentials);
            // The status string is built from the ME record: its version, its mode, its TLS flag
            // and its state.
            Assert.Equal("Intel® AMT 8.1.20, Enterprise with TLS, Mesh Active", MeshUtils.GetIntelAmtState(n));
            Assert.Equal(new[] { "Added policy Lab mesh", "Added AB" }, events);

            // What the store saves is what it was given.
            Assert.Equal(Record(1, node), store.SaveNodeBlocks());
        }

        /// <summary>
        /// Serials decide replacement. Node serial 4 loses to 5, and 6 replaces it. A policy at the
        /// same serial 3 is ignored without an event, and serial 4 replaces it.
        /// </summary>
        [Fact]
        public void OnlyANewerSerialReplacesABlock()
        {
            string hex = MeshUtils.BytesToHex(Id(1));
            store.AddData(Concat(Record(17, Policy(3, null).Serialize()), Record(1, Node(Id(1), 5, MeshId, "OLD"))));
            // The setup's "Added" events are dropped so that only the updates are compared.
            events.Clear();
            // The older serial is dropped silently, which is why no event for it appears in the
            // list.
            store.AddData(Record(1, Node(Id(1), 4, MeshId, "OLDER")));
            Assert.Equal("OLD", store.GetNodeName(hex));
            store.AddData(Record(1, Node(Id(1), 6, MeshId, "NEW")));
            Assert.Equal("NEW", store.GetNodeName(hex));

            PolicyInfoBlock same = Policy(3, null); same.Name = "Same serial";
            store.SetPolicyBlock(same);
            PolicyInfoBlock newer = Policy(4, null); newer.Name = "Renamed";
            store.SetPolicyBlock(newer);
            // A newer policy tells about the nodes that trust it.
            Assert.Equal(new[] { "Updated 01", "Updated policy Renamed", "Updated 01" }, events);
        }

        [Fact]
        public void ShortOrMalformedBlocksAreRefused()
        {
            byte[] good = Node(Id(2), 1, null, "PC");
            Assert.NotNull(NodeInfoBlock.Unserialize(good));
            // 40 bytes is shorter than the fixed 68-byte head: the 32-byte id, the 4-byte serial
            // and the 32-byte policy.
            Assert.Null(NodeInfoBlock.Unserialize(new byte[40]));
            // This is exactly the 68-byte head, with nothing after it.
            Assert.Null(NodeInfoBlock.Unserialize(Concat(Id(2), U32(1), new byte[32])));                 // no computer record
            // The header declares 40 bytes, but only 4 + 3 = 7 are there.
            Assert.Null(NodeInfoBlock.Unserialize(Concat(good, U16(2), U16(40), new byte[3])));         // record past the end
            // A declared length of 2 is below the 4-byte header itself.
            Assert.Null(NodeInfoBlock.Unserialize(Concat(good, U16(2), U16(2))));                       // record shorter than its header
            // A 35-byte policy buffer is refused.
            Assert.Null(PolicyInfoBlock.Unserialize(new byte[35]));
            // The trailing record declares 9 bytes, but only its 4 header bytes and 2 more follow.
            Assert.Null(PolicyInfoBlock.Unserialize(Concat(Id(3), U32(1), U32(0), U16(1), U16(9), new byte[2])));

            // A data record running past the end stops the load; the records before it stay.
            byte[] data = Concat(Record(1, good), U16(1), U16(200), new byte[10]);
            // The record declaring 200 bytes has only 10 after its header, so the load stops
            // there. The good node before it stays.
            store.AddData(data);
            // A 10-byte node block is too short to unserialize, so the only node in the store is
            // still the good one.
            store.AddData(Record(1, new byte[10]));
            Assert.Single(store.Nodes.Values);
        }

        [Fact]
        public void AdminCredentialsNeedTheMeshKeyElseGuestOnesAreGiven()
        {
            // Record 4 holds "user\0password\0" RSA-encrypted with OAEP padding (the true
            // argument) under the mesh certificate's public key.
            byte[] sealedCreds = ((RSACryptoServiceProvider)AdminCert.PublicKey.Key).Encrypt(Encoding.UTF8.GetBytes("admin\0P@ssw0rd\0"), true);
            // This is sealed under a fresh 1024-bit key, so the mesh key cannot open it.
            byte[] otherKey = new RSACryptoServiceProvider(1024).Encrypt(Encoding.UTF8.GetBytes("admin\0other\0"), true);
            store.AddData(Record(1, Node(Id(4), 1, MeshId, "A", MeRecord(2, 1, false, "8"), Record(4, sealedCreds), Record(5, Str("g"), Str("gp")))));
            store.AddData(Record(1, Node(Id(5), 1, MeshId, "B", MeRecord(2, 1, false, "8"), Record(4, otherKey), Record(5, Str("g"), Str("gp")))));
            NodeInfoBlock a = store.GetNodeInfo(MeshUtils.BytesToHex(Id(4))), b = store.GetNodeInfo(MeshUtils.BytesToHex(Id(5)));

            // This copy has no private key, so the sealed record cannot be read and the guest pair
            // from record 5 is returned.
            store.SetPolicyBlock(Policy(1, new X509Certificate2(AdminCert.GetRawCertData())));
            Assert.Equal(new[] { "g", "gp" }, store.GetBestAmtAdminCredentials(a));     // not the mesh administrator

            // Serial 2 replaces the public-only policy with one whose certificate carries the
            // private key.
            store.SetPolicyBlock(Policy(2, AdminCert));
            Assert.Equal(new[] { "admin", "P@ssw0rd" }, store.GetBestAmtAdminCredentials(a));
            Assert.Equal(new[] { "g", "gp" }, store.GetBestAmtAdminCredentials(b));     // sealed for another key
        }

        [Fact]
        public void AddressesTrackTheirNodeAndTimeOut()
        {
            // SetTargetContact takes the node's hex id and the address it was reached at. The last
            // argument here is null.
            string hex = MeshUtils.BytesToHex(Id(6));
            IPAddress addr = IPAddress.Parse("127.0.0.2");
            store.AddData(Record(1, Node(Id(6), 1, null, "PC")));
            events.Clear();
            // A direct contact marks the node as running its agent and powered on, and makes its
            // address active.
            NodeTrak nt = store.SetTargetContact(hex, addr, null);
            Assert.Equal(new object[] { LinkTrak.ConnectionState.AgentRunning, LinkTrak.PowerState.S0, true }, new object[] { nt.state, nt.power, store.GetTarget(addr).Active });
            Assert.Equal(new[] { "Updated 06", "Updated 06", "target 127.0.0.2" }, events);     // its state, then its address

            events.Clear();
            store.RemoveOldTargets(DateTime.Now.AddSeconds(10));                         // quiet for 10 s: inactive
            Assert.False(store.GetTarget(addr).Active);
            Assert.Equal(LinkTrak.ConnectionState.Unknown, nt.state);
            store.RemoveOldTargets(DateTime.Now.AddSeconds(101));                        // quiet for 100 s: gone
            Assert.Null(store.GetTarget(addr));
            Assert.Empty(nt.DetectedAddresses);
            store.RemoveOldNodes(DateTime.Now.AddSeconds(241));                          // unseen for 4 minutes: removed
            Assert.Null(store.GetNodeTrak(hex));
            Assert.Equal(new[] { "Updated 06", "target 127.0.0.2 gone", "Removed 06" }, events);

            // A link-local address without a scope takes the scope of the address that it reached.
            store.SetTargetContact(hex, IPAddress.Parse("fe80::1"), IPAddress.Parse("fe80::2%3"));
            // The scope 3 is copied from fe80::2%3 onto fe80::1, so the target is found only under
            // its scoped form.
            Assert.NotNull(store.GetTarget(IPAddress.Parse("fe80::1%3")));
        }

        [Fact]
        public void IdentitiesAndFileHashes()
        {
            // An identity comes back; its random bytes change the rest of it too.
            string one = MeshUtils.EncodeMeshId(1234, "AB-site"), two = MeshUtils.EncodeMeshId(1234, "AB-site");
            // Both encodings decode back to 1234 with the same site string.
            Assert.Equal(new[] { 1234, 1234 }, new[] { MeshUtils.DecodeMeshId(one, "AB-site"), MeshUtils.DecodeMeshId(two, "AB-site") });
            // Substring(3) drops a three-character prefix and Skip(3) drops the first three
            // decoded bytes. What is left must differ between two encodings of the same values.
            Assert.NotEqual(Convert.FromBase64String(one.Substring(3)).Skip(3), Convert.FromBase64String(two.Substring(3)).Skip(3));

            // A file that another holds open for writing is hashed all the same.
            string path = System.IO.Path.GetTempFileName();
            System.IO.File.WriteAllText(path, "hashed");
            // The writer shares only Read, so HashFile must open the file with a share mode that
            // tolerates an existing writer.
            using (System.IO.FileStream writer = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.ReadWrite, System.IO.FileShare.Read))
                Assert.Equal(SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("hashed")), MeshUtils.HashFile(new System.IO.FileInfo(path)));
            System.IO.File.Delete(path);
        }

        // A node's metadata: [u16 count|u16 length|36 more header bytes] then [node id 32|u32 serial] for each node it links to.
        [Fact]
        public void MetadataLinksANodeToTheNodesItLists()
        {
            // Both nodes are added, so node 8 is already known when node 7's metadata names it.
            store.AddData(Concat(Record(1, Node(Id(7), 1, null, "PC7")), Record(1, Node(Id(8), 1, null, "PC8"))));
            string seven = MeshUtils.BytesToHex(Id(7));
            // One entry is 36 bytes: a 32-byte node id and a u32 serial.
            byte[] entry = Concat(Id(8), U32(1));
            string[] ask;
            // A block that declares more than the buffer holds is refused.
            Assert.False(store.SetMetadata(seven, Concat(U16(1), U16(40 + 72), new byte[36], entry), 0, out ask));
            // The block declares 112 bytes (40 header + two 36-byte entries), but only 4 + 36 + 36
            // = 76 were given, so no link is made.
            Assert.Equal(0, store.TotalLinks);
            // The buffer goes on after the block: what follows is not read as one of its nodes.
            Assert.True(store.SetMetadata(seven, Concat(U16(1), U16(40 + 36), new byte[36], entry, Id(9), U32(1)), 0, out ask));
            // The declared 76 bytes cover one entry. Node 9 lies past them, and node 8 is already
            // stored, so ask comes back empty.
            Assert.Empty(ask);
            Assert.Equal(1, store.TotalLinks);
        }

        /// <summary>
        /// Builds one report from a source node about Id(target), stamped with the current time.
        /// </summary>
        static MeshComm.TargetInformation Ti(byte target, LinkTrak.ConnectionState state, LinkTrak.PowerState power)
        {
            MeshComm.TargetInformation ti = new MeshComm.TargetInformation();
            ti.targetnode = MeshUtils.BytesToHex(Id(target)); ti.state = state; ti.power = power; ti.lastcontact = DateTime.Now;
            return ti;
        }

        [Fact]
        public void LinksFromOtherNodesDecideANodesState()
        {
            string a = MeshUtils.BytesToHex(Id(0xA1)), b = MeshUtils.BytesToHex(Id(0xB1));
            // No node with this id exists until a link names it.
            NodeTrak target = store.GetNodeTrak(MeshUtils.BytesToHex(Id(0xC1)));
            Assert.Null(target);

            store.SetTargetBlocks(a, new[] { Ti(0xC1, LinkTrak.ConnectionState.Arp, LinkTrak.PowerState.Unknown) });
            // The first report creates the target's NodeTrak; the test keeps this reference and
            // checks its fields as later reports change them.
            target = store.GetNodeTrak(MeshUtils.BytesToHex(Id(0xC1)));
            Assert.Equal(LinkTrak.ConnectionState.Arp, target.state);

            // Intel AMT beats ARP; two sources that disagree otherwise lower the confidence.
            store.SetTargetBlocks(b, new[] { Ti(0xC1, LinkTrak.ConnectionState.IntelAmt, LinkTrak.PowerState.S3) });
            // TotalLinks counts one link per source and target, so a and b make 2. The power S3
            // comes from b, because a reported Unknown.
            Assert.Equal(new object[] { LinkTrak.ConnectionState.IntelAmt, LinkTrak.PowerState.S3, true, 2 }, new object[] { target.state, target.power, target.stateConfidence, store.TotalLinks });
            // S3 is shown as "Sleeping".
            Assert.Equal("Sleeping", MeshUtils.GetStatePowerString(target));
            store.SetTargetBlocks(a, new[] { Ti(0xC1, LinkTrak.ConnectionState.IntelAmt, LinkTrak.PowerState.S5) });
            // Both sources now say IntelAmt, but a reports S5 while b reports S3.
            Assert.False(target.stateConfidence);

            // A source that no longer reports the node drops its link.
            store.SetTargetBlocks(a, new MeshComm.TargetInformation[0]);
            store.SetTargetBlocks(b, new MeshComm.TargetInformation[0]);
            // With no source listing it, the target has no state, no InTargets and no links.
            Assert.Equal(new object[] { LinkTrak.ConnectionState.Unknown, null, 0 }, new object[] { target.state, target.InTargets, store.TotalLinks });
        }
    }
}
