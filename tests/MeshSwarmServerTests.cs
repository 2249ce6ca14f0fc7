using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using MeshInterface;
using MeshServerStandIn;
using Xunit;

namespace AMTInfoBrowser.Tests
{
    // MeshSwarmServer against the mesh server stand-in, driven as the program drives it.
    public class MeshSwarmServerTests : IDisposable
    {
        MeshServer standin;

        public MeshSwarmServerTests()
        {
            standin = new MeshServer(MeshServerData.Load("meshserver.xml"), new X509Certificate2("server.pfx", "meshserver"));
            // Port 0 lets the OS choose; the chosen port is read back through standin.Port.
            standin.Start(0);
        }

        public void Dispose() { standin.Stop(); }

        public static void WaitFor(Func<bool> done)
        {
            // Polls up to 200 times, 50 ms apart (about 10 s).
            for (int i = 0; i < 200 && !done(); i++) Thread.Sleep(50);
            // Checks once more, so that a timeout fails the test instead of falling through.
            Assert.True(done());
        }

        MeshSwarmServer Login(string user, string password)
        {
            MeshSwarmServer s = new MeshSwarmServer(new MeshServiceInfo("Stand-in", "127.0.0.1", standin.Port, standin.KeyHash, null, false, null), user, password);
            // With these flags, connecting alone requests the mesh list and loads the blocks; one
            // test turns AutoUpdateMeshs back off.
            s.AutoUpdateMeshs = true; s.AutoUpdateNodes = true; s.AutoLoadMeshBlocks = true; s.AutoLoadNodeBlocks = true;
            return s;
        }

        static MeshSwarmServer.NodeSummaryInfo Node(MeshSwarmServer s, string name)
        {
            // Only the first mesh is searched, and either list may still be null while loading.
            return (s.Meshs == null || s.Meshs[0].nodes == null) ? null : s.Meshs[0].nodes.FirstOrDefault(n => n.computername == name);
        }

        [Fact]
        public void LoginBringsTheMeshesTheirPoliciesAndNodes()
        {
            MeshSwarmServer s = Login("admin", "P@ssw0rd");
            s.Connect();
            // The push block and the policy arrive after the node list, so the wait covers all
            // three.
            WaitFor(() => Node(s, "LAB-PC1") != null && Node(s, "LAB-PC1").pushblock != null && s.PolicyBlocks.Count == 1);
            Assert.Equal(MeshSwarmServer.State.Connected, s.CurrentState);
            MeshSwarmServer.MeshSummaryInfo mesh = s.Meshs.Single();
            Assert.Equal(new object[] { "Lab", 2, 0xFFFFu }, new object[] { mesh.name, mesh.nodes.Length, mesh.rights });
            PolicyInfoBlock policy = (PolicyInfoBlock)s.PolicyBlocks[MeshUtils.BytesToHex(mesh.meshid)];
            // A policy's id is the key hash of its certificate.
            Assert.Equal(MeshUtils.BytesToHex(MeshUtils.GetKeyHash(policy.Certificate)), policy.PolicyIdHex);

            MeshSwarmServer.NodeSummaryInfo pc1 = Node(s, "LAB-PC1"), pc2 = Node(s, "LAB-PC2");
            // pc2 starts at power state 5.
            Assert.Equal(new object[] { true, false, "Device stand-in", 5u }, new object[] { pc1.intelamt, pc2.intelamt, pc1.computerdesc, pc2.powerstate });
            Assert.Equal("8.1.20", pc1.pushblock.MeInfo.Version);
            Assert.Equal(policy.PolicyIdHex, pc1.pushblock.TrustedPolicyHex);

            // A power command comes back as the node's new state.
            s.PowerCommand(pc2.nodeid, MeshSwarmServer.PowerCommandEnum.WAKEUP);
            // The wait reads pc2 itself, so the new state must land on the summary object that the
            // session has already handed out.
            WaitFor(() => pc2.powerstate == 0);
            s.Disconnect();
            Assert.Equal(MeshSwarmServer.State.Disconnected, s.CurrentState);
        }

        [Fact]
        public void AWrongPasswordIsReportedAsBadCredentials()
        {
            MeshSwarmServer s = Login("admin", "wrong");
            MeshErrorCodes? error = null;
            // Keeps the last error code raised.
            s.OnError += (sender, code, extra) => error = code;
            s.Connect();
            // Both must hold: the error is raised and the session has dropped.
            WaitFor(() => error != null && s.CurrentState == MeshSwarmServer.State.Disconnected);
            Assert.Equal(MeshErrorCodes.BADCREDENTIALS, error);
            // A failed login leaves no mesh list.
            Assert.Null(s.Meshs);
        }

