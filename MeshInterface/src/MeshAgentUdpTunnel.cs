/*
 * Sets up an encrypted, reliable UDP tunnel to one mesh agent through a staged NAT traversal
 * handshake coordinated by a MeshSwarmServer. Connect sends a tunnel request carrying a fresh
 * tunnel key over the mesh and asks the server for a ping packet. The server then calls
 * GotPingPacket, GotSelfPingPacket and GotAgentPingPacket as stages complete, while
 * NatTraversalClient_OnTraffic handles UDP packets arriving directly from the agent. InternalState
 * records the stage, and a two-second replay timer resends the current stage's packets until the
 * agent's echo arrives and a reliable RUdpClient session is opened with TunnelCryptoKey. Handshake
 * packets are wrapped by EncryptMessage and unwrapped by DecryptMessage with the 50-byte
 * SessionCryptoKey, so both must keep the same byte layout.
 */
using System;
using System.Net;
using System.IO;
using System.Net.Sockets;
using System.Timers;
using System.Threading;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.AccessControl;

namespace MeshInterface
{
    /// <summary>
    /// Owns two timers and the UDP endpoints for one tunnel; Disconnect closes the endpoints, and
    /// Dispose also detaches the tunnel from the server's list and message event.
    /// </summary>
    public class MeshAgentUdpTunnel : IDisposable
    {
        /// <summary>
        /// consumedptr reports how many bytes the handler used; ReliableUdpTunnel_OnData passes it
        /// back to the RUdpClient and leaves it at zero when no handler runs.
        /// </summary>
        public delegate void OnDataHandler(MeshAgentUdpTunnel sender, byte[] data, out uint consumedptr);
        public delegate void OnDebugHandler(MeshAgentUdpTunnel sender, string message);
        public delegate void UpdateStatusHandler(MeshAgentUdpTunnel sender);
        
        public MeshSwarmServer server;

        public event OnDataHandler OnData;

        public event OnDebugHandler OnDebug;
        private void Debug(string msg) { if (OnDebug != null) OnDebug(this, msg); }
        public event UpdateStatusHandler OnStatusUpdate;

        /// <summary>
        /// Raises OnStatusUpdate only on a real change, so a repeated call with the same state
        /// notifies nobody.
        /// </summary>
        private void UpdateState(State newstate) { if (CurrentState == newstate) return; CurrentState = newstate; if (OnStatusUpdate != null) OnStatusUpdate(this); }

        public MeshSwarmServer.NodeSummaryInfo targetnode = null;

        public State CurrentState = State.Disconnected;

        /// <summary>
        /// Plain UDP endpoint used for every handshake packet; the reliable tunnel is later created
        /// from it with GetNewClient, so both use the same endpoint.
        /// </summary>
        RUdpServer NatTraversalClient = null;
        /// <summary>
        /// Our address as seen by the mesh server, learned in stage 3; hairpin probes are sent to
        /// it.
        /// </summary>
        private IPEndPoint NatTraversalClientPublicEP = null;
        /// <summary>
        /// Agent address learned in stage 4 or 5; echoes and MTU probes are held back until it is
        /// known.
        /// </summary>
        private IPEndPoint MeshAgentEP = null;
        RUdpClient ReliableUdpTunnel = null;
        /// <summary>
        /// 50 bytes: a two-byte key index, a 32-byte HMAC key at offset 2 and a 16-byte AES key at
        /// offset 34, as split by EncryptMessage and DecryptMessage.
        /// </summary>
        private byte[] SessionCryptoKey = null;
        /// <summary>
        /// 56 random bytes sent to the agent in the tunnel request and later given to the reliable
        /// session.
        /// </summary>
        private byte[] TunnelCryptoKey = null;
        /// <summary>
        /// Handshake stage: 0 when idle, 1 to 6 while connecting. Incoming packets only move it
        /// forward, and the replay timer resends whichever of stages 1 to 5 is current.
        /// </summary>
        private int InternalState = 0;
        internal int currentRequestId = 0;
        /// <summary>
        /// Static, so request ids are shared by every tunnel in the process.
        /// </summary>
        private static int nextRequestId = 1;
        /// <summary>
        /// timer_Elapsed treats a tick during Connecting as the handshake timeout, and any other
        /// tick as an echo keep-alive check.
        /// </summary>
        System.Timers.Timer timer = new System.Timers.Timer();
        System.Timers.Timer replaytimer = new System.Timers.Timer();
        /// <summary>
        /// Holds the sender timestamp of the newest accepted echo packet, not the local receive
        /// time; packets with an equal or older timestamp are dropped.
        /// </summary>
        private DateTime LastEchoReceived = DateTime.MinValue;
        public bool HairpinSupport = false;
        /// <summary>
        /// Kept so the replay timer can resend stage 2 without another server round trip.
        /// </summary>
        private byte[] pingPacket = null;
        private IPEndPoint pingPacketServer = null;
        
