/*
 * Reads and writes the settings of one AMT network interface, chosen by a numeric handle, over one
 * of three channels: WS-Man port-settings objects, the parent admin object's TCP/IP call on legacy
 * firmware, or the network administration service. A read builds an InterfaceDescriptorGetType
 * whose fields stay at their defaults where the source gives nothing. The interface settings and
 * the wired 802.1X profile are cached until ClearCache or a write replaces or drops them. Writes
 * pick a route by firmware revision, and the service routes commit through the security admin
 * object after a successful set. Several paths report failure as null or an AmtCallStatus code,
 * but the WS-Man paths also let exceptions through.
 */
using System;

using IAMT;

namespace ManageabilityStack {
    public class AmtNetworkAdminInterface {

        /// <summary>
        /// Used by the service-call paths; the WS-Man paths go through system.WsMan instead.
        /// </summary>
        private NetworkAdministrationService service;
        private AmtSystem system;
        /// <summary>
        /// Consulted only by the legacy read path in GetInterfaceSettings, which has a single
        /// interface and so asks the parent for TCP/IP parameters.
        /// </summary>
        private AmtNetworkAdmin parent;

        /// <summary>
        /// Index into the WS-Man port-settings enumeration and the handle passed to the
        /// per-interface service calls. Handle 0 is treated as the wired interface and anything
        /// else as wireless, and only handle 0 may change VLAN settings.
        /// </summary>
        private uint handle;
        public uint Handle { get { return handle; } }

        // Cache information.

        private InterfaceDescriptorGetType GetInterfaceSettingsCache = null;
        /// <summary>
        /// Filled by a successful read or write of the wired 802.1X profile and returned by later
        /// reads until ClearCache; null means not yet read.
        /// </summary>
        private XProfileType Get8021XWiredProfileCache = null;

        // Constructor
        public AmtNetworkAdminInterface(AmtSystem system, NetworkAdministrationService service, AmtNetworkAdmin parent, uint interfaceHandle) {
            this.service = service;
            this.system = system;
            this.parent = parent;
            this.handle = interfaceHandle;
        }

        /// <summary>
        /// Drops both caches so the next Get call goes back to the device; it contacts nothing
        /// itself.
        /// </summary>
        public void ClearCache() {
            GetInterfaceSettingsCache = null;
            Get8021XWiredProfileCache = null;
        }

        /// <summary>
        /// Warms only the interface-settings cache and swallows any failure, leaving the cache null
        /// so a later GetInterfaceSettings retries; the 802.1X profile is not prefetched.
        /// </summary>
        public void FetchCache() {
            try {
                GetInterfaceSettings();
            } catch (Exception) { }
        }

        private uint IPv4AddressToUint(string addr) {
            System.Net.IPAddress ip;
            if (System.Net.IPAddress.TryParse(addr, out ip) == false) return 0;
            return (uint)System.Net.IPAddress.NetworkToHostOrder(BitConverter.ToInt32(ip.GetAddressBytes(), 0));
        }

        /// <summary>
        /// Reverses IPv4AddressToUint: 0xC0A8010A is swapped back to network order before the
        /// IPAddress constructor, giving 192.168.1.10. Passing through uint before widening to long
        /// keeps addresses above 0x7FFFFFFF from sign-extending.
        /// </summary>
        private string UIntToIPv4Address(uint addr) {
            return new System.Net.IPAddress(((uint)System.Net.IPAddress.NetworkToHostOrder(unchecked((int)addr)))).ToString();
        }

