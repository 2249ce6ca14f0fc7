using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;

namespace MeshInterface
{
	// Represents a local TCP port to remote TCP port tunnel
	public class MeshTcpTunnel
	{
		public delegate void UpdateStatusHandler(MeshTcpTunnel sender);
		public event UpdateStatusHandler OnStatusUpdate;

		public MeshSwarmServer server;
		public byte[] targetnode = null;
		public int localport;
		public ushort targetport;
		public bool oob;
		public bool tls;
		public IPEndPoint ep;
		public ListViewItem listitem = null;
		public TcpListener listener = null;
		public int OutBytes = 0;
		public int InBytes = 0;
		public int TunnelCount = 0;
		public MeshErrorCodes Error = MeshErrorCodes.UNKNOWN;

		// Build a new local to remote TCP tunnel
		public MeshTcpTunnel(MeshSwarmServer server, byte[] targetnode, int localport, ushort targetport, bool oob, bool tls)
		{
			this.server = server;
			this.targetnode = targetnode;
			this.localport = localport;
			this.ep = null;
			this.targetport = targetport;
			this.oob = oob;
			this.tls = tls;
			UpdateStatus();
		}

		// Build a new local to remote TCP tunnel using IPv4
		public MeshTcpTunnel(MeshSwarmServer server, byte[] targetnode, int localport, IPEndPoint ep, bool tls)
		{
			this.server = server;
			this.targetnode = targetnode;
			this.localport = localport;
			this.ep = ep;
			this.targetport = 0;
			this.oob = false;
			this.tls = tls;
			UpdateStatus();
		}

		// Start the TCP tunnel. Bind to localhost on a random port if no port number is specified.
		public bool Start()
		{
			if (listener != null) return true;
			try
			{
				// Loopback only; port 0 lets the system pick a port, which is read back below.
				listener = new TcpListener(IPAddress.Loopback, localport);
				listener.Start();
				listener.BeginAcceptTcpClient(AcceptTcpClientSink, null);
			}
			catch (SocketException) { listener = null; return false; }
			localport = ((IPEndPoint)listener.LocalEndpoint).Port;
			UpdateStatus();
			return true;
		}

		// Close the TCP tunnel
		public void Close()
		{
			// Streams are closed first, and the listener is stopped after them.
			CloseAllStreams();
			if (listener != null) listener.Stop();
			listener = null;
		}

		// Reset
		public void Reset()
		{
			CloseAllStreams();
			OutBytes = 0;
			InBytes = 0;
			UpdateStatus();
		}

		// Find a tunnel stream by id
		public MeshTcpTunnelStream GetTunnelById(UInt16 id)
		{
			ArrayList r;
			// The values are copied under the lock and walked outside it, because Close takes the
			// same lock and removes entries.
			lock (server.TcpTunnels) { r = new ArrayList(server.TcpTunnels.Values); }
			foreach (MeshTcpTunnelStream s in r) {
				if ((s.user == (object)this) && (s.relayid == id)) return s;
			}
			return null;
		}

		// Close all streams belonging to this tunnel
		public void CloseAllStreams()
		{
			ArrayList r;
			lock (server.TcpTunnels) { r = new ArrayList(server.TcpTunnels.Values); }
			foreach (MeshTcpTunnelStream s in r)
			{
				if (s.user == (object)this)
				{
					TcpClient readersock = (TcpClient)s.tag;
					// Closing the stream sends DISCONNECT and fires c_OnConnectionStateChanged,
					// which also clears the tags and lowers TunnelCount.
					if (readersock == null) { s.Close(); } // its socket was already closed and cleared by c_OnConnectionStateChanged
					else { readersock.Close(); s.Close(); s.tag = null; s.tag2 = null; }
				}
			}
			UpdateStatus();
		}

		// Update the status for this server
		public void UpdateStatus()
		{
			// The count is taken again from the server each time, replacing the running
			// increments.
			TunnelCount = server.GetTunnelStreamCount(this);
			server.TriggerFullTunnelUpdate(this);
			if (OnStatusUpdate != null) { OnStatusUpdate(this); }
		}

