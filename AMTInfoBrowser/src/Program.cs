/*
 * Starts the application: it applies an optional UI culture from the command line, migrates saved
 * settings once, and installs crash handlers. It then runs the main form in a loop, building a new
 * form whenever the UI culture changes. Both crash handlers report the exception, append it to a
 * text log, and show a message box.
 */
using System;
using System.Windows.Forms;

namespace AMT_Info_Browser
{
	static class Program
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main(string [] args)
		{
            foreach (string a in args)
            {
                // Only arguments longer than the prefix count, and the match ignores case, so
                // "-L:fr-FR" sets culture "fr-FR" while a bare "-l:" is skipped.
                if (a.Length > 3 && string.Compare(a.Substring(0,3), "-l:", true) == 0)
                {
                    try
                    {
                        // Override default culture. Debugging purposes only
                        System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(a.Substring(3));
                    }
                    catch (System.ArgumentException)
                    {
                        // invliad culture in command line
                    }
                }
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // Runs only while Upgraded is false; setting it true and saving makes later launches
            // skip the migration.
            if (!Properties.Settings.Default.Upgraded)
            {
                ManageabilityStack.Utils.UpdateProperties();
                ManageabilityControls.AutoUpdate.UpdateProperties();
                MeshCommon.AutoUpdate.UpdateProperties();
                MeshInterface.MeshUtils.UpdateProperties();
                // Upgrade copies the previous version's saved settings into the current ones, so
                // it must come before Upgraded is set and saved.
                Properties.Settings.Default.Upgrade();
                Properties.Settings.Default.Upgraded = true;
                Properties.Settings.Default.Save();
            }

            // Configure exception handler before launching main form
            Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(ExceptionSink);
            AppDomain.CurrentDomain.UnhandledException += new System.UnhandledExceptionEventHandler(UnhandledExceptionEventSink);
            // This must run before any window is created, so it comes before the first MainForm;
            // CatchException sends UI thread exceptions to ExceptionSink.
            Application.SetUnhandledExceptionMode(System.Windows.Forms.UnhandledExceptionMode.CatchException, true);

            // Loop while language changes
            System.Globalization.CultureInfo oldlanguage;
            // The UI culture is recorded before each run; if it differs when the form closes, a
            // new form is built in the new language, otherwise the loop ends.
            do
            {
                oldlanguage = System.Threading.Thread.CurrentThread.CurrentUICulture;
                Application.Run(new MainForm());
            } while (!oldlanguage.Equals(System.Threading.Thread.CurrentThread.CurrentUICulture));
		}

        /// <summary>
        /// Handles exceptions raised on the UI thread; any failure inside the handler is swallowed
        /// so it never throws itself.
        /// </summary>
        public static void ExceptionSink(object sender, System.Threading.ThreadExceptionEventArgs args)
        {
            try
            {
                ManageabilityControls.AutoUpdate.ReportCrash(Application.ProductName, args.Exception.ToString());
                // The relative name resolves against the current directory, and Append creates the
                // file if it does not exist.
                System.IO.FileStream exceptions = new System.IO.FileStream("Exceptions-" + "SystemDefense" + ".txt", System.IO.FileMode.Append);
                String entry = "";
                // The header text is written only when the file is empty, so it appears once at
                // the top of a new log.
                if (exceptions.Length == 0) entry += AMT_Info_Browser.Properties.Resources.Exception_Sink + "\r\n\r\n";
                entry += string.Format("{0}\r\n{1}\r\n\r\n", System.DateTime.Now.ToString(), args.Exception.ToString());
                byte[] b = System.Text.Encoding.Default.GetBytes(entry);
                exceptions.Write(b, 0, b.Length);
                exceptions.Close();

                // Name holds the full path of the log, so the message shows where the entry was
                // written.
                System.Windows.Forms.MessageBox.Show("Exception error logged in: " + exceptions.Name + "\r\n\r\n" + AMT_Info_Browser.Properties.Resources.Exception_Sink, "Application Exception", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Handles exceptions the application domain reports as unhandled, such as those from other
        /// threads, and logs them the same way as ExceptionSink.
        /// </summary>
        public static void UnhandledExceptionEventSink(object sender, System.UnhandledExceptionEventArgs args)
        {
            try
            {
                ManageabilityControls.AutoUpdate.ReportCrash(Application.ProductName, ((System.Exception)args.ExceptionObject).ToString());
                System.IO.FileStream exceptions = new System.IO.FileStream("Exceptions-" + "SystemDefense" + ".txt", System.IO.FileMode.Append);
                String entry = "";
                if (exceptions.Length == 0) entry += AMT_Info_Browser.Properties.Resources.Exception_Sink + "\r\n\r\n";
                entry += string.Format("{0}\r\n{1}\r\n\r\n", System.DateTime.Now.ToString(), ((System.Exception)args.ExceptionObject).ToString());
                byte[] b = System.Text.Encoding.Default.GetBytes(entry);
                exceptions.Write(b, 0, b.Length);
                exceptions.Close();

                System.Windows.Forms.MessageBox.Show("Exception error logged in: " + exceptions.Name + "\r\n\r\n" + AMT_Info_Browser.Properties.Resources.Exception_Sink, "Application Exception", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
            catch (System.Exception)
            {
            }
        }
    }
}
