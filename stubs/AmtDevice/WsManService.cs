// Stand-in for a management firmware: its WS-Management service (the wire form that stubs/WsMan
// speaks). It holds the instances of each CIM class and answers Get, Enumerate, Put, Create,
// Delete and the methods that the device registers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace AmtDeviceStandIn
{
    public class CimInstance : Dictionary<string, List<string>>
    {
        public string this[string name, int i] { get { List<string> v; return (TryGetValue(name, out v) && v.Count > i) ? v[i] : null; } }
        public CimInstance Set(string name, params object[] values) { this[name] = values.Select(v => (v is bool) ? ((bool)v ? "true" : "false") : Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture)).ToList(); return this; }
    }

    public class WsManService
    {
        public delegate uint Method(CimInstance input, CimInstance output);
        private Dictionary<string, List<CimInstance>> classes = new Dictionary<string, List<CimInstance>>();
        private Dictionary<string, Method> methods = new Dictionary<string, Method>();
        private Dictionary<string, Action<CimInstance>> refresh = new Dictionary<string, Action<CimInstance>>(); // computes a class's live properties before it is read
        private int nextId = 1;

        public List<CimInstance> Instances(string cimClass) { List<CimInstance> l; if (!classes.TryGetValue(cimClass, out l)) classes[cimClass] = l = new List<CimInstance>(); return l; }
        public CimInstance Add(string cimClass) { CimInstance i = new CimInstance().Set("InstanceID", "Intel(r) AMT:" + cimClass + " " + nextId++); lock (this) Instances(cimClass).Add(i); return i; }
        public void AddMethod(string cimClass, string name, Method method) { methods[cimClass + "." + name] = method; }
        public void AddRefresh(string cimClass, Action<CimInstance> action) { refresh[cimClass] = action; }

        // The handle of an instance, for the SOAP calls: the number that ends its InstanceID.
        public static uint Handle(CimInstance i) { string id = i["InstanceID", 0]; return uint.Parse(id.Substring(id.LastIndexOf(' ') + 1)); }
        public CimInstance ByHandle(string cimClass, uint handle) { return Instances(cimClass).FirstOrDefault(i => Handle(i) == handle); }

        private static XElement ToXml(string cimClass, CimInstance i) { return new XElement("Instance", new XAttribute("Class", cimClass), i.SelectMany(p => p.Value.Select(v => new XElement("Property", new XAttribute("Name", p.Key), v)))); }
        private static CimInstance FromXml(XElement e) { CimInstance i = new CimInstance(); foreach (XElement p in e.Elements("Property")) { string n = (string)p.Attribute("Name"); if (!i.ContainsKey(n)) i[n] = new List<string>(); i[n].Add(p.Value); } return i; }
        public static XElement Reference(string cimClass, CimInstance i) { return new XElement("Reference", new XAttribute("Class", cimClass), new XElement("Selector", new XAttribute("Name", "InstanceID"), i["InstanceID", 0])); }
        // A reference as a property holds it: its XML.
        public static string ReferenceText(string cimClass, CimInstance i) { return Reference(cimClass, i).ToString(SaveOptions.DisableFormatting); }

        // The instance that a reference property names, or null.
        public CimInstance Resolve(string reference) { XElement r = XElement.Parse(reference); return Find((string)r.Attribute("Class"), r); }

        // The instance a request names by its reference, else the class's first.
        private CimInstance Find(string cimClass, XElement request)
        {
            XElement sel = request.Descendants("Selector").FirstOrDefault();
            List<CimInstance> all = Instances(cimClass);
            return (sel == null) ? all.FirstOrDefault() : all.FirstOrDefault(i => i["InstanceID", 0] == sel.Value);
        }

        public XElement Handle(XElement request)
        {
            string cimClass = (string)request.Attribute("Class");
            lock (this)
            {
                Action<CimInstance> update;
                if (cimClass != null && refresh.TryGetValue(cimClass, out update)) foreach (CimInstance i in Instances(cimClass)) update(i);
                switch (request.Name.LocalName)
                {
                    case "Get":
                        {
                            CimInstance i = Find(cimClass, request);
                            // A missing instance throws KeyNotFoundException here, whereas a
                            // WS-Management service answers with a SOAP fault.
                            if (i == null) throw new KeyNotFoundException(cimClass);
                            return ToXml(cimClass, i);
                        }
                    case "Enumerate":
                        return new XElement("Instances", Instances(cimClass).Select(i => ToXml(cimClass, i)));
                    case "Put":
                        {
                            CimInstance given = FromXml(request.Element("Instance"));
                            CimInstance i = Instances(cimClass).FirstOrDefault(x => given["InstanceID", 0] == null || x["InstanceID", 0] == given["InstanceID", 0]);
                            if (i == null) throw new KeyNotFoundException(cimClass);
                            foreach (KeyValuePair<string, List<string>> p in given) i[p.Key] = p.Value;
                            return Reference(cimClass, i);
                        }
                    case "Create":
                        {
                            CimInstance i = Add(cimClass);
                            foreach (KeyValuePair<string, List<string>> p in FromXml(request.Element("Instance"))) if (p.Key != "InstanceID") i[p.Key] = p.Value;
                            return Reference(cimClass, i);
                        }
                    case "Delete":
                        {
                            XElement r = request.Element("Reference");
                            CimInstance i = Find((string)r.Attribute("Class"), r);
                            if (i == null) throw new KeyNotFoundException(cimClass);
                            Instances((string)r.Attribute("Class")).Remove(i);
                            // The associations that point at it go with it.
                            string pointer = ">" + i["InstanceID", 0] + "</Selector>";
                            foreach (List<CimInstance> l in classes.Values) l.RemoveAll(x => x.Values.Any(v => v.Any(t => t.StartsWith("<Reference") && t.Contains(pointer))));
                            return new XElement("Deleted");
                        }
                    case "Invoke":
                        {
                            CimInstance output = new CimInstance();
                            // An unregistered method throws KeyNotFoundException from the
                            // dictionary here, whereas a WS-Management service returns a fault.
                            uint rv = methods[cimClass + "." + (string)request.Attribute("Method")](FromXml(request), output);
                            return new XElement("Result", new XAttribute("ReturnValue", rv), output.SelectMany(p => p.Value.Select(v => new XElement("Property", new XAttribute("Name", p.Key), v))));
                        }
                }
            }
            throw new ArgumentException(request.Name.LocalName);
        }
    }
}
