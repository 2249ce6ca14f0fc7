using System;
using System.Net;
using System.Net.Sockets;
using System.Collections;

namespace MeshInterface
{
    /// <summary>
    /// A link from one node (Source) to another (Target), as seen by the source.
    /// </summary>
    public class LinkTrak
    {
        public enum ConnectionState { Unknown = 0, AgentRunning, IntelAmt, Arp, GotMulticast }
        // Indexes MeshUtils.PowerStates: Unknown, S0 (on), S1-S3 (sleeping), S4 (hibernating), S5 (off).
        public enum PowerState { Unknown = 0, S0, S1, S2, S3, S4, S5 }

        public string Source;
        public string Target;
        public ConnectionState State = ConnectionState.Unknown;
        public PowerState Power = PowerState.Unknown;

        public LinkTrak(string source, string target) { Source = source; Target = target; }
    }

    /// <summary>
    /// What the store knows of one node: its push block, its state and its links.
    /// </summary>
    public class NodeTrak
    {
        public string NodeIdHex;
        public NodeInfoBlock NodeInfo = null;
        public LinkTrak.ConnectionState state = LinkTrak.ConnectionState.Unknown;
        public LinkTrak.PowerState power = LinkTrak.PowerState.Unknown;
        public bool stateConfidence = true;
        public DateTime LastSeen = DateTime.MinValue;
        public ArrayList DetectedAddresses = new ArrayList();
        public ArrayList OutTargets = null;
        public ArrayList InTargets = null;

        public NodeTrak(string hex) { NodeIdHex = hex; }

        // The management engine shares the host's address: the first detected address, IPv4 first.
        public IPAddress GetIntelAmtAddress()
        {
            if ((NodeInfo == null) || (NodeInfo.MeInfo == null)) return null;
            IPAddress result = null;
            foreach (string addr in DetectedAddresses.ToArray())
            {
                IPAddress ip;
                if (IPAddress.TryParse(addr, out ip) == false) continue;
                if (ip.AddressFamily == AddressFamily.InterNetwork) return ip;
                if (result == null) result = ip;
            }
            return result;
        }
    }

    /// <summary>
    /// One IP address and the node that answers at it.
    /// </summary>
    public class TargetTrak
    {
        public IPAddress Target;
        public IPAddress Local;
        public NodeTrak Node;
        public bool Active;
        public DateTime LastUpdate;
        public byte[] UdpSessionKey;
        public byte[] AgentIfBlob;
    }

    public class MeshComm
    {
        /// <summary>
        /// A node that an agent reports it can reach, and how.
        /// </summary>
        public class TargetInformation
        {
            public string targetnode;
            public LinkTrak.ConnectionState state;
            public LinkTrak.PowerState power;
            public byte[] cluster;
            public IPAddress addr;
            public DateTime lastcontact;
        }
    }
}