        /// <summary>
        /// Returns the cached descriptor when present. Otherwise it reads from WS-Man if available,
        /// from the parent's TCP/IP call on non-mobile firmware of revision 2 or lower, or else
        /// from the service. A successful read is cached and the same object returned until
        /// ClearCache or a write. A failed read returns null and caches nothing, so the next call
        /// tries again.
        /// </summary>
        public InterfaceDescriptorGetType GetInterfaceSettings() {
            if (GetInterfaceSettingsCache != null) return GetInterfaceSettingsCache;

            if (system.WsMan != null) {
                System.Collections.ObjectModel.Collection<Intel.Manageability.Cim.Typed.AMT_EthernetPortSettings> results = Intel.Manageability.Cim.Typed.AMT_EthernetPortSettings.Enumerate(system.WsMan.Client);
                Intel.Manageability.Cim.Typed.AMT_EthernetPortSettings interfaceSettings;
                try {
                    // A handle past the end of the enumeration yields null instead of throwing;
                    // exceptions from Enumerate itself are not caught here.
                    interfaceSettings = results[(int)this.handle];
                } catch (Exception) {
                    return null;
                }

                InterfaceDescriptorGetType settings = new InterfaceDescriptorGetType();
                settings.IPv4Parameters = new IPv4ParametersType();

                // Fields the device leaves out stay at their defaults, 0 for addresses, so callers
                // cannot tell an absent address from 0.0.0.0.
                if (interfaceSettings.IPAddressExist) {
                    settings.IPv4Parameters.LocalAddress = IPv4AddressToUint(interfaceSettings.IPAddress);
                }
                if (interfaceSettings.SubnetMaskExist) {
                    settings.IPv4Parameters.SubnetMask = IPv4AddressToUint(interfaceSettings.SubnetMask);
                }
                if (interfaceSettings.DefaultGatewayExist) {
                    settings.IPv4Parameters.DefaultGatewayAddress = IPv4AddressToUint(interfaceSettings.DefaultGateway);
                }
                if (interfaceSettings.PrimaryDNSExist) {
                    settings.IPv4Parameters.PrimaryDnsAddress = IPv4AddressToUint(interfaceSettings.PrimaryDNS);
                }
                if (interfaceSettings.SecondaryDNSExist) {
                    settings.IPv4Parameters.SecondaryDnsAddress = IPv4AddressToUint(interfaceSettings.SecondaryDNS);
                }
                if (interfaceSettings.MACAddressExist) {
                    settings.MACAddress = interfaceSettings.MACAddress;
                }
                // DhcpEnabled is written only when true; otherwise it keeps the new object's
                // default.
                if (interfaceSettings.DHCPEnabled) {
                    settings.DhcpEnabled = interfaceSettings.DHCPEnabled;
                }

                // Handle 0 is labelled wired and reports shared MAC mode when either shared static
                // or shared dynamic IP is present and true, separate MAC mode otherwise. Every
                // other handle is reported as wireless in shared MAC mode.
                if (handle == 0) {
                    settings.HardwareAddressDescription = "Wired";
                    bool sharedStaticIp = false;
                    if (interfaceSettings.SharedStaticIpExist && (interfaceSettings.SharedStaticIp == true)) sharedStaticIp = true;
                    bool sharedDynamicIp = false;
                    if (interfaceSettings.SharedDynamicIPExist && (interfaceSettings.SharedDynamicIP == true)) sharedDynamicIp = true;

                    if (sharedStaticIp || sharedDynamicIp) {
                        settings.InterfaceMode = InterfaceModeType.SHARED_MAC_ADDRESS;
                    } else {
                        settings.InterfaceMode = InterfaceModeType.SEPARATE_MAC_ADDRESS;
                    }

                } else {
                    settings.HardwareAddressDescription = "Wireless";
                    settings.InterfaceMode = InterfaceModeType.SHARED_MAC_ADDRESS;
                }

                GetInterfaceSettingsCache = settings;
                return GetInterfaceSettingsCache;

            } else if (!system.IsMobile && (system.AmtRev <= 2)) {
                // Legacy AMT only has one network interface.
                AmtNetworkAdmin.DhcpMode DhcpMode;
                StaticIPv4ParametersType Parameters;

                AmtCallStatus ret = parent.GetTcpIpParameters(out DhcpMode, out Parameters);
                if (ret != AmtCallStatus.SUCCESS) return null;

                InterfaceDescriptorGetType settings = new InterfaceDescriptorGetType();
                // On this path the MAC mode is derived from DHCP: DHCP on reports shared MAC,
                // static addressing reports separate MAC. No MAC address is filled in.
                settings.DhcpEnabled = (DhcpMode == AmtNetworkAdmin.DhcpMode.DhcpModeEnabled);
                settings.IPv4Parameters = new IPv4ParametersType();
                settings.IPv4Parameters.DefaultGatewayAddress = Parameters.DefaultGatewayAddress;
                settings.IPv4Parameters.LocalAddress = Parameters.LocalAddress;
                settings.IPv4Parameters.PrimaryDnsAddress = Parameters.PrimaryDnsAddress;
                settings.IPv4Parameters.SecondaryDnsAddress = Parameters.SecondaryDnsAddress;
                settings.IPv4Parameters.SubnetMask = Parameters.SubnetMask;
                // The description comes from a localized resource here, while the WS-Man path uses
                // the fixed text Wired.
                settings.HardwareAddressDescription = Properties.Resources.WiredInterface;

                if (settings.DhcpEnabled) {
                    settings.InterfaceMode = InterfaceModeType.SHARED_MAC_ADDRESS;
                } else {
                    settings.InterfaceMode = InterfaceModeType.SEPARATE_MAC_ADDRESS;
                }


                GetInterfaceSettingsCache = settings;
                return GetInterfaceSettingsCache;
            } else {
                InterfaceDescriptorGetType settings;
                // The service's numeric result is cast straight to AmtCallStatus; anything but
                // SUCCESS returns null.
                AmtCallStatus ret = (AmtCallStatus)service.GetInterfaceSettings(handle, out settings);
                if (ret != AmtCallStatus.SUCCESS) return null;
                GetInterfaceSettingsCache = settings;
                return GetInterfaceSettingsCache;
            }
        }

