/*
 * Tests that crash reports and update checks reach a local report server whose URLs are written
 * into the library's settings for each test instance. Each test reads the server's tab-separated
 * log, where field 1 holds method and path and field 2 the body or query. The update test writes
 * the advertised version to a file, runs the check and pumps window messages until a notice can
 * appear.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ManageabilityControls;
using ReportServerStandIn;
using Xunit;

namespace AMTInfoBrowser.Tests
{
    // Crash reports and the update check, against the maker's web service stand-in.
    public class AutoUpdateTests : IDisposable
    {
        string folder = Path.Combine(Path.GetTempPath(), "reports-" + Guid.NewGuid().ToString("N"));
        ReportServer server;

        public AutoUpdateTests()
        {
            Directory.CreateDirectory(folder);
            server = new ReportServer(Path.Combine(folder, "latest.txt"), Path.Combine(folder, "reports.log"));
            int port = server.Start(0);
            // The port returned by Start goes into both URLs, so every request lands on this
            // server.
            ManageabilityControls.Properties.Settings.Default.CrashReportUrl = "http://127.0.0.1:" + port + "/crash";
            ManageabilityControls.Properties.Settings.Default.UpdateCheckUrl = "http://127.0.0.1:" + port + "/update";
        }

        /// <summary>
        /// Stops the server before deleting the folder that holds its files.
        /// </summary>
        public void Dispose() { server.Stop(); Directory.Delete(folder, true); }

        /// <summary>
        /// Gives an empty array before the first request, so counting works from zero.
        /// </summary>
        string[] Log() { return File.Exists(server.LogFile) ? File.ReadAllLines(server.LogFile) : new string[0]; }

        [Fact]
        public void ACrashIsReported()
        {
            AutoUpdate.ReportCrash("AMT Info Browser", "System.Exception: boom\r\n   at MainForm.Connect()");
            // Single fails the test if the report made no request or several.
            string[] record = Log().Single().Split('\t');
            Assert.Equal("POST /crash", record[1]);
            Assert.StartsWith("product=AMT%20Info%20Browser&version=", record[2]);
            Assert.EndsWith("&text=System.Exception%3A%20boom%0D%0A%20%20%20at%20MainForm.Connect%28%29", record[2]);
        }

        [Fact]
        public void TheUpdateCheckTellsOfANewerVersionOnly()
        {
            using (Form owner = new Form())
            {
                owner.Show();
                Func<string, Form> check = latest =>
                {
                    File.WriteAllText(server.LatestFile, latest + "\nhttp://127.0.0.1/download\n");
                    int asked = Log().Length;
                    AutoUpdate.AutoUpdateCheck(owner);
                    // Waits at most 100 × 50 ms, about 5 s, until a new log line and an owned form
                    // both exist; with no notice the full wait runs.
                    for (int i = 0; i < 100 && (Log().Length == asked || owner.OwnedForms.Length == 0); i++) { Application.DoEvents(); Thread.Sleep(50); }
                    Assert.StartsWith("GET /update?product=", Log().Last().Split('\t')[1]);
                    return owner.OwnedForms.SingleOrDefault();
                };
                // The running version itself must not raise a notice.
                Assert.Null(check(owner.ProductVersion));
                Form notice = check("99.0");
                Assert.Equal("Version 99.0 is out: http://127.0.0.1/download", notice.Controls.OfType<LinkLabel>().Single().Text);
            }
        }
    }
}
