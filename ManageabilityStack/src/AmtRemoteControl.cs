using System;
using Intel.Manageability.Cim.Typed;

namespace ManageabilityStack
{
    /// <summary>
    /// The computer's power: its state, and the remote control commands that change it.
    /// </summary>
    public class AmtRemoteControl
    {
        // Remote control commands.
        public const byte AG_RESET = 0x10;
        public const byte AG_POWER_UP = 0x11;
        public const byte AG_POWER_DOWN = 0x12;
        public const byte AG_CYCLE_PWR_OFF_ON = 0x13;

        // The firmware's system power states S0 to S5; any other is Unknown.
        public enum AmtPowerStates { PowerOn = 0, PowerSleepLight = 1, PowerSleep = 2, PowerSleepSuspend = 3, PowerSleepHibernate = 4, PowerOff = 5, Unknown = 6 }

        private RemoteControlService service;
        private AmtSystem parent;

        public AmtRemoteControl(RemoteControlService service, AmtSystem parent) { this.service = service; this.parent = parent; }

        public AmtPowerStates GetSystemPowerState()
        {
            AmtPowerStates state;
            bool battery, osLockup;
            GetSystemPowerStateEx(out state, out battery, out osLockup);
            return state;
        }

        // The firmware's SystemPowerState: the state in bits 0-7, on battery in bit 8, OS lockup in bit 9.
        public AmtCallStatus GetSystemPowerStateEx(out AmtPowerStates state, out bool battery, out bool osLockup)
        {
            uint value = 0;
            AmtCallStatus status;
            try { status = (AmtCallStatus)service.GetSystemPowerState(out value); }
            catch (Exception e) { AmtDebugForm.LogEvent(this, AmtDebugForm.EventType.CallFailed, "GetSystemPowerState", e.Message); status = AmtCallStatus.FAILED_WEB_CALL; }
            state = ((status == AmtCallStatus.SUCCESS) && (value & 0xFF) <= 5) ? (AmtPowerStates)(value & 0xFF) : AmtPowerStates.Unknown;
            battery = (value & 0x100) != 0;
            osLockup = (value & 0x200) != 0;
            return status;
        }

        public AmtCallStatus SendRemoteControl(byte command, int ianaOemNumber, int specialCommand, int specialCommandParameter, int bootOptions, int oemParameters)
        {
            try { return (AmtCallStatus)service.RemoteControl(command, (uint)ianaOemNumber, (uint)specialCommand, (uint)specialCommandParameter, (uint)bootOptions, (uint)oemParameters); }
            catch (Exception e) { AmtDebugForm.LogEvent(this, AmtDebugForm.EventType.CallFailed, "RemoteControl", e.Message); return AmtCallStatus.FAILED_WEB_CALL; }
        }

        // The graceful commands of firmware 9.0 and later, which ask the operating system first:
        // the CIM power states 4 sleep, 7 hibernate, 12 power off and 14 reset.
        public AmtCallStatus RequestPowerStateChange(ushort powerState)
        {
            if (parent.WsMan == null) return AmtCallStatus.FAILED_WEB_CALL;
            try { return (AmtCallStatus)new CIM_PowerManagementService(parent.WsMan.Client).RequestPowerStateChange(powerState); }
            catch (Exception e) { parent.WsMan.WsmanException(e); return AmtCallStatus.FAILED_WEB_CALL; }
        }

        // What the firmware can boot to; null where it has no WS-Management service.
        public AMT_BootCapabilities GetBootCapabilities()
        {
            if (parent.WsMan == null) return null;
            try
            {
                AMT_BootCapabilities capabilities = new AMT_BootCapabilities(parent.WsMan.Client);
                capabilities.Get();
                return capabilities;
            }
            catch (Exception e) { parent.WsMan.WsmanException(e); return null; }
        }
    }
}
