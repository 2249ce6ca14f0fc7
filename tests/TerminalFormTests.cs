using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using AmtDeviceStandIn;
using ManageabilityControls;
using ManageabilityStack;
using Xunit;

namespace AMTInfoBrowser.Tests
{
    // The serial-over-LAN terminal and the links it rests on, against the firmware stand-in.
    public class TerminalFormTests : IDisposable
    {
        /// <summary>
        /// The account and firmware version here match what the AmtSystem below uses.
        /// </summary>
        AmtDevice device = new AmtDevice("admin", "P@ssw0rd", "8.1.20");
        AmtSystem computer;
        /// <summary>
        /// The folder name is unique per test instance, and Dispose deletes it with everything in
        /// it.
        /// </summary>
        string folder = Path.Combine(Path.GetTempPath(), "terminal-" + Guid.NewGuid().ToString("N"));

        static int FreePort() { return AmtSystemTests.FreePort(); }

        public TerminalFormTests()
        {
            int port = FreePort();
            device.Start(port);
            computer = new AmtSystem("127.0.0.1", port, "admin", "P@ssw0rd", false, false);
            device.Redirection.Start(computer.RedirectionOverridePort = FreePort());
            computer.Connect();
            Wait(() => computer.State == AmtSystemObjState.Connected);
            Directory.CreateDirectory(folder);
        }

        public void Dispose() { computer.Disconnect(); device.Stop(); Directory.Delete(folder, true); }

        static void Wait(Func<bool> done)
        {
            // Up to 400 rounds of 50 ms (about 20 s). DoEvents lets the form's queued handlers and
            // label updates run.
            for (int i = 0; i < 400 && !done(); i++) { Application.DoEvents(); Thread.Sleep(50); }
            Assert.True(done());
        }

        /// <summary>
        /// If a field is renamed, GetField returns null and this throws.
        /// </summary>
        static T Field<T>(object o, string name) { return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o); }

        // A CD image whose volume descriptor (sector 16) names the volume.
        string Iso(string volume)
        {
            // 17 sectors of 2048 bytes, so sector 16, at offset 32768, is the last one.
            byte[] iso = new byte[17 * 2048];
            // The ISO 9660 descriptor header: type 1, "CD001" and version 1.
            Encoding.ASCII.GetBytes("\u0001CD001\u0001").CopyTo(iso, 16 * 2048);
            // The volume identifier sits at offset 40 of the descriptor, space-padded to 32 bytes.
            Encoding.ASCII.GetBytes(volume.PadRight(32)).CopyTo(iso, 16 * 2048 + 40);
            string file = Path.Combine(folder, "boot.iso");
            File.WriteAllBytes(file, iso);
            return file;
        }

