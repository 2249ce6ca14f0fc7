using System;

namespace MeshInterface
{
    /// <summary>
    /// Keeps the global MeshStore fed from the local mesh agent (its own node, the node blocks it
    /// holds and the nodes it reaches) and tells the program of nodes added and changed.
    /// </summary>
    public class MeshControl : IDisposable
    {
        public enum ActionCode { Add, Change }
        public delegate void NodeUpdateHandler(MeshControl sender, ActionCode action, NodeTrak node);

        public MeshStore Store;
        private MeshLocalEvents agent;
        private NodeUpdateHandler onNodeUpdate;
        private MeshStore.PolicyUpdateHandler onPolicyUpdate;
        private MeshStore.TargetUpdateHandler onTargetUpdate;

        /// <summary>
        /// The policy and target handlers, when given, receive the store's own events. The program
        /// passes false as the last argument, whose meaning no caller shows; it changes nothing.
        /// </summary>
        public MeshControl(NodeUpdateHandler onNodeUpdate, MeshStore.PolicyUpdateHandler onPolicyUpdate, MeshStore.TargetUpdateHandler onTargetUpdate, bool reserved)
        {
            this.onNodeUpdate = onNodeUpdate;
            this.onPolicyUpdate = onPolicyUpdate;
            this.onTargetUpdate = onTargetUpdate;
            Store = MeshStore.GetGlobalStoreCreate();
            Store.OnNodeStateUpdated += Store_OnNodeStateUpdated;
            if (onPolicyUpdate != null) Store.OnPolicyUpdated += onPolicyUpdate;
            if (onTargetUpdate != null) Store.OnNodeTargetUpdated += onTargetUpdate;

            agent = new MeshLocalEvents(16990);
            agent.OnSubscribeStateChanged += agent_OnSubscribeStateChanged;
            agent.OnNodeBlock += delegate (MeshLocalEvents sender, NodeInfoBlock node) { Store.SetNodeBlock(node); };
            agent.OnTargetBlock += delegate (MeshLocalEvents sender, MeshComm.TargetInformation ti) { if (sender.SelfNodeIdHex != null) Store.SetTargetBlock(sender.SelfNodeIdHex, ti); };
        }

        private void agent_OnSubscribeStateChanged(MeshLocalEvents sender)
        {
            if (sender.IsSubscribed) Store.SetSelfNodeId(sender.SelfNodeIdHex); else Store.FailedSelfContact();
        }

        private void Store_OnNodeStateUpdated(MeshStore sender, MeshStore.ActionCode action, NodeTrak node)
        {
            if (onNodeUpdate == null) return;
            if (action == MeshStore.ActionCode.Added) onNodeUpdate(this, ActionCode.Add, node);
            else if (action == MeshStore.ActionCode.Updated) onNodeUpdate(this, ActionCode.Change, node);
        }

        public void Dispose()
        {
            agent.Dispose();
            Store.OnNodeStateUpdated -= Store_OnNodeStateUpdated;
            if (onPolicyUpdate != null) Store.OnPolicyUpdated -= onPolicyUpdate;
            if (onTargetUpdate != null) Store.OnNodeTargetUpdated -= onTargetUpdate;
            Store.Dispose();
        }
    }
}
