// Stand-in for the generated SOAP client proxy of the management firmware's event manager
// service and its data types: the calls that ManageabilityStack makes (stubs/AmtDevice answers).
using System;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace ManageabilityStack
{
    [WebServiceBinding(Name = "EventManagerSoap", Namespace = Ns)]
    public class EventManagerService : SoapHttpClientProtocol
    {
        public const string Ns = "urn:amt-device:EventManager";

        private object[] Call(string method, params object[] args) { return Invoke(method, args); }

        [SoapDocumentMethod(Ns + "/ClearEventLog", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public uint ClearEventLog() { return (uint)Call("ClearEventLog")[0]; }

        [SoapDocumentMethod(Ns + "/FreezeEventLog", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public uint FreezeEventLog(bool NewState) { return (uint)Call("FreezeEventLog", NewState)[0]; }

        [SoapDocumentMethod(Ns + "/GetEventLogStatus", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public uint GetEventLogStatus(out uint NumberOfFreeRecords, out uint NumberOfRecords, out uint Time, out bool IsFrozen)
        {
            object[] r = Call("GetEventLogStatus");
            NumberOfFreeRecords = (uint)r[1]; NumberOfRecords = (uint)r[2]; Time = (uint)r[3]; IsFrozen = (bool)r[4];
            return (uint)r[0];
        }

        [SoapDocumentMethod(Ns + "/ReadEventLogRecords", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public uint ReadEventLogRecords(uint StartIndex, out uint TotalEventCount, out uint NumberOfRecords, out EventLogRecordType[] EventRecords)
        {
            object[] r = Call("ReadEventLogRecords", StartIndex);
            // A record array missing from the reply becomes an empty array in this stub, unlike a
            // generated proxy, which hands back the null that it deserialized.
            TotalEventCount = (uint)r[1]; NumberOfRecords = (uint)r[2]; EventRecords = (EventLogRecordType[])r[3] ?? new EventLogRecordType[0];
            return (uint)r[0];
        }

        [SoapDocumentMethod(Ns + "/GetEventLogTimestampClock", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public uint GetEventLogTimestampClock(out uint Time) { object[] r = Call("GetEventLogTimestampClock"); Time = (uint)r[1]; return (uint)r[0]; }

        [SoapDocumentMethod(Ns + "/SetEventLogTimestampClock", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public uint SetEventLogTimestampClock(uint Time) { return (uint)Call("SetEventLogTimestampClock", Time)[0]; }

        [SoapDocumentMethod(Ns + "/SetAlertCommunityString", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public uint SetAlertCommunityString(byte Length, byte[] CommunityString) { return (uint)Call("SetAlertCommunityString", Length, CommunityString)[0]; }

        [SoapDocumentMethod(Ns + "/GetAlertCommunityString", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public uint GetAlertCommunityString(out byte Length, out byte[] CommunityString) { object[] r = Call("GetAlertCommunityString"); Length = (byte)r[1]; CommunityString = (byte[])r[2]; return (uint)r[0]; }

        [SoapDocumentMethod(Ns + "/EnumerateAlertPolicies", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public uint EnumerateAlertPolicies(uint StartIndex, out uint TotalPolicyCount, out uint PoliciesReturned, out byte[] PolicyHandles)
        {
            object[] r = Call("EnumerateAlertPolicies", StartIndex);
            // A missing handle array becomes an empty byte array here, where a generated proxy
            // would pass the null through to the caller.
            TotalPolicyCount = (uint)r[1]; PoliciesReturned = (uint)r[2]; PolicyHandles = (byte[])r[3] ?? new byte[0];
            return (uint)r[0];
        }

        [SoapDocumentMethod(Ns + "/EnumerateSensors", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public uint EnumerateSensors(uint StartIndex, out uint TotalCount, out uint HandleCount, out uint[] Handles)
        {
            object[] r = Call("EnumerateSensors", StartIndex);
            // A missing handle array becomes an empty array here, where a generated proxy would
            // return null.
            TotalCount = (uint)r[1]; HandleCount = (uint)r[2]; Handles = (uint[])r[3] ?? new uint[0];
            return (uint)r[0];
        }

        [SoapDocumentMethod(Ns + "/GetSensorAttributes", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public uint GetSensorAttributes(uint Handle, out SensorAttributesType Attributes) { object[] r = Call("GetSensorAttributes", Handle); Attributes = (SensorAttributesType)r[1]; return (uint)r[0]; }

        [SoapDocumentMethod(Ns + "/EnumerateEventFilters", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public uint EnumerateEventFilters(uint StartIndex, uint AlertSubscriptionPolicyID, bool AlertSubscriptionPolicyIDSpecified, out uint TotalEventFilterCount, out uint FiltersReturned, out uint[] Filters)
        {
            object[] r = Call("EnumerateEventFilters", StartIndex, AlertSubscriptionPolicyID, AlertSubscriptionPolicyIDSpecified);
            // A missing filter array becomes an empty array here, unlike a generated proxy, which
            // returns null.
            TotalEventFilterCount = (uint)r[1]; FiltersReturned = (uint)r[2]; Filters = (uint[])r[3] ?? new uint[0];
            return (uint)r[0];
        }

        [SoapDocumentMethod(Ns + "/GetEventFilter", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public uint GetEventFilter(uint EventFilterHandle, out EventFilterType EventFilter) { object[] r = Call("GetEventFilter", EventFilterHandle); EventFilter = (EventFilterType)r[1]; return (uint)r[0]; }

        [SoapDocumentMethod(Ns + "/AddEventFilter", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public uint AddEventFilter(EventFilterType EventFilter, out uint EventFilterHandle) { object[] r = Call("AddEventFilter", EventFilter); EventFilterHandle = (uint)r[1]; return (uint)r[0]; }

        [SoapDocumentMethod(Ns + "/RemoveEventFilter", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public uint RemoveEventFilter(uint EventFilterHandle) { return (uint)Call("RemoveEventFilter", EventFilterHandle)[0]; }

        [SoapDocumentMethod(Ns + "/SubscribeForAlert", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public uint SubscribeForAlert(AlertSubscriptionType SubscriptionInfo, out uint SubscriptionHandle) { object[] r = Call("SubscribeForAlert", SubscriptionInfo); SubscriptionHandle = (uint)r[1]; return (uint)r[0]; }

        [SoapDocumentMethod(Ns + "/SubscribeForGeneralAlert", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public uint SubscribeForGeneralAlert(AlertSubscriptionGeneralType SubscriptionInfo, out uint SubscriptionHandle) { object[] r = Call("SubscribeForGeneralAlert", SubscriptionInfo); SubscriptionHandle = (uint)r[1]; return (uint)r[0]; }

        [SoapDocumentMethod(Ns + "/CancelAlertSubscription", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public uint CancelAlertSubscription(uint SubscriptionHandle) { return (uint)Call("CancelAlertSubscription", SubscriptionHandle)[0]; }

        [SoapDocumentMethod(Ns + "/EnumerateAlertSubscriptions", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public uint EnumerateAlertSubscriptions(uint StartIndex, uint AlertSubscriptionPolicyID, bool AlertSubscriptionPolicyIDSpecified, out uint TotalSubscriptionCount, out uint NumberOfSubscriptionHandles, out uint[] SubscriptionHandles)
        {
            object[] r = Call("EnumerateAlertSubscriptions", StartIndex, AlertSubscriptionPolicyID, AlertSubscriptionPolicyIDSpecified);
            // A missing handle array becomes an empty array here, where a generated proxy would
            // return null.
            TotalSubscriptionCount = (uint)r[1]; NumberOfSubscriptionHandles = (uint)r[2]; SubscriptionHandles = (uint[])r[3] ?? new uint[0];
            return (uint)r[0];
        }

        [SoapDocumentMethod(Ns + "/EnumerateGeneralAlertSubscriptions", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public uint EnumerateGeneralAlertSubscriptions(uint StartIndex, bool PolicyIDSpecified, out uint[] SubscriptionHandles)
        {
            object[] r = Call("EnumerateGeneralAlertSubscriptions", StartIndex, PolicyIDSpecified);
            // A missing handle array becomes an empty array here, where a generated proxy would
            // return null.
            SubscriptionHandles = (uint[])r[1] ?? new uint[0];
            return (uint)r[0];
        }

        [SoapDocumentMethod(Ns + "/GetAlertSubscription", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public uint GetAlertSubscription(uint SubscriptionHandle, out AlertSubscriptionType SubscriptionInfo) { object[] r = Call("GetAlertSubscription", SubscriptionHandle); SubscriptionInfo = (AlertSubscriptionType)r[1]; return (uint)r[0]; }

        [SoapDocumentMethod(Ns + "/GetGeneralAlertSubscription", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public uint GetGeneralAlertSubscription(uint SubscriptionHandle, out AlertSubscriptionGeneralType SubscriptionInfo) { object[] r = Call("GetGeneralAlertSubscription", SubscriptionHandle); SubscriptionInfo = (AlertSubscriptionGeneralType)r[1]; return (uint)r[0]; }
    }

    // One event log record: the 21 bytes that AmtEvent reads.
    public class EventLogRecordType { public byte[] EventRecord; }

    public class SensorAttributesType
    {
        public byte Index, SensorNumber, DeviceAddress, Entity, EntityInstance, EventOffset, EventSensorType, EventSeverity, EventSourceType, EventType;
        public bool AssertionEvent, DeassertionEvent;
    }

    [Serializable]
    public class EventFilterType
    {
        public byte AlertSubscriptionPolicyID, DeviceAddress, SensorNumber, Entity, EntityInstance, EventOffset, EventSensorType, EventSeverity, EventSourceType, EventType, FilterAction, FilterConfiguration;
    }

    public class AlertSubscriptionType { public byte AlertSubscriptionPolicyID; public uint DestinationAddress; }

    public class AlertSubscriptionGeneralType
    {
        public byte PolicyID;
        [XmlElement("SNMP", typeof(AlertSubscriptionSNMPType)), XmlElement("Soap", typeof(AlertSubscriptionSoapType))]
        public object Item;
    }

    public class AlertSubscriptionSNMPType { public NodeAddressType Address; public string CommunityString; }
    public class AlertSubscriptionSoapType { }

    public class NodeAddressType { public string Item; public EventItemChoiceType ItemElementName; }
    public enum EventItemChoiceType { IPv4Address, IPv6Address, HostName }
}
