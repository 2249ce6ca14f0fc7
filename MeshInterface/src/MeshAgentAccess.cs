using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace MeshInterface
{
    /// <summary>
    /// Access to local mesh core agent facilities
    /// </summary>
    public class MeshAgentAccess
    {
        /// <summary>
        /// On this connecti status change proc
        /// </summary>
        public delegate void ConnectionChangedHandler(MeshAgentAccess sender);

        /// <summary>
        /// On mesh agent message proc
        /// </summary>
        public delegate void MessageHandler(MeshAgentAccess sender, byte[] source, ushort sourceport, byte[] message, byte[] clusterid);

        /// <summary>
        /// On mesh agent node status change proc
        /// </summary>
        public delegate void NodeChangedHandler(MeshAgentAccess sender, MeshComm.TargetInformation ti);

        private MeshLocalEvents meshlocal = null;

        public System.Collections.Hashtable Agents = new System.Collections.Hashtable();

        public MeshAgentAccess()
        {
            meshlocal = new MeshLocalEvents(16990);
            meshlocal.OnNodeBlock += new MeshLocalEvents.NodeBlockHandler(meshlocal_OnNodeBlock);
            meshlocal.OnSubscribeStateChanged += new MeshLocalEvents.SubscribeStateChangedHandler(meshlocal_OnSubscribeStateChanged);
            meshlocal.OnTargetBlock += new MeshLocalEvents.TargetBlockHandler(meshlocal_OnTargetBlock);
            meshlocal.OnMessage += new MeshLocalEvents.MessageBlockHandler(meshlocal_OnMessage);
        }

        void meshlocal_OnTargetBlock(MeshLocalEvents sender, MeshComm.TargetInformation ti)
        {
            bool notify = false;
            MeshComm.TargetInformation lastinfo;
            lock (this.Agents)
            {
                lastinfo = (MeshComm.TargetInformation)this.Agents[ti.targetnode];
                if (ti.state == 0 && lastinfo != null)
                {
                    this.Agents.Remove(ti.targetnode);
                    notify = true;
                }
                else
                {
                    if (lastinfo != null) ti.cluster = lastinfo.cluster; // Cluster ID is not provided via events
                    this.Agents[ti.targetnode] = ti;
                    notify = (lastinfo == null || (lastinfo.power.Equals(ti.power) == false) || (lastinfo.state.Equals(ti.state) == false));
                }
            }

            if (notify)
            {
                if (OnNodeChanged != null) OnNodeChanged(this, ti);
            }
        }

        void meshlocal_OnSubscribeStateChanged(MeshLocalEvents sender)
        {
            if (this.OnConnectionChanged != null) this.OnConnectionChanged(this);
        }

        void meshlocal_OnNodeBlock(MeshLocalEvents sender, NodeInfoBlock node)
        {
        }

        // Message received from a remote node
        void meshlocal_OnMessage(MeshLocalEvents sender, byte[] buffer, byte[] clusterid)
        {
            ProtocolBlocks type = (ProtocolBlocks)IPAddress.NetworkToHostOrder((short)BitConverter.ToUInt16(buffer, 0));
            int size = (ushort)IPAddress.NetworkToHostOrder((short)BitConverter.ToUInt16(buffer, 2));
            if (size != buffer.Length) return; // Message trucated
            if (size < 86) return; // No room for the headers and the message's type

            byte[] target = new byte[32]; Array.Copy(buffer, 4, target, 0, 32);	// Nodeid
            byte[] source = new byte[32]; Array.Copy(buffer, 36, source, 0, 32);	// Nodeid
            int flags = IPAddress.NetworkToHostOrder((int)BitConverter.ToUInt32(buffer, 68));
            int unused1 = IPAddress.NetworkToHostOrder((int)BitConverter.ToUInt32(buffer, 72));
            int unused2 = IPAddress.NetworkToHostOrder((int)BitConverter.ToUInt32(buffer, 76));
            ushort p1 = (ushort)IPAddress.NetworkToHostOrder((short)BitConverter.ToUInt16(buffer, 80));
            ushort p2 = (ushort)IPAddress.NetworkToHostOrder((short)BitConverter.ToUInt16(buffer, 82));
            byte[] rbuffer = new byte[buffer.Length - 84]; Array.Copy(buffer, 84, rbuffer, 0, rbuffer.Length);

            string nodeid = MeshUtils.BytesToHex(source);
            ProtocolBlocks ntype = (ProtocolBlocks)IPAddress.NetworkToHostOrder((short)BitConverter.ToUInt16(rbuffer, 0));
            if ((clusterid != null) && (ntype != ProtocolBlocks.ERRORCODE) && (this.Agents.ContainsKey(nodeid)))
            {
                MeshComm.TargetInformation lastinfo = (MeshComm.TargetInformation)this.Agents[nodeid];
                lastinfo.cluster = clusterid; // Fix cluster ID
                this.Agents[nodeid] = lastinfo;
            }

            if (OnMessage != null) OnMessage(this, source, p2, rbuffer, clusterid);
        }

        /// <summary>
        /// Sent a message to other nodes
        /// </summary>
        public bool SendMessage(byte[] target, ushort targetport, byte[] message, int flags, byte[] clusterid)
        {
            if (target == null || target.Length != 32 || message == null || message.Length == 0 || SeldId == null || IsConnected == false) return false;
            BinaryWriter s = MeshUtils.GetBinaryWriter();
            int size = 84 + message.Length;

            // If cluster id is used, write an extension header
            if (clusterid != null)
            {
                int extsize = (6 + clusterid.Length) + size;
                s.Write(IPAddress.HostToNetworkOrder((short)(int)ProtocolBlocks.INTELCLUSTERCMD));
                s.Write(IPAddress.HostToNetworkOrder((short)(int)extsize));
                s.Write(IPAddress.HostToNetworkOrder((short)(int)clusterid.Length));
                s.Write(clusterid, 0, clusterid.Length);
            }

            // Write the message type and length
            s.Write(IPAddress.HostToNetworkOrder((short)(int)ProtocolBlocks.NODESTOSNODE));
            s.Write(IPAddress.HostToNetworkOrder((short)size));
            s.Write(target, 0, 32);
            s.Write(SeldId, 0, 32);
            s.Write(IPAddress.HostToNetworkOrder((int)flags));
            s.Write(IPAddress.HostToNetworkOrder((int)0));
            s.Write(IPAddress.HostToNetworkOrder((int)0));
            s.Write(IPAddress.HostToNetworkOrder((short)targetport));
            s.Write(IPAddress.HostToNetworkOrder((short)this.SourcePort));
            s.Write(message, 0, message.Length);
            bool ret = (this.meshlocal.SendData(((System.IO.MemoryStream)s.BaseStream).ToArray()) == ((System.IO.MemoryStream)s.BaseStream).Length);
            MeshUtils.RecycleBinaryWriter(s);
            return ret;
        }

        public bool IsConnected { get { return this.meshlocal.IsSubscribed; } }
        public string SeldIdHex { get { return this.meshlocal.SelfNodeIdHex; } }
        public byte[] SeldId { get { return this.meshlocal.SelfNodeId; } }
        public int SourcePort { get { return this.meshlocal.SourcePort; } }

        /// <summary>
        /// On local connexion to mesh agent change
        /// </summary>
        public event ConnectionChangedHandler OnConnectionChanged;

        /// <summary>
        /// On mesh agent node status change
        /// </summary>
        public event NodeChangedHandler OnNodeChanged;

        /// <summary>
        /// On message received from a remote node
        /// </summary>
        public event MessageHandler OnMessage;
    }


    /// <summary>
    /// Holds a MeSH network message
    /// </summary>
    public class MeshMessage
    {
        /// <summary>
        /// Mesh Security flags
        /// </summary>
        public enum MeshMessagingSecurity : int
        {
            /// <summary>
            /// No security, message is sent in the clear
            /// </summary>
            NoSecurity = 0,

            /// <summary>
            /// The message is signed and include an auth cookie
            /// </summary>
            SignOnly = 1,

            /// <summary>
            /// The message is signed, includes an auth cookie and is encrypted.
            /// </summary>
            SignCrypto = 2
        }

        internal MeshSwarmServer.NodeSummaryInfo node;
        internal ushort port;
        internal byte[] payload;
        internal int flags;
        internal ProtocolBlocks type;

        /// <summary>
        /// An empty message constructor
        /// </summary>
        internal MeshMessage()
        {
        }

        /// <summary>
        /// Clone MeshMessage
        /// </summary>
        /// <param name="msg">The message to be cloned</param>
        public MeshMessage(MeshMessage msg)
        {
            this.node = msg.node;
            this.port = msg.port;
            this.payload = msg.payload;
            this.flags = msg.flags;
            this.type = msg.type;
        }

        /// <summary>
        /// The node where the message came from
        /// </summary>
        public MeshSwarmServer.NodeSummaryInfo Node { get { return node; } }

        /// <summary>
        /// The port number where the message came from
        /// </summary>
        public ushort Port { get { return port; } }

        /// <summary>
        /// The type of the message
        /// </summary>
        public ProtocolBlocks Type { get { return type; } }

        /// <summary>
        /// The message payload
        /// </summary>
        public byte[] Payload { get { return payload; } }

        /// <summary>
        /// The message security
        /// </summary>
        public MeshMessagingSecurity Security
        {
            get
            {
                if ((this.flags & 256) > 0) return MeshMessagingSecurity.SignCrypto;
                else if ((this.flags & 4) > 0) return MeshMessagingSecurity.SignOnly;
                else return MeshMessagingSecurity.NoSecurity;
            }

            set
            {
                this.flags = 0;
                if ((value == MeshMessagingSecurity.SignOnly) || (value == MeshMessagingSecurity.SignCrypto)) this.flags |= 4;
                if (value == MeshMessagingSecurity.SignCrypto) this.flags |= 256;
            }
        }

        /// <summary>
        /// Gets the message block for this payload
        /// </summary>
        internal byte[] GetMessageBlock()
        {
            BinaryWriter writer = MeshUtils.GetBinaryWriter();
            writer.Write(IPAddress.HostToNetworkOrder((short)(int)this.type));
            writer.Write(IPAddress.HostToNetworkOrder((short)(this.payload.Length + 4)));
            writer.Write(this.payload, 0, this.payload.Length);
            byte[] arr = ((MemoryStream)writer.BaseStream).ToArray();
            MeshUtils.RecycleBinaryWriter(writer);
            return arr;
        }

        /// <summary>
        /// Gets the message block for this payload, prefixed with room for a signature and the cookie
        /// </summary>
        internal byte[] GetSignReadyMessageBlock(byte[] cookie)
        {
            BinaryWriter writer = MeshUtils.GetBinaryWriter();
            writer.Write(new byte[32], 0, 32);
            writer.Write(cookie, 0, 32);
            writer.Write(IPAddress.HostToNetworkOrder((short)(int)this.type));
            writer.Write(IPAddress.HostToNetworkOrder((short)(this.payload.Length + 4)));
            writer.Write(this.payload, 0, this.payload.Length);
            byte[] arr = ((MemoryStream)writer.BaseStream).ToArray();
            MeshUtils.RecycleBinaryWriter(writer);
            return arr;
        }

        /// <summary>
        /// Creates a mesh message with specified type, payload, port and flags
        /// </summary>
        /// <param name="type">The type of the mesh protocol</param>
        /// <param name="data">The payload of the mesh protocol</param>
        /// <param name="targetport">The target port to send the message to</param>
        /// <param name="flags">The flags to use sending the message</param>
        /// <returns><c>MeshMessage</c> instance if message creation succeded</returns>
        private static MeshMessage CreateGeneric(ProtocolBlocks type, byte[] data, ushort targetport, int flags)
        {
            if (data == null) return null;
            MeshMessage msg = new MeshMessage();
            msg.port = targetport;
            msg.flags = flags;
            msg.type = type;
            msg.payload = data;
            return msg;
        }

        /// <summary>
        /// Creates a regular mesh message to send to a particular port of a remote mesh node.
        /// </summary>
        /// <param name="targetport">Target port to send the message to</param>
        /// <param name="data">The payload of the mesh message</param>
        /// <returns><c>MeshMessage</c> instance if message creation succeded</returns>
        public static MeshMessage Create(ushort targetport, byte[] data)
        {
            if ((data == null) || (targetport == 0)) return null;
            MeshMessage msg = new MeshMessage();
            msg.port = targetport;
            msg.payload = data;
            msg.type = ProtocolBlocks.CUSTOM;
            return msg;
        }

        /// <summary>
        /// Creates a mesh message ready to send a ping to a remote node
        /// </summary>
        /// <returns>A mesh message that's ready to send a ping to a remote node</returns>
        public static MeshMessage CreatePing()
        {
            return CreateGeneric(ProtocolBlocks.PING, new byte[32], 0, 0);
        }

        /// <summary>
        /// Crates a mesh message, which when sent, will handle the ping at the server side. This message wouldn't be routed
        /// to the receipient mesh agent.
        /// </summary>
        /// <returns>A mesh message that's handled by the server</returns>
        public static MeshMessage CreateServerRoutedPing()
        {
            return CreateGeneric(ProtocolBlocks.PING, new byte[32], 0, 1);
        }

        /// <summary>
        /// Crates a mesh message to search for all available mesh agents that supports a particular client which is
        /// identified by it's type in the message payload.
        /// </summary>
        /// <param name="type">The client type</param>
        /// <param name="customData">Custom data payload</param>
        /// <returns><c>MeshMessage</c> instance if message creation succeded</returns>
        public static MeshMessage CreateSearch(Guid type, byte[] customData)
        {
            int customDataSize = 0;
            if (customData != null) customDataSize = customData.Length;
            byte[] buffer = new byte[16 + customDataSize];
            Array.Copy(type.ToByteArray(), 0, buffer, 0, 16);
            if (customDataSize > 0) Array.Copy(customData, 0, buffer, 16, customDataSize);
            return CreateGeneric(ProtocolBlocks.SEARCH, buffer, (ushort)0xFFFF, 0);
        }
    }

    /// <summary>
    /// Provides tasks to a mesh swarm server manageable
    /// </summary>
    public class MeshService
    {
        MeshWebService.MeshAccounts client = null;

        public MeshService(string hostname, System.Net.ICredentials credentials)
        {
            client = new MeshWebService.MeshAccounts();

            if(credentials != null)
                client.Credentials = credentials;

            if (hostname.StartsWith("192.168")) { client.Url = string.Format("http://localhost/public/MeshAccounts.asmx?wsdl", hostname); }
            else if (hostname.StartsWith("devbox")) { client.Url = string.Format("http://devbox/public/MeshAccounts.asmx?wsdl", hostname); }
            else if (credentials != null) { client.Url = string.Format("https://{0}/public/MeshAccounts.asmx?wsdl", hostname); }
            else { client.Url = string.Format("https://{0}/public/MeshAccounts.asmx?wsdl", hostname); }

            // Temporary https hack
            if (client.Url == "https://test-agent.example/public/MeshAccounts.asmx?wsdl") { client.Url = "http://test-admin.example/public/MeshAccounts.asmx?wsdl"; }
            if (client.Url == "https://validation-agent.example/public/MeshAccounts.asmx?wsdl") { client.Url = "http://validation-admin.example/public/MeshAccounts.asmx?wsdl"; }
            if (client.Url == "https://production-agent.example/public/MeshAccounts.asmx?wsdl") { client.Url = "http://production-admin.example/public/MeshAccounts.asmx?wsdl"; }

            client.CookieContainer = new System.Net.CookieContainer();
            if (MeshUtils.IsIntelIntranet() && string.Compare(hostname, "swarm-corp.example", true) == 0)
            {
                // Inside Intel, dont use the web proxy.
                client.Proxy = null;
            }
            else
            {
                this.client.Proxy = MeshSwarmServer.Proxy;
            }
        }

        /// <summary>
        /// Called to retrieve a list of mesh users that has access for a mesh that this user is administering.
        /// </summary>
        public string[] GetMeshUserRights(System.Security.Cryptography.X509Certificates.X509Certificate2 meshcert)
        {
            if ((meshcert == null) || (meshcert.HasPrivateKey == false)) return null;
            byte[] challenge = client.GetChallenge();
            if (challenge == null) return null;
            byte[] signature = MeshUtils.SignMsg(challenge, meshcert);
            try
            {
                return client.GetMeshUserRights(signature);
            }
            catch (Exception) { return null; }
        }

        /// <summary>
        /// Called to set a new set of rights for a user with respect to the current mesh this user is administering.
        /// Mesh Administrator is required to run this.
        /// </summary>
        /// <param name="username">The username that need a set of rights updated</param>
        /// <param name="rights">The rights that setting now for this user</param>
        public bool SetMeshUserRights(System.Security.Cryptography.X509Certificates.X509Certificate2 meshcert, string username, short rights)
        {
            if ((meshcert == null) || (meshcert.HasPrivateKey == false)) return false;
            byte[] challenge = client.GetChallenge();
            if (challenge == null) return false;
            byte[] signature = MeshUtils.SignMsg(challenge, meshcert);
            try
            {
                return client.SetMeshUserRights(signature, username, rights);
            }
            catch (Exception) { return false; }
        }

        /// <summary>
        /// Use to delete the currently authenticated mesh account from the database. Be careful when using this!
        /// This can go wrong in many ways. You should probably do certificate pinning before enabling this function.
        /// </summary>
        /// <returns>True if deleted mesh successfully</returns>
        public bool DeleteMesh(System.Security.Cryptography.X509Certificates.X509Certificate2 meshcert)
        {
            if ((meshcert == null) || (meshcert.HasPrivateKey == false)) return false;
            byte[] challenge = client.GetChallenge();
            if (challenge == null) return false;
            byte[] signature = MeshUtils.SignMsg(challenge, meshcert);
            try
            {
                return client.DeleteMesh(signature);
            }
            catch (Exception) { return false; }
        }

        /// <summary>
        /// Called to bind a node with a CIRA certificate to this mesh. Once this binding in place, this mesh becomes
        /// the owner of this node, and if that node reports in, the mesh shows up as the one that it binded to.
        /// </summary>
        /// <param name="meshcert">Mesh certificate</param>
        /// <param name="ciracert">CIRA certificate</param>
        /// <param name="nodeid">Node ID to bind</param>
        /// <returns>Returns True if certificate was successfuly binded to node</returns>
        public bool BindCiraCertificate(System.Security.Cryptography.X509Certificates.X509Certificate2 meshcert, System.Security.Cryptography.X509Certificates.X509Certificate2 ciracert, byte[] nodeid)
        {
            if ((ciracert == null) || (ciracert.HasPrivateKey == false) || (nodeid == null) || (nodeid.Length != 32)) return false;
            byte[] challenge = client.GetChallenge();
            if (challenge == null) return false;
            byte[] signature = MeshUtils.SignMsg(challenge, meshcert);
            byte[] challenge2 = client.GetCiraChallenge();
            if (challenge2 == null) return false;

            // Create the challenge response signature
            byte[] bindrequest = new byte[challenge2.Length + 32];
            Array.Copy(challenge2, 0, bindrequest, 0, challenge2.Length);
            Array.Copy(nodeid, 0, bindrequest, challenge2.Length, 32);
            byte[] challengesignature = MeshUtils.SignMsg(bindrequest, ciracert);

            // Send the signed request
            int r = client.BindCiraCertificate(signature, challengesignature);
            return (r == 0);
        }

        /// <summary>
        /// Called to unbind a node from this mesh
        /// This will attempt to unbind a CIRA certificate from this mesh and node
        /// </summary>
        /// <param name="nodeid">Node ID to bind</param>
        /// <returns>Returns True if certificate was successfuly unbinded from node</returns>
        public bool UnBindCiraCertificate(System.Security.Cryptography.X509Certificates.X509Certificate2 meshcert, byte[] nodeid)
        {
            if ((nodeid == null) || (nodeid.Length != 32)) return false;
            byte[] challenge = client.GetChallenge();
            if (challenge == null) return false;
            byte[] signature = MeshUtils.SignMsg(challenge, meshcert);
            return client.UnBindCiraCertificate(signature, nodeid);
        }
    }
}