        [Fact]
        public void TheTerminalTypesPowersAndBootsTheComputerFromARedirectedCd()
        {
            // The owner is shown before the terminal so that the terminal has a visible owner.
            Form owner = new Form();
            owner.Show();
            TerminalForm form = TerminalForm.ShowRemotingForm(computer, owner, true);
            Assert.Same(form, computer.ControlForm);
            // The screen is the TerminalControl inside the form's private auto-size control.
            TerminalControl screen = Field<TerminalAutoSizeControl>(form, "terminalAutoSizeControl").Terminal;
            // Joins every row, right-trimmed, with line feeds, so that Contains can match across
            // lines.
            Func<string> text = () => string.Join("\n", Enumerable.Range(0, TerminalControl.Rows).Select(r => screen.GetLine(r).TrimEnd()));
            Wait(() => text().Contains("Serial console of the managed computer"));
            Assert.Equal("Serial-over-LAN connected", Field<Label>(form, "solLabel").Text);

            // Typed keys reach the console, which echoes them.
            MethodInfo keyPress = typeof(Control).GetMethod("OnKeyPress", BindingFlags.NonPublic | BindingFlags.Instance);
            // OnKeyPress is protected, so it is invoked by reflection on the control, as if each
            // key were typed; the "\r" ends the line.
            foreach (char c in "dir\r") keyPress.Invoke(Field<TerminalAutoSizeControl>(form, "terminalAutoSizeControl"), new object[] { new KeyPressEventArgs(c) });
            // The console echoes "dir" and prints a new prompt.
            Wait(() => text().Contains("> dir\n>"));

            // Power down and up from the remote menu; the status line follows.
            Label power = Field<Label>(form, "powerStateLabel");
            // The device's power state changes before the click returns; the label follows later,
            // hence the Wait.
            Field<ToolStripMenuItem>(form, "powerDownToolStripMenuItem").PerformClick();
            Assert.Equal(5, device.PowerState);
            Wait(() => power.Text == "Power off");
            Field<ToolStripMenuItem>(form, "powerUpToolStripMenuItem").PerformClick();
            Wait(() => power.Text == "Power on");

            // IDE-R of a CD image; the computer boots from it, and the traffic shows.
            form.SetIsoImage(new FileInfo(Iso("LAB_RESCUE")));
            Assert.True(form.StartRedirect());
            // The menu handler is called directly, with null event arguments.
            form.remoteBootToRedirectCDToolStripMenuItem_Click(this, null);
            Assert.Equal("the redirected CD, volume LAB_RESCUE", device.BootedFrom);
            // 2056 is 8 + 2048, matching the floppy test's 8 + 512 with a CD sector in place of a
            // floppy sector.
            Wait(() => Field<Label>(form, "redirectStatusLabel").Text == "IDE-R: 2056 bytes sent, 10 received");

            // A script stops on its first error, which names the line, and can be run again.
            string script = Path.Combine(folder, "script.txt");
            Field<ToolStripMenuItem>(form, "scriptingToolStripMenuItem").PerformClick();
            // The scripting window is an owned form of the terminal.
            ScriptingForm scripting = form.OwnedForms.OfType<ScriptingForm>().Single();
            Label status = scripting.Controls.OfType<Label>().Single();
            Button run = scripting.Controls.OfType<Panel>().Single().Controls.OfType<Button>().Single(b => b.Text == "Run");
            // Each pair is a bad script and the message expected for it. Waiting for Run to be
            // enabled again shows that the script can be rerun.
            foreach (string[] bad in new[] { new[] { "# typo\nrestart\nsleep 10\n", "Line 2: unknown command." }, new[] { "sleep halfsec\n", "Line 1: \"halfsec\" is not a number." } })
            {
                File.WriteAllText(script, bad[0]);
                scripting.RunScript(script);
                Wait(() => status.Text == bad[1] && run.Enabled);
            }
            // A script sends a command and waits for the computer's answer.
            File.WriteAllText(script, "# a reboot from the console\nsend restart\\r\nwait > \nsleep 10\n");
            scripting.RunScript(script);
            Wait(() => status.Text == "Done.");
            // The sent command appears on the terminal screen.
            Assert.Contains("> restart", text());

            // Closing the window ends the sessions.
            form.Close();
            // Closing clears the form's link on the computer and ends the redirection session, so
            // there are no stats.
            Assert.Null(computer.ControlForm);
            Assert.Null(computer.RedirectorWrapper.GetRedirectorStats());
            owner.Close();
        }

        // The far end of a serial link (the agent's side) and its console end.
        static void Link(Action<SerialHighDriver, Stream> test)
        {
            // Port 0 lets the OS choose; the listener is stopped once its one connection has been
            // accepted.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            using (TcpClient console = new TcpClient("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port))
            using (TcpClient far = listener.AcceptTcpClient())
            using (SerialHighDriver serial = new SerialHighDriver(console.GetStream()))
            {
                listener.Stop();
                // The driver reads the console end; the test writes raw bytes at the far end.
                test(serial, far.GetStream());
            }
        }

