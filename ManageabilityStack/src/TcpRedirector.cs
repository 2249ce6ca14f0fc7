using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ManageabilityStack
{
    /// <summary>
    /// Forwards TCP ports of this computer through the serial link: each mapping listens on a
    /// local port; a connection there asks the agent on the managed computer to connect to the
    /// mapping's host and port (a TCPC block: the connection's number, 32 bits, the port, 16
    /// bits, and the host), then the bytes go both ways in TCPD blocks (the number, then the
    /// bytes) until either side closes (TCPX, the number). The agent answers TCPC with the
    /// number and a status byte, 0 when connected. Mappings as text: "localport:host:port",
    /// separated by commas.
    /// </summary>
    public class TcpRedirector : IDisposable
    {
        public class Mapping
        {
            public int LocalPort, Port;
            public string Host;
            internal TcpListener Listener;
            public override string ToString() { return LocalPort + ":" + Host + ":" + Port; }
        }

        public List<Mapping> redirectorList = new List<Mapping>();
        private SerialHighDriver serial;
        private Dictionary<int, TcpClient> connections = new Dictionary<int, TcpClient>();
        private int nextId = 1;
        private long sent, received; // bytes to and from the managed computer

        public TcpRedirector(SerialHighDriver serial, string mappings)
        {
            this.serial = serial;
            serial.ProcessDataBlockEvent += Block;
            foreach (string m in (mappings ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] p = m.Split(':');
                AddMapping(int.Parse(p[0]), p[1], int.Parse(p[2]));
            }
        }

        public Mapping AddMapping(int localPort, string host, int port)
        {
            Mapping mapping = new Mapping { LocalPort = localPort, Host = host, Port = port, Listener = new TcpListener(IPAddress.Loopback, localPort) };
            mapping.Listener.Start();
            lock (redirectorList) redirectorList.Add(mapping);
            new Thread(delegate ()
            {
                while (true)
                {
                    TcpClient client;
                    try { client = mapping.Listener.AcceptTcpClient(); } catch (Exception) { return; }
                    int id;
                    lock (connections) connections[id = nextId++] = client;
                    serial.WriteDataBlock("TCPC", BitConverter.GetBytes(id).Concat(BitConverter.GetBytes((ushort)mapping.Port)).Concat(Encoding.UTF8.GetBytes(mapping.Host)).ToArray());
                }
            }) { IsBackground = true }.Start();
            return mapping;
        }

        public void RemoveMapping(Mapping mapping)
        {
            mapping.Listener.Stop();
            lock (redirectorList) redirectorList.Remove(mapping);
        }

        public string GetMappingString() { lock (redirectorList) return string.Join(",", redirectorList); }

        // The open connections, and the bytes sent to and received from the managed computer.
        public void GetStats(out int connections, out int sent, out int received)
        {
            lock (this.connections) connections = this.connections.Count;
            sent = (int)Interlocked.Read(ref this.sent);
            received = (int)Interlocked.Read(ref this.received);
        }

        private void Block(SerialHighDriver sender, string name, byte[] data)
        {
            if (!name.StartsWith("TCP") || data.Length < 4) return;
            int id = BitConverter.ToInt32(data, 0);
            TcpClient client;
            lock (connections) if (!connections.TryGetValue(id, out client)) return;
            if (name == "TCPC" && data.Length > 4 && data[4] == 0) new Thread(delegate () { Forward(id, client); }) { IsBackground = true }.Start();
            else if (name == "TCPD") { Interlocked.Add(ref received, data.Length - 4); try { client.GetStream().Write(data, 4, data.Length - 4); } catch (Exception) { Close(id, true); } }
            else Close(id, false);
        }

        // The local connection's bytes, to the agent.
        private void Forward(int id, TcpClient client)
        {
            byte[] buffer = new byte[4096];
            int n;
            try { while ((n = client.GetStream().Read(buffer, 0, buffer.Length)) > 0) { Interlocked.Add(ref sent, n); serial.WriteDataBlock("TCPD", BitConverter.GetBytes(id).Concat(buffer.Take(n)).ToArray()); } }
            catch (Exception) { }
            Close(id, true);
        }

        private void Close(int id, bool tellAgent)
        {
            TcpClient client;
            lock (connections) { if (!connections.TryGetValue(id, out client)) return; connections.Remove(id); }
            client.Close();
            if (tellAgent) serial.WriteDataBlock("TCPX", BitConverter.GetBytes(id));
        }

        public void Dispose()
        {
            serial.ProcessDataBlockEvent -= Block;
            lock (redirectorList) foreach (Mapping m in redirectorList) m.Listener.Stop();
            lock (connections) { foreach (TcpClient c in connections.Values) c.Close(); connections.Clear(); }
        }
    }
}
