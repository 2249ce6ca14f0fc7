/*
 * Runs reliable, ordered, encrypted sessions over one UDP socket that also carries other traffic.
 * RUdpServer owns the socket and a table from remote endpoint text to RUdpClient; its receive loop
 * offers each datagram to that endpoint's session and passes it to OnTraffic when there is no
 * session or the session cannot decrypt it. An RUdpClient is given its key with SetCryptoKey
 * before Connect, numbers and queues outgoing data until acknowledged, resends from a timer
 * thread, and reorders incoming data before handing it to OnData. The receive callback, the timer
 * and callers reach a session at once, so its queues are locked.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Collections;
using System.Collections.Generic;

namespace MeshInterface
{
    /// <summary>
    /// One UDP socket shared by the NAT traversal traffic and the reliable sessions made on it.
    /// A datagram goes to the session of its sender when that session can decrypt it, otherwise
    /// to OnTraffic.
    /// </summary>
    public class RUdpServer
    {
        public delegate void OnTrafficHandler(RUdpServer sender, IPEndPoint ep, byte[] data);
        public event OnTrafficHandler OnTraffic;

        // The largest datagram known to get through; sessions cut their data to fit.
        public uint MTU = 1000;

        private UdpClient socket;
        private Hashtable clients = Hashtable.Synchronized(new Hashtable()); // endpoint text -> RUdpClient

        public RUdpServer(int localport)
        {
            // Binding port 0 lets the system choose a port, which LocalPort then reports.
            socket = new UdpClient(new IPEndPoint(IPAddress.Any, localport));
            socket.BeginReceive(OnReceive, null);
        }

        public int LocalPort { get { return ((IPEndPoint)socket.Client.LocalEndPoint).Port; } }

        private void OnReceive(IAsyncResult ar)
        {
            IPEndPoint ep = null;
            byte[] data;
            // A disposed socket means Close ran, so the loop ends without rearming; other socket
            // errors drop this datagram and keep the loop going.
            try { data = socket.EndReceive(ar, ref ep); } catch (ObjectDisposedException) { return; } catch (SocketException) { data = null; }
            if (data != null)
            {
                // The key is the endpoint's text, the same form GetNewClient stores, so a session
                // matches only its exact address and port.
                RUdpClient client = (RUdpClient)clients[ep.ToString()];
                if ((client == null) || (client.ProcessPacket(data) == false)) { if (OnTraffic != null) OnTraffic(this, ep, data); }
            }
            // Receiving is rearmed only after the datagram is handled, so datagrams on this socket
            // are processed one at a time.
            try { socket.BeginReceive(OnReceive, null); } catch (ObjectDisposedException) { }
        }

        public void Send(IPEndPoint ep, byte[] data) { socket.Send(data, data.Length, ep); }

        public RUdpClient GetNewClient(IPEndPoint ep)
        {
            RUdpClient client = new RUdpClient(this, ep);
            // A second session for the same endpoint replaces the first in the table; the first no
            // longer receives datagrams.
            clients[ep.ToString()] = client;
            return client;
        }

        /// <summary>
        /// Removes the entry only while it still holds this very client, so closing a replaced
        /// session leaves its successor in place.
        /// </summary>
        internal void RemoveClient(RUdpClient client) { if (clients[client.RemoteEP.ToString()] == client) clients.Remove(client.RemoteEP.ToString()); }

        public void Close()
        {
            // Iterates over a copy because each Close can remove its client from the table.
            foreach (RUdpClient client in new ArrayList(clients.Values)) client.Close();
            socket.Close();
        }
    }

    /// <summary>
    /// A reliable, ordered and encrypted byte stream to one endpoint over an RUdpServer's socket.
    /// Packets are sealed as MeshAgentUdpTunnel seals its own (key index, IV, AES-128-CBC over an
    /// HMAC-SHA256 and the plaintext) with the first 50 bytes of the session key. Plaintext:
    /// [u8 kind|u32 seq|u32 ack|data]; kinds SYN 1, SYNACK 2, DATA 3, ACK 4, FIN 5. Both ends call
    /// Connect; DATA packets are resent every 300 ms until acknowledged.
    /// </summary>
    public class RUdpClient
    {
        public enum State { Disconnected = 0, Connecting = 1, Connected = 2 }
        public delegate void OnStateChangeHandler(RUdpClient sender);
        /// <summary>
        /// consumed must lie between 0 and the data's length; Deliver sizes its leftover array from
        /// it.
        /// </summary>
        public delegate void OnDataHandler(RUdpClient sender, byte[] data, out uint consumed);
        public event OnStateChangeHandler OnStateChanged;
        public event OnDataHandler OnData;

        public State CurrentState = State.Disconnected;
        internal IPEndPoint RemoteEP;
        private RUdpServer server;
        private byte[] key;
        /// <summary>
        /// nextSeq numbers the next outgoing DATA packet; expectedSeq is the next incoming number
        /// not yet delivered, and every sent packet carries it as its ack.
        /// </summary>
        private uint nextSeq = 0, expectedSeq = 0;
        /// <summary>
        /// DATA payloads by sequence number until acknowledged; also the lock that orders sending
        /// against resending.
        /// </summary>
        private SortedList<uint, byte[]> unacked = new SortedList<uint, byte[]>();
        /// <summary>
        /// Incoming DATA that arrived ahead of expectedSeq, held until the gap fills.
        /// </summary>
        private SortedList<uint, byte[]> early = new SortedList<uint, byte[]>();
        private byte[] pending = new byte[0];
        /// <summary>
        /// Elapsed runs on a thread-pool thread every 300 ms while the timer is enabled.
        /// </summary>
        private System.Timers.Timer timer = new System.Timers.Timer(300);
        private DateTime connectStart;
        private CommandViewerForm viewer = null;

        private const byte SYN = 1, SYNACK = 2, DATA = 3, ACK = 4, FIN = 5;
        private const int Overhead = 2 + 16 + 32 + 9 + 16; // key index, IV, HMAC, header, padding

        internal RUdpClient(RUdpServer server, IPEndPoint ep)
        {
            this.server = server;
            RemoteEP = ep;
            timer.Elapsed += delegate { OnTimer(); };
        }

        /// <summary>
        /// Keeps a copy of the first 50 bytes; a shorter key makes Array.Copy throw.
        /// </summary>
        public void SetCryptoKey(byte[] key) { this.key = new byte[50]; Array.Copy(key, this.key, 50); }

        public void Connect()
        {
            // Only a disconnected session starts a handshake; calls while connecting or connected
            // do nothing.
            if (CurrentState != State.Disconnected) return;
            connectStart = DateTime.UtcNow;
            SetState(State.Connecting);
            timer.Enabled = true;
            SendPacket(SYN, 0, null, 0, 0);
        }

        public void Send(byte[] data, int off, int len)
        {
            // Overhead is 75 bytes, so with MTU 1000 each chunk holds 925: sending 2000 bytes
            // gives payloads of 925, 925 and 150 with three consecutive numbers.
            int chunk = (int)server.MTU - Overhead;
            lock (unacked)
            {
                for (int i = 0; i < len; i += chunk)
                {
                    byte[] payload = new byte[Math.Min(chunk, len - i)];
                    Array.Copy(data, off + i, payload, 0, payload.Length);
                    // Each chunk is queued before its first send, so the timer resends it if that
                    // send is lost.
                    unacked.Add(nextSeq, payload);
                    SendPacket(DATA, nextSeq++, payload, 0, payload.Length);
                }
            }
        }

        public void Close()
        {
            if (CurrentState == State.Disconnected) return;
            // FIN is sent once and never resent.
            SendPacket(FIN, 0, null, 0, 0);
            Disconnected();
        }

        public void ShowPacketViewer()
        {
            // A viewer the user closed is disposed, so a new one is made.
            if (viewer == null || viewer.IsDisposed) viewer = new CommandViewerForm("Reliable UDP Packets " + RemoteEP);
            viewer.Show();
        }

        public void HidePacketViewer() { if (viewer != null) { viewer.Close(); viewer = null; } }

        private void Disconnected()
        {
            timer.Enabled = false;
            server.RemoveClient(this);
            SetState(State.Disconnected);
        }

        private void SetState(State state)
        {
            // OnStateChanged fires only on a real change of state.
            if (CurrentState == state) return;
            CurrentState = state;
            if (OnStateChanged != null) OnStateChanged(this);
        }

        private void OnTimer()
        {
            // While connecting, each tick resends SYN; after 20 seconds without an answer the
            // session gives up and leaves the server's table.
            if (CurrentState == State.Connecting)
            {
                if (DateTime.UtcNow.Subtract(connectStart).TotalSeconds > 20) Disconnected(); else SendPacket(SYN, 0, null, 0, 0);
                return;
            }
            // Once connected, every unacknowledged DATA packet is resent on each tick, lowest
            // number first.
            lock (unacked) { foreach (KeyValuePair<uint, byte[]> p in unacked) SendPacket(DATA, p.Key, p.Value, 0, p.Value.Length); }
        }

        private void SendPacket(byte kind, uint seq, byte[] data, int off, int len)
        {
            MemoryStream ms = new MemoryStream();
            ms.WriteByte(kind);
            ms.Write(BitConverter.GetBytes(IPAddress.HostToNetworkOrder((int)seq)), 0, 4);
            // Every packet carries expectedSeq in its ack field, but ProcessPacket reads that
            // field only from ACK packets.
            ms.Write(BitConverter.GetBytes(IPAddress.HostToNetworkOrder((int)expectedSeq)), 0, 4);
            if (data != null) ms.Write(data, off, len);
            byte[] plain = ms.ToArray();
            // The viewer sees the plaintext before it is sealed.
            if (viewer != null) viewer.AddLine(false, KindName(kind), plain.Length, plain);
            // Encryption and send errors are dropped; lost DATA comes back through the timer.
            try { server.Send(RemoteEP, MeshAgentUdpTunnel.EncryptMessage(key, plain)); } catch (Exception) { }
        }

        /// <summary>
        /// Kinds 1 to 5 index the name table; any other byte shows as its number.
        /// </summary>
        private static string KindName(byte kind) { return (kind >= SYN && kind <= FIN) ? new string[] { "SYN", "SYNACK", "DATA", "ACK", "FIN" }[kind - 1] : kind.ToString(); }

        // Takes a datagram from our endpoint; false when it is not one of this session's packets.
        internal bool ProcessPacket(byte[] packet)
        {
            // A datagram that does not open with this key, or is shorter than the 9-byte header,
            // counts as not this session's, and the server gives it to OnTraffic.
            byte[] p = MeshAgentUdpTunnel.DecryptMessage(key, packet);
            if ((p == null) || (p.Length < 9)) return false;
            byte kind = p[0];
            uint seq = (uint)IPAddress.NetworkToHostOrder(BitConverter.ToInt32(p, 1));
            uint ack = (uint)IPAddress.NetworkToHostOrder(BitConverter.ToInt32(p, 5));
            if (viewer != null) viewer.AddLine(true, KindName(kind), p.Length, p);
            switch (kind)
            {
                // A SYN is always answered with SYNACK so the peer's handshake completes, but this
                // side turns Connected only after it has called Connect itself.
                case SYN:
                    SendPacket(SYNACK, 0, null, 0, 0);
                    if (CurrentState != State.Disconnected) SetState(State.Connected);
                    break;
                case SYNACK:
                    if (CurrentState == State.Connecting) SetState(State.Connected);
                    break;
                case FIN:
                    Disconnected();
                    break;
                case ACK:
                    // ack is the peer's next expected number, so everything below it has arrived:
                    // with 5, 6 and 7 queued, ack 7 removes 5 and 6.
                    lock (unacked) { while (unacked.Count > 0 && unacked.Keys[0] < ack) unacked.RemoveAt(0); }
                    break;
                case DATA:
                    byte[] data = new byte[p.Length - 9];
                    Array.Copy(p, 9, data, 0, data.Length);
                    lock (early)
                    {
                        // Numbers below expectedSeq are already delivered and held numbers are
                        // duplicates; both are dropped. With expectedSeq 3, packet 4 waits here;
                        // when 3 arrives, 3 and then 4 are delivered and expectedSeq becomes 5.
                        // OnData runs while early is locked.
                        if (seq >= expectedSeq && !early.ContainsKey(seq)) early.Add(seq, data);
                        while (early.Count > 0 && early.Keys[0] == expectedSeq) { Deliver(early.Values[0]); early.RemoveAt(0); expectedSeq++; }
                    }
                    // Every DATA packet, even a duplicate, is answered, so a sender whose ACK was
                    // lost stops resending.
                    SendPacket(ACK, 0, null, 0, 0);
                    break;
            }
            // Any packet that decrypted counts as this session's, even one of an unknown kind.
            return true;
        }

        // What the reader leaves unconsumed is handed again, in front of the next data.
        private void Deliver(byte[] data)
        {
            // With 4 bytes pending and 6 new, OnData sees 10; if it consumes 7, the last 3 are
            // kept.
            byte[] all = new byte[pending.Length + data.Length];
            Array.Copy(pending, all, pending.Length);
            Array.Copy(data, 0, all, pending.Length, data.Length);
            // With no handler attached, consumed stays at the full length and the bytes are
            // dropped.
            uint consumed = (uint)all.Length;
            if (OnData != null) OnData(this, all, out consumed);
            pending = new byte[all.Length - consumed];
            Array.Copy(all, consumed, pending, 0, pending.Length);
        }
    }
}
