// Stand-in for the generated SOAP client proxy of the management firmware's system defense
// (circuit breaker) service and its data types: the calls and members that ManageabilityStack
// and the program use (stubs/AmtDevice answers them). A filter matches one kind of packet
// (CircuitBreakerPacketType.Item); a policy applies its filters, anti-spoofing and the default
// receive and transmit filters to a hardware interface once it is enabled there.
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace ManageabilityStack
{
    public class CircuitBreakerAntiSpoofingFilterType { public bool ActionEventOnMatch, ActionCount; }
    public class CircuitBreakerDefaultFilterType : CircuitBreakerAntiSpoofingFilterType { public bool ActionDrop; }

    public class CircuitBreakerPolicyType
    {
        public string PolicyName;
        public uint PolicyPrecedence;
        public CircuitBreakerAntiSpoofingFilterType AntiSpoofingFilter;
        public uint[] FilterCreationHandles;
        public CircuitBreakerDefaultFilterType DefaultTXFilter, DefaultRXFilter;
    }

    public class CircuitBreakerPolicyInfoType { public CircuitBreakerPolicyType Policy; public uint PolicyCreationHandle; }

    public class CircuitBreakerFilterType
    {
        public string FilterName;
        public ushort FilterDirection, FilterProfile;
        public CircuitBreakerPacketType FilterPacket;
    }

    public class CircuitBreakerFilterInfoType { public CircuitBreakerFilterType Filter; public uint FilterCreationHandle; }

    public class CircuitBreakerPacketType
    {
        [XmlElement("PacketETH", typeof(CircuitBreakerPacketETHType)), XmlElement("PacketIP", typeof(CircuitBreakerPacketIPType)), XmlElement("PacketTCP", typeof(CircuitBreakerPacketTCPType)), XmlElement("PacketUDP", typeof(CircuitBreakerPacketUDPType))]
        public object Item;
    }

    public class CircuitBreakerPacketETHType { public ushort EthernetFrameType; }

    // An IP packet; NextProtocol is the IP protocol number.
    public class CircuitBreakerPacketIPType
    {
        public CircuitBreakerIPPacketType IPPacket;
        public byte NextProtocol;
        [XmlIgnore] public bool NextProtocolSpecified;
    }

    public class CircuitBreakerPacketTCPType { public CircuitBreakerIPPacketType IPPacket; public CircuitBreakerIPLayeredPortType IPLayeredPort; }
    public class CircuitBreakerPacketUDPType { public CircuitBreakerIPPacketType IPPacket; public CircuitBreakerIPLayeredPortType IPLayeredPort; }

    public class CircuitBreakerIPPacketType { [XmlElement("IPv4", typeof(CircuitBreakerIPv4Type))] public object Item; }
    public class CircuitBreakerIPv4Type { public CircuitBreakerIPv4AddressAndMaskType IPv4Desc; }
    public class CircuitBreakerIPv4AddressAndMaskType { public ushort IPAddressDirection; public string Address, AddressMask; }

    public class CircuitBreakerIPLayeredPortType { [XmlElement("IPLayeredPortRange", typeof(CircuitBreakerIPLayeredPortRangeType))] public object Item; }
    public class CircuitBreakerIPLayeredPortRangeType { public ushort PortMin, PortMax; }

    [WebServiceBinding(Name = "CircuitBreakerSoap", Namespace = Ns)]
    public class CircuitBreakerService : SoapHttpClientProtocol
    {
        public const string Ns = "urn:amt-device:CircuitBreaker";

        private object[] Call(string method, params object[] args) { return Invoke(method, args); }

        /// <summary>
        /// When the reply holds no policies, this stub gives an empty array; the generated proxy
        /// gives null.
        /// </summary>
        [SoapDocumentMethod(Ns + "/EnumeratePolicies", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public uint EnumeratePolicies(out CircuitBreakerPolicyInfoType[] Policies) { object[] r = Call("EnumeratePolicies"); Policies = (CircuitBreakerPolicyInfoType[])r[1] ?? new CircuitBreakerPolicyInfoType[0]; return (uint)r[0]; }

        [SoapDocumentMethod(Ns + "/AddPolicy", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public uint AddPolicy(CircuitBreakerPolicyType Policy, out uint PolicyCreationHandle) { object[] r = Call("AddPolicy", Policy); PolicyCreationHandle = (uint)r[1]; return (uint)r[0]; }

        [SoapDocumentMethod(Ns + "/RemovePolicy", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public uint RemovePolicy(uint PolicyCreationHandle) { return (uint)Call("RemovePolicy", PolicyCreationHandle)[0]; }

        /// <summary>
        /// When the reply holds no filters, this stub gives an empty array; the generated proxy
        /// gives null.
        /// </summary>
        [SoapDocumentMethod(Ns + "/EnumerateFilters", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public uint EnumerateFilters(out CircuitBreakerFilterInfoType[] Filters) { object[] r = Call("EnumerateFilters"); Filters = (CircuitBreakerFilterInfoType[])r[1] ?? new CircuitBreakerFilterInfoType[0]; return (uint)r[0]; }

        [SoapDocumentMethod(Ns + "/GetFilter", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public uint GetFilter(uint FilterCreationHandle, out CircuitBreakerFilterType Filter) { object[] r = Call("GetFilter", FilterCreationHandle); Filter = (CircuitBreakerFilterType)r[1]; return (uint)r[0]; }

        [SoapDocumentMethod(Ns + "/AddFilter", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public uint AddFilter(CircuitBreakerFilterType Filter, out uint FilterCreationHandle) { object[] r = Call("AddFilter", Filter); FilterCreationHandle = (uint)r[1]; return (uint)r[0]; }

        [SoapDocumentMethod(Ns + "/RemoveFilter", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public uint RemoveFilter(uint FilterCreationHandle) { return (uint)Call("RemoveFilter", FilterCreationHandle)[0]; }

        // The policy enabled on a hardware interface (0 wired), or none.
        [SoapDocumentMethod(Ns + "/SetActivePolicy", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public uint SetActivePolicy(uint PolicyCreationHandle, uint HardwareInterface) { return (uint)Call("SetActivePolicy", PolicyCreationHandle, HardwareInterface)[0]; }

        [SoapDocumentMethod(Ns + "/GetActivePolicy", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public uint GetActivePolicy(uint HardwareInterface, out uint PolicyCreationHandle) { object[] r = Call("GetActivePolicy", HardwareInterface); PolicyCreationHandle = (uint)r[1]; return (uint)r[0]; }

        [SoapDocumentMethod(Ns + "/ClearActivePolicies", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public uint ClearActivePolicies() { return (uint)Call("ClearActivePolicies")[0]; }
    }
}
