using System;

namespace ManageabilityStack
{
    /// <summary>
    /// The firmware's system defense (circuit breaker): packet filters, and the policies that
    /// apply them to a hardware interface (0 the wired one) once enabled there. A create that
    /// fails answers the handle 0xFFFFFFFF.
    /// </summary>
    public class AmtCircuitbreaker
    {
        public enum FilterDirection : ushort { Inbound = 0, Outbound = 1 }
        // The drop filters take PowerUp, the pass filters WarmSxAy.
        public enum FilterProfile : ushort { PowerUp = 1, WarmSxAy = 2 }
        public enum EthernetFrameType : ushort { ARP = 0x0806 }
        // Which address of the packet the filter's address and mask match.
        public enum Direction : ushort { IPSource = 0, IPDestination = 1 }
        // IP protocol numbers; None matches any.
        public enum IPProtType : byte { None = 0, Ping = 1 }

        public const uint InvalidHandle = 0xFFFFFFFF;

        private CircuitBreakerService service;

        public AmtCircuitbreaker(CircuitBreakerService service) { this.service = service; }

        public CircuitBreakerPolicyInfoType[] GetCircuitBreakerPolicies()
        {
            CircuitBreakerPolicyInfoType[] policies;
            service.EnumeratePolicies(out policies);
            return policies;
        }

        public CircuitBreakerFilterInfoType[] GetCircuitBreakerFilters()
        {
            CircuitBreakerFilterInfoType[] filters;
            service.EnumerateFilters(out filters);
            return filters;
        }

        public CircuitBreakerFilterInfoType GetCircuitBreakerFilter(uint handle)
        {
            CircuitBreakerFilterInfoType info = new CircuitBreakerFilterInfoType { FilterCreationHandle = handle };
            return (service.GetFilter(handle, out info.Filter) == (uint)AmtCallStatus.SUCCESS) ? info : null;
        }

        public uint CircuitBreakerCreateFilter(CircuitBreakerFilterType filter)
        {
            uint handle;
            return (service.AddFilter(filter, out handle) == (uint)AmtCallStatus.SUCCESS) ? handle : InvalidHandle;
        }

        public AmtCallStatus CircuitBreakerRemoveFilter(uint handle) { return (AmtCallStatus)service.RemoveFilter(handle); }

        public uint CircuitBreakerCreatePolicy(CircuitBreakerPolicyType policy)
        {
            uint handle;
            return (service.AddPolicy(policy, out handle) == (uint)AmtCallStatus.SUCCESS) ? handle : InvalidHandle;
        }

        public AmtCallStatus CircuitBreakerRemovePolicy(uint handle) { return (AmtCallStatus)service.RemovePolicy(handle); }

        public AmtCallStatus CircuitBreakerEnablePolicy(uint handle, int hardwareInterface) { return (AmtCallStatus)service.SetActivePolicy(handle, (uint)hardwareInterface); }

        // Disables the policies enabled on every interface.
        public AmtCallStatus CircuitBreakerDisablePolicy() { return (AmtCallStatus)service.ClearActivePolicies(); }

        public bool IsPolicyActive(uint handle, int hardwareInterface)
        {
            uint active;
            return service.GetActivePolicy((uint)hardwareInterface, out active) == (uint)AmtCallStatus.SUCCESS && active == handle;
        }
    }
}
