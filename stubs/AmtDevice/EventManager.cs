// Stand-in for a management firmware: its event log, sensors, event filters, alert
// subscriptions and clock. They are held as the CIM instances of its WS-Management service, and
// the SOAP event manager service reads and changes the same instances.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using ManageabilityStack;

namespace AmtDeviceStandIn
{
    /// <summary>
    /// Keeps the log as a list of raw records and everything else as CIM instances of the
    /// WS-Management service, so changes made through SOAP and through WS-Management show in both.
    /// Handles are the ones WsManService.Handle gives the instances.
    /// </summary>
    public class EventManagerHandler
    {
        const int LogSize = 390;
        private WsManService wsman;
        private TimeSpan clockOffset = TimeSpan.Zero;
        private bool frozen = false;
        public List<byte[]> Log = new List<byte[]>();

        public EventManagerHandler(WsManService wsman)
        {
            this.wsman = wsman;
            // What the computer logged as it started: firmware progress, boot initiated, OS boot.
            Log.Add(Record(0x0F, 0x6F, 2, 2, 0x22, 7200));
            Log.Add(Record(0x1D, 0x6F, 1, 2, 0x22, 7100));
            Log.Add(Record(0x1F, 0x6F, 1, 2, 0x23, 7000));
            wsman.Add("AMT_EventManagerService").Set("DefaultCommunityString", "public");
            wsman.Add("AMT_MessageLog");
            wsman.AddRefresh("AMT_MessageLog", i => i.Set("CurrentNumberOfRecords", Log.Count));
            wsman.AddMethod("AMT_MessageLog", "ClearLog", (input, output) => { Log.Clear(); return 0; });
            wsman.AddMethod("AMT_MessageLog", "PositionToFirstRecord", (input, output) => { if (Log.Count > 0) output.Set("IterationIdentifier", 1); return 0; });
            wsman.AddMethod("AMT_MessageLog", "GetRecords", (input, output) =>
            {
                int start = int.Parse(input["IterationIdentifier", 0]) - 1, max = int.Parse(input["MaxReadRecords", 0]);
                List<byte[]> records = Log.Skip(start).Take((max == 0) ? Log.Count : max).ToList();
                output.Set("IterationIdentifier", start + records.Count + 1).Set("NoMoreRecords", start + records.Count >= Log.Count);
                if (records.Count > 0) output.Set("RecordArray", records.Select(r => (object)Convert.ToBase64String(r)).ToArray());
                return 0;
            });
            // Two sensors: the chassis intrusion switch and the processor temperature.
            wsman.Add("AMT_PETCapabilities").Set("Index", 1).Set("SensorNumber", 1).Set("DeviceAddress", 0x20).Set("Entity", 0x17).Set("EntityInstance", 0).Set("EventOffset", 0).Set("EventSensorType", 0x05).Set("EventSeverity", 0x10).Set("EventSourceType", 0x68).Set("EventType", 0x6F).Set("AssertionEvent", true).Set("DeassertionEvent", false);
            wsman.Add("AMT_PETCapabilities").Set("Index", 2).Set("SensorNumber", 2).Set("DeviceAddress", 0x20).Set("Entity", 0x03).Set("EntityInstance", 0).Set("EventOffset", 7).Set("EventSensorType", 0x01).Set("EventSeverity", 0x08).Set("EventSourceType", 0x68).Set("EventType", 0x01).Set("AssertionEvent", true).Set("DeassertionEvent", true);
        }

        // A record in AmtEvent's layout, logged the given seconds ago.
        private byte[] Record(byte sensorType, byte eventType, byte offset, byte severity, byte entity, int secondsAgo)
        {
            byte[] r = new byte[21];
            r[0] = 0x20; r[1] = sensorType; r[2] = eventType; r[3] = offset; r[4] = 0x68; r[5] = severity; r[6] = 0xFF; r[7] = entity;
            BitConverter.GetBytes(Clock(Now.AddSeconds(-secondsAgo))).CopyTo(r, 17);
            return r;
        }

        private DateTime Now { get { return DateTime.Now + clockOffset; } }

