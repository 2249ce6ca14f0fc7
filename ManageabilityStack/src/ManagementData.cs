using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Linq;

namespace ManageabilityStack
{
    /// <summary>
    /// The result of a management query: its rows, each property name with its value as text,
    /// and what was asked (WmiQuery, "WMI|namespace|query", or QueryDetail for other queries).
    /// Kept in files as XML or in the binary form that an agent on a managed computer sends.
    /// </summary>
    [Serializable]
    public class ManagementData
    {
        public string WmiQuery;
        public string QueryDetail;
        public Hashtable[] Data;

        // Runs a WMI query on this computer ("WMI|namespace|query"; an empty namespace is root\cimv2); null when it fails.
        public static ManagementData GetWmiQuery(string query)
        {
            string[] q = query.Split(new[] { '|' }, 3);
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher((q[1].Length == 0) ? @"root\cimv2" : q[1], q[2]))
                {
                    ArrayList rows = new ArrayList();
                    foreach (ManagementBaseObject o in searcher.Get())
                    {
                        Hashtable row = new Hashtable();
                        foreach (PropertyData p in o.Properties) row[p.Name] = (p.Value == null) ? "" : p.Value.ToString();
                        rows.Add(row);
                    }
                    return new ManagementData { WmiQuery = query, Data = (Hashtable[])rows.ToArray(typeof(Hashtable)) };
                }
            }
            catch (Exception) { return null; }
        }

        public static byte[] ToBinary(ManagementData[] data)
        {
            MemoryStream stream = new MemoryStream();
            new BinaryFormatter().Serialize(stream, data ?? new ManagementData[0]);
            return stream.ToArray();
        }

        public static ManagementData[] GetFromBinary(byte[] data) { return (ManagementData[])new BinaryFormatter().Deserialize(new MemoryStream(data)); }

        public static string ToXml(ManagementData[] data)
        {
            return new XElement("ManagementData", (data ?? new ManagementData[0]).Select(d => new XElement("Query",
                (d.WmiQuery == null) ? null : new XAttribute("WmiQuery", d.WmiQuery),
                (d.QueryDetail == null) ? null : new XAttribute("QueryDetail", d.QueryDetail),
                (d.Data ?? new Hashtable[0]).Select(row => new XElement("Row", row.Keys.Cast<string>().Select(k => new XElement("Property", new XAttribute("Name", k), (string)row[k]))))))).ToString();
        }

        public static ManagementData[] GetFromXml(string xml)
        {
            return XElement.Parse(xml).Elements("Query").Select(q => new ManagementData
            {
                WmiQuery = (string)q.Attribute("WmiQuery"),
                QueryDetail = (string)q.Attribute("QueryDetail"),
                Data = q.Elements("Row").Select(r => { Hashtable row = new Hashtable(); foreach (XElement p in r.Elements("Property")) row[(string)p.Attribute("Name")] = p.Value; return row; }).ToArray()
            }).ToArray();
        }
    }

    /// <summary>
    /// A query to a provider of the diagnostic agent on a managed computer, sent in a "DIAG" data
    /// block: the sequence number that its response carries back, the provider, the method and
    /// its parameters, written with BinaryWriter.
    /// </summary>
    public class SOLQuery
    {
        public ushort Sequence;
        public string Provider, Method;
        public string[] Parameters;

        public SOLQuery(string provider, string method, string[] parameters) { Provider = provider; Method = method; Parameters = parameters; }

        public byte[] Serialize()
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter w = new BinaryWriter(stream);
            w.Write(Sequence); w.Write(Provider); w.Write(Method);
            w.Write((Parameters == null) ? 0 : Parameters.Length);
            foreach (string p in Parameters ?? new string[0]) w.Write(p);
            return stream.ToArray();
        }
    }

    /// <summary>
    /// The agent's response to a SOLQuery: its sequence number, HRESULT (0 success), a list of
    /// strings (provider or query names) and result data, sent as the XML of ManagementData.
    /// </summary>
    public class SOLResponse
    {
        public ushort Sequence;
        public int HRESULT;
        public string[] StringData;
        public ManagementData[] XmlData;

        public SOLResponse(byte[] data)
        {
            BinaryReader r = new BinaryReader(new MemoryStream(data));
            Sequence = r.ReadUInt16();
            HRESULT = r.ReadInt32();
            int count = r.ReadInt32();
            if (count >= 0) { StringData = new string[count]; for (int i = 0; i < count; i++) StringData[i] = r.ReadString(); }
            string xml = r.ReadString();
            if (xml.Length > 0) XmlData = ManagementData.GetFromXml(xml);
        }
    }
}