        [Fact]
        public void ATcpTunnelRelaysBytesToALoopbackServerAndBack()
        {
            TcpListener echo = new TcpListener(IPAddress.Loopback, 0);
            echo.Start();
            // Accepts one connection and echoes each read back until the peer closes. The thread
            // is a background thread, so it cannot keep the test process alive.
            new Thread(() => { using (TcpClient c = echo.AcceptTcpClient()) { byte[] b = new byte[100]; int n; while ((n = c.GetStream().Read(b, 0, b.Length)) > 0) c.GetStream().Write(b, 0, n); } }) { IsBackground = true }.Start();
            MeshSwarmServer s = Login("admin", "P@ssw0rd");
            s.Connect();
            WaitFor(() => Node(s, "LAB-PC1") != null);

            // A local port in use is refused, at each start.
            MeshTcpTunnel taken = new MeshTcpTunnel(s, Node(s, "LAB-PC1").nodeid, ((IPEndPoint)echo.LocalEndpoint).Port, 16992, false, false);
            Assert.False(taken.Start());
            Assert.False(taken.Start());

            // The tunnel's far port is the echo server's port; the client connects to the tunnel's
            // localport.
            MeshTcpTunnel tunnel = s.StartFullTunnel(Node(s, "LAB-PC1").nodeid, (ushort)((IPEndPoint)echo.LocalEndpoint).Port, false, false, 0);
            using (TcpClient c = new TcpClient("127.0.0.1", tunnel.localport))
            {
                c.GetStream().Write(new byte[] { 1, 2, 3, 4 }, 0, 4);
                byte[] back = new byte[4];
                // A read may return fewer bytes than asked for, so it loops until all 4 have
                // arrived.
                for (int got = 0; got < 4;) got += c.GetStream().Read(back, got, 4 - got);
                Assert.Equal(new byte[] { 1, 2, 3, 4 }, back);
            }
            // The byte counters may trail the echoed data, so they are polled.
            WaitFor(() => tunnel.InBytes == 4 && tunnel.OutBytes == 4);
            echo.Stop();
            s.Disconnect();
        }

        [Fact]
        public void APushedPolicyComesBackInThePolicyBlocks()
        {
            // The viewer and quiet sessions both log in as the viewer account.
            MeshSwarmServer admin = Login("admin", "P@ssw0rd"), viewer = Login("viewer", "viewer");
            // A session that has not asked for the mesh list takes the blocks pushed to it as well.
            MeshSwarmServer quiet = Login("viewer", "viewer");
            quiet.AutoUpdateMeshs = false;
            admin.Connect(); viewer.Connect(); quiet.Connect();
            WaitFor(() => admin.PolicyBlocks.Count == 1 && viewer.PolicyBlocks.Count == 1 && quiet.CurrentState == MeshSwarmServer.State.Connected);
            // The round trip makes a separate copy, so the edits below leave the admin session's
            // stored block alone.
            PolicyInfoBlock policy = PolicyInfoBlock.Unserialize(((PolicyInfoBlock)admin.PolicyBlocks.Values.Cast<object>().Single()).Serialize());
            // The raised serial makes the pushed block newer than the one held.
            policy.Name = "Lab renamed"; policy.Serial++;

            admin.PushPolicy(policy);
            // The viewer sees both the new block and the renamed mesh.
            WaitFor(() => ((PolicyInfoBlock)viewer.PolicyBlocks[policy.PolicyIdHex]).Name == "Lab renamed" && viewer.Meshs[0].name == "Lab renamed");
            WaitFor(() => quiet.PolicyBlocks.Count == 1);
            MeshSwarmServer.NodeSummaryInfo pc2 = Node(viewer, "LAB-PC2");
            admin.PowerCommand(pc2.nodeid, MeshSwarmServer.PowerCommandEnum.WAKEUP);
            WaitFor(() => pc2.powerstate == 0);
            // Even after the push and the power command, quiet still has no mesh list.
            Assert.Null(quiet.Meshs);

            // A viewer may not change the mesh.
            PolicyInfoBlock mine = PolicyInfoBlock.Unserialize(policy.Serialize());
            // The serial is raised past the admin's push, so only the viewer's rights can stop
            // this one.
            mine.Name = "Taken over"; mine.Serial++;
            MeshErrorCodes? error = null;
            viewer.OnError += (sender, code, extra) => error = code;
            viewer.PushPolicy(mine);
            WaitFor(() => error == MeshErrorCodes.NOROUTE);
            Assert.Equal("Lab renamed", standin.Data.GetMesh("Lab").Policy.Name);
            // It goes on reading: the mesh list that it asks for now comes.
            quiet.QueryMeshList();
            WaitFor(() => quiet.Meshs != null);
            admin.Disconnect(); viewer.Disconnect(); quiet.Disconnect();
        }

        // Sends the stand-in's address through a proxy, and any other as it is.
        class ProxyFor : IWebProxy
        {
            public int Port; public Uri Proxy;
            public Uri GetProxy(Uri destination) { return (destination.Port == Port) ? Proxy : destination; }
            public bool IsBypassed(Uri host) { return false; }
            public ICredentials Credentials { get; set; }
        }

        [Fact]
        public void AServiceGivenByItsEndpointIsAskedForByItThroughAProxy()
        {
            TcpListener proxy = new TcpListener(IPAddress.Loopback, 0);
            proxy.Start();
            // Proxy is static and shared by all sessions, so the finally block resets it for the
            // other tests.
            MeshSwarmServer.Proxy = new ProxyFor { Port = standin.Port, Proxy = new Uri("http://127.0.0.1:" + ((IPEndPoint)proxy.LocalEndpoint).Port + "/") };
            try
            {
                // The service is given as an IPEndPoint rather than a host name.
                MeshSwarmServer s = new MeshSwarmServer(new MeshServiceInfo("Stand-in", new IPEndPoint(IPAddress.Loopback, standin.Port), standin.KeyHash, null, false, null), "admin", "P@ssw0rd");
                s.Connect();
                using (TcpClient c = proxy.AcceptTcpClient())
                {
                    // A missing request fails after 10 s instead of hanging the test.
                    c.ReceiveTimeout = 10000;
                    // Only the first request line is read and checked.
                    string request = new System.IO.StreamReader(c.GetStream()).ReadLine();
                    Assert.Equal("CONNECT 127.0.0.1:" + standin.Port + " HTTP/1.1", request);
                }
            }
            finally { MeshSwarmServer.Proxy = null; proxy.Stop(); }
        }
    }
}
