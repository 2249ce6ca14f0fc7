using System;
using System.Diagnostics;
using Intel.Manageability.Cim.Typed;
using Intel.Manageability.Exceptions;
using Intel.Manageability.WSManagement;

namespace ManageabilityStack
{
    /// <summary>
    /// Implements the AmtUserConsent class providing access to AMT's user consent functionality.
    /// </summary>
	public class AmtUserConsent
	{
        private AmtSystem _system;
        private IPS_OptInService _service;
        private bool _cached = false;
        private bool? _optInSupported;
        private OptInRequiredValues? _optInRequired;
        private bool _canModifyOptInPolicy;
        private OptInStates? _optInState;
        private ControlModes? _CurrentControlMode;
        private AllowedModes? _SupportedControlModes;

        /// <summary>
        /// Constructs an instance of the AmtUserConsent class.
        /// </summary>
        /// <param name="system">The AMT system being accessed.</param>
		public AmtUserConsent(AmtSystem system)
		{
			_system = system;
		}

        /// <summary>
        /// Discards cached information about the AMT user consent configuration.  This will cause
        /// the ManageabilityStack framework to refetch data the next time user consent information is
        /// requested.
        /// </summary>
        public void ClearCache()
        {
            // _optInSupported is not reset here. A previously determined true or false stays
            // visible until the next fetch overwrites it.
            _cached = false;
            _optInRequired = null;
            _optInState = null;
            _canModifyOptInPolicy = false;
            _CurrentControlMode = null;
            _SupportedControlModes = null;
        }

        /// <summary>
        /// Fetches information about AMT user consent functionality from the AMT system.  This is done
        /// automatically when needed, so the application should not need to call this generally.  Note
        /// that if this method throws no exception, it does NOT mean the target system supports the user 
        /// consent functionality; failure to load cached data sets the _optInSupported flag to false, 
        /// indicating the target system does not support the functionality.
        /// </summary>
        public void FetchCache()
        {
            if (!_cached)
            {
				// This stays null while _system.WsMan is null. Service.Get() then throws inside
				// the try, so that case is logged and recorded as "not supported" like any other
				// failure.
				IPS_OptInService service = getOptInService();
                try
                {
                    service.Get();
                    _optInSupported = true;
                    _optInRequired = (OptInRequiredValues) service.OptInRequired;
                    _optInState = (OptInStates) service.OptInState;
                    // Only a reported value of exactly 1 counts as true. Any other number, such as
                    // 2, gives false.
                    _canModifyOptInPolicy = (service.CanModifyOptInPolicy == 1)?true:false;
                    // The setup service is read after the opt-in fields are stored. If only this
                    // second query fails, the catch block still marks the whole system as not
                    // supporting user consent, even though the opt-in values were already set.
                    IPS_HostBasedSetupService remoteSetup = new IPS_HostBasedSetupService(_system.WsMan.Client);
                    remoteSetup.Get();
                    // The reported value is cast to int before the enum. A value outside 0, 1, 2
                    // and 255 still converts and is stored as an unnamed ControlModes value rather
                    // than UNKNOWN.
                    _CurrentControlMode = (ControlModes)(int)remoteSetup.CurrentControlMode;
                    byte[] modes = remoteSetup.AllowedControlModes;
                    // The allowed modes are judged only by how many entries the array holds, not
                    // by their values. Two entries give CLIENT_AND_ADMIN, one gives ADMIN_ONLY,
                    // and zero or three or more give UNKNOWN.
                    if (modes.Length == 2)
                        _SupportedControlModes = AllowedModes.CLIENT_AND_ADMIN;
                    else if (modes.Length == 1)
                        _SupportedControlModes = AllowedModes.ADMIN_ONLY;
                    else
                        _SupportedControlModes = AllowedModes.UNKNOWN;
                }
                catch (Exception e)
                {
                    // Fault details are logged before the generic failure entry, so a protocol
                    // fault produces two log events and any other exception produces one.
                    if (e is WSManException)
                        AmtDebugForm.LogEvent(this, AmtDebugForm.EventType.ProtocolViolation, "AmtUserConsent.fetchCache WSMAN error",
                            string.Format("WSMAN Fault\r\nCode: {0} (subcode: {1})\r\nDetail: {2}\r\nReason: {3}",
                            ((WSManException)e).WSManFault.Code.Value,
                            ((WSManException)e).WSManFault.Code.Subcode.Value,
                            ((WSManException)e).WSManFault.Detail.Text,
                            ((WSManException)e).WSManFault.Reason.Text));
                    if (e is CimException)
                        AmtDebugForm.LogEvent(this, AmtDebugForm.EventType.ProtocolViolation, "AmtUserConsent.fetchCache CIM error",
                            string.Format("CIM Fault\r\nCode: {0} (subcode: {1})\r\nDetail: {2}\r\nReason: {3}",
                            ((CimException)e).CimFault.Code.Value,
                            ((CimException)e).CimFault.Code.Subcode.Value,
                            ((CimException)e).CimFault.Detail.Text,
                            ((CimException)e).CimFault.Reason.Text));
                    AmtDebugForm.LogEvent(this, AmtDebugForm.EventType.CallFailed, "AmtUserConsent.fetchCache",
                        string.Format("{0}\r\n{1}", e.Message, e.StackTrace));
                    Debug.Print("EXCEPTION: {0} (type {1})", e.Message, e.GetType().ToString());
                    Debug.Print("EXCEPTION STACK: {0}", e.StackTrace);
                    // set the cache to indicate that this system doesn't support user consent
                    _optInSupported = false;
                    // After a failure, _optInRequired, _optInState and _SupportedControlModes stay
                    // null and _canModifyOptInPolicy stays false. Only the control mode gets an
                    // explicit UNKNOWN, so callers can tell a failed fetch from one that never
                    // ran.
                    _CurrentControlMode = ControlModes.UNKNOWN;
                }
				finally
                {
                    // The cache is marked as filled even after a failure, so a failed fetch is not
                    // retried on each property read. Only ClearCache makes the next read query the
                    // target again.
                    _cached = true;
                }
			}
		}