		// Handle incoming mesh local connections
		private void AcceptTcpClientSink(IAsyncResult ar)
		{
			TcpClient tcpclient = null;
			// EndAcceptTcpClient throws once the listener is stopped; that is swallowed.
			try { tcpclient = listener.EndAcceptTcpClient(ar); } catch (Exception) { }
			if (tcpclient != null)
			{
				MeshTcpTunnelStream s;
				if (ep == null) { s = server.CreateTcpTunnelStream(targetnode, targetport, oob, tls, this); }
				else { s = server.CreateTcpTunnelStream(targetnode, ep, tls, this); }
				// Handlers and tags are set before Start so that a CONNECT reply finds the local
				// socket and read buffer.
				s.OnConnectionStateChanged += new MeshTcpTunnelStream.OnConnectionStateChangedHandler(c_OnConnectionStateChanged);
				s.OnData += new MeshTcpTunnelStream.OnDataHandler(c_OnData);
				s.tag = tcpclient;
				s.tag2 = new byte[2048];
				s.Start();
				TunnelCount++;
				UpdateStatus();
			}
			// The accept is re-armed after every callback; after Close this throws and is
			// swallowed, which ends the loop.
			try { listener.BeginAcceptTcpClient(AcceptTcpClientSink, null); } catch (Exception) { }
		}

		// Data to be sent from a mesh relay stream to a TCP socket
		private void c_OnData(MeshTcpTunnelStream sender, byte[] data)
		{
			TcpClient readersock = (TcpClient)sender.tag;
			if (readersock != null)
			{
				try
				{
					// This write is synchronous on the thread that delivered the relay data;
					// failures on a gone socket are ignored.
					readersock.GetStream().Write(data, 0, data.Length);
					InBytes += data.Length;
					UpdateStatus();
				}
				catch (IOException) { }
				catch (InvalidOperationException) { }
			}
		}

		// When a mesh relay stream changes state
		private void c_OnConnectionStateChanged(MeshTcpTunnelStream sender)
		{
			bool keepclosing = false;
			TcpClient readersock = (TcpClient)sender.tag;
			byte[] buffer = (byte[])sender.tag2;
			// Only a connected stream starts reading the local socket; every other state falls
			// through and tears the socket down.
			if (sender.connected == true)
			{
				Error = MeshErrorCodes.UNKNOWN;
				try { readersock.GetStream().BeginRead(buffer, 0, buffer.Length, new AsyncCallback(ReadTcpClientSink), sender); keepclosing = true; }
				catch (IOException) { sender.Close(); } // the mesh side is closed too
			}
			if (keepclosing == false)
			{
				if (readersock != null) readersock.Close();
				sender.tag = null;
				sender.tag2 = null;
				// Each stream that reaches this teardown lowers the count once.
				TunnelCount--;
				UpdateStatus();
			}
		}

		// Data coming into a TCP client attached locally
		private void ReadTcpClientSink(IAsyncResult ar)
		{
			MeshTcpTunnelStream s = (MeshTcpTunnelStream)ar.AsyncState;
			TcpClient readersock = (TcpClient)s.tag;
			byte[] buffer = (byte[])s.tag2;
			int len = 0;
			try
			{
				if ((readersock != null) && (readersock.Connected == true))
				{
					len = readersock.GetStream().EndRead(ar);
				}
			} catch (Exception) { }
			// Zero means the local peer closed or the read failed, and closing the stream also
			// runs the state handler teardown.
			if (len == 0)
			{
				s.Close();
				s.tag = null;
				s.tag2 = null;
				UpdateStatus();
			}
			else
			{
				// Send copies the bytes into a new frame before the next read is issued, so one
				// reused 2048-byte buffer is enough and each frame holds at most 2048 data bytes.
				s.Send(buffer, 0, len);
				OutBytes += len;
				UpdateStatus();

				// Only one read is outstanding per stream, which keeps the bytes in order. A read that
				// can't start closes the stream, whose state handler closes the socket.
				try { readersock.GetStream().BeginRead(buffer, 0, buffer.Length, new AsyncCallback(ReadTcpClientSink), s); } catch (Exception) { s.Close(); }
			}
		}
	}
}