        internal MeshAgentUdpTunnel(MeshSwarmServer server, MeshSwarmServer.NodeSummaryInfo targetnode)
        {
            this.server = server;
            this.targetnode = targetnode;

            timer.Elapsed += new System.Timers.ElapsedEventHandler(timer_Elapsed);
            replaytimer.Elapsed += new System.Timers.ElapsedEventHandler(replaytimer_Elapsed);
            server.OnMessage += new MeshSwarmServer.MessageHandler(server_OnMessage);

            // Setup SessionCryptoKey. This will be used to encrypt/decrypt all UDP tunnel traffic.
            SessionCryptoKey = new byte[50];
            MeshUtils.CryptoRandom.GetBytes(SessionCryptoKey);
            // Forcing bytes 0 and 1 to 0xFF makes the key index that prefixes every encrypted
            // packet 0xFFFF, and DecryptMessage drops packets carrying any other prefix.
            SessionCryptoKey[0] = 0xFF; SessionCryptoKey[1] = 0xFF;
        }

        void server_OnMessage(MeshSwarmServer sender, MeshMessage message)
        {
        }

        void replaytimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Stops itself once the handshake has finished or failed, since only Connecting needs
            // resends.
            if (CurrentState != State.Connecting) { replaytimer.Enabled = false; return; }
            Debug(string.Format("Relay Stage {0}.", InternalState));

            switch (InternalState)
            {
                case 1: server.RequestPingPacket(this.currentRequestId); break; // User requested the "Allow GetPing" packet that we need to send thru the mesh.
                case 2: GotPingPacketEx(); break; // Sent many times, hoping to open up a DOR NAT or something.
                case 3: GotSelfPingPacketEx(); break; // Send many times, lets our mesh know how to get back to us.
                case 4: SendEchoPacketToAgent(2); break; // Send many times, lets agent confirm encrypted UDP session
                case 5: SendEchoPacketToAgent(2); break; // Send many times, ok... round trip completed
            }
        }

