/*
 * Turns one redirection access-log entry, given as WS-Man text or as one of two service record
 * types, into a console endpoint and a timestamp.
 */
using System;
using System.Net;
using System.Globalization;

using IAMT;

namespace ManageabilityStack
{
    public class AmtRedirectEvent
    {
        private static CultureInfo EnglishCultureInfo = new CultureInfo("en-US", true);

        public IPEndPoint ConsoleAddress;
        public DateTime TimeStamp;

        public AmtRedirectEvent(String logentry)
        {
            // Parse the header
            int sepindex = logentry.IndexOf(", ", 12);
            // The search for ", " starts at index 12, past the comma inside the MM/dd/yyyy,
            // HH:mm:ss stamp, so the match is the separator after the time. Without it the event
            // keeps default fields.
            if (sepindex < 0) return;
            String DateString = logentry.Substring(0, sepindex);
            TimeStamp = DateTime.ParseExact(DateString, "MM/dd/yyyy, HH:mm:ss", CultureInfo.InvariantCulture);
            logentry = logentry.Substring(sepindex + 2);

            // Parse the footer
            sepindex = logentry.LastIndexOf(":");
            // The last colon splits off the port, so an IPv6 address with colons of its own stays
            // whole; a malformed address or port throws.
            if (sepindex < 0) return;
            IPAddress address = IPAddress.Parse(logentry.Substring(0, sepindex));
            int port = int.Parse(logentry.Substring(sepindex + 1));
            ConsoleAddress = new IPEndPoint(address, port);
        }

        /// <summary>
        /// Both record constructors take address and port as given and convert the clock value
        /// through Utils.ClockToDate.
        /// </summary>
        public AmtRedirectEvent(IderSessionLogEntryType logentry)
        {
            // Convert from old format to new format
            ConsoleAddress = new IPEndPoint(logentry.ConsoleAddress, (int)logentry.Port);
            TimeStamp = Utils.ClockToDate(logentry.TimeStamp);
        }

        public AmtRedirectEvent(GenInfoIderSessionLogEntryType logentry)
        {
            // Convert from old format to new format
            ConsoleAddress = new IPEndPoint(logentry.ConsoleAddress, (int)logentry.Port);
            TimeStamp = Utils.ClockToDate(logentry.TimeStamp);
        }
    }
}
