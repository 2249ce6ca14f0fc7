// Stand-in for a management firmware: its system defense (circuit breaker) filters and policies,
// and the policy enabled on each hardware interface. A policy names existing filters only; a
// filter that a policy uses, and a policy that is enabled, cannot be removed.
using System.Collections.Generic;
using System.Linq;
using ManageabilityStack;

namespace AmtDeviceStandIn
{
    /// <summary>
    /// Holds filters, policies and each interface's active policy in dictionaries, changed only
    /// under a lock on the handler. Filters and policies draw handles from one counter that starts
    /// at 1, so no handle names both. Every call answers 0 on success or 1 on refusal.
    /// </summary>
    public class CircuitBreakerHandler
    {
        public Dictionary<uint, CircuitBreakerFilterType> Filters = new Dictionary<uint, CircuitBreakerFilterType>();
        public Dictionary<uint, CircuitBreakerPolicyType> Policies = new Dictionary<uint, CircuitBreakerPolicyType>();
        public Dictionary<uint, uint> Active = new Dictionary<uint, uint>(); // hardware interface -> policy
        private uint nextHandle = 1;

        public uint EnumeratePolicies(out CircuitBreakerPolicyInfoType[] Policies)
        {
            lock (this) Policies = this.Policies.Select(p => new CircuitBreakerPolicyInfoType { PolicyCreationHandle = p.Key, Policy = p.Value }).ToArray();
            return 0;
        }

        public uint AddPolicy(CircuitBreakerPolicyType Policy, out uint PolicyCreationHandle)
        {
            PolicyCreationHandle = 0;
            lock (this)
            {
                if (Policy == null || (Policy.FilterCreationHandles ?? new uint[0]).Any(h => !Filters.ContainsKey(h))) return 1;
                Policies[PolicyCreationHandle = nextHandle++] = Policy;
            }
            return 0;
        }

        public uint RemovePolicy(uint PolicyCreationHandle)
        {
            lock (this) return (Active.ContainsValue(PolicyCreationHandle) || !Policies.Remove(PolicyCreationHandle)) ? 1u : 0u;
        }

        public uint EnumerateFilters(out CircuitBreakerFilterInfoType[] Filters)
        {
            lock (this) Filters = this.Filters.Select(f => new CircuitBreakerFilterInfoType { FilterCreationHandle = f.Key, Filter = f.Value }).ToArray();
            return 0;
        }

        public uint GetFilter(uint FilterCreationHandle, out CircuitBreakerFilterType Filter)
        {
            lock (this) return Filters.TryGetValue(FilterCreationHandle, out Filter) ? 0u : 1u;
        }

        public uint AddFilter(CircuitBreakerFilterType Filter, out uint FilterCreationHandle)
        {
            FilterCreationHandle = 0;
            if (Filter == null || Filter.FilterPacket == null || Filter.FilterPacket.Item == null) return 1;
            lock (this) Filters[FilterCreationHandle = nextHandle++] = Filter;
            return 0;
        }

        public uint RemoveFilter(uint FilterCreationHandle)
        {
            lock (this) return (Policies.Values.Any(p => p.FilterCreationHandles != null && p.FilterCreationHandles.Contains(FilterCreationHandle)) || !Filters.Remove(FilterCreationHandle)) ? 1u : 0u;
        }

        public uint SetActivePolicy(uint PolicyCreationHandle, uint HardwareInterface)
        {
            lock (this)
            {
                if (!Policies.ContainsKey(PolicyCreationHandle)) return 1;
                Active[HardwareInterface] = PolicyCreationHandle;
            }
            return 0;
        }

        public uint GetActivePolicy(uint HardwareInterface, out uint PolicyCreationHandle)
        {
            lock (this) return Active.TryGetValue(HardwareInterface, out PolicyCreationHandle) ? 0u : 1u;
        }

        public uint ClearActivePolicies() { lock (this) Active.Clear(); return 0; }
    }
}