        void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // A tick while still connecting means the 100-second handshake window has run out.
            if (CurrentState == State.Connecting)
            {
                Disconnect();
                return;
            }
            // LastEchoReceived holds a sender timestamp; at MinValue the gap is huge, so a tick
            // with no echo ever accepted disconnects at once.
            if (DateTime.UtcNow.Subtract(LastEchoReceived).TotalMinutes > 5) { Disconnect(); return; }
            // Between two and five minutes without an echo, two copies are sent so that one is
            // more likely to get through.
            if (DateTime.UtcNow.Subtract(LastEchoReceived).TotalMinutes > 2)
            {
                SendEchoPacketToAgent(2);
            }
            else
            {
                SendEchoPacketToAgent(1);
            }
        }

        public void ShowPacketViewer() { if (ReliableUdpTunnel != null) ReliableUdpTunnel.ShowPacketViewer(); }
        public void HidePacketViewer() { if (ReliableUdpTunnel != null) ReliableUdpTunnel.HidePacketViewer(); }
        public void Connect()
        {
            // Starts only from Disconnected; calls while connecting or connected do nothing.
            if (CurrentState != State.Disconnected) return;
            UpdateState(State.Connecting);

            InternalState = 1;
            Debug("Stage 1: Request a encrypted UDP packet from the Mesh server.");
            LastEchoReceived = DateTime.MinValue;

            // Bumps the shared counter and keeps the result, so the first Connect in the process
            // uses request id 2; stage 1 resends and GotSelfPingPacketEx reuse this id.
            currentRequestId = nextRequestId = nextRequestId + 1;
            server.RequestPingPacket(currentRequestId);
            timer.Interval = 1000 * 100; // 100 second timeout
            timer.Enabled = true; // Start the timer
            replaytimer.Interval = 2000;
            replaytimer.Enabled = true;

            // Setup TunnelCryptoKey. This will be used to encrypt/decrypt the RUdp session.
            TunnelCryptoKey = new byte[56];
            // Generated before the request is built, because the key travels inside it.
            MeshUtils.CryptoRandom.GetBytes(TunnelCryptoKey);

            // Build and send the tunnel request command
            BinaryWriter writer = MeshUtils.GetBinaryWriter();
            writer.Write((UInt16)IPAddress.HostToNetworkOrder((Int16)21)); // Mesh Setting (Tunnel request)
            // 68 is the whole record: 2 (setting) + 2 (length) + 4 (command) + 4 (tunnel type) +
            // 56 (key) bytes.
            writer.Write((UInt16)IPAddress.HostToNetworkOrder((Int16)68)); // Self Length
            writer.Write((UInt32)IPAddress.HostToNetworkOrder(20)); // Command: Mesh Tunnel.
            writer.Write((UInt32)IPAddress.HostToNetworkOrder(0)); // Tunnel Type (UDP)
            writer.Write(TunnelCryptoKey);
            // The request travels through the mesh to the target node, not over UDP.
            server.SendHopMessage(targetnode.nodeid, 0, ((MemoryStream)writer.BaseStream).ToArray());
            MeshUtils.RecycleBinaryWriter(writer);
        }

        public void Disconnect()
        {
            // Repeated calls do nothing, which keeps timer ticks and session callbacks from
            // tearing down twice.
            if (CurrentState == State.Disconnected) return;
            // Closed before NatTraversalClient, from which it was created.
            if (ReliableUdpTunnel != null) { ReliableUdpTunnel.Close(); ReliableUdpTunnel = null; }
            if (NatTraversalClient != null) { NatTraversalClient.Close(); NatTraversalClient = null; }
            InternalState = 0;
            NatTraversalClientPublicEP = null;
            MeshAgentEP = null;
            timer.Enabled = false;
            replaytimer.Enabled = false;
            // Reset so the timestamp filter of the next Connect accepts the first echo.
            LastEchoReceived = DateTime.MinValue;
            UpdateState(State.Disconnected);
        }

        public void Dispose()
        {
            Disconnect();
            // Also detaches this tunnel from the server's tunnel list and its messages.
            if (server.UdpTunnels.Contains(this)) server.UdpTunnels.Remove(this);
            // Removing a new delegate works because delegate equality compares target and method.
            server.OnMessage -= new MeshSwarmServer.MessageHandler(server_OnMessage);
        }

        internal void GotPingPacket(byte[] packet, IPEndPoint ep)
        {
            // Stage 2: the packet and server endpoint are stored so replays can resend them.
            InternalState = 2;
            Debug("Stage 2: Mesh server gave us a UDP packet to send.");

            pingPacket = packet;
            pingPacketServer = ep;
            GotPingPacketEx();
        }

        private void GotPingPacketEx()
        {
            // Created on first use, so every resend of stage 2 goes out from the same endpoint the
            // server saw first.
            if (NatTraversalClient == null)
            {
                NatTraversalClient = new RUdpServer(0);
                NatTraversalClient.OnTraffic += new RUdpServer.OnTrafficHandler(NatTraversalClient_OnTraffic);
            }
            NatTraversalClient.Send(pingPacketServer, pingPacket);
        }

        /// <summary>
        /// After decryption, commands 1 and 2 need 42 bytes: a 2-byte command, a 32-byte node id at
        /// offset 2 and 8-byte UTC ticks at offset 34.
        /// </summary>
        private void NatTraversalClient_OnTraffic(RUdpServer sender, IPEndPoint ep, byte[] data)
        {
            if (data == null || ep == null) return;
            // Keeps the encrypted length for the MTU debug message, since data is replaced by the
            // shorter plaintext.
            int realDataLength = data.Length;

            // Decrypt the packet
            data = DecryptMessage(SessionCryptoKey, data);
            if (data == null) return;

            if (data.Length >= 2)
            {
                ushort cmd = (ushort)IPAddress.NetworkToHostOrder((short)BitConverter.ToUInt16(data, 0));
                if ((cmd == 0x0001 || cmd == 0x0002) && data.Length >= 42)
                {
                    // Get the destination nodeid
                    byte[] destNodeId = new byte[32];
                    Array.Copy(data, 2, destNodeId, 0, 32);
                    DateTime utctime = new DateTime(BitConverter.ToInt64(data, 34), DateTimeKind.Utc);

                    // Replay filter: a duplicate or delayed packet whose timestamp is not newer is
                    // dropped. The timestamp is recorded before the node id check, so it advances
                    // even when the id does not match.
                    if (utctime > LastEchoReceived)
                    {
                        LastEchoReceived = utctime;

                        // Check if this packet is for us
                        if (MeshUtils.ByteArrayCompare(destNodeId, targetnode.nodeid))
                        {
                            // Command 1 is the agent's first direct packet; it is handled once and
                            // also supplies MeshAgentEP when stage 4 never arrived.
                            if ((cmd == 1) && (InternalState < 5))
                            {
                                // Got the ping from the agent
                                InternalState = 5;
                                MeshAgentEP = ep;
                                Debug("Stage 5: We received the UDP packet the Mesh server told the agent to send us, " + ep.ToString() + ".");

                                // Send our echo to the agent
                                SendEchoPacketToAgent(3);
                            }
                            else if ((cmd == 2) && (InternalState < 6))
                            {
                                // Got the echo of the ping from the agent
                                InternalState = 6;
                                Debug("Stage 6: We received a UDP echo packet, round trip completed.");

                                // The reliable session targets the agent endpoint found in stage 4
                                // or 5 and runs on the handshake endpoint, whose path the NAT has
                                // already seen.
                                ReliableUdpTunnel = NatTraversalClient.GetNewClient(MeshAgentEP);
                                ReliableUdpTunnel.OnStateChanged += new RUdpClient.OnStateChangeHandler(ReliableUdpTunnel_OnStateChanged);
                                ReliableUdpTunnel.OnData += new RUdpClient.OnDataHandler(ReliableUdpTunnel_OnData);
                                ReliableUdpTunnel.SetCryptoKey(TunnelCryptoKey);
                                ReliableUdpTunnel.Connect();

                                // Optimizations; the MTU is tested once the reliable session is up
                                timer.Enabled = false;
                                replaytimer.Enabled = false;
                            }
                        }
                    }
                }
                else if ((cmd == 4) && (NatTraversalClient != null))
                {
                    // MTU test, only accept this packet if it's larger than the current MTU.
                    if (data.Length > NatTraversalClient.MTU)
                    {
                        Debug("We raised the MTU to " + NatTraversalClient.MTU + ", Real packet size is " + realDataLength + ".");
                        // Probes no larger than the current MTU are ignored. Example: with MTU
                        // 1000, TestMtu sends a 1256-byte probe body; if it arrives, its 1258-byte
                        // plaintext (body plus 2-byte command) becomes the MTU and a new round
                        // starts from there.
                        NatTraversalClient.MTU = (uint)data.Length;
                        TestMtu();
                    }
                }
                else if ((cmd == 5) && (HairpinSupport == false))
                {
                    // Got hairpin support response
                    Debug("Hairpin support detected.");
                    // SendHairpinDetection sends command 5 to our own public endpoint; seeing it
                    // arrive here sets the flag once.
                    HairpinSupport = true;
                }
            }
        }

        void ReliableUdpTunnel_OnStateChanged(RUdpClient client)
        {
            // Loss of the reliable session tears down the whole tunnel; reaching Connected marks
            // the tunnel Connected and starts MTU probing.
            if (client.CurrentState == RUdpClient.State.Disconnected)
            {
                Disconnect();
            }
            else if (client.CurrentState == RUdpClient.State.Connected)
            {
                UpdateState(State.Connected);
                TestMtu();
            }

        }
        void ReliableUdpTunnel_OnData(RUdpClient client, byte[] data, out uint consumedptr)
        {
            // Zero by default, so the RUdpClient sees nothing consumed when no handler runs or the
            // session is not connected.
            consumedptr = 0;
            if (OnData != null && client.CurrentState == RUdpClient.State.Connected) OnData(this, data, out consumedptr);
        }

        internal void GotSelfPingPacket(IPEndPoint ep)
        {
            // Stage 3: the server reports our public endpoint, which the following request passes
            // on.
            InternalState = 3;
            NatTraversalClientPublicEP = ep;
            Debug("Stage 3: Mesh server got our own UDP packet, " + ep.ToString() + ".");
            GotSelfPingPacketEx();
        }

        internal void GotSelfPingPacketEx()
        {
            // Send the remote endpoint packet
            BinaryWriter bw = MeshUtils.GetBinaryWriter();
            bw.Write((UInt16)IPAddress.HostToNetworkOrder((Int16)1)); // Command: Remote Endpoint
            bw.Write(targetnode.nodeid); // Node ID
            // First request passes only the node id and current request id, with no endpoint.
            server.RequestPing(targetnode.nodeid, null, currentRequestId);
            MeshUtils.RecycleBinaryWriter(bw);

            // Send encrypted remote endpoint packet
            bw = MeshUtils.GetBinaryWriter();
            bw.Write((UInt16)IPAddress.HostToNetworkOrder((Int16)1)); // Command: Remote Endpoint
            bw.Write(targetnode.nodeid); // Node ID
            bw.Write((DateTime.UtcNow.Ticks)); // Current time in UTC
            // Second request carries our public endpoint and an encrypted command 1 packet; each
            // replay call builds it again with fresh ticks.
            server.RequestPing(targetnode.nodeid, NatTraversalClientPublicEP, EncryptMessage(SessionCryptoKey, ((MemoryStream)bw.BaseStream).ToArray()));
            MeshUtils.RecycleBinaryWriter(bw);
        }

        internal void GotAgentPingPacket(IPEndPoint ep)
        {
            if (InternalState > 4) return; // We are already done!

            MeshAgentEP = ep;
            // Stage 4: the server saw the agent's packet, so its endpoint is known and echoes can
            // start.
            InternalState = 4;
            Debug("Stage 4: Mesh server got the UDP packet from the agent, " + ep.ToString() + ".");

            // Send our echo to the agent
            SendEchoPacketToAgent(3);
        }

        private void SendEchoPacketToAgent(int sendcount)
        {
            // Called early by the replay timer or keep-alive, this simply waits until both the
            // agent endpoint and the UDP endpoint exist.
            if ((MeshAgentEP == null) || (NatTraversalClient == null)) return; // We are missing a part of the puzzle, hold off for now.

            // Send our echo to the agent
            BinaryWriter bw = MeshUtils.GetBinaryWriter();
            bw.Write((UInt16)IPAddress.HostToNetworkOrder((Int16)2)); // Command: Agent Echo Relay
            bw.Write(targetnode.nodeid); // Node ID
            bw.Write((DateTime.UtcNow.Ticks)); // Current time in UTC
            byte[] encBuf = EncryptMessage(SessionCryptoKey, ((MemoryStream)bw.BaseStream).ToArray());
            // The same encrypted buffer is sent sendcount times: 3 when a stage completes, 2 from
            // replays and slow keep-alives, 1 otherwise.
            for (int i = 0; i < sendcount; i++) NatTraversalClient.Send(MeshAgentEP, encBuf);
            MeshUtils.RecycleBinaryWriter(bw);
        }

        public void Send(byte[] data, int off, int len)
        {
            // Data is dropped without notice unless the reliable session is connected.
            if (CurrentState == State.Connected && ReliableUdpTunnel != null) ReliableUdpTunnel.Send(data, off, len);
        }

        public bool SendMtuTestTraffic(int size)
        {
            // Returns false only when not connected or the agent is unknown; returns true even if
            // the send below threw.
            if (CurrentState != State.Connected || MeshAgentEP == null) return false;
            BinaryWriter bw = MeshUtils.GetBinaryWriter();
            bw.Write((UInt16)IPAddress.HostToNetworkOrder((Int16)4)); // Command: MTU Test
            // The body is size zero bytes after the 2-byte command, so the plaintext is size + 2
            // bytes.
            bw.Write(new byte[size]);
            byte[] buf = EncryptMessage(SessionCryptoKey, ((MemoryStream)bw.BaseStream).ToArray());
            try { NatTraversalClient.Send(MeshAgentEP, buf); } catch (Exception) { }
            MeshUtils.RecycleBinaryWriter(bw);
            return true;
        }

        public bool SendHairpinDetection()
        {
            // Hairpin support has already been detected or the whole tunnel is not setup
            if ((HairpinSupport == true) || (CurrentState == State.Disconnected) || (NatTraversalClientPublicEP == null)) return false;

            BinaryWriter bw = MeshUtils.GetBinaryWriter();
            bw.Write((UInt16)IPAddress.HostToNetworkOrder((Int16)5)); // Command: Hairpin Detection
            byte[] buf = EncryptMessage(SessionCryptoKey, ((MemoryStream)bw.BaseStream).ToArray());
            try { NatTraversalClient.Send(NatTraversalClientPublicEP, buf); } catch (Exception) { }
            // Sent twice to the public endpoint; the result is learned only when command 5 arrives
            // in NatTraversalClient_OnTraffic.
            try { NatTraversalClient.Send(NatTraversalClientPublicEP, buf); } catch (Exception) { }
            MeshUtils.RecycleBinaryWriter(bw);
            return true;
        }

        private void TestMtu() 
        {
            // Sends 9 probes, the MTU plus 256, 128, 64, 32, 16, 8, 4, 2 and 1 bytes; any that
            // arrives raises the MTU and starts another round.
            for (int i = 256; i > 0; i /= 2) SendMtuTestTraffic((int)(NatTraversalClient.MTU) + i);
        }

        /// <summary>
        /// Reverses EncryptMessage. It returns null for a wrong key length, a short packet, a key
        /// index mismatch, a bad pad or an HMAC mismatch, and the catch turns any exception into
        /// null too.
        /// </summary>
        internal static byte[] DecryptMessage(byte[] key, byte[] msg)
        {
            try
            {
                // Check that the key is good
                if ((key == null) || (key.Length != 50)) return null;
                // The key index is compared as the first two bytes of both key and packet.
                ushort keyindex = (ushort)IPAddress.NetworkToHostOrder(BitConverter.ToInt16(key, 0));
                byte[] key1 = new byte[32];
                byte[] key2 = new byte[16];
                Array.Copy(key, 2, key1, 0, 32);
                Array.Copy(key, 34, key2, 0, 16);

                // Check that the msg is atleast long enough
                if ((msg == null) || (msg.Length < 20)) return null;

                // Check that the msg has our key index at the start
                ushort keyindex2 = (ushort)IPAddress.NetworkToHostOrder(BitConverter.ToInt16(msg, 0));
                // Packet layout: a 2-byte key index, a 16-byte IV at offset 2 and the ciphertext
                // from offset 18; 20 bytes is the shortest the checks accept.
                if (keyindex != keyindex2) return null;

                // Copy the IV
                byte[] iv = new byte[16];
                Array.Copy(msg, 2, iv, 0, 16);

                // Copy & decrypt the encrpyted payload
                byte[] msg2 = new byte[msg.Length - 18];
                Array.Copy(msg, 18, msg2, 0, msg2.Length);

                byte[] msg3 = null;
                using (Rijndael rijndael = new RijndaelManaged())
                {
                    rijndael.KeySize = 128;
                    rijndael.Mode = CipherMode.CBC;
                    rijndael.Padding = PaddingMode.PKCS7;
                    rijndael.Key = key2;
                    rijndael.IV = iv;
                    using (CryptoStream uncrypt = new CryptoStream(new MemoryStream(msg2), rijndael.CreateDecryptor(), CryptoStreamMode.Read))
                    {
                        // A buffer of msg.Length bytes is longer than any plaintext; the count
                        // from one Read is used as the plaintext length.
                        byte[] msg4 = new byte[msg.Length];
                        int count = uncrypt.Read(msg4, 0, msg.Length);
                        if (count < 16) return null;
                        msg3 = new byte[count];
                        Array.Copy(msg4, 0, msg3, 0, count);
                    }
                }
                // Check the integrity
                using (HMACSHA256 hash256 = new HMACSHA256(key1))
                {
                    // The HMAC covers only the bytes after the first 32, which hold the sender's
                    // HMAC of the message.
                    byte[] hash = hash256.ComputeHash(msg3, 32, msg3.Length - 32);
                    byte[] cookie = new byte[32];
                    Array.Copy(msg3, 0, cookie, 0, 32);
                    if (MeshUtils.ByteArrayCompare(hash, cookie) == false) return null;

                    // Get the final decrypted message.
                    msg2 = new byte[msg3.Length - 32];
                    Array.Copy(msg3, 32, msg2, 0, msg3.Length - 32);
                    return msg2;
                }
            }
            catch (Exception) { return null; }
        }

        /// <summary>
        /// Output is a 2-byte key index, a 16-byte IV and AES-128-CBC ciphertext of HMAC-SHA256
        /// plus message. Example: a 42-byte echo grows to 74 bytes with the HMAC, pads to 80, and
        /// goes out as 98 bytes.
        /// </summary>
        internal static byte[] EncryptMessage(byte[] key, byte[] msg)
        {
            // Check that the key is good
            if ((key == null) || (key.Length != 50) || (msg == null)) return null;
            MemoryStream ms = MeshUtils.GetMemoryStream();
            byte[] key1 = new byte[32];
            byte[] key2 = new byte[16];
            Array.Copy(key, 2, key1, 0, 32);
            Array.Copy(key, 34, key2, 0, 16);

            // Generate a random IV
            byte[] iv = new byte[16];
            // A fresh IV on each call makes repeated sends of the same plaintext differ on the
            // wire.
            MeshUtils.CryptoRandom.GetBytes(iv);
            
            // Compute a SHA256 integrity hash and append it to the start of the message
            using (HMACSHA256 hash256 = new HMACSHA256(key1))
            {
                byte[] integrityhash = hash256.ComputeHash(msg);
                ms.Write(integrityhash, 0, integrityhash.Length);
                ms.Write(msg, 0, msg.Length);
                msg = ms.ToArray();
                // The pooled stream is emptied so it can be reused for the outgoing header and
                // payload.
                ms.SetLength(0);
            }

            // Encrypt
            byte[] cipher = null;
            using (Rijndael rijndael = new RijndaelManaged())
            {
                rijndael.KeySize = 128;
                rijndael.Mode = CipherMode.CBC;
                rijndael.Padding = PaddingMode.PKCS7;
                rijndael.Key = key2;
                rijndael.IV = iv;
                using (MemoryStream cipherStream = new MemoryStream())
                {
                    using (CryptoStream crypto = new CryptoStream(cipherStream, rijndael.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        crypto.Write(msg, 0, msg.Length);
                        crypto.FlushFinalBlock();
                        cipher = cipherStream.ToArray();
                    }
                }
            }

            // Send the encrypted packet with the key index and IV prepended.
            ms.Write(key, 0, 2); // key index
            ms.Write(iv, 0, 16); // IV
            ms.Write(cipher, 0, cipher.Length); // Encrypted payload
            // The key index is copied from the key itself, which is how DecryptMessage picks out
            // packets made with the same key.
            byte[] data = ms.ToArray();
            MeshUtils.RecycleMemoryStream(ms);
            return data;
        }

        /// <summary>
        /// Connected is set only after the reliable session reports connected, not when the UDP
        /// handshake finishes.
        /// </summary>
        public enum State
        {
            Disconnected = 0,
            Connecting = 1,
            Connected = 2
        }
    }
}
