// Stand-in for a management firmware: its wired network interface, held as its
// AMT_EthernetPortSettings instance and read by SOAP too, and its domain name.
using System.Net;
using ManageabilityStack;

namespace AmtDeviceStandIn
{
    public class NetworkHandler
    {
        private WsManService wsman;
        private CimInstance port;
        public string DomainName = "lab.example";
        static readonly string[] Addresses = { "IPAddress", "SubnetMask", "DefaultGateway", "PrimaryDNS", "SecondaryDNS" };

        public NetworkHandler(WsManService wsman)
        {
            this.wsman = wsman;
            port = wsman.Add("AMT_EthernetPortSettings").Set("MACAddress", "00-1A-2B-3C-4D-5E").Set("DHCPEnabled", false).Set("SharedStaticIp", false)
                .Set("IPAddress", "192.168.10.20").Set("SubnetMask", "255.255.255.0").Set("DefaultGateway", "192.168.10.1").Set("PrimaryDNS", "192.168.10.1").Set("SecondaryDNS", "192.168.10.2");
        }

        // First number in the high byte.
        static uint Number(string address)
        {
            if (address == null) return 0;
            byte[] b = IPAddress.Parse(address).GetAddressBytes();
            return (uint)(b[0] << 24 | b[1] << 16 | b[2] << 8 | b[3]);
        }

        static string Text(uint address) { return new IPAddress(new byte[] { (byte)(address >> 24), (byte)(address >> 16), (byte)(address >> 8), (byte)address }).ToString(); }

        private T Read<T>() where T : IPv4ParametersType, new()
        {
            return new T { LocalAddress = Number(port[Addresses[0], 0]), SubnetMask = Number(port[Addresses[1], 0]), DefaultGatewayAddress = Number(port[Addresses[2], 0]), PrimaryDnsAddress = Number(port[Addresses[3], 0]), SecondaryDnsAddress = Number(port[Addresses[4], 0]) };
        }

        // Null parameters switch to DHCP, which leaves no static address.
        private void Write(IPv4ParametersType p)
        {
            lock (wsman)
            {
                port.Set("DHCPEnabled", p == null);
                if (p == null) foreach (string a in Addresses) port.Remove(a);
                else
                {
                    uint[] v = { p.LocalAddress, p.SubnetMask, p.DefaultGatewayAddress, p.PrimaryDnsAddress, p.SecondaryDnsAddress };
                    for (int i = 0; i < v.Length; i++) port.Set(Addresses[i], Text(v[i]));
                }
            }
        }

        private bool Dhcp { get { return port["DHCPEnabled", 0] == "true"; } }

        public uint GetDomainName(out string DomainName) { DomainName = this.DomainName; return 0; }

        public uint GetTcpIpParameters(out uint DhcpMode, out StaticIPv4ParametersType StaticIPv4Parameters)
        {
            lock (wsman)
            {
                DhcpMode = Dhcp ? 2u : 1u;
                StaticIPv4Parameters = Read<StaticIPv4ParametersType>();
                StaticIPv4Parameters.DomainName = this.DomainName;
            }
            return 0;
        }

        public uint SetTcpIpParameters(uint DhcpMode, StaticIPv4ParametersType StaticIPv4Parameters)
        {
            if (DhcpMode != 2 && StaticIPv4Parameters == null) return 1;
            Write(DhcpMode == 2 ? null : StaticIPv4Parameters);
            if (DhcpMode != 2 && StaticIPv4Parameters.DomainName != null) this.DomainName = StaticIPv4Parameters.DomainName;
            return 0;
        }

        // One interface: handle 0, the wired one.
        public uint GetInterfaceSettings(uint InterfaceHandle, out InterfaceDescriptorGetType InterfaceDescriptor)
        {
            InterfaceDescriptor = null;
            if (InterfaceHandle != 0) return 1;
            lock (wsman) InterfaceDescriptor = new InterfaceDescriptorGetType { HardwareAddressDescription = "Wired", MACAddress = port["MACAddress", 0], DhcpEnabled = Dhcp, InterfaceMode = (port["SharedStaticIp", 0] == "true") ? InterfaceModeType.SHARED_MAC_ADDRESS : InterfaceModeType.SEPARATE_MAC_ADDRESS, IPv4Parameters = Read<IPv4ParametersType>() };
            return 0;
        }

        public uint SetInterfaceSettings(uint InterfaceHandle, InterfaceDescriptorSetType InterfaceDescriptor)
        {
            if (InterfaceHandle != 0) return 1;
            Write(InterfaceDescriptor.IPv4Parameters);
            return 0;
        }
    }
}
