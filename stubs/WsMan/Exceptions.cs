// Stand-in for the outside WS-Management / CIM library's exceptions: the fault that the device
// answered a call with (WsManClient throws a WSManException for it).
using System;

namespace Intel.Manageability.Exceptions
{
    public class FaultCode { public string Value; public FaultCode Subcode; }
    public class FaultText { public string Text; }

    public class Fault
    {
        public FaultCode Code;
        public FaultText Detail, Reason;
        public Fault(string code, string subcode, string reason, string detail) { Code = new FaultCode { Value = code, Subcode = new FaultCode { Value = subcode } }; Reason = new FaultText { Text = reason }; Detail = new FaultText { Text = detail }; }
    }

    public class WSManException : Exception
    {
        public Fault WSManFault;
        public WSManException(Fault fault, Exception inner) : base(fault.Reason.Text, inner) { WSManFault = fault; }
    }

    public class CimException : Exception
    {
        public Fault CimFault;
        public CimException(Fault fault) : base(fault.Reason.Text) { CimFault = fault; }
    }
}
