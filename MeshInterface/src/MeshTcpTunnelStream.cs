using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.IO;

namespace MeshInterface
{
	// Represents a TCP tunnel stream
	public class MeshTcpTunnelStream
	{
		/// <summary>
		/// Values are the 16-bit reason codes carried after the operation in DISCONNECT and ERROR
		/// frames.
		/// </summary>
		public enum TcpDisconnectCodes: int 
		{
			Unknown = 0, 
			NoLeaderNodeFound = 1,
			TargetNodeNotFound = 2,
			TlsSecurityFailed = 3,
			RemoteDisconnect = 4,
			ExceptionError = 5,
			LeaderDisconnect = 6,
			ConsoleDisconnect = 7,
			BadCommand = 8,
			AuthFailed = 9,
			AuthRequired = 10,
			ForcedDisconnection = 11,
			DuplicateAgent = 12,
			MaxSocketsReached = 13,
			DataOverflow = 14,
			AutoClose = 15,
			AccessDenied = 16,
			HttpRequest = 17,
			LicenseLimit = 18,
		}
		
		public delegate void OnConnectionStateChangedHandler(MeshTcpTunnelStream sender);
		public delegate void OnDataHandler(MeshTcpTunnelStream sender, byte[] data);
		static ushort NextRelayId = 1;

		// For remote local port forwarding, we could set the remote agent ep
		public IPEndPoint ep; 

		// Callback to call when state change happens.
		public event OnConnectionStateChangedHandler OnConnectionStateChanged;
		public event OnDataHandler OnData;

		private MeshSwarmServer server;
		public bool tryingconnect = false;
		public bool connected = false;
		public byte[] targetnode;
		public ushort port;
		public bool oob;
		public bool tls;
		public object tag;
		public object tag2;
		public object user;
		internal ushort relayid = 0;
		public int inbytes = 0;
		public int outbytes = 0;
		public TcpDisconnectCodes errorcode = TcpDisconnectCodes.Unknown;
		
		// Build a new relay stream (called by a component)
		public MeshTcpTunnelStream(MeshSwarmServer server, byte[] nodeid, ushort port, bool oob, bool tls, object user)
		{
			this.server = server;
			// Ids come from one counter shared by all streams, starting at 1, and are the key
			// under which the stream sits in server.TcpTunnels; one still in use there, or 0, is
			// passed over.

			this.targetnode = nodeid;
			ep = null;
			this.oob = oob;
			this.tls = tls;	
			this.port = port;
			this.user = user;
			
			// Since there is no routing table, do it here	
			lock (server.TcpTunnels)
			{
				do { relayid = NextRelayId++; } while ((relayid == 0) || server.TcpTunnels.ContainsKey(relayid));
				server.TcpTunnels.Add(relayid, this);
			}
		}
		
		// Build a new relay stream (called by a component)
		public MeshTcpTunnelStream(MeshSwarmServer server, byte[] nodeid, IPEndPoint ep, bool tls, object user)
		{
			this.server = server;

			this.targetnode = nodeid;
			this.ep = ep;
			this.oob = false;
			this.tls = tls;	
			this.port = 0;
			this.user = user;
			
			// Since there is no routing table, do it here	
			lock (server.TcpTunnels)
			{
				do { relayid = NextRelayId++; } while ((relayid == 0) || server.TcpTunnels.ContainsKey(relayid));
				server.TcpTunnels.Add(relayid, this);
			}
		}

		// Start the stream. This happens when a local TCP client connects.
		public void Start()
		{
			// A set endpoint selects the IPv4 connect form; otherwise the node and port form is
			// used.
			if (ep == null) WriteAgentConnect(relayid, targetnode, oob, tls, port);
			else WriteAgentConnect(relayid, targetnode, ep, tls);
		}

		// Close a tunnel stream
		public void Close()
		{
			// A stream no longer registered was already closed locally or by the remote side, so a
			// second Close sends nothing and raises no event.
			lock (server.TcpTunnels) { if (server.TcpTunnels.ContainsKey(relayid) == false) return; }
			tryingconnect = false; connected = false;
			WriteAgentCommand(relayid, TcpRelayOperation.DISCONNECT); // Send a close command
			// Listeners are notified while the stream is still registered; it is removed only
			// afterwards.
			if (OnConnectionStateChanged != null) { OnConnectionStateChanged(this); } // Notify we are disconnected
			lock (server.TcpTunnels) { server.TcpTunnels.Remove(relayid); } // We can now clean up the tunnel
		}

		// Send data over this tunnel
		public bool Send(byte[] buffer, int offset, int len)	
		{
			// Data offered before CONNECT arrives is not sent, and outbytes counts only payload
			// bytes that were sent.
			if (connected == false) return false;
			WriteAgentData(relayid, buffer, offset, len);
			outbytes += len;
			return true;
		}

		// Send a relay control operation to the remote agent
		private void WriteAgentCommand(ushort relayid, TcpRelayOperation command)
		{
			using (MemoryStream ms = new MemoryStream(8)) 
			{
				// Every frame is 2-byte type 34, 2-byte total length, 2-byte relay id, 2-byte
				// operation, all big-endian.
				ms.Write(BitConverter.GetBytes(IPAddress.HostToNetworkOrder((short)34)), 0, 2);
				ms.Write(BitConverter.GetBytes(IPAddress.HostToNetworkOrder((short)(8))), 0, 2);
				ms.Write(BitConverter.GetBytes(IPAddress.HostToNetworkOrder((short)relayid)), 0, 2);
				ms.Write(BitConverter.GetBytes(IPAddress.HostToNetworkOrder((short)command)), 0, 2);
				server.Write(ms.ToArray());
			}
		}
		
