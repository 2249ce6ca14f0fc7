/*
 * Drives the management engine through a native library that takes text commands, and checks what
 * the info form and HostBasedSetup report for it. Engine writes the firmware versions,
 * provisioning state and control mode in one library session before each form is built or each
 * HostBasedSetup check runs, so every assertion reads the values set just before it. Rows pumps
 * pending window messages, then reads the form's one list view as a name-to-value map. The
 * collection attribute keeps these tests from running in parallel with others that use the same
 * engine state.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using ManageabilityControls;
using ManageabilityStack;
using Xunit;
using static AMTInfoBrowser.Tests.MeshSwarmServerTests;

namespace AMTInfoBrowser.Tests
{
    // The local management engine, through the driver stand-in (libHeci.so), whose state the
    // main window's tests share.
    [Collection("MeshStore")]
    public class MeInfoFormTests
    {
        [DllImport("Heci")] static extern int HeciOpen();
        [DllImport("Heci")] internal static extern int HeciCall(string request, StringBuilder response, int size);

        /// <summary>
        /// Each command's reply goes into a throwaway 8-character buffer and is ignored. Versions
        /// are tab-separated name=value pairs, and with state "2" and mode "1" the form shows
        /// PostProvisioning and Client Control Mode.
        /// </summary>
        internal static void Engine(string versions, string state, string controlMode)
        {
            HeciOpen();
            HeciCall("set Versions " + versions, new StringBuilder(8), 8);
            HeciCall("set ProvisioningState " + state, new StringBuilder(8), 8);
            HeciCall("set ControlMode " + controlMode, new StringBuilder(8), 8);
        }

        static Dictionary<string, string> Rows(Form form)
        {
            // Pumping first lets the form finish filling its list. Single throws unless there is
            // exactly one list view, and ToDictionary throws if two rows share a name.
            Application.DoEvents();
            return form.Controls.OfType<ListView>().Single().Items.Cast<ListViewItem>().ToDictionary(i => i.Text, i => i.SubItems[1].Text);
        }

        [Fact]
        public void TheDialogListsTheEngineAndUnprovisionsIt()
        {
            // Version 2.5 brought the remote configuration and what follows it.
            Engine("AMT=2.5.0\tFlash=2.5.0", "2", "1");
            using (MeInfoForm form = new MeInfoForm())
            {
                form.Show();
                Assert.Equal("Enabled", Rows(form)["Remote configuration"]);
            }
            Engine("AMT=8.1.20\tFlash=8.1.20", "2", "1");
            using (MeInfoForm form = new MeInfoForm())
            {
                form.Show();
                Dictionary<string, string> rows = Rows(form);
                Assert.Equal(new[] { "8.1.0", "8.1.20", "Enterprise", "PostProvisioning", "001122334455", "Client Control Mode", "Client Control Mode, Admin Control Mode", "$$OsAdmin" },
                    new[] { rows["Driver version"], rows["AMT"], rows["Provisioning mode"], rows["Provisioning state"], rows["Host MAC address"], rows["Current Control Mode"], rows["Allowed Control Mode(s)"], rows["Username"] });
                Button unprovision = form.Controls.OfType<Button>().Single(b => b.Text == "Unprovision");
                // The button only becomes visible some time after Show, so this polls while
                // pumping messages.
                WaitFor(() => { Application.DoEvents(); return unprovision.Visible; });

                // The button's result box is closed as soon as it shows.
                Timer close = new Timer { Interval = 100 };
                // The click opens a modal box with this title, and PerformClick does not return
                // until that box closes. The timer's ticks still run inside the modal loop, so
                // they close the box.
                close.Tick += (s, e) => Application.OpenForms.Cast<Form>().Where(f => f.Text == "Intel AMT Setup").ToList().ForEach(f => f.Close());
                close.Start();
                unprovision.PerformClick();
                close.Stop();
                rows = Rows(form);
                Assert.Equal(new[] { "PreProvisioning", "None" }, new[] { rows["Provisioning state"], rows["Current Control Mode"] });
                // The button hides again, but not straight away, because the engine is now
                // pre-provisioned.
                WaitFor(() => { Application.DoEvents(); return !unprovision.Visible; });
            }
            // With firmware 8.1.20 left pre-provisioned by the unprovision, setup from the host is
            // possible.
            Assert.True(HostBasedSetup.IsHostBasedSetupPossible());
        }

        [Fact]
        public void SetupAndUnprovisioningFromTheHostNeedTheirModes()
        {
            // Admin control mode is not undone from the host.
            Engine("AMT=8.1.20", "2", "2");
            bool? possible = null;
            // The answer arrives through a callback. The nullable flag lets WaitFor tell "not yet
            // answered" apart from false.
            HostBasedSetup.IsHostBasedUnprovisionPossibleAsync(p => possible = p);
            WaitFor(() => possible != null);
            Assert.False(possible);
            Assert.False(HostBasedSetup.IsHostBasedSetupPossible());
            // Setup from the host came with firmware 6.0.
            Engine("AMT=5.2.10", "0", "0");
            // State 0 alone is not enough: 5.2.10 is below 6.0, so this is false, while 6.0.0 with
            // the same state is true.
            Assert.False(HostBasedSetup.IsHostBasedSetupPossible());
            Engine("AMT=6.0.0", "0", "0");
            Assert.True(HostBasedSetup.IsHostBasedSetupPossible());
        }
    }
}
