// Stand-in for a management firmware: its redirection listener and the log of storage
// redirection sessions, held as its AMT_RedirectionService instance and read by SOAP too.
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using IAMT;

namespace AmtDeviceStandIn
{
    public class RedirectionHandler
    {
        private CimInstance service;

        public RedirectionHandler(WsManService wsman)
        {
            // One earlier storage redirection session, from a console on this machine; log times are local.
            service = wsman.Add("AMT_RedirectionService").Set("ListenerEnabled", true).Set("AccessLog", DateTime.Now.AddHours(-1).ToString("MM/dd/yyyy, HH:mm:ss", CultureInfo.InvariantCulture) + ", 127.0.0.1:50123");
        }

        public uint GetRedirectionListenerState(out bool Enabled) { Enabled = service["ListenerEnabled", 0] == "true"; return 0; }
        public uint SetRedirectionListenerState(bool Enabled) { service.Set("ListenerEnabled", Enabled); return 0; }

        public uint GetIderSessionLog(out IderSessionLogEntryType[] LogData)
        {
            LogData = service["AccessLog"].Select(e =>
            {
                string[] p = e.Split(new string[] { ", " }, StringSplitOptions.None);
                IPEndPoint ep = new IPEndPoint(IPAddress.Parse(p[2].Split(':')[0]), int.Parse(p[2].Split(':')[1]));
                DateTime t = DateTime.ParseExact(p[0] + ", " + p[1], "MM/dd/yyyy, HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal);
                return new IderSessionLogEntryType { ConsoleAddress = BitConverter.ToUInt32(ep.Address.GetAddressBytes(), 0), Port = (ushort)ep.Port, TimeStamp = EventManagerHandler.Clock(t) };
            }).ToArray();
            return 0;
        }
    }
}
