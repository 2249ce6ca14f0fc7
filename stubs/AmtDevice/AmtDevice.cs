// Stand-in for a managed computer's management firmware (a device): one device's state in memory,
// served over HTTP on 127.0.0.1 with basic authentication. "/" is a plain page like the
// firmware's web interface; "/<Service>" answers the SOAP calls of the proxies in stubs/AmtSoap
// from the handler registered for that service; "/wsman" is its WS-Management service (firmware
// 3.0 and later); "/StorageService" answers the native storage library stand-in. Its redirection
// port is RedirectionPort.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace AmtDeviceStandIn
{
    public class AmtDevice
    {
        public string User, Password, Version;
        public WsManService WsMan = new WsManService();
        public EventManagerHandler Events;
        public SecurityAdminHandler Security = new SecurityAdminHandler();
        public UserConsentHandler UserConsent;
        public CircuitBreakerHandler CircuitBreaker = new CircuitBreakerHandler();
        public RedirectionPort Redirection;
        public StorageHandler Storage = new StorageHandler();
        // System power state: 0 on (S0), 1 to 4 sleeping (S1 to S4), 5 off (S5).
        public byte PowerState = 0;
        // The boot options of the last remote control command: special command, its parameter, boot options.
        public uint[] BootOptions = new uint[3];
        // What the computer last booted from through IDE-R, as its boot record shows; null for none.
        public string BootedFrom;
        private TcpListener listener;
        private List<TcpClient> clients = new List<TcpClient>(); // the connections, closed on Stop
        private Dictionary<string, object[]> services = new Dictionary<string, object[]>(); // path -> { proxy type, handler }

        public AmtDevice(string user, string password, string version)
        {
            User = user; Password = password; Version = version;
            AddService(typeof(ManageabilityStack.GeneralInfoService), new GeneralInfoHandler(this));
            AddService(typeof(ManageabilityStack.RemoteControlService), new RemoteControlHandler(this));
            AddService(typeof(ManageabilityStack.EventManagerService), Events = new EventManagerHandler(WsMan));
            AddService(typeof(IAMT.RedirectionService), new RedirectionHandler(WsMan));
            AddService(typeof(ManageabilityStack.SecurityAdministrationService), Security);
            AddService(typeof(ManageabilityStack.NetworkAdministrationService), new NetworkHandler(WsMan));
            AddService(typeof(ManageabilityStack.RemoteAccessAdminService), new RemoteAccessHandler(WsMan));
            AddService(typeof(ManageabilityStack.CircuitBreakerService), CircuitBreaker);
            AddService(typeof(ManageabilityStack.StorageAdministrationService), Storage);
            Security.SetAdmin = (name, secret) => { User = name; Password = secret; };
            UserConsent = new UserConsentHandler(WsMan);
            Redirection = new RedirectionPort(this);
            Inventory.Add(WsMan);
            WsMan.Add("AMT_BootCapabilities").Set("ForceDiagnosticBoot", true);
            WsMan.Add("AMT_AlarmClockService").Set("NextAMTAlarmTime", "");
            // The serial console's agent reports in to the firmware every 30 seconds.
            WsMan.Add("AMT_AgentPresenceWatchdog").Set("DeviceID", "DiagnosticAgent").Set("CurrentState", 2).Set("TimeoutInterval", 30);
            // Graceful power changes: 4 sleep (S3), 7 hibernate (S4), 12 off, 14 reset; refused while off.
            WsMan.Add("CIM_PowerManagementService");
            WsMan.AddMethod("CIM_PowerManagementService", "RequestPowerStateChange", delegate (CimInstance input, CimInstance output)
            {
                byte[] states = { 0, 0, 0, 0, 3, 0, 0, 4, 0, 0, 0, 0, 5, 0, 0 };
                int state = int.Parse(input["PowerState", 0]);
                if (PowerState == 5 || (state != 4 && state != 7 && state != 12 && state != 14)) return 1;
                PowerState = states[state];
                return 0;
            });
        }

        private void AddService(Type proxy, object handler) { services["/" + proxy.Name] = new object[] { proxy, handler }; }

        public void Start(int port)
        {
            listener = Listen(port, client => { lock (clients) clients.Add(client); Serve(client); });
        }

        // Listens on 127.0.0.1:port and serves each connection on a thread of its own.
        internal static TcpListener Listen(int port, Action<TcpClient> serve)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(delegate ()
            {
                while (true)
                {
                    TcpClient client;
                    try { client = listener.AcceptTcpClient(); } catch (Exception) { return; }
                    new Thread(delegate () { serve(client); }) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        public void Stop() { listener.Stop(); Redirection.Stop(); lock (clients) clients.ForEach(c => c.Close()); }

        // HTTP/1.1 with blocking reads on the connection's own thread (Mono's HttpListener now and
        // then never read a request that it had accepted): requests until the client closes.
        private void Serve(TcpClient client)
        {
            try
            {
                using (client)
                using (NetworkStream stream = client.GetStream())
                {
                    string[] request;
                    while ((request = ReadLine(stream).Split(' ')).Length == 3)
                    {
                        Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        for (string line = ReadLine(stream); line != ""; line = ReadLine(stream)) headers[line.Substring(0, line.IndexOf(':'))] = line.Substring(line.IndexOf(':') + 1).Trim();
                        if (headers.ContainsKey("Expect")) Write(stream, "HTTP/1.1 100 Continue\r\n\r\n");
                        string length, auth, type = null, text = "";
                        byte[] body = new byte[headers.TryGetValue("Content-Length", out length) ? int.Parse(length) : 0];
                        for (int n = 0, r; n < body.Length; n += r) if ((r = stream.Read(body, n, body.Length - n)) == 0) return;
                        int status = Answer(request[0], request[1], headers.TryGetValue("Authorization", out auth) ? auth : "", new MemoryStream(body), ref type, ref text);
                        body = Encoding.UTF8.GetBytes(text);
                        Write(stream, "HTTP/1.1 " + status + " " + (HttpStatusCode)status + "\r\nServer: Intel(R) Active Management Technology " + Version + "\r\n" + ((status == 401) ? "WWW-Authenticate: Basic realm=\"Digest:AMT\"\r\n" : "") + ((type == null) ? "" : "Content-Type: " + type + "\r\n") + "Content-Length: " + body.Length + "\r\n\r\n");
                        stream.Write(body, 0, body.Length);
                    }
                }
            }
            catch (Exception) { } // the client closed the connection or sent no HTTP
        }

        private int Answer(string method, string path, string auth, Stream input, ref string type, ref string body)
        {
            try
            {
                if (auth != "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(User + ":" + Password))) return 401;
                object[] service;
                if (path == "/") { type = "text/html"; body = "<html><head><title>Intel&reg; Active Management Technology</title></head><body><p>Intel&reg; Active Management Technology " + Version + "</p></body></html>"; }
                else if (path == "/wsman" && int.Parse(Version.Split('.')[0]) >= 3) { type = "application/xml; charset=utf-8"; body = WsMan.Handle(XElement.Load(input)).ToString(); }
                else if (method == "POST" && path == "/StorageService") { type = "text/plain"; body = Storage.Handle(new StreamReader(input).ReadToEnd().Split('\n')); }
                else if (method == "POST" && services.TryGetValue(path, out service)) { type = "text/xml; charset=utf-8"; body = Soap.Dispatch((Type)service[0], service[1], input); }
                else return 404;
                return 200;
            }
            catch (Exception e) { Console.Error.WriteLine(e); return 500; }
        }

        private static string ReadLine(Stream stream)
        {
            StringBuilder line = new StringBuilder();
            for (int c = stream.ReadByte(); c != '\n' && c != -1; c = stream.ReadByte()) if (c != '\r') line.Append((char)c);
            return line.ToString();
        }

        private static void Write(Stream stream, string text) { byte[] b = Encoding.ASCII.GetBytes(text); stream.Write(b, 0, b.Length); }
    }

    /// <summary>
    /// Answers a document/literal SOAP call: the proxy's method of the call's name gives the
    /// parameter types; the handler's method of the same name and parameters computes the result.
    /// </summary>
    public static class Soap
    {
        const string Env = "http://schemas.xmlsoap.org/soap/envelope/";

        public static string Dispatch(Type proxy, object handler, Stream input)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(input);
            XmlElement call = (XmlElement)doc.GetElementsByTagName("Body", Env)[0].FirstChild;
            string ns = call.NamespaceURI;
            MethodInfo m = proxy.GetMethod(call.LocalName);
            ParameterInfo[] ps = m.GetParameters();
            object[] args = new object[ps.Length];
            for (int i = 0; i < ps.Length; i++)
            {
                XmlElement e = call[ps[i].Name, ns];
                if (!ps[i].IsOut && e != null) args[i] = new XmlSerializer(ps[i].ParameterType, new XmlRootAttribute(ps[i].Name) { Namespace = ns }).Deserialize(new XmlNodeReader(e));
            }
            object result = handler.GetType().GetMethod(m.Name).Invoke(handler, args);

            StringBuilder sb = new StringBuilder();
            XmlWriter w = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true });
            w.WriteStartElement("soap", "Envelope", Env);
            w.WriteStartElement("soap", "Body", Env);
            w.WriteStartElement(m.Name + "Response", ns);
            Write(w, m.ReturnType, m.Name + "Result", ns, result);
            for (int i = 0; i < ps.Length; i++) if (ps[i].IsOut || ps[i].ParameterType.IsByRef) Write(w, ps[i].ParameterType.GetElementType(), ps[i].Name, ns, args[i]);
            w.WriteEndElement(); w.WriteEndElement(); w.WriteEndElement();
            w.Flush();
            return sb.ToString();
        }

        private static void Write(XmlWriter w, Type type, string name, string ns, object value)
        {
            if (type == typeof(void) || value == null) return;
            XmlSerializerNamespaces none = new XmlSerializerNamespaces();
            none.Add("", ns);
            new XmlSerializer(type, new XmlRootAttribute(name) { Namespace = ns }).Serialize(w, value, none);
        }
    }

    public class GeneralInfoHandler
    {
        private AmtDevice device;
        public GeneralInfoHandler(AmtDevice device) { this.device = device; }
        public uint GetCoreVersion(out string Version) { Version = device.Version; return 0; }
    }
}

namespace AmtDeviceStandIn
{
    public class RemoteControlHandler
    {
        private AmtDevice device;
        public RemoteControlHandler(AmtDevice device) { this.device = device; }

        // A computer that is off powers up once its alarm time has passed; the alarm is then spent.
        public uint GetSystemPowerState(out uint SystemPowerState)
        {
            CimInstance alarm = device.WsMan.Instances("AMT_AlarmClockService")[0];
            string time = alarm["NextAMTAlarmTime", 0];
            if (device.PowerState == 5 && !string.IsNullOrEmpty(time) && DateTime.Parse(time, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind) <= DateTime.UtcNow) { device.PowerState = 0; alarm.Set("NextAMTAlarmTime", ""); }
            SystemPowerState = device.PowerState;
            return 0;
        }

        // Commands: 0x10 reset, 0x11 power up, 0x12 power down, 0x13 power cycle; a reset or power up
        // of a computer that is off is refused, as is a power down of one that is off.
        public uint RemoteControl(byte Command, uint IanaOemNumber, uint SpecialCommand, uint SpecialCommandParameter, uint BootOptions, uint OEMParameters)
        {
            bool off = device.PowerState == 5;
            switch (Command)
            {
                case 0x11: device.PowerState = 0; break;
                case 0x10: case 0x13: if (off) return 1; device.PowerState = 0; break;
                case 0x12: if (off) return 1; device.PowerState = 5; break;
                default: return 1;
            }
            device.BootOptions = new uint[] { SpecialCommand, SpecialCommandParameter, BootOptions };
            // The Intel OEM command 0xC1 with bit 0 of its parameter boots from IDE-R: the CD with bit 8, else the floppy.
            device.BootedFrom = (SpecialCommand == 0xC1 && (SpecialCommandParameter & 1) != 0) ? device.Redirection.Boot((SpecialCommandParameter & 0x100) != 0) : null;
            return 0;
        }
    }
}
