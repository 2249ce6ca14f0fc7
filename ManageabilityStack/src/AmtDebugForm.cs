/*
 * Keeps a process-wide log of stack events in a static list and shows it in at most one window at
 * a time. LogEvent may run on any thread: it adds the row under the list's lock and, if the window
 * is open, posts the same row to the window's thread with BeginInvoke. A new window fills itself
 * from the list. Clearing form on close lets ShowForm build a fresh window next time.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ManageabilityStack
{
    /// <summary>
    /// The window listing what the stack logged: failed calls, protocol violations, warnings and
    /// information. Events are kept from the start; ShowForm opens the window, or brings it up.
    /// </summary>
    public class AmtDebugForm : Form
    {
        public enum EventType { Information, Warning, CallFailed, ProtocolViolation }

        private static List<string[]> events = new List<string[]>();
        private static AmtDebugForm form = null;
        private ListView eventListView = new ListView();

        private AmtDebugForm()
        {
            Text = "Debug Information";
            ClientSize = new System.Drawing.Size(700, 400);
            eventListView.Dock = DockStyle.Fill;
            eventListView.View = View.Details;
            eventListView.FullRowSelect = true;
            eventListView.Columns.Add("Time", 80);
            eventListView.Columns.Add("Type", 110);
            eventListView.Columns.Add("Source", 110);
            eventListView.Columns.Add("Event", 400);
            Controls.Add(eventListView);
            // Holding the lock stops LogEvent on another thread from changing the list during this
            // loop.
            lock (events) { foreach (string[] e in events) eventListView.Items.Add(new ListViewItem(e)); }
            FormClosed += delegate { form = null; };
        }

        public static void LogEvent(object source, EventType type, string title) { LogEvent(source, type, title, null); }

        public static void LogEvent(object source, EventType type, string title, string details)
        {
            string[] e = new string[] { DateTime.Now.ToLongTimeString(), type.ToString(), (source == null) ? "" : source.GetType().Name, (details == null) ? title : title + ": " + details };
            lock (events) events.Add(e);
            // Reading form once into a local means a close on the UI thread, which sets form to
            // null, cannot strike between the test and the call.
            AmtDebugForm f = form;
            // BeginInvoke throws InvalidOperationException while the window has no handle, as
            // during closing; the row is then kept only in the list.
            if (f != null) try { f.BeginInvoke((MethodInvoker)delegate { f.eventListView.Items.Add(new ListViewItem(e)); }); } catch (InvalidOperationException) { }
        }

        public static void ShowForm()
        {
            if (form == null) form = new AmtDebugForm();
            form.Show();
            form.Activate();
        }
    }
}
