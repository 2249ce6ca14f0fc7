/*
 * Holds IPv6 settings for a port, either built empty for a caller to fill or copied from a WS-Man
 * IPS_IPv6PortSettings instance. The copying constructor turns the instance's text into typed
 * values: address-info strings become AddressInfo entries, address strings become IPAddress
 * objects, and absent fields take fixed fallbacks. The properties only store and return their
 * fields, with no checks.
 */
using System;
using System.Text.RegularExpressions;

namespace ManageabilityStack {
    public class IPv6PortSettings {
        public enum AddressType {
            UniqueLocal = 0,
            RouterAdvertised = 1,
            DHCPv6 = 2,
            Static = 3,
            Unowned = 4,
        };
        public enum InterfaceIDType {
            Random = 0,
            IntelID = 1,
            Manual = 2,

        };
        /// <summary>
        /// One parsed entry of the current address list; State holds the single digit found in the
        /// text.
        /// </summary>
        public struct AddressInfo
        {
            public System.Net.IPAddress IPAddr;
            public AddressType Type;
            public UInt16 State;
        }
        string _instanceId;
        /// <summary>
        /// Starts as an empty collection, so an object built without arguments, or from an instance
        /// without address info, has no entries rather than null.
        /// </summary>
        System.Collections.ObjectModel.Collection<AddressInfo> _currentAddressInfo = new System.Collections.ObjectModel.Collection<AddressInfo>();
        InterfaceIDType _interfaceId;
        string _manualInterfaceId;
        System.Net.IPAddress _ipv6Address;
        System.Net.IPAddress _currentPrimaryDNS;
        System.Net.IPAddress _primaryDNS;
        System.Net.IPAddress _currentSecondaryDNS;
        System.Net.IPAddress _secondaryDNS;
        System.Net.IPAddress _currentDefaultRouter;
        System.Net.IPAddress _defaultRouter;

        #region Constructors
        /// <summary>
        /// Leaves every other field at its default: null strings and addresses, and InterfaceID as
        /// Random, the enum's zero value.
        /// </summary>
        public IPv6PortSettings()
        {
        }

        public IPv6PortSettings(Intel.Manageability.Cim.Typed.IPS_IPv6PortSettings portSettings)
        {
            // A missing instance ID becomes an empty string.
            InstanceID = portSettings.InstanceIDExist ? portSettings.InstanceID : string.Empty;
            if (portSettings.CurrentAddressInfoExist)
            {
                CurrentAddressInfo = new System.Collections.ObjectModel.Collection<AddressInfo>();
                foreach(string info in portSettings.CurrentAddressInfo)
                {
                    // The greedy first group takes everything up to the last comma, digit, comma,
                    // digit, so "fe80::1,1,0" gives address fe80::1, type RouterAdvertised and
                    // state 0. The pattern is not anchored, and strings that do not match are
                    // skipped.
                    Regex regex = new Regex(@"(?<IPv6Addr>.*),(?<AddrType>\d),(?<AddrState>\d)");
                    Match match = regex.Match(info);
                    if (!match.Success)
                    {
                        continue;
                    }
                    AddressInfo addInfo = new AddressInfo();
                    // An address that does not parse throws here and ends the constructor; a type
                    // digit from 5 to 9 does not throw but gives an AddressType value with no
                    // name.
                    addInfo.IPAddr = System.Net.IPAddress.Parse(match.Groups["IPv6Addr"].Value);
                    addInfo.Type = ((AddressType)Enum.Parse(typeof(AddressType), match.Groups["AddrType"].Value));
                    addInfo.State = Convert.ToUInt16(match.Groups["AddrState"].Value);
                    CurrentAddressInfo.Add(addInfo);
                }
            }

            // A missing interface ID type falls back to Manual; a present one is cast by number,
            // so unknown values pass through unnamed.
            InterfaceID = portSettings.InterfaceIDTypeExist ? ((InterfaceIDType)((int)portSettings.InterfaceIDType)) : InterfaceIDType.Manual;
            ManualInterfaceID = portSettings.ManualInterfaceIDExist ? portSettings.ManualInterfaceID : string.Empty;
            // Each address starts as IPv6None and is overwritten only when present. TryParse
            // writes straight into the backing field, and on text that does not parse it sets that
            // field to null, not IPv6None.
            IPv6Address = System.Net.IPAddress.IPv6None;
            if (portSettings.IPv6AddressExist) System.Net.IPAddress.TryParse(portSettings.IPv6Address, out _ipv6Address);
            CurrentPrimaryDNS = System.Net.IPAddress.IPv6None;
            if (portSettings.CurrentPrimaryDNSExist) System.Net.IPAddress.TryParse(portSettings.CurrentPrimaryDNS, out _currentPrimaryDNS);
            PrimaryDNS = System.Net.IPAddress.IPv6None;
            if (portSettings.PrimaryDNSExist) System.Net.IPAddress.TryParse(portSettings.PrimaryDNS, out _primaryDNS);
            CurrentSecondaryDNS = System.Net.IPAddress.IPv6None;
            if (portSettings.CurrentSecondaryDNSExist) System.Net.IPAddress.TryParse(portSettings.CurrentSecondaryDNS, out _currentSecondaryDNS);
            SecondaryDNS = System.Net.IPAddress.IPv6None;
            if (portSettings.SecondaryDNSExist) System.Net.IPAddress.TryParse(portSettings.SecondaryDNS, out _secondaryDNS);
            CurrentDefaultRouter = System.Net.IPAddress.IPv6None;
            if (portSettings.CurrentDefaultRouterExist) System.Net.IPAddress.TryParse(portSettings.CurrentDefaultRouter, out _currentDefaultRouter);
            DefaultRouter = System.Net.IPAddress.IPv6None;
            if (portSettings.DefaultRouterExist) System.Net.IPAddress.TryParse(portSettings.DefaultRouter, out _defaultRouter);
        }
        #endregion

        #region Properties
        public string InstanceID
        {
            get { return _instanceId; }
            set { _instanceId = value; }
       }
         public System.Collections.ObjectModel.Collection<AddressInfo> CurrentAddressInfo
        {
            get { return _currentAddressInfo; }
            // The setter accepts null, which replaces the empty collection the field starts with.
            set { _currentAddressInfo = value; }
        }
        public InterfaceIDType InterfaceID
        {
            get { return _interfaceId; }
            set { _interfaceId = value; }
        }
        public string ManualInterfaceID
        {
            get { return _manualInterfaceId; }
            set { _manualInterfaceId = value; }
        }
        public System.Net.IPAddress IPv6Address
        {
            get { return _ipv6Address; }
            set { _ipv6Address = value; }
        }
        public System.Net.IPAddress CurrentPrimaryDNS
        {
            get { return _currentPrimaryDNS; }
            set { _currentPrimaryDNS = value; }
        }
        public System.Net.IPAddress PrimaryDNS
        {
            get { return _primaryDNS; }
            set { _primaryDNS = value; }
        }
        public System.Net.IPAddress CurrentSecondaryDNS
        {
            get { return _currentSecondaryDNS; }
            set { _currentSecondaryDNS = value; }
        }
        public System.Net.IPAddress SecondaryDNS
        {
            get { return _secondaryDNS; }
            set { _secondaryDNS = value; }
        }
        public System.Net.IPAddress CurrentDefaultRouter
        {
            get { return _currentDefaultRouter; }
            set { _currentDefaultRouter = value; }
        }
        public System.Net.IPAddress DefaultRouter
        {
            get { return _defaultRouter; }
            set { _defaultRouter = value; }
        }
        #endregion
    };
}