        // The firmware's clock: seconds since 1970 UTC.
        static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        internal static uint Clock(DateTime t) { return (uint)t.ToUniversalTime().Subtract(Epoch).TotalSeconds; }

        public uint ClearEventLog() { lock (wsman) Log.Clear(); return 0; }
        /// <summary>
        /// Only the flag is stored. Nothing in this stub appends to the log, so freezing changes
        /// nothing here, whereas in the firmware a frozen log takes no new records.
        /// </summary>
        public uint FreezeEventLog(bool NewState) { frozen = NewState; return 0; }
        public uint GetEventLogStatus(out uint NumberOfFreeRecords, out uint NumberOfRecords, out uint Time, out bool IsFrozen)
        {
            NumberOfRecords = (uint)Log.Count; NumberOfFreeRecords = LogSize - NumberOfRecords; Time = Clock(Now); IsFrozen = frozen;
            return 0;
        }

        // Ten records a call from StartIndex (1 is the first).
        public uint ReadEventLogRecords(uint StartIndex, out uint TotalEventCount, out uint NumberOfRecords, out EventLogRecordType[] EventRecords)
        {
            lock (wsman)
            {
                EventRecords = Log.Skip((int)StartIndex - 1).Take(10).Select(r => new EventLogRecordType { EventRecord = r }).ToArray();
                TotalEventCount = (uint)Log.Count; NumberOfRecords = (uint)EventRecords.Length;
            }
            return 0;
        }

        public uint GetEventLogTimestampClock(out uint Time) { Time = Clock(Now); return 0; }
        public uint SetEventLogTimestampClock(uint Time) { clockOffset = Epoch.AddSeconds(Time).ToLocalTime() - DateTime.Now; return 0; }

        private CimInstance Service { get { return wsman.Instances("AMT_EventManagerService")[0]; } }
        public uint SetAlertCommunityString(byte Length, byte[] CommunityString) { Service.Set("DefaultCommunityString", Encoding.UTF8.GetString(CommunityString, 0, Length)); return 0; }
        public uint GetAlertCommunityString(out byte Length, out byte[] CommunityString) { CommunityString = Encoding.UTF8.GetBytes(Service["DefaultCommunityString", 0]); Length = (byte)CommunityString.Length; return 0; }

        /// <summary>
        /// StartIndex is ignored here: every distinct policy ID used by a filter comes back in one
        /// answer, instead of the list from that index on.
        /// </summary>
        public uint EnumerateAlertPolicies(uint StartIndex, out uint TotalPolicyCount, out uint PoliciesReturned, out byte[] PolicyHandles)
        {
            PolicyHandles = wsman.Instances("AMT_PETFilterSetting").Select(f => byte.Parse(f["PolicyID", 0])).Distinct().ToArray();
            TotalPolicyCount = PoliciesReturned = (uint)PolicyHandles.Length;
            return 0;
        }

        private uint[] Handles(string cimClass) { lock (wsman) return wsman.Instances(cimClass).Select(WsManService.Handle).ToArray(); }

        /// <summary>
        /// StartIndex is ignored here, so all sensor handles come back at once rather than from
        /// that index on.
        /// </summary>
        public uint EnumerateSensors(uint StartIndex, out uint TotalCount, out uint HandleCount, out uint[] Handles) { Handles = this.Handles("AMT_PETCapabilities"); TotalCount = HandleCount = (uint)Handles.Length; return 0; }

        public uint GetSensorAttributes(uint Handle, out SensorAttributesType Attributes)
        {
            CimInstance i = wsman.ByHandle("AMT_PETCapabilities", Handle);
            Attributes = null;
            if (i == null) return 1;
            Func<string, byte> b = n => byte.Parse(i[n, 0]);
            Attributes = new SensorAttributesType { Index = b("Index"), SensorNumber = b("SensorNumber"), DeviceAddress = b("DeviceAddress"), Entity = b("Entity"), EntityInstance = b("EntityInstance"), EventOffset = b("EventOffset"), EventSensorType = b("EventSensorType"), EventSeverity = b("EventSeverity"), EventSourceType = b("EventSourceType"), EventType = b("EventType"), AssertionEvent = i["AssertionEvent", 0] == "true", DeassertionEvent = i["DeassertionEvent", 0] == "true" };
            return 0;
        }

