using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;

namespace ManageabilityStack
{
    /// <summary>
    /// Finds management firmware on the network: every address of the IPv4 subnets of this
    /// computer's adapters (or of the DiscoveryRange setting) is asked for its web page on the
    /// given port, a few at a time. Firmware names itself in the answer's Server header, which
    /// is the computer's Info. Events: Progress once at the start, Discovery for each address
    /// tried, New for each computer found, Done at the end (also after Stop).
    /// </summary>
    public class AmtDiscovery2
    {
        public enum AmtDiscoveryEvent { Progress, Discovery, New, Done }

        public class AmtDiscoveredComputer
        {
            public string Hostname;
            public string Info;
            public bool UseTls;
        }

        public delegate void AmtDiscoveryEventHandler(AmtDiscovery2 sender, IPEndPoint ep, AmtDiscoveryEvent e, AmtDiscoveredComputer computer);
        public event AmtDiscoveryEventHandler OnDiscoveryEvent;

        const int Workers = 32;
        const string FirmwareServer = "Active Management Technology";

        public bool IsRunning { get; private set; }
        private volatile bool stopping;

        // The number of addresses to try; -1 when no adapter has an IPv4 subnet.
        public long CalcNoOfMachines()
        {
            int count = Addresses().Count;
            return (count == 0) ? -1 : count;
        }

        private static List<IPAddress> Addresses()
        {
            List<IPAddress> list = new List<IPAddress>();
            // The program's config (appSettings DiscoveryRange) comes first.
            string range = System.Configuration.ConfigurationManager.AppSettings["DiscoveryRange"] ?? Properties.Settings.Default.DiscoveryRange;
            if (!string.IsNullOrEmpty(range))
            {
                string[] r = range.Split('/');
                AddSubnet(list, IPAddress.Parse(r[0]), (r.Length > 1) ? int.Parse(r[1]) : 32);
                return list;
            }
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (adapter.OperationalStatus != OperationalStatus.Up || adapter.NetworkInterfaceType == NetworkInterfaceType.Loopback) continue;
                foreach (UnicastIPAddressInformation a in adapter.GetIPProperties().UnicastAddresses)
                {
                    if (a.Address.AddressFamily != AddressFamily.InterNetwork || a.IPv4Mask == null) continue;
                    byte[] mask = a.IPv4Mask.GetAddressBytes();
                    int prefix = 0;
                    foreach (byte b in mask) for (int bit = 7; bit >= 0; bit--) if ((b >> bit & 1) != 0) prefix++;
                    AddSubnet(list, a.Address, prefix);
                }
            }
            return list;
        }

        // The hosts of the subnet: all its addresses but the network and broadcast ones, where it has more than two.
        private static void AddSubnet(List<IPAddress> list, IPAddress address, int prefix)
        {
            byte[] b = address.GetAddressBytes();
            long a = (long)b[0] << 24 | (long)b[1] << 16 | (long)b[2] << 8 | b[3], size = 1L << (32 - prefix);
            long first = a & ~(size - 1), last = first + size - 1;
            if (size > 2) { first++; last--; }
            for (long i = first; i <= last; i++) list.Add(new IPAddress(new byte[] { (byte)(i >> 24), (byte)(i >> 16), (byte)(i >> 8), (byte)i }));
        }

        // Tries every address on the port; returns once all are tried or Stop was called.
        public void Start(int port)
        {
            IsRunning = true;
            stopping = false;
            Queue<IPAddress> queue = new Queue<IPAddress>(Addresses());
            Raise(null, AmtDiscoveryEvent.Progress, null);
            List<Thread> workers = new List<Thread>();
            for (int i = 0; i < Workers; i++)
            {
                Thread worker = new Thread(delegate ()
                {
                    while (!stopping)
                    {
                        IPAddress address;
                        lock (queue) { if (queue.Count == 0) return; address = queue.Dequeue(); }
                        Probe(new IPEndPoint(address, port));
                    }
                }) { IsBackground = true };
                workers.Add(worker);
                worker.Start();
            }
            foreach (Thread worker in workers) worker.Join();
            IsRunning = false;
            Raise(null, AmtDiscoveryEvent.Done, null);
        }

        public void Stop() { stopping = true; }

        private void Probe(IPEndPoint ep)
        {
            bool tls = ep.Port == 16993;
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create((tls ? "https://" : "http://") + ep + "/");
            request.Timeout = 3000;
            string server = null;
            try { using (WebResponse response = request.GetResponse()) server = response.Headers["Server"]; }
            catch (WebException e) { if (e.Response != null) server = e.Response.Headers["Server"]; }
            if (!stopping) Raise(ep, AmtDiscoveryEvent.Discovery, null);
            if (stopping || server == null || !server.Contains(FirmwareServer)) return;
            string name;
            try { name = Dns.GetHostEntry(ep.Address).HostName; } catch (SocketException) { name = ep.Address.ToString(); }
            Raise(ep, AmtDiscoveryEvent.New, new AmtDiscoveredComputer { Hostname = name, Info = server, UseTls = tls });
        }

        private void Raise(IPEndPoint ep, AmtDiscoveryEvent e, AmtDiscoveredComputer computer)
        {
            AmtDiscoveryEventHandler handler = OnDiscoveryEvent;
            if (handler != null) handler(this, ep, e, computer);
        }
    }
}
