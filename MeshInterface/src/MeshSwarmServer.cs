/*
 * Maintains a client session with a mesh server over a framed binary protocol carried in TLS.
 * Connect starts a thread that opens TCP either directly or through an HTTP CONNECT tunnel from a
 * proxy. It then wraps the socket in an SslStream that accepts the server only when a chain
 * element's key hash equals ServiceInfo.Hash, and sends a USERAUTH block with the credentials.
 * Reads go into one shared 65535-byte buffer that OnRead splits into blocks: a big-endian 2-byte
 * type and a 2-byte length that counts the 4 header bytes. ProcessCommand handles each block,
 * updating the cached mesh, node, policy and tunnel state and raising events. Outgoing requests
 * use the same framing and all pass through Write, and Shutdown closes tunnels, stream and socket
 * and returns the state to Disconnected.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Net.Security;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Security;
using System.Security.Cryptography.X509Certificates;

namespace MeshInterface
{
    /// <summary>
    /// Events are raised on whatever thread runs the async connect, read or proxy callback, not on
    /// the caller's thread, so handlers that touch shared state or UI have to marshal or lock for
    /// themselves.
    /// </summary>
    public class MeshSwarmServer
    {
        public string Username;
		/// <summary>
		/// With the ajaxcookie constructor this field holds the cookie, and OnAuthenticated sends
		/// it in the password slot of USERAUTH next to an empty username.
		/// </summary>
		public string Password;
		/// <summary>
		/// GetSettings copies Password into the saved settings only when this is true; otherwise it
		/// saves an empty string.
		/// </summary>
		public bool RememberPassword = false;

		public event OnServerChangedHandler OnConnectionStateChanged;
		public event OnServerChangedHandler OnMeshListChanged;
        public event OnServerChangedHandler OnPowerBlocksChanged;
        public event OnMeshChangedHandler OnMeshInfoChanged;
        public event OnMeshChangedHandler OnNodeListChanged;
        public event OnNodeInfoChangedHandler OnNodeInfoChanged;
        public event OnDebugHandler OnDebug;
        public event OnMeshRemoteWakeHandler OnRemoteWake;
        public event OnFullTunnelListChangeHandler OnFullTunnelListChange;
        public event OnFullTunnelUpdateHandler OnFullTunnelUpdate;
        public event OnAdminCommandHandler OnAdminCommand;
        public event OnErrorCodeHandler OnError;
        public event MessageHandler OnMessage;
        public event StunResponseHandler OnStunResponse;
        public event WMIResponseHandler OnWMIResponse;
        public event WifiInfoHandler OnWifiInfo;
		
		/// <summary>
		/// When Host is null, every connect path, the proxy CONNECT line and the TLS target name
		/// use EndPoint's address and port instead. Hash is the pinned key hash checked during TLS,
		/// and the object itself keys the shared certificate-chain cache.
		/// </summary>
		public MeshServiceInfo ServiceInfo = null;
		/// <summary>
		/// Goes to Connecting in ConnectEx and on the proxy retry, to Connected only when the
		/// server answers USERAUTH, and back to Disconnected in Shutdown; OnRead rejects most block
		/// types until it reads Connected.
		/// </summary>
		private State state = State.Disconnected;
		/// <summary>
		/// BytesIn is reset to zero once a proxy accepts CONNECT, so after that it counts only
		/// bytes read on the tunnelled connection; BytesOut grows only when Write succeeds.
		/// </summary>
		public int BytesIn = 0;
		public int BytesOut = 0;

		/// <summary>
		/// AutoUpdateMeshs makes USERAUTH and MESHACCESSCHANGE send QueryMeshList; AutoUpdateNodes
		/// sends QueryNodeList for every mesh in a USERMESHS reply; AutoLoadMeshBlocks,
		/// AutoLoadNodeBlocks and AutoLoadAmtNodeBlocks send RequestBlock for mesh ids and node ids
		/// while those lists are parsed.
		/// </summary>
		public bool AutoUpdateMeshs = false;
		public bool AutoUpdateNodes = false;
		public bool AutoUpdatePowerHistory = false;
		public bool AutoLoadMeshBlocks = false;
		public bool AutoLoadNodeBlocks = false;
        public bool AutoLoadAmtNodeBlocks = false;
        /// <summary>
        /// When true, ConnectEx asks Proxy for a proxy, or the system default proxy if Proxy is
        /// null; when false the connection always goes straight to the server.
        /// </summary>
        public bool AutoUseProxy = true;
		/// <summary>
		/// Static, so one setting serves every server instance in the process.
		/// </summary>
		public static IWebProxy Proxy = null;
		/// <summary>
		/// DateTime.MinValue means no history is wanted; any other value makes each USERMESHS reply
		/// trigger GetPowerHistoryData from this time.
		/// </summary>
		public DateTime HistoryStartTime = DateTime.MinValue;
		/// <summary>
		/// Set only when the connection goes through a proxy; OnProxyRead reads its host and full
		/// string to decide whether a 403 reply may be retried through the alternate proxy.
		/// </summary>
		public Uri ProxyInUse = null;
		/// <summary>
		/// Although the list is a synchronized wrapper, every enumeration below still takes lock on
		/// it, because the wrapper does not guard an enumeration against concurrent Add or Remove;
		/// replies are routed to the tunnel whose currentRequestId matches.
		/// </summary>
		internal ArrayList UdpTunnels = ArrayList.Synchronized(new ArrayList());

		private TcpClient client = null;
		private SslStream stream = null;
        private NetworkStream proxystream = null;
		/// <summary>
		/// Count of valid bytes at the start of buffer. It is shared by the proxy-reply phase and
		/// the block phase, and the proxy phase resets it to zero before TLS begins, so the two
		/// phases never mix data.
		/// </summary>
		private int bufferptr = 0;
		/// <summary>
		/// Any block length of 65535 or more is treated as corruption, so a whole block always fits
		/// once leftover bytes are moved to the front.
		/// </summary>
		private byte[] buffer = new byte[65535];

        /// <summary>
        /// While non-null, each inbound block is passed to ProcessCommand with true and each
        /// outbound frame with false; HideCommandViewer sets it to null before closing the form.
        /// </summary>
        public CommandViewerForm CommandViewer = null;
		/// <summary>
		/// Keyed by the 16-bit tunnel id that TCPRELAY blocks carry; values are MeshTcpTunnelStream
		/// objects.
		/// </summary>
		public Hashtable TcpTunnels = Hashtable.Synchronized(new Hashtable());
		public ArrayList TcpFullTunnels = ArrayList.Synchronized(new ArrayList());

		/// <summary>
		/// Replaced as a whole array on each USERMESHS reply and null until the first one arrives;
		/// every lookup below treats null as having no meshes.
		/// </summary>
		public MeshSummaryInfo[] Meshs = null;
		/// <summary>
		/// Filled by incoming POLICY blocks and by PushPolicy; CERTSIGNED reads it to find the
		/// policy named in a signing request.
		/// </summary>
		public Hashtable PolicyBlocks = Hashtable.Synchronized(new Hashtable()); // PolicyHex -> PolicyInfoBlock
		/// <summary>
		/// CERTSIGNED uses the certificate stored here under a policy id, and requires it to carry
		/// a private key, to sign requests for that policy.
		/// </summary>
		public Hashtable PolicyPasswords = Hashtable.Synchronized(new Hashtable()); // PolicyHex -> X509Certificate2

		/// <summary>
		/// Incremented and decremented around each stream write inside Write's lock; being static,
		/// it is shared by all instances.
		/// </summary>
		static int lockcount = 0;

		public State CurrentState { get { return state; } }

		/// <summary>
		/// Only stores the arguments; nothing is sent until Connect runs.
		/// </summary>
		public MeshSwarmServer(MeshServiceInfo serviceInfo, string username, string password)
		{
			ServiceInfo = serviceInfo;
			Username = username;
			Password = password;
		}

		/// <summary>
		/// Username stays null, so OnAuthenticated writes a zero-length username field followed by
		/// the cookie as the password field.
		/// </summary>
		public MeshSwarmServer(MeshServiceInfo serviceInfo, string ajaxcookie)
		{
			ServiceInfo = serviceInfo;
			Username = null;
			Password = ajaxcookie;
		}

		/// <summary>
		/// Disconnect first tears down any previous session and its tunnels. ConnectEx then runs on
		/// a new thread, so the caller returns before proxy lookup and the connect start, and the
		/// rest of the handshake continues in the async callbacks.
		/// </summary>
		public void Connect()
		{
			Disconnect();
			Thread thread = new Thread(ConnectEx);
			thread.Start();
		}

		private void ConnectEx()
		{
			// A fresh TcpClient is needed on every attempt because Shutdown disconnects the old
			// socket and sets the field to null.
			client = new TcpClient();
            Uri uri = null;
            Uri selecturi;

            // This URI is built only to ask the proxy which proxy applies to the server. It uses
            // the same host-or-endpoint choice as the connect itself.
            if (ServiceInfo.Host != null) { selecturi = new Uri("https://" + ServiceInfo.Host + ":" + ServiceInfo.Port + "/"); }
            else { selecturi = new Uri("https://" + ServiceInfo.EndPoint.Address.ToString() + ":" + ServiceInfo.EndPoint.Port + "/"); }

            try
            {
                if (AutoUseProxy == true && Proxy != null) 
                {
                    uri = Proxy.GetProxy(selecturi);
                } else {
                    if (AutoUseProxy == true && WebRequest.DefaultWebProxy != null)
                    {
                        uri = WebRequest.DefaultWebProxy.GetProxy(selecturi);
                    }
                }
                // IWebProxy.GetProxy returns the destination itself when the proxy is bypassed,
                // and Uri equality compares values, so both a null result and a match mean a
                // direct connection.
                if (uri == null || uri == selecturi)
                {
                    // State and event change before the connect starts, so listeners see
                    // Connecting even when the connect then fails; in that case OnConnect's
                    // Shutdown reports Disconnected.
                    state = State.Connecting;
                    if (OnConnectionStateChanged != null) { OnConnectionStateChanged(this); }
                    if (ServiceInfo.Host != null) { client.BeginConnect(ServiceInfo.Host, ServiceInfo.Port, new AsyncCallback(OnConnect), null); }
                    else { client.BeginConnect(ServiceInfo.EndPoint.Address, ServiceInfo.EndPoint.Port, new AsyncCallback(OnConnect), null); }
                }
                else
                {
                    // The TCP connection goes to the proxy host and port. OnProxyConnect then asks
                    // the proxy for a tunnel to the real server, and TLS runs inside that tunnel.
                    ProxyInUse = uri;
                    state = State.Connecting;
                    if (OnConnectionStateChanged != null) { OnConnectionStateChanged(this); }
                    // BeginConnect set to proxy address
                    client.BeginConnect(ProxyInUse.Host, ProxyInUse.Port, new AsyncCallback(OnProxyConnect), null);
                }
            } catch (Exception) { }
		}

		/// <summary>
		/// Closes UDP tunnels, then full tunnels and tunnel streams, and then Shutdown closes the
		/// full and stream tunnels again before dropping the connection. Shutdown by itself never
		/// touches UdpTunnels, so only this path disconnects them.
		/// </summary>
		public void Disconnect()
		{
			CloseAllUdpTunnels();
			CloseAllFullTunnels();
			CloseAllTunnels();
			Shutdown();
		}

		public void CloseAllUdpTunnels()
		{
			lock (UdpTunnels)
			{
				foreach (MeshAgentUdpTunnel tunnel in UdpTunnels)
				{
					tunnel.Disconnect();
				}
			}
		}

		/// <summary>
		/// Closes every tunnel from a copy of the values, so the table is not enumerated while
		/// tunnels close, and then empties the table, all under the table's lock.
		/// </summary>
		public void CloseAllTunnels()
		{
			lock (TcpTunnels)
			{
				ArrayList tunnels = new ArrayList(TcpTunnels.Values);
				foreach (MeshTcpTunnelStream tunnel in tunnels) tunnel.Close();
				TcpTunnels.Clear();
			}
		}
		
		/// <summary>
		/// sslPolicyErrors is not consulted: a chain is accepted exactly when one of its elements
		/// has a key hash whose hex form equals ServiceInfo.Hash. string.Compare here is
		/// case-sensitive, so the stored hash must use the same letter case that BytesToHex
		/// produces.
		/// </summary>
		private Boolean RemoteCertificateValidation(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors) 
		{
			foreach (X509ChainElement element in chain.ChainElements)
			{
				string hash = MeshUtils.BytesToHex(MeshUtils.GetKeyHash(new X509Certificate2(element.Certificate)));
				if (string.Compare(ServiceInfo.Hash, hash) == 0)
				{
					// Caches the accepted chain in a static table keyed by the service info, which
					// GetServerCertChain reads later.
					MeshServiceInfo.SwarmServerCertChains[ServiceInfo] = chain;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns null when no TLS validation has yet succeeded for this ServiceInfo, because a
		/// Hashtable indexer yields null for a missing key.
		/// </summary>
		public X509Chain GetServerCertChain()
		{
			return (X509Chain)MeshServiceInfo.SwarmServerCertChains[ServiceInfo];
		}

		/// <summary>
		/// Returning null means no client certificate is offered; the client identifies itself
		/// afterwards with the USERAUTH block.
		/// </summary>
		private X509Certificate LocalCertificateSelection(object sender, string targetHost, X509CertificateCollection localCertificates, X509Certificate remoteCertificate, String[] acceptableIssuers)
		{
			return null;
		}

        /// <summary>
        /// Keeps at most one viewer: a second call only brings the existing form to the front.
        /// </summary>
        public void ShowCommandViewer()
        {
            if (CommandViewer != null) { CommandViewer.Activate(); return; }
            CommandViewer = new CommandViewerForm(this);
            CommandViewer.Show();
        }

        /// <summary>
        /// The field is cleared before Close and Dispose, so Write and OnRead, which check it on
        /// other threads, stop passing data to a form that is being torn down.
        /// </summary>
        public void HideCommandViewer()
        {
            if (CommandViewer != null)
            {
                CommandViewerForm cv = CommandViewer;
                CommandViewer = null;
                cv.Close();
                cv.Dispose();
            }
        }

        /// <summary>
        /// A failed connect to the proxy ends the session through Shutdown. On success the raw
        /// stream is kept in proxystream only until the proxy has answered.
        /// </summary>
        private void OnProxyConnect(IAsyncResult asyncResult)
        {
            // Get the stream, start the tls client authentication
            try { client.EndConnect(asyncResult); }
            catch (Exception) { Shutdown(); return; }
            proxystream = client.GetStream();

            // Send a CONNECT command to the SSL server, named by its endpoint when it has no host name
            string host = (ServiceInfo.Host != null) ? ServiceInfo.Host : ServiceInfo.EndPoint.Address.ToString();
            int port = (ServiceInfo.Host != null) ? ServiceInfo.Port : ServiceInfo.EndPoint.Port;
            // For host "srv" and port 443 this sends "CONNECT srv:443 HTTP/1.1", a keep-alive
            // header and a Host line, followed by the blank line that ends the request.
            string command = "CONNECT " + host + ":" + port + " HTTP/1.1\r\nProxy-Connection: keep-alive\r\nHost: " + host + "\r\n\r\n";
            byte[] commandbuf = System.Text.Encoding.UTF8.GetBytes(command);
            proxystream.Write(commandbuf, 0, commandbuf.Length);

            // Read the reply
            try { proxystream.BeginRead(buffer, bufferptr, buffer.Length - bufferptr, new AsyncCallback(OnProxyRead), null); } catch { Shutdown(); }
        }

        /// <summary>
        /// Accumulates the proxy's answer in buffer from bufferptr onwards, and reads again until
        /// the header-ending blank line has arrived.
        /// </summary>
        private void OnProxyRead(IAsyncResult asyncResult)
        {
            int readlen;
            try { readlen = proxystream.EndRead(asyncResult); } catch (Exception) { Shutdown(); return; }
            if (readlen == 0)
            {
                // Disconnect
                Shutdown();
                return;
            }
            BytesIn += readlen;
            bufferptr += readlen;

            // Validate the response from the proxy
            string proxyResponse = System.Text.Encoding.UTF8.GetString(buffer, 0, bufferptr);
            if (proxyResponse.IndexOf("\r\n\r\n") == -1)
            {
                // Didn't get a full reply yet
                try { proxystream.BeginRead(buffer, bufferptr, buffer.Length - bufferptr, new AsyncCallback(OnProxyRead), null); } catch { Shutdown(); }
                return;
            }
            else if (proxyResponse.StartsWith("HTTP/1.1 200"))
            {
                // The proxy reply is discarded and the counters are reset. The same socket is then
                // wrapped in TLS, because after a 200 the proxy relays bytes to the server
                // unchanged.
                BytesIn = 0;
                bufferptr = 0;
                proxystream = null;

                stream = new SslStream(client.GetStream(), false, new RemoteCertificateValidationCallback(RemoteCertificateValidation), new LocalCertificateSelectionCallback(LocalCertificateSelection));
                // The TLS target name is the host, or the endpoint address text when there is no
                // host, the same as on a direct connection.
                stream.BeginAuthenticateAsClient((ServiceInfo.Host != null) ? ServiceInfo.Host : ServiceInfo.EndPoint.Address.ToString(), new AsyncCallback(OnAuthenticated), null);
            }
            else if (proxyResponse.StartsWith("HTTP/1.1 403 Forbidden") && ProxyInUse.Host.EndsWith(".corp.example", true, null) && ProxyInUse.ToString() != "http://proxy-b.corp.example:911/")
            {
                // If the corporate proxy refuses us, retry using the alternate proxy.
                ProxyInUse = new Uri("http://proxy-b.corp.example:911/");
                // The old connection is dropped by hand instead of through Shutdown, so tunnels
                // survive and listeners see only another Connecting. The retry happens at most
                // once: a 403 from the alternate proxy no longer passes the ProxyInUse comparison
                // and falls through to Shutdown.
                if (stream != null) { stream.Close(); }
                if (client != null) { try { client.Client.BeginDisconnect(false, new AsyncCallback(OnDisconnect), client.Client); } catch (Exception) { } }
                stream = null;
                client = null;
                BytesIn = 0;
                bufferptr = 0;

                state = State.Connecting;
                if (OnConnectionStateChanged != null) { OnConnectionStateChanged(this); }
                // A new TcpClient is created because the previous one is still completing its
                // asynchronous disconnect.
                client = new TcpClient();
                client.BeginConnect(ProxyInUse.Host, ProxyInUse.Port, new AsyncCallback(OnProxyConnect), null);
            }
            else
            {
                // Bad proxy response, stop here.
                Shutdown();
            }
        }

		/// <summary>
		/// Direct path: once TCP is up, TLS starts at once with the same target-name choice as
		/// ConnectEx; a failed connect goes to Shutdown.
		/// </summary>
		private void OnConnect(IAsyncResult asyncResult)
		{
            // Get the stream, start the tls client authentication
            try { client.EndConnect(asyncResult); }
            catch (Exception) { Shutdown(); return; }
			stream = new SslStream(client.GetStream(), false, new RemoteCertificateValidationCallback(RemoteCertificateValidation), new LocalCertificateSelectionCallback(LocalCertificateSelection));
            if (ServiceInfo.Host != null) { stream.BeginAuthenticateAsClient(ServiceInfo.Host, new AsyncCallback(OnAuthenticated), null); }
            else { stream.BeginAuthenticateAsClient(ServiceInfo.EndPoint.Address.ToString(), new AsyncCallback(OnAuthenticated), null); }
		}

		/// <summary>
		/// After the TLS handshake, sends USERAUTH (type 1000) and starts the read loop. With
		/// username "ab" and password "xyz" the frame is 11 bytes long: type, length 11, then 0x02
		/// 'a' 'b', then 0x03 'x' 'y' 'z'.
		/// </summary>
		private void OnAuthenticated(IAsyncResult asyncResult)
		{
            try { stream.EndAuthenticateAsClient(asyncResult); }
            catch (Exception) { Shutdown(); return; }

            // Send USERAUTH, with the username and password.
            byte[] u;
            if (Username != null) { u = UTF8Encoding.UTF8.GetBytes(Username); } else { u = new byte[0]; }
            byte[] p = UTF8Encoding.UTF8.GetBytes(Password);
            MemoryStream ms = new MemoryStream(6 + u.Length + p.Length);
            ms.Write(BitConverter.GetBytes((IPAddress.HostToNetworkOrder((short)1000))), 0, 2);
            ms.Write(BitConverter.GetBytes((IPAddress.HostToNetworkOrder((short)(6 + u.Length + p.Length)))), 0, 2);
            // Each length here is a single byte, so only lengths up to 255 are represented; the
            // 2-byte total is still computed from the full lengths.
            ms.WriteByte((byte)u.Length);
            ms.Write(u, 0, u.Length);
            ms.WriteByte((byte)p.Length);
            ms.Write(p, 0, p.Length);
            Write(ms.ToArray());

            // Start reading
            try { stream.BeginRead(buffer, bufferptr, buffer.Length - bufferptr, new AsyncCallback(OnRead), null); } catch { }
        }
		
		/// <summary>
		/// May run from any callback thread, and may run several times. The connection event fires
		/// only when a stream or client was still open, so repeated calls after the first stay
		/// silent. UDP tunnels are left alone here.
		/// </summary>
		public void Shutdown()
		{
			CloseAllFullTunnels();
			CloseAllTunnels();

			bool sendevent = false;
			if (stream != null) { stream.Close(); sendevent = true; }
			if (client != null) { try { client.Client.BeginDisconnect(false, new AsyncCallback(OnDisconnect), client.Client); } catch (Exception) { } sendevent = true; }
			stream = null;
			client = null;
			state = State.Disconnected;
			if (sendevent && OnConnectionStateChanged != null) OnConnectionStateChanged(this);
		}

        /// <summary>
        /// The socket is passed as the async state, so the disconnect can be completed even after
        /// client has been set to null.
        /// </summary>
        private void OnDisconnect(IAsyncResult asyncResult)
        {
            // Complete the disconnect request.
            try { ((Socket)asyncResult.AsyncState).EndDisconnect(asyncResult); } catch (Exception) { }
        }

		/// <summary>
		/// Parses as many whole blocks as the buffer holds, then keeps the rest. With 10 bytes
		/// buffered, a first block of length 6 and then 4 bytes of a header declaring 20: the first
		/// block is handled, the loop stops, the 4 bytes move to index 0, bufferptr becomes 4 and
		/// the next read appends to them.
		/// </summary>
		private void OnRead(IAsyncResult asyncResult)
		{
			int len;
            try { len = stream.EndRead(asyncResult); }
            catch (Exception) {	Shutdown(); return; }
			if (len == 0) {	Shutdown();	} 
			else
			{
				BytesIn += len;
				bufferptr += len;
				int ptr = 0;
				while (true)
				{
					// Fewer than 4 bytes cannot hold a header, so the loop waits for more data.
					if (bufferptr - ptr < 4) break;
					ProtocolBlocks type = (ProtocolBlocks)IPAddress.NetworkToHostOrder((short)BitConverter.ToUInt16(buffer, ptr));
					UInt16 blocklen = (UInt16)IPAddress.NetworkToHostOrder((short)BitConverter.ToUInt16(buffer, ptr + 2));

                    // If there is a zero length block, or zero block, something is wrong, exit now.
                    if (blocklen < 4 || type == 0)
                    {
                        // The viewer is given a null buffer as a marker of the malformed stream
                        // before the connection closes.
                        if (CommandViewer != null) { CommandViewer.ProcessCommand(true, null, 0, 0); }
                        Shutdown(); 
                        return;
                    }

                    // If the server tries to send us anything else before validating the user.
                    if ((state != State.Connected) && (type != ProtocolBlocks.USERAUTH && type != ProtocolBlocks.ERRORCODE))
                    {
                        // Close the connection right now.
                        Shutdown();
                        return;
                    }

					// Check for corruption in the data stream
					if (blocklen >= buffer.Length) { Shutdown(); return; }

					// The block is not complete yet; its bytes stay in the buffer until a later
					// read fills it.
					if (ptr + blocklen > bufferptr) break;
					ProcessCommand(type, buffer, ptr, (int)blocklen);
					ptr += blocklen;
				}
				// When every byte was used, the buffer restarts at zero; otherwise the unused tail
				// is moved to the front, so partial blocks always begin at index 0.
				if (ptr == bufferptr) {
					bufferptr = 0;
				} else if (ptr != 0) {
					if (ptr < bufferptr) {	Array.Copy(buffer, ptr, buffer, 0, bufferptr - ptr); bufferptr -= ptr;}
				}
                // The next read fills only the free space after bufferptr. Because leftovers start
                // at 0 and blocklen is below buffer.Length, free space never reaches zero while a
                // block is incomplete.
                try { stream.BeginRead(buffer, bufferptr, buffer.Length - bufferptr, new AsyncCallback(OnRead), null); } catch { }
            }
		}

		/// <summary>
		/// The buffer parameter hides the field. offset points at the block header and len includes
		/// its 4 bytes, so each case reads its payload from offset + 4.
		/// </summary>
		private void ProcessCommand(ProtocolBlocks type, byte[] buffer, int offset, int len)
		{
            if (CommandViewer != null) { CommandViewer.ProcessCommand(true, buffer, offset, len); }

			switch(type)
			{
				case ProtocolBlocks.USERAUTH: // UserAuth
					// A repeated USERAUTH is ignored, so the Connected event and the first
					// mesh-list query happen once per connection.
					if (state == State.Connected) return;
					state = State.Connected;
					if (OnConnectionStateChanged != null) OnConnectionStateChanged(this);
					if (AutoUpdateMeshs) QueryMeshList();
					break;
				case ProtocolBlocks.USERMESH: // UserMesh
                    {
                        // Each entry is 32 bytes of mesh id plus 2 bytes of rights. A length of 72
                        // gives (72 - 4) / 34 = 2 entries; any remainder makes the whole block be
                        // ignored.
                        if ((len - 4) % 34 != 0) return;
                        int ptr = offset + 4;
                        byte[] meshid = new byte[32];
                        for (; ptr < offset + len; ptr += 34)
                        {
                            Array.Copy(buffer, ptr, meshid, 0, 32);
                            Int16 rights = IPAddress.NetworkToHostOrder((Int16)BitConverter.ToUInt16(buffer, ptr + 32));
                            if (OnDebug != null) OnDebug(this, "Mesh: " + rights + ", " + MeshUtils.BytesToHex(meshid));
                            if (AutoLoadMeshBlocks) RequestBlock(meshid);
                        }
                    }
					break;
				case ProtocolBlocks.USERMESHS: // UserMeshs
					{
						// Each entry holds a 2-byte entry length that does not count itself, then
						// a 32-byte id, 2-byte rights, 4-byte serial, 4-byte node count, a 1-byte
						// name length and the UTF-8 name. An entry length of 46 moves the cursor
						// 48 bytes to the next entry.
						int ptr = offset + 4;
						ArrayList newmeshs = new ArrayList();
						while (((ptr - offset) + (2)) < len)
						{
							UInt16 meshblocklen = (UInt16)IPAddress.NetworkToHostOrder((Int16)BitConverter.ToUInt16(buffer, ptr));
							if (ptr + meshblocklen > offset + len) break;
							byte[] meshid = new byte[32];
							Array.Copy(buffer, ptr + 2, meshid, 0, 32);
							UInt16 rights = (UInt16)IPAddress.NetworkToHostOrder((Int16)BitConverter.ToUInt16(buffer, ptr + 34));
							UInt32 serial = (UInt32)IPAddress.NetworkToHostOrder((Int32)BitConverter.ToUInt32(buffer, ptr + 36));
							UInt32 nodecount = (UInt32)IPAddress.NetworkToHostOrder((Int32)BitConverter.ToUInt32(buffer, ptr + 40));
							byte meshnamelen = buffer[ptr + 44];
							String meshname = UTF8Encoding.UTF8.GetString(buffer, ptr + 45, meshnamelen);

							// An existing summary object is updated in place, so references held
							// elsewhere and its nodes array survive. Meshes missing from this
							// reply drop out of Meshs when the new array replaces it.
							MeshSummaryInfo mesh = GetMeshSummaryInfo(meshid);
							if (mesh == null) mesh = new MeshSummaryInfo();
							mesh.meshid = meshid;
							mesh.serial = serial;
							mesh.nodecount = nodecount;
							mesh.name = meshname;
							mesh.rights = rights;
							newmeshs.Add(mesh);
							
							string key = MeshUtils.BytesToHex(meshid);

							// Request missing mesh blocks.
							if (AutoLoadMeshBlocks && PolicyBlocks.ContainsKey(key) == false) RequestBlock(meshid);

							// Request node summaries.
							if (AutoUpdateNodes) QueryNodeList(meshid);

							ptr += (meshblocklen + 2);
						}
						// The array is built from this reply alone; the events below fire once per
						// mesh and then once for the whole list.
						Meshs = (MeshSummaryInfo[])newmeshs.ToArray(typeof(MeshSummaryInfo));
						if (OnMeshInfoChanged != null) foreach (MeshSummaryInfo mesh in Meshs) { OnMeshInfoChanged(this, mesh); }
						if (OnMeshListChanged != null) OnMeshListChanged(this);

						// If we have our history start time set, request history data since then.
						if (HistoryStartTime != DateTime.MinValue) GetPowerHistoryData(HistoryStartTime);
					}
					break;
				case ProtocolBlocks.USERNODES: // UserNodes
					{
						// The payload starts with the 32-byte mesh id. Each node entry then has a
						// 2-byte length that does not count itself, a 32-byte id, four 4-byte
						// fields, a name and a description (each with a 1-byte length), and a
						// 2-byte platform type, with optional trailing fields after that.
						int ptr = offset + 4;
						byte[] meshid = new byte[32];
						Array.Copy(buffer, ptr, meshid, 0, 32);
						ptr += 32;
						ArrayList newnodes = new ArrayList();
						while (((ptr - offset) + 2) < len)
						{
						  int xptr = ptr;
						  UInt16 nodeblocklen = (UInt16)IPAddress.NetworkToHostOrder((Int16)BitConverter.ToUInt16(buffer, xptr));
						  if ((xptr + nodeblocklen - offset) > len) break;
						  byte[] nodeid = new byte[32];
						  Array.Copy(buffer, xptr + 2, nodeid, 0, 32);
						  UInt32 serial = (UInt32)IPAddress.NetworkToHostOrder((Int32)BitConverter.ToUInt32(buffer, xptr + 34));
						  UInt32 agentversion = (UInt32)IPAddress.NetworkToHostOrder((Int32)BitConverter.ToUInt32(buffer, xptr + 38));
						  UInt32 agentid = (UInt32)IPAddress.NetworkToHostOrder((Int32)BitConverter.ToUInt32(buffer, xptr + 42));
						  UInt32 powerstate = (UInt32)IPAddress.NetworkToHostOrder((Int32)BitConverter.ToUInt32(buffer, xptr + 46));
						  byte computernamelen = buffer[xptr + 50];
						  string computername = UTF8Encoding.UTF8.GetString(buffer, xptr + 51, computernamelen).Trim();
						  xptr += (51 + computernamelen);
						  byte computerdesclen = buffer[xptr];
						  string computerdesc = UTF8Encoding.UTF8.GetString(buffer, xptr + 1, computerdesclen).Trim();
						  xptr += (1 + computerdesclen);
                          Int16 platformtype = IPAddress.NetworkToHostOrder(BitConverter.ToInt16(buffer, xptr)); xptr += 2;

						  // Intel AMT part
						  bool intelamt = (((xptr - ptr) < nodeblocklen + 2));
						  // intelamt is true only when the entry is longer than the fields parsed
						  // so far. With a 4-byte name and an empty description, 58 bytes have
						  // been read: an entry length of 56 gives 58 < 58, which is false, while
						  // 61 gives 58 < 63, which is true and reads a flag byte, a 2-byte mode
						  // and a 2-byte state.
						  bool intelamttls = false;
						  IntelAmtProvisioningMode provisioningmode = IntelAmtProvisioningMode.None;
						  IntelAmtProvisioningState provisioningstate = IntelAmtProvisioningState.Pre;
						  if (intelamt == true)
						  {
							intelamttls = (buffer[xptr] != 0);
							provisioningmode = (IntelAmtProvisioningMode)IPAddress.NetworkToHostOrder((short)BitConverter.ToUInt16(buffer, xptr + 1));
							provisioningstate = (IntelAmtProvisioningState)IPAddress.NetworkToHostOrder((short)BitConverter.ToUInt16(buffer, xptr + 3));
						  }
						  // End Intel AMT part

						  NodeSummaryInfo node = GetMeshNodeSummaryInfo(meshid, nodeid);
						  // An existing node object for this mesh is updated in place, so
						  // listeners keep the same instance; only new node ids get a new object.
						  if (node == null) node = new NodeSummaryInfo();
						  node.nodeid = nodeid;
						  node.meshid = meshid;
						  node.serial = serial;
						  node.agentversion = agentversion;
						  node.agentid = agentid;
						  node.powerstate = powerstate;
						  node.computername = computername;
						  node.computerdesc = computerdesc;
						  node.intelamt = intelamt;
						  node.intelamttls = intelamttls;
						  node.provisioningmode = provisioningmode;
						  node.provisioningstate = provisioningstate;
						  node.platformtype = platformtype;
						  // Agents with id 1 or 2 get " (debug)" appended to the name stored in
						  // the summary; the raw name is not kept.
						  if (node.agentid == 1 || node.agentid == 2) node.computername = computername + " (debug)";
						  newnodes.Add(node);
						  // Node blocks are requested for every node, or only for nodes with the
						  // trailing fields when AutoLoadAmtNodeBlocks is set.
						  if (AutoLoadNodeBlocks == true || (AutoLoadAmtNodeBlocks == true && intelamt == true)) RequestBlock(nodeid);
						  if (OnNodeInfoChanged!= null) OnNodeInfoChanged(this, node);
                          ptr += (nodeblocklen + 2);
						}
						// The parsed list is attached to the mesh with the same id. If no cached
						// mesh matches, the list is kept nowhere, though per-node events have
						// already fired.
						foreach(MeshSummaryInfo mesh in Meshs)
						{
							if (MeshUtils.ByteArrayCompare(mesh.meshid, meshid))
							{
								mesh.nodes = (NodeSummaryInfo[])newnodes.ToArray(typeof(NodeSummaryInfo));
                                if (OnNodeListChanged != null) OnNodeListChanged(this, mesh);
							}
						}
					}
					break;
				case ProtocolBlocks.JMESHPOWERSUMMARY: // JMeshPowerSummary
				{
					string str = UTF8Encoding.UTF8.GetString(buffer, offset + 4, len-4);
					if (OnDebug != null) OnDebug(this, "JMESHPOWERSUMMARY: " + str + "\r\n");
					break;
				}
				case ProtocolBlocks.JMESHPOWERTIMELINE: // JMeshPowerTimeline
				{
					string str = UTF8Encoding.UTF8.GetString(buffer, offset + 4, len-4);
					if (OnDebug != null) OnDebug(this, "JMESHPOWERTIMELINE: " + str + "\r\n");
					break;
				}
				case ProtocolBlocks.USERCOMMAND: // UserCommand
                {
                    if (OnAdminCommand != null) OnAdminCommand(this, UTF8Encoding.UTF8.GetString(buffer, offset + 4, len - 4));
                    break;
                }
				case ProtocolBlocks.POWERBLOCK: // Power change
				{
					// Parsing starts 8 bytes in, skipping the header and 4 more bytes. Each record
					// is a 32-byte node id followed by 4-byte entries ended by a 0xFF byte at an
					// entry boundary. A record with two entries takes 32 + 8 + 1 = 41 bytes, and
					// the loop continues only while more than 33 bytes remain.
					int ptr = 8 + offset;
					while (((ptr - offset) + 33) < len)
					{
						byte[] nodeid = new byte[32];
						Array.Copy(buffer, ptr, nodeid, 0, 32);
						ptr += 32;
						NodeSummaryInfo node = null;
						// Before the mesh list comes, no node is known.
						if (Meshs != null) foreach(MeshSummaryInfo mesh in Meshs)
						{
							// Node lookup scans every mesh's node list, so a node id is found in
							// whichever mesh lists it first.
							if (mesh.nodes != null)
							{
								foreach (NodeSummaryInfo xnode in mesh.nodes)
								{
									if (MeshUtils.ByteArrayCompare(xnode.nodeid, nodeid)) { node = xnode; break; }
								}
							}
						}
						int oldptr = ptr;
						while (((ptr - offset) < len) && (buffer[ptr] != 0xFF)) ptr += 4;

						// The power data copied is the 4-byte entries between the node id and the
						// 0xFF marker; the marker itself is skipped next.
						byte[] powerdata = new byte[ptr - oldptr];
						Array.Copy(buffer, oldptr, powerdata, 0, ptr-oldptr);
						ptr++; // Skip the 0xFF at the end.
						// Records for nodes that are not cached are still consumed, so the records
						// that follow stay aligned.
						if (node != null)
						{
							node.powerdata = powerdata;
							if (OnNodeInfoChanged != null) OnNodeInfoChanged(this, node);
						}
					}
					// Fires once per block, after all records have been applied.
					if (OnPowerBlocksChanged != null) OnPowerBlocksChanged(this);
					break;
				}
				case ProtocolBlocks.MESHACCESSCHANGE: // Access change
				{
					// Access changes carry no payload that is used here; they only trigger a fresh
					// mesh list when AutoUpdateMeshs is set.
					if (AutoUpdateMeshs == true) QueryMeshList();
					break;
				}
				case ProtocolBlocks.NODESTATECHANGE:
				{
					byte[] nodeid = new byte[32];
					Array.Copy(buffer, offset + 4, nodeid, 0, 32);
					// The state arrives as a signed 16-bit value and is widened to uint, so a wire
					// value of -1 is stored as 0xFFFFFFFF.
					Int16 powerstate = IPAddress.NetworkToHostOrder((Int16)BitConverter.ToInt16(buffer, offset + 4 + 32));
					NodeSummaryInfo node = null;
					// Before the mesh list comes, no node is known.
					if (Meshs != null) foreach(MeshSummaryInfo mesh in Meshs)
					{
						if (mesh.nodes != null)
						{
							foreach (NodeSummaryInfo xnode in mesh.nodes)
							{
								if (MeshUtils.ByteArrayCompare(xnode.nodeid, nodeid)) { node = xnode; break; }
							}
						}
					}
					if (node != null)
					{
						node.powerstate = (uint)powerstate;
						if (OnNodeInfoChanged != null) OnNodeInfoChanged(this, node);
					}
					break;
				}
                case ProtocolBlocks.REMOTEWAKE:
                {
                    // After the node id, the payload is UTF-8 text: its first 36 characters must
                    // parse as a GUID and the rest is the server name. Any parse failure is
                    // swallowed, and then no event is raised.
                    try
                    {
                        byte[] nodeid = new byte[32];
                        Array.Copy(buffer, offset + 4, nodeid, 0, 32);
                        string x = UTF8Encoding.UTF8.GetString(buffer, offset + 4 + 32, len - 36);
                        Guid guid = new Guid(x.Substring(0, 36));
                        string serverName = x.Substring(36);
                        if (OnRemoteWake != null) OnRemoteWake(this, nodeid, guid, serverName);
                    } catch (Exception) { }
                    break;
                }
                case ProtocolBlocks.WIFISCAN:
                {
                    // Every reply carries a 2-byte command at offset + 4 and a 4-byte request id
                    // at offset + 6, so the command-specific data starts 10 bytes into the block.
                    if (len < (10)) return;
                    ushort command = (ushort)IPAddress.NetworkToHostOrder((Int16)BitConverter.ToUInt16(buffer, offset + 4));
                    int requestid = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(buffer, offset + 6));
                    switch (command)
                    {
                        case 1: // GetWifiApAroundNode
                        {
                            // 32 + 8 + 9 * ApCount
                            if ((len < 50) || (((len - 50) % 9) != 0) || (OnWifiInfo == null)) break;
                            // The 50-byte base is 10 header bytes, a 32-byte node id and an 8-byte
                            // timestamp. A length of 68 therefore holds (68 - 50) / 9 = 2 access
                            // points.
                            WifiScan scan = new WifiScan();
                            scan.NodeId = new byte[32]; Array.Copy(buffer, offset + 10, scan.NodeId, 0, 32);
                            // The 8 bytes are read as .NET ticks and marked as UTC, so the server
                            // must send ticks in that same unit.
                            scan.LastUpdate = new DateTime(IPAddress.NetworkToHostOrder(BitConverter.ToInt64(buffer, offset + 42)), DateTimeKind.Utc);

                            // ptr is relative to offset here, so reads use offset + ptr and the
                            // loop stops at len.
                            int ptr = 50;
                            List<WifiAccessPoint> aps = new List<WifiAccessPoint>();
                            while (ptr < len)
                            {
                                WifiAccessPoint ap = new WifiAccessPoint();
                                ap.MAC = new byte[6]; Array.Copy(buffer, offset + ptr, ap.MAC, 0, 6);
                                ap.Flags = buffer[offset + ptr + 6];
                                ap.Signal = buffer[offset + ptr + 7];
                                ap.Noise = buffer[offset + ptr + 8];
                                ptr += 9;
                                aps.Add(ap);
                            }
                            scan.AccessPoints = aps.ToArray();
                            scan.AccessPointsCount = aps.Count;
                            if (OnWifiInfo != null) { OnWifiInfo(this, requestid, WifiInfoRequestType.GetWifiApAroundNode, scan); }
                            break;
                        }
                        case 2: // GetWifiApAroundNodeSsid
                        {
                            // 32 + 8 + X + (9 + Y) * ApCount
                            if ((len < 50) || (OnWifiInfo == null)) break;
                            // Same layout as command 1, except each access point also carries a
                            // 1-byte SSID length and the SSID, so there is no fixed record size to
                            // check. An SSID of 4 bytes makes that record 14 bytes long.
                            WifiScan scan = new WifiScan();
                            scan.NodeId = new byte[32]; Array.Copy(buffer, offset + 10, scan.NodeId, 0, 32);
                            scan.LastUpdate = new DateTime(IPAddress.NetworkToHostOrder(BitConverter.ToInt64(buffer, offset + 42)), DateTimeKind.Utc);

                            int ptr = 50;
                            List<WifiAccessPoint> aps = new List<WifiAccessPoint>();
                            while (ptr < len)
                            {
                                WifiAccessPoint ap = new WifiAccessPoint();
                                ap.MAC = new byte[6]; Array.Copy(buffer, offset + ptr, ap.MAC, 0, 6);
                                ap.Flags = buffer[offset + ptr + 6];
                                ap.Signal = buffer[offset + ptr + 7];
                                ap.Noise = buffer[offset + ptr + 8];
                                byte ssidlen = buffer[offset + ptr + 9];
                                ap.SSID = Encoding.UTF8.GetString(buffer, offset + ptr + 10, (int)ssidlen);
                                ptr += 10 + ssidlen;
                                aps.Add(ap);
                            }
                            scan.AccessPoints = aps.ToArray();
                            scan.AccessPointsCount = aps.Count;
                            if (OnWifiInfo != null) { OnWifiInfo(this, requestid, WifiInfoRequestType.GetWifiApAroundNodeSsid, scan); }
                            break;
                        }
                        case 3: // GetWifiNodes
                        {
                            // 42 * NodeCount
                            if (((len - 10) % 42) != 0 || (OnWifiInfo == null)) break;
                            // Each record is a 32-byte node id, an 8-byte timestamp and a 2-byte
                            // access-point count, 42 bytes in all. len is already at least 10 from
                            // the check above.
                            int ptr = 10;
                            List<WifiScan> scans = new List<WifiScan>();
                            while (ptr < len)
                            {
                                WifiScan scan = new WifiScan();
                                scan.NodeId = new byte[32]; Array.Copy(buffer, offset + ptr, scan.NodeId, 0, 32);
                                scan.LastUpdate = new DateTime(IPAddress.NetworkToHostOrder(BitConverter.ToInt64(buffer, offset + ptr + 32)), DateTimeKind.Utc);
                                scan.AccessPointsCount = (ushort)IPAddress.NetworkToHostOrder((Int16)BitConverter.ToUInt16(buffer, offset + ptr + 40));
                                ptr += 42;
                                scans.Add(scan);
                            }
                            // For this command the handler receives a WifiScan array rather than a
                            // single scan.
                            if (OnWifiInfo != null) { OnWifiInfo(this, requestid, WifiInfoRequestType.GetWifiNodes, scans.ToArray()); }
                            break;
                        }
                        case 4: // GetWifiNodesNearAp
                        {
                            // 6 + (32 + 8 + 3) * NodeCount
                            if ((len < 16) || (((len - 16) % 43) != 0) || (OnWifiInfo == null)) break;
                            // The 6-byte access-point MAC follows the 10-byte header. From byte
                            // 16, each 43-byte record holds a node id, a timestamp and flags,
                            // signal and noise bytes.
                            WifiAccessPoint ap = new WifiAccessPoint();
                            ap.MAC = new byte[6]; Array.Copy(buffer, offset + 10, ap.MAC, 0, 6);
                            int ptr = 16;
                            List<WifiScan> scans = new List<WifiScan>();
                            while (ptr < len)
                            {
                                WifiScan scan = new WifiScan();
                                scan.NodeId = new byte[32]; Array.Copy(buffer, offset + ptr, scan.NodeId, 0, 32);
                                scan.LastUpdate = new DateTime(IPAddress.NetworkToHostOrder(BitConverter.ToInt64(buffer, offset + ptr + 32)), DateTimeKind.Utc);
                                scan.Flags = buffer[offset + ptr + 40];
                                scan.Signal = buffer[offset + ptr + 41];
                                scan.Noise = buffer[offset + ptr + 42];
                                ptr += 43;
                                scans.Add(scan);
                            }
                            ap.Nodes = scans.ToArray();
                            if (OnWifiInfo != null) { OnWifiInfo(this, requestid, WifiInfoRequestType.GetWifiNodesNearAp, ap); }
                            break;
                        }
                        case 5: // GetWifiNodesNearNode
                        {
                            // 32 + 8 + (32 + 8 + 2) * NodeCount
                            if ((len < 50) || (((len - 50) % 42) != 0) || (OnWifiInfo == null)) break;
                            // The scanned node's id and timestamp come first. The neighbouring
                            // nodes follow as 42-byte records, in the same shape command 3 uses,
                            // and are gathered into scan.Nodes.
                            WifiScan scan = new WifiScan();
                            scan.NodeId = new byte[32]; Array.Copy(buffer, offset + 10, scan.NodeId, 0, 32);
                            scan.LastUpdate = new DateTime(IPAddress.NetworkToHostOrder(BitConverter.ToInt64(buffer, offset + 42)), DateTimeKind.Utc);
                            int ptr = 50;
                            List<WifiScan> scans = new List<WifiScan>();
                            while (ptr < len)
                            {
                                WifiScan scan2 = new WifiScan();
                                scan2.NodeId = new byte[32]; Array.Copy(buffer, offset + ptr, scan2.NodeId, 0, 32);
                                scan2.LastUpdate = new DateTime(IPAddress.NetworkToHostOrder(BitConverter.ToInt64(buffer, offset + ptr + 32)), DateTimeKind.Utc);
                                scan2.AccessPointsCount = (ushort)IPAddress.NetworkToHostOrder((Int16)BitConverter.ToUInt16(buffer, offset + ptr + 40));
                                ptr += 42;
                                scans.Add(scan2);
                            }
                            scan.Nodes = scans.ToArray();
                            if (OnWifiInfo != null) { OnWifiInfo(this, requestid, WifiInfoRequestType.GetWifiNodesNearNode, scan); }
                            break;
                        }
                    }
                    break;
                }
                case ProtocolBlocks.TCPRELAY: // Data for a tunnel stream
                {
                    // The tunnel id sits at offset + 4 and the data after offset + 6; blocks with
                    // fewer than 2 data bytes are ignored. Data for an id that is not in
                    // TcpTunnels is dropped.
                    if (len < 8) return;
                    ushort tunnelid = (ushort)IPAddress.NetworkToHostOrder((short)BitConverter.ToUInt16(buffer, offset + 4));
                    MeshTcpTunnelStream tunnel;
                    lock (TcpTunnels) { tunnel = (MeshTcpTunnelStream)TcpTunnels[tunnelid]; }
                    if (tunnel != null) tunnel.ProcessCommand(buffer, offset + 6, len - 6);
                    break;
                }
                // The node is found by using the block's TrustedPolicy as the mesh id. Blocks for
                // nodes that are not cached, or that fail to unserialize, are dropped without an
                // event.
                case ProtocolBlocks.NODEPUSH:
                case ProtocolBlocks.NODEINFO:
                {
                    if (OnDebug != null) OnDebug(this, "Received NODEINFO");
                    byte[] block = new byte[len - 4];
                    Array.Copy(buffer, offset + 4, block, 0, len - 4);
                    NodeInfoBlock nodeinfo = NodeInfoBlock.Unserialize(block);
                    if (nodeinfo == null) return;
                    NodeSummaryInfo node = GetMeshNodeSummaryInfo(nodeinfo.TrustedPolicy, nodeinfo.NodeID);
                    if (node == null) return;
                    node.pushblock = nodeinfo;
                    if (OnNodeInfoChanged != null) OnNodeInfoChanged(this, node);
                    break;
                }
                case ProtocolBlocks.POLICY:
                {
                    // Unlike PushPolicy, an incoming policy replaces the stored one without
                    // comparing serials.
                    byte[] block = new byte[len - 4];
                    Array.Copy(buffer, offset + 4, block, 0, len - 4);
                    PolicyInfoBlock policy = PolicyInfoBlock.Unserialize(block);
                    if (policy == null) return;
                    PolicyBlocks[policy.PolicyIdHex] = policy;
                    // Before the mesh list comes, no mesh takes the policy.
                    ArrayList meshlist = new ArrayList();
                    // A copy of Meshs is taken while holding a lock on the array, so the loop
                    // below walks a fixed list.
                    if (Meshs != null) lock (Meshs) { meshlist = new ArrayList(Meshs); }
                    MeshSummaryInfo changedmesh = null;
                    foreach (MeshSummaryInfo mesh in meshlist)
                    {
                        if (MeshUtils.ByteArrayCompare(mesh.meshid, policy.PolicyID))
                        {
                            changedmesh = mesh;
                            mesh.name = policy.Name;
                            mesh.serial = policy.Serial;
                            mesh.policy = policy;
                        }
                    }
                    if (policy != null && OnDebug != null) OnDebug(this, "Received POLICY");
                    // Fires even when no cached mesh matched, in which case the mesh argument is
                    // null; handlers must accept that.
                    if (OnMeshInfoChanged != null) OnMeshInfoChanged(this, changedmesh);
                    break;
                }
                case ProtocolBlocks.NODEID:
                {
                    if (OnDebug != null) OnDebug(this, "Received NODEID (PONG)");
                    break;
                }
                case ProtocolBlocks.CERTSIGNED: // Request to sign a certificate with the mesh admin certificate
                {
                    // The payload holds a 32-byte node id, a 32-byte policy id, a 32-byte nonce
                    // and the request, so len must be at least 104 for the request to have 4 bytes
                    // or more. Requests are ignored unless both the policy and a certificate with
                    // a private key are stored for that policy.
                    if (len < 104) return;
                    int ptr = offset + 4;
                    byte[] nodeid = new byte[32];
                    Array.Copy(buffer, ptr, nodeid, 0, 32);
                    ptr += 32;
                    byte[] policyid = new byte[32];
                    Array.Copy(buffer, ptr, policyid, 0, 32);
                    ptr += 32;
                    byte[] nonce = new byte[32];
                    Array.Copy(buffer, ptr, nonce, 0, 32);
                    ptr += 32;
                    byte[] request = new byte[len - 100];
                    Array.Copy(buffer, ptr, request, 0, request.Length);
                    string policyhex = MeshUtils.BytesToHex(policyid);
                    PolicyInfoBlock policy = (PolicyInfoBlock)PolicyBlocks[policyhex];
                    X509Certificate2 admincert = (X509Certificate2)PolicyPasswords[policyhex];
                    if (policy == null || policy.MeshAdminPrivateCert == null || admincert == null || !admincert.HasPrivateKey) return;
                    // The signed content is the certificate hash, the nonce and the request. The
                    // reply is type 35 with length 36 plus the signature size, followed by the
                    // node id and the signed bytes.
                    byte[] certhash = MeshUtils.GetCertHash(admincert);
                    MemoryStream ms = new MemoryStream(64 + request.Length);
                    ms.Write(certhash, 0, 32);
                    ms.Write(nonce, 0, 32);
                    ms.Write(request, 0, request.Length);
                    byte[] signed = ms.ToArray();
                    signed = MeshUtils.SignMsg(signed, admincert);
                    if (signed == null) return;
                    ms = new MemoryStream(36 + signed.Length);
                    ms.Write(BitConverter.GetBytes((IPAddress.HostToNetworkOrder((short)35))), 0, 2);
                    ms.Write(BitConverter.GetBytes((IPAddress.HostToNetworkOrder((short)(36 + signed.Length)))), 0, 2);
                    ms.Write(nodeid, 0, 32);
                    ms.Write(signed, 0, signed.Length);
                    Write(ms.ToArray());
                    break;
                }
                case ProtocolBlocks.ERRORCODE:
                {
                    // The 4-byte code is required; the second 4-byte value is optional and is
                    // reported as -1 when the block is shorter than 12 bytes.
                    if (len < 8) return;
                    int extra = -1;
                    MeshErrorCodes code = (MeshErrorCodes)IPAddress.NetworkToHostOrder((int)BitConverter.ToUInt32(buffer, offset + 4));
                    if (len >= 12) extra = IPAddress.NetworkToHostOrder((int)BitConverter.ToUInt32(buffer, offset + 8));
                    if (OnError != null) OnError(this, code, extra);
                    break;
                }
                case ProtocolBlocks.MESSAGE:
                {
                    // The whole block, including its 4-byte header, is passed on, because
                    // ProcessMessage checks the declared length at byte 2 against the array
                    // length.
                    byte[] message = new byte[len];
                    Array.Copy(buffer, offset, message, 0, len);
                    ProcessMessage(message);
                    break;
                }
                case ProtocolBlocks.GETSTATE:
                {
                    // cmd1 chooses the sub-result and cmd2 is its qualifier; both are read as
                    // 4-byte big-endian values after the header.
                    if (len < 12) return;
                    uint cmd1 = (uint)IPAddress.NetworkToHostOrder((int)BitConverter.ToUInt32(buffer, offset + 4));
                    uint cmd2 = (uint)IPAddress.NetworkToHostOrder((int)BitConverter.ToUInt32(buffer, offset + 8));
                    switch (cmd1)
                    {
                        case 18: // STUN result
                        {
                            // The layout is a 32-byte node id at 12, a 1-byte address length at 44
                            // and the address bytes, so the block must be exactly 45 plus that
                            // length; an IPv4 result is 49 bytes. cmd2 is stored as the node's
                            // StunResult.
                            if (len < 45) break;
                            byte iplen = buffer[offset + 12 + 32];
                            if (len != 45 + iplen) break;
                            byte[] nodeid = new byte[32];
                            Array.Copy(buffer, offset + 12, nodeid, 0, 32);
                            byte[] ipbytes = new byte[iplen];
                            Array.Copy(buffer, offset + 12 + 32 + 1, ipbytes, 0, iplen);
                            IPAddress publicip = new IPAddress(ipbytes);
                            NodeSummaryInfo node = GetMeshNodeSummaryInfo(nodeid);
                            if (node == null) return;
                            node.StunResult = (StunResult)cmd2;
                            node.StunPublicIP = publicip;
                            if (OnStunResponse != null) OnStunResponse(this, node, 0);
                            break;
                        }
                        case 19: // Ping result
                        {
                            // cmd2 0 carries a node id, an address, a 2-byte port and a 4-byte
                            // request id, so the block must be exactly 51 plus the address length,
                            // which is 55 for IPv4.
                            if (cmd2 == 0)
                            {
                                if (len < 51) break;
                                byte iplen = buffer[offset + 12 + 32];
                                if (len != 51 + iplen) break;
                                byte[] nodeid = new byte[32];
                                Array.Copy(buffer, offset + 12, nodeid, 0, 32);
                                byte[] ipbytes = new byte[iplen];
                                Array.Copy(buffer, offset + 12 + 32 + 1, ipbytes, 0, iplen);
                                IPAddress ip = new IPAddress(ipbytes);
                                UInt16 port = (UInt16)IPAddress.NetworkToHostOrder((short)BitConverter.ToUInt16(buffer, offset + 45 + iplen));
                                IPEndPoint ep = new IPEndPoint(ip, port);
                                int requestid = IPAddress.NetworkToHostOrder((int)BitConverter.ToUInt32(buffer, offset + 47 + iplen));
                                // A node id whose first four bytes are zero marks a ping result
                                // about this client itself rather than about an agent.
                                if (nodeid[0] != 0 || nodeid[1] != 0 || nodeid[2] != 0 || nodeid[3] != 0)
                                {
                                    // Ping result for an agent
                                    NodeSummaryInfo node = GetMeshNodeSummaryInfo(nodeid);
                                    if (node == null) break;
                                    node.PingPublicEP = ep;
                                    // The change argument is 1 for a ping result, while STUN
                                    // results pass 0.
                                    if (OnStunResponse != null) OnStunResponse(this, node, 1);
                                    MeshAgentUdpTunnel tunnel = null;
                                    lock (UdpTunnels)
                                    {
                                        foreach (MeshAgentUdpTunnel t in UdpTunnels)
                                        {
                                            if (t.currentRequestId == requestid) { tunnel = t; break; }
                                        }
                                    }
                                    if (tunnel != null) tunnel.GotAgentPingPacket(ep);
                                }
                                else
                                {
                                    // Ping result for ourself
                                    lock (UdpTunnels)
                                    {
                                        foreach (MeshAgentUdpTunnel t in UdpTunnels)
                                        {
                                            if (t.currentRequestId == requestid) { t.GotSelfPingPacket(ep); break; }
                                        }
                                    }
                                }
                            }
                            else if (cmd2 == 1)
                            {
                                // cmd2 1 has the request id at 12, the address length at 16, the
                                // address at 17, a 2-byte port and then the data, so at least 4
                                // data bytes are required.
                                if (len < 23) break;
                                byte iplen = buffer[offset + 16];
                                if (len < 23 + iplen) break;
                                int requestid = IPAddress.NetworkToHostOrder((int)BitConverter.ToUInt32(buffer, offset + 12));
                                byte[] ipbytes = new byte[iplen];
                                Array.Copy(buffer, offset + 17, ipbytes, 0, iplen);
                                IPAddress ip = new IPAddress(ipbytes);
                                UInt16 port = (UInt16)IPAddress.NetworkToHostOrder((short)BitConverter.ToUInt16(buffer, offset + iplen + 17));
                                byte[] data = new byte[len - (19 + iplen)];
                                Array.Copy(buffer, offset + iplen + 19, data, 0, len - (19 + iplen));
                                // An all-zero address stands for the server itself: it is replaced
                                // by the first DNS result for Host, resolved synchronously on this
                                // read thread, or by the endpoint address. If DNS fails the
                                // address stays 0.0.0.0.
                                if (ip.Equals(IPAddress.Any))
                                {
                                    // Use the server's address
                                    if (ServiceInfo.Host != null)
                                    {
                                        IPHostEntry entry = null;
                                        try { entry = Dns.GetHostEntry(ServiceInfo.Host); } catch (Exception) { }
                                        if (entry != null && entry.AddressList != null && entry.AddressList.Length > 0) ip = entry.AddressList[0];
                                    }
                                    else
                                    {
                                        ip = ServiceInfo.EndPoint.Address;
                                    }
                                }
                                MeshAgentUdpTunnel tunnel = null;
                                lock (UdpTunnels)
                                {
                                    foreach (MeshAgentUdpTunnel t in UdpTunnels)
                                    {
                                        if (t.currentRequestId == requestid) { tunnel = t; break; }
                                    }
                                }
                                if (tunnel != null) tunnel.GotPingPacket(data, new IPEndPoint(ip, port));
                            }
                            break;
                        }
                        // Sub-result 20 is accepted and ignored.
                        case 20:
                            break;
                    }
                    break;
                }
				default: break;
			}
		}

		/// <summary>
		/// The message must be at least 88 bytes and match its own declared length. The 32-byte
		/// source node id sits at 36, the flags at 68, the target port at 80 and the source port at
		/// 82, and the inner blocks start at 84.
		/// </summary>
		private void ProcessMessage(byte[] buffer)
		{
			// Basic length checks
			if (buffer.Length < 88) return;
			int length = IPAddress.NetworkToHostOrder((short)BitConverter.ToUInt16(buffer, 2));
			if (length != buffer.Length) return;
			byte[] source = new byte[32];
			Array.Copy(buffer, 36, source, 0, 32);
			int flags = IPAddress.NetworkToHostOrder((int)BitConverter.ToUInt32(buffer, 68));
			UInt16 targetport = (UInt16)IPAddress.NetworkToHostOrder((short)BitConverter.ToUInt16(buffer, 80));
			UInt16 sourceport = (UInt16)IPAddress.NetworkToHostOrder((short)BitConverter.ToUInt16(buffer, 82));

			byte[] msg = new byte[buffer.Length - 84];
			Array.Copy(buffer, 84, msg, 0, msg.Length);

			ProcessMessageEx(msg, source, (UInt16)sourceport, (UInt16)targetport, flags);
		}

        /// <summary>
        /// Walks the inner blocks, each with its own 4-byte header, and stops without a report at
        /// the first malformed one. sourceNode is null when the sender is not among the cached
        /// nodes, and is passed on that way.
        /// </summary>
        private void ProcessMessageEx(byte[] message, byte[] source, UInt16 sourceport, UInt16 targetport, int flags)
		{
			int offset = 0;
			UInt16 blocklen;
			NodeSummaryInfo sourceNode = GetMeshNodeSummaryInfo(source);
			do
			{
				if (message.Length - offset < 4) return;
				Int16 blocktypex = IPAddress.NetworkToHostOrder((Int16)BitConverter.ToUInt16(message, offset));
				ProtocolBlocks blocktype = (ProtocolBlocks)blocktypex;
				blocklen = (UInt16)IPAddress.NetworkToHostOrder((Int16)BitConverter.ToUInt16(message, offset + 2));
				if (blocklen < 4 || ((offset + blocklen) > message.Length)) return;

				switch (blocktype)
				{
					case ProtocolBlocks.NODEID:
					{
						MeshMessage newMessage = new MeshMessage();
						newMessage.node = sourceNode;
						newMessage.port = sourceport;
						newMessage.flags = flags;
						newMessage.type = blocktype;
						byte[] payload = new byte[blocklen - 4];
						Array.Copy(message, offset + 4, payload, 0, blocklen - 4);
						newMessage.payload = payload;
						if (OnMessage != null) OnMessage(this, newMessage);
						break;
					}
					case ProtocolBlocks.GETSTATE:
					{
						// Sub-command 15 is a WMI reply: a request id at +12 and a column count at
						// +16. A column count of 0xFFFF marks an error whose status code follows
						// at +18.
						if (blocklen < 12) break;
						int cmd1 = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(message, offset + 4));
						int cmd2 = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(message, offset + 8));
						switch (cmd1)
						{
							case 15:
							{
								if (blocklen < 18) break;
								int requestid = IPAddress.NetworkToHostOrder((int)BitConverter.ToUInt32(message, offset + 12));
								UInt16 colcount = (ushort)IPAddress.NetworkToHostOrder((Int16)BitConverter.ToUInt16(message, offset + 16));
								if (colcount == 0xFFFF)
								{
									// error
									if (blocklen < 22) break;
									int statusCode = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(message, offset + 18));
									if (OnWMIResponse != null) { OnWMIResponse(this, sourceNode, requestid, statusCode, null); }
								} else {
									if (colcount == 0) break;
									if (OnDebug != null) OnDebug(this, "WMI: " + (sourceNode != null ? sourceNode.computername : "") + ", Q: " + cmd1 + ", SC: " + cmd2 + ", RI: " + requestid + ", CC: " + colcount + ", CLEN: " + message.Length);
									// The cell data is copied from offset + 18 to the end of the
									// whole message, not only to the end of this block.
									byte[] data = new byte[message.Length - (offset + 18)];
									Array.Copy(message, offset + 18, data, 0, data.Length);

									// Compute the number of rows
									int ptr = 0, rowcount = 0;
									// Each cell is a type byte, a 2-byte length and the value, so
									// the cursor moves by length + 3 each time. Six cells with a
									// column count of 2 give rowcount 6 / 2 = 3, using integer
									// division.
									while (ptr + 3 <= data.Length) { ptr += ((ushort)IPAddress.NetworkToHostOrder((Int16)BitConverter.ToUInt16(data, ptr + 1)) + 3); rowcount++; }

									// Event a WMI response
									WmiData result = new WmiData(data);
									result.colcount = colcount;
									result.rowcount = rowcount / colcount;
									if (OnWMIResponse != null) { OnWMIResponse(this, sourceNode, requestid, cmd2, result); }
								}
								break;
							}
						}
						break;
					}
					default:
					{
						MeshMessage newMessage = new MeshMessage();
						newMessage.node = sourceNode;
						newMessage.port = sourceport;
						newMessage.flags = flags;
						newMessage.type = blocktype;
						byte[] payload = new byte[blocklen - 4];
						Array.Copy(message, offset + 4, payload, 0, blocklen - 4);
						newMessage.payload = payload;
						if (OnMessage != null) OnMessage(this, newMessage);
						break; 
					}
				}
				offset += blocklen;
			}
			while (offset < message.Length);
		}

		/// <summary>
		/// Linear scan by id bytes; the first match wins and null means not found or no list yet.
		/// </summary>
		public MeshSummaryInfo GetMeshSummaryInfo(byte[] meshid)
		{
			if (Meshs == null) return null;
			foreach (MeshSummaryInfo m in Meshs) if (MeshUtils.ByteArrayCompare(m.meshid, meshid)) return m;
			return null;
		}

		public NodeSummaryInfo GetMeshNodeSummaryInfo(byte[] meshid, byte[] nodeid)
		{
			MeshSummaryInfo m = GetMeshSummaryInfo(meshid);
			if (m == null || m.nodes == null) return null;
			foreach (NodeSummaryInfo n in m.nodes) if (MeshUtils.ByteArrayCompare(n.nodeid, nodeid)) return n;
			return null;
		}

		/// <summary>
		/// Searches the node lists of all meshes when the mesh is unknown, returning the first node
		/// with that id.
		/// </summary>
		public NodeSummaryInfo GetMeshNodeSummaryInfo(byte[] nodeid)
		{
			if (Meshs == null) return null;
			foreach (MeshSummaryInfo m in Meshs)
			{
				if (m.nodes != null)
				{
					foreach (NodeSummaryInfo n in m.nodes) if (MeshUtils.ByteArrayCompare(n.nodeid, nodeid)) return n;
				}
			}
			return null;
		}

		/// <summary>
		/// Clears every cached node's powerdata, then sends one history request per mesh. The time
		/// is a Windows file time in 100-nanosecond units since 1601, and 48 is 4 header bytes plus
		/// a 32-byte id, 4 zero bytes and 8 time bytes.
		/// </summary>
		public void GetPowerHistoryData(DateTime utctime)
		{
			if (Meshs == null) return;
			long time = utctime.ToFileTimeUtc();
			foreach(MeshSummaryInfo mesh in Meshs)
			{
				mesh.historystart = utctime;
				if (mesh.nodes != null)
				{
					foreach (NodeSummaryInfo node in mesh.nodes)
					{
						node.powerdata = null;
					}
				}

				// Power History: CommandId = 1010, CommandSize = 48, MeshId (32), Zero (4), Time (8)
				BinaryWriter writer = MeshUtils.GetBinaryWriter();
				writer.Write(IPAddress.HostToNetworkOrder((Int16)1010));
				writer.Write(IPAddress.HostToNetworkOrder((Int16)(48)));
				writer.Write(mesh.meshid, 0, 32);
				writer.Write(IPAddress.HostToNetworkOrder((int)(0)));
				writer.Write(IPAddress.HostToNetworkOrder((long)(time)));
				Write(((MemoryStream)writer.BaseStream).ToArray());
                MeshUtils.RecycleBinaryWriter(writer);
			}
		}

        /// <summary>
        /// The payload is a 2-byte command, a 4-byte request id and the argument; SendCommand adds
        /// the header. The reply is reported with a WifiInfoRequestType whose value is one lower
        /// than this wire command.
        /// </summary>
        public void GetWifiApAroundNode(int requestid, byte[] nodeid)
        {
            if (nodeid == null || nodeid.Length != 32) return;
            BinaryWriter writer = MeshUtils.GetBinaryWriter();
            writer.Write(IPAddress.HostToNetworkOrder((Int16)1));
            writer.Write(IPAddress.HostToNetworkOrder((Int32)requestid));
            writer.Write(nodeid);
            SendCommand(ProtocolBlocks.WIFISCAN, ((MemoryStream)writer.BaseStream).ToArray());
            MeshUtils.RecycleBinaryWriter(writer);
        }
        public void GetWifiApAroundNodeSsid(int requestid, byte[] nodeid)
        {
            if (nodeid == null || nodeid.Length != 32) return;
            BinaryWriter writer = MeshUtils.GetBinaryWriter();
            writer.Write(IPAddress.HostToNetworkOrder((Int16)2));
            writer.Write(IPAddress.HostToNetworkOrder((Int32)requestid));
            writer.Write(nodeid);
            SendCommand(ProtocolBlocks.WIFISCAN, ((MemoryStream)writer.BaseStream).ToArray());
            MeshUtils.RecycleBinaryWriter(writer);
        }
        /// <summary>
        /// Command 3 takes no argument beyond the request id and asks for every node with a scan.
        /// </summary>
        public void GetWifiNodes(int requestid)
        {
            BinaryWriter writer = MeshUtils.GetBinaryWriter();
            writer.Write(IPAddress.HostToNetworkOrder((Int16)3));
            writer.Write(IPAddress.HostToNetworkOrder((Int32)requestid));
            SendCommand(ProtocolBlocks.WIFISCAN, ((MemoryStream)writer.BaseStream).ToArray());
            MeshUtils.RecycleBinaryWriter(writer);
        }
        /// <summary>
        /// Command 4 takes a 6-byte MAC in place of a node id; any other length sends nothing.
        /// </summary>
        public void GetWifiNodesNearAp(int requestid, byte[] apmac)
        {
            if (apmac == null || apmac.Length != 6) return;
            BinaryWriter writer = MeshUtils.GetBinaryWriter();
            writer.Write(IPAddress.HostToNetworkOrder((Int16)4));
            writer.Write(IPAddress.HostToNetworkOrder((Int32)requestid));
            writer.Write(apmac);
            SendCommand(ProtocolBlocks.WIFISCAN, ((MemoryStream)writer.BaseStream).ToArray());
            MeshUtils.RecycleBinaryWriter(writer);
        }
        public void GetWifiNodesNearNode(int requestid, byte[] nodeid)
        {
            if (nodeid == null || nodeid.Length != 32) return;
            BinaryWriter writer = MeshUtils.GetBinaryWriter();
            writer.Write(IPAddress.HostToNetworkOrder((Int16)5));
            writer.Write(IPAddress.HostToNetworkOrder((Int32)requestid));
            writer.Write(nodeid);
            SendCommand(ProtocolBlocks.WIFISCAN, ((MemoryStream)writer.BaseStream).ToArray());
            MeshUtils.RecycleBinaryWriter(writer);
        }

		/// <summary>
		/// An empty payload produces a bare 4-byte block.
		/// </summary>
		public void Ping()
		{
			SendCommand(ProtocolBlocks.PING, new byte[0]);
		}

		public void GetMeshs()
		{
			SendCommand(ProtocolBlocks.USERMESH, new byte[0]);
		}

		/// <summary>
		/// The id is sent as the payload unchanged, with no length check, so callers pass 32-byte
		/// mesh or node ids.
		/// </summary>
		public void RequestBlock(byte[] blockid)
		{
			SendCommand(ProtocolBlocks.SYNCREQUEST, blockid);
		}

		/// <summary>
		/// PowerCommand sends the chosen value as a 4-byte big-endian integer after the node id.
		/// </summary>
		public enum PowerCommandEnum : int
		{
			NOP = 0, LOGOFF = 1, SHUTDOWN = 2, REBOOT = 3, SLEEP = 4, 
			HIBERNATE = 5, DISPLAYON = 6, KEEPSYSTEMON = 7, WAKEUP = 10
		}

		/// <summary>
		/// The frame is 40 bytes: type 1006, the length, the 32-byte node id and the 4-byte
		/// command. Ids of any other length send nothing.
		/// </summary>
		public void PowerCommand(byte[] nodeid, PowerCommandEnum command)
		{
			if (nodeid.Length != 32) return;
			MemoryStream buffer = new MemoryStream(40);
			buffer.Write(BitConverter.GetBytes((IPAddress.HostToNetworkOrder((Int16)(1006)))), 0, 2);
			buffer.Write(BitConverter.GetBytes((IPAddress.HostToNetworkOrder((Int16)(40)))), 0, 2);
			buffer.Write(nodeid, 0, nodeid.Length);
			buffer.Write(BitConverter.GetBytes((IPAddress.HostToNetworkOrder((int)(command)))), 0, 4);
			Write(buffer.ToArray());
		}

		/// <summary>
		/// Adds the 4-byte header to any payload, and a null payload gives a header-only block. The
		/// length field is 16 bits, so the payload plus 4 must stay within a short.
		/// </summary>
		private void SendCommand(ProtocolBlocks type, byte[] data)
		{
			// Construct the command
			short datalen = 4;
			if (data != null) datalen = (short)(4 + data.Length);
			MemoryStream response = new MemoryStream((int)datalen);
			response.Write(BitConverter.GetBytes((IPAddress.HostToNetworkOrder((short)(int)type))), 0, 2);
			response.Write(BitConverter.GetBytes((IPAddress.HostToNetworkOrder((short)datalen))), 0, 2);
			if (data != null) response.Write(data, 0, data.Length);
			Write(response.ToArray());
		}

		public void QueryMeshList()
		{
			SendCommand(ProtocolBlocks.USERMESHS, null);
		}

        /// <summary>
        /// Throws unless a 32-byte id is given; the reply arrives as a USERNODES block that starts
        /// with the same id.
        /// </summary>
        public void QueryNodeList(byte[] mesh)
        {
            if ((mesh == null) || (mesh.Length != 32)) throw new Exception("Invalid mesh identifier");
            SendCommand(ProtocolBlocks.USERNODES, mesh);
        }

		/// <summary>
		/// Only a newer policy is accepted: with serial 5 stored, another 5 is ignored and a 6 is
		/// stored, copied into the mesh summary, sent as type 17 and reported. The event may carry
		/// a null mesh when no cached mesh matches.
		/// </summary>
		public void PushPolicy(PolicyInfoBlock policy)
		{
			PolicyInfoBlock oldpolicy = (PolicyInfoBlock)PolicyBlocks[policy.PolicyIdHex];
			if (oldpolicy != null && oldpolicy.Serial >= policy.Serial) return;
			PolicyBlocks[policy.PolicyIdHex] = policy;

			// Update the mesh summary information
			MeshSummaryInfo mesh = GetMeshSummaryInfo(policy.PolicyID);
			if (mesh != null)
			{
				mesh.name = policy.Name;
				mesh.rights = policy.WebPermissionFlags1;
				mesh.serial = policy.Serial;
			}

			// Send policy update to the server
			byte[] policyBytes = policy.Serialize();
			MemoryStream buffer = new MemoryStream(4 + policyBytes.Length);
			buffer.Write(BitConverter.GetBytes((IPAddress.HostToNetworkOrder((Int16)(17)))), 0, 2);
			buffer.Write(BitConverter.GetBytes((IPAddress.HostToNetworkOrder((Int16)(4+policyBytes.Length)))), 0, 2);
			buffer.Write(policyBytes, 0, policyBytes.Length);
			Write(buffer.ToArray());

			// Send an event that the mesh has changed
			if (OnMeshInfoChanged != null) OnMeshInfoChanged(this, mesh);
		}

		public void Write(byte[] data)
		{
			// Shutdown may clear the stream on another thread: this write keeps the one it found.
			SslStream s = stream;
			if (s == null) return;
            // The viewer sees the frame before it is written, even when the write then fails.
            if (CommandViewer != null) { CommandViewer.ProcessCommand(false, data, 0, data.Length); }
			// The lock on the stream object keeps frames from different threads from interleaving.
			// A failed write is swallowed and does not count toward BytesOut.
			lock(s)
			{
				lockcount++;
				try { s.Write(data); BytesOut += data.Length; } catch (Exception) { }
				lockcount--;
			}
		}

        public MeshTcpTunnelStream CreateTcpTunnelStream(byte[] node, UInt16 port, bool oob, bool tls, Object user)
        {
            // Only 32-byte node ids are accepted; the stream object itself handles everything else
            // about the tunnel.
            if ((node == null) || (node.Length != 32)) { throw new Exception("Invalid node identifier"); }
            return new MeshTcpTunnelStream(this, node, port, oob, tls, user);
        }

        public MeshTcpTunnelStream CreateTcpTunnelStream(byte[] node, IPEndPoint ep, bool tls, Object user)
        {
            if ((node == null) || (node.Length != 32)) { throw new Exception("Invalid node identifier"); }
            return new MeshTcpTunnelStream(this, node, ep, tls, user);
        }

        /// <summary>
        /// Counts tunnel streams whose user object is the same reference as the one given.
        /// </summary>
        public int GetTunnelStreamCount(Object user)
        {
            int i = 0;
            lock (TcpTunnels) { foreach (MeshTcpTunnelStream t in TcpTunnels.Values) if (t.user == user) i++; }
            return i;
        }

        /// <summary>
        /// The tunnel is listed and announced without being started; StartFullTunnel starts it
        /// first and returns null, without listing it, if the start fails.
        /// </summary>
        public MeshTcpTunnel CreateFullTunnel(byte[] node, UInt16 port, Boolean oob, Boolean tls, int localport)
		{
			if ((node == null) || (node.Length != 32)) { throw new Exception("Invalid node identifier"); }
			MeshTcpTunnel f = new MeshTcpTunnel(this, node, localport, port, oob, tls);
            TcpFullTunnels.Add(f);
            if (OnFullTunnelListChange != null) OnFullTunnelListChange(this);
            return f;
        }

        public MeshTcpTunnel CreateFullDirectTunnel(byte[] node, IPEndPoint ep, int localport, Boolean tls)
        {
            if ((node == null) || (node.Length != 32)) { throw new Exception("Invalid node identifier"); }
            MeshTcpTunnel f = new MeshTcpTunnel(this, node, localport, ep, tls);
            TcpFullTunnels.Add(f);
            if (OnFullTunnelListChange != null) OnFullTunnelListChange(this);
            return f;
        }

		public MeshTcpTunnel StartFullTunnel(byte[] node, UInt16 port, bool oob, bool tls, int localport)
		{
			if ((node == null) || (node.Length != 32)) { throw new Exception("Invalid node identifier"); }
			MeshTcpTunnel f = new MeshTcpTunnel(this, node, localport, port, oob, tls);
            if (!f.Start()) { return null; }
            TcpFullTunnels.Add(f);
            if (OnFullTunnelListChange != null) OnFullTunnelListChange(this);
            return f;
		}

		/// <summary>
		/// The first listed tunnel with the same port, oob flag and node id is returned, otherwise
		/// null.
		/// </summary>
		public MeshTcpTunnel GetFullTunnel(byte[] node, UInt16 port, bool oob)
		{
			if ((node == null) || (node.Length != 32)) { throw new Exception("Invalid node identifier"); }
			foreach (MeshTcpTunnel f in TcpFullTunnels)
			{
				if ((f.targetport == port) && (f.oob == oob) && (MeshUtils.ByteArrayCompare(f.targetnode, node)))
					return f;
			}
			return null;
		}

		/// <summary>
		/// Close always runs; the list-change event fires only when the tunnel was in the list.
		/// </summary>
		public void CloseFullTunnel(MeshTcpTunnel tunnel)
		{
			tunnel.Close();
			if (TcpFullTunnels.Contains(tunnel)) 
			{ 
                TcpFullTunnels.Remove(tunnel);
                if (OnFullTunnelListChange != null) OnFullTunnelListChange(this);
			}
		}

		/// <summary>
		/// Iterates a copy so tunnels can be removed during the loop. An exception from one tunnel
		/// is swallowed and the loop moves on, and a single event follows if anything was removed.
		/// </summary>
		public void CloseFullTunnel(byte[] node, UInt16 port)
		{
			if ((node == null) || (node.Length != 32)) { throw new Exception("Invalid node identifier"); }
			bool listchange = false;
			ArrayList tunnelList = new ArrayList(TcpFullTunnels);
			foreach (MeshTcpTunnel f in tunnelList)
			{
				try
				{
					if (MeshUtils.ByteArrayCompare(f.targetnode, node) && f.targetport == port)
					{
						f.Close();
						TcpFullTunnels.Remove(f);
						listchange = true;
					}
				}
				catch (Exception)
				{
				}
			}
            if (listchange && OnFullTunnelListChange != null) OnFullTunnelListChange(this);
		}

		/// <summary>
		/// Raises the list-change event even when the list was already empty.
		/// </summary>
		public void CloseAllFullTunnels()
		{
			foreach (MeshTcpTunnel f in TcpFullTunnels) { f.Close(); }
			TcpFullTunnels.Clear();
            if (OnFullTunnelListChange != null) OnFullTunnelListChange(this);
		}

		public void CloseAllFullTunnels(byte[] node)
		{
			if ((node == null) || (node.Length != 32)) { throw new Exception("Invalid node identifier"); }
			bool listchange = false;
			ArrayList tunnelList = new ArrayList(TcpFullTunnels);
			foreach (MeshTcpTunnel f in tunnelList)
			{
				try
				{
					if (MeshUtils.ByteArrayCompare(f.targetnode, node))
					{
						f.Close();
                        TcpFullTunnels.Remove(f);
                        listchange = true;
					}
				}
				catch (Exception)
				{
				}
			}
            if (listchange && OnFullTunnelListChange != null) OnFullTunnelListChange(this);
		}

		/// <summary>
		/// Frames the message as type 41 with length 38 plus the message size: the header, a
		/// 32-byte node id and a 2-byte port before the message. The message must be at least 4
		/// bytes.
		/// </summary>
		public void SendHopMessage(byte[] node, UInt16 port, byte[] message)
		{
			if ((node == null) || (node.Length != 32)) { throw new Exception("Invalid node identifier"); }
			if ((message == null) || (message.Length < 4)) { throw new Exception("Invalid message"); }
			BinaryWriter writer = MeshUtils.GetBinaryWriter();
			writer.Write(IPAddress.HostToNetworkOrder((Int16)(41)));
			writer.Write(IPAddress.HostToNetworkOrder((Int16)(38 + message.Length)));
			writer.Write(node, 0, node.Length);
			writer.Write(IPAddress.HostToNetworkOrder((Int16)(port)));
			writer.Write(message, 0, message.Length);
			Write(((MemoryStream)writer.BaseStream).ToArray());
            MeshUtils.RecycleBinaryWriter(writer);
		}

		public void QueryIntelRemoteWakeSessions()
		{
			// Intel Remote Wake Status: CommandId = 50, CommandSize = 4	
			MemoryStream buffer = new MemoryStream(4);
			buffer.Write(BitConverter.GetBytes((IPAddress.HostToNetworkOrder((Int16)(50)))), 0, 2);
			buffer.Write(BitConverter.GetBytes((IPAddress.HostToNetworkOrder((Int16)(4)))), 0, 2);
			Write(buffer.ToArray());
		}

		/// <summary>
		/// Lets other types in this assembly raise OnFullTunnelUpdate for a tunnel.
		/// </summary>
		internal void TriggerFullTunnelUpdate(MeshTcpTunnel tunnel)
		{
			if (OnFullTunnelUpdate != null) OnFullTunnelUpdate(this, tunnel);
		}

        /// <summary>
        /// 44 bytes in all: header, command 18, a zero qualifier and the node id. The answer is
        /// read in ProcessCommand's GETSTATE case 18, which stores the result on the node.
        /// </summary>
        public bool RequestStun(byte[] node)
        {
            if ((node == null) || (node.Length != 32)) return false;
            BinaryWriter writer = MeshUtils.GetBinaryWriter();
            writer.Write(IPAddress.HostToNetworkOrder((Int16)(21)));
            writer.Write(IPAddress.HostToNetworkOrder((Int16)(4 + 4 + 4 + 32)));
            writer.Write(IPAddress.HostToNetworkOrder((Int32)(18)));
            writer.Write(IPAddress.HostToNetworkOrder((Int32)(0)));
            writer.Write(node, 0, 32);
            Write(((MemoryStream)writer.BaseStream).ToArray());
            MeshUtils.RecycleBinaryWriter(writer);
            return true;
        }

        public bool RequestPing(byte[] node, IPEndPoint ep, int requestid)
        {
            if ((node == null) || (node.Length != 32)) return false;
            if (ep == null) { ep = new IPEndPoint(IPAddress.Any, 0); } else if (ep.AddressFamily != AddressFamily.InterNetwork) return false;
            byte[] epbytes = ep.Address.GetAddressBytes();

            BinaryWriter writer = MeshUtils.GetBinaryWriter();
            writer.Write(IPAddress.HostToNetworkOrder((Int16)(21)));
            writer.Write(IPAddress.HostToNetworkOrder((Int16)(4 + 4 + 4 + 32 + 1 + epbytes.Length + 2 + 4)));
            writer.Write(IPAddress.HostToNetworkOrder((Int32)(19)));
            writer.Write(IPAddress.HostToNetworkOrder((Int32)(0)));
            writer.Write(node, 0, 32);
            writer.Write((byte)epbytes.Length);
            writer.Write(epbytes);
            writer.Write(IPAddress.HostToNetworkOrder((Int16)ep.Port));
            writer.Write(IPAddress.HostToNetworkOrder((Int32)requestid));
            Write(((MemoryStream)writer.BaseStream).ToArray());
            MeshUtils.RecycleBinaryWriter(writer);
            return true;
        }

        /// <summary>
        /// Qualifier 2 carries 1 to 1024 data bytes in place of the request id; other sizes return
        /// false without sending.
        /// </summary>
        internal bool RequestPing(byte[] node, IPEndPoint ep, byte[] data)
        {
            if ((node == null) || (node.Length != 32) || (data == null) || (data.Length == 0) || (data.Length > 1024)) return false;
            if (ep == null) { ep = new IPEndPoint(IPAddress.Any, 0); } else if (ep.AddressFamily != AddressFamily.InterNetwork) return false;
            byte[] epbytes = ep.Address.GetAddressBytes();

            BinaryWriter writer = MeshUtils.GetBinaryWriter();
            writer.Write(IPAddress.HostToNetworkOrder((Int16)(21)));
            writer.Write(IPAddress.HostToNetworkOrder((Int16)(4 + 4 + 4 + 32 + 1 + epbytes.Length + 2 + data.Length)));
            writer.Write(IPAddress.HostToNetworkOrder((Int32)(19)));
            writer.Write(IPAddress.HostToNetworkOrder((Int32)(2)));
            writer.Write(node, 0, 32);
            writer.Write((byte)epbytes.Length);
            writer.Write(epbytes);
            writer.Write(IPAddress.HostToNetworkOrder((Int16)ep.Port));
            writer.Write(data);
            Write(((MemoryStream)writer.BaseStream).ToArray());
            MeshUtils.RecycleBinaryWriter(writer);
            return true;
        }

        /// <summary>
        /// Qualifier 1 carries only the request id, a 16-byte frame.
        /// </summary>
        internal bool RequestPingPacket(int requestid)
        {
            BinaryWriter writer = MeshUtils.GetBinaryWriter();
            writer.Write(IPAddress.HostToNetworkOrder((Int16)(21)));
            writer.Write(IPAddress.HostToNetworkOrder((Int16)(4 + 4 + 4 + 4)));
            writer.Write(IPAddress.HostToNetworkOrder((Int32)(19)));
            writer.Write(IPAddress.HostToNetworkOrder((Int32)(1)));
            writer.Write(IPAddress.HostToNetworkOrder((Int32)requestid));
            Write(((MemoryStream)writer.BaseStream).ToArray());
            MeshUtils.RecycleBinaryWriter(writer);
            return true;
        }

		/// <summary>
		/// The tunnel is added to UdpTunnels at once, so ping replies carrying its currentRequestId
		/// can reach it.
		/// </summary>
		public MeshAgentUdpTunnel CreateUdpTunnel(NodeSummaryInfo node)
		{
			MeshAgentUdpTunnel t = new MeshAgentUdpTunnel(this, node);
			lock(UdpTunnels) { UdpTunnels.Add(t); }
			return t;
		}

        /// <summary>
        /// Arguments are encoded first, then the same writer is emptied and reused for the full
        /// command, which is sent as a hop message to port 0. Strings are a 2-byte length that
        /// counts a trailing zero, the bytes, then the zero. An int is a key, a length of 4 and the
        /// value; a bool is a key and a single byte; other value types are skipped.
        /// </summary>
        public void SendWmiQueryToNode(byte[] node, int requestid, int skipcount, string initString, string actionname, string methodname, Hashtable arguments)
        {
            BinaryWriter methodArgsWriter = MeshUtils.GetBinaryWriter();

            byte[] methodArgs = null;
            if (arguments != null)
            {
                // Encode arguments
                foreach (string key in arguments.Keys)
                {
                    Object parval = arguments[key];
                    byte[] keybytes = UTF8Encoding.UTF8.GetBytes(key);
                    if (parval.GetType() == typeof(string))
                    {
                        methodArgsWriter.Write(IPAddress.HostToNetworkOrder((Int16)(keybytes.Length + 1)));
                        methodArgsWriter.Write(keybytes);
                        methodArgsWriter.Write((byte)0); // String type
                        byte[] valuebytes = UTF8Encoding.UTF8.GetBytes((string)parval);
                        methodArgsWriter.Write(IPAddress.HostToNetworkOrder((Int16)(valuebytes.Length + 1)));
                        methodArgsWriter.Write(valuebytes);
                        methodArgsWriter.Write((byte)0); // String type
                    } else if (parval.GetType() == typeof(int)) {
                        methodArgsWriter.Write(IPAddress.HostToNetworkOrder((Int16)(keybytes.Length + 1)));
                        methodArgsWriter.Write(keybytes);
                        methodArgsWriter.Write((byte)0); // String type
                        methodArgsWriter.Write(IPAddress.HostToNetworkOrder((Int16)(4)));
                        methodArgsWriter.Write(IPAddress.HostToNetworkOrder((Int32)(int)parval));
                    } else if (parval.GetType() == typeof(bool)) {
                        methodArgsWriter.Write(IPAddress.HostToNetworkOrder((Int16)(keybytes.Length + 1)));
                        methodArgsWriter.Write(keybytes);
                        methodArgsWriter.Write((byte)0); // String type
                        if ((bool)parval) { methodArgsWriter.Write((byte)1); } else { methodArgsWriter.Write((byte)0); }
                    }
                }
                methodArgs = ((MemoryStream)methodArgsWriter.BaseStream).ToArray();
            }
            ((MemoryStream)methodArgsWriter.BaseStream).SetLength(0);

            // 16 bytes of header, command, skip count and request id, then each string with 3
            // extra bytes. With initString "a", actionname "b" and no method or arguments the size
            // is 16 + 4 + 4 = 24.
            int commsize = (4 + 4 + 4 + 4 + 2 + UTF8Encoding.UTF8.GetByteCount(initString) + 1 + 2 + UTF8Encoding.UTF8.GetByteCount(actionname) + 1);
            if (methodname != null) commsize += (2 + UTF8Encoding.UTF8.GetByteCount(methodname) + 1);
            if (methodArgs != null) commsize += methodArgs.Length;

            byte[] initStringBytes = UTF8Encoding.UTF8.GetBytes(initString);
            byte[] actionNameBytes = UTF8Encoding.UTF8.GetBytes(actionname);
            methodArgsWriter.Write(IPAddress.HostToNetworkOrder((Int16)(21)));
            methodArgsWriter.Write(IPAddress.HostToNetworkOrder((Int16)(commsize)));
            methodArgsWriter.Write(IPAddress.HostToNetworkOrder((Int32)(15)));
            methodArgsWriter.Write(IPAddress.HostToNetworkOrder((Int32)(skipcount)));
            methodArgsWriter.Write(IPAddress.HostToNetworkOrder((Int32)(requestid)));
            methodArgsWriter.Write(IPAddress.HostToNetworkOrder((Int16)(initStringBytes.Length + 1)));
            methodArgsWriter.Write(initStringBytes);
            methodArgsWriter.Write((byte)0); // String type
            methodArgsWriter.Write(IPAddress.HostToNetworkOrder((Int16)(actionNameBytes.Length + 1)));
            methodArgsWriter.Write(actionNameBytes);
            methodArgsWriter.Write((byte)0); // String type
            if (methodname != null)
            {
                byte[] methodNameBytes = UTF8Encoding.UTF8.GetBytes(methodname);
                methodArgsWriter.Write(IPAddress.HostToNetworkOrder((Int16)(methodNameBytes.Length + 1)));
                methodArgsWriter.Write(methodNameBytes);
                methodArgsWriter.Write((byte)0); // String type
            }
            if (methodArgs != null) methodArgsWriter.Write(methodArgs);
                       
            SendHopMessage(node, 0, ((MemoryStream)methodArgsWriter.BaseStream).ToArray());
            MeshUtils.RecycleBinaryWriter(methodArgsWriter);
        }

		[Serializable()]
		public class MeshSwarmServerSettings
		{
			public string Name;
			public string Host;
			public int Port;
			public string Hash;
			public string Url;
			public string Username;
			public string Password;
			public bool RememberPassword;
            public bool DomainAuth;

			/// <summary>
			/// Copies the connection details from a live server. The password is saved only when
			/// RememberPassword is set, otherwise an empty string is saved.
			/// </summary>
			public static MeshSwarmServerSettings GetSettings(MeshSwarmServer ss)
			{
				MeshSwarmServerSettings s = new MeshSwarmServerSettings();
				s.Name = ss.ServiceInfo.Name;
				s.Host = ss.ServiceInfo.Host;
				s.Port = ss.ServiceInfo.Port;
				s.Hash = ss.ServiceInfo.Hash;
				s.Url = ss.ServiceInfo.Url.ToString();
				s.Username = ss.Username;
				s.RememberPassword = ss.RememberPassword;
                s.DomainAuth = ss.ServiceInfo.DomainAuth;
                if (ss.RememberPassword) s.Password = ss.Password; else s.Password = "";
				return s;
			}

			public void SetValues(MeshSwarmServerSettings s)
			{
				Name = s.Name;
				Host = s.Host;
				Port = s.Port;
				Hash = s.Hash;
				Url = s.Url;
				Username = s.Username;
				Password = s.Password;
				RememberPassword = s.RememberPassword;
                DomainAuth = s.DomainAuth;
			}

			/// <summary>
			/// Rebuilds a server from saved values with no CIRA information; it is not connected
			/// until Connect is called.
			/// </summary>
			public MeshSwarmServer GetServer()
			{
                MeshServiceInfo.CiraInformation cinfo = null;
                MeshServiceInfo serviceInfo = new MeshServiceInfo(Name, Host, Port, Hash, new Uri(Url), DomainAuth, cinfo);
				MeshSwarmServer ss = new MeshSwarmServer(serviceInfo, Username, Password);
				ss.RememberPassword = RememberPassword;
				return ss;
			}
		}

		/// <summary>
		/// A STUN reply's cmd2 is cast straight to this enum, so numbers without a name pass
		/// through as unnamed values.
		/// </summary>
		public enum StunResult
		{
			// Basic NAT Discovery results
			Unknown = 0,
			NoNAT = 1,
			FullConeNAT = 2,
			SymetricNAT = 3,
			RestrictedNAT = 4,
			PortRestrictedNAT = 5,

			// Synthetic results indicating that stunResult is being used as ping results.
			Ping = 16,
			HalfDirect = 17,
			FullDirect = 18
        }

		public class MeshSummaryInfo
		{
			public byte[] meshid;
			public string name;
			public UInt32 nodecount;
			public UInt32 serial;
			public UInt32 rights;
			public NodeSummaryInfo[] nodes;
			public DateTime historystart;
			public object tag;
			public PolicyInfoBlock policy;

			/// <summary>
			/// Copies the summary fields but leaves tag and policy as they were.
			/// </summary>
			public void SetValues(MeshSummaryInfo s)
			{
				this.meshid = s.meshid;
				this.name = s.name;
				this.nodecount = s.nodecount;
				this.serial = s.serial;
				this.rights = s.rights;
				this.nodes = s.nodes;
				this.historystart = s.historystart;
			}
		}

		public class NodeSummaryInfo
		{
			public byte[] nodeid;
			public byte[] meshid;
			public UInt32 serial;
			public UInt32 agentversion;
			public UInt32 agentid;
			public UInt32 powerstate;
			public String computername;
			public String computerdesc;
            public Int16 platformtype;
			public bool intelamt;
			public bool intelamttls;
			public IntelAmtProvisioningMode provisioningmode;
			public IntelAmtProvisioningState provisioningstate;
			
			public NodeInfoBlock pushblock;
			/// <summary>
			/// Raw 4-byte entries from the latest POWERBLOCK for this node; GetPowerHistoryData
			/// resets it to null before asking for new history.
			/// </summary>
			public byte[] powerdata;
			public Object tag;

			// DirectLAN information
			public StunResult StunResult;
			public IPAddress StunPublicIP;
			public IPEndPoint PingPublicEP;

			/// <summary>
			/// Copies most fields but not platformtype, the provisioning fields or the public IP
			/// and endpoint, and it resets StunResult to Unknown instead of copying it.
			/// </summary>
			public void SetValues(NodeSummaryInfo s)
			{
				this.nodeid = s.nodeid;
				this.meshid = s.meshid;
				this.serial = s.serial;
				this.agentversion = s.agentversion;
				this.agentid = s.agentid;
				this.powerstate = s.powerstate;
				this.computername = s.computername;
				this.computerdesc = s.computerdesc;
				this.intelamt = s.intelamt;
				this.pushblock = s.pushblock;
				this.intelamttls = s.intelamttls;
				this.powerdata = s.powerdata;
				this.StunResult = StunResult.Unknown;
			}
		}

        /// <summary>
        /// Which fields are filled depends on the request: access points for commands 1 and 2,
        /// counts for 3 and 5, neighbour nodes for 5, and signal, noise and flags for the per-node
        /// records of 4.
        /// </summary>
        public class WifiScan
        {
            public byte[] NodeId;
            public DateTime LastUpdate;
            public WifiAccessPoint[] AccessPoints;
            public int AccessPointsCount;
            public WifiScan[] Nodes;
            public byte Signal;
            public byte Noise;
            public byte Flags;
        }

        public class WifiAccessPoint
        {
            public byte[] MAC;
            public string SSID;
            public byte Signal;
            public byte Noise;
            public byte Flags;
            public DateTime LastUpdate;
            public WifiScan[] Nodes;
        }

        /// <summary>
        /// Values are one lower than the WIFISCAN wire commands 1 to 5 that produce them.
        /// </summary>
        public enum WifiInfoRequestType
        {
            GetWifiApAroundNode = 0,
            GetWifiApAroundNodeSsid = 1,
            GetWifiNodes = 2,
            GetWifiNodesNearAp = 3,
            GetWifiNodesNearNode = 4
        }

        public enum State
        {
            Disconnected = 0,
            Connecting = 1,
            Connected = 2
        }

        /// <summary>
        /// A forward-only cursor over WMI result cells. colcount and rowcount are set by
        /// ProcessMessageEx, and callers read cells row by row with GetNext.
        /// </summary>
        public class WmiData
        {
            public enum DBTYPE
            {
                DBTYPE_EMPTY = 0,
                DBTYPE_NULL = 1,
                DBTYPE_I2 = 2,
                DBTYPE_I4 = 3,
                DBTYPE_R4 = 4,
                DBTYPE_R8 = 5,
                DBTYPE_CY = 6,
                DBTYPE_DATE = 7,
                DBTYPE_BSTR = 8,
                DBTYPE_IDISPATCH = 9,
                DBTYPE_ERROR = 10,
                DBTYPE_BOOL = 11,
                DBTYPE_VARIANT = 12,
                DBTYPE_IUNKNOWN = 13,
                DBTYPE_DECIMAL = 14,
                DBTYPE_UI1 = 17,
                DBTYPE_ARRAY = 0x2000,
                DBTYPE_BYREF = 0x4000,
                DBTYPE_I1 = 16,
                DBTYPE_UI2 = 18,
                DBTYPE_UI4 = 19,
                DBTYPE_I8 = 20,
                DBTYPE_UI8 = 21,
                DBTYPE_GUID = 72,
                DBTYPE_VECTOR = 4096,
                DBTYPE_RESERVED = 0x8000,
                DBTYPE_BYTES = 128,
                DBTYPE_STR = 129,
                DBTYPE_WSTR = 130,
                DBTYPE_NUMERIC = 131,
                DBTYPE_UDT = 132,
                DBTYPE_DBDATE = 133,
                DBTYPE_DBTIME = 134,
                DBTYPE_DBTIMESTAMP = 135
            }

            byte[] data = null;
            int ptr = 0;
            public DBTYPE valtype = DBTYPE.DBTYPE_EMPTY;
            public byte[] valraw = null;
            public int colcount = 0;
            public int rowcount = 0;

            internal WmiData(byte[] data) { this.data = data; }

            /// <summary>
            /// Reads one cell: a type byte, a 2-byte big-endian length and the value. Bytes 03 00
            /// 04 followed by four value bytes give DBTYPE_I4 with 4 raw bytes, and the cursor
            /// moves 7 bytes forward.
            /// </summary>
            public bool GetNext()
            {
                // Fails once fewer than 3 bytes remain for a header, and the check below also
                // fails when the value would run past the end.
                if ((data.Length < 3) || ((data.Length - 3) < ptr)) return false;
                valtype = (DBTYPE)data[ptr];
                int len = (ushort)IPAddress.NetworkToHostOrder((Int16)BitConverter.ToUInt16(data, ptr + 1));
                if (ptr + 3 + len > data.Length) return false;
                valraw = new byte[len];
                Array.Copy(data, ptr + 3, valraw, 0, len);
                ptr += len + 3;
                return true;
            }

            /// <summary>
            /// Moves the cursor back to the first cell so the data can be read again; it always
            /// returns true.
            /// </summary>
            public bool Reset()
            {
                ptr = 0;
                valtype = DBTYPE.DBTYPE_EMPTY;
                valraw = null;
                return true;
            }
        }

        /// <summary>
        /// These delegates are invoked from the connection's callback threads, so handlers that
        /// touch UI have to marshal to the UI thread themselves.
        /// </summary>
        public delegate void OnServerChangedHandler(MeshSwarmServer sender);
        public delegate void OnMeshChangedHandler(MeshSwarmServer sender, MeshSwarmServer.MeshSummaryInfo mesh);
        public delegate void OnNodeInfoChangedHandler(MeshSwarmServer sender, MeshSwarmServer.NodeSummaryInfo node);
        public delegate void OnDebugHandler(MeshSwarmServer sender, string message);
        public delegate void OnMeshRemoteWakeHandler(MeshSwarmServer sender, byte[] nodeid, Guid sessionid, string server);
        public delegate void OnFullTunnelListChangeHandler(MeshSwarmServer sender);
        public delegate void OnFullTunnelUpdateHandler(MeshSwarmServer sender, MeshTcpTunnel tunnel);
        public delegate void OnAdminCommandHandler(MeshSwarmServer sender, string cmd);
        public delegate void OnErrorCodeHandler(MeshSwarmServer sender, MeshErrorCodes code, int extra);
        public delegate void MessageHandler(MeshSwarmServer sender, MeshMessage message);
        public delegate void StunResponseHandler(MeshSwarmServer sender, MeshSwarmServer.NodeSummaryInfo node, int change);
        public delegate void WMIResponseHandler(MeshSwarmServer sender, MeshSwarmServer.NodeSummaryInfo node, int requestid, int resultcode, MeshSwarmServer.WmiData data);
        public delegate void WifiInfoHandler(MeshSwarmServer sender, int requestid, MeshSwarmServer.WifiInfoRequestType requesttype, object data);
    }
}