        /// <summary>
        /// Both the start index and the policy ID are ignored here: all filters come back, not only
        /// those from that index or with that policy.
        /// </summary>
        public uint EnumerateEventFilters(uint StartIndex, uint AlertSubscriptionPolicyID, bool AlertSubscriptionPolicyIDSpecified, out uint TotalEventFilterCount, out uint FiltersReturned, out uint[] Filters)
        {
            Filters = Handles("AMT_PETFilterSetting");
            TotalEventFilterCount = FiltersReturned = (uint)Filters.Length;
            return 0;
        }

        // A filter's action bits: 0x01 send an alert, 0x80 log; its configuration bits: 0x80 enabled, 0x40 OEM.
        public uint GetEventFilter(uint EventFilterHandle, out EventFilterType EventFilter)
        {
            CimInstance i = wsman.ByHandle("AMT_PETFilterSetting", EventFilterHandle);
            EventFilter = null;
            if (i == null) return 1;
            Func<string, byte> b = n => byte.Parse(i[n, 0]);
            EventFilter = new EventFilterType { AlertSubscriptionPolicyID = b("PolicyID"), DeviceAddress = b("DeviceAddress"), SensorNumber = b("SensorNumber"), Entity = b("Entity"), EntityInstance = b("EntityInstance"), EventOffset = b("EventOffset"), EventSensorType = b("EventSensorType"), EventSeverity = b("EventSeverity"), EventSourceType = b("EventSourceType"), EventType = b("EventType") };
            EventFilter.FilterAction = (byte)((i["SendAlert", 0] == "true" ? 0x01 : 0) | (i["LogOnEvent", 0] == "true" ? 0x80 : 0));
            EventFilter.FilterConfiguration = (byte)((i["EnableFilter", 0] == "true" ? 0x80 : 0) | (i["OEMFilter", 0] == "true" ? 0x40 : 0));
            return 0;
        }

        public uint AddEventFilter(EventFilterType EventFilter, out uint EventFilterHandle)
        {
            EventFilterType f = EventFilter;
            CimInstance i = wsman.Add("AMT_PETFilterSetting").Set("PolicyID", f.AlertSubscriptionPolicyID).Set("DeviceAddress", f.DeviceAddress).Set("SensorNumber", f.SensorNumber).Set("Entity", f.Entity).Set("EntityInstance", f.EntityInstance).Set("EventOffset", f.EventOffset).Set("EventSensorType", f.EventSensorType).Set("EventSeverity", f.EventSeverity).Set("EventSourceType", f.EventSourceType).Set("EventType", f.EventType);
            i.Set("SendAlert", (f.FilterAction & 0x01) != 0).Set("LogOnEvent", (f.FilterAction & 0x80) != 0).Set("EnableFilter", (f.FilterConfiguration & 0x80) != 0).Set("OEMFilter", (f.FilterConfiguration & 0x40) != 0);
            EventFilterHandle = WsManService.Handle(i);
            return 0;
        }

        public uint RemoveEventFilter(uint EventFilterHandle) { lock (wsman) return wsman.Instances("AMT_PETFilterSetting").Remove(wsman.ByHandle("AMT_PETFilterSetting", EventFilterHandle)) ? 0u : 1u; }

        // Subscriptions are AMT_SNMPEventSubscriber instances; InfoFormat 3 IPv4, 4 IPv6, 201 host name.
        private uint Subscribe(byte policy, string address, ushort format, string community)
        {
            CimInstance i = wsman.Add("AMT_SNMPEventSubscriber").Set("PolicyID", policy).Set("AccessInfo", address).Set("InfoFormat", format).Set("CommunityString", community);
            return WsManService.Handle(i);
        }

