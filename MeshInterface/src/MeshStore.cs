/*
 * Keeps an in-memory model of mesh nodes (NodeTrak keyed by hex node id), the directed links
 * between them (each LinkTrak sits in its source's OutTargets and its target's InTargets), IP
 * addresses mapped to nodes (TargetTrak keyed by address string) and policy blocks keyed by policy
 * id. Data arrives through AddData (node and policy blocks), SetTargetBlocks and SetTargetBlock
 * (links reported by a source node), SetTargetContact and UpdateTarget (direct contact with an
 * address) and SetMetadata (ids and serials a node lists). Link changes go through AddLinkTrak and
 * RemoveLinkTrak, and state changes go through ComputeNodeState. ComputeNodeState derives a node's
 * connection state, power and confidence, and raises OnNodeStateUpdated only on a change and only
 * when the node's NodeInfo is known. RemoveOldNodes and RemoveOldTargets age entries out against a
 * walk start time. The constructor registers the instance in a static field, and Dispose clears
 * it.
 */
using System;
using System.Text;
using System.Linq;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Collections;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace MeshInterface
{
    public class MeshStore
    {
        internal static MeshStore globalstore = null;
        public static MeshStore GetGlobalStore() { return globalstore; }
        /// <summary>
        /// Returns the registered store or builds one; the private constructor stores itself in
        /// globalstore, so later calls return that same instance until Dispose clears it.
        /// </summary>
        public static MeshStore GetGlobalStoreCreate() { if (globalstore != null) return globalstore; else return new MeshStore(); }

        // Join/Leave data
        public Hashtable Nodes = new Hashtable();

        // Policies and scripts
        public Hashtable Policies = new Hashtable();

        /// <summary>
        /// Keys are IPAddress.ToString() results, IPv6 scope included; every lookup here keys by
        /// that string.
        /// </summary>
        public Hashtable Addresses = new Hashtable();
        /// <summary>
        /// ComputeNodeState always treats the node with this id as running at S0, whatever its
        /// addresses and links say.
        /// </summary>
        public string SelfNodeId = null;
        /// <summary>
        /// Incremented by AddLinkTrak and decremented by RemoveLinkTrak; TotalLinks reports it.
        /// </summary>
        private int linkCount = 0;

        private MeshStore() { globalstore = this; }
        /// <summary>
        /// Only drops the static reference, and only if it still points at this instance; no tables
        /// or handlers are cleared.
        /// </summary>
        public void Dispose() { if (globalstore == this) globalstore = null; }

        public enum ActionCode { GeneralUpdate, Updated, Added, Removed, MetadataUpdate }

        public delegate void NodeUpdateHandler(MeshStore sender, ActionCode action, NodeTrak node);
        private NodeUpdateHandler onnodeupdated;
        /// <summary>
        /// The event wraps a private delegate so that this class can test it for null and invoke it
        /// directly.
        /// </summary>
        public event NodeUpdateHandler OnNodeStateUpdated { add { onnodeupdated += value; } remove { onnodeupdated -= value; } }

        public delegate void PolicyUpdateHandler(MeshStore sender, ActionCode action, PolicyInfoBlock policy);
        private PolicyUpdateHandler onpolicyupdated;
        public event PolicyUpdateHandler OnPolicyUpdated { add { onpolicyupdated += value; } remove { onpolicyupdated -= value; } }

        public delegate void TargetUpdateHandler(MeshStore sender, IPAddress addr, NodeTrak node);
        private TargetUpdateHandler ontargetupdated;
        public event TargetUpdateHandler OnNodeTargetUpdated { add { ontargetupdated += value; } remove { ontargetupdated -= value; } }

        public int TotalNodes { get { return Nodes.Count; } }
        public int TotalLinks { get { return linkCount; } }
        /// <summary>
        /// Matches TargetTrak.Node to nt by reference and parses each matching key back to an
        /// address; the order follows the Hashtable's enumeration.
        /// </summary>
        public IPAddress[] GetAddresses(NodeTrak nt)
        {
            ArrayList addresses = new ArrayList();
            foreach (string o in this.Addresses.Keys)
            {
                TargetTrak tt = (TargetTrak)this.Addresses[o];
                if (tt.Node == nt) addresses.Add(IPAddress.Parse(o));
            }
            return (IPAddress[])addresses.ToArray(typeof(IPAddress));
        }
        /// <summary>
        /// A node counts as detected when its state isn't Unknown; the second method also requires
        /// NodeInfo with MeInfo.
        /// </summary>
        public int GetDetectedNodes() { int count = 0; lock (Nodes) { foreach (NodeTrak nt in Nodes.Values) { if (nt.state != LinkTrak.ConnectionState.Unknown) { count++; } } } return count; }
        public int GetDetectedManagedNodes() { int count = 0; lock (Nodes) { foreach (NodeTrak nt in Nodes.Values) { if ((nt.state != LinkTrak.ConnectionState.Unknown) && (nt.NodeInfo != null) && (nt.NodeInfo.MeInfo != null)) { count++; } } } return count; }

        /// <summary>
        /// Reads metadata at offset as [u16 count|u16 length|...] with 36-byte entries [node id
        /// 32|u32 serial] from byte 40 on, all bounded by length. For example, a length of 112
        /// gives entries at offset+40 and offset+76, because 76+36 = 112. Links from nodeid are
        /// made to match the list. The method returns true if any link was added or removed, and
        /// askList gets ids whose node or policy data is older than listed.
        /// </summary>
        public bool SetMetadata(string nodeid, byte[] metadata, int offset, out string[] askList)
        {
            askList = null;
            bool modified = false;
            NodeTrak me;
            ArrayList needUpdate = new ArrayList();
            lock (Nodes) { me = Nodes[nodeid] as NodeTrak; }
            // The reporting node itself is asked for when it, or its NodeInfo, is unknown.
            if ((me == null) || (me.NodeInfo == null)) { needUpdate.Add(nodeid); }
            short metaCount = IPAddress.NetworkToHostOrder(BitConverter.ToInt16(metadata, offset + 0));
            short metaLength = IPAddress.NetworkToHostOrder(BitConverter.ToInt16(metadata, offset + 2));
            int metaPtr = 40 + offset;
            // On this early return and the one below, askList stays null and nothing changes.
            if (offset + metaLength > metadata.Length) return false;
            NodeTrak nt = (NodeTrak)Nodes[nodeid];
            if (nt == null) return false;
            Hashtable removing = new Hashtable();
            // Starts with every current outgoing link keyed by target id; each listed id is taken
            // out, so what remains at the end are links the node no longer lists.
            if (nt.OutTargets != null) { lock (nt.OutTargets) { foreach (LinkTrak it in nt.OutTargets) { removing.Add(it.Target, it); } } }
            byte[] id = new byte[32];
            while (metaPtr + 36 <= offset + metaLength)
            {
                Array.Copy(metadata, metaPtr, id, 0, 32);
                string hex = MeshUtils.BytesToHex(id);
                uint serial = (uint)IPAddress.NetworkToHostOrder(BitConverter.ToInt32(metadata, metaPtr + 32));
                NodeTrak tt = (NodeTrak)Nodes[hex];
                // An id goes on the ask list only when neither the node table nor the policy table
                // holds it with a serial at least as high, since a listed id may name either kind.
                if ((tt == null) || (tt.NodeInfo == null) || (tt.NodeInfo.Serial < serial))
                {
                    PolicyInfoBlock policyBlock = (PolicyInfoBlock)Policies[hex];
                    if ((policyBlock == null) || (policyBlock.Serial < serial))
                    {
                        needUpdate.Add(hex);
                    }
                }
                if (removing.ContainsKey(hex))
                {
                    removing.Remove(hex);
                }
                else
                {
                    // Links are only made to ids already in Nodes, because AddLinkTrak looks up
                    // both endpoints; unknown ids only go on the ask list.
                    if (Nodes.ContainsKey(hex))
                    {
                        LinkTrak nnt = new LinkTrak(nodeid, hex);
                        // The new link starts Unknown, so ComputeNodeState skips it when choosing
                        // a state until a target block updates it.
                        nnt.Power = LinkTrak.PowerState.Unknown;
                        nnt.State = LinkTrak.ConnectionState.Unknown;
                        AddLinkTrak(nnt);
                        modified = true;
                    }
                }
                metaPtr += 36;
            }
            // An outgoing link to the local node is kept even when the list omits it.
            if (SelfNodeId != null) removing.Remove(SelfNodeId);
            if (removing.Count > 0) modified = true;
            foreach (LinkTrak rnt in removing.Values) { RemoveLinkTrak(rnt); }
            askList = (string[])needUpdate.ToArray(typeof(string));
            return modified;
        }

        /// <summary>
        /// The null test comes first because a Hashtable indexer throws on a null key.
        /// </summary>
        public NodeInfoBlock GetNodeInfo(string nodeid) { if (nodeid == null) return null; NodeTrak tt = null; lock (Nodes) { tt = (NodeTrak)Nodes[nodeid]; } return (tt == null) ? null : tt.NodeInfo; }
        public NodeTrak GetNodeTrak(string nodeid) { if (nodeid == null) return null; NodeTrak tt; lock (Nodes) { tt = (NodeTrak)Nodes[nodeid]; } return tt; }
        /// <summary>
        /// Finds the local node's outgoing link to nodeid; null when no self id is set, the self
        /// node is unknown, or no such link exists.
        /// </summary>
        public LinkTrak GetTargetFromLocal(string nodeid)
        {
            if (SelfNodeId == null) return null;
            NodeTrak nt; lock (Nodes) { nt = (NodeTrak)Nodes[SelfNodeId]; }
            if ((nt == null) || (nt.OutTargets == null)) return null;
            lock (nt.OutTargets)
            {
                foreach (LinkTrak it in nt.OutTargets) { if (it.Target == nodeid) return it; }
            }
            return null;
        }

        /// <summary>
        /// Falls back to "Unknown" when the node or its NodeInfo is missing.
        /// </summary>
        public string GetNodeName(string nodeid) { NodeTrak nt; lock (Nodes) { nt = (NodeTrak)Nodes[nodeid]; } if ((nt == null) || (nt.NodeInfo == null)) return "Unknown"; return nt.NodeInfo.ComputerInfo.Name; }

        public bool IsTargetToNode(NodeTrak node) { lock (Addresses) { foreach (TargetTrak tt in Addresses.Values) { if (tt.Node == node) return true; } } return false; }
        /// <summary>
        /// Used by ComputeNodeState: any active address of the node overrides link-derived state.
        /// </summary>
        public bool IsActiveTargetToNode(NodeTrak node) { lock (Addresses) { foreach (TargetTrak tt in Addresses.Values) { if ((tt.Node == node) && (tt.Active == true)) return true; } } return false; }

        /// <summary>
        /// Creates or refreshes the record for addr. A new record takes all the given values. A
        /// record that moves to another node is reassigned, but its Active flag is left as it was.
        /// For the same node, only a newer lastcontact counts. For example, a stored 10:00:05
        /// ignores an incoming 10:00:03. The node's LastSeen and DetectedAddresses are updated, and
        /// OnNodeTargetUpdated fires on every call. node is dereferenced below, so it must not be
        /// null.
        /// </summary>
        public void UpdateTarget(IPAddress addr, NodeTrak node, DateTime lastcontact, bool active)
        {
            string addrStr = addr.ToString();
            TargetTrak tt = (TargetTrak)Addresses[addrStr];
            if (tt == null)
            {
                tt = new TargetTrak();
                tt.Target = addr;
                tt.Node = node;
                tt.Active = active;
                tt.LastUpdate = lastcontact;
                lock (Addresses) { Addresses[addrStr] = tt; }
                if (tt.Node != null) { ComputeNodeState(tt.Node); }
            }
            else
            {
                if (tt.Node != node)
                {
                    if (tt.Node != null) { tt.Node.DetectedAddresses.Remove(addr.ToString()); }
                    tt.Node = node;
                    // The session key and interface blob belonged to the node previously at this
                    // address, so they are dropped.
                    tt.UdpSessionKey = null;
                    tt.AgentIfBlob = null;
                    tt.LastUpdate = lastcontact;
                    if (tt.Node != null) { ComputeNodeState(tt.Node); }
                }
                else if (tt.LastUpdate.CompareTo(lastcontact) < 0)
                {
                    tt.LastUpdate = lastcontact;
                    if (tt.Active != active)
                    {
                        tt.Active = active;
                        if (tt.Node != null) { ComputeNodeState(tt.Node); }
                    }
                }
            }
            if (node.LastSeen.CompareTo(lastcontact) < 0) node.LastSeen = lastcontact;
            // Updated fires only the first time this address is seen for the node, without the
            // NodeInfo check used elsewhere.
            if (node.DetectedAddresses.Contains(addrStr) == false) { node.DetectedAddresses.Add(addrStr); if (onnodeupdated != null) { onnodeupdated(this, ActionCode.Updated, node); } }
            if (ontargetupdated != null) { ontargetupdated(this, addr, node); }
        }

        public TargetTrak GetTarget(IPAddress addr) { lock (Addresses) { return (TargetTrak)Addresses[addr.ToString()]; } }

        /// <summary>
        /// Records that nodeid was reached at addr through the local address local, and returns the
        /// node. A new node is created when needed.
        /// </summary>
        public NodeTrak SetTargetContact(string nodeid, IPAddress addr, IPAddress local)
        {
            // A link-local IPv6 address without a scope takes the local interface's scope, so that
            // its key string carries it. This changes the caller's IPAddress object.
            if ((addr.AddressFamily == AddressFamily.InterNetworkV6) && (addr.ScopeId == 0) && (local != null)) addr.ScopeId = local.ScopeId;

            NodeTrak nodeTrak;
            string addrStr = addr.ToString();
            lock (Nodes) { nodeTrak = (NodeTrak)Nodes[nodeid]; }
            // DetectedAddresses is filled before UpdateTarget, so UpdateTarget raises no Updated
            // for a new node; Added fires here only if NodeInfo is already set.
            if (nodeTrak == null)
            {
                nodeTrak = new NodeTrak(nodeid);
                nodeTrak.LastSeen = DateTime.Now;
                nodeTrak.DetectedAddresses.Add(addrStr);
                Nodes.Add(nodeid, nodeTrak);
                UpdateTarget(addr, nodeTrak, DateTime.Now, true);
                if ((onnodeupdated != null) && (nodeTrak.NodeInfo != null)) { onnodeupdated(this, ActionCode.Added, nodeTrak); }
                return nodeTrak;
            }
            else
            {
                nodeTrak.LastSeen = DateTime.Now;
                UpdateTarget(addr, nodeTrak, DateTime.Now, true);
                if (nodeTrak.DetectedAddresses.Contains(addrStr) == false) { nodeTrak.DetectedAddresses.Add(addrStr); if ((onnodeupdated != null) && (nodeTrak.NodeInfo != null)) { onnodeupdated(this, ActionCode.Updated, nodeTrak); } }
                return nodeTrak;
            }
        }

        /// <summary>
        /// Looks up the record by address string; an unknown address does nothing.
        /// </summary>
        public void FailedLastContact(IPAddress addr)
        {
            string addrStr = addr.ToString();
            FailedLastContact((TargetTrak)Addresses[addrStr]);
        }

        /// <summary>
        /// Marks an active target as failed once; an already inactive one is left alone. The node's
        /// state is then recomputed and may fall back to the state derived from its links.
        /// </summary>
        public void FailedLastContact(TargetTrak tt)
        {
            if (tt == null) return;
            if (tt.Active == true)
            {
                tt.Active = false;
                tt.AgentIfBlob = null;
                tt.UdpSessionKey = null;
                if (tt.Node != null) { ComputeNodeState(tt.Node); }
            }
        }

        /// <summary>
        /// Drops the address record and the node's copy of the address. State is recomputed only if
        /// the target was active, since only active targets affect ComputeNodeState. Listeners
        /// receive a null node.
        /// </summary>
        public void RemoveTarget(IPAddress addr)
        {
            string addrStr = addr.ToString();
            TargetTrak tt = (TargetTrak)Addresses[addrStr];
            if (tt == null) return;
            DateTime lastContact = tt.LastUpdate;
            NodeTrak nt = tt.Node;
            if (nt != null) { nt.DetectedAddresses.Remove(addrStr); }
            Addresses.Remove(addrStr);
            if ((tt.Node != null) && (tt.Active == true)) { ComputeNodeState(tt.Node); }
            if (ontargetupdated != null) { ontargetupdated(this, addr, null); }
        }

        /// <summary>
        /// Moves the self id and re-raises Updated for the old and the new self node so that
        /// listeners see the change; neither node's state is recomputed here.
        /// </summary>
        internal void SetSelfNodeId(string hex)
        {
            NodeTrak nt;
            string oldId = SelfNodeId;
            SelfNodeId = hex;
            if (oldId != null)
            {
                lock (Nodes) { nt = (NodeTrak)Nodes[oldId]; }
                if ((nt != null) && (nt.NodeInfo != null) && (onnodeupdated != null)) onnodeupdated(this, ActionCode.Updated, nt);
            }
            lock (Nodes) { nt = (NodeTrak)Nodes[SelfNodeId]; }
            if ((nt != null) && (nt.NodeInfo != null) && (onnodeupdated != null)) onnodeupdated(this, ActionCode.Updated, nt);
        }

        /// <summary>
        /// Removes the loopback target, fails every address that maps to the self node, and cleans
        /// the self node if no links point to it. SelfNodeId is cleared last, so state computed
        /// during these steps still treats the node as self.
        /// </summary>
        public void FailedSelfContact()
        {
            if (SelfNodeId == null) return;
            NodeTrak nt;
            lock (Nodes) { nt = (NodeTrak)Nodes[SelfNodeId]; }
            if (nt == null) return;

            RemoveTarget(IPAddress.Loopback);
            lock (Addresses)
            {
                // FailedLastContact reaches IsActiveTargetToNode, which locks Addresses again on
                // this thread, as Monitor allows; only fields change, so the enumeration stays
                // valid.
                foreach (string addr in Addresses.Keys)
                {
                    TargetTrak tt = (TargetTrak)Addresses[addr];
                    if ((tt.Node != null) && (tt.Node.NodeIdHex == SelfNodeId)) FailedLastContact(tt);
                }
            }

            if ((nt.InTargets == null) || (nt.InTargets.Count == 0)) CleanNode(nt);
            SelfNodeId = null;
        }

        /// <summary>
        /// Collects targets bound to the local address, compared by string, while holding the lock,
        /// then fails them after releasing it.
        /// </summary>
        public void InterfaceDown(IPAddress local)
        {
            ArrayList localToRemove = new ArrayList();
            lock (Addresses)
            {
                foreach (string addr in Addresses.Keys)
                {
                    TargetTrak tt = (TargetTrak)Addresses[addr];
                    if ((tt.Local != null) && (tt.Local.ToString() == local.ToString())) localToRemove.Add(tt);
                }
            }
            foreach (TargetTrak tt in localToRemove) { FailedLastContact(tt); }
        }

        /// <summary>
        /// Removes every address of nt, notifying listeners with a null node, and clears its
        /// detected addresses. Then it removes each outgoing link. The node itself is dropped, with
        /// Removed raised, only when no links point to it; otherwise it stays as a link target and
        /// its state is recomputed.
        /// </summary>
        private void CleanNode(NodeTrak nt)
        {
            // Works on a copy because removing from a Hashtable while enumerating it throws.
            ArrayList addressToRemove = new ArrayList(Addresses.Values);
            foreach (TargetTrak tt in addressToRemove) { if (tt.Node == nt) { Addresses.Remove(tt.Target.ToString()); if (this.ontargetupdated != null) { this.ontargetupdated(this, tt.Target, null); } } }
            nt.DetectedAddresses.Clear();
            if (nt.OutTargets != null)
            {
                ArrayList Targets;
                lock (nt.OutTargets) { Targets = new ArrayList(nt.OutTargets); }
                foreach (LinkTrak lt in Targets) { RemoveLinkTrak(lt); }
                nt.OutTargets = null;
            }
            if ((nt.InTargets == null) || (nt.InTargets.Count == 0))
            {
                Nodes.Remove(nt.NodeIdHex);
                if (onnodeupdated != null) { onnodeupdated(this, ActionCode.Removed, nt); }
            }
            else
            {
                ComputeNodeState(nt);
            }
        }

        //
        // Data serialization and type dispatch
        //

        public byte[] SaveNodeBlocks()
        {
            // Writes each known NodeInfo as a type-1 block [u16 1|u16 length|raw block], the form
            // that AddData reads back. For example, a 200-byte raw block gets the header bytes 00
            // 01 00 CC.
            MemoryStream ms = new MemoryStream();
            byte[] hdr = BitConverter.GetBytes(IPAddress.HostToNetworkOrder((short)1));
            byte[] len;
            lock (Nodes) { foreach (NodeTrak nt in Nodes.Values) { if (nt.NodeInfo != null) { len = BitConverter.GetBytes(IPAddress.HostToNetworkOrder((short)(nt.NodeInfo.RawBlock.Length + 4))); ms.Write(hdr, 0, 2); ms.Write(len, 0, 2); ms.Write(nt.NodeInfo.RawBlock, 0, nt.NodeInfo.RawBlock.Length); } } }
            return ms.ToArray();
        }

        /// <summary>
        /// Adds an unknown node (update 1) or replaces its NodeInfo when the serial is higher
        /// (update 2). Equal or lower serials change nothing. For example, stored serial 7 ignores
        /// an incoming 7 and takes an 8.
        /// </summary>
        public void SetNodeBlock(NodeInfoBlock node)
        {
            NodeTrak nt = null;
            int update = 0;
            lock (Nodes)
            {
                if (Nodes.ContainsKey(node.NodeIdHex) == false) { Nodes.Add(node.NodeIdHex, new NodeTrak(node.NodeIdHex)); update = 1; }
                nt = (NodeTrak)Nodes[node.NodeIdHex];
                if ((nt.NodeInfo == null) || (nt.NodeInfo.Serial < node.Serial))
                {
                    nt.NodeInfo = node;
                    if (update == 0) update = 2;
                }
            }
            if (update == 1)
            {
                // A new node's state is not computed from links; only the self node is set to
                // running directly.
                if (node.NodeIdHex == SelfNodeId) { nt.state = LinkTrak.ConnectionState.AgentRunning; nt.power = LinkTrak.PowerState.S0; nt.stateConfidence = true; }
                if (onnodeupdated != null) { onnodeupdated(this, ActionCode.Added, nt); }
            }
            else if (update == 2)
            {
                ComputeNodeState(nt);
                if (onnodeupdated != null) { onnodeupdated(this, ActionCode.Updated, nt); }
            }
        }

        /// <summary>
        /// Stores a new policy or replaces one with a lower serial; an equal or lower serial
        /// returns before any event. After a change, every node whose TrustedPolicyHex names this
        /// policy gets an Updated event.
        /// </summary>
        public void SetPolicyBlock(PolicyInfoBlock policy)
        {
            int update = 0;
            lock (Policies)
            {
                if (Policies.ContainsKey(policy.PolicyIdHex) == false)
                {
                    Policies.Add(policy.PolicyIdHex, policy);
                    update = 1;
                }
                else
                {
                    PolicyInfoBlock p = (PolicyInfoBlock)Policies[policy.PolicyIdHex];
                    if (p.Serial < policy.Serial)
                    {
                        Policies[policy.PolicyIdHex] = policy;
                        update = 2;
                    }
                    else
                    {
                        return;
                    }
                }
            }
            if (onpolicyupdated != null)
            {
                if (update == 1) { onpolicyupdated(this, ActionCode.Added, policy); }
                else if (update == 2) { onpolicyupdated(this, ActionCode.Updated, policy); }
            }
            ArrayList updates = new ArrayList();
            if (onnodeupdated != null)
            {
                // Matching nodes are collected under the lock and notified after releasing it, so
                // handlers run without holding Nodes.
                lock (Nodes) { foreach (object o in Nodes.Values) { NodeTrak nt = (NodeTrak)o; if ((nt.NodeInfo != null) && (nt.NodeInfo.TrustedPolicyHex == policy.PolicyIdHex)) updates.Add(nt); } }
                foreach (object o in updates) { NodeTrak nt = (NodeTrak)o; onnodeupdated(this, ActionCode.Updated, nt); }
            }
        }

        /// <summary>
        /// Copies the list first, because RemoveLinkTrak removes from OutTargets.
        /// </summary>
        public void RemoveAllOutboundTraks(string nodeid)
        {
            NodeTrak nt; lock (Nodes) { nt = (NodeTrak)Nodes[nodeid]; }
            if ((nt == null) || (nt.OutTargets == null)) return;
            ArrayList Targets;
            lock (nt.OutTargets) { Targets = new ArrayList(nt.OutTargets); }
            foreach (LinkTrak tt in Targets) { RemoveLinkTrak(tt); }
        }

        /// <summary>
        /// Both endpoints must be in Nodes, since both are dereferenced. An emptied InTargets
        /// becomes null, which ComputeNodeState and CleanNode treat the same as empty. The target's
        /// state is recomputed because its incoming links feed it.
        /// </summary>
        private void RemoveLinkTrak(LinkTrak tt)
        {
            NodeTrak source, target;
            lock (Nodes) { source = (NodeTrak)Nodes[tt.Source]; target = (NodeTrak)Nodes[tt.Target]; }
            if (target.InTargets != null) { target.InTargets.Remove(tt); if (target.InTargets.Count == 0) { target.InTargets = null; } }
            if (source.OutTargets != null) { lock (source.OutTargets) { source.OutTargets.Remove(tt); } }
            ComputeNodeState(target);
            linkCount--;
        }

        /// <summary>
        /// Lists are created on first use. Duplicate links are not checked here, so callers search
        /// OutTargets before adding.
        /// </summary>
        private void AddLinkTrak(LinkTrak tt)
        {
            NodeTrak source, target;
            lock (Nodes) { source = (NodeTrak)Nodes[tt.Source]; target = (NodeTrak)Nodes[tt.Target]; }
            if (source.OutTargets == null) source.OutTargets = new ArrayList();
            if (target.InTargets == null) target.InTargets = new ArrayList();
            source.OutTargets.Add(tt);
            target.InTargets.Add(tt);
            ComputeNodeState(target);
            linkCount++;
        }

        /// <summary>
        /// Removes the address record, then the link from sourcenodeid to the node that owned the
        /// address (source), then the address from that node. The node is cleaned when no links
        /// point to it anymore.
        /// </summary>
        public void RemoveTarget(string sourcenodeid, IPAddress target)
        {
            NodeTrak source;
            string addrStr = target.ToString();
            TargetTrak tt;
            NodeTrak nt;
            lock (Addresses) {
                tt = (TargetTrak)Addresses[addrStr];
                if (tt == null) return;
                source = tt.Node;
            }
            Addresses.Remove(addrStr);
            if (this.ontargetupdated != null) { this.ontargetupdated(this, target, null); }
            lock (Nodes) { nt = (NodeTrak)Nodes[sourcenodeid]; }
            if ((nt == null) || (nt.OutTargets == null)) return;
            LinkTrak link = null;
            lock (nt.OutTargets) { foreach (LinkTrak ntt in nt.OutTargets) { if (ntt.Target == source.NodeIdHex) link = ntt; } }
            if (link != null) RemoveLinkTrak(link);
            if (source.DetectedAddresses.Contains(addrStr)) source.DetectedAddresses.Remove(addrStr);
            if ((source.InTargets == null) || (source.InTargets.Count == 0)) { CleanNode(source); }
        }

        /// <summary>
        /// Sets a node's state, power and confidence in this order of precedence. The self node is
        /// always running at S0. Any active address also means running at S0. No incoming links
        /// means Unknown. Otherwise the state comes from the incoming links. Events fire only on a
        /// change and only for nodes with NodeInfo, and the self branch raises none.
        /// </summary>
        private void ComputeNodeState(NodeTrak n)
        {
            if (n.NodeIdHex == SelfNodeId)
            {
                // Request to update state of self
                n.state = LinkTrak.ConnectionState.AgentRunning;
                n.power = LinkTrak.PowerState.S0;
                n.stateConfidence = true;
            }
            else if (IsActiveTargetToNode(n))
            {
                // At least one target is IP active, mark the node as "Connected".
                if ((n.state != LinkTrak.ConnectionState.AgentRunning) || (n.power != LinkTrak.PowerState.S0) || (n.stateConfidence != true))
                {
                    n.state = LinkTrak.ConnectionState.AgentRunning;
                    n.power = LinkTrak.PowerState.S0;
                    n.stateConfidence = true;
                    if ((n.NodeInfo != null) && (onnodeupdated != null)) { onnodeupdated(this, ActionCode.Updated, n); }
                }
            }
            else if ((n.InTargets == null) || (n.InTargets.Count == 0))
            {
                if ((n.state != LinkTrak.ConnectionState.Unknown) || (n.power != LinkTrak.PowerState.Unknown) || (n.stateConfidence != true))
                {
                    // We have no way to connect to this target, mark the node as "not detected"
                    n.state = LinkTrak.ConnectionState.Unknown;
                    n.power = LinkTrak.PowerState.Unknown;
                    n.stateConfidence = true;
                    if ((n.NodeInfo != null) && (onnodeupdated != null)) { onnodeupdated(this, ActionCode.Updated, n); }
                }
            }
            else
            {
                // The first non-Unknown link sets the state, and IntelAmt replaces Arp but not the
                // other way round. Any other disagreement clears confidence and keeps the earlier
                // value. For example, links Arp/S0, IntelAmt/S3, AgentRunning/S0 give IntelAmt/S3
                // with confidence false, so the result depends on link order.
                LinkTrak.ConnectionState cstate = LinkTrak.ConnectionState.Unknown;
                LinkTrak.PowerState pstate = LinkTrak.PowerState.Unknown;
                bool confidence = true;
                if ((n.InTargets != null) && (n.InTargets.Count != 0))
                {
                    // Go thru all links to this target and determine the best state
                    foreach (LinkTrak link in n.InTargets)
                    {
                        if (link.State != LinkTrak.ConnectionState.Unknown)
                        {
                            if ((cstate == LinkTrak.ConnectionState.Unknown) || ((cstate == LinkTrak.ConnectionState.Arp) && (link.State == LinkTrak.ConnectionState.IntelAmt)))
                            {
                                cstate = link.State;
                                pstate = link.Power;
                            }
                            else if ((cstate == LinkTrak.ConnectionState.IntelAmt) && (link.State == LinkTrak.ConnectionState.Arp))
                            {
                                // Do nothing
                            }
                            else
                            {
                                if ((pstate != link.Power) || (cstate != link.State)) { confidence = false; }
                            }
                        }
                    }
                }
                if ((cstate != n.state) || (pstate != n.power) || (confidence != n.stateConfidence))
                {
                    n.state = cstate;
                    n.power = pstate;
                    n.stateConfidence = confidence;
                    if ((n.NodeInfo != null) && (onnodeupdated != null)) { onnodeupdated(this, ActionCode.Updated, n); }
                }
            }
        }

        /// <summary>
        /// Gets or creates a node under the lock; a created node raises no event and has no
        /// NodeInfo.
        /// </summary>
        private NodeTrak GetNewNodeTrak(string nodeid)
        {
            NodeTrak nt;
            lock (Nodes)
            {
                if (Nodes.ContainsKey(nodeid))
                {
                    nt = (NodeTrak)Nodes[nodeid];
                }
                else
                {
                    nt = new NodeTrak(nodeid);
                    Nodes.Add(nodeid, nt);
                }
                return nt;
            }
        }

        /// <summary>
        /// Treats targets as the source's full list. Each link that SetTargetBlock returns is
        /// struck from a snapshot of the previous outgoing links, and what remains is removed. A
        /// target skipped with a null return therefore loses any existing link.
        /// </summary>
        internal void SetTargetBlocks(string sourcenodeid, MeshComm.TargetInformation[] targets)
        {
            NodeTrak nt = GetNewNodeTrak(sourcenodeid);

            // Check this link haven't been added yet
            ArrayList alreadyUpdated = null;
            if (nt.OutTargets != null) alreadyUpdated = new ArrayList(nt.OutTargets);

            LinkTrak item;
            foreach (MeshComm.TargetInformation ti in targets)
            {
                item = SetTargetBlock(sourcenodeid, ti);
                if (alreadyUpdated != null) alreadyUpdated.Remove(item);
            }
            if ((alreadyUpdated != null) && (alreadyUpdated.Count > 0))
            {
                foreach (object o in alreadyUpdated)
                {
                    item = (LinkTrak)o;
                    RemoveLinkTrak(item);
                }
            }
        }

        /// <summary>
        /// Applies one reported target: refreshes LastSeen for both nodes, updates the address
        /// record and creates or updates the link. The address counts as active only when the
        /// reported state is AgentRunning.
        /// </summary>
        internal LinkTrak SetTargetBlock(string sourcenodeid, MeshComm.TargetInformation ti)
        {
            LinkTrak link = null;
            DateTime now = DateTime.Now;
            NodeTrak nt = GetNewNodeTrak(sourcenodeid);
            NodeTrak remote = GetNewNodeTrak(ti.targetnode);
            nt.LastSeen = now;
            if (remote.LastSeen.CompareTo(ti.lastcontact) < 0) { remote.LastSeen = ti.lastcontact; }

            // Update the address record
            string addrStr;
            if (ti.addr != null)
            {
                addrStr = ti.addr.ToString();
                // A link-local IPv6 address with no scope is skipped before any link is touched;
                // the LastSeen updates above still stand.
                if ((ti.addr.AddressFamily == AddressFamily.InterNetworkV6) && (ti.addr.ToString().StartsWith("fe80:")) && (ti.addr.ScopeId == 0)) return null;
                UpdateTarget(ti.addr, remote, ti.lastcontact, (ti.state == LinkTrak.ConnectionState.AgentRunning));
            }

            // Check if the link doesn't already exist
            if (nt.OutTargets != null)
            {
                lock (nt.OutTargets) { foreach (LinkTrak nnt in nt.OutTargets) { if (ti.targetnode == nnt.Target) link = nnt; } }
            }

            // Found a connection
            if (link != null)
            {
                if (link.Target == ti.targetnode)
                {
                    // State is recomputed when the reported state or power changed, or when the
                    // remote node's state is marked uncertain.
                    if ((link.Power != ti.power) || (link.State != ti.state) || (remote.stateConfidence == false))
                    {
                        link.Power = ti.power;
                        link.State = ti.state;
                        ComputeNodeState(remote);
                    }
                    return link;
                }
                else
                {
                    NodeTrak oldRemote = (NodeTrak)Nodes[link.Target];
                    RemoveLinkTrak(link); // Remove link to old target
                    ComputeNodeState(oldRemote);
                }
            }

            // Create a new link
            LinkTrak newlink = new LinkTrak(sourcenodeid, ti.targetnode);
            // A new link takes the reported state and power, and the remote node's state is
            // recomputed from it.
            newlink.State = ti.state;
            newlink.Power = ti.power;
            AddLinkTrak(newlink);
            ComputeNodeState(remote);
            return newlink;
        }

        /// <summary>
        /// Reads blocks [u16 type|u16 length|body], where length includes the 4-byte header. Type 1
        /// holds a node and type 17 a policy; other types are skipped by their length.
        /// </summary>
        public void AddData(byte[] data)
        {
            int ptr = 0;
            ArrayList tobeask = new ArrayList();
            while (ptr + 4 <= data.Length)
            {
                ushort type = (ushort)IPAddress.NetworkToHostOrder((short)BitConverter.ToInt16(data, ptr));
                ushort len = (ushort)IPAddress.NetworkToHostOrder((short)BitConverter.ToInt16(data, ptr + 2));
                // A length below 4 or past the end stops the whole parse, so later blocks are
                // dropped.
                if ((len < 4) || (ptr + len > data.Length)) return;
                switch (type)
                {
                    case 1: // Node block
                        byte[] nodeBlock = new byte[len - 4];
                        Array.Copy(data, ptr + 4, nodeBlock, 0, len - 4);
                        NodeInfoBlock node = NodeInfoBlock.Unserialize(nodeBlock);
                        if (node != null)
                        {
                            SetNodeBlock(node);
                        }
                        break;
                    case 17: // Policy block
                        byte[] policyBlock = new byte[len - 4];
                        Array.Copy(data, ptr + 4, policyBlock, 0, len - 4);
                        PolicyInfoBlock policy = PolicyInfoBlock.Unserialize(policyBlock);
                        if (policy != null)
                        {
                            SetPolicyBlock(policy);
                        }
                        break;
                }
                ptr += len;
            }
        }

        /// <summary>
        /// Needs the node's encrypted admin credentials and trusted policy, and that policy in the
        /// store with IsAdmin true. The blob is decrypted with the policy certificate's RSA private
        /// key using OAEP padding, and any decrypt failure yields null. The text must hold two
        /// NUL-separated strings followed by one final character, which is cut off. Exactly two
        /// parts are returned, otherwise null.
        /// </summary>
        public string[] GetAmtAdminCredentials(NodeInfoBlock node)
        {
            if ((node == null) || (node.MeAdminCredentials == null) || (node.TrustedPolicy == null)) return null;
            PolicyInfoBlock policy;
            lock (Policies) { policy = (PolicyInfoBlock)Policies[node.TrustedPolicyHex]; }
            if ((policy == null) || (policy.IsAdmin() == false)) return null;
            RSACryptoServiceProvider cert = (RSACryptoServiceProvider)policy.Certificate.PrivateKey;
            byte[] credentials = null;
            try { credentials = cert.Decrypt(node.MeAdminCredentials, true); } catch (Exception) { }
            if (credentials == null) return null;
            string cred = Encoding.UTF8.GetString(credentials);
            cred = cred.Substring(0, cred.Length - 1);
            string[] split = cred.Split(new char[] { '\0' });
            if (split.Length != 2) return null;
            return split;
        }
        
        /// <summary>
        /// Starts with two empty strings and takes the guest pair when both parts are set. Admin
        /// credentials replace either whenever they decrypt.
        /// </summary>
        public string[] GetBestAmtAdminCredentials(NodeInfoBlock node)
        {
            string[] cred = new string[2];
            cred[0] = "";
            cred[1] = "";

            if ((node == null) || (node.MeInfo == null)) return cred;

            // Issue user credentials first if any
            if ((node.MeInfo.GuestUser != null) && (node.MeInfo.GuestPassword != null))
            {
                cred[0] = node.MeInfo.GuestUser;
                cred[1] = node.MeInfo.GuestPassword;
            }

            // Issue admin credentials if any
            string[] acred = GetAmtAdminCredentials(node);
            if (acred != null) return acred;

            return cred;
        }

        /// <summary>
        /// Ages nodes by whole seconds since LastSeen. Over 240 s a node is always cleaned. Over
        /// 100 s it is cleaned unless its state is Arp or IntelAmt. For example, 150 s with
        /// AgentRunning is cleaned, while 150 s with IntelAmt is kept. An exception silently ends
        /// the walk.
        /// </summary>
        public void RemoveOldNodes(DateTime walkstart)
        {
            int diff;
            ArrayList removing = null;
            try
            {
                lock (Nodes) { removing = new ArrayList(Nodes.Values); }
                foreach (NodeTrak n in removing)
                {
                    if (n == null) continue;
                    diff = (int)walkstart.Subtract(n.LastSeen).TotalSeconds;
                    if (diff > 240) { CleanNode(n); } // Node has been offline for 4 minutes.
                    else if ((diff > 100) && (n.state != LinkTrak.ConnectionState.Arp) && (n.state != LinkTrak.ConnectionState.IntelAmt)) { CleanNode(n); } // Offline for 100 seconds and not managed.
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Works on a snapshot of the keys. An active target with no update for over 5 s is marked
        /// inactive first. The record is then removed after 100 s, or after 240 s when its node's
        /// state is Arp or IntelAmt. For example, 120 s on an Arp node is kept.
        /// </summary>
        public void RemoveOldTargets(DateTime walkstart)
        {
            int diff;
            ArrayList removing = new ArrayList(Addresses.Keys);
            TargetTrak tt;
            foreach (string addr in removing)
            {
                tt = (TargetTrak)Addresses[addr];
                // The null test covers entries already removed from the table since the snapshot
                // was taken.
                if (tt != null)
                {
                    diff = (int)walkstart.Subtract(tt.LastUpdate).TotalSeconds;
                    // If the agent is marked as Active and we didn't get an update in the last 5 seconds, do a failed last contact
                    if ((tt.Active == true) && (diff > 5)) {
                        tt.Active = false;
                        tt.AgentIfBlob = null;
                        tt.UdpSessionKey = null;
                        if (tt.Node != null) { ComputeNodeState(tt.Node); }
                    }

                    if ((tt.Node == null) || ((tt.Node.state != LinkTrak.ConnectionState.Arp) && (tt.Node.state != LinkTrak.ConnectionState.IntelAmt)))
                    {
                        if (diff > 100) { RemoveTarget(tt.Target); } // Target hasn't been updated for 100 seconds.
                    }
                    else
                    {
                        if (diff > 240) { RemoveTarget(tt.Target); } // Target hasn't been updated for 240 seconds and is only ARP/Intel_AMT derived.
                    }
                }
            }
        }
    }
}