        /// <summary>
        /// Returns UNSUPPORTED on WS-Man-only systems before trying any route. It then writes
        /// through WS-Man if present, through the newer service call on revision 3 and up or 2.5
        /// and up, and through the TCP/IP call otherwise. For example, revision 2.4 takes the last
        /// route and 2.5 the middle one. Each route drops the interface-settings cache once the
        /// write goes through.
        /// </summary>
        public AmtCallStatus SetInterfaceSettings(InterfaceDescriptorSetType descriptor) {
            if (system.WsManOnly) return AmtCallStatus.UNSUPPORTED;

            if (system.WsMan != null) {
                System.Collections.ObjectModel.Collection<Intel.Manageability.Cim.Typed.AMT_EthernetPortSettings> results = Intel.Manageability.Cim.Typed.AMT_EthernetPortSettings.Enumerate(system.WsMan.Client);
                // Unlike the read path, an index outside the enumeration throws to the caller
                // here, as do failures of Enumerate or Put.
                Intel.Manageability.Cim.Typed.AMT_EthernetPortSettings interfaceSettings = results[(int)this.handle];
                // The branch follows the descriptor, as on the older firmware below: one without
                // IPv4 parameters turns DHCP on and clears the static fields, otherwise the
                // descriptor's addresses are written.
                if (descriptor.IPv4Parameters == null) {
                    //DHCP is asked for: remove IpAddress info, DefaultGateway info, Dhcp servers info and set the DHCPEnabled flag
                    interfaceSettings.RemoveIPAddress();
                    interfaceSettings.RemoveSubnetMask();
                    interfaceSettings.RemoveDefaultGateway();
                    interfaceSettings.RemovePrimaryDNS();
                    interfaceSettings.RemoveSecondaryDNS();
                    interfaceSettings.DHCPEnabled = true;
                    // IpSyncEnabled is written unconditionally here, but in the static branch only
                    // when the object reports that it exists.
                    interfaceSettings.IpSyncEnabled = false;
                    interfaceSettings.Put();
                } else {
                    interfaceSettings.IPAddress = UIntToIPv4Address(descriptor.IPv4Parameters.LocalAddress);
                    interfaceSettings.SubnetMask = UIntToIPv4Address(descriptor.IPv4Parameters.SubnetMask);
                    interfaceSettings.DefaultGateway = UIntToIPv4Address(descriptor.IPv4Parameters.DefaultGatewayAddress);
                    interfaceSettings.PrimaryDNS = UIntToIPv4Address(descriptor.IPv4Parameters.PrimaryDnsAddress);
                    interfaceSettings.SecondaryDNS = UIntToIPv4Address(descriptor.IPv4Parameters.SecondaryDnsAddress);
                    interfaceSettings.DHCPEnabled = false;
                    if (interfaceSettings.IpSyncEnabledExist) interfaceSettings.IpSyncEnabled = false;
                    interfaceSettings.Put();
                }

                GetInterfaceSettingsCache = null;
                // No commit call follows on this route; SUCCESS means Put returned without
                // throwing.
                return AmtCallStatus.SUCCESS;
            } else if ((system.AmtRev >= 3) || ((system.AmtRev == 2) && (system.AmtRevMin >= 5))) {
                return SetInterfaceSettingsNew(descriptor);
            } else {
                // Stays 2 when the descriptor carries no IPv4 parameters and becomes 1 when it
                // does; with 2, SetInterfaceSettingsOld sends no parameter block at all.
                uint DhcpMode = 2;
                StaticIPv4ParametersType IPParameters = new StaticIPv4ParametersType();

                if (descriptor.IPv4Parameters != null) {
                    DhcpMode = 1;
                    IPParameters.LocalAddress = descriptor.IPv4Parameters.LocalAddress;
                    IPParameters.DefaultGatewayAddress = descriptor.IPv4Parameters.DefaultGatewayAddress;
                    IPParameters.PrimaryDnsAddress = descriptor.IPv4Parameters.PrimaryDnsAddress;
                    IPParameters.SecondaryDnsAddress = descriptor.IPv4Parameters.SecondaryDnsAddress;
                    IPParameters.SubnetMask = descriptor.IPv4Parameters.SubnetMask;
                    // The descriptor has no domain name, so the current one is read back from the
                    // system's network object and sent again.
                    IPParameters.DomainName = system.Network.GetDomainName();
                }

                return SetInterfaceSettingsOld (DhcpMode, IPParameters);
            }
        }