		// Send relay data to the remote agent
		private void WriteAgentData(ushort relayid, byte[] buffer, int offset, int len)
		{
			using (MemoryStream ms = new MemoryStream(8 + len)) 
			{
				ms.Write(BitConverter.GetBytes(IPAddress.HostToNetworkOrder((short)34)), 0, 2);
				// The length covers the 8-byte header plus payload, so 100 data bytes give 108.
				ms.Write(BitConverter.GetBytes(IPAddress.HostToNetworkOrder((short)(8 + len))), 0, 2);
				ms.Write(BitConverter.GetBytes(IPAddress.HostToNetworkOrder((short)relayid)), 0, 2);
				ms.Write(BitConverter.GetBytes(IPAddress.HostToNetworkOrder((short)3)), 0, 2);
				ms.Write(buffer, offset, len);
				server.Write(ms.ToArray());
			}
		}

		// Send a relay connect command to the remote agent
		private void WriteAgentConnect(ushort relayid, byte[] nodeid, bool oob, bool tls, ushort port)
		{
			// A node id of any length but 32 sends nothing, and the stream stays registered.
			if (nodeid.Length != 32) return;
			byte options = 0;
			// Option bits are 1 for oob and 2 for tls.
			if (oob) options += 1;
			if (tls) options += 2;
			using (MemoryStream ms = new MemoryStream(43)) 
			{
				ms.Write(BitConverter.GetBytes(IPAddress.HostToNetworkOrder((short)34)), 0, 2);
				// 8 header + 32 node id + 1 options + 2 port = 43.
				ms.Write(BitConverter.GetBytes(IPAddress.HostToNetworkOrder((short)(43))), 0, 2);
				ms.Write(BitConverter.GetBytes(IPAddress.HostToNetworkOrder((short)relayid)), 0, 2);
				ms.Write(BitConverter.GetBytes(IPAddress.HostToNetworkOrder((short)1)), 0, 2);
				ms.Write(nodeid, 0, 32);
				ms.WriteByte(options);
				ms.Write(BitConverter.GetBytes(IPAddress.HostToNetworkOrder((short)port)), 0, 2);
				server.Write(ms.ToArray());
			}
		}

		// Send a relay IPv4 connect command to the remote agent
		private void WriteAgentConnect(ushort relayid, byte[] nodeid, IPEndPoint endpnt, bool tls)
		{
			// Only IPv4 endpoints are encoded, as 4 address bytes.
			if ((nodeid.Length != 32) || (endpnt.AddressFamily != AddressFamily.InterNetwork)) return;

			byte options = 0;
			if (tls) options += 2;
			using (MemoryStream ms = new MemoryStream(46))
			{
				ms.Write(BitConverter.GetBytes(IPAddress.HostToNetworkOrder((short)34)), 0, 2);
				ms.Write(BitConverter.GetBytes(IPAddress.HostToNetworkOrder((short)(8 + 32 + 4 + 2 + 1))), 0, 2); // 8 + 32 + 4 + 2 + 1 = 47 bytes
				ms.Write(BitConverter.GetBytes(IPAddress.HostToNetworkOrder((short)relayid)), 0, 2);
				ms.Write(BitConverter.GetBytes(IPAddress.HostToNetworkOrder((short)8)), 0, 2);
				ms.Write(nodeid, 0, 32);
				ms.Write(endpnt.Address.GetAddressBytes(), 0, 4);
				ms.Write(BitConverter.GetBytes(IPAddress.HostToNetworkOrder((short)ep.Port)), 0, 2);
				// In this form the options byte comes after the port.
				ms.WriteByte(options);
				server.Write(ms.ToArray());
			}
		}

		// Process an tunnel comamnd
		internal void ProcessCommand(byte[] buffer, int offset, int len)
		{
			// The buffer starts at the 2-byte operation, and len counts from there.
			switch ((TcpRelayOperation)IPAddress.NetworkToHostOrder((short)BitConverter.ToUInt16(buffer, offset)))
			{
				case TcpRelayOperation.TRYING:
					tryingconnect = true;
					break;
				case TcpRelayOperation.CONNECT:
					tryingconnect = true;
					connected = true;
					if (OnConnectionStateChanged != null) { OnConnectionStateChanged(this); } // Notify we are connected
					break;
				case TcpRelayOperation.DISCONNECT:
				case TcpRelayOperation.ERROR:
					// The reason code is read only when the frame is long enough to hold it;
					// otherwise errorcode keeps its last value.
					if (len >= 4) errorcode = (TcpDisconnectCodes)IPAddress.NetworkToHostOrder((short)BitConverter.ToUInt16(buffer, offset + 2));
					tryingconnect = false;
					connected = false;
					// Removal comes before notification, so a later Close on this stream returns
					// at once.
					lock (server.TcpTunnels) { server.TcpTunnels.Remove(relayid); } // We can now clean up the tunnel
					if (OnConnectionStateChanged != null) { OnConnectionStateChanged(this); } // Notify we are disconnected
					break;
				case TcpRelayOperation.DATA:
					// The payload is everything after the 2-byte operation.
					inbytes += (len - 2);
					byte[] data = new byte[len - 2];
					System.Array.Copy(buffer, offset + 2, data, 0, len - 2);
					if (OnData != null) { OnData(this, data); } // Notify of incoming data
					break;
			}
		}
	}
}
