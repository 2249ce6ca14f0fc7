// Stand-in for a management firmware: its redirection port (16994). A session opens with
// StartRedirectionSession (0x10, the session type in bytes 4-7) and its reply (0x11, 13 bytes,
// byte 1 the status), then authenticates with AuthenticateSession (0x13; byte 4 the method: 0
// asks for the methods, 1 basic with user name and password, 4 digest; bytes 5-8 the length of
// what follows, fields of a length byte and text) answered by 0x14 (byte 1: 0 done, 1 refused
// or, under digest, the challenge of realm, nonce and qop). A remote desktop (KVMR) session then
// asks for its channel (0x40, 8 bytes) and, answered 0x41, goes on as the bytes of a VNC
// session, handed on to the VNC server at VncPort on this computer. A serial-over-LAN (SOL)
// session goes on at once as the bytes of the managed computer's serial console. An IDE-R
// session gives the computer a floppy and a CD that it reads through the console
// (stubs/Redirector/redirector.c tells the exchange). Only while the redirection listener is
// enabled, and each kind only while its interface is.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace AmtDeviceStandIn
{
    public class RedirectionPort
    {
        public int VncPort = 5900;
        private AmtDevice device;
        private TcpListener listener;

        private CimInstance kvm;
        private IderSession ider; // the open IDE-R session
        public long IderBytesRead; // read from redirected drives since the start

        // The remote desktop is enabled (EnabledState 2) or disabled (3); its settings for the standard VNC port are kept, not served.
        public RedirectionPort(AmtDevice device)
        {
            this.device = device;
            kvm = device.WsMan.Add("CIM_KVMRedirectionSAP").Set("EnabledState", 2);
            device.WsMan.Add("IPS_KVMRedirectionSettingData").Set("Is5900PortEnabled", false).Set("RFBPassword", "");
            device.WsMan.AddMethod("CIM_KVMRedirectionSAP", "RequestStateChange", delegate (CimInstance input, CimInstance output)
            {
                string state = input["RequestedState", 0];
                if (state != "2" && state != "3") return 1;
                kvm.Set("EnabledState", state);
                return 0;
            });
        }

        public void Start(int port)
        {
            listener = AmtDevice.Listen(port, client => { try { using (client) Session(client.GetStream()); } catch (Exception) { } });
        }

        public void Stop() { if (listener != null) listener.Stop(); }

        private void Session(NetworkStream stream)
        {
            byte[] start = Read(stream, 8);
            string type = Encoding.ASCII.GetString(start, 4, 4);
            bool listening = device.WsMan.Instances("AMT_RedirectionService")[0]["ListenerEnabled", 0] == "true";
            bool known = start[0] == 0x10 && listening && ((type == "KVMR" && kvm["EnabledState", 0] == "2") || (type == "SOL " && device.Security.SerialOverLAN) || (type == "IDER" && device.Security.IdeRedirection));
            stream.Write(new byte[] { 0x11, (byte)(known ? 0 : 1), 0, 0, start[4], start[5], start[6], start[7], 0, 0, 0, 0, 0 }, 0, 13);
            if (!known || !Authenticate(stream)) return;
            if (type == "SOL ") { Console(stream); return; }
            if (type == "IDER") { Ider(stream); return; }
            if (Read(stream, 8)[0] != 0x40) return;
            stream.Write(new byte[] { 0x41, 0, 0, 0, 0, 0, 0, 0 }, 0, 8);
            using (TcpClient vnc = new TcpClient("127.0.0.1", VncPort))
            {
                NetworkStream screen = vnc.GetStream();
                Thread back = new Thread(delegate () { try { screen.CopyTo(stream); } catch (Exception) { } stream.Close(); }) { IsBackground = true };
                back.Start();
                try { stream.CopyTo(screen); } catch (Exception) { }
                vnc.Close();
                back.Join();
            }
        }

        private class IderSession
        {
            public NetworkStream Stream;
            public bool Enabled, OnReset;
            public BlockingCollection<byte[]> Replies = new BlockingCollection<byte[]>();
            public void Enable() { Enabled = true; lock (Stream) Stream.Write(new byte[] { 0x44, 1 }, 0, 2); }
        }

        // The console's start message names when the drives are enabled (3: at the next reset)
        // and which it gives; the replies to the computer's reads are read here.
        private void Ider(NetworkStream stream)
        {
            byte[] start = Read(stream, 4);
            IderSession session = new IderSession { Stream = stream, OnReset = start[1] == 3 };
            ider = session;
            if (!session.OnReset) session.Enable();
            try { while (true) { byte[] header = Read(stream, 8); session.Replies.Add(header.Concat(Read(stream, BitConverter.ToInt32(header, 4))).ToArray()); } }
            catch (Exception) { }
            finally { session.Replies.CompleteAdding(); if (ider == session) ider = null; }
        }

        // Booting from a redirected drive reads its boot record: a floppy's first sector, which
        // ends 55 AA, or a CD's volume descriptor (sector 16), "CD001" and the volume's name.
        // Answers what the computer booted from, or null.
        public string Boot(bool cd)
        {
            IderSession session = ider;
            string booted = null;
            byte[] reply = null;
            if (session != null)
            {
                if (!session.Enabled) session.Enable();
                lock (session.Stream) session.Stream.Write(new byte[] { 0x50, (byte)(cd ? 1 : 0), 1, 0 }.Concat(BitConverter.GetBytes(cd ? 16 : 0)).ToArray(), 0, 8);
                session.Replies.TryTake(out reply, 10000);
            }
            if (reply != null && reply[1] == 0)
            {
                Interlocked.Add(ref IderBytesRead, reply.Length - 8);
                if (cd && reply.Length >= 8 + 72 && Encoding.ASCII.GetString(reply, 9, 5) == "CD001") booted = "the redirected CD, volume " + Encoding.ASCII.GetString(reply, 48, 32).Trim();
                if (!cd && reply.Length == 8 + 512 && reply[518] == 0x55 && reply[519] == 0xAA) booted = "the redirected floppy";
            }
            System.Console.WriteLine(booted != null ? "The computer booted from " + booted : "No bootable redirected " + (cd ? "CD" : "floppy"));
            return booted;
        }

        // The managed computer's serial console: a prompt, and each line typed is echoed back. Its
        // agent answers the data blocks that the console sends in the same link (0x01, the name's
        // length in 16 bits and name, the data's length in 32 bits and data): diagnostics and TCP
        // forwarding.
        private void Console(NetworkStream stream)
        {
            Dictionary<int, TcpClient> connections = new Dictionary<int, TcpClient>();
            Action<byte[]> send = b => { lock (stream) stream.Write(b, 0, b.Length); };
            send(Encoding.ASCII.GetBytes("\r\nSerial console of the managed computer\r\n> "));
            try
            {
                for (int c; (c = stream.ReadByte()) != -1;)
                {
                    if (c == 0x01)
                    {
                        string name = Encoding.UTF8.GetString(Read(stream, BitConverter.ToUInt16(Read(stream, 2), 0)));
                        byte[] data = Read(stream, BitConverter.ToInt32(Read(stream, 4), 0));
                        // CONS: "refresh" draws the console again, "exit" logs out and ends the session.
                        if (name == "CONS" && Encoding.UTF8.GetString(data) == "exit") { send(Encoding.ASCII.GetBytes("\r\nlogout\r\n")); return; }
                        if (name == "CONS") { send(Encoding.ASCII.GetBytes("\u001b[2J\u001b[1;1H> ")); continue; }
                        byte[] block = name.StartsWith("TCP") ? Tcp(name, data, connections, send) : Agent(name, data);
                        if (block != null) send(block);
                        continue;
                    }
                    send((c == '\r') ? Encoding.ASCII.GetBytes("\r\n> ") : new[] { (byte)c });
                }
            }
            finally { lock (connections) foreach (TcpClient t in connections.Values) t.Close(); }
        }

        // The agent's TCP forwarding: TCPC (the connection's number, the port, the host) connects
        // from the managed computer and is answered with the number and 0 or 1 (refused); TCPD
        // (the number, bytes) carries bytes both ways; TCPX (the number) closes.
        private byte[] Tcp(string name, byte[] data, Dictionary<int, TcpClient> connections, Action<byte[]> send)
        {
            int id = BitConverter.ToInt32(data, 0);
            TcpClient target;
            lock (connections) connections.TryGetValue(id, out target);
            if (name == "TCPC")
            {
                try { target = new TcpClient(Encoding.UTF8.GetString(data, 6, data.Length - 6), BitConverter.ToUInt16(data, 4)); }
                catch (SocketException) { return Block("TCPC", BitConverter.GetBytes(id).Concat(new byte[] { 1 }).ToArray()); }
                lock (connections) connections[id] = target;
                new Thread(delegate ()
                {
                    byte[] buffer = new byte[4096];
                    int n;
                    try { while ((n = target.GetStream().Read(buffer, 0, buffer.Length)) > 0) send(Block("TCPD", BitConverter.GetBytes(id).Concat(buffer.Take(n)).ToArray())); } catch (Exception) { }
                    bool open;
                    lock (connections) open = connections.Remove(id);
                    if (open) try { send(Block("TCPX", BitConverter.GetBytes(id))); } catch (Exception) { }
                }) { IsBackground = true }.Start();
                return Block("TCPC", BitConverter.GetBytes(id).Concat(new byte[] { 0 }).ToArray());
            }
            if (target == null) return null;
            if (name == "TCPD") { try { target.GetStream().Write(data, 4, data.Length - 4); } catch (Exception) { } }
            else { lock (connections) connections.Remove(id); target.Close(); }
            return null;
        }

        // The agent's providers and their queries, each answered from the computer's inventory.
        static readonly Dictionary<string, string> Queries = new Dictionary<string, string> { { "GetBios", "CIM_BIOSElement" }, { "GetProcessors", "CIM_Processor" }, { "GetMemory", "CIM_PhysicalMemory" }, { "GetDisks", "CIM_MediaAccessDevice" } };

        // PING is answered PING, INFO with the features, PROC with the processes (number, name and
        // memory, tab-separated, a line each), DIAG (a query: its sequence number,
        // provider, method and parameters) with a response: the sequence number, HRESULT, a list
        // of strings and the result as the XML of management data.
        private byte[] Agent(string name, byte[] data)
        {
            if (name == "PING") return Block("PING", new byte[0]);
            if (name == "INFO") return Block("INFO", Encoding.UTF8.GetBytes("DIAG,PROC,TCP,EXEC,DEVM,FILE,CONS"));
            // EXEC: an operating system command (sleep, shutdown, restart, logoff), answered with what it did.
            if (name == "EXEC")
            {
                string command = Encoding.UTF8.GetString(data), done = "unknown command: " + command;
                if (command == "sleep") { device.PowerState = 3; done = "sleeping"; }
                if (command == "shutdown") { device.PowerState = 5; done = "shut down"; }
                if (command == "restart") { device.PowerState = 0; done = "restarted"; }
                if (command == "logoff") done = "logged off";
                return Block("EXEC", Encoding.UTF8.GetBytes(done));
            }
            // DEVM: the computer's devices, a line each: the class and its description.
            if (name == "DEVM") return Block("DEVM", Encoding.UTF8.GetBytes(string.Concat(Queries.Values.SelectMany(c => device.WsMan.Instances(c).Select(i => c + "\t" + string.Join(" ", i.Where(p => p.Key != "InstanceID").Select(p => p.Value.FirstOrDefault())) + "\n")))));
            // FILE: a folder of the computer's (this computer's), a line each: the name and the size, or <DIR>.
            if (name == "FILE")
            {
                string text;
                try { text = string.Concat(new DirectoryInfo(Encoding.UTF8.GetString(data)).GetFileSystemInfos().Select(f => f.Name + "\t" + ((f is FileInfo) ? ((FileInfo)f).Length.ToString() : "<DIR>") + "\n")); }
                catch (Exception e) { text = e.Message; }
                return Block("FILE", Encoding.UTF8.GetBytes(text));
            }
            // The processes of this computer, which the managed computer is here.
            if (name == "PROC") return Block("PROC", Encoding.UTF8.GetBytes(string.Concat(System.Diagnostics.Process.GetProcesses().Select(p => p.Id + "\t" + p.ProcessName + "\t" + p.WorkingSet64 + "\n"))));
            if (name != "DIAG") return null;
            BinaryReader r = new BinaryReader(new MemoryStream(data));
            ushort sequence = r.ReadUInt16();
            string provider = r.ReadString(), method = r.ReadString();
            string[] strings = null;
            string xml = "", cimClass;
            int hresult = 0;
            if (provider == "DiagnosticAgent" && method == "GetNames") strings = new[] { "Hardware" };
            else if (provider == "Hardware" && method == "GetQueries") strings = Queries.Keys.ToArray();
            else if (provider == "Hardware" && Queries.TryGetValue(method, out cimClass))
                xml = new XElement("ManagementData", new XElement("Query", new XAttribute("QueryDetail", provider + " " + method),
                    device.WsMan.Instances(cimClass).Select(i => new XElement("Row", i.Select(p => new XElement("Property", new XAttribute("Name", p.Key), p.Value.FirstOrDefault())))))).ToString();
            else hresult = unchecked((int)0x80004001); // not implemented
            MemoryStream response = new MemoryStream();
            BinaryWriter w = new BinaryWriter(response);
            w.Write(sequence); w.Write(hresult); w.Write((strings == null) ? -1 : strings.Length);
            foreach (string s in strings ?? new string[0]) w.Write(s);
            w.Write(xml);
            return Block("DIAG", response.ToArray());
        }

        private static byte[] Block(string name, byte[] data)
        {
            byte[] n = Encoding.UTF8.GetBytes(name);
            return new byte[] { 0x01 }.Concat(BitConverter.GetBytes((ushort)n.Length)).Concat(n).Concat(BitConverter.GetBytes(data.Length)).Concat(data).ToArray();
        }

        private bool Authenticate(NetworkStream stream)
        {
            string nonce = Guid.NewGuid().ToString("N"), realm = "Digest:AMT";
            while (true)
            {
                byte[] header = Read(stream, 9);
                if (header[0] != 0x13) return false;
                List<string> f = Fields(Read(stream, BitConverter.ToInt32(header, 5)));
                bool ok = false;
                switch (header[4])
                {
                    case 0: Reply(stream, 0, 0, new byte[] { 1, 4 }); continue;
                    case 1: ok = f.Count == 2 && f[0] == device.User && f[1] == device.Password; break;
                    case 4:
                        // The first digest request names only the user and the URI: it is answered with the challenge.
                        if (f.Count == 8 && f[1] == "" && f[2] == "") { Reply(stream, 1, 4, Field(realm).Concat(Field(nonce)).Concat(Field("auth")).ToArray()); continue; }
                        ok = f.Count == 8 && f[0] == device.User && f[1] == realm && f[2] == nonce && f[6] == Md5(Md5(f[0] + ":" + realm + ":" + device.Password) + ":" + nonce + ":" + f[5] + ":" + f[4] + ":" + f[7] + ":" + Md5("POST:" + f[3]));
                        break;
                }
                Reply(stream, (byte)(ok ? 0 : 1), 0, new byte[0]);
                return ok;
            }
        }

        private static void Reply(Stream stream, byte status, byte method, byte[] data)
        {
            byte[] reply = new byte[] { 0x14, status, 0, 0, method }.Concat(BitConverter.GetBytes(data.Length)).Concat(data).ToArray();
            stream.Write(reply, 0, reply.Length);
        }

        private static List<string> Fields(byte[] data)
        {
            List<string> f = new List<string>();
            for (int i = 0; i < data.Length; i += 1 + data[i]) f.Add(Encoding.UTF8.GetString(data, i + 1, data[i]));
            return f;
        }

        private static byte[] Field(string text) { byte[] b = Encoding.UTF8.GetBytes(text); return new[] { (byte)b.Length }.Concat(b).ToArray(); }

        private static string Md5(string text) { using (MD5 md5 = MD5.Create()) return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "").ToLowerInvariant(); }

        private static byte[] Read(Stream stream, int length)
        {
            byte[] b = new byte[length];
            for (int n = 0, r; n < length; n += r) if ((r = stream.Read(b, n, length - n)) == 0) throw new EndOfStreamException();
            return b;
        }
    }
}
