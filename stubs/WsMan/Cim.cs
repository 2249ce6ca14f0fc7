// Stand-in for the CIM layer of the outside WS-Management / CIM library: typed classes keep their
// properties as text and move them through WsManClient (see its header for the wire form).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using Intel.Manageability.WSManagement;

namespace Intel.Manageability.Cim
{
    /// <summary>
    /// Points at one instance: its class and the key properties that select it.
    /// </summary>
    public class CimReference
    {
        public string Class;
        public Dictionary<string, string> Selectors = new Dictionary<string, string>();

        public XElement ToXml() { return new XElement("Reference", new XAttribute("Class", Class), Selectors.Select(p => new XElement("Selector", new XAttribute("Name", p.Key), p.Value))); }

        // The address of the class, by which callers tell what a reference points at.
        public class ReferenceParameters { public string ResourceURI; }
        public ReferenceParameters referenceParameters { get { return new ReferenceParameters { ResourceURI = "urn:amt-device:cim/" + Class }; } }
        public Type GetReferenceType() { return typeof(CimReference).Assembly.GetType("Intel.Manageability.Cim.Typed." + Class); }

        public static CimReference FromXml(XElement e)
        {
            CimReference r = new CimReference { Class = (string)e.Attribute("Class") };
            foreach (XElement s in e.Elements("Selector")) r.Selectors[(string)s.Attribute("Name")] = s.Value;
            return r;
        }
    }

    public abstract class CimBase
    {
        protected WsManClient client;
        protected Dictionary<string, List<string>> properties = new Dictionary<string, List<string>>();

        protected CimBase(WsManClient client) { this.client = client; }

        private string ClassName { get { return GetType().Name; } }
        private XElement Instance() { return new XElement("Instance", new XAttribute("Class", ClassName), properties.SelectMany(p => p.Value.Select(v => new XElement("Property", new XAttribute("Name", p.Key), v)))); }

        private void Load(XElement instance)
        {
            properties.Clear();
            foreach (XElement p in instance.Elements("Property")) Values((string)p.Attribute("Name")).Add(p.Value);
        }

        private List<string> Values(string name) { List<string> v; if (!properties.TryGetValue(name, out v)) properties[name] = v = new List<string>(); return v; }

        protected bool Exist(string name) { return properties.ContainsKey(name); }
        protected string GetString(string name) { return Exist(name) ? properties[name][0] : null; }
        protected string[] GetStrings(string name) { return Exist(name) ? properties[name].ToArray() : new string[0]; }
        protected byte GetByte(string name) { return Get<byte>(name); }
        protected bool GetBool(string name) { return GetString(name) == "true"; }
        protected T Get<T>(string name) { return Exist(name) ? (T)Convert.ChangeType(GetString(name), typeof(T), System.Globalization.CultureInfo.InvariantCulture) : default(T); }
        protected byte[] GetBytes(string name) { return Exist(name) ? Convert.FromBase64String(GetString(name)) : null; }
        // A reference property holds the reference's XML.
        protected CimReference GetReference(string name) { return Exist(name) ? CimReference.FromXml(XElement.Parse(GetString(name))) : null; }
        protected void Set(string name, object value) { properties[name] = new List<string> { Text(value) }; }
        internal static string Text(object value)
        {
            if (value is bool) return (bool)value ? "true" : "false";
            if (value is byte[]) return Convert.ToBase64String((byte[])value);
            if (value is CimReference) return ((CimReference)value).ToXml().ToString(SaveOptions.DisableFormatting);
            return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
        }
        protected void Remove(string name) { properties.Remove(name); }

        public CimReference Reference { get { CimReference r = new CimReference { Class = ClassName }; if (Exist("InstanceID")) r.Selectors["InstanceID"] = GetString("InstanceID"); return r; } }

        public void Get() { Load(client.Call(new XElement("Get", new XAttribute("Class", ClassName)))); }
        public void Get(CimReference reference) { Load(client.Call(new XElement("Get", new XAttribute("Class", ClassName), reference.ToXml()))); }
        public void Put() { client.Call(new XElement("Put", new XAttribute("Class", ClassName), Instance())); }
        public CimReference Create() { return CimReference.FromXml(client.Call(new XElement("Create", new XAttribute("Class", ClassName), Instance()))); }

        protected static Collection<T> Enumerate<T>(WsManClient client, Func<WsManClient, T> make) where T : CimBase
        {
            Collection<T> list = new Collection<T>();
            foreach (XElement e in client.Call(new XElement("Enumerate", new XAttribute("Class", typeof(T).Name))).Elements("Instance")) { T t = make(client); t.Load(e); list.Add(t); }
            return list;
        }

        // Calls a method of the class with name and value pairs (an array value repeats its
        // property); the output properties come back by name.
        protected uint Invoke(string method, Dictionary<string, List<string>> outputs, params object[] inputs)
        {
            XElement call = new XElement("Invoke", new XAttribute("Class", ClassName), new XAttribute("Method", method));
            for (int i = 0; i + 1 < inputs.Length; i += 2) if (inputs[i + 1] != null) foreach (object v in (inputs[i + 1] as object[]) ?? new[] { inputs[i + 1] }) call.Add(new XElement("Property", new XAttribute("Name", inputs[i]), Text(v)));
            XElement result = client.Call(call);
            if (outputs != null) foreach (XElement p in result.Elements("Property")) { string n = (string)p.Attribute("Name"); if (!outputs.ContainsKey(n)) outputs[n] = new List<string>(); outputs[n].Add(p.Value); }
            return (uint)result.Attribute("ReturnValue");
        }
    }
}
