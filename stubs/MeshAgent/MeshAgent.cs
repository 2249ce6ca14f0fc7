// Stand-in for the local mesh agent: UDP on 127.0.0.1, speaking what MeshLocalEvents sends and
// parses (see MeshAgents.cs). It is one node of the mesh server stand-in's data file and reports
// the others as reached: by Intel AMT when they have a management engine, else by their agent.
// It answers messages to itself (a PING with a NODEID, anything else echoed) and NOROUTE for
// others. From the mesh server it takes the UDP tunnel request (hop message) and the packet to
// send to the console (GETSTATE 19/2), reflects the console's probes and echoes what the
// reliable session carries.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using MeshInterface;
using MeshServerStandIn;

namespace MeshAgentStandIn
{
    public class MeshAgent
    {
        private MeshServerData data;
        private NodeData self;
        private UdpClient socket;
        private Dictionary<string, ushort> subscribers = new Dictionary<string, ushort>(); // endpoint -> source port
        private byte[] tunnelKey = null;
        private RUdpServer tunnel = null;

        public MeshAgent(MeshServerData data, string selfName) { this.data = data; self = data.Nodes.Find(n => n.Name == selfName); }

        public void Start(int port)
        {
            socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
            socket.BeginReceive(OnReceive, null);
        }

        public void Stop()
        {
            socket.Close();
            if (tunnel != null) tunnel.Close();
        }

        private void Send(IPEndPoint ep, byte[] datagram) { try { socket.Send(datagram, datagram.Length, ep); } catch (Exception) { } }

        private void OnReceive(IAsyncResult ar)
        {
            IPEndPoint ep = null;
            try
            {
                byte[] dgram = socket.EndReceive(ar, ref ep);
                for (int ptr = 0; ptr + 4 <= dgram.Length;)
                {
                    int len = (dgram[ptr + 2] << 8) | dgram[ptr + 3];
                    if (len < 4 || ptr + len > dgram.Length) break;
                    byte[] block = new byte[len];
                    Array.Copy(dgram, ptr, block, 0, len);
                    Process(ep, block);
                    ptr += len;
                }
            }
            catch (ObjectDisposedException) { return; }
            catch (Exception) { }
            try { socket.BeginReceive(OnReceive, null); } catch (ObjectDisposedException) { }
        }

        private void Process(IPEndPoint ep, byte[] block)
        {
            switch ((block[0] << 8) | block[1])
            {
                case (int)ProtocolBlocks.PING: // Subscribe: who we are, then the blocks we hold and the nodes we reach
                    {
                        ushort port;
                        lock (subscribers) { if (!subscribers.TryGetValue(ep.ToString(), out port)) subscribers[ep.ToString()] = port = (ushort)(1000 + subscribers.Count); }
                        Send(ep, MeshServer.Block(ProtocolBlocks.NODEID, new BlockWriter().Bytes(self.NodeId).UInt16(port).ToArray()));
                        Send(ep, MeshServer.Block(ProtocolBlocks.NODEINFO, self.ToBlock(data.GetMesh(self.Mesh))));
                        foreach (NodeData n in data.Nodes)
                        {
                            if (n != self)
                            {
                                Send(ep, MeshServer.Block(ProtocolBlocks.NODEINFO, n.ToBlock(data.GetMesh(n.Mesh))));
                                LinkTrak.ConnectionState state = (n.Amt != null) ? LinkTrak.ConnectionState.IntelAmt : LinkTrak.ConnectionState.AgentRunning;
                                byte[] addr = IPAddress.Parse(n.Address).GetAddressBytes();
                                Send(ep, MeshServer.Block(ProtocolBlocks.LOCALTARGET, new BlockWriter().Bytes(n.NodeId).Bytes(new byte[] { (byte)state, (byte)(n.Power + 1) }).UInt32(0).Bytes(new byte[] { (byte)addr.Length }).Bytes(addr).ToArray()));
                            }
                        }
                        break;
                    }
                case (int)ProtocolBlocks.INTELCLUSTERCMD: // [u16 c|cluster id c|frame]
                    {
                        int c = (block[4] << 8) | block[5];
                        byte[] cluster = new byte[c], frame = new byte[block.Length - 6 - c];
                        Array.Copy(block, 6, cluster, 0, c);
                        Array.Copy(block, 6 + c, frame, 0, frame.Length);
                        Answer(ep, frame, cluster);
                        break;
                    }
                case (int)ProtocolBlocks.NODESTOSNODE:
                    Answer(ep, block, null);
                    break;
                case 41: // Hop message from the mesh server: [node id 32|u16 port|GETSTATE 20 (UDP tunnel) with its key]
                    if (block.Length >= 38 + 68 && block[38 + 7] == 20) { tunnelKey = new byte[56]; Array.Copy(block, 38 + 16, tunnelKey, 0, 56); }
                    break;
                case (int)ProtocolBlocks.GETSTATE: // 19/2 from the mesh server: [node id 32|u8 a|address|u16 port|data] to send to the console
                    {
                        if (block.Length < 48 || block[7] != 19 || block[11] != 2 || tunnelKey == null) break;
                        int a = block[44];
                        byte[] addr = new byte[a], packet = new byte[block.Length - 47 - a];
                        Array.Copy(block, 45, addr, 0, a);
                        Array.Copy(block, 47 + a, packet, 0, packet.Length);
                        OpenTunnel(new IPEndPoint(new IPAddress(addr), (block[45 + a] << 8) | block[46 + a]), packet);
                        break;
                    }
            }
        }