        /// <summary>
        /// Sends an opt-in code to the Intel(R) AMT system for its user consent feature.
        /// </summary>
        /// <param name="code">The code to send</param>
        /// <returns>True if the operation succeeded, false otherwise</returns>
        public bool SendUserCode(uint code)
        {
            try
            {
                IPS_OptInService service = getOptInService();
                uint status = service.SendOptInCode(code);
                // The cache is cleared only when the call returns without throwing. After an
                // exception the previously cached state is kept.
                ClearCache();   // next request will ask for fresh data from the target
                AmtDebugForm.LogEvent(this, AmtDebugForm.EventType.Information, "Submitted code for user consent.",
                    string.Empty);
                // A nonzero status from the target is reported as false, but the cache is still
                // cleared and the submission is still logged as information.
                return status == 0;
            }
            catch (Exception e)
            {
                if (e is WSManException)
                    AmtDebugForm.LogEvent(this, AmtDebugForm.EventType.ProtocolViolation, "AmtUserConsent.SendUserCode WSMAN error",
                        string.Format("WSMAN Fault\r\nCode: {0} (subcode: {1})\r\nDetail: {2}\r\nReason: {3}",
                        ((WSManException)e).WSManFault.Code.Value,
                        ((WSManException)e).WSManFault.Code.Subcode.Value,
                        ((WSManException)e).WSManFault.Detail.Text,
                        ((WSManException)e).WSManFault.Reason.Text));
                if (e is CimException)
                    AmtDebugForm.LogEvent(this, AmtDebugForm.EventType.ProtocolViolation, "AmtUserConsent.SendUserCode CIM error",
                        string.Format("CIM Fault\r\nCode: {0} (subcode: {1})\r\nDetail: {2}\r\nReason: {3}",
                        ((CimException)e).CimFault.Code.Value,
                        ((CimException)e).CimFault.Code.Subcode.Value,
                        ((CimException)e).CimFault.Detail.Text,
                        ((CimException)e).CimFault.Reason.Text));
                AmtDebugForm.LogEvent(this, AmtDebugForm.EventType.CallFailed, "AmtUserConsent.SendUserCode",
                    string.Format("{0}\r\n{1}", e.Message, e.StackTrace));
                Debug.Print("EXCEPTION: {0} (type {1})", e.Message, e.GetType().ToString());
                Debug.Print("EXCEPTION STACK: {0}", e.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Starts the opt-in process on the Intel(R) AMT system.
        /// </summary>
        public bool StartOptIn()
        {
            try
            {
                IPS_OptInService service = getOptInService();
                uint status = service.StartOptIn();
                // The cache is cleared so that the next OptInState read reflects the state the
                // target moved to after the request.
                ClearCache();   // next request will ask for fresh data from the target
                AmtDebugForm.LogEvent(this, AmtDebugForm.EventType.Information, "Requested user consent.",
                    string.Empty);
                return status == 0;
            }
            catch (Exception e)
            {
                if (e is WSManException)
                    AmtDebugForm.LogEvent(this, AmtDebugForm.EventType.ProtocolViolation, "AmtUserConsent.StartOptIn WSMAN error",
                        string.Format("WSMAN Fault\r\nCode: {0} (subcode: {1})\r\nDetail: {2}\r\nReason: {3}",
                        ((WSManException)e).WSManFault.Code.Value,
                        ((WSManException)e).WSManFault.Code.Subcode.Value,
                        ((WSManException)e).WSManFault.Detail.Text,
                        ((WSManException)e).WSManFault.Reason.Text));
                if (e is CimException)
                    AmtDebugForm.LogEvent(this, AmtDebugForm.EventType.ProtocolViolation, "AmtUserConsent.StartOptIn CIM error",
                        string.Format("CIM Fault\r\nCode: {0} (subcode: {1})\r\nDetail: {2}\r\nReason: {3}",
                        ((CimException)e).CimFault.Code.Value,
                        ((CimException)e).CimFault.Code.Subcode.Value,
                        ((CimException)e).CimFault.Detail.Text,
                        ((CimException)e).CimFault.Reason.Text));
                AmtDebugForm.LogEvent(this, AmtDebugForm.EventType.CallFailed, "AmtUserConsent.StartOptIn",
                    string.Format("{0}\r\n{1}", e.Message, e.StackTrace));
                Debug.Print("EXCEPTION: {0} (type {1})", e.Message, e.GetType().ToString());
                Debug.Print("EXCEPTION STACK: {0}", e.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Cancels the opt-in process on the Intel(R) AMT system.
        /// </summary>
        public bool CancelOptIn()
        {
            try
            {
                IPS_OptInService service = getOptInService();
                uint status = service.CancelOptIn();
                // The cache is cleared so that the next OptInState read reflects the state the
                // target reports after cancelling.
                ClearCache();   // next request will ask for fresh data from the target
                AmtDebugForm.LogEvent(this, AmtDebugForm.EventType.Information, "User consent (or request) cancelled.",
                    string.Empty);
                return status == 0;
            }
            catch (Exception e)
            {
                if (e is WSManException)
                    AmtDebugForm.LogEvent(this, AmtDebugForm.EventType.ProtocolViolation, "AmtUserConsent.CancelOptIn WSMAN error",
                        string.Format("WSMAN Fault\r\nCode: {0} (subcode: {1})\r\nDetail: {2}\r\nReason: {3}",
                        ((WSManException)e).WSManFault.Code.Value,
                        ((WSManException)e).WSManFault.Code.Subcode.Value,
                        ((WSManException)e).WSManFault.Detail.Text,
                        ((WSManException)e).WSManFault.Reason.Text));
                if (e is CimException)
                    AmtDebugForm.LogEvent(this, AmtDebugForm.EventType.ProtocolViolation, "AmtUserConsent.CancelOptIn CIM error",
                        string.Format("CIM Fault\r\nCode: {0} (subcode: {1})\r\nDetail: {2}\r\nReason: {3}",
                        ((CimException)e).CimFault.Code.Value,
                        ((CimException)e).CimFault.Code.Subcode.Value,
                        ((CimException)e).CimFault.Detail.Text,
                        ((CimException)e).CimFault.Reason.Text));
                AmtDebugForm.LogEvent(this, AmtDebugForm.EventType.CallFailed, "AmtUserConsent.CancelOptIn",
                    string.Format("{0}\r\n{1}", e.Message, e.StackTrace));
                Debug.Print("EXCEPTION: {0} (type {1})", e.Message, e.GetType().ToString());
                Debug.Print("EXCEPTION STACK: {0}", e.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Switch Sprite's monitor to the remote Secure IO KVM redirection
        /// </summary>
        public bool SwitchSpriteMonitor()
		{
            // Without a WS-Management connection there is no client to build the service from, so
            // this returns early without logging.
            if (_system.WsMan == null)
                return false;
			try
			{
				IPS_SecIOService secIoService = new IPS_SecIOService(_system.WsMan.Client);
				// Get must come before Put so that the write sends back the target's other current
				// settings along with the changed DefaultScreen.
				secIoService.Get();
				byte curMon = secIoService.DefaultScreen;
				// This toggles between screens. A current value of 0 becomes 1, and any other
				// value, such as 1 or 5, becomes 0.
				byte value = curMon == 0x0 ? (byte)1 : (byte)0;
				secIoService.DefaultScreen = value;
				secIoService.Put();
                return true;
			}
			catch (Exception e)
			{
                if (e is WSManException)
                    AmtDebugForm.LogEvent(this, AmtDebugForm.EventType.ProtocolViolation, "AmtUserConsent.SwitchSpriteMonitor WSMAN error",
                        string.Format("WSMAN Fault\r\nCode: {0} (subcode: {1})\r\nDetail: {2}\r\nReason: {3}",
                        ((WSManException)e).WSManFault.Code.Value,
                        ((WSManException)e).WSManFault.Code.Subcode.Value,
                        ((WSManException)e).WSManFault.Detail.Text,
                        ((WSManException)e).WSManFault.Reason.Text));
                if (e is CimException)
                    AmtDebugForm.LogEvent(this, AmtDebugForm.EventType.ProtocolViolation, "AmtUserConsent.SwitchSpriteMonitor CIM error",
                        string.Format("CIM Fault\r\nCode: {0} (subcode: {1})\r\nDetail: {2}\r\nReason: {3}",
                        ((CimException)e).CimFault.Code.Value,
                        ((CimException)e).CimFault.Code.Subcode.Value,
                        ((CimException)e).CimFault.Detail.Text,
                        ((CimException)e).CimFault.Reason.Text));
                AmtDebugForm.LogEvent(this, AmtDebugForm.EventType.CallFailed, "AmtUserConsent.SwitchSpriteMonitor",
                    string.Format("{0}\r\n{1}", e.Message, e.StackTrace));
                Debug.Print("EXCEPTION: {0} (type {1})", e.Message, e.GetType().ToString());
                Debug.Print("EXCEPTION STACK: {0}", e.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Whether the target system supports user consent (returns a Nullable Boolean, 
        /// so if it returns null, it hasn't yet determined support, but if it returns 
        /// true or false after you've called FetchCache, it has determined support).
        /// </summary>
        public bool? OptInSupported
        {
            get
            {
                // Every property read triggers a fetch if the cache is empty. The first read can
                // therefore block on network calls, and later reads return stored values until
                // ClearCache is called.
                FetchCache();
                return _optInSupported;
            }
        }

        /// <summary>
        /// Specifies how/when the user must provide user consent to allow an end-user 
        /// feature to occur properly.
        /// </summary>
        public enum OptInRequiredValues : uint
        {
            None = 0,
            KVM = 1,
            /// <summary>
            /// This is 4294967295, the largest uint, so the cast from the service's uint value is
            /// exact.
            /// </summary>
            All = UInt32.MaxValue
        }

        /// <summary>
        /// Gets the ManageabilityStack framework's cached version of AMT's most recently reported
        /// "OptInRequired" value, which indicates for which features user consent is required.
        /// </summary>
        public OptInRequiredValues? OptInRequired
        {
            get
            {
                FetchCache();
                return _optInRequired;
            }
            set
            {
                try
                {
                    IPS_OptInService service = getOptInService();
                    // The current instance is fetched first so that Put writes back the target's
                    // other opt-in fields unchanged.
                    service.Get();
                    // Assigning null makes value.Value throw. That exception is caught and logged
                    // below, and nothing is written to the target.
                    service.OptInRequired = (uint)value.Value;
                    service.Put();
                    // The cache is cleared only after a successful Put. After a failed write the
                    // old cached policy is kept.
                    ClearCache();
                }
                catch (Exception e)
                {
                    if (e is WSManException)
                        AmtDebugForm.LogEvent(this, AmtDebugForm.EventType.ProtocolViolation, "AmtUserConsent.OptInRequired WSMAN error",
                            string.Format("WSMAN Fault\r\nCode: {0} (subcode: {1})\r\nDetail: {2}\r\nReason: {3}",
                            ((WSManException)e).WSManFault.Code.Value,
                            ((WSManException)e).WSManFault.Code.Subcode.Value,
                            ((WSManException)e).WSManFault.Detail.Text,
                            ((WSManException)e).WSManFault.Reason.Text));
                    if (e is CimException)
                        AmtDebugForm.LogEvent(this, AmtDebugForm.EventType.ProtocolViolation, "AmtUserConsent.OptInRequired CIM error",
                            string.Format("CIM Fault\r\nCode: {0} (subcode: {1})\r\nDetail: {2}\r\nReason: {3}",
                            ((CimException)e).CimFault.Code.Value,
                            ((CimException)e).CimFault.Code.Subcode.Value,
                            ((CimException)e).CimFault.Detail.Text,
                            ((CimException)e).CimFault.Reason.Text));
                    AmtDebugForm.LogEvent(this, AmtDebugForm.EventType.CallFailed, "AmtUserConsent.OptInRequired",
                        string.Format("{0}\r\n{1}", e.Message, e.StackTrace));
                    Debug.Print("EXCEPTION: {0} (type {1})", e.Message, e.GetType().ToString());
                    Debug.Print("EXCEPTION STACK: {0}", e.StackTrace);
                }
            }
        }

        /// <summary>
        /// Whether the target system allows the control policy to be changed
        /// </summary>
        public bool CanModifyOptInPolicy
        {
            get
            {
                FetchCache();
                return _canModifyOptInPolicy;
            }
        }

        /// <summary>
        /// Indicates the state of the class at the time the class data was last cached.
        /// </summary>
        public enum OptInStates : uint
        {
            NotStarted = 0,
            Requested = 1,
            Displayed = 2,
            Received = 3,
            InSession = 4
        }

        /// <summary>
        /// Gets the ManageabilityStack framework's cached version of AMT's most recently reported
        /// "OptInState" value, which indicates whether user consent is currently in effect.
        /// </summary>
        public OptInStates? OptInState
        {
            get
            {
                FetchCache();
                return _optInState;
            }
        }

        /// <summary>
        /// Whether the system is currently in CCM
        /// </summary>
        public enum ControlModes
        {
            NOT_PROVISIONED = 0,
            CLIENT_CONTROL_MODE = 1,
            ADMIN_CONTROL_MODE = 2,
            UNKNOWN = 255,
        }

        /// <summary>
        /// The current control mode (CCM, ACM, or unknown in the case where the system is not provisioned).
        /// </summary>
        public ControlModes? CurrentControlMode
        {
            get
            {
                FetchCache();
                return _CurrentControlMode;
            }
        }

        /// <summary>
        /// Whether the system is being told whether it supports CCM
        /// </summary>
        public enum AllowedModes
        {
            ADMIN_ONLY = 1,
            CLIENT_AND_ADMIN = 2,
            UNKNOWN = 255,
        }

        /// <summary>
        /// The SupportedControlModes in use by the system
        /// </summary>
        public AllowedModes? SupportedControlModes
        {
            get
            {
                FetchCache();
                return _SupportedControlModes;
            }
        }

		/// <summary>
		/// This asks the target to leave client control mode. It returns false without a
		/// connection, on a nonzero result, or on any exception. Success clears the cache, so
		/// CurrentControlMode reads the new mode.
		/// </summary>
		public bool DisableClientControlMode()
		{
            if (_system.WsMan == null)
                return false;
			try
			{
				IPS_HostBasedSetupService setup = new IPS_HostBasedSetupService(_system.WsMan.Client);
				setup.Get();
				// Only a return value of 0 counts as success. Any other value is logged and
				// returned as false.
				bool success = (setup.DisableClientControlMode() == 0);
                if (success)
                {
                    ClearCache();
                    AmtDebugForm.LogEvent(this, AmtDebugForm.EventType.Information, "Client control mode disabled.",
                        string.Empty);
                }
                else
                {
                    AmtDebugForm.LogEvent(this, AmtDebugForm.EventType.Information, "Client control mode failed to disable.",
                        string.Empty);
                }
				return success;
			}
			catch (Exception e)
			{
                if (e is WSManException)
                    AmtDebugForm.LogEvent(this, AmtDebugForm.EventType.ProtocolViolation, "AmtUserConsent.DisableClientControlMode WSMAN error",
                        string.Format("WSMAN Fault\r\nCode: {0} (subcode: {1})\r\nDetail: {2}\r\nReason: {3}",
                        ((WSManException)e).WSManFault.Code.Value,
                        ((WSManException)e).WSManFault.Code.Subcode.Value,
                        ((WSManException)e).WSManFault.Detail.Text,
                        ((WSManException)e).WSManFault.Reason.Text));
                if (e is CimException)
                    AmtDebugForm.LogEvent(this, AmtDebugForm.EventType.ProtocolViolation, "AmtUserConsent.DisableClientControlMode CIM error",
                        string.Format("CIM Fault\r\nCode: {0} (subcode: {1})\r\nDetail: {2}\r\nReason: {3}",
                        ((CimException)e).CimFault.Code.Value,
                        ((CimException)e).CimFault.Code.Subcode.Value,
                        ((CimException)e).CimFault.Detail.Text,
                        ((CimException)e).CimFault.Reason.Text));
                AmtDebugForm.LogEvent(this, AmtDebugForm.EventType.CallFailed, "AmtUserConsent.DisableClientControlMode",
                    string.Format("{0}\r\n{1}", e.Message, e.StackTrace));
                Debug.Print("EXCEPTION: {0} (type {1})", e.Message, e.GetType().ToString());
                Debug.Print("EXCEPTION STACK: {0}", e.StackTrace);
                return false;
			}
		}
        
        #region helper methods

        /// <summary>
        /// The opt-in service is created once and reused for every later call. While _system.WsMan
        /// is null, this returns null and creates nothing.
        /// </summary>
        private IPS_OptInService getOptInService()
        {
            if (_service == null && _system.WsMan != null)
            {
                _service  = new IPS_OptInService(_system.WsMan.Client);
            }
            return _service;
        }

        #endregion

    }
}