        [Fact]
        public void TerminalQueriesTheBellAndAClosedLinkAreReported()
        {
            Link((serial, far) =>
            {
                List<string> events = new List<string>();
                StringBuilder text = new StringBuilder();
                // The handlers and the test thread use the same collections, so both sides take
                // the lock.
                serial.ProcessEscapeEvent += (s, sequence) => { lock (events) events.Add(sequence.Replace("\u001b", "ESC")); };
                serial.ProcessSpecialEvent += (s, special) => { lock (events) events.Add(special.ToString()); };
                serial.ProcessCharEvent += (s, data) => { lock (text) text.Append(Encoding.ASCII.GetString(data)); };
                serial.Start();
                // A query split between two reads, a colour (drawn, not a query) and the bell.
                far.Write(Encoding.ASCII.GetBytes("A\u001b[6"), 0, 4);
                // All four bytes reach the character event before the query is complete.
                Wait(() => { lock (text) return text.Length == 4; });
                // 11 bytes: "n" (1), ESC[31m (5), "B" (1), the bell (1) and ESC[c (3).
                far.Write(Encoding.ASCII.GetBytes("n\u001b[31mB\u0007\u001b[c"), 0, 11);
                // The three events are the finished ESC[6n, the bell and ESC[c; the colour raises
                // none.
                Wait(() => { lock (events) return events.Count == 3; });
                far.Close();
                // Closing the far end adds a fourth event.
                Wait(() => { lock (events) return events.Count == 4; });
                Assert.Equal(new[] { "ESC[6n", "Bell", "ESC[c", "Closed" }, events);
                // Every byte, escape codes and the bell included, still reaches the character
                // event.
                Assert.Equal("A\u001b[6n\u001b[31mB\u0007\u001b[c", text.ToString());
            });
        }

        [Fact]
        public void RedirectionCountsTheTrafficAndIsRefusedWhileTheListenerIsOff()
        {
            string floppy = Path.Combine(folder, "boot.img");
            // 1474560 bytes is a 1.44 MB floppy image: 80 × 2 × 18 sectors of 512 bytes.
            byte[] image = new byte[1474560];
            // 0x55 0xAA at offsets 510 and 511 is the boot-sector signature.
            image[510] = 0x55; image[511] = 0xAA;
            File.WriteAllBytes(floppy, image);
            AmtRedirectorWrapper redirector = computer.RedirectorWrapper;
            // No redirection session is open yet, so there are no stats.
            Assert.Null(redirector.GetRedirectorStats());
            // Drives enabled on the next reset: none yet; the boot enables them and reads the floppy's boot sector.
            Assert.Equal(AmtRedirectorWrapper.IMRResult.Success, redirector.OpenIder(floppy, null, 3));
            AmtRedirectorWrapper.IderStatistics stats = redirector.GetRedirectorStats();
            // Before the reset, nothing has moved.
            Assert.Equal(new object[] { false, 0L, 0L }, new object[] { stats.data_transfer, stats.data_sent, stats.data_received });
            Assert.Equal(AmtCallStatus.SUCCESS, computer.Remote.SendRemoteControl(AmtRemoteControl.AG_RESET, 343, 0xC1, 1, 0, 1));
            Assert.Equal("the redirected floppy", device.BootedFrom);
            stats = redirector.GetRedirectorStats();
            // Sent 8 + 512, received 2 + 8: the 512-byte boot sector went out.
            Assert.Equal(new object[] { true, 8L + 512, 2L + 8 }, new object[] { stats.data_transfer, stats.data_sent, stats.data_received });
            // A CD that the console does not give: no medium, no boot.
            Assert.Equal(AmtCallStatus.SUCCESS, computer.Remote.SendRemoteControl(AmtRemoteControl.AG_RESET, 343, 0xC1, 0x101, 0, 1));
            // The reset's CD option finds no medium, so BootedFrom is null.
            Assert.Null(device.BootedFrom);
            redirector.CloseIder();
            // Closing the session drops its stats.
            Assert.Null(redirector.GetRedirectorStats());

            computer.Redirection.SetRedirectionListenerState(false);
            // With the listener off, opening a session is refused and none is left behind.
            Assert.Equal(AmtRedirectorWrapper.IMRResult.Refused, redirector.OpenIder(floppy, null, 1));
            Assert.Null(redirector.GetRedirectorStats());
        }
    }
}
