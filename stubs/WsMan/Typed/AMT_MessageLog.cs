// Stand-in for the outside library's typed CIM class AMT_MessageLog: the members called.
using System.Collections.Generic;
using Intel.Manageability.WSManagement;

namespace Intel.Manageability.Cim.Typed
{
    public class AMT_MessageLog : CimBase
    {
        public AMT_MessageLog(WsManClient client) : base(client) { }
        public bool CurrentNumberOfRecordsExist { get { return Exist("CurrentNumberOfRecords"); } }
        public ulong CurrentNumberOfRecords { get { return ulong.Parse(GetString("CurrentNumberOfRecords")); } }

        public uint ClearLog() { return Invoke("ClearLog", null); }

        // The position of the first record; null when the log is empty.
        public uint PositionToFirstRecord(out string IterationIdentifier)
        {
            Dictionary<string, List<string>> o = new Dictionary<string, List<string>>();
            uint r = Invoke("PositionToFirstRecord", o);
            IterationIdentifier = o.ContainsKey("IterationIdentifier") ? o["IterationIdentifier"][0] : null;
            return r;
        }

        // Up to MaxReadRecords records from the position, each base64; NoMoreRecords at the log's end.
        public uint GetRecords(string IterationIdentifier, uint MaxReadRecords, out string NextIteration, out bool NoMoreRecords, out string[] RecordArray)
        {
            Dictionary<string, List<string>> o = new Dictionary<string, List<string>>();
            uint r = Invoke("GetRecords", o, "IterationIdentifier", IterationIdentifier, "MaxReadRecords", MaxReadRecords);
            NextIteration = o.ContainsKey("IterationIdentifier") ? o["IterationIdentifier"][0] : null;
            NoMoreRecords = o.ContainsKey("NoMoreRecords") && o["NoMoreRecords"][0] == "true";
            RecordArray = o.ContainsKey("RecordArray") ? o["RecordArray"].ToArray() : new string[0];
            return r;
        }
    }
}
