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
        AmtDevice device;
        int port;

        public AmtSystemTests() { Start("8.1.20"); }

        void Start(string version)
        {
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            device = new AmtDevice("admin", "P@ssw0rd", version);
            device.Start(port);
        }

        public void Dispose() { device.Stop(); }

        AmtSystem Connect(string password, List<AmtSystemObjState> states)
        {
            AmtSystem computer = new AmtSystem("127.0.0.1", port, "admin", password, false, false);
            computer.OnStateChanged += s => { lock (states) states.Add(s.State); };
            computer.Connect();
            WaitFor(() => computer.State == AmtSystemObjState.Connected || computer.State == AmtSystemObjState.Error);
            return computer;
        }

        [Fact]
        public void ConnectingReadsTheFirmwareVersions()
        {
            List<AmtSystemObjState> states = new List<AmtSystemObjState>();
            AmtSystem computer = Connect("P@ssw0rd", states);
            Assert.Equal(new[] { AmtSystemObjState.Connecting, AmtSystemObjState.Connected }, states.ToArray());
            Assert.Equal(new object[] { 8u, 1u, 8.1f }, new object[] { computer.AmtRev, computer.AmtRevMin, computer.CoreVersion });
            Assert.NotNull(computer.WsMan);
            computer.Disconnect();
            Assert.Equal(AmtSystemObjState.Disconnected, computer.State);
            Assert.Null(computer.WsMan);

            // Firmware older than 3.0 has no WS-Management service.
            device.Stop();
            Start("2.6.0");
            computer = Connect("P@ssw0rd", states);
            Assert.Equal(new object[] { AmtSystemObjState.Connected, 2u, 6u, null }, new object[] { computer.State, computer.AmtRev, computer.AmtRevMin, computer.WsMan });
        }

        [Fact]
        public void AWrongPasswordEndsInTheErrorState()
        {
            List<AmtSystemObjState> states = new List<AmtSystemObjState>();
            AmtSystem computer = Connect("wrong", states);
            Assert.Equal(new[] { AmtSystemObjState.Connecting, AmtSystemObjState.Error }, states.ToArray());
            Assert.Equal(0u, computer.AmtRev);
        }
    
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
            Assert.Equal(new uint[] { 0xC1, 8, 0 }, device.BootOptions);
            Assert.True(computer.Remote.GetBootCapabilities().ForceDiagnosticBoot);

            // A computer that no longer answers reads as Unknown.
            device.Stop();
            AmtRemoteControl.AmtPowerStates state; bool battery, lockup;
            Assert.Equal(AmtCallStatus.FAILED_WEB_CALL, computer.Remote.GetSystemPowerStateEx(out state, out battery, out lockup));
            Assert.Equal(AmtRemoteControl.AmtPowerStates.Unknown, state);
        }
    
        // Firmware 8.1 is read through WS-Management, 2.6 through SOAP.
        [Theory]
        [InlineData("8.1.20", "Operating system")]
        [InlineData("2.6.0", "BIOS")]
        public void TheEventLogIsReadAndCleared(string version, string first)
        {
            device.Stop();
            Start(version);
            AmtSystem computer = Connect("P@ssw0rd", new List<AmtSystemObjState>());
            AmtEvent[] log = computer.Events.GetEventLog();
            Assert.Equal(3, log.Length);
            Assert.Equal(first, log[0].EntityTypeStr);
            Assert.Equal("System firmware progress, Sensor specific (Offset 2)", log.Single(e => e.EntityTypeStr == "BIOS" && e.EventSensorType == 0x0F).EventDetailStr);
            Assert.InRange(DateTime.Now.Subtract(log.Single(e => e.EntityTypeStr == "BIOS" && e.EventSensorType == 0x0F).TimeStamp).TotalSeconds, 7190, 7260);

            Assert.Equal(AmtCallStatus.SUCCESS, computer.Events.ClearLog());
            Assert.Empty(computer.Events.GetEventLog(true));
            Assert.Empty(device.Events.Log);
        }

        [Theory]
        [InlineData("8.1.20")]
        [InlineData("2.6.0")]
        public void AnEventFilterIsAddedAndRemoved(string version)
        {
            device.Stop();
            Start(version);
            AmtSystem computer = Connect("P@ssw0rd", new List<AmtSystemObjState>());
            Assert.Empty(computer.Events.GetEventFilters());
            EventFilterType filter = new EventFilterType { AlertSubscriptionPolicyID = 5, Entity = 0x17, EventSensorType = 0x05, EventType = 0x6F, EventOffset = 0x0F, FilterAction = 0x81, FilterConfiguration = 0x80 };
            Assert.Equal(AmtCallStatus.SUCCESS, computer.Events.AddEventFilter(filter));

            AmtEventFilter added = computer.Events.GetEventFilters().Single();
            Assert.Equal(new object[] { (byte)5, (byte)0x17, "System chassis, Sensor specific, Physical security", "Log event and alert" }, new object[] { added.Filter.AlertSubscriptionPolicyID, added.Filter.Entity, added.GetFilterString(), added.GetActionString() });
            Assert.Equal(AmtCallStatus.SUCCESS, computer.Events.RemoveEventFilter(added));
            Assert.Empty(computer.Events.GetEventFilters());
        }
    
        [Theory]
        [InlineData("8.1.20")]
        [InlineData("2.6.0")]
        public void TheRedirectionListenerIsSwitchedOffAndOn(string version)
        {
            device.Stop();
            Start(version);
            AmtSystem computer = Connect("P@ssw0rd", new List<AmtSystemObjState>());
            AmtRedirectEvent session = computer.Redirection.GetIderSessionLog().Single();
            Assert.Equal(new IPEndPoint(IPAddress.Loopback, 50123), session.ConsoleAddress);
            Assert.InRange(DateTime.Now.Subtract(session.TimeStamp).TotalMinutes, 59, 61);

            Assert.True(computer.Redirection.GetRedirectionListenerState());
            Assert.Equal(AmtCallStatus.SUCCESS, computer.Redirection.SetRedirectionListenerState(false));
            Assert.False(computer.Redirection.GetRedirectionListenerState());
            Assert.Equal(AmtCallStatus.SUCCESS, computer.Redirection.SetRedirectionListenerState(true));
            Assert.True(computer.Redirection.GetRedirectionListenerState());
        }
    }
}