        /// <summary>
        /// The revision gate matches the one in SetInterfaceSettings, so calls through there never
        /// hit it. After a successful set the cache is dropped and the result becomes that of
        /// CommitChanges, so a failed commit is reported even though the set itself succeeded.
        /// </summary>
        private AmtCallStatus SetInterfaceSettingsNew(InterfaceDescriptorSetType descriptor) {
            if (system.WsManOnly) return AmtCallStatus.UNSUPPORTED;
            if ((system.AmtRev < 2) || ((system.AmtRev == 2) && (system.AmtRevMin < 5))) return AmtCallStatus.NOT_PERMITTED;

            AmtCallStatus ret = (AmtCallStatus)service.SetInterfaceSettings(handle, descriptor);

            if (ret == AmtCallStatus.SUCCESS) {
                GetInterfaceSettingsCache = null;
                ret = system.SecurityAdmin.CommitChanges();
            }

            return ret;
        }

        private AmtCallStatus SetInterfaceSettingsOld(uint DhcpMode, StaticIPv4ParametersType ipparams) {
            if (system.WsManOnly) return AmtCallStatus.UNSUPPORTED;
            // Accepts only firmware below 2.5, the exact complement of SetInterfaceSettingsNew.
            if ((system.AmtRev >= 3) || ((system.AmtRev == 2) && (system.AmtRevMin >= 5))) return AmtCallStatus.NOT_PERMITTED;

            // In DHCP mode the parameter object is replaced by null, so the empty static block
            // built by the caller is not sent.
            if (DhcpMode == 2) ipparams = null;
            AmtCallStatus ret = (AmtCallStatus)service.SetTcpIpParameters(DhcpMode, ipparams);
            if (ret == AmtCallStatus.SUCCESS) {
                GetInterfaceSettingsCache = null;
                ret = system.SecurityAdmin.CommitChanges();
            }
            return ret;
        }

