/*
 * Starts an agent on port 16990 for each test and checks how the console's mesh classes talk to
 * it. It covers node discovery through MeshControl and the global MeshStore, messages sent and
 * answered through MeshAgentAccess, and a UDP tunnel opened through MeshSwarmServer against a
 * MeshServer on a free port. It also covers mesh user rights read from a MeshAccountsService and
 * the signer that MeshUtils.VerifyMsg reports. xUnit builds a new instance for every test, so the
 * constructor starts a fresh agent and Dispose stops it each time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using MeshAgentStandIn;
using MeshInterface;
using MeshServerStandIn;
using Xunit;
using static AMTInfoBrowser.Tests.MeshSwarmServerTests;

namespace AMTInfoBrowser.Tests
{
    // The local agent's side of 004 against the agent stand-in on its port, 16990.
    [Collection("MeshStore")]
    public class MeshAgentTests : IDisposable
    {
        /// <summary>
        /// Nodes[0] is the device the agent reports (its id starts A1A1), and Nodes[1] is the
        /// agent's own node.
        /// </summary>
        MeshServerData data = MeshServerData.Load("meshserver.xml");
        MeshAgent agent;
        /// <summary>
        /// Loaded once and shared by every test that starts a server.
        /// </summary>
        static readonly X509Certificate2 ServerCert = new X509Certificate2("server.pfx", "meshserver");

        public MeshAgentTests()
        {
            agent = new MeshAgent(data, "LAB-PC2");
            agent.Start(16990);
        }

        public void Dispose() { agent.Stop(); }

        [Fact]
        public void MeshControlAddsTheNodesTheAgentReports()
        {
            List<string> seen = new List<string>();
            NodeTrak device = null;
            // The callback can run on another thread, hence the lock. A node without info is
            // logged as "?", and the first node carrying engine info becomes the device.
            MeshControl control = new MeshControl((s, action, node) => { lock (seen) seen.Add(action + " " + (node.NodeInfo == null ? "?" : node.NodeInfo.ComputerInfo.Name)); if (node.NodeInfo != null && node.NodeInfo.MeInfo != null) device = node; }, null, null, false);
            try
            {
                // The node can appear before its address is known, so this waits for both.
                WaitFor(() => device != null && device.GetIntelAmtAddress() != null);
                Assert.Same(device, MeshStore.GetGlobalStore().Nodes["A1A1A1A1A1A1A1A1A1A1A1A1A1A1A1A1A1A1A1A1A1A1A1A1A1A1A1A1A1A1A1A1"]);
                Assert.Equal(new object[] { "LAB-PC1", IPAddress.Loopback, LinkTrak.ConnectionState.IntelAmt, LinkTrak.PowerState.S0 }, new object[] { device.NodeInfo.ComputerInfo.Name, device.GetIntelAmtAddress(), device.state, device.power });
                Assert.Contains("Add LAB-PC2", seen);          // the agent's own node
                Assert.Contains("Add LAB-PC1", seen);          // its block, then how the agent reaches it
                Assert.Contains("Change LAB-PC1", seen);
                Assert.Equal(MeshStore.GetGlobalStore().SelfNodeId, data.Nodes[1].Id);
            }
            finally { control.Dispose(); }
            // Disposing the control also clears the global store, so the next test starts without
            // one.
            Assert.Null(MeshStore.GetGlobalStore());
        }

        [Fact]
        public void AMessageReachesTheAgentAndItsAnswerComesBack()
        {
            MeshAgentAccess access = new MeshAgentAccess();
            List<string> answers = new List<string>();
            access.OnMessage += (s, source, port, message, cluster) => { lock (answers) answers.Add(MeshUtils.BytesToHex(source).Substring(0, 4) + " " + port + " " + MeshUtils.BytesToHex(message) + " " + MeshUtils.BytesToHex(cluster)); };
            WaitFor(() => access.IsConnected && access.Agents.Count == 1);
            byte[] self = access.SeldId, device = MeshUtils.HexToBytes(data.Nodes[0].Id);
            // The last two header bytes hold 36, the block's full length: 4 header bytes plus 32
            // zero bytes.
            byte[] ping = new byte[] { 0, (byte)ProtocolBlocks.PING, 0, 36 }.Concat(new byte[32]).ToArray();

            // Port 7 goes to the agent's own node with no cluster bytes; port 8 goes to the device
            // with cluster byte C1, which the answer echoes back.
            Assert.True(access.SendMessage(self, 7, ping, 0, null));
            Assert.True(access.SendMessage(device, 8, ping, 0, new byte[] { 0xC1 }));
            WaitFor(() => answers.Count == 2);
            // An empty cluster leaves a trailing space in the logged answer.
            Assert.Contains("B2B2 7 " + MeshUtils.BytesToHex(MeshServer.Block(ProtocolBlocks.NODEID, self)) + " ", answers);
            Assert.Contains("A1A1 8 0006000800000002 C1", answers);       // no route to a node without an agent
            // The device is also recorded as reached through Intel AMT.
            Assert.Equal(LinkTrak.ConnectionState.IntelAmt, ((MeshComm.TargetInformation)access.Agents[data.Nodes[0].Id]).state);
        }

        [Fact]
        public void AUdpTunnelToTheAgentCarriesDataBothWays()
        {
            MeshServer standin = new MeshServer(data, ServerCert);
            standin.Start(0);
            MeshSwarmServer s = new MeshSwarmServer(new MeshServiceInfo("Stand-in", "127.0.0.1", standin.Port, standin.KeyHash, null, false, null), "admin", "P@ssw0rd");
            // Automatic updates fill Meshs and each mesh's nodes without further requests; the
            // wait below polls until they are there.
            s.AutoUpdateMeshs = true; s.AutoUpdateNodes = true;
            try
            {
                s.Connect();
                WaitFor(() => s.Meshs != null && s.Meshs[0].nodes != null);
                MeshAgentUdpTunnel tunnel = s.CreateUdpTunnel(s.Meshs[0].nodes.Single(n => n.computername == "LAB-PC2"));
                MemoryStream received = new MemoryStream();
                // Reporting every byte as consumed keeps the tunnel from handing the same data
                // over again.
                tunnel.OnData += (MeshAgentUdpTunnel t, byte[] d, out uint consumed) => { lock (received) received.Write(d, 0, d.Length); consumed = (uint)d.Length; };
                bool mtuRaised = false;
                tunnel.OnDebug += (t, message) => { if (message.StartsWith("We raised the MTU")) mtuRaised = true; };
                tunnel.Connect();
                WaitFor(() => tunnel.CurrentState == MeshAgentUdpTunnel.State.Connected);
                // Once connected, larger packets are tried: over loopback they come back.
                WaitFor(() => mtuRaised);

                // Byte values cycle through 0 to 255, so any lost or reordered datagram shows up
                // in the comparison.
                byte[] sent = Enumerable.Range(0, 3000).Select(i => (byte)i).ToArray();     // more than one datagram
                tunnel.Send(sent, 0, sent.Length);
                // OnData runs on the tunnel's thread, so reads of the stream take the same lock.
                WaitFor(() => { lock (received) return received.Length == sent.Length; });
                Assert.Equal(sent, received.ToArray());
                tunnel.Dispose();
                // The state is already Disconnected when Dispose returns, with no wait.
                Assert.Equal(MeshAgentUdpTunnel.State.Disconnected, tunnel.CurrentState);
            }
            finally { s.Disconnect(); standin.Stop(); }
        }

        [Fact]
        public void MeshServiceReadsTheRightsOfTheMeshItsCertificateAdministers()
        {
            MeshServer standin = new MeshServer(data, ServerCert);
            MeshAccountsService web = new MeshAccountsService(standin);
            web.Start(0);
            // The console trusts the stand-in's certificate as the mesh server's, by its key hash.
            ServicePointManager.ServerCertificateValidationCallback = (sender, cert, chain, errors) => MeshUtils.BytesToHex(MeshUtils.GetKeyHash(new X509Certificate2(cert))) == standin.KeyHash;
            try
            {
                MeshService service = new MeshService("127.0.0.1:" + web.Port, null);
                X509Certificate2 meshAdmin = new X509Certificate2("mesh-lab.pfx", "mesh", X509KeyStorageFlags.Exportable);
                // Rights come back as "user:value" strings.
                Assert.Equal(new[] { "admin:65535", "viewer:1" }, service.GetMeshUserRights(meshAdmin));

                // Setting a user's rights to 0 removes that user from the list.
                Assert.True(service.SetMeshUserRights(meshAdmin, "viewer", 0));
                Assert.Equal(new[] { "admin:65535" }, service.GetMeshUserRights(meshAdmin));

                // A certificate that is no mesh's gets nothing.
                X509Certificate2 other = new X509Certificate2("data/mesh-admin.pfx", "test", X509KeyStorageFlags.Exportable);
                // The call may return null rather than an empty array, so both count as no rights.
                Assert.Empty(service.GetMeshUserRights(other) ?? new string[0]);
                Assert.False(service.SetMeshUserRights(other, "viewer", 1));

                // A signed message that carries another certificate besides the signer's names the signer.
                System.Security.Cryptography.Pkcs.SignedCms cms = new System.Security.Cryptography.Pkcs.SignedCms(new System.Security.Cryptography.Pkcs.ContentInfo(new byte[] { 1, 2, 3 }));
                // EndCertOnly puts only the signer's own certificate in the message, next to the
                // one added below.
                System.Security.Cryptography.Pkcs.CmsSigner signer = new System.Security.Cryptography.Pkcs.CmsSigner(other) { IncludeOption = X509IncludeOption.EndCertOnly };
                signer.Certificates.Add(meshAdmin);     // encoded before the signer's
                cms.ComputeSignature(signer);
                byte[] content;
                X509Certificate2 sender;
                // VerifyMsg gives back the signed content and the certificate that signed it.
                Assert.True(MeshUtils.VerifyMsg(cms.Encode(), out content, out sender));
                Assert.Equal(other.Thumbprint, sender.Thumbprint);
            }
            finally { web.Stop(); ServicePointManager.ServerCertificateValidationCallback = null; }
        }
    }
}
