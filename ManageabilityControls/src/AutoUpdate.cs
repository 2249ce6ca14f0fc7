using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ManageabilityControls.Properties;

namespace ManageabilityControls
{
    /// <summary>
    /// The program's reports to its maker's web service (CrashReportUrl) and its check for a
    /// newer version (UpdateCheckUrl, answered with the latest version and where it is, a line
    /// each); and the upgrade of this library's settings from an earlier version's.
    /// </summary>
    public static class AutoUpdate
    {
        public static void UpdateProperties() { Settings.Default.Upgrade(); }

        // Posts a crash's text, with the product's name and version. The caller is handling a
        // failure already: one of the report itself goes unsaid.
        public static void ReportCrash(string product, string text)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Settings.Default.CrashReportUrl);
                request.Method = "POST";
                request.Timeout = 5000;
                request.ContentType = "application/x-www-form-urlencoded";
                byte[] data = Encoding.UTF8.GetBytes("product=" + Uri.EscapeDataString(product ?? "") + "&version=" + Uri.EscapeDataString(Application.ProductVersion) + "&text=" + Uri.EscapeDataString(text ?? ""));
                using (Stream s = request.GetRequestStream()) s.Write(data, 0, data.Length);
                request.GetResponse().Close();
            }
            catch (Exception) { }
        }

        // Asks, away from the window's thread, whether a version newer than the owner's product
        // is out; when one is, a notice beside the owner tells where it is.
        public static void AutoUpdateCheck(Form owner)
        {
            string product = owner.ProductName, version = owner.ProductVersion;
            new Thread(delegate ()
            {
                string[] latest;
                try
                {
                    using (WebClient web = new WebClient { Encoding = Encoding.UTF8 })
                        latest = web.DownloadString(Settings.Default.UpdateCheckUrl + "?product=" + Uri.EscapeDataString(product) + "&version=" + Uri.EscapeDataString(version)).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                    if (latest.Length < 2 || new Version(latest[0]) <= new Version(version)) return;
                }
                catch (Exception) { return; } // no answer, or not a version: nothing to tell
                owner.BeginInvoke((MethodInvoker)delegate
                {
                    // Placed, not centred: Mono draws a centred or padded link label's text off its place.
                    LinkLabel link = new LinkLabel { Text = string.Format("Version {0} is out: {1}", latest[0], latest[1]), Location = new Point(12, 16), AutoSize = true };
                    // As wide as its text, with the link's margin on each side.
                    Form notice = new Form { Text = product, ClientSize = new Size(link.PreferredWidth + 24, 48), FormBorderStyle = FormBorderStyle.FixedToolWindow, StartPosition = FormStartPosition.CenterParent };
                    // Where no handler opens web addresses (under Mono none may), nothing opens.
                    link.LinkClicked += delegate { try { Process.Start(latest[1]); } catch (System.ComponentModel.Win32Exception) { } };
                    notice.Controls.Add(link);
                    notice.Show(owner);
                });
            }) { IsBackground = true }.Start();
        }
    }
}