        /// <summary>
        /// The out values are set to false and 0 first so every early return leaves them defined;
        /// any exception from the service is swallowed and NOT_PERMITTED returned.
        /// </summary>
        public AmtCallStatus GetVlanParameters(out bool VLanMode, out ushort VLanTag) {
            AmtCallStatus ret = AmtCallStatus.NOT_PERMITTED;
            VLanMode = false;
            VLanTag = 0;
            if (system.WsManOnly) return AmtCallStatus.UNSUPPORTED;
            try {
                ret = (AmtCallStatus)service.GetVlanParameters(handle, true, out VLanMode, out VLanTag);
            }
            catch (Exception) { }
            return ret;
        }

        public AmtCallStatus SetVlanParameters(bool VLanMode, ushort VLanTag) {
            // Only handle 0, the wired interface, may change VLAN settings; any other handle gets
            // NOT_PERMITTED without a call.
            if (this.handle != 0) return AmtCallStatus.NOT_PERMITTED;
            return (AmtCallStatus)service.SetVlanParameters(handle, false, VLanMode, VLanTag);
        }
        /// <summary>
        /// Gates are checked before the cache in this order: WS-Man-only gives UNSUPPORTED,
        /// revision below 3 on a non-mobile system gives NOT_PERMITTED, and core version 3.0.2
        /// gives NOT_PERMITTED. A cached profile is never returned when a gate applies, and
        /// xprofile is null on every refusal.
        /// </summary>
        public AmtCallStatus Get8021XWiredProfile(out XProfileType xprofile) {
            if (system.WsManOnly) {
                xprofile = null;
                return AmtCallStatus.UNSUPPORTED;
            }

            if (system.AmtRev < 3 && !system.IsMobile) {
                xprofile = null;
                return AmtCallStatus.NOT_PERMITTED;
            }

            //Currently, call to AMT_IEEE8021xSettings.Get for firmware version 3.0.2 and AMT_WiFiPortConfigurationService.Get
            //for Centino B version 412 and 740 cause PC to shut down.
            if (system.Info.GetCoreVersion().Equals("3.0.2")) {
                xprofile = null;
                return AmtCallStatus.NOT_PERMITTED;
            }

            if (Get8021XWiredProfileCache != null) {
                xprofile = Get8021XWiredProfileCache;
                return AmtCallStatus.SUCCESS;
            }

            AmtCallStatus ret = (AmtCallStatus)service.Get8021XWiredProfile(handle, out xprofile);

            // A successful read fills the cache, as a successful Set8021XWiredProfile does.
            if (ret == AmtCallStatus.SUCCESS) Get8021XWiredProfileCache = xprofile;
            return ret;
        }

        public AmtCallStatus Set8021XWiredProfile(XProfileType xprofile) {
            if (system.WsManOnly) return AmtCallStatus.UNSUPPORTED;
            
            if (system.AmtRev < 3 && !system.IsMobile) {
                // Only the local parameter is cleared; the caller's object is untouched.
                xprofile = null;
                return AmtCallStatus.NOT_PERMITTED;
            }

            //Currently, call to AMT_IEEE8021xSettings.Get for firmware version 3.0.2 and AMT_WiFiPortConfigurationService.Get
            //for Centino B version 412 and 740 cause PC to shut down.
            if (system.Info.GetCoreVersion().Equals("3.0.2")) return AmtCallStatus.NOT_PERMITTED;

            AmtCallStatus ret = (AmtCallStatus)service.Set8021XWiredProfile(handle, xprofile);

            // The passed profile is cached as is, without reading back what the device stored.
            if (ret == AmtCallStatus.SUCCESS) Get8021XWiredProfileCache = xprofile;
            return ret;
        }
        
    }

}
