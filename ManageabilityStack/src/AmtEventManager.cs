/*
 * Wraps the event-management features of one managed system and picks, on each call, between a
 * WS-Man client (used whenever parent.WsMan is non-null) and the older EventManagerService calls.
 * Sensors, the event log, alert subscriptions, event filters and the community string are cached
 * in fields; methods that change device state null the matching cache so the next read goes back
 * to the device. Incoming alerts come from the shared static trap listener through a handler
 * attached in the constructor. They are deduplicated into AlertList and re-raised through OnAlert,
 * and Dispose must be called to detach that handler. AmtEventFilter and AmtAlertSubscription carry
 * results from either backend in one shape, keeping the WS-Man object when there is one so it can
 * later be deleted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml.Serialization;
using System.Runtime.Serialization.Formatters.Soap;
using Intel.Manageability.Cim.Typed;
using System.IO;
using ManageabilityStack.Properties;

namespace ManageabilityStack
{
    /// <summary>
    /// One instance per managed system; parent supplies WsMan, LimitedFeatures and CoreVersion,
    /// which decide which branch each method takes.
    /// </summary>
    public class AmtEventManager
    {
        /// <summary>
        /// Older service interface; Dispose sets it to null, and GetEventLog, GetAlertSubscriptions
        /// and GetEventFilters test for that and return empty or null instead of calling it.
        /// </summary>
        private EventManagerService service;
        private AmtSystem parent = null;
        /// <summary>
        /// When true, sensors, subscriptions and filters come back as empty arrays, and IsCached
        /// looks only at the event log.
        /// </summary>
        private bool local = false;
        /// <summary>
        /// Filled only by the WS-Man branch of GetAlertCommunityString and cleared by
        /// SetAlertCommunityString; ClearCache does not touch it.
        /// </summary>
        private string AlertCommunityStringCache = null;
        /// <summary>
        /// A null value in any of these caches means not fetched yet; getters fill them, and
        /// mutating calls reset them to null.
        /// </summary>
        private AmtEventSensor[] SensorsCache = null;
        private AmtEvent[] EventLogCache = null;
        private AmtAlertSubscription[] SubscriptionsCache = null;
        private AmtEventFilter[] EventFiltersCache = null;

        /// <summary>
        /// The static TrapListener event keeps a reference to this instance, so it keeps receiving
        /// alerts until Dispose removes the handler.
        /// </summary>
        public AmtEventManager(EventManagerService service, AmtSystem parent, bool local)
        {
            this.service = service;
            this.parent = parent;
            this.local = local;
            // Subscribe to Alerts
            AmtTrapListener.TrapListener.AmtNetworkEvent += new AmtTrapListener.AmtNetworkEventHandler(AmtNetworkEventSink);
        }

        /// <summary>
        /// Removing a freshly built delegate works because delegates compare equal by target and
        /// method. After service is nulled, the older-service paths return empty results instead of
        /// calling it.
        /// </summary>
        public void Dispose()
        {
            // Un-Subscribe to Alerts
            AmtTrapListener.TrapListener.AmtNetworkEvent -= new AmtTrapListener.AmtNetworkEventHandler(AmtNetworkEventSink);
            service = null;
        }

        public bool LocalAccessOnly
        {
            get { return local; }
        }

        /// <summary>
        /// Sensors and the community string are not reset here, so they stay cached until this
        /// object is replaced.
        /// </summary>
        public void ClearCache()
        {
            EventLogCache = null;
            SubscriptionsCache = null;
            EventFiltersCache = null;
        }
        /// <summary>
        /// Under LimitedFeatures the getters do not fetch anything, so this counts as cached.
        /// Remote mode needs sensors, log and filters; the subscriptions cache is not checked.
        /// </summary>
        public bool IsCached()
        {
            if (parent.LimitedFeatures) { return true; }
            if (local)
            {
                return EventLogCache != null ? true : false;
            } 
            else
            {
                return (SensorsCache != null) && (EventLogCache != null) && (EventFiltersCache != null) ? true : false;
            }
        }
        public void ClearSubscriptionsCache()
        {
            SubscriptionsCache = null;
        }
        public void ClearFiltersCache()
        {
            EventFiltersCache = null;
        }
        /// <summary>
        /// Fills the caches in this order. The first exception skips the remaining fetches and is
        /// swallowed, so some caches may still be null afterwards; IsCached reports whether
        /// everything arrived.
        /// </summary>
        public void FetchCache()
        {
            try
            {
                GetSensors();
                GetEventLog();
                GetAlertSubscriptions();
                GetEventFilters();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Receives this manager, its parent system and the new alert.
        /// </summary>
        public delegate void AmtNetworkEventHandler(AmtEventManager source, AmtSystem system, AmtAlert alert);
        /// <summary>
        /// Raised on whichever thread the trap listener delivers on, after the list lock has been
        /// released.
        /// </summary>
        public event AmtNetworkEventHandler OnAlert = null;
        /// <summary>
        /// Newest alert first. Code that touches it must lock on the list itself, as the sink,
        /// GetAlerts and ClearAlerts do.
        /// </summary>
        public ArrayList AlertList = new ArrayList();

        /// <summary>
        /// Alerts are matched only by SequenceNumber, with a linear scan under the lock. A new
        /// alert is inserted at index 0 and OnAlert fires once for it; the endpoint argument is not
        /// consulted.
        /// </summary>
        private void AmtNetworkEventSink(System.Net.IPEndPoint endpoint, AmtAlert alert)
        {
            lock (AlertList)
            {
                // Check if we already have this alert
                foreach (AmtAlert a in AlertList)
                {
                    // A repeat returns before the insert, so OnAlert does not fire a second time
                    // for the same sequence number.
                    if (a.SequenceNumber == alert.SequenceNumber) { return; } // Ignore duplicate alerts
                }

                // If we get this far, it's a new alert.
                AlertList.Insert(0, alert);
            }
            // Fire the event
            if (OnAlert != null) { OnAlert(this, parent, alert); }
        }

        /// <summary>
        /// Returns a separate array ordered newest first, so alerts arriving later do not change
        /// what the caller holds.
        /// </summary>
        public AmtAlert[] GetAlerts()
        {
            // The copy is taken under the lock that the listener thread inserts under.
            lock (AlertList) { return (AmtAlert[])AlertList.ToArray(typeof(AmtAlert)); }
        }

        /// <summary>
        /// Once the list is empty, an alert with a previously seen sequence number counts as new
        /// again and fires OnAlert.
        /// </summary>
        public void ClearAlerts()
        {
            lock (AlertList) { AlertList.Clear(); }
        }

        /// <summary>
        /// The WS-Man branch drops the cache before the call, so even a failed clear forces a
        /// reread. The older branch drops it only when the service returns SUCCESS. The raw return
        /// code is cast straight to AmtCallStatus.
        /// </summary>
        public AmtCallStatus ClearLog()
        {
            if (parent.WsMan != null)
            {
                try
                {
                    EventLogCache = null;
                    AMT_MessageLog wsmanMessageLog = new AMT_MessageLog(parent.WsMan.Client);
                    return (AmtCallStatus)wsmanMessageLog.ClearLog();
                }
                catch (Exception)
                {
                    return AmtCallStatus.FAILED_WEB_CALL;
                }
            }
            else
            {
                AmtCallStatus retVal = (AmtCallStatus)service.ClearEventLog();
                if (retVal == AmtCallStatus.SUCCESS) EventLogCache = null;
                return retVal;
            }
        }

        /// <summary>
        /// Under LimitedFeatures this reports SUCCESS without sending anything. Otherwise the cache
        /// is reset first, so the next GetAlertCommunityString reads the device again.
        /// </summary>
        public AmtCallStatus SetAlertCommunityString(string str)
        {
            if (parent.LimitedFeatures) { return AmtCallStatus.SUCCESS; } // Local or Farm mode, alert community string not available.
            AlertCommunityStringCache = null;
            if (parent.WsMan != null)
            {
                try
                {
                    AMT_EventManagerService wsmanEventManagerService = new AMT_EventManagerService(parent.WsMan.Client);
                    wsmanEventManagerService.DefaultCommunityString = str;
                    wsmanEventManagerService.Put();
                    return AmtCallStatus.SUCCESS;
                }
                catch (Exception)
                {
                    return AmtCallStatus.FAILED_WEB_CALL;
                }
            }
            else
            {
                // Keeps at most the first 200 characters, encodes them as UTF-8
                // (ASCIIEncoding.UTF8 is the inherited Encoding.UTF8) and passes the byte count as
                // a byte; for "public" the count is 6.
                byte[] b = ASCIIEncoding.UTF8.GetBytes(str.Length > 200 ? str.Substring(0, 200) : str);
                return (AmtCallStatus)service.SetAlertCommunityString((byte)b.Length, b);
            }
        }

        /// <summary>
        /// A cached value wins even under LimitedFeatures, and the "public" answer for
        /// LimitedFeatures is not cached. WS-Man exceptions are rethrown to the caller. The older
        /// branch does not cache, and it decodes the whole returned array without looking at the
        /// status or actualBytes.
        /// </summary>
        public string GetAlertCommunityString()
        {
            if (AlertCommunityStringCache != null) return AlertCommunityStringCache;
            if (parent.LimitedFeatures) { return "public"; } // Local or Farm mode, alert community string not available.
            if (parent.WsMan != null)
            {
                try
                {
                    AMT_EventManagerService wsmanEventManagerService = new AMT_EventManagerService(parent.WsMan.Client);
                    wsmanEventManagerService.Get();
                    AlertCommunityStringCache = wsmanEventManagerService.DefaultCommunityString;
                    return AlertCommunityStringCache;
                }
                catch (Exception) { throw; }
            }
            else
            {
                byte[] val;
                byte actualBytes;
                AmtCallStatus retVal = (AmtCallStatus)service.GetAlertCommunityString(out actualBytes, out val);
                return ASCIIEncoding.UTF8.GetString(val);
            }
        }

        /// <summary>
        /// Uses only the older service and has no WS-Man branch; enumeration starts at index 0, and
        /// the counts and status are discarded.
        /// </summary>
        public byte[] GetAlertPolicieHandles()
        {
            if (parent.LimitedFeatures) { return new byte[0]; } // Local or Farm mode, policy handles not available.
            uint nE, rV;
            byte[] hs;
            service.EnumerateAlertPolicies(0, out nE, out rV, out hs);
            return hs;
        }

        /// <summary>
        /// Same pattern as the policy handles: the older service only, start index 0, and the
        /// counts and status are thrown away.
        /// </summary>
        public uint[] GetAlertSubscriptionHandles()
        {
            if (parent.LimitedFeatures) { return new uint[0]; } // Local or Farm mode, subscriptions not available.
            uint nE, rV;
            uint[] hs;
            service.EnumerateAlertSubscriptions(0, 0, false, out nE, out rV, out hs);
            return hs;
        }

        /// <summary>
        /// Local and LimitedFeatures modes return an empty array without caching it. Both branches
        /// end in a SensorAttributesType so AmtEventSensor is built from one shape. On a WS-Man
        /// failure the method returns null and the cache stays empty, so the next call tries again.
        /// </summary>
        public AmtEventSensor[] GetSensors()
        {
            if (local || parent.LimitedFeatures) { return new AmtEventSensor[0]; } // Local or Farm mode, sensors not available.
            if (SensorsCache != null) return (SensorsCache);
            if (parent.WsMan != null)
            {
                try
                {
                    Collection<AMT_PETCapabilities> peTCapabilities = AMT_PETCapabilities.Enumerate(parent.WsMan.Client);
                    ArrayList list = new ArrayList();
                    foreach (AMT_PETCapabilities peTCapabilities_ in peTCapabilities)
                    {
                        SensorAttributesType s = new SensorAttributesType();
                        s.Entity = peTCapabilities_.Entity;
                        s.EntityInstance = peTCapabilities_.EntityInstance;
                        s.EventOffset = peTCapabilities_.EventOffset;
                        s.EventSensorType = peTCapabilities_.EventSensorType;
                        s.EventSeverity = peTCapabilities_.EventSeverity;
                        s.EventSourceType = peTCapabilities_.EventSourceType;
                        s.EventType = peTCapabilities_.EventType;
                        s.Index = peTCapabilities_.Index;
                        s.SensorNumber = peTCapabilities_.SensorNumber;
                        s.AssertionEvent = peTCapabilities_.AssertionEvent;
                        s.DeassertionEvent = peTCapabilities_.DeassertionEvent;
                        s.DeviceAddress = peTCapabilities_.DeviceAddress;

                        list.Add(new AmtEventSensor(s));
                    }
                    SensorsCache = (AmtEventSensor[])list.ToArray(typeof(AmtEventSensor));
                    return SensorsCache;
                }
                catch (Exception)
                {
                    SensorsCache = null;
                    return SensorsCache;
                }
            }
            else
            {
                uint nE, rV;
                uint[] hs;
                // Makes a single enumeration call starting at index 1 and ignores the counts, then
                // makes one GetSensorAttributes call per returned handle.
                service.EnumerateSensors(1, out nE, out rV, out hs);
                AmtEventSensor[] sensors = new AmtEventSensor[hs.Length];
                for (int i = 0; i < hs.Length; i++)
                {
                    SensorAttributesType s;
                    service.GetSensorAttributes(hs[i], out s);
                    sensors[i] = new AmtEventSensor(s);
                }
                SensorsCache = sensors;
                return SensorsCache;
            }
        }
        /// <summary>
        /// Uses only the older service; under LimitedFeatures it reports SUCCESS and does nothing.
        /// </summary>
        public AmtCallStatus FreezeEventLog(bool state)
        {
            if (parent.LimitedFeatures) { return AmtCallStatus.SUCCESS; } // Local or Farm mode, state not available.
            return (AmtCallStatus)service.FreezeEventLog(state);
        }
        /// <summary>
        /// Under LimitedFeatures every output is zero or false and SUCCESS is returned, so callers
        /// see an empty, unfrozen log.
        /// </summary>
        public AmtCallStatus GetEventLogStatus(out uint numberOfFreeRecords, out uint numberOfRecords, out uint time, out bool isFrozen)
        {
            if (parent.LimitedFeatures)
            {
                numberOfFreeRecords = 0;
                numberOfRecords = 0;
                time = 0;
                isFrozen = false;
                return AmtCallStatus.SUCCESS;
            }
            return (AmtCallStatus)service.GetEventLogStatus(out numberOfFreeRecords, out numberOfRecords, out time, out isFrozen);
        }
        /// <summary>
        /// Returns the cached log when there is one.
        /// </summary>
        public AmtEvent[] GetEventLog()
        {
            return GetEventLog(false);
        }
        /// <summary>
        /// forceupdate skips the cache check, but the fresh result still replaces the cache.
        /// </summary>
        public AmtEvent[] GetEventLog(bool forceupdate)
        {
            if ((EventLogCache != null) && (!forceupdate)) return (EventLogCache);

            if (parent.WsMan != null)
            {
                try
                {
                    // Starts as an empty array so the foreach is valid before the first GetRecords
                    // call.
                    string[] logs = { };
                    bool hasErrors = false;
                    ArrayList list = new ArrayList();
                    AMT_MessageLog wsmanMessageLog = new AMT_MessageLog(parent.WsMan.Client);
                    wsmanMessageLog.Get();
                    // Uses the reported record count when that property exists and 0 otherwise; it
                    // becomes the per-call request size, so a log of 25 records asks for 25 at
                    // once.
                    ulong numLogsReturned = (ulong)(wsmanMessageLog.CurrentNumberOfRecordsExist ? (long)wsmanMessageLog.CurrentNumberOfRecords : 0L);
                    // Read the entire log
                    String position;
                    // A null position leaves the list empty, which gives a cached empty log.
                    wsmanMessageLog.PositionToFirstRecord(out position);
                    if (position != null)
                    {
                        // The loop ends only when GetRecords sets hasErrors. Each pass continues
                        // from the position that call returned and base64-decodes every entry into
                        // the raw bytes AmtEvent parses.
                        while (!hasErrors)
                        {
                            wsmanMessageLog.GetRecords(position, (uint)numLogsReturned, out position, out hasErrors, out logs);
                            foreach (string logData in logs)
                            {
                                Byte[] logRecord = System.Convert.FromBase64String(logData);
                                list.Add(new AmtEvent(logRecord));
                            }
                        }
                    }
                    // Sorted newest first with AmtEventComparerClass; the older branch keeps the
                    // service's order.
                    list.Sort(new AmtEventComparerClass());
                    EventLogCache = (AmtEvent[])list.ToArray(typeof(AmtEvent));
                }
                catch (Exception)
                {
                    // Any failure returns null and leaves the previous cache untouched.
                    return null;
                }
            }
            else
            {
                uint f = 1;
                uint numberOfRecordsFetched, nRResultSoFar;
                EventLogRecordType[] records;
                // Read the entire log
                ArrayList logs = new ArrayList();

                // Reading starts at index 1. Each pass advances by the count returned for that
                // pass, and stops once the index passes the total reported by the service. For
                // example, with a total of 11 and 10 records per pass, reads start at 1 and 11.
                do
                {
                    // Checked on every pass because Dispose may null the service while the log is
                    // being read.
                    if (service == null)
                    {
                        return new AmtEvent[0];
                    }
                    try
                    {
                        service.ReadEventLogRecords(f, out numberOfRecordsFetched, out nRResultSoFar, out records);
                    }
                    catch (System.Net.WebException)
                    {
                        // Web and invalid-operation failures return an empty array rather than
                        // null, drop the records already read and leave the cache as it was; other
                        // exceptions propagate.
                        return new AmtEvent[0];
                    }
                    catch (System.InvalidOperationException)
                    {
                        return new AmtEvent[0];
                    }
                    foreach (EventLogRecordType record in records) logs.Add(new AmtEvent(record));

                    f = f + nRResultSoFar;
                } while (f <= numberOfRecordsFetched);

                EventLogCache = (AmtEvent[])logs.ToArray(typeof(AmtEvent));
            }
            return EventLogCache;
        }

        /// <summary>
        /// Uses only the older service; the status is ignored, and Utils.ClockToDate converts the
        /// raw clock value.
        /// </summary>
        public DateTime GetClock()
        {
            uint time;
            service.GetEventLogTimestampClock(out time);
            return Utils.ClockToDate(time);
        }

        /// <summary>
        /// Utils.DateToClock produces the value written, and the service status is returned cast to
        /// AmtCallStatus.
        /// </summary>
        public AmtCallStatus SetClock(DateTime time)
        {
            return (AmtCallStatus)service.SetEventLogTimestampClock(Utils.DateToClock(time));
        }

        /// <summary>
        /// Orders by descending TimeStamp because it compares y to x; stamps 5 and 9 sort as 9,
        /// then 5.
        /// </summary>
        private class AmtEventComparerClass : System.Collections.IComparer
        {
            int System.Collections.IComparer.Compare(Object x, Object y)
            {
                return ((AmtEvent)y).TimeStamp.CompareTo(((AmtEvent)x).TimeStamp);
            }
        }

        /// <summary>
        /// Core 3.0 and later pass the general subscription through unchanged. Earlier cores accept
        /// only an SNMP subscription with an IPv4 address, rebuilt as AlertSubscriptionType;
        /// anything else returns CALL_SKIPPED.
        /// </summary>
        private AmtCallStatus SubscribeForAlert(AlertSubscriptionGeneralType subscription, out uint subscriptionHandle)
        {
            subscriptionHandle = 0;
            if (parent.LimitedFeatures) { return AmtCallStatus.SUCCESS; } // Local or Farm mode, subscriptions not available
            if (parent.CoreVersion >= 3.0)
            {
                return (AmtCallStatus)service.SubscribeForGeneralAlert(subscription, out subscriptionHandle);
            }
            else
            {
                AlertSubscriptionType alertSubscription = new AlertSubscriptionType();
                alertSubscription.AlertSubscriptionPolicyID = subscription.PolicyID;
                if (subscription.Item.GetType() != typeof(AlertSubscriptionSNMPType)) { return AmtCallStatus.CALL_SKIPPED; } // Invalid address format for AMT 2.2
                AlertSubscriptionSNMPType alertSNMP = (AlertSubscriptionSNMPType)subscription.Item;
                if (alertSNMP.Address.ItemElementName != EventItemChoiceType.IPv4Address) { return AmtCallStatus.CALL_SKIPPED; } // Invalid address format for AMT 2.2
                IPAddress ip = IPAddress.Parse(alertSNMP.Address.Item);
                byte[] addrbytes = ip.GetAddressBytes();
                alertSubscription.DestinationAddress = (uint)(addrbytes[0] << 24) + (uint)(addrbytes[1] << 16) + (uint)(addrbytes[2] << 8) + (uint)(addrbytes[3]);
                SubscriptionsCache = null;
                return (AmtCallStatus)service.SubscribeForAlert(alertSubscription, out subscriptionHandle);
            }
        }

        /// <summary>
        /// On the WS-Man branch the handle is not used: every subscription from
        /// GetAlertSubscriptions is deleted, since WS-Man subscriptions all carry handle 0, and the
        /// per-item results are ignored. The older branch also returns true whatever the service
        /// reports.
        /// </summary>
        public Boolean CancelAlertSubscription(uint handle)
        {
            if (parent.LimitedFeatures) { return true; } // Local or Farm mode, subscriptions not available
            if (parent.WsMan != null)
            {
                AmtAlertSubscription[] subscriptions = GetAlertSubscriptions();
                if (subscriptions == null) return false;
                foreach (AmtAlertSubscription subscription in subscriptions) CancelAlertSubscription(subscription);
                return true; 
            }
            else
            {
                SubscriptionsCache = null;
                service.CancelAlertSubscription(handle);
                return true;
            }
        }

        /// <summary>
        /// The hostname is first tried as an IP literal; ip stays null for a DNS name. There are
        /// three paths: WS-Man, older core 3.0+ and older pre-3.0, and only the last requires an
        /// IPv4 literal.
        /// </summary>
        public AmtAlertSubscription SubscribeForAlerts(String hostname, byte policyId)
        {
            if (parent.LimitedFeatures) { return null; } // Local or Farm mode, subscriptions not available
            IPAddress ip = null;
            IPAddress.TryParse(hostname, out ip);
            if (parent.WsMan != null)
            {
                try
                {
                    AMT_SNMPEventSubscriber wsmanEventSubscriber = new AMT_SNMPEventSubscriber(parent.WsMan.Client);
                    wsmanEventSubscriber.AccessInfo = hostname;
                    wsmanEventSubscriber.CommunityString = "public";
                    wsmanEventSubscriber.CreationClassName = "AMT_SNMPEventSubscriber";
                    wsmanEventSubscriber.Name = "Intel(r) AMT PET Receiver";
                    wsmanEventSubscriber.PolicyID = policyId;
                    wsmanEventSubscriber.SystemCreationClassName = "CIM_ComputerSystem";
                    wsmanEventSubscriber.SystemName = "Intel(r) AMT";
                    // Only an IPv6 literal sets InfoFormat, to 4; IPv4 literals and names keep the
                    // object's default.
                    IPAddress peerIp;
                    IPAddress.TryParse(hostname, out peerIp);
                    if (peerIp != null && peerIp.AddressFamily == AddressFamily.InterNetworkV6)
                        wsmanEventSubscriber.InfoFormat = 4;

                    wsmanEventSubscriber.Create();
                    SubscriptionsCache = null;
                    // The returned object has handle 0 and no Wsman reference. To cancel it with
                    // CancelAlertSubscription(subscription), read it back through
                    // GetAlertSubscriptions, which attaches Wsman.
                    if (ip != null) return new AmtAlertSubscription(0, ip, policyId);
                    return new AmtAlertSubscription(0, hostname, policyId);
                }
                catch (Exception)
                {
                    return null;
                }
            }
            else
            {
                // The general subscription records the address as IPv4, IPv6 or HostName,
                // according to what TryParse produced.
                if (parent.CoreVersion >= 3.0)
                {
                    AlertSubscriptionGeneralType asn = new AlertSubscriptionGeneralType();
                    asn.PolicyID = policyId;
                    AlertSubscriptionSNMPType alertSNMP = new AlertSubscriptionSNMPType();
                    alertSNMP.Address = new NodeAddressType();
                    if (ip != null)
                    {
                        if (ip.AddressFamily == AddressFamily.InterNetwork)
                             alertSNMP.Address.ItemElementName = EventItemChoiceType.IPv4Address;
                        
                        if (ip.AddressFamily == AddressFamily.InterNetworkV6)
                             alertSNMP.Address.ItemElementName = EventItemChoiceType.IPv6Address;
                        
                        alertSNMP.Address.Item = ip.ToString();
                    }
                    else { alertSNMP.Address.ItemElementName = EventItemChoiceType.HostName; alertSNMP.Address.Item = hostname; }
                    alertSNMP.CommunityString = "Public";
                    asn.Item = alertSNMP;
                    uint subscriptionHandle;
                    AmtCallStatus commandStatus = (AmtCallStatus)service.SubscribeForGeneralAlert(asn, out subscriptionHandle);
                    // A failure returns null and leaves the cache as it was; only success resets
                    // it.
                    if (commandStatus != AmtCallStatus.SUCCESS) return null;
                    SubscriptionsCache = null;
                    if (ip != null) return new AmtAlertSubscription(subscriptionHandle, ip, policyId);
                    return new AmtAlertSubscription(subscriptionHandle, hostname, policyId);
                }
                else    // Domain Type 0: AMT 2.2 only supports IPv4
                {
                    // Here a name that did not parse, or an IPv6 literal, returns null before any
                    // call is made.
                    AlertSubscriptionType alertSubscription = new AlertSubscriptionType();
                    alertSubscription.AlertSubscriptionPolicyID = policyId;
                    if (ip == null) return null;
                    byte[] addrbytes = ip.GetAddressBytes();
                    // IPv6 addresses have 16 bytes, so this check leaves only IPv4 addresses.
                    if (addrbytes.Length != 4) return null;
                    alertSubscription.DestinationAddress = (uint)(addrbytes[0] << 24) + (uint)(addrbytes[1] << 16) + (uint)(addrbytes[2] << 8) + (uint)(addrbytes[3]);
                    SubscriptionsCache = null;
                    uint subscriptionHandle;
                    AmtCallStatus commandStatus = (AmtCallStatus)service.SubscribeForAlert(alertSubscription, out subscriptionHandle);
                    if (commandStatus != AmtCallStatus.SUCCESS) return null;
                    SubscriptionsCache = null;
                    return new AmtAlertSubscription(subscriptionHandle, ip, policyId);
                }
            }
        }

        /// <summary>
        /// WS-Man deletion needs subscription.Wsman, which only GetAlertSubscriptions fills in; the
        /// older branch cancels by Handle. The cache is dropped whether or not the cancel succeeds.
        /// </summary>
        public AmtCallStatus CancelAlertSubscription(AmtAlertSubscription subscription)
        {
            if (parent.LimitedFeatures) { return AmtCallStatus.SUCCESS; } // Local or Farm mode, subscriptions not available
            if (parent.WsMan != null)
            {
                try
                {
                    parent.WsMan.Client.Delete(subscription.Wsman.Reference);
                    SubscriptionsCache = null;
                    return AmtCallStatus.SUCCESS;
                }
                catch (Exception)
                {
                    return AmtCallStatus.FAILED_WEB_CALL;
                }
            }
            else
            {
                SubscriptionsCache = null;
                return (AmtCallStatus)service.CancelAlertSubscription(subscription.Handle);
            }
        }

        /// <summary>
        /// Checks run in this order: local or LimitedFeatures gives an empty array, a disposed
        /// service gives null (on the WS-Man path too), and then the cache is consulted.
        /// </summary>
        public AmtAlertSubscription[] GetAlertSubscriptions()
        {
            if (local || parent.LimitedFeatures) { return new AmtAlertSubscription[0]; } // Local or Farm mode, subscriptions not available
            if (service == null)
                return null;
            if (SubscriptionsCache != null) return (SubscriptionsCache);
            if (parent.WsMan != null)
            {
                    try
                {
                    Collection<AMT_SNMPEventSubscriber> eventSubscribers = AMT_SNMPEventSubscriber.Enumerate(parent.WsMan.Client);
                    // An empty result is returned without caching, so every call re-enumerates
                    // until a subscriber exists.
                    if (eventSubscribers.Count == 0) return new AmtAlertSubscription[0];
                    ArrayList list = new ArrayList();
                    foreach (var eventSubscribers_ in eventSubscribers)
                    {
                        IPAddress ipAddr = null;
                        IPAddress.TryParse(eventSubscribers_.AccessInfo, out ipAddr);
                        AmtAlertSubscription ret;
                        // AccessInfo that parses as an IP address fills Address, otherwise
                        // Hostname; Wsman is kept so CancelAlertSubscription can delete the entry.
                        if (ipAddr != null) ret = new AmtAlertSubscription(0, ipAddr, eventSubscribers_.PolicyID);
                        else ret = new AmtAlertSubscription(0, eventSubscribers_.AccessInfo, eventSubscribers_.PolicyID);
                        ret.Wsman = eventSubscribers_;
                        list.Add(ret);
                    }
                    SubscriptionsCache = (AmtAlertSubscription[])list.ToArray(typeof(AmtAlertSubscription));
                    return SubscriptionsCache;
                }
                catch (Exception)
                {
                    // The cache is always null here, since a filled cache returned earlier, so a
                    // failed enumeration returns null.
                    return SubscriptionsCache;
                }
            }
            else
            {
                uint alertSubscriptionHandleCount = 0, remainingResultCount = 0;
                uint[] handles = null;
                AmtCallStatus retVal;
                // Core 3.0+ enumerates general subscriptions in one call and derives both counts
                // from the array length; older cores use the paged call starting at index 1.
                if (parent.CoreVersion >= 3.0)
                {
                    retVal = (AmtCallStatus)service.EnumerateGeneralAlertSubscriptions(0, false, out handles);
                    if (handles != null)
                    {
                        int temp = (int)handles.Length;
                        alertSubscriptionHandleCount = (uint)temp;
                        remainingResultCount = (uint)temp;
                    }
                }
                else
                {
                    retVal = (AmtCallStatus)service.EnumerateAlertSubscriptions(1, 0, false, out alertSubscriptionHandleCount, out remainingResultCount, out handles);
                }
                // A failed enumeration returns null, as a failed WS-Man one does before any cache
                // exists; no handles at all is an empty list.
                if (retVal != AmtCallStatus.SUCCESS) return null;
                ArrayList subscriptions = new ArrayList();
                // A null handle array is treated as no subscriptions, which gives a cached empty
                // array.
                foreach (uint handle in handles ?? new uint[0])
                {
                    if (parent.CoreVersion >= 3.0)
                    {
                        AlertSubscriptionGeneralType alertSubscriptionType;
                        service.GetGeneralAlertSubscription(handle, out alertSubscriptionType);
                        // Only SNMP subscriptions are listed; entries of other item types add
                        // nothing.
                        if (alertSubscriptionType.Item.GetType() == typeof(AlertSubscriptionSNMPType))
                        {
                            AlertSubscriptionSNMPType alertSnmp = (AlertSubscriptionSNMPType)alertSubscriptionType.Item;
                            if (alertSnmp.Address.ItemElementName == EventItemChoiceType.IPv4Address || alertSnmp.Address.ItemElementName == EventItemChoiceType.IPv6Address)
                            {
                                // Address types IPv4 and IPv6 become an IPAddress; any other type
                                // keeps the text as the hostname.
                                subscriptions.Add(new AmtAlertSubscription(handle, IPAddress.Parse(alertSnmp.Address.Item), alertSubscriptionType.PolicyID));
                            }
                            else
                            {
                                subscriptions.Add(new AmtAlertSubscription(handle, alertSnmp.Address.Item, alertSubscriptionType.PolicyID));
                            }
                        }
                        else if (alertSubscriptionType.Item.GetType() == typeof(AlertSubscriptionSoapType))
                        {

                        }
                    }
                    else
                    {
                        AlertSubscriptionType alertSubscriptionType;
                        service.GetAlertSubscription(handle, out alertSubscriptionType);
                        UInt32 dest = alertSubscriptionType.DestinationAddress;
                        // DestinationAddress holds the octets big-endian, as SubscribeForAlert
                        // packs them. On a little-endian host NetworkToHostOrder turns 0x0A000001
                        // into 0x0100000A, which the IPAddress long constructor reads as 10.0.0.1.
                        dest = (UInt32)IPAddress.NetworkToHostOrder((int)dest);
                        subscriptions.Add(new AmtAlertSubscription(handle, new IPAddress((Int64)dest), alertSubscriptionType.AlertSubscriptionPolicyID));
                    }
                }
                SubscriptionsCache = (AmtAlertSubscription[])subscriptions.ToArray(typeof(AmtAlertSubscription));
                return SubscriptionsCache;
            }
        }

        /// <summary>
        /// Only local mode short-circuits here, not LimitedFeatures. The WS-Man branch ignores the
        /// cache and always re-enumerates, sorting by policy ID; on failure it returns whatever was
        /// cached before, possibly null.
        /// </summary>
        public AmtEventFilter[] GetEventFilters()
        {
            if (local) { return new AmtEventFilter[0]; } // Local mode, event filters not available
            if (parent.WsMan != null)
            {
                try
                {
                    Collection<AMT_PETFilterSetting> peTFilterSettings = AMT_PETFilterSetting.Enumerate(parent.WsMan.Client);
                    ArrayList filters = new ArrayList();
                    foreach (AMT_PETFilterSetting peTFilterSettings_ in peTFilterSettings)
                    {
                        // WS-Man filters have no separate handle, so PolicyID serves as Handle.
                        filters.Add(new AmtEventFilter((UInt32) peTFilterSettings_.PolicyID, peTFilterSettings_));
                    }

                    filters.Sort(new AmtEventFilterComparerClass());
                    EventFiltersCache = (AmtEventFilter[])filters.ToArray(typeof(AmtEventFilter));
                    return EventFiltersCache;
                }
                catch (Exception)
                {
                    return EventFiltersCache;
                }
            }
            else
            {
                // Only the older branch reuses the cache; a disposed service gives an empty array.
                if (EventFiltersCache != null) return (EventFiltersCache);
                if (service == null) return new AmtEventFilter[0];
                {
                    uint alertPolicyCount = 0, remainingResultCount;
                    uint[] handles = null;
                    AmtCallStatus retVal = (AmtCallStatus)service.EnumerateEventFilters(1, 0, false, out alertPolicyCount, out remainingResultCount, out handles);
                    // The array is sized from remainingResultCount and filled in handle order;
                    // enumeration starts at index 1, and retVal is not examined.
                    AmtEventFilter[] filters = new AmtEventFilter[remainingResultCount];
                    int i = 0;
                    foreach (uint handle in handles)
                    {
                        // Re-checked for each handle because Dispose can null the service
                        // mid-loop.
                        if (service == null) { return new AmtEventFilter[0]; }
                        EventFilterType eventFilterType;
                        service.GetEventFilter(handle, out eventFilterType);
                        filters[i] = new AmtEventFilter(handle, eventFilterType);
                        i++;
                    }
                    EventFiltersCache = filters;
                    return EventFiltersCache;
                }
            }
        }

        /// <summary>
        /// Orders filters by ascending AlertSubscriptionPolicyID, unlike the descending event
        /// comparer.
        /// </summary>
        private class AmtEventFilterComparerClass : System.Collections.IComparer
        {
            int System.Collections.IComparer.Compare(Object x, Object y)
            {
                return ((AmtEventFilter)x).Filter.AlertSubscriptionPolicyID.CompareTo(((AmtEventFilter)y).Filter.AlertSubscriptionPolicyID);
            }
        }

        /// <summary>
        /// The filter cache is dropped before either path, so the next GetEventFilters rereads. For
        /// WS-Man the bit fields are split into booleans, the inverse of the AmtEventFilter
        /// constructor: FilterAction 0x81 sets both SendAlert and LogOnEvent, and
        /// FilterConfiguration 0x80 enables the filter.
        /// </summary>
        public AmtCallStatus AddEventFilter(EventFilterType filter)
        {
            EventFiltersCache = null;
            if (parent.WsMan != null)
            {
                try
                {
                    AMT_PETFilterSetting wsmanEventFilter = new AMT_PETFilterSetting(parent.WsMan.Client);
                    wsmanEventFilter.PolicyID = filter.AlertSubscriptionPolicyID;
                    wsmanEventFilter.DeviceAddress = filter.DeviceAddress;
                    wsmanEventFilter.Entity = filter.Entity;
                    wsmanEventFilter.EntityInstance = filter.EntityInstance;
                    wsmanEventFilter.EventOffset = filter.EventOffset;
                    wsmanEventFilter.EventSensorType = filter.EventSensorType;
                    wsmanEventFilter.EventSeverity = filter.EventSeverity;
                    wsmanEventFilter.EventSourceType = filter.EventSourceType;
                    wsmanEventFilter.EventType = filter.EventType;
                    if ((filter.FilterAction & 0x01) != 0) wsmanEventFilter.SendAlert = true; else wsmanEventFilter.SendAlert = false;
                    if ((filter.FilterAction & 0x80) != 0) wsmanEventFilter.LogOnEvent = true; else wsmanEventFilter.LogOnEvent = false;
                    if ((filter.FilterConfiguration & 0x80) != 0) wsmanEventFilter.EnableFilter = true; else wsmanEventFilter.EnableFilter = false;
                    if ((filter.FilterConfiguration & 0x40) != 0) wsmanEventFilter.OEMFilter = true; else wsmanEventFilter.OEMFilter = false;
                    wsmanEventFilter.SensorNumber = filter.SensorNumber;
                    wsmanEventFilter.ElementName = "Intel(r) AMT PET Filter " + wsmanEventFilter.PolicyID;
                    // InstanceID is the policy ID as text, so policy 3 gives "3".
                    wsmanEventFilter.InstanceID = "" + wsmanEventFilter.PolicyID.ToString();
                    wsmanEventFilter.Create();
                    return AmtCallStatus.SUCCESS;
                }
                catch (Exception)
                {
                    return AmtCallStatus.FAILED_WEB_CALL; 
                }
            }
            else
            {
                // The event action that the service returns is discarded; only the status is
                // returned.
                uint eventAction;
                return (AmtCallStatus)service.AddEventFilter(filter, out eventAction);
            }
        }

        /// <summary>
        /// The WS-Man path deletes through filter.Wsman, which is set only for filters built from
        /// an AMT_PETFilterSetting by GetEventFilters.
        /// </summary>
        public AmtCallStatus RemoveEventFilter(AmtEventFilter filter)
        {
            EventFiltersCache = null;
            if (parent.WsMan != null)
            {
                try
                {
                    parent.WsMan.Client.Delete(filter.Wsman.Reference);
                    return AmtCallStatus.SUCCESS;
                }
                catch (Exception)
                {
                    return AmtCallStatus.FAILED_WEB_CALL;
                }
            }
            else
            {
                return (AmtCallStatus)service.RemoveEventFilter(filter.Handle);
            }
        }
    }

    /// <summary>
    /// Wsman is excluded from serialization, so after a round trip it is null and the WS-Man
    /// removal path cannot use the filter.
    /// </summary>
    [Serializable]
    public class AmtEventFilter
    {
        /// <summary>
        /// Holds the service handle on the older path and the PolicyID on the WS-Man path.
        /// </summary>
        public uint Handle;
        public EventFilterType Filter;
        [NonSerialized]
        public AMT_PETFilterSetting Wsman;
        public AmtEventFilter() { }
        public AmtEventFilter(uint handle, EventFilterType filter)
        {
            Handle = handle;
            Filter = filter;
            Wsman = null;
        }
        /// <summary>
        /// Rebuilds the older bit layout from WS-Man booleans. SendAlert and LogOnEvent give
        /// FilterAction 0x81; EnableFilter with OEMFilter false gives FilterConfiguration 0x80 +
        /// 0x20 = 0xA0, and AddEventFilter does not read the 0x20 bit.
        /// </summary>
        public AmtEventFilter(uint handle, AMT_PETFilterSetting filter)
        {
            Handle = handle;
            Wsman = filter;
            Filter = new EventFilterType();
            Filter.AlertSubscriptionPolicyID = filter.PolicyID;
            Filter.DeviceAddress = filter.DeviceAddress;
            Filter.Entity = filter.Entity;
            Filter.EntityInstance = filter.EntityInstance;
            Filter.EventOffset = filter.EventOffset;
            Filter.EventSensorType = filter.EventSensorType;
            Filter.EventSeverity = filter.EventSeverity;
            Filter.EventSourceType = filter.EventSourceType;
            Filter.EventType = filter.EventType;
            Filter.FilterAction = 0;
            if (filter.SendAlert) Filter.FilterAction += 0x01;
            if (filter.LogOnEvent) Filter.FilterAction += 0x80;
            Filter.FilterConfiguration = 0;
            if (filter.EnableFilter) Filter.FilterConfiguration += 0x80;
            if (filter.OEMFilter) Filter.FilterConfiguration += 0x40; else Filter.FilterConfiguration += 0x20;
            Filter.SensorNumber = filter.SensorNumber;
        }

        /// <summary>
        /// Entity 0, and EventType or EventSensorType 255, produce the "any" resource text. An
        /// offset above 0x7F is shown minus 0x80 with the deassert label, so 0x83 reads "Offset 3";
        /// an offset of exactly 0x0F adds no offset text.
        /// </summary>
        public String GetFilterString()
        {
            String str = "";
            if (Filter.Entity == 0) { str += Resources.EventManager_ANYENTITY; } else { str += AmtEventData.GetEntityTypeStr(Filter.Entity); }
            if (Filter.EventType == 255) { str += Resources.EventManager_ANYTYPE; } else { str += ", " + AmtEventData.GetEventTypeStr(Filter.EventType); }
            if (Filter.EventSensorType == 255) 
            { 
                str += Resources.EventManager_ANYSENSOR; 
            } 
            else 
            {
                str += ", " + AmtEventData.GetEventSensorTypeStr(Filter.EventSensorType);
                if (Filter.EventOffset > 0x7F)
                {
                    str += " (Offset " + (Filter.EventOffset - 0x80) + ", " + Resources.Deassert + ")";
                }
                else if (Filter.EventOffset != 0x0F)
                {
                    str += " (Offset " + Filter.EventOffset + ")";
                }
            }
            return str;
        }

        /// <summary>
        /// A filter whose configuration lacks 0x80 reads as disabled. Otherwise exactly one of the
        /// four action tests matches: 0x00 does nothing, 0x80 logs, 0x01 alerts and 0x81 does both.
        /// </summary>
        public String GetActionString()
        {
            String str = "";
            if ((Filter.FilterConfiguration & 0x80) == 0) { str = Resources.EventManager_DISABLEDFLT; }
            else
            {
                if (((Filter.FilterAction & 0x80) == 0) & ((Filter.FilterAction & 0x01) == 0)) str = Resources.EventManager_DONOTHING;
                if (!((Filter.FilterAction & 0x80) == 0) & ((Filter.FilterAction & 0x01) == 0)) str = Resources.EventManager_LOGEVT;
                if (((Filter.FilterAction & 0x80) == 0) & !((Filter.FilterAction & 0x01) == 0)) str = Resources.EventManager_ALTEVT;
                if (!((Filter.FilterAction & 0x80) == 0) & !((Filter.FilterAction & 0x01) == 0)) str = Resources.EventManager_LOGALTEVT;
            }
            return str;
        }
    }
    /// <summary>
    /// The constructors set exactly one of Address or Hostname. Handle is 0 for WS-Man entries, and
    /// Wsman is set only by GetAlertSubscriptions.
    /// </summary>
    public class AmtAlertSubscription
    {
        public uint Handle;
        public IPAddress Address;
        public string Hostname;
        public byte FilterPolicyID;
        public AMT_SNMPEventSubscriber Wsman;

        public AmtAlertSubscription(uint handle, IPAddress address, byte filterPolicyID) { Handle = handle; Address = address; FilterPolicyID = filterPolicyID; }
        public AmtAlertSubscription(uint handle, String hostname, byte filterPolicyID) { Handle = handle; Hostname = hostname; FilterPolicyID = filterPolicyID; }
    }
}
