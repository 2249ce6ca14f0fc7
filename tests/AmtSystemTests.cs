/*
 * Integration tests that drive the program's AmtSystem, and the service objects it hands out,
 * against AmtDevice, a simulated management firmware listening on a loopback port. Where possible
 * each outcome is checked twice: through the program's own reads, and directly on the device's
 * state, such as its WS-Management instances, user table or event log. xUnit builds a new instance
 * for every test, so each test gets its own device, started as firmware 8.1.20 with user admin,
 * and Dispose stops it. A test that needs older firmware sets the device's version before
 * connecting, which sends the program down its SOAP or legacy paths. Several tests also drive the
 * program's Windows Forms dialogs, finding controls by type and caption.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using AmtDeviceStandIn;
using ManageabilityStack;
using Xunit;
using static AMTInfoBrowser.Tests.MeshSwarmServerTests;

namespace AMTInfoBrowser.Tests
{
    // AmtSystem against the management firmware stand-in.
    public class AmtSystemTests : IDisposable
    {
        /// <summary>
        /// The simulated firmware. Every test connects to it through AmtSystem and also reads or
        /// changes it directly, to set up cases and to check results.
        /// </summary>
        AmtDevice device;
        /// <summary>
        /// Loopback port the device listens on. Both Connect overloads aim AmtSystem at it, and the
        /// discovery test scans it.
        /// </summary>
        int port;

        // The firmware stand-in is started once a test; a test changes its version instead.
        public AmtSystemTests()
        {
            port = FreePort();
            // One account, admin, with the password that the Connect helpers repeat. Passing any
            // other password is how the error path is tested.
            device = new AmtDevice("admin", "P@ssw0rd", "8.1.20");
            // Start binds the port that FreePort has just released, so the device is already
            // listening when the test body runs.
            device.Start(port);
        }

        /// <summary>
        /// Gets an unused loopback port by binding to port 0 and reading the port the system
        /// assigned from LocalEndpoint. It then stops the listener so the caller can bind that port
        /// itself. The later tests also use it for the redirection and VNC ports.
        /// </summary>
        internal static int FreePort()
        {
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            return port;
        }

        /// <summary>
        /// Connects as admin with the right password after switching the device to the given
        /// firmware version; the recorded states are dropped.
        /// </summary>
        AmtSystem Connect(string version)
        {
            // Set before connecting, because AmtSystem reads the firmware version while it
            // connects.
            device.Version = version;
            return Connect("P@ssw0rd", new List<AmtSystemObjState>());
        }

        /// <summary>
        /// Runs after every test, so each device, and the port it holds, is released before the
        /// next test builds its own.
        /// </summary>
        public void Dispose() { device.Stop(); }

        AmtSystem Connect(string password, List<AmtSystemObjState> states)
        {
            AmtSystem computer = new AmtSystem("127.0.0.1", port, "admin", password, false, false);
            // The list is locked because state changes may be reported while Connect works in the
            // background, off the test's thread.
            computer.OnStateChanged += s => { lock (states) states.Add(s.State); };
            computer.Connect();
            // Connect returns before the connection finishes, hence the wait. Accepting Error as
            // well lets the wrong-password test return here too.
            WaitFor(() => computer.State == AmtSystemObjState.Connected || computer.State == AmtSystemObjState.Error);
            return computer;
        }

        /// <summary>
        /// Firmware 8.1.20 must read as major 8, minor 1 and core version 8.1, with a WS-Management
        /// client. Disconnecting drops that client. Firmware 2.6.0 still connects, but without a
        /// client and without an inventory.
        /// </summary>
        [Fact]
        public void ConnectingReadsTheFirmwareVersions()
        {
            List<AmtSystemObjState> states = new List<AmtSystemObjState>();
            AmtSystem computer = Connect("P@ssw0rd", states);
            Assert.Equal(new[] { AmtSystemObjState.Connecting, AmtSystemObjState.Connected }, states.ToArray());
            // Object arrays are compared element by element with Equals, so the types must match
            // too: 8u and 1u as uint, 8.1f as float.
            Assert.Equal(new object[] { 8u, 1u, 8.1f }, new object[] { computer.AmtRev, computer.AmtRevMin, computer.CoreVersion });
            Assert.NotNull(computer.WsMan);
            computer.Disconnect();
            Assert.Equal(AmtSystemObjState.Disconnected, computer.State);
            Assert.Null(computer.WsMan);

            // Firmware older than 3.0 has no WS-Management service.
            device.Version = "2.6.0";
            // The same states list keeps collecting, but this second connection is checked through
            // computer.State instead.
            computer = Connect("P@ssw0rd", states);
            // Version 2.6.0 splits into AmtRev 2 and AmtRevMin 6. WsMan and Assets are both null,
            // yet the state is Connected.
            Assert.Equal(new object[] { AmtSystemObjState.Connected, 2u, 6u, null, null }, new object[] { computer.State, computer.AmtRev, computer.AmtRevMin, computer.WsMan, computer.Assets });
        }

        /// <summary>
        /// A refused password gives exactly two state changes, Connecting then Error. The version
        /// is never read, so AmtRev keeps 0.
        /// </summary>
        [Fact]
        public void AWrongPasswordEndsInTheErrorState()
        {
            List<AmtSystemObjState> states = new List<AmtSystemObjState>();
            AmtSystem computer = Connect("wrong", states);
            Assert.Equal(new[] { AmtSystemObjState.Connecting, AmtSystemObjState.Error }, states.ToArray());
            Assert.Equal(0u, computer.AmtRev);
        }
    
        /// <summary>
        /// Drives the remote power commands through computer.Remote. The effect is checked by
        /// reading the power state back, and for the boot options on the device itself.
        /// </summary>
        [Fact]
        public void PowerCommandsChangeThePowerStateRead()
        {
            AmtSystem computer = Connect("P@ssw0rd", new List<AmtSystemObjState>());
            Assert.Equal(AmtRemoteControl.AmtPowerStates.PowerOn, computer.Remote.GetSystemPowerState());
            Assert.Equal(AmtCallStatus.SUCCESS, computer.Remote.SendRemoteControl(AmtRemoteControl.AG_POWER_DOWN, 343, 0, 0, 0, 0));
            Assert.Equal(AmtRemoteControl.AmtPowerStates.PowerOff, computer.Remote.GetSystemPowerState());
            Assert.NotEqual(AmtCallStatus.SUCCESS, computer.Remote.SendRemoteControl(AmtRemoteControl.AG_RESET, 343, 0, 0, 0, 0));    // nothing to reset
            Assert.Equal(AmtCallStatus.SUCCESS, computer.Remote.SendRemoteControl(AmtRemoteControl.AG_POWER_UP, 343, 0xC1, 8, 0, 1));
            Assert.Equal(AmtRemoteControl.AmtPowerStates.PowerOn, computer.Remote.GetSystemPowerState());
            // The device keeps, in order, the three values passed after 343 to the power-up
            // command; the final argument, 1, is not among them.
            Assert.Equal(new uint[] { 0xC1, 8, 0 }, device.BootOptions);
            // The boot capabilities come from the same device and must report diagnostic boot as
            // available.
            Assert.True(computer.Remote.GetBootCapabilities().ForceDiagnosticBoot);

            // A computer that no longer answers reads as Unknown.
            device.Stop();
            AmtRemoteControl.AmtPowerStates state; bool battery, lockup;
            // The failure shows up in the returned status as FAILED_WEB_CALL, separately from the
            // state that comes back through the out parameter.
            Assert.Equal(AmtCallStatus.FAILED_WEB_CALL, computer.Remote.GetSystemPowerStateEx(out state, out battery, out lockup));
            Assert.Equal(AmtRemoteControl.AmtPowerStates.Unknown, state);
        }
    
        // Firmware 8.1 is read through WS-Management, 2.6 through SOAP.
        [Theory]
        [InlineData("8.1.20", "Operating system")]
        [InlineData("2.6.0", "BIOS")]
        public void TheEventLogIsReadAndCleared(string version, string first)
        {
            // The same checks run for both versions; only the entity of the first record differs
            // between them.
            AmtSystem computer = Connect(version);
            // Eleven records: SOAP reads them ten at a time, so the last comes in a read of its own.
            device.Events.Log.AddRange(Enumerable.Repeat(device.Events.Log[2], 8));
            AmtEvent[] log = computer.Events.GetEventLog();
            // The device must hold three records before the copies are added: 3 + 8 gives these
            // 11.
            Assert.Equal(11, log.Length);
            Assert.Equal(first, log[0].EntityTypeStr);
            // Single proves there is exactly one BIOS record with sensor type 0x0F, so the copied
            // third record is a different one. The detail text is the program's rendering of that
            // record's sensor type and offset.
            Assert.Equal("System firmware progress, Sensor specific (Offset 2)", log.Single(e => e.EntityTypeStr == "BIOS" && e.EventSensorType == 0x0F).EventDetailStr);
            // The record must be stamped about two hours before now: 7200 seconds, with a window
            // of 7190 to 7260 to allow for clock and call delays.
            Assert.InRange(DateTime.Now.Subtract(log.Single(e => e.EntityTypeStr == "BIOS" && e.EventSensorType == 0x0F).TimeStamp).TotalSeconds, 7190, 7260);

            Assert.Equal(AmtCallStatus.SUCCESS, computer.Events.ClearLog());
            Assert.Empty(computer.Events.GetEventLog(true));
            // The clear is seen both in the program's fresh read and in the device's own list.
            Assert.Empty(device.Events.Log);
        }

        /// <summary>
        /// For both versions: the filter list starts empty, gains one filter, reads it back with
        /// the program's descriptions, and is empty again after removal.
        /// </summary>
        [Theory]
        [InlineData("8.1.20")]
        [InlineData("2.6.0")]
        public void AnEventFilterIsAddedAndRemoved(string version)
        {
            AmtSystem computer = Connect(version);
            Assert.Empty(computer.Events.GetEventFilters());
            // The codes are set as raw numbers; the strings expected below are the program's own
            // text for this filter and its action.
            EventFilterType filter = new EventFilterType { AlertSubscriptionPolicyID = 5, Entity = 0x17, EventSensorType = 0x05, EventType = 0x6F, EventOffset = 0x0F, FilterAction = 0x81, FilterConfiguration = 0x80 };
            Assert.Equal(AmtCallStatus.SUCCESS, computer.Events.AddEventFilter(filter));

            AmtEventFilter added = computer.Events.GetEventFilters().Single();
            // Policy ID and entity must survive the round trip as written. They are cast to byte
            // because object arrays are compared with Equals.
            Assert.Equal(new object[] { (byte)5, (byte)0x17, "System chassis, Sensor specific, Physical security", "Log event and alert" }, new object[] { added.Filter.AlertSubscriptionPolicyID, added.Filter.Entity, added.GetFilterString(), added.GetActionString() });
            Assert.Equal(AmtCallStatus.SUCCESS, computer.Events.RemoveEventFilter(added));
            Assert.Empty(computer.Events.GetEventFilters());
        }
    
        /// <summary>
        /// For both versions: reads the single redirection session in the device's access log, then
        /// switches the listener off and on, reading it back after each write.
        /// </summary>
        [Theory]
        [InlineData("8.1.20")]
        [InlineData("2.6.0")]
        public void TheRedirectionListenerIsSwitchedOffAndOn(string version)
        {
            AmtSystem computer = Connect(version);
            AmtRedirectEvent session = computer.Redirection.GetIderSessionLog().Single();
            Assert.Equal(new IPEndPoint(IPAddress.Loopback, 50123), session.ConsoleAddress);
            Assert.InRange(DateTime.Now.Subtract(session.TimeStamp).TotalMinutes, 59, 61);

            // The listener starts enabled, so writing false first makes each read-back a visible
            // change.
            Assert.True(computer.Redirection.GetRedirectionListenerState());
            Assert.Equal(AmtCallStatus.SUCCESS, computer.Redirection.SetRedirectionListenerState(false));
            Assert.False(computer.Redirection.GetRedirectionListenerState());
            Assert.Equal(AmtCallStatus.SUCCESS, computer.Redirection.SetRedirectionListenerState(true));
            Assert.True(computer.Redirection.GetRedirectionListenerState());
        }

        /// <summary>
        /// The device holds a single account, operator, before the test. Reading it fills the
        /// program's cache. A reset then replaces the whole list with two new accounts, in the
        /// order given.
        /// </summary>
        [Fact]
        public void TheUserAccountsAreReadAndReset()
        {
            AmtSystem computer = Connect("P@ssw0rd", new List<AmtSystemObjState>());
            AmtSecurityAdmin.AmtUserAcl[] users;
            Assert.Equal(AmtCallStatus.SUCCESS, computer.SecurityAdmin.GetUserAclEntries(out users));
            Assert.Equal("operator", users.Single().Username);
            Assert.True(computer.SecurityAdmin.IsCached());

            Assert.Equal(AmtCallStatus.SUCCESS, computer.SecurityAdmin.ResetUserAclEntries(new[] { new AmtSecurityAdmin.AmtUserAcl("helpdesk", "H3lpdesk!", new uint[] { 3 }), new AmtSecurityAdmin.AmtUserAcl("auditor", "Aud1tor!", new uint[] { 5, 7 }) }));
            Assert.Equal(AmtCallStatus.SUCCESS, computer.SecurityAdmin.GetUserAclEntries(out users));
            // The order of the list that was written is kept in the list that is read.
            Assert.Equal(new[] { "helpdesk", "auditor" }, users.Select(u => u.Username));
            Assert.Equal(new uint[] { 5, 7 }, users[1].Realms);
            // The password is checked on the device, because reads through the firmware do not
            // give passwords back; the accounts dialog test relies on this too.
            Assert.Equal("Aud1tor!", device.Security.Users.Values.Single(u => u.Name == "auditor").Password);
        }

        /// <summary>
        /// Compares each inventory read with the device's own WS-Management instances. The expected
        /// values follow whatever the device holds rather than being written into the test.
        /// </summary>
        [Fact]
        public void TheInventoryReadEqualsTheDevices()
        {
            AmtSystem computer = Connect("P@ssw0rd", new List<AmtSystemObjState>());
            // on takes the first instance of a CIM class on the device and the first value of one
            // of its properties.
            Func<string, string, string> on = (cimClass, name) => device.WsMan.Instances(cimClass)[0][name, 0];
            // Nothing is cached before the first read; GetBios alone makes IsCached true.
            Assert.False(computer.Assets.IsCached());
            Assert.Equal(on("CIM_BIOSElement", "Version"), computer.Assets.GetBios().Version);
            Assert.True(computer.Assets.IsCached());
            AmtHardwareComputerSystem system = computer.Assets.GetComputerSystem();
            // The chassis gives the system's manufacturer, model (as Product), version and serial
            // number. UUID.ToString gives the lower-case hyphenated form, so the device's
            // PlatformGUID must be stored in exactly that form to match.
            Assert.Equal(new[] { on("CIM_Chassis", "Manufacturer"), on("CIM_Chassis", "Model"), on("CIM_Chassis", "Version"), on("CIM_Chassis", "SerialNumber"), on("CIM_ComputerSystemPackage", "PlatformGUID") },
                new[] { system.Manufacturer, system.Product, system.Version, system.SerialNumber, system.UUID.ToString() });
            AmtHardwareBaseBoard board = computer.Assets.GetBaseBoard();
            // The base board is read from CIM_Card, with Model showing up as Product.
            Assert.Equal(new[] { on("CIM_Card", "Manufacturer"), on("CIM_Card", "Model"), on("CIM_Card", "Version"), on("CIM_Card", "SerialNumber") }, new[] { board.Manufacturer, board.Product, board.Version, board.SerialNumber });
            Assert.Equal(on("CIM_Processor", "Version"), computer.Assets.GetProcessors().Single().Version);
            // Three modules are expected, each rendered as type, size and speed; the third reads
            // as Unknown with size and speed 0.
            Assert.Equal(new[] { "DDR3 4194304 1600", "DDR3 4194304 1600", "Unknown 0 0" }, computer.Assets.GetMemoryModules().Select(m => m.Type + " " + m.Size + " " + m.Speed));
            AmtHardwareMediaDevice disk = computer.Assets.GetMediaDevices().Single();
            // The disk's size must be exactly 500107862016, and its model number is
            // CIM_MediaAccessDevice's ElementName.
            Assert.Equal(new object[] { 500107862016UL, on("CIM_MediaAccessDevice", "ElementName") }, new object[] { disk.MaxMediaSize, disk.ModelNumber });
        }

        // 8.1 goes through WS-Management; 2.6 reads the legacy parameters and writes the interface;
        // 2.0 writes the legacy parameters with the domain name.
        [Theory]
        [InlineData("8.1.20")]
        [InlineData("2.6.0")]
        [InlineData("2.0.0")]
        public void AStaticAddressIsSetAndReadBack(string version)
        {
            AmtSystem computer = Connect(version);
            InterfaceDescriptorGetType settings = computer.Network.Wired.GetInterfaceSettings();
            Assert.Equal(new object[] { false, 0xC0A80A14u, 0xFFFFFF00u }, new object[] { settings.DhcpEnabled, settings.IPv4Parameters.LocalAddress, settings.IPv4Parameters.SubnetMask });
            // A descriptor without addresses turns DHCP on; the static address below is then set on a DHCP port.
            Assert.Equal(AmtCallStatus.SUCCESS, computer.Network.Wired.SetInterfaceSettings(new InterfaceDescriptorSetType()));
            // After the empty descriptor, DHCP reads as on.
            Assert.True(computer.Network.Wired.GetInterfaceSettings().DhcpEnabled);

            IPv4ParametersType address = new IPv4ParametersType { LocalAddress = 0xC0A80A2A, SubnetMask = 0xFFFFFF00, DefaultGatewayAddress = 0xC0A80A01, PrimaryDnsAddress = 0xC0A80A01 };
            Assert.Equal(AmtCallStatus.SUCCESS, computer.Network.Wired.SetInterfaceSettings(new InterfaceDescriptorSetType { IPv4Parameters = address }));
            settings = computer.Network.Wired.GetInterfaceSettings();
            // DHCP is off again after the static write, and the secondary DNS that was never set
            // reads 0.
            Assert.Equal(new object[] { false, 0xC0A80A2Au, 0u }, new object[] { settings.DhcpEnabled, settings.IPv4Parameters.LocalAddress, settings.IPv4Parameters.SecondaryDnsAddress });
            AmtNetworkAdmin.DhcpMode mode;
            StaticIPv4ParametersType parameters;
            // The TCP/IP parameters must agree on every version, 8.1 included. The domain name
            // lab.example is not written by the test, so it comes from the device's own setup.
            Assert.Equal(AmtCallStatus.SUCCESS, computer.Network.GetTcpIpParameters(out mode, out parameters));
            Assert.Equal(new object[] { AmtNetworkAdmin.DhcpMode.DhcpModeDisabled, 0xC0A80A2Au, "lab.example" }, new object[] { mode, parameters.LocalAddress, parameters.DomainName });
        }

        [Fact]
        public void UserConsentTakesTheCodeShownOnTheComputer()
        {
            // The device requires consent for KVM and has no consent session running. Starting one
            // displays a code on the managed computer, which the test reads from the device.
            AmtSystem computer = Connect("P@ssw0rd", new List<AmtSystemObjState>());
            Assert.Equal(AmtUserConsent.OptInRequiredValues.KVM, computer.UserConsent.OptInRequired);
            Assert.Equal(AmtUserConsent.OptInStates.NotStarted, computer.UserConsent.OptInState);
            Assert.True(computer.UserConsent.StartOptIn());
            Assert.Equal(AmtUserConsent.OptInStates.Displayed, computer.UserConsent.OptInState);
            uint code = uint.Parse(device.UserConsent.Code);
            // One more than the shown code is refused. The session stays usable: the right code
            // sent afterwards is still accepted.
            Assert.False(computer.UserConsent.SendUserCode(code + 1));
            Assert.True(computer.UserConsent.SendUserCode(code));
            Assert.Equal(AmtUserConsent.OptInStates.Received, computer.UserConsent.OptInState);
        }

        // 8.1 goes through WS-Management, 4.0 through SOAP.
        [Theory]
        [InlineData("8.1.20")]
        [InlineData("4.0.0")]
        public void ARemoteAccessServerIsAddedListedAndRemoved(string version)
        {
            // For both versions: the server list starts empty, gains one server with a user name
            // and password and one with an IPv6 address, a common name and a certificate, then
            // loses the first again.
            AmtSystem computer = Connect(version);
            AmtRemoteAccessAdmin.AmtRemoteAccessServer[] servers;
            Assert.Equal(AmtCallStatus.SUCCESS, computer.RemoteAccess.GetRemoteServers(out servers));
            Assert.Empty(servers);
            // The certificate handle is the one the device gives its first
            // AMT_PublicKeyCertificate instance, so the second server names a certificate that
            // really exists for mutual authentication.
            uint certificate = WsManService.Handle(device.WsMan.Instances("AMT_PublicKeyCertificate")[0]);
            Assert.Equal(AmtCallStatus.SUCCESS, computer.RemoteAccess.AddRemoteServer(new AmtRemoteAccessAdmin.AmtRemoteAccessServer(0, "mps.lab.example", 4433, "mpsuser", "Mp$ecret1")));
            Assert.Equal(AmtCallStatus.SUCCESS, computer.RemoteAccess.AddRemoteServer(new AmtRemoteAccessAdmin.AmtRemoteAccessServer(0, IPAddress.Parse("fd00::10"), "mps2.lab.example", 4434, certificate)));

            Assert.Equal(AmtCallStatus.SUCCESS, computer.RemoteAccess.GetRemoteServers(out servers));
            // Servers come back in the order they were added; the first keeps its user name and
            // password.
            Assert.Equal(new object[] { "mps.lab.example", (ushort)4433, "mpsuser", "Mp$ecret1" }, new object[] { servers[0].ServerName, servers[0].Port, servers[0].Username, servers[0].Password });
            // The certificate server has no user name; its address, common name and certificate
            // handle come back as given.
            Assert.Equal(new object[] { IPAddress.Parse("fd00::10"), "mps2.lab.example", certificate, null }, new object[] { servers[1].ServerAddress, servers[1].ServerCommonName, servers[1].MutualAuthCertHandle, servers[1].Username });
            // Read straight from the device for both versions, so the 4.0 path too must leave the
            // server among its AMT_ManagementPresenceRemoteSAP instances.
            Assert.Equal("4", device.WsMan.Instances("AMT_ManagementPresenceRemoteSAP")[1]["InfoFormat", 0]);    // an IPv6 address

            Assert.Equal(AmtCallStatus.SUCCESS, computer.RemoteAccess.RemoveRemoteServer(servers[0]));
            Assert.Equal(AmtCallStatus.SUCCESS, computer.RemoteAccess.GetRemoteServers(out servers));
            Assert.Equal("mps2.lab.example", servers.Single().ServerCommonName);

            // A server kept with a common name and a host name, not an address, is left out; the others are listed.
            Assert.Equal(AmtCallStatus.SUCCESS, computer.RemoteAccess.AddRemoteServer(new AmtRemoteAccessAdmin.AmtRemoteAccessServer(0, "mps3.lab.example", 4435, "mpsuser", "Mp$ecret1")));
            // The common name is written into the device's stored instance directly, bypassing the
            // program, to make a server that has both a host name and a common name.
            device.WsMan.Instances("AMT_ManagementPresenceRemoteSAP").Single(i => i["AccessInfo", 0] == "mps3.lab.example").Set("CN", "mps3.lab.example");
            Assert.Equal(AmtCallStatus.SUCCESS, computer.RemoteAccess.GetRemoteServers(out servers));
            Assert.Contains(servers, s => s.ServerCommonName == "mps2.lab.example");
            Assert.DoesNotContain(servers, s => s.ServerCommonName == "mps3.lab.example");
        }

        [Fact]
        public void AUserInitiatedSwitchIsReadAgainAfterAChange()
        {
            // Switching interface 1 off is read back both through the program and on the device.
            // Reading interface 2 is refused outright.
            AmtSystem computer = Connect("P@ssw0rd", new List<AmtSystemObjState>());
            bool enabled;
            Assert.Equal(AmtCallStatus.SUCCESS, computer.RemoteAccess.EnableUserInitiatedInterface(1, false));
            Assert.Equal(AmtCallStatus.SUCCESS, computer.RemoteAccess.GetUserInitiatedInterfaceConfiguration(1, out enabled));
            Assert.False(enabled);
            // 32769 is 32768 + 1. By the EnabledState encoding of
            // AMT_UserInitiatedConnectionService, connections started from the BIOS stay allowed
            // and those from the operating system do not.
            Assert.Equal("32769", device.WsMan.Instances("AMT_UserInitiatedConnectionService")[0]["EnabledState", 0]);
            Assert.Equal(AmtCallStatus.NOT_PERMITTED, computer.RemoteAccess.GetUserInitiatedInterfaceConfiguration(2, out enabled));
        }

        /// <summary>
        /// Builds one system defense filter and a policy that uses it, then enables both and reads
        /// them back. It shows that neither can be removed while in use, and takes them down in
        /// order: disable, then the policy, then the filter.
        /// </summary>
        [Fact]
        public void ASystemDefensePolicyIsAppliedAndTakenDown()
        {
            AmtCircuitbreaker defense = Connect("8.1.20").CircuitBreaker;
            CircuitBreakerPacketTCPType tcp = new CircuitBreakerPacketTCPType
            {
                IPPacket = new CircuitBreakerIPPacketType { Item = new CircuitBreakerIPv4Type { IPv4Desc = new CircuitBreakerIPv4AddressAndMaskType { Address = "192.168.10.0", AddressMask = "255.255.255.0", IPAddressDirection = (ushort)AmtCircuitbreaker.Direction.IPSource } } },
                IPLayeredPort = new CircuitBreakerIPLayeredPortType { Item = new CircuitBreakerIPLayeredPortRangeType { PortMin = 100, PortMax = 200 } }
            };
            uint filter = defense.CircuitBreakerCreateFilter(new CircuitBreakerFilterType { FilterName = "DrTcp100-200", FilterProfile = (ushort)AmtCircuitbreaker.FilterProfile.PowerUp, FilterPacket = new CircuitBreakerPacketType { Item = tcp } });
            // The policy names the filter by the handle just returned. It sets count on the
            // anti-spoofing filter and drop on the transmit default, and leaves the receive
            // default empty.
            CircuitBreakerPolicyType policy = new CircuitBreakerPolicyType { PolicyName = "Lab", PolicyPrecedence = 1, FilterCreationHandles = new[] { filter }, AntiSpoofingFilter = new CircuitBreakerAntiSpoofingFilterType { ActionCount = true }, DefaultRXFilter = new CircuitBreakerDefaultFilterType(), DefaultTXFilter = new CircuitBreakerDefaultFilterType { ActionDrop = true } };
            uint handle = defense.CircuitBreakerCreatePolicy(policy);
            // The second argument is 0 here, as it is in the IsPolicyActive check.
            Assert.Equal(AmtCallStatus.SUCCESS, defense.CircuitBreakerEnablePolicy(handle, 0));
            Assert.True(defense.IsPolicyActive(handle, 0));

            CircuitBreakerPolicyInfoType read = defense.GetCircuitBreakerPolicies().Single();
            Assert.Equal(new object[] { "Lab", true, true, filter }, new object[] { read.Policy.PolicyName, read.Policy.AntiSpoofingFilter.ActionCount, read.Policy.DefaultTXFilter.ActionDrop, read.Policy.FilterCreationHandles.Single() });
            CircuitBreakerPacketTCPType readTcp = (CircuitBreakerPacketTCPType)defense.GetCircuitBreakerFilter(filter).Filter.FilterPacket.Item;
            // The TCP filter read back still holds its source network and its upper port.
            Assert.Equal(new object[] { "192.168.10.0", (ushort)200 }, new object[] { ((CircuitBreakerIPv4Type)readTcp.IPPacket.Item).IPv4Desc.Address, ((CircuitBreakerIPLayeredPortRangeType)readTcp.IPLayeredPort.Item).PortMax });

            // An enabled policy, and a filter that a policy uses, stay until they are released.
            Assert.NotEqual(AmtCallStatus.SUCCESS, defense.CircuitBreakerRemovePolicy(handle));
            Assert.NotEqual(AmtCallStatus.SUCCESS, defense.CircuitBreakerRemoveFilter(filter));
            // Disabling releases the policy. Removal then goes policy first, because the filter is
            // in use until that policy is gone.
            defense.CircuitBreakerDisablePolicy();
            Assert.False(defense.IsPolicyActive(handle, 0));
            Assert.Equal(AmtCallStatus.SUCCESS, defense.CircuitBreakerRemovePolicy(handle));
            Assert.Equal(AmtCallStatus.SUCCESS, defense.CircuitBreakerRemoveFilter(filter));
            Assert.Empty(defense.GetCircuitBreakerFilters());
            // Both are gone now. Creating the same policy again, which still names the removed
            // filter's handle, gives InvalidHandle.
            Assert.Equal(AmtCircuitbreaker.InvalidHandle, defense.CircuitBreakerCreatePolicy(policy));
        }

        [Fact]
        public void TheComputerListKeepsPasswordsOnlyWhereAskedTo()
        {
            // Two computers: the first is built with the fifth constructor argument true, the
            // second with it false and with TLS on.
            System.Collections.ArrayList list = new System.Collections.ArrayList
            {
                new AmtSerialSystemSettings(new AmtSystem("lab-pc1", 16992, "admin", "P@ssw0rd", true, false)),
                new AmtSerialSystemSettings(new AmtSystem("lab-pc2", 16993, "operator", "Op3rator!", false, false) { UseTls = true })
            };
            // The list goes through the program's SOAP serialization and back, and each entry is
            // turned into an AmtSystem again with GetSystem.
            AmtSystem[] read = ((System.Collections.ArrayList)Utils.UnserializeSoap(Utils.SerializeSoap(list))).Cast<AmtSerialSystemSettings>().Select(s => s.GetSystem()).ToArray();
            Assert.Equal(new object[] { "lab-pc1", 16992, "admin", "P@ssw0rd", false }, new object[] { read[0].HostName, read[0].Port, read[0].Username, read[0].Password, read[0].UseTls });
            // Host, port, user name and TLS flag survive for both, but only the first keeps its
            // password; the second comes back with null.
            Assert.Equal(new object[] { "lab-pc2", 16993, "operator", null, true }, new object[] { read[1].HostName, read[1].Port, read[1].Username, read[1].Password, read[1].UseTls });
        }

        [Fact]
        public void DiscoveryFindsTheFirmwareInTheRange()
        {
            ManageabilityStack.Properties.Settings.Default.DiscoveryRange = "127.0.0.0/30";
            try
            {
                AmtDiscovery2 discovery = new AmtDiscovery2();
                List<string> events = new List<string>();
                discovery.OnDiscoveryEvent += (d, ep, e, c) => { lock (events) events.Add(e + (c == null ? "" : " " + c.Hostname + " " + c.Info)); };
                Assert.Equal(2, discovery.CalcNoOfMachines());
                // The events are checked at once, with no wait, and IsRunning is already false, so
                // Start returns only when the scan is over.
                discovery.Start(port);
                Assert.Equal(new[] { "Progress", "Done" }, new[] { events.First(), events.Last() });
                // The middle three events are sorted first, so their order does not matter: two
                // Discovery events and one New event for localhost carrying the device's version
                // string.
                Assert.Equal(new[] { "Discovery", "Discovery", "New localhost Intel(R) Active Management Technology 8.1.20" }, events.Skip(1).Take(3).OrderBy(e => e));
                Assert.False(discovery.IsRunning);
            }
            finally { ManageabilityStack.Properties.Settings.Default.DiscoveryRange = ""; }
        }

        [Fact]
        public void TheAccountsDialogChangesTheAccounts()
        {
            // The accounts dialog, opened on the device's list, changes operator's password and
            // adds viewer with one realm. The list it returns is written back, and the device then
            // holds exactly these two accounts.
            AmtSystem computer = Connect("8.1.20");
            AmtSecurityAdmin.AmtUserAcl[] users;
            computer.SecurityAdmin.GetUserAclEntries(out users);
            using (ManageabilityControls.AccessControlSetupForm form = new ManageabilityControls.AccessControlSetupForm(users, true))
            {
                form.Show();
                // Buttons are found by their caption, so the captions are part of what this test
                // checks.
                Func<string, System.Windows.Forms.Button> button = text => form.Controls.OfType<System.Windows.Forms.Button>().Single(b => b.Text == text);
                // The first text box takes the user name and the second the password, by their
                // order in Controls.
                System.Windows.Forms.TextBox[] boxes = form.Controls.OfType<System.Windows.Forms.TextBox>().ToArray();
                // The firmware gave no password back: the list cannot be written without one.
                Assert.False(button("OK").Enabled);
                // With operator selected, Add / Change applies the typed password to that account.
                form.Controls.OfType<System.Windows.Forms.ListView>().Single().Items[0].Selected = true;
                boxes[1].Text = "N3wPass!";
                button("Add / Change").PerformClick();
                boxes[0].Text = "viewer"; boxes[1].Text = "V1ewer!";
                System.Windows.Forms.CheckedListBox realms = form.Controls.OfType<System.Windows.Forms.CheckedListBox>().Single();
                // Only the realm shown as General information is checked; on the device it comes
                // out as realm 13.
                for (int i = 0; i < realms.Items.Count; i++) realms.SetItemChecked(i, (string)realms.Items[i] == "General information");
                button("Add / Change").PerformClick();
                // Every account now has a password, so OK becomes enabled.
                Assert.True(button("OK").Enabled);
                button("OK").PerformClick();
                // The dialog's aclArray is the list that OK leaves for the caller to write.
                Assert.Equal(AmtCallStatus.SUCCESS, computer.SecurityAdmin.ResetUserAclEntries(form.aclArray));
            }
            // operator keeps its realms 5 and 6 from the device and has the new password.
            Assert.Equal(new[] { "operator N3wPass! 5,6", "viewer V1ewer! 13" }, device.Security.Users.Values.Select(u => u.Name + " " + u.Password + " " + string.Join(",", u.Realms)));
        }

        [Fact]
        public void TheAlarmClockPowersTheComputerUp()
        {
            // With the computer powered off, the alarm dialog sets an alarm for tomorrow, clears
            // it, then sets one a minute in the past, which powers the computer up.
            AmtSystem computer = Connect("8.1.20");
            computer.Remote.SendRemoteControl(AmtRemoteControl.AG_POWER_DOWN, 343, 0, 0, 0, 0);
            using (ManageabilityControls.SetAlarmForm form = new ManageabilityControls.SetAlarmForm(computer))
            {
                form.Show();
                Func<string, System.Windows.Forms.Button> button = text => form.Controls.OfType<System.Windows.Forms.Button>().Single(b => b.Text == text);
                System.Windows.Forms.DateTimePicker time = form.Controls.OfType<System.Windows.Forms.DateTimePicker>().Single();
                Assert.False(button("Clear").Enabled);
                time.Value = DateTime.Now.AddDays(1);
                button("Set").PerformClick();
                // An alarm a day ahead leaves the computer off.
                Assert.Equal(AmtRemoteControl.AmtPowerStates.PowerOff, computer.Remote.GetSystemPowerState());
                button("Clear").PerformClick();
                // Clearing leaves the device's NextAMTAlarmTime empty.
                Assert.Equal("", device.WsMan.Instances("AMT_AlarmClockService")[0]["NextAMTAlarmTime", 0]);
                time.Value = DateTime.Now.AddMinutes(-1);
                button("Set").PerformClick();
            }
            // Checked after the dialog is closed: an alarm time already past makes the device
            // power the computer on.
            Assert.Equal(AmtRemoteControl.AmtPowerStates.PowerOn, computer.Remote.GetSystemPowerState());
        }

        // The VNC server is x11vnc on the test's X display.
        [Fact]
        public void TheRemoteDesktopProxyReachesTheScreenThroughTheFirmware()
        {
            // Routes a VNC server through the device's redirection port to the program's remote
            // desktop proxy, and checks that only the right password gets the server's greeting.
            // It then uses the settings dialog to turn the remote desktop off. Last, a hand-driven
            // firmware checks that the proxy waits for a reply split across two reads.
            AmtSystem computer = Connect("8.1.20");
            int vnc = FreePort();
            device.Redirection.VncPort = vnc;
            // The assignment's value is passed to Start, so the device listens on the same port
            // the program is told to use.
            device.Redirection.Start(computer.RedirectionOverridePort = FreePort());
            Assert.True(ManageabilityControls.RemoteDesktopViewerForm.RunViewerPossible(computer));
            // x11vnc listens on localhost only, on the chosen port, with no VNC password, and
            // keeps running after each client leaves. Whether a viewer gets the greeting therefore
            // depends on the program's password alone.
            using (System.Diagnostics.Process x11vnc = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("x11vnc", "-display " + Environment.GetEnvironmentVariable("DISPLAY") + " -rfbport " + vnc + " -localhost -nopw -forever -quiet") { UseShellExecute = false }))
            {
                try
                {
                    // Waits until x11vnc accepts a TCP connection before any proxy session starts.
                    WaitFor(() => { try { new TcpClient("127.0.0.1", vnc).Close(); return true; } catch (SocketException) { return false; } });
                    // greeting sets the password the program will use and connects a viewer to the
                    // proxy. It returns the first 12 bytes, the length of "RFB 003.008\n", or
                    // fewer if the session ends sooner.
                    Func<string, string> greeting = password =>
                    {
                        computer.Password = password;
                        // The proxy goes on listening on the port that its first start gave.
                        using (TcpClient viewer = new TcpClient("127.0.0.1", computer.RemoteDesktop.Proxy.Start()))
                        {
                            // The 10-second timeout keeps a silent session from hanging the test;
                            // a timeout surfaces as the IOException caught below, and whatever was
                            // read so far is returned.
                            viewer.ReceiveTimeout = 10000;
                            byte[] b = new byte[12];
                            int n = 0;
                            // A session that the proxy ends may end with a reset.
                            try { for (int r; n < b.Length && (r = viewer.GetStream().Read(b, n, b.Length - n)) > 0; n += r) { } }
                            catch (System.IO.IOException) { }
                            return System.Text.Encoding.ASCII.GetString(b, 0, n);
                        }
                    };
                    Assert.Equal("RFB 003.008\n", greeting("P@ssw0rd"));
                    // A wrong password gets no bytes at all.
                    Assert.Equal("", greeting("wrong"));
                    // The settings dialog turns the remote desktop off and sets the standard port's password.
                    using (ManageabilityControls.RemoteDesktopEditForm form = new ManageabilityControls.RemoteDesktopEditForm(computer))
                    {
                        form.Show();
                        System.Windows.Forms.CheckBox[] boxes = form.Controls.OfType<System.Windows.Forms.CheckBox>().ToArray();
                        // At the start the first box is on and the second off; the test turns the
                        // first off and the second on.
                        Assert.Equal(new[] { true, false }, boxes.Select(b => b.Checked));
                        boxes[0].Checked = false; boxes[1].Checked = true;
                        form.Controls.OfType<System.Windows.Forms.TextBox>().Single().Text = "Vnc-P4ss";
                        form.Controls.OfType<System.Windows.Forms.Button>().Single(b => b.Text == "OK").PerformClick();
                        Assert.Equal(System.Windows.Forms.DialogResult.OK, form.DialogResult);
                    }
                    // The device now has port 5900 enabled and holds the typed password.
                    Assert.Equal(new[] { "true", "Vnc-P4ss" }, new[] { "Is5900PortEnabled", "RFBPassword" }.Select(n => device.WsMan.Instances("IPS_KVMRedirectionSettingData")[0][n, 0]));
                    // With the remote desktop switched off, even the right password gets no
                    // greeting.
                    Assert.Equal("", greeting("P@ssw0rd"));

                    // A firmware whose list of methods comes after its header, in a later read: the proxy waits for it.
                    TcpListener firmware = new TcpListener(IPAddress.Loopback, 0);
                    firmware.Start();
                    // This listener now plays the firmware, and the override port sends the proxy
                    // to it.
                    computer.RedirectionOverridePort = ((IPEndPoint)firmware.LocalEndpoint).Port;
                    using (TcpClient viewer = new TcpClient("127.0.0.1", computer.RemoteDesktop.Proxy.Start()))
                    using (TcpClient proxy = firmware.AcceptTcpClient())
                    {
                        NetworkStream s = proxy.GetStream();
                        s.ReadTimeout = 10000;
                        // read collects exactly length bytes unless the stream ends first. With
                        // the 10-second ReadTimeout, a stalled proxy fails with an exception
                        // instead of hanging.
                        Func<int, byte[]> read = length => { byte[] b = new byte[length]; for (int n = 0, r; n < length && (r = s.Read(b, n, length - n)) > 0; n += r) { } return b; };
                        read(8);
                        s.Write(new byte[] { 0x11, 0, 0, 0, 0x4B, 0x56, 0x4D, 0x52, 0, 0, 0, 0, 0 }, 0, 13);
                        read(9);
                        s.Write(new byte[] { 0x14, 0, 0, 0, 0, 2, 0, 0, 0 }, 0, 9);
                        // The pause makes the last two bytes arrive apart from the nine before
                        // them, so the proxy must wait for a later read.
                        System.Threading.Thread.Sleep(300);
                        s.Write(new byte[] { 1, 4 }, 0, 2);
                        Assert.Equal(4, read(9)[4]);    // digest, the better of the two
                    }
                    firmware.Stop();
                }
                finally { x11vnc.Kill(); }
            }
        }

        // As the program's storage commands use it: write a file's block, read it back, erase.
        [Fact]
        public void AFileIsKeptInTheThirdPartyStorageAndErased()
        {
            // Before anything is registered, the application cannot be found. Once a block is
            // allocated it can be, and the test then writes the block, reads it back, checks the
            // allocation limit and erases everything.
            AmtStorage storage = Connect("8.1.20").Storage;
            Assert.Null(storage.LocateApplication("myEnterprise", "myVendor", "myApplication"));
            storage.AddEnterpriseEntry("myEnterprise");
            // The entry is added with 196608. Later, the 8192 already allocated plus 196608 more
            // requested comes to 204800, which is over that and is refused.
            storage.AddStorageFpaclEntry("myVendor", "myApplication", 196608);
            AmtStorageBlock block;
            Assert.Equal(AmtStorageWrapper.AmtStorageStatus.Success, storage.AllocateBlock("myEnterprise", "myVendor", "myApplication", Guid.Empty, "myStorageBlock", 8192, out block));
            AmtApplication application = storage.LocateApplication("myEnterprise", "myVendor", "myApplication");
            block = storage.GetStorageBlocks(application).Single();
            // Total allocated storage equals the single block's 8192.
            Assert.Equal(new object[] { "myStorageBlock", 8192u, 8192u }, new object[] { block.Name, block.Size, storage.GetStorageAttributes().TotalAllocatedStorage });
            // 5000 bytes, each i * 7 truncated to its low byte, fill part of the 8192-byte block.
            byte[] data = Enumerable.Range(0, 5000).Select(i => (byte)(i * 7)).ToArray();
            Assert.Equal(AmtStorageWrapper.AmtStorageStatus.Success, block.WriteBlock(data));
            // Only the first 5000 bytes, the part that was written, are compared.
            Assert.Equal(data, block.ReadBlock().Take(5000));
            // An application's blocks stay within its allocation entry.
            Assert.NotEqual(AmtStorageWrapper.AmtStorageStatus.Success, storage.AllocateBlock(application, "more", 196608, out block));

            // Removing the application and then the enterprise entry frees everything, so the
            // total drops to 0.
            Assert.Equal(AmtCallStatus.SUCCESS, storage.RemoveApplication(storage.GetRegisteredApplications().Single()));
            Assert.Equal(AmtCallStatus.SUCCESS, storage.RemoveEnterpriseEntry(storage.GetEnterpriseEntries().Single()));
            Assert.Equal(0u, storage.GetStorageAttributes().TotalAllocatedStorage);
        }

        [Fact]
        public void TheSerialConsoleAnswersOverSerialOverLan()
        {
            // Opens a serial-over-LAN session through the device's redirection port, types a
            // command and exchanges a data block with the agent on the managed computer. It then
            // watches the process monitor list this test's own process, and finally shows a new
            // session refused once serial-over-LAN is switched off.
            AmtSystem computer = Connect("8.1.20");
            device.Redirection.Start(computer.RedirectionOverridePort = FreePort());
            Assert.True(AmtRedirectorWrapper.CheckRedirectionWrapper());
            System.Text.StringBuilder text = new System.Text.StringBuilder();
            List<string> blocks = new List<string>();
            using (SerialHighDriver serial = new SerialHighDriver(computer.RedirectorWrapper))
            {
                // Characters and data blocks arrive through separate events. Each handler locks
                // its collection because the events may be raised off the test's thread.
                serial.ProcessCharEvent += (s, data) => { lock (text) text.Append(System.Text.Encoding.ASCII.GetString(data)); };
                serial.ProcessDataBlockEvent += (s, name, data) => { lock (blocks) blocks.Add(name + " " + System.Text.Encoding.UTF8.GetString(data)); };
                Assert.Equal(AmtRedirectorWrapper.IMRResult.Success, serial.Start());
                serial.Write(System.Text.Encoding.ASCII.GetBytes("dir\r"));
                // The device echoes the command and prints a new prompt, so the text ends with the
                // echo, a line break and the next prompt.
                WaitFor(() => { lock (text) return text.ToString().EndsWith("> dir\r\n> "); });
                // The computer's agent answers data blocks in the same link.
                serial.WriteDataBlock("INFO", null);
                WaitFor(() => { lock (blocks) return blocks.Count == 1; });
                Assert.Equal("INFO DIAG,PROC,TCP,EXEC,DEVM,FILE,CONS", blocks[0]);
                // The data block's reply goes only to ProcessDataBlockEvent, never into the
                // character stream.
                Assert.DoesNotContain("INFO", text.ToString());
                // The process monitor lists the computer's processes (this test's among them).
                using (ManageabilityControls.ProcessMonitorForm form = new ManageabilityControls.ProcessMonitorForm(serial, computer))
                {
                    form.Show();
                    // The managed computer here is the machine running the test, so the test's own
                    // process ID must show up in the list.
                    string self = System.Diagnostics.Process.GetCurrentProcess().Id.ToString();
                    // DoEvents lets the form handle its pending messages between checks, so the
                    // list can fill while the test waits.
                    WaitFor(() => { System.Windows.Forms.Application.DoEvents(); return form.Controls.OfType<System.Windows.Forms.ListView>().Single().Items.Cast<System.Windows.Forms.ListViewItem>().Any(i => i.Text == self); });
                }
            }
            // With serial-over-LAN switched off on the firmware, the session is refused.
            computer.SecurityAdmin.SetEnabledInterfaces(new AmtSecurityAdmin.EnabledInterfaces { SerialOverLAN = false, IdeRedirection = true });
            // IDE redirection stays on, but with serial-over-LAN off a new driver is refused at
            // Start.
            Assert.Equal(AmtRedirectorWrapper.IMRResult.Refused, new SerialHighDriver(computer.RedirectorWrapper).Start());
        }

        [Fact]
        public void ATcpPortIsForwardedThroughTheSerialLink()
        {
            // Forwards a local TCP port through the serial link to a service that the managed
            // computer reaches. The mapping is added through the redirector's window, and the test
            // checks the data, the counters and the end of the connection.
            AmtSystem computer = Connect("8.1.20");
            device.Redirection.Start(computer.RedirectionOverridePort = FreePort());
            // A service that the managed computer reaches: it answers five bytes upper-cased.
            TcpListener service = new TcpListener(IPAddress.Loopback, 0);
            service.Start();
            // A background thread does not keep the process alive, so a test that fails before
            // connecting leaves no thread behind.
            new System.Threading.Thread(() =>
            {
                using (TcpClient c = service.AcceptTcpClient())
                {
                    byte[] b = new byte[5];
                    // Loops until all five bytes are in, since one Read may return fewer.
                    for (int n = 0; n < 5;) n += c.GetStream().Read(b, n, 5 - n);
                    byte[] upper = System.Text.Encoding.ASCII.GetBytes(System.Text.Encoding.ASCII.GetString(b).ToUpperInvariant());
                    c.GetStream().Write(upper, 0, 5);
                }
            }) { IsBackground = true }.Start();
            string mapping = FreePort() + ":127.0.0.1:" + ((IPEndPoint)service.LocalEndpoint).Port;
            using (SerialHighDriver serial = new SerialHighDriver(computer.RedirectorWrapper))
            using (TcpRedirector redirector = new TcpRedirector(serial, null))
            {
                serial.Start();
                // The mapping is added in the redirector's window.
                using (ManageabilityControls.TcpRedirectForm form = new ManageabilityControls.TcpRedirectForm(redirector, computer))
                {
                    form.Show();
                    System.Windows.Forms.TextBox[] boxes = form.Controls.OfType<System.Windows.Forms.TextBox>().ToArray();
                    string[] parts = mapping.Split(':');
                    // The three text boxes take the local port, host and remote port in that
                    // order.
                    boxes[0].Text = parts[0]; boxes[1].Text = parts[1]; boxes[2].Text = parts[2];
                    form.Controls.OfType<System.Windows.Forms.Button>().Single(b => b.Text == "Add").PerformClick();
                    Assert.Single(form.Controls.OfType<System.Windows.Forms.ListView>().Single().Items);
                }
                // The mapping string given back matches the one entered through the form.
                Assert.Equal(mapping, redirector.GetMappingString());
                int connections = 0, sent = 0, received = 0;
                using (TcpClient client = new TcpClient("127.0.0.1", int.Parse(mapping.Split(':')[0])))
                {
                    client.GetStream().Write(System.Text.Encoding.ASCII.GetBytes("hello"), 0, 5);
                    byte[] b = new byte[5];
                    client.ReceiveTimeout = 10000;
                    for (int n = 0; n < 5;) n += client.GetStream().Read(b, n, 5 - n);
                    Assert.Equal("HELLO", System.Text.Encoding.ASCII.GetString(b));
                    redirector.GetStats(out connections, out sent, out received);
                    // One connection, with five bytes sent and five received.
                    Assert.Equal(new[] { 1, 5, 5 }, new[] { connections, sent, received });
                }
                // The service closed its side: the connection ends here too.
                WaitFor(() => { redirector.GetStats(out connections, out sent, out received); return connections == 0; });
            }
            service.Stop();
        }
    }
}
