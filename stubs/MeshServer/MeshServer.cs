// Stand-in for the mesh server (a server that commands other machines): TLS on 127.0.0.1,
// speaking the block protocol of MeshSwarmServer: login, meshes, nodes, node and policy blocks,
// power commands and history, policy push, TCP relay to a node's address, errors and ping.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using MeshInterface;

namespace MeshServerStandIn
{
    public class MeshServer
    {
        public MeshServerData Data;
        private X509Certificate2 certificate;
        private TcpListener listener;
        internal List<Session> Sessions = new List<Session>();
        private UdpClient udp;                  // receives the UDP packets that clients are told to send
        internal Dictionary<int, Session> PingPackets = new Dictionary<int, Session>();

        public MeshServer(MeshServerData data, X509Certificate2 certificate) { Data = data; this.certificate = certificate; }

        // The server's own id, and the hash that a client's MeshServiceInfo must hold.
        public byte[] ServerId { get { return MeshUtils.GetKeyHash(certificate); } }
        public string KeyHash { get { return MeshUtils.BytesToHex(ServerId); } }
        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        public void Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            udp.BeginReceive(OnUdp, null);
            new Thread(delegate ()
            {
                while (true)
                {
                    TcpClient client;
                    try { client = listener.AcceptTcpClient(); } catch (Exception) { return; }
                    new Thread(delegate () { new Session(this, client).Run(); }) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        internal int UdpPort { get { return ((IPEndPoint)udp.Client.LocalEndPoint).Port; } }

        // A ping packet [i32 request id] from a client: tell it the endpoint it came from.
        private void OnUdp(IAsyncResult ar)
        {
            IPEndPoint ep = null;
            try
            {
                byte[] data = udp.EndReceive(ar, ref ep);
                int requestid = (data[0] << 24) | (data[1] << 16) | (data[2] << 8) | data[3];
                Session s;
                lock (PingPackets) PingPackets.TryGetValue(requestid, out s);
                if (s != null) s.PingResult(new byte[32], ep, requestid);
            }
            catch (ObjectDisposedException) { return; }
            catch (Exception) { }
            try { udp.BeginReceive(OnUdp, null); } catch (ObjectDisposedException) { }
        }

        // Hands a block to a node's agent.
        internal void SendToAgent(NodeData node, byte[] block)
        {
            if (node.AgentPort != 0) udp.Send(block, block.Length, new IPEndPoint(IPAddress.Loopback, node.AgentPort));
        }

        public void Stop()
        {
            udp.Close();
            listener.Stop();
            lock (Sessions) { foreach (Session s in Sessions.ToArray()) s.Close(); }
        }

        internal SslStream Authenticate(TcpClient client)
        {
            SslStream stream = new SslStream(client.GetStream(), false);
            stream.AuthenticateAsServer(certificate, false, System.Security.Authentication.SslProtocols.Tls12, false);
            return stream;
        }

        // Sends a block to every logged-in user with access to the mesh.
        internal void Broadcast(MeshData mesh, byte[] block)
        {
            lock (Sessions) { foreach (Session s in Sessions) if (s.Rights(mesh) != 0) s.Write(block); }
        }

        public static byte[] Block(ProtocolBlocks type, byte[] body) { return new BlockWriter().UInt16((int)type).UInt16(4 + body.Length).Bytes(body).ToArray(); }
    }

    internal class Session
    {
        private MeshServer server;
        private TcpClient client;
        private SslStream stream;
        private UserData user = null;
        private Dictionary<ushort, TcpClient> relays = new Dictionary<ushort, TcpClient>();

        public Session(MeshServer server, TcpClient client) { this.server = server; this.client = client; }

        public ushort Rights(MeshData mesh)
        {
            if (user == null) return 0;
            AccessData a = user.Access.Find(x => x.Mesh == mesh.Name);
            return (a == null) ? (ushort)0 : a.Rights;
        }

        public void Run()
        {
            try
            {
                stream = server.Authenticate(client);
                byte[] header = new byte[4];
                while (ReadFully(header, 4))
                {
                    int type = (header[0] << 8) | header[1], len = (header[2] << 8) | header[3];
                    if (len < 4) break;
                    byte[] body = new byte[len - 4];
                    if (!ReadFully(body, body.Length)) break;
                    if (!Process(type, body)) break;
                }
            }
            catch (Exception) { }
            Close();
        }

        private bool ReadFully(byte[] buf, int len)
        {
            for (int ptr = 0; ptr < len;) { int r = stream.Read(buf, ptr, len - ptr); if (r <= 0) return false; ptr += r; }
            return true;
        }

        public void Write(byte[] block) { lock (this) { try { stream.Write(block); } catch (Exception) { } } }

        public void Close()
        {
            lock (server.Sessions) server.Sessions.Remove(this);
            lock (relays) { foreach (TcpClient r in relays.Values) r.Close(); relays.Clear(); }
            client.Close();
        }

        private void Error(MeshErrorCodes code, int extra) { Write(MeshServer.Block(ProtocolBlocks.ERRORCODE, new BlockWriter().UInt32((uint)code).UInt32((uint)extra).ToArray())); }

        // Handles one block from the client; false closes the connection.
        private bool Process(int type, byte[] body)
        {
            if (user == null)
            {
                if (type != (int)ProtocolBlocks.USERAUTH) return false;
                string name = Encoding.UTF8.GetString(body, 1, body[0]);
                string password = Encoding.UTF8.GetString(body, 2 + body[0], body[1 + body[0]]);
                user = server.Data.Users.Find(u => u.Name == name && u.Password == password);
                if (user == null) { Error(MeshErrorCodes.BADCREDENTIALS, 0); return false; }
                lock (server.Sessions) server.Sessions.Add(this);
                Write(MeshServer.Block(ProtocolBlocks.USERAUTH, new byte[0]));
                return true;
            }
            switch (type)
            {
                case (int)ProtocolBlocks.USERMESHS:
                    {
                        BlockWriter w = new BlockWriter();
                        foreach (MeshData m in server.Data.Meshes)
                        {
                            if (Rights(m) == 0) continue;
                            byte[] name = Encoding.UTF8.GetBytes(m.Policy.Name);
                            w.UInt16(43 + name.Length).Bytes(m.Id).UInt16(Rights(m)).UInt32(m.Policy.Serial).UInt32((uint)server.Data.Nodes.FindAll(n => n.Mesh == m.Name).Count).Bytes(new byte[] { (byte)name.Length }).Bytes(name);
                        }
                        Write(MeshServer.Block(ProtocolBlocks.USERMESHS, w.ToArray()));
                        break;
                    }
                case (int)ProtocolBlocks.USERMESH:
                    {
                        BlockWriter w = new BlockWriter();
                        foreach (MeshData m in server.Data.Meshes) if (Rights(m) != 0) w.Bytes(m.Id).UInt16(Rights(m));
                        Write(MeshServer.Block(ProtocolBlocks.USERMESH, w.ToArray()));
                        break;
                    }
                case (int)ProtocolBlocks.USERNODES:
                    {
                        MeshData m = server.Data.GetMesh(body);
                        if (m == null || Rights(m) == 0) { Error(MeshErrorCodes.NOROUTE, 0); break; }
                        BlockWriter w = new BlockWriter().Bytes(m.Id);
                        foreach (NodeData n in server.Data.Nodes.FindAll(x => x.Mesh == m.Name))
                        {
                            BlockWriter e = new BlockWriter().Bytes(n.NodeId).UInt32(n.Serial).UInt32(n.AgentVersion).UInt32(0).UInt32(n.Power);
                            byte[] name = Encoding.UTF8.GetBytes(n.Name), desc = Encoding.UTF8.GetBytes(n.Description);
                            e.Bytes(new byte[] { (byte)name.Length }).Bytes(name).Bytes(new byte[] { (byte)desc.Length }).Bytes(desc).UInt16(0);
                            if (n.Amt != null) e.Bytes(new byte[] { (byte)(n.Amt.Tls ? 1 : 0) }).UInt16(n.Amt.Mode).UInt16(n.Amt.State);
                            byte[] entry = e.ToArray();
                            w.UInt16(entry.Length).Bytes(entry);
                        }
                        Write(MeshServer.Block(ProtocolBlocks.USERNODES, w.ToArray()));
                        break;
                    }
                case (int)ProtocolBlocks.SYNCREQUEST:
                    {
                        MeshData m = server.Data.GetMesh(body);
                        NodeData n = server.Data.GetNode(body);
                        if (m != null && Rights(m) != 0) Write(MeshServer.Block(ProtocolBlocks.POLICY, m.Policy.Serialize()));
                        else if (n != null && Rights(server.Data.GetMesh(n.Mesh)) != 0) Write(MeshServer.Block(ProtocolBlocks.NODEINFO, n.ToBlock(server.Data.GetMesh(n.Mesh))));
                        else Error(MeshErrorCodes.NOROUTE, 0);
                        break;
                    }
                case (int)ProtocolBlocks.PING:
                    Write(MeshServer.Block(ProtocolBlocks.NODEID, server.ServerId));
                    break;
                case 1006: // Power command [node id 32|i32 command]
                    {
                        NodeData n = server.Data.GetNode(Slice(body, 0, 32));
                        if (n == null || Rights(server.Data.GetMesh(n.Mesh)) == 0) { Error(MeshErrorCodes.NOROUTE, 0); break; }
                        int command = (body[32] << 24) | (body[33] << 16) | (body[34] << 8) | body[35];
                        // Wake-up and reboot: on (0); sleep: S3 (3); hibernate (4); shutdown: off (5).
                        switch (command) { case 10: case 3: n.Power = 0; break; case 4: n.Power = 3; break; case 5: n.Power = 4; break; case 2: n.Power = 5; break; }
                        server.Broadcast(server.Data.GetMesh(n.Mesh), MeshServer.Block(ProtocolBlocks.NODESTATECHANGE, new BlockWriter().Bytes(n.NodeId).UInt16((int)n.Power).ToArray()));
                        break;
                    }
                case 1010: // Power history [mesh id 32|i32 0|i64 FILETIME]: one record [u8 state|u24 0] a node, each list ended by 0xFF
                    {
                        MeshData m = server.Data.GetMesh(Slice(body, 0, 32));
                        if (m == null || Rights(m) == 0) break;
                        BlockWriter w = new BlockWriter().UInt32(0);
                        foreach (NodeData n in server.Data.Nodes.FindAll(x => x.Mesh == m.Name)) w.Bytes(n.NodeId).Bytes(new byte[] { (byte)n.Power, 0, 0, 0, 0xFF });
                        Write(MeshServer.Block(ProtocolBlocks.POWERBLOCK, w.ToArray()));
                        break;
                    }
                case (int)ProtocolBlocks.POLICY: // Policy push: kept when its serial is newer and the user administers the mesh
                    {
                        PolicyInfoBlock p = PolicyInfoBlock.Unserialize(body);
                        MeshData m = (p == null) ? null : server.Data.GetMesh(p.PolicyID);
                        // A new mesh: its identifier is its certificate's key hash; the user administers it.
                        if (m == null && p != null && p.Certificate != null && p.Name != null && server.Data.GetMesh(p.Name) == null && MeshUtils.ByteArrayCompare(MeshUtils.GetKeyHash(p.Certificate), p.PolicyID))
                        {
                            lock (server.Data) server.Data.Meshes.Add(m = new MeshData { Name = p.Name, Id = p.PolicyID, Cert = p.Certificate, Policy = new PolicyInfoBlock { Serial = 0 } });
                            user.Access.Add(new AccessData { Mesh = p.Name, Rights = 0xFFFF });
                        }
                        if (m == null || Rights(m) != 0xFFFF) { Error(MeshErrorCodes.NOROUTE, 0); break; }
                        if (p.Serial <= m.Policy.Serial) break;
                        if (p.Certificate == null) p.Certificate = m.Cert;
                        m.Policy = p;
                        server.Broadcast(m, MeshServer.Block(ProtocolBlocks.POLICY, p.Serialize()));
                        server.Broadcast(m, MeshServer.Block(ProtocolBlocks.MESHACCESSCHANGE, new byte[0]));
                        break;
                    }
                case (int)ProtocolBlocks.TCPRELAY:
                    Relay(body);
                    break;
                case 41: // Hop message [node id 32|u16 port|blocks]: to the node's agent
                    {
                        NodeData n = server.Data.GetNode(Slice(body, 0, 32));
                        if (n != null && Rights(server.Data.GetMesh(n.Mesh)) != 0) server.SendToAgent(n, MeshServer.Block((ProtocolBlocks)41, body));
                        break;
                    }
                case (int)ProtocolBlocks.GETSTATE: // 19/1: give a ping packet to send over UDP; 19/2: the node's agent sends data to an endpoint
                    {
                        if (body.Length < 8 || body[3] != 19) break;
                        if (body[7] == 1)
                        {
                            int requestid = (body[8] << 24) | (body[9] << 16) | (body[10] << 8) | body[11];
                            lock (server.PingPackets) server.PingPackets[requestid] = this;
                            Write(MeshServer.Block(ProtocolBlocks.GETSTATE, new BlockWriter().UInt32(19).UInt32(1).Bytes(Slice(body, 8, 4)).Bytes(new byte[] { 4, 127, 0, 0, 1 }).UInt16(server.UdpPort).Bytes(Slice(body, 8, 4)).ToArray()));
                        }
                        else if (body[7] == 2 && body.Length > 40)
                        {
                            NodeData n = server.Data.GetNode(Slice(body, 8, 32));
                            if (n != null && Rights(server.Data.GetMesh(n.Mesh)) != 0) server.SendToAgent(n, MeshServer.Block(ProtocolBlocks.GETSTATE, body));
                        }
                        break;
                    }
            }
            return true;
        }

        // GETSTATE 19/0: the public endpoint that a node (zeros: this client) was seen at.
        internal void PingResult(byte[] nodeid, IPEndPoint ep, int requestid)
        {
            Write(MeshServer.Block(ProtocolBlocks.GETSTATE, new BlockWriter().UInt32(19).UInt32(0).Bytes(nodeid).Bytes(new byte[] { 4 }).Bytes(ep.Address.GetAddressBytes()).UInt16(ep.Port).UInt32((uint)requestid).ToArray()));
        }

        private static byte[] Slice(byte[] b, int off, int len) { byte[] r = new byte[len]; Array.Copy(b, off, r, 0, len); return r; }

        private void RelayOp(ushort relayid, TcpRelayOperation op, byte[] data)
        {
            Write(MeshServer.Block(ProtocolBlocks.TCPRELAY, new BlockWriter().UInt16(relayid).UInt16((int)op).Bytes(data).ToArray()));
        }

        // [u16 relay id|u16 operation|...]: connect (1: node id, options, port; 8: node id, IPv4, port,
        // options), data (3), disconnect (4).
        private void Relay(byte[] body)
        {
            ushort relayid = (ushort)((body[0] << 8) | body[1]);
            int op = (body[2] << 8) | body[3];
            TcpClient target;
            lock (relays) relays.TryGetValue(relayid, out target);
            if (op == (int)TcpRelayOperation.DATA) { if (target != null) try { target.GetStream().Write(body, 4, body.Length - 4); } catch (Exception) { } return; }
            if (op == (int)TcpRelayOperation.DISCONNECT) { if (target != null) { lock (relays) relays.Remove(relayid); target.Close(); } return; }
            if (op != (int)TcpRelayOperation.CONNECT && op != 8) return;

            NodeData n = server.Data.GetNode(Slice(body, 4, 32));
            if (n == null || Rights(server.Data.GetMesh(n.Mesh)) == 0) { RelayOp(relayid, TcpRelayOperation.ERROR, new BlockWriter().UInt16((int)MeshTcpTunnelStream.TcpDisconnectCodes.TargetNodeNotFound).ToArray()); return; }
            IPEndPoint ep = (op == 8) ? new IPEndPoint(new IPAddress(Slice(body, 36, 4)), (body[40] << 8) | body[41]) : new IPEndPoint(IPAddress.Parse(n.Address), (body[37] << 8) | body[38]);
            RelayOp(relayid, TcpRelayOperation.TRYING, new byte[0]);
            target = new TcpClient();
            try { target.Connect(ep); }
            catch (SocketException) { RelayOp(relayid, TcpRelayOperation.ERROR, new BlockWriter().UInt16((int)MeshTcpTunnelStream.TcpDisconnectCodes.RemoteDisconnect).ToArray()); return; }
            lock (relays) relays[relayid] = target;
            RelayOp(relayid, TcpRelayOperation.CONNECT, new byte[0]);
            new Thread(delegate ()
            {
                byte[] buf = new byte[4096];
                int r;
                try { while ((r = target.GetStream().Read(buf, 0, buf.Length)) > 0) RelayOp(relayid, TcpRelayOperation.DATA, Slice(buf, 0, r)); } catch (Exception) { }
                bool open;
                lock (relays) { open = relays.Remove(relayid); }
                if (open) RelayOp(relayid, TcpRelayOperation.DISCONNECT, new BlockWriter().UInt16((int)MeshTcpTunnelStream.TcpDisconnectCodes.RemoteDisconnect).ToArray());
            }) { IsBackground = true }.Start();
        }
    }
}
