/*
 * Decodes two kinds of platform event data: records read from the firmware's event log, and PET
 * traps that managed computers send over SNMP. AmtEvent and AmtAlert pick their fields out of byte
 * arrays at fixed offsets. AmtEventData turns the numeric entity, event type and sensor type into
 * names, falling back to the hex value. AmtTrapListener is one static instance that binds UDP port
 * 162 when the class is first used. It digs the PET bytes out of each trap's BER encoding, raises
 * AmtNetworkEvent, then starts the next receive.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace ManageabilityStack
{
    /// <summary>
    /// One event log record, 21 bytes: [device address|sensor type|event type|event offset|
    /// source type|severity|sensor number|entity|entity instance|event data 8|timestamp u32 LE,
    /// seconds since 1970 UTC].
    /// </summary>
    public class AmtEvent
    {
        public byte DeviceAddress, EventSensorType, EventType, EventOffset, EventSourceType, EventSeverity, SensorNumber, Entity, EntityInstance;
        public byte[] EventData = new byte[8];
        public DateTime TimeStamp;

        /// <summary>
        /// The record needs at least 21 bytes; a shorter one throws from Array.Copy or
        /// BitConverter. BitConverter reads the timestamp in the machine's byte order, which is
        /// little-endian on x86.
        /// </summary>
        public AmtEvent(byte[] record)
        {
            DeviceAddress = record[0]; EventSensorType = record[1]; EventType = record[2]; EventOffset = record[3]; EventSourceType = record[4];
            EventSeverity = record[5]; SensorNumber = record[6]; Entity = record[7]; EntityInstance = record[8];
            Array.Copy(record, 9, EventData, 0, 8);
            TimeStamp = Utils.ClockToDate(BitConverter.ToUInt32(record, 17));
        }

        public AmtEvent(EventLogRecordType record) : this(record.EventRecord) { }

        public string EntityTypeStr { get { return AmtEventData.GetEntityTypeStr(Entity); } }
        /// <summary>
        /// Sensor type 0x01, event type 0x01 and offset 2 read as "Temperature, Threshold (Offset
        /// 2)".
        /// </summary>
        public string EventDetailStr { get { return AmtEventData.GetEventSensorTypeStr(EventSensorType) + ", " + AmtEventData.GetEventTypeStr(EventType) + " (Offset " + EventOffset + ")"; } }
    }

    /// <summary>
    /// One sensor that can raise events.
    /// </summary>
    public class AmtEventSensor
    {
        public SensorAttributesType Attributes;
        public AmtEventSensor(SensorAttributesType attributes) { Attributes = attributes; }
        public override string ToString() { return AmtEventData.GetEntityTypeStr(Attributes.Entity) + ", " + AmtEventData.GetEventSensorTypeStr(Attributes.EventSensorType); }
    }

    /// <summary>
    /// The names of entities, event types and sensor types (IPMI numbering).
    /// </summary>
    public static class AmtEventData
    {
        public static string GetEntityTypeStr(byte entity)
        {
            switch (entity)
            {
                case 0x00: return "Unspecified";
                case 0x03: return "Processor";
                case 0x04: return "Disk";
                case 0x07: return "System board";
                case 0x08: return "Memory module";
                case 0x0A: return "Power supply";
                case 0x0B: return "Add-in card";
                case 0x17: return "System chassis";
                case 0x1D: return "Fan";
                case 0x20: return "Memory device";
                case 0x22: return "BIOS";
                case 0x23: return "Operating system";
                case 0x26: return "Management controller";
                // Unknown codes fall back to hex, so 0x1E gives "Entity 0x1E".
                default: return "Entity 0x" + entity.ToString("X2");
            }
        }

        public static string GetEventTypeStr(byte type)
        {
            if (type == 0x01) return "Threshold";
            // Event types 0x02 through 0x0C share one name, unlike the sensor types, which are
            // named one by one.
            if (type >= 0x02 && type <= 0x0C) return "Generic";
            if (type == 0x6F) return "Sensor specific";
            if (type >= 0x70 && type <= 0x7F) return "OEM";
            return "Event type 0x" + type.ToString("X2");
        }

        public static string GetEventSensorTypeStr(byte type)
        {
            switch (type)
            {
                case 0x01: return "Temperature";
                case 0x02: return "Voltage";
                case 0x04: return "Fan";
                case 0x05: return "Physical security";
                case 0x06: return "Platform security";
                case 0x07: return "Processor";
                case 0x08: return "Power supply";
                case 0x0C: return "Memory";
                case 0x0F: return "System firmware progress";
                case 0x12: return "System event";
                case 0x1D: return "System boot initiated";
                case 0x1E: return "Boot error";
                case 0x1F: return "OS boot";
                case 0x20: return "OS critical stop";
                case 0x23: return "Watchdog";
                case 0x25: return "Entity presence";
                default: return "Sensor type 0x" + type.ToString("X2");
            }
        }
    }

    /// <summary>
    /// A platform event trap that a managed computer sent: its PET data [GUID 16|sequence u16|
    /// timestamp u32|UTC offset u16|trap source|event source|severity|sensor device|sensor number|
    /// entity|entity instance|event data 8|...], big-endian.
    /// </summary>
    public class AmtAlert
    {
        public IPEndPoint Source;
        public Guid SystemGuid;
        public ushort SequenceNumber;
        public byte EventSourceType, EventSeverity, SensorNumber, Entity, EntityInstance;
        public byte[] EventData = new byte[8];

        public AmtAlert(IPEndPoint source, byte[] pet)
        {
            Source = source;
            byte[] guid = new byte[16];
            // The 16 GUID bytes go to the Guid(byte[]) constructor unchanged, and it reads the
            // first three groups little-endian.
            Array.Copy(pet, guid, 16);
            SystemGuid = new Guid(guid);
            // The sequence number is big-endian: bytes 0x01 0x02 give 258.
            SequenceNumber = (ushort)((pet[16] << 8) | pet[17]);
            // Bytes 18 to 24 (timestamp, UTC offset, trap source) and 27 (sensor device) are
            // skipped.
            EventSourceType = pet[25]; EventSeverity = pet[26]; SensorNumber = pet[28]; Entity = pet[29]; EntityInstance = pet[30];
            Array.Copy(pet, 31, EventData, 0, 8);
        }
    }

    /// <summary>
    /// Receives the SNMP traps of managed computers on UDP port 162 and raises their platform
    /// event data. One listener serves the whole program; where the port cannot be had, no alert
    /// arrives.
    /// </summary>
    public class AmtTrapListener
    {
        public delegate void AmtNetworkEventHandler(IPEndPoint source, AmtAlert alert);
        public event AmtNetworkEventHandler AmtNetworkEvent;
        /// <summary>
        /// The static initializer creates this, so port 162 is bound the first time the class is
        /// touched and stays bound for the process.
        /// </summary>
        public static AmtTrapListener TrapListener = new AmtTrapListener();
        private UdpClient socket;

        private AmtTrapListener()
        {
            // If binding or the first receive fails, no receive is pending, and only the warning
            // is logged.
            try { socket = new UdpClient(162); socket.BeginReceive(OnReceive, null); }
            catch (SocketException e) { AmtDebugForm.LogEvent(this, AmtDebugForm.EventType.Warning, "No alerts: UDP port 162", e.Message); }
        }

        /// <summary>
        /// Runs once per datagram on the thread completing the receive, and AmtNetworkEvent
        /// handlers are called on that same thread.
        /// </summary>
        private void OnReceive(IAsyncResult ar)
        {
            IPEndPoint ep = null;
            try
            {
                byte[] trap = socket.EndReceive(ar, ref ep);
                byte[] pet = LastOctetString(trap, 0, trap.Length);
                // The event data ends at offset 31 + 8 = 39, so shorter PET data is dropped
                // quietly instead of throwing inside AmtAlert.
                if (pet != null && pet.Length >= 39 && AmtNetworkEvent != null) AmtNetworkEvent(ep, new AmtAlert(ep, pet));
            }
            catch (ObjectDisposedException) { return; }
            catch (Exception e) { AmtDebugForm.LogEvent(this, AmtDebugForm.EventType.ProtocolViolation, "Bad trap from " + ep, e.Message); }
            // Restarting the receive after the catch means one bad trap does not stop reception; a
            // disposed socket ends the loop at either point.
            try { socket.BeginReceive(OnReceive, null); } catch (ObjectDisposedException) { }
        }

        // The PET data is the last OCTET STRING of the trap's BER encoding.
        private static byte[] LastOctetString(byte[] b, int ptr, int end)
        {
            byte[] last = null;
            // Each pass reads one tag-length-value element and needs at least its two header
            // bytes.
            while (ptr + 2 <= end)
            {
                byte tag = b[ptr];
                int len = b[ptr + 1], hdr = 2;
                // A length byte above 0x80 is the long form: its low seven bits count the
                // big-endian length bytes that follow. For example, 0x82 0x01 0x2C gives 300 with
                // a four-byte header.
                if (len > 0x80) { int n = len & 0x7F; len = 0; for (int i = 0; i < n; i++) len = (len << 8) | b[ptr + 2 + i]; hdr += n; }
                // A value running past end stops the scan, and whatever was found so far is kept.
                if (ptr + hdr + len > end) break;
                // Tag bit 0x20 marks a constructed element, such as a SEQUENCE or the trap PDU,
                // which is searched recursively. Tag 0x04 is an OCTET STRING. A later one at any
                // depth replaces an earlier one, so the last in encoding order wins.
                if ((tag & 0x20) != 0) { byte[] inner = LastOctetString(b, ptr + hdr, ptr + hdr + len); if (inner != null) last = inner; }
                else if (tag == 0x04) { last = new byte[len]; Array.Copy(b, ptr + hdr, last, 0, len); }
                ptr += hdr + len;
            }
            return last;
        }
    }
}
