/*
 * Runs a loopback TCP proxy that lets a local client reach a device's KVM redirection port without
 * handling its login itself. Start opens the listener, and each accepted connection gets an
 * outbound connection to the device, optionally wrapped in TLS. A binary handshake follows in
 * which the proxy answers the device's authentication challenge with the AmtSystem's username and
 * password. After the device's result message, two asynchronous read loops copy bytes each way
 * until either side ends. Per-connection state travels as object arrays in the async state; the
 * listener, port and nonce counter are shared by all connections.
 */
using System.Text;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace ManageabilityStack
{
    /// <summary>
    /// One instance serves any number of simultaneous connections through a single listener; Start
    /// and Stop control only the listener, not connections already relaying.
    /// </summary>
    public class KvmRedirectionProxy
    {
        /// <summary>
        /// Supplies host name, TLS flag, override port and credentials; it is read again on every
        /// new connection, so changes apply to later connections.
        /// </summary>
        AmtSystem system = null;
        /// <summary>
        /// Null means stopped; Start and Stop both test this field to decide whether to act.
        /// </summary>
        TcpListener listener = null;
        /// <summary>
        /// Holds the port chosen by the system while running and 0 after Stop.
        /// </summary>
        public int localport = 0;

        public KvmRedirectionProxy(AmtSystem system)
        {
            this.system = system;
        }

        //
        // Start the KVM redirection proxy and return the local listening port.
        // The local port is assigned dynamically
        //
        public int Start()
        {
            // A second Start while running returns the existing port rather than opening another
            // listener.
            if (listener != null) { return localport; }
            // Setup a new listner on the local interface
            listener = new TcpListener(IPAddress.Loopback, 0);
            // Binding to port 0 lets the system choose a free port, which is read back from
            // LocalEndpoint once the listener has started.
            listener.Start();
            // Only one accept is pending at a time; AcceptTcpClientSink posts the next one after
            // each connection.
            listener.BeginAcceptTcpClient(AcceptTcpClientSink, null);
            localport = ((IPEndPoint)listener.LocalEndpoint).Port;
            return localport;
        }

        //
        // Stop the KVM redirection proxy
        //
        public void Stop()
        {
            if (listener == null) { return; }
            // Connections already being relayed keep running; only new connections stop being
            // accepted.
            listener.Stop();
            // A pending accept still completes after this, and AcceptTcpClientSink then fails on
            // the null listener and ends in its catch, where Stop returns at once.
            listener = null;
            localport = 0;
        }

        //
        // The device's certificate must chain to a trusted root and name the host; the chain is
        // built from the store, whatever order the device sends its certificates in.
        //
        private bool RemoteCertificateValidation(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // Accepts the device only when the platform's own checks report no name, chain or
            // availability error; any SslPolicyErrors flag fails the handshake and OnAuthenticated
            // closes both sockets.
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        private X509Certificate LocalCertificateSelection(object sender, string targetHost, X509CertificateCollection localCertificates, X509Certificate remoteCertificate, string[] acceptableIssuers)
        {
            // No client certificate is offered to the device.
            return null;
        }

        //
        // Shutdown a socket pair
        //
        void ShutdownClients(SslStream s1, TcpClient c1, TcpClient c2)
        {
            // Each step has its own try so a failure in one, such as s1 being null on a non-TLS
            // connection, does not skip closing the sockets; both relay loops may call this for
            // the same pair, and the repeats are absorbed the same way.
            try { s1.Close(); } catch (Exception) { }
            try { s1.Dispose(); } catch (Exception) { }
            if (c1.Client.Connected)
            {
                try { c1.Client.Disconnect(false); } catch (Exception) { }
            }
            try { c1.Client.Close(); } catch (Exception) { }
            try { c1.Close(); } catch (Exception) { }
            if (c2.Client.Connected)
            {
                try { c2.Client.Disconnect(false); } catch (Exception) { }
            }
            try { c2.Client.Close(); } catch (Exception) { }
            try { c2.Close(); } catch (Exception) { }
        }

        //
        // Callback on incoming connection to local interface
        //
        void AcceptTcpClientSink(IAsyncResult ar)
        {
            // Accept the incoming connection
            TcpClient client = null;
            // A failed accept, including one that completes after Stop has cleared the listener,
            // stops the proxy.
            try { client = listener.EndAcceptTcpClient(ar); } catch (Exception) { Stop(); }
            if (client != null)
            {
                // Connect to Intel AMT port 16994 or 16995 (TLS)
                if (system.RedirectionOverridePort != 0)
                {
                    TcpClient tclient = new TcpClient();
                    // With an override port the proxy always connects to localhost, but the TLS
                    // handshake below still names system.HostName as the target host.
                    tclient.BeginConnect("localhost", system.RedirectionOverridePort, AcceptTcpClientConnect, new object[] { client, tclient });
                }
                else
                {
                    TcpClient tclient = new TcpClient();
                    // The TLS flag chooses the device port, 16995 with TLS and 16994 without; it
                    // must match the later choice to wrap the stream in SslStream.
                    tclient.BeginConnect(system.HostName, (system.UseTls) ? 16995 : 16994, AcceptTcpClientConnect, new object[] { client, tclient });
                }
            }
            // The next accept is posted at once, without waiting for the outbound connect, so
            // several connections can be set up at the same time.
            try { listener.BeginAcceptTcpClient(AcceptTcpClientSink, null); } catch (Exception) { Stop(); }
        }

        //
        // Setup TLS AMT tunneling
        //
        void AcceptTcpClientConnect(IAsyncResult ar)
        {
            // The state array holds the accepted local client at index 0 and the outbound device
            // client at index 1.
            object[] state = (object[])ar.AsyncState;
            TcpClient client = (TcpClient)state[0];
            TcpClient tclient = (TcpClient)state[1];

            // End the AMT connect
            try { tclient.EndConnect(ar); } catch (Exception) { ShutdownClients(null, client, tclient); return; }

            // If the server supports TLS, setup a TLS stream
            if (system.UseTls == true)
            {
                // Setup SslStream
                SslStream stream = new SslStream(tclient.GetStream(), false, RemoteCertificateValidation, LocalCertificateSelection);
                // Offers TLS 1.0 to 1.2 with no revocation check; system.HostName is the name the
                // device certificate is matched against.
                stream.BeginAuthenticateAsClient(system.HostName, null, SslProtocols.Tls12 | SslProtocols.Tls11 | SslProtocols.Tls, false, OnAuthenticated, new object[] { client, tclient, stream });
            }
            else
            {
                // Without TLS the stream argument is null, and every later step writes through
                // tclient.GetStream() instead.
                StartAmtAuthentication(client, tclient, null);
            }
        }

        //
        // Called when TLS authentication completes
        //
        void OnAuthenticated(IAsyncResult ar)
        {
            object[] state = (object[])ar.AsyncState;
            TcpClient client = (TcpClient)state[0];
            TcpClient tclient = (TcpClient)state[1];
            SslStream stream = (SslStream)state[2];
            // A failed TLS handshake closes both the SslStream and the two sockets, and nothing is
            // sent to the device.
            try { stream.EndAuthenticateAsClient(ar); } catch (Exception) { ShutdownClients(stream, client, tclient); return; }

            // Start the authentication upgrade that AMT needs
            StartAmtAuthentication(client, tclient, stream);
        }

        //
        // Start the authentication upgrade to basic authentication as AMT needs.
        //
        void StartAmtAuthentication(TcpClient client, TcpClient tclient, SslStream stream)
        {
            // Authentication upgrade request
            byte[] upgradeRequest = { 0x10, 1, 0, 0, 0x4B, 0x56, 0x4D, 0x52 };
            // The upgrade request is written synchronously; only the reply is awaited
            // asynchronously, starting at buffer offset 0.
            try
            {
                // Send request and read response
                if (stream != null) { stream.Write(upgradeRequest, 0, upgradeRequest.Length); } else { tclient.GetStream().Write(upgradeRequest, 0, upgradeRequest.Length); }
                // One buffer per connection holds the handshake bytes received so far, and is kept
                // across reads until the relay starts.
                byte[] buffer = new byte[32000];
                if (stream != null) { stream.BeginRead(buffer, 0, buffer.Length, TClientAuthEndRead, new object[] { client, tclient, stream, buffer, 0 }); }
                else { tclient.GetStream().BeginRead(buffer, 0, buffer.Length, TClientAuthEndRead, new object[] { client, tclient, stream, buffer, 0 }); }
            }
            catch (Exception) { ShutdownClients(stream, tclient, client); }
        }

        //
        // Called when the first response from AMT arrives
        //
        void TClientAuthEndRead(IAsyncResult ar)
        {
            object[] state = (object[])ar.AsyncState;
            TcpClient client = (TcpClient)state[0];
            TcpClient tclient = (TcpClient)state[1];
            SslStream stream = (SslStream)state[2];
            byte[] buffer = (byte[])state[3];
            // readlen is the count of unprocessed bytes already in the buffer before this read;
            // new data was written right after them.
            int readlen = (int)state[4];
            int len = 0;
            
            // Get the amount of data we actually received
            try { if ((tclient != null) && (tclient.Connected)) { if (stream != null) { len = stream.EndRead(ar); } else { len = tclient.GetStream().EndRead(ar); } } } catch (Exception) { ShutdownClients(stream, client, tclient); return; }

            // Update offset
            readlen += len;
            
            // Process the incoming data.
            int dr = 0;
            bool startrelay = false;
            // A zero-length read means the device closed the connection, so the handshake is
            // abandoned.
            if (len > 0)
            {
                // ProcessData handles at most one message from the start of the buffer: it returns
                // the bytes used, 0 when the message is still incomplete, or -1 on failure.
                dr = ProcessData(client, tclient, stream, buffer, readlen, out startrelay);
                if (dr == -1) { ShutdownClients(stream, client, tclient); return; }
            }
            else { ShutdownClients(stream, client, tclient); return; }

            // If more data to process, move it.
            if (dr > 0)
            {
                // Bytes left after the handled message are moved to the front; for example readlen
                // 20 and dr 13 copies 7 bytes to offset 0 and leaves readlen 7, and the next
                // message in them is handled after the next read completes.
                if (dr == readlen) { readlen = 0; }
                else
                {
                    Array.Copy(buffer, dr, buffer, 0, readlen - dr);
                    readlen -= dr;
                }
            }
            
            // Bytes that arrived after the final handshake message already belong to the session,
            // so they go to the local client before the relay begins reading.
            if (startrelay)
            {
                // Forward any extra data out the enterprise port.
                try { if (readlen > 0) { client.GetStream().Write(buffer, 0, readlen); } }
                catch (Exception) { ShutdownClients(stream, client, tclient); return; }

                // Do a raw data relay
                StartTrafficRelay(client, tclient, stream);
            }
            else
            {
                // Get more data from Intel AMT
                try
                {
                    // The read resumes at offset readlen so a partial message is completed in
                    // place; the free space shrinks by readlen.
                    if (stream != null) { stream.BeginRead(buffer, readlen, buffer.Length - readlen, TClientAuthEndRead, new object[] { client, tclient, stream, buffer, readlen }); }
                    else { tclient.GetStream().BeginRead(buffer, readlen, buffer.Length - readlen, TClientAuthEndRead, new object[] { client, tclient, stream, buffer, readlen }); }
                }
                catch (Exception) { ShutdownClients(stream, client, tclient); }
            }
        }

        //
        // Process Intel AMT incoming data.
        //
        int ProcessData(TcpClient client, TcpClient tclient, SslStream stream, byte[] data, int len, out bool startrelay )
        {
            // Messages are told apart by their first byte; any type other than 0x11, 0x14 and 0x41
            // fails the connection.
            startrelay = false;

            // Switch on the request
            switch (data[0])
            {
                // The upgrade reply is 13 bytes long; when fewer have arrived, 0 is returned so
                // TClientAuthEndRead reads more.
                case 0x11:
                    {
                        // Upgrade response receied
                        if (len < 13) return 0;

                        // Client Deactivate Request to AMT (Send B)
                        byte[] request = { 0x13, 0, 0, 0, 0, 0, 0, 0, 0 };
                        try { if (stream != null) { stream.Write(request, 0, request.Length); } else { tclient.GetStream().Write(request, 0, request.Length); } } catch (Exception) { return -1; }

                        // Done
                        return 13;
                    }
                // Nine-byte header: byte 1 is the status, byte 4 the method and bytes 5 to 8 the
                // length of the data that follows, so the whole message is 9 plus that length.
                case 0x14:
                    {
                        // Authentication header
                        if (len < 9) return 0;

                        // Get the data length, and wait for all of the data
                        int datalen = BitConverter.ToInt32(data, 5);
                        // BitConverter reads the four bytes in the machine's byte order,
                        // little-endian on common hardware; a negative length fails the
                        // connection.
                        if (datalen < 0) return -1;
                        // For example datalen 3 needs at least 12 bytes; with 10, 0 is returned
                        // and more is read.
                        if (len - 9 < datalen) return 0;

                        // Failed authentication
                        if ((data[1] == 1) && (data[4] != 4) && (datalen == 0)) { Debug.WriteLine("Intel AMT: Sending failed, close TCP connection"); return -1; }

                        // Authentication required, produce response
                        if ((data[1] == 1) && (data[4] == 4) && (datalen > 0))
                        {
                            // Get and end of the data
                            int ptr = 9;
                            // Realm, nonce and qop are each stored as a one-byte length followed
                            // by that many UTF-8 bytes, read in that order from offset 9.
                            int len1 = data[ptr]; string newRealm = System.Text.Encoding.UTF8.GetString(data, ptr + 1, len1); ptr += (1 + len1);
                            len1 = data[ptr]; string newNonce = System.Text.Encoding.UTF8.GetString(data, ptr + 1, len1); ptr += (1 + len1);
                            len1 = data[ptr]; string newQop = System.Text.Encoding.UTF8.GetString(data, ptr + 1, len1); ptr += (1 + len1);
                            // The three strings must fill the data exactly; for example datalen 30
                            // needs ptr to end at 39.
                            if (ptr != (9 + datalen)) return -1; // Give up if the length does not match our data.

                            // Let's produce a response and send it back
                            byte[] username = Encoding.UTF8.GetBytes(system.Username);
                            byte[] uri = Encoding.UTF8.GetBytes("/RedirectionService");
                            string cnonce = getcnonce(10);
                            // computeDigest must run before getnc below, because it is the call
                            // that increments the shared counter; getnc(8) then returns the same
                            // value that was hashed.
                            string hashedDigest = computeDigest("POST", system.Username, system.Password, newRealm, newNonce, newQop, cnonce);
                            string nc = getnc(8);
                            // Eight fields follow, each with a one-byte length prefix, so the data
                            // length is the sum of the field lengths plus 8.
                            int loginlen = 0;
                            loginlen += username.Length;
                            loginlen += newRealm.Length;
                            loginlen += newNonce.Length;
                            loginlen += uri.Length;
                            loginlen += cnonce.Length;
                            loginlen += nc.Length;
                            loginlen += newQop.Length;
                            loginlen += hashedDigest.Length;
                            loginlen += 8;
                            BinaryWriter writer = new BinaryWriter(new MemoryStream());
                            writer.Write(new byte[] { 0x13, 0, 0, 0, 4 });
                            writer.Write(BitConverter.GetBytes(loginlen));
                            // Field order here is username, realm, nonce, uri, cnonce, nc, digest,
                            // qop; Convert.ToByte throws OverflowException for any field longer
                            // than 255.
                            writer.Write(Convert.ToByte(username.Length)); writer.Write(username, 0, username.Length);
                            writer.Write(Convert.ToByte(newRealm.Length)); writer.Write(Encoding.UTF8.GetBytes(newRealm));
                            writer.Write(Convert.ToByte(newNonce.Length)); writer.Write(Encoding.UTF8.GetBytes(newNonce));
                            writer.Write(Convert.ToByte(uri.Length)); writer.Write(uri, 0, uri.Length);
                            writer.Write(Convert.ToByte(cnonce.Length)); writer.Write(Encoding.UTF8.GetBytes(cnonce));
                            writer.Write(Convert.ToByte(nc.Length)); writer.Write(Encoding.UTF8.GetBytes(nc));
                            writer.Write(Convert.ToByte(hashedDigest.Length)); writer.Write(Encoding.UTF8.GetBytes(hashedDigest));
                            writer.Write(Convert.ToByte(newQop.Length)); writer.Write(Encoding.UTF8.GetBytes(newQop));
                            byte[] request = ((MemoryStream)writer.BaseStream).ToArray();
                            try { if (stream != null) { stream.Write(request, 0, request.Length); } else { tclient.GetStream().Write(request, 0, request.Length); } } catch (Exception) { return -1; }
                        }
                        else if ((data[1] == 0) && (datalen == 0)) // Authentication bypass case
                        {
                            // Client Deactivate Request to AMT (Send B)
                            byte[] request = { 0x40, 0, 0, 0, 0, 0, 0, 0 };
                            try { if (stream != null) { stream.Write(request, 0, request.Length); } else { tclient.GetStream().Write(request, 0, request.Length); } } catch (Exception) { return -1; }
                        }
                        else
                        {
                            // In this branch the data is a list of method bytes the device
                            // accepts.
                            byte[] data2 = new byte[datalen];
                            Buffer.BlockCopy(data, 9, data2, 0, datalen);

                            // Get a list of methods
                            bool basicSupported = false, digestSupported = false;
                            for (int i = 0; i < datalen; i++)
                            {
                                if (data2[i] == 1) basicSupported = true;
                                if (data2[i] == 4) digestSupported = true;
                            }

                            // Digest, method 4, is chosen over basic, method 1, when the device
                            // lists both.
                            if (digestSupported == true)
                            {
                                // Digest authentication required, send Start Method Request. Don't send username & password yet.
                                byte[] username = Encoding.UTF8.GetBytes(system.Username);
                                byte[] uri = Encoding.UTF8.GetBytes("/RedirectionService");
                                BinaryWriter writer = new BinaryWriter(new MemoryStream());
                                writer.Write(new byte[] { 0x13, 0, 0, 0, 4 });
                                // Same layout as the full digest reply, but realm, nonce, cnonce,
                                // nc, digest and qop are empty; their six zero length bytes plus
                                // the username and uri prefixes make the 8.
                                writer.Write(BitConverter.GetBytes((username.Length + uri.Length + 8)), 0, 4);
                                writer.Write(Convert.ToByte(username.Length)); writer.Write(username);
                                writer.Write(new byte[] { 0, 0 });
                                writer.Write(Convert.ToByte(uri.Length)); writer.Write(uri);
                                writer.Write(new byte[] { 0, 0, 0, 0 });
                                byte[] request = ((MemoryStream)writer.BaseStream).ToArray();
                                try { if (stream != null) { stream.Write(request, 0, request.Length); } else { tclient.GetStream().Write(request, 0, request.Length); } } catch (Exception) { return -1; }
                            }
                            else if (basicSupported == true)
                            {
                                // Basic authentication required, send Start Method Request
                                byte[] username = Encoding.UTF8.GetBytes(system.Username);
                                // Basic sends the password itself as a length-prefixed field; the
                                // (byte) casts keep only the low eight bits of each length.
                                byte[] password = Encoding.UTF8.GetBytes(system.Password);
                                MemoryStream writer = new MemoryStream();
                                writer.Write(new byte[] { 0x13, 0, 0, 0, 1 }, 0, 5);
                                // Two one-byte length prefixes, so for username length 5 and
                                // password length 8 the value is 15.
                                writer.Write(BitConverter.GetBytes(username.Length + password.Length + 2), 0, 4);
                                writer.WriteByte((byte)username.Length); writer.Write(username, 0, username.Length);
                                writer.WriteByte((byte)password.Length); writer.Write(password, 0, password.Length);
                                byte[] request = writer.ToArray();
                                try { if (stream != null) { stream.Write(request, 0, request.Length); } else { tclient.GetStream().Write(request, 0, request.Length); } } catch (Exception) { return -1; }
                            }
                            else
                            {
                                Debug.WriteLine("Intel AMT: Unsupported Authentication");
                                return -1;
                            }
                        }
                        // Every path that reaches here sent a reply, and the whole message, 9 plus
                        // datalen bytes, is reported as used.
                        return 9 + datalen;
                    }

                // The relay starts once 8 bytes of this message are present; their content is not
                // examined here.
                case 0x41:
                    {
                        // Result of authentication attempt
                        if (len < 8) return 0;

                        // Need to start relay traffic between the two ports
                        startrelay = true;
                        return 8;
                    }

                default:
                    {
                        Debug.WriteLine("Intel AMT: Bad connection data");
                        return -1;
                    }
            }
        }

        // Start traffic relay between the TCP/IP and TCP/IP TLS sockets.
        void StartTrafficRelay(TcpClient client, TcpClient tclient, SslStream stream)
        {
            // The two directions run as independent read loops with their own 32000-byte buffers,
            // so neither waits for the other.
            try
            {
                // Start a relay between the two sockets
                byte[] buffer1 = new byte[32000];
                client.GetStream().BeginRead(buffer1, 0, buffer1.Length, ClientEndRead, new object[] {client, tclient, stream, buffer1 });

                // Intel AMT to Client relay
                byte[] buffer2 = new byte[32000];
                if (stream != null) { stream.BeginRead(buffer2, 0, buffer2.Length, TClientEndRead, new object[] { client, tclient, stream, buffer2 }); }
                else { tclient.GetStream().BeginRead(buffer2, 0, buffer2.Length, TClientEndRead, new object[] { client, tclient, stream, buffer2 }); }
            }
            catch (Exception) { ShutdownClients(stream, client, tclient); }
        }

        // Called when we get data from the Intel AMT client app
        void ClientEndRead(IAsyncResult ar)
        {
            object[] state = (object[])ar.AsyncState;
            TcpClient client = (TcpClient)state[0];
            TcpClient tclient = (TcpClient)state[1];
            SslStream stream = (SslStream)state[2];
            byte[] buffer1 = (byte[])state[3];

            // Get the amount of data we actually received
            int len = 0;
            // A failed or disconnected read leaves len at 0, which ends both sockets below.
            try { if ((client != null) && (client.Connected)) len = client.GetStream().EndRead(ar); } catch (Exception) { }

            // Pass the data on
            if (len > 0)
            {
                try
                {
                    // Forward everything we got to Intel AMT
                    if (stream != null) { stream.Write(buffer1, 0, len); } else { tclient.GetStream().Write(buffer1, 0, len); }
                    // The same state array and buffer are reused for every read in this direction.
                    client.GetStream().BeginRead(buffer1, 0, buffer1.Length, ClientEndRead, state);
                }
                catch (Exception) { ShutdownClients(stream, client, tclient); }
            }
            else { ShutdownClients(stream, client, tclient); }
        }

        // Called when we get data from Intel AMT
        void TClientEndRead(IAsyncResult ar)
        {
            object[] state = (object[])ar.AsyncState;
            TcpClient client = (TcpClient)state[0];
            TcpClient tclient = (TcpClient)state[1];
            SslStream stream = (SslStream)state[2];
            byte[] buffer2 = (byte[])state[3];

            // Get the amount of data we actually received
            int len = 0;
            // As in ClientEndRead, any failure leaves len at 0 and both sides are closed.
            try { if ((tclient != null) && (tclient.Connected)) { if (stream != null) { len = stream.EndRead(ar); } else { len = tclient.GetStream().EndRead(ar); } } } catch (Exception) { }

            // Pass the data on
            if (len > 0)
            {
                try
                {
                    // Forward everything we got to the client app
                    client.GetStream().Write(buffer2, 0, len);
                    // Reading resumes from the same side the data came from, the SslStream when
                    // TLS is in use.
                    if (stream != null) { stream.BeginRead(buffer2, 0, buffer2.Length, TClientEndRead, state); } else { tclient.GetStream().BeginRead(buffer2, 0, buffer2.Length, TClientEndRead, state); }
                }
                catch (Exception ex) { Debug.WriteLine(ex.ToString()); ShutdownClients(stream, client, tclient); }
            }
            else { ShutdownClients(stream, client, tclient); }
        }

        // Generate a random text
        private String getcnonce(int length)
        {
            // Each random byte picks one of 16 hex characters by its remainder mod 16; since 256
            // divides evenly by 16, each character is equally likely, for example byte 171 gives
            // 11, 'b'.
            byte[] randomBytes = new byte[length];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create()) { rng.GetBytes(randomBytes); }
            char[] text = new char[length];
            char[] chars = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'a', 'b', 'c', 'd', 'e', 'f' };
            for (int i = 0; i < length; i++)
            {
                text[i] = chars[randomBytes[i] % chars.Length];
            }
            return new String(text);
        }

        // Generate and increment the nounce string
        int nonceCount = 0;
        private string getnc(int length, bool increment = false)
        {
            char[] ztring = new char[length];
            if (increment) { nonceCount++; }
            // The format "X08" gives uppercase hex padded to 8 digits, so a count of 1 becomes
            // "00000001".
            return nonceCount.ToString(String.Format("X0{0}", length));
        }

        private String computeDigest(string method, String amtUsername, String amtPassword, String realm, String nonce, String qop, String cnonce)
        {
            String uri = "/RedirectionService";
            // Combine the string
            String ha1_prestring = amtUsername + ":" + realm + ":" + amtPassword;
            // HA1 is the MD5 of user:realm:password and HA2 the MD5 of method:uri; the response
            // hashes HA1:nonce:nc:cnonce:qop:HA2, each part in lowercase hex.
            String HA1 = getMD5HexHash(ha1_prestring).ToLower();
            // This is the only call that increments the counter, so each digest gets the next
            // count.
            String nc = getnc(8, true);
            String ha2_prestring = method + ":" + uri;
            String HA2 = getMD5HexHash(ha2_prestring).ToLower();
            String digest_prestring = HA1 + ":" + nonce + ":" + nc + ":" + cnonce + ":" + qop + ":" + HA2;
            String digest_String = getMD5HexHash(digest_prestring);
            return digest_String.ToLower();
        }

        /// <summary>
        /// Generates the MD5 hash of the input string
        /// </summary>
        private String getMD5HexHash(String input)
        {
            MD5 md5 = System.Security.Cryptography.MD5.Create();
            // Encoding.Default is the system code page on .NET Framework and UTF-8 on newer
            // runtimes, so non-ASCII credentials hash differently between them.
            return Utils.BytesToHex(md5.ComputeHash(Encoding.Default.GetBytes(input)));
        }


    }




}
