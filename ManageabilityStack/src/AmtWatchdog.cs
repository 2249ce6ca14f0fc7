using System;
using System.Collections.ObjectModel;
using Intel.Manageability.Cim.Typed;

namespace ManageabilityStack
{
    /// <summary>
    /// The agents on the managed computer that the firmware watches (agent presence watchdogs),
    /// each with its state and the time that it has to report in.
    /// </summary>
    public class AmtWatchdog
    {
        private AmtSystem parent;

        public AmtWatchdog(AmtSystem parent) { this.parent = parent; }

        public Collection<AMT_AgentPresenceWatchdog> GetWatchdogs()
        {
            try { return AMT_AgentPresenceWatchdog.Enumerate(parent.WsMan.Client); }
            catch (Exception e) { parent.WsMan.WsmanException(e); return new Collection<AMT_AgentPresenceWatchdog>(); }
        }

        public static string StateName(ushort state)
        {
            switch (state) { case 0: return "Not started"; case 1: return "Stopped"; case 2: return "Running"; case 4: return "Expired"; case 8: return "Suspended"; default: return state.ToString(); }
        }
    }
}