        public uint SubscribeForAlert(AlertSubscriptionType SubscriptionInfo, out uint SubscriptionHandle)
        {
            uint d = SubscriptionInfo.DestinationAddress;
            SubscriptionHandle = Subscribe(SubscriptionInfo.AlertSubscriptionPolicyID, new IPAddress(new byte[] { (byte)(d >> 24), (byte)(d >> 16), (byte)(d >> 8), (byte)d }).ToString(), 3, Service["DefaultCommunityString", 0]);
            return 0;
        }

        public uint SubscribeForGeneralAlert(AlertSubscriptionGeneralType SubscriptionInfo, out uint SubscriptionHandle)
        {
            AlertSubscriptionSNMPType snmp = SubscriptionInfo.Item as AlertSubscriptionSNMPType;
            SubscriptionHandle = 0;
            if (snmp == null) return 1;
            ushort format = (snmp.Address.ItemElementName == EventItemChoiceType.IPv4Address) ? (ushort)3 : (snmp.Address.ItemElementName == EventItemChoiceType.IPv6Address) ? (ushort)4 : (ushort)201;
            SubscriptionHandle = Subscribe(SubscriptionInfo.PolicyID, snmp.Address.Item, format, snmp.CommunityString);
            return 0;
        }

        public uint CancelAlertSubscription(uint SubscriptionHandle) { lock (wsman) return wsman.Instances("AMT_SNMPEventSubscriber").Remove(wsman.ByHandle("AMT_SNMPEventSubscriber", SubscriptionHandle)) ? 0u : 1u; }

        /// <summary>
        /// Neither the start index nor the policy ID narrows the list here, so every subscription
        /// comes back.
        /// </summary>
        public uint EnumerateAlertSubscriptions(uint StartIndex, uint AlertSubscriptionPolicyID, bool AlertSubscriptionPolicyIDSpecified, out uint TotalSubscriptionCount, out uint NumberOfSubscriptionHandles, out uint[] SubscriptionHandles)
        {
            SubscriptionHandles = Handles("AMT_SNMPEventSubscriber");
            TotalSubscriptionCount = NumberOfSubscriptionHandles = (uint)SubscriptionHandles.Length;
            return 0;
        }

        public uint EnumerateGeneralAlertSubscriptions(uint StartIndex, bool PolicyIDSpecified, out uint[] SubscriptionHandles) { SubscriptionHandles = Handles("AMT_SNMPEventSubscriber"); return 0; }

        public uint GetAlertSubscription(uint SubscriptionHandle, out AlertSubscriptionType SubscriptionInfo)
        {
            CimInstance i = wsman.ByHandle("AMT_SNMPEventSubscriber", SubscriptionHandle);
            SubscriptionInfo = null;
            IPAddress ip;
            if (i == null || !IPAddress.TryParse(i["AccessInfo", 0], out ip) || ip.AddressFamily != AddressFamily.InterNetwork) return 1;
            byte[] a = ip.GetAddressBytes();
            SubscriptionInfo = new AlertSubscriptionType { AlertSubscriptionPolicyID = byte.Parse(i["PolicyID", 0]), DestinationAddress = (uint)((a[0] << 24) | (a[1] << 16) | (a[2] << 8) | a[3]) };
            return 0;
        }

        public uint GetGeneralAlertSubscription(uint SubscriptionHandle, out AlertSubscriptionGeneralType SubscriptionInfo)
        {
            CimInstance i = wsman.ByHandle("AMT_SNMPEventSubscriber", SubscriptionHandle);
            SubscriptionInfo = null;
            if (i == null) return 1;
            string format = i["InfoFormat", 0];
            NodeAddressType address = new NodeAddressType { Item = i["AccessInfo", 0], ItemElementName = (format == "3") ? EventItemChoiceType.IPv4Address : (format == "4") ? EventItemChoiceType.IPv6Address : EventItemChoiceType.HostName };
            SubscriptionInfo = new AlertSubscriptionGeneralType { PolicyID = byte.Parse(i["PolicyID", 0]), Item = new AlertSubscriptionSNMPType { Address = address, CommunityString = i["CommunityString", 0] } };
            return 0;
        }
    }
}
