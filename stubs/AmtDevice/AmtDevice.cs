// Stand-in for a managed computer's management firmware (a device): one device's state in memory,
// served over HTTP on 127.0.0.1 with basic authentication. "/" is a plain page like the
// firmware's web interface; "/<Service>" answers the SOAP calls of the proxies in stubs/AmtSoap
// from the handler registered for that service; "/wsman" is its WS-Management service (firmware
// 3.0 and later).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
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
        // System power state: 0 on (S0), 1 to 4 sleeping (S1 to S4), 5 off (S5).
        public byte PowerState = 0;
        // The boot options of the last remote control command: special command, its parameter, boot options.
        public uint[] BootOptions = new uint[3];
        private HttpListener listener = new HttpListener();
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
            UserConsent = new UserConsentHandler(WsMan);
            Inventory.Add(WsMan);
            WsMan.Add("AMT_BootCapabilities").Set("ForceDiagnosticBoot", true);
        }

        private void AddService(Type proxy, object handler) { services["/" + proxy.Name] = new object[] { proxy, handler }; }

        public void Start(int port)
        {
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.AuthenticationSchemes = AuthenticationSchemes.Basic;
            listener.Realm = "Digest:AMT";
            listener.Start();
            new Thread(delegate ()
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); } catch (Exception) { return; }
                    new Thread(delegate () { Serve(context); }) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop() { listener.Close(); }

        private void Serve(HttpListenerContext context)
        {
            try
            {
                HttpListenerBasicIdentity id = (context.User == null) ? null : context.User.Identity as HttpListenerBasicIdentity;
                if (id == null || id.Name != User || id.Password != Password) { context.Response.StatusCode = 401; context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"Digest:AMT\""); return; }
                string path = context.Request.Url.AbsolutePath;
                object[] service;
                if (path == "/") Reply(context, "text/html", "<html><head><title>Intel&reg; Active Management Technology</title></head><body><p>Intel&reg; Active Management Technology " + Version + "</p></body></html>");
                else if (path == "/wsman" && int.Parse(Version.Split('.')[0]) >= 3) Reply(context, "application/xml; charset=utf-8", WsMan.Handle(XElement.Load(context.Request.InputStream)).ToString());
                else if (context.Request.HttpMethod == "POST" && services.TryGetValue(path, out service)) Reply(context, "text/xml; charset=utf-8", Soap.Dispatch((Type)service[0], service[1], context.Request.InputStream));
                else context.Response.StatusCode = 404;
            }
            catch (Exception e) { context.Response.StatusCode = 500; Console.Error.WriteLine(e); }
            finally { context.Response.Close(); }
        }

        private static void Reply(HttpListenerContext context, string type, string body)
        {
            byte[] b = Encoding.UTF8.GetBytes(body);
            context.Response.ContentType = type;
            context.Response.ContentLength64 = b.Length;
            context.Response.OutputStream.Write(b, 0, b.Length);
        }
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

        public uint GetSystemPowerState(out uint SystemPowerState) { SystemPowerState = device.PowerState; return 0; }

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
            return 0;
        }
    }
}
