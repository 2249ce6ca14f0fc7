/*
 * Reads the Ider session log and reads or sets the redirection listener state of an AMT system. It
 * uses WS-Man AMT_RedirectionService objects when system.WsMan is set and the redirection service
 * otherwise. Both reads are cached, and FetchCache runs them one after the other, marking the
 * object cached only if neither throws. At revision 1 the log read returns null, the listener
 * reads as enabled and a set reports SUCCESS, all without contacting the device.
 */
using System;

using IAMT;

namespace ManageabilityStack {
    public class AmtRedirect {

        private RedirectionService service;
        private AmtSystem system;

        /// <summary>
        /// True only after a FetchCache in which both reads finished without throwing, until
        /// ClearCache.
        /// </summary>
        public bool IsCached() { return cached; }

        // Cache information
        private bool cached = false;
        private AmtRedirectEvent[] IderSessionLogCache = null;
        /// <summary>
        /// Flag and value are kept apart because false is a valid listener state; the value is
        /// served from cache only while the flag is true.
        /// </summary>
        private bool RedirectionListenerStateCache = false;
        private bool RedirectionListenerStateCacheValue = false;

        // Constructor
        public AmtRedirect(RedirectionService service, AmtSystem system) {
            this.service = service;
            this.system = system;
        }

        /// <summary>
        /// Releases only the service reference, which the WS-Man paths do not use.
        /// </summary>
        public void Dispose() {
            service = null;
        }

        /// <summary>
        /// The listener value is left as is; clearing the flag is enough to force a re-read.
        /// </summary>
        public void ClearCache() {
            cached = false;
            IderSessionLogCache = null;
            RedirectionListenerStateCache = false;
        }

        public void FetchCache() {
            try {
                GetIderSessionLog();
                GetRedirectionListenerState();
                cached = true;
            } catch (Exception) { }
        }

        public AmtRedirectEvent[] GetIderSessionLog() {
            return GetIderSessionLog(false);
        }
        
        /// <summary>
        /// With nocache true the cache is bypassed for reading but still replaced by the fresh
        /// result.
        /// </summary>
        public AmtRedirectEvent[] GetIderSessionLog(bool nocache) {

            if (system.AmtRev == 1) return null;
            if (IderSessionLogCache != null && !nocache) return IderSessionLogCache;

            if (system.WsMan != null) {

                Intel.Manageability.Cim.Typed.AMT_RedirectionService res;

                try {
                    res = null;
                    try
                    { 
                        res = new Intel.Manageability.Cim.Typed.AMT_RedirectionService(system.WsMan.Client); 
                        res.Get(); 
                    }
                    catch (Exception)
                    { 
                        // If the object cannot be built or read, the previous cache, possibly
                        // null, is returned unchanged.
                        return IderSessionLogCache; 
                    }
                    if (res == null || !res.AccessLogExist) {
                        // A missing access log is cached as an empty array, so later calls do not
                        // ask again.
                        IderSessionLogCache = new AmtRedirectEvent[0];
                        return IderSessionLogCache;
                    }

                    IderSessionLogCache = new AmtRedirectEvent[res.AccessLog.Length];
                    for (int i = 0; i < res.AccessLog.Length; i++) {
                        try {
                            // An entry whose text throws while parsing becomes a null element
                            // rather than failing the whole log; text without the expected
                            // separators yields an event with default fields instead.
                            IderSessionLogCache[i] = new AmtRedirectEvent(res.AccessLog[i]);
                        } catch (Exception) {
                            IderSessionLogCache[i] = null;
                        }
                    }

                    return IderSessionLogCache;

                } catch (Exception e) {
                    // Other failures go to the WS-Man error handler, and a fresh empty array is
                    // returned without touching the cache.
                    if (system != null && system.WsMan != null) system.WsMan.WsmanException(e);
                    return new AmtRedirectEvent[0];
                }
            }
            
            else {

                // Fetch information
                IderSessionLogEntryType[] log;
                AmtCallStatus ret = (AmtCallStatus)service.GetIderSessionLog(out log);

                // A failed call returns the previous cache, possibly null, unchanged, as a failed
                // WS-Man read does; a null log is read as an empty one and cached.
                if (ret != AmtCallStatus.SUCCESS) return IderSessionLogCache;
                if (log == null) {
                    IderSessionLogCache = new AmtRedirectEvent[0];
                    return IderSessionLogCache;
                }

                IderSessionLogCache = new AmtRedirectEvent[log.Length];
                for (int i = 0; i < log.Length; i++) {

                    // Convert the log information
                    IderSessionLogCache[i] = new AmtRedirectEvent(log[i]);
                }
                return IderSessionLogCache;
            }
        }

        public bool GetRedirectionListenerState() {

            // Revision 1 or lower reports the listener as enabled without asking.
            if (system.AmtRev <= 1) return true;

            if (RedirectionListenerStateCache) return RedirectionListenerStateCacheValue;

            if (system.WsMan != null){

                try {
                    Intel.Manageability.Cim.Typed.AMT_RedirectionService res = new Intel.Manageability.Cim.Typed.AMT_RedirectionService(system.WsMan.Client);
                    res.Get();

                    RedirectionListenerStateCacheValue = res.ListenerEnabled;
                    RedirectionListenerStateCache = true;
                    return RedirectionListenerStateCacheValue;
                }
                catch (Exception e) {
                    if (system != null && system.WsMan != null) system.WsMan.WsmanException(e);
                    
                    // A failed WS-Man read reports false and leaves the flag clear so the next
                    // call asks again.
                    RedirectionListenerStateCacheValue = false;
                    RedirectionListenerStateCache = false;
                    return RedirectionListenerStateCacheValue;
                }
           }

            else {

            try {
                // The out argument writes straight into the cached value field, so after a failed
                // call the field holds whatever the service left there, and that is what is
                // returned.
                AmtCallStatus ret = (AmtCallStatus)service.GetRedirectionListenerState(out RedirectionListenerStateCacheValue);
                // Only a successful read is cached; a failed one is asked for again next time.
                RedirectionListenerStateCache = (ret == AmtCallStatus.SUCCESS);
            } catch (System.Net.WebException) {
                // If we loose access to the AMT device,
                // just disconnect from the device.
                system.Disconnect();
            }
            // After a WebException the field's current value is still returned; other exception
            // types propagate to the caller.
            return RedirectionListenerStateCacheValue;
          }
        }

        public AmtCallStatus SetRedirectionListenerState(bool enabled) {

            if (system.AmtRev <= 1) return AmtCallStatus.SUCCESS;

            // The cache is dropped before writing, so even a failed set forces the next read to
            // ask the device.
            RedirectionListenerStateCache = false;

            if (system.WsMan != null){
                try {
                    Intel.Manageability.Cim.Typed.AMT_RedirectionService res = new Intel.Manageability.Cim.Typed.AMT_RedirectionService(system.WsMan.Client);
                    // Read first so the Put carries the current values of the object's other
                    // properties.
                    res.Get();

                    res.ListenerEnabled = enabled;
                    res.Put();
                    
                    return AmtCallStatus.SUCCESS;
                }

                catch (Exception e){
                    if (system != null && system.WsMan != null) system.WsMan.WsmanException(e);
                    // Unlike the reads, a failed WS-Man set rethrows after the error handler runs.
                    throw;
                }
            }

            else return (AmtCallStatus)service.SetRedirectionListenerState(enabled);
        }
    }
}
