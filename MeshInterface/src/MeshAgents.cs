using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Win32;
using System;
using System.IO;
using System.Net;
using System.Text;

namespace MeshInterface
{
    /// <summary>
    /// Client of the local mesh agent, over UDP on the loopback address. Blocks are
    /// [u16 type|u16 length|body], big-endian, one or more a datagram.
    /// To the agent: PING (subscribe, repeated every 5 s as a keep-alive); NODESTOSNODE frames,
    /// bare or inside INTELCLUSTERCMD [u16 c|cluster id c|frame] (SendData).
    /// From the agent: NODEID [self node id 32|u16 source port] answers a PING; NODEINFO [node block]
    /// (OnNodeBlock); LOCALTARGET [node id 32|u8 state|u8 power|u32 seconds since last contact|
    /// u8 a|address a] for each node the agent reaches (OnTargetBlock; state 0: no longer reached);
    /// NODESTOSNODE frames and INTELCLUSTERCMD as above (OnMessage).
    /// The subscription ends when no NODEID came for 15 s.
    /// </summary>
    public class MeshLocalEvents : IDisposable
    {
        public delegate void NodeBlockHandler(MeshLocalEvents sender, NodeInfoBlock node);
        public delegate void SubscribeStateChangedHandler(MeshLocalEvents sender);
        public delegate void TargetBlockHandler(MeshLocalEvents sender, MeshComm.TargetInformation ti);
        public delegate void MessageBlockHandler(MeshLocalEvents sender, byte[] buffer, byte[] clusterid);
        public event NodeBlockHandler OnNodeBlock;
        public event SubscribeStateChangedHandler OnSubscribeStateChanged;
        public event TargetBlockHandler OnTargetBlock;
        public event MessageBlockHandler OnMessage;

        public bool IsSubscribed = false;
        public byte[] SelfNodeId = null;
        public string SelfNodeIdHex = null;
        public int SourcePort = 0;

        private UdpClient socket;
        private IPEndPoint agent;
        private DateTime lastAnswer = DateTime.MinValue;
        // The first subscription waits a moment, so that the owner's handlers are in place.
        private System.Timers.Timer timer = new System.Timers.Timer(100);

        public MeshLocalEvents(int port)
        {
            agent = new IPEndPoint(IPAddress.Loopback, port);
            socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            socket.BeginReceive(OnReceive, null);
            // The first tick comes 100 ms after construction. After that every tick is 5 s apart,
            // and each one re-sends the PING and checks whether the subscription has lapsed.
            timer.Elapsed += delegate { timer.Interval = 5000; Subscribe(); };
            timer.Enabled = true;
        }

        private void Subscribe()
        {
            // Lapse is checked only on a tick, so a lost agent is noticed 15 to 20 s after its
            // last NODEID. This handler runs on a timer thread, and OnReceive runs on a socket
            // thread.
            if (IsSubscribed && DateTime.Now.Subtract(lastAnswer).TotalSeconds > 15) { IsSubscribed = false; if (OnSubscribeStateChanged != null) OnSubscribeStateChanged(this); }
            // The length counts the 4-byte header, so 4 means a PING with an empty body.
            SendData(new byte[] { 0, (byte)ProtocolBlocks.PING, 0, 4 });
        }

        public int SendData(byte[] data)
        {
            try { return socket.Send(data, data.Length, agent); } catch (Exception) { return 0; }
        }

        private void OnReceive(IAsyncResult ar)
        {
            IPEndPoint ep = null;
            byte[] data = null;
            // A SocketException still falls through to re-arm the receive. ObjectDisposedException
            // means Dispose closed the socket, so the loop ends.
            try { data = socket.EndReceive(ar, ref ep); } catch (ObjectDisposedException) { return; } catch (SocketException) { }
            if (data != null && ep.Equals(agent))
            {
                // Blocks before the faulty one have already been handled. Only the rest of that
                // datagram is lost.
                try { ProcessBlocks(data); } catch (Exception) { } // a malformed datagram is dropped
            }
            try { socket.BeginReceive(OnReceive, null); } catch (ObjectDisposedException) { }
        }

        private void ProcessBlocks(byte[] data)
        {
            BlockReader r = new BlockReader(data, 0, data.Length);
            foreach (BlockReader block in r.Records())
            {
                switch ((ProtocolBlocks)block.Type)
                {
                    case ProtocolBlocks.NODEID:
                        SelfNodeId = block.Bytes(32);
                        SelfNodeIdHex = MeshUtils.BytesToHex(SelfNodeId);
                        SourcePort = block.UInt16();
                        lastAnswer = DateTime.Now;
                        // The event fires only when the state changes, not on every NODEID.
                        if (IsSubscribed == false) { IsSubscribed = true; if (OnSubscribeStateChanged != null) OnSubscribeStateChanged(this); }
                        break;
                    case ProtocolBlocks.NODEINFO:
                        NodeInfoBlock node = NodeInfoBlock.Unserialize(block.Bytes(block.Left));
                        if (node != null && OnNodeBlock != null) OnNodeBlock(this, node);
                        break;
                    case ProtocolBlocks.LOCALTARGET:
                        MeshComm.TargetInformation ti = new MeshComm.TargetInformation();
                        ti.targetnode = MeshUtils.BytesToHex(block.Bytes(32));
                        ti.state = (LinkTrak.ConnectionState)block.Bytes(1)[0];
                        ti.power = (LinkTrak.PowerState)block.Bytes(1)[0];
                        // The agent sends an age, not a time. For example, 30 gives a last contact
                        // 30 s before now.
                        ti.lastcontact = DateTime.Now.AddSeconds(-block.UInt32());
                        // A length of 0 leaves addr unset. IPAddress accepts 4 or 16 bytes; any
                        // other length throws, and the datagram is dropped.
                        byte[] addr = block.Bytes(block.Bytes(1)[0]);
                        if (addr.Length > 0) ti.addr = new IPAddress(addr);
                        if (OnTargetBlock != null) OnTargetBlock(this, ti);
                        break;
                    case ProtocolBlocks.NODESTOSNODE:
                        // A null cluster id marks a bare frame.
                        if (OnMessage != null) OnMessage(this, block.Whole(), null);
                        break;
                    case ProtocolBlocks.INTELCLUSTERCMD:
                        byte[] cluster = block.Bytes(block.UInt16());
                        if (OnMessage != null) OnMessage(this, block.Bytes(block.Left), cluster);
                        break;
                }
            }
        }

        public void Dispose()
        {
            // The timer stops before the socket closes, so no PING goes to a closed socket.
            // IsSubscribed is cleared without raising OnSubscribeStateChanged.
            timer.Enabled = false;
            socket.Close();
            IsSubscribed = false;
        }
    }
}