        // A NODESTOSNODE frame [T|L|target 32|source 32|i32 flags|i32|i32|u16 target port|u16 source port|message].
        private void Answer(IPEndPoint ep, byte[] frame, byte[] cluster)
        {
            if (frame.Length < 88) return;
            byte[] target = new byte[32], source = new byte[32], message = new byte[frame.Length - 84];
            Array.Copy(frame, 4, target, 0, 32);
            Array.Copy(frame, 36, source, 0, 32);
            Array.Copy(frame, 84, message, 0, message.Length);
            byte[] reply;
            if (!MeshUtils.ByteArrayCompare(target, self.NodeId)) reply = MeshServer.Block(ProtocolBlocks.ERRORCODE, new BlockWriter().UInt32((uint)MeshErrorCodes.NOROUTE).ToArray());
            else if (((message[0] << 8) | message[1]) == (int)ProtocolBlocks.PING) reply = MeshServer.Block(ProtocolBlocks.NODEID, self.NodeId);
            else reply = message;
            BlockWriter w = new BlockWriter().UInt16((int)ProtocolBlocks.NODESTOSNODE).UInt16(84 + reply.Length).Bytes(source).Bytes(target).UInt32(0).UInt32(0).UInt32(0);
            byte[] answer = w.Bytes(new byte[] { frame[82], frame[83], frame[80], frame[81] }).Bytes(reply).ToArray();
            if (cluster != null) answer = new BlockWriter().UInt16((int)ProtocolBlocks.INTELCLUSTERCMD).UInt16(6 + cluster.Length + answer.Length).UInt16(cluster.Length).Bytes(cluster).Bytes(answer).ToArray();
            Send(ep, answer);
        }

        // Sends the console the packet the mesh server gave, then opens the reliable session to it.
        private void OpenTunnel(IPEndPoint console, byte[] packet)
        {
            lock (this)
            {
                if (tunnel == null)
                {
                    tunnel = new RUdpServer(0);
                    tunnel.OnTraffic += delegate (RUdpServer sender, IPEndPoint from, byte[] probe) { sender.Send(from, probe); };
                }
                tunnel.Send(console, packet);
                RUdpClient session = tunnel.GetNewClient(console);
                session.SetCryptoKey(tunnelKey);
                session.OnData += delegate (RUdpClient sender, byte[] received, out uint consumed) { sender.Send(received, 0, received.Length); consumed = (uint)received.Length; };
                session.Connect();
            }
        }
    }
}
