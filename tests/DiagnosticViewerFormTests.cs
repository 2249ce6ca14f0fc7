/*
 * Checks DiagnosticViewerForm in both of its modes. Built from saved ManagementData XML, it shows
 * the stored query and its rows. Built on a SerialHighDriver, it asks the far side for its
 * providers, then their queries, then a query's result. The serial case joins two drivers over a
 * loopback TCP pair, and the agent side's data block handler decodes each request and replies on
 * the same DIAG block name. Rows reads the form's single ListView as sorted name=value pairs.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using ManageabilityControls;
using ManageabilityStack;
using Xunit;
using static AMTInfoBrowser.Tests.MeshSwarmServerTests;

namespace AMTInfoBrowser.Tests
{
    public class DiagnosticViewerFormTests
    {
        static ManagementData Bios = new ManagementData { QueryDetail = "GetBios", Data = new[] { new Hashtable { { "Version", "BIOS 1.2" }, { "Vendor", "Lab" } } } };

        /// <summary>
        /// Pumps pending window messages first, so that results posted to the UI thread are already
        /// in the list; sorting makes the comparison independent of row order.
        /// </summary>
        static string[] Rows(Form form)
        {
            Application.DoEvents();
            return form.Controls.OfType<ListView>().Single().Items.Cast<ListViewItem>().Select(i => i.Text + "=" + i.SubItems[1].Text).OrderBy(r => r).ToArray();
        }

        [Fact]
        public void ASavedResultIsShownOffline()
        {
            using (DiagnosticViewerForm form = new DiagnosticViewerForm(ManagementData.ToXml(new[] { Bios })))
            {
                form.Show();
                Assert.Equal("GetBios", form.Controls.OfType<Panel>().Single().Controls.OfType<ComboBox>().Single().Text);
                Assert.Equal(new[] { "Vendor=Lab", "Version=BIOS 1.2" }, Rows(form));
            }
        }

        // The diagnostic agent of the managed computer, at the other end of the serial link.
        static byte[] Response(ushort sequence, string[] strings, ManagementData data)
        {
            // Reply layout: the request's sequence number, an int 0, then the string count or -1
            // for no list, then each string length-prefixed, and last the result as ManagementData
            // XML or an empty string.
            MemoryStream stream = new MemoryStream();
            BinaryWriter w = new BinaryWriter(stream);
            w.Write(sequence); w.Write(0); w.Write(strings == null ? -1 : strings.Length);
            foreach (string s in strings ?? new string[0]) w.Write(s);
            w.Write(data == null ? "" : ManagementData.ToXml(new[] { data }));
            return stream.ToArray();
        }

        [Fact]
        public void TheAgentsProvidersAreQueriedOverTheSerialLink()
        {
            // Port 0 lets the system pick a free port; the listener is stopped once its one
            // connection is accepted.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            using (TcpClient console = new TcpClient("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port))
            using (TcpClient computer = listener.AcceptTcpClient())
            using (SerialHighDriver agent = new SerialHighDriver(computer.GetStream()))
            using (SerialHighDriver serial = new SerialHighDriver(console.GetStream()))
            {
                listener.Stop();
                // Each request starts with a sequence number, a provider and a method, and the
                // reply echoes that sequence number. Requests that match none of the branches
                // below, such as running SetClock, get no reply.
                agent.ProcessDataBlockEvent += (s, name, data) =>
                {
                    BinaryReader r = new BinaryReader(new MemoryStream(data));
                    ushort sequence = r.ReadUInt16();
                    string provider = r.ReadString(), method = r.ReadString();
                    // A provider with no queries answers with no list at all.
                    if (method == "GetNames") agent.WriteDataBlock("DIAG", Response(sequence, new[] { "Empty", "Hardware" }, null));
                    else if (method == "GetQueries") agent.WriteDataBlock("DIAG", Response(sequence, (provider == "Empty") ? null : new[] { "GetBios", "SetClock" }, null));
                    else if (provider == "Hardware" && method == "GetBios") agent.WriteDataBlock("DIAG", Response(sequence, null, Bios));
                };
                agent.Start();
                serial.Start();
                using (DiagnosticViewerForm form = new DiagnosticViewerForm(serial, "LAB-PC", null))
                {
                    form.Show();
                    ComboBox queries = form.Controls.OfType<Panel>().Single().Controls.OfType<ComboBox>().Single();
                    // Only a provider's Get queries are offered.
                    WaitFor(() => { Application.DoEvents(); return queries.Items.Count == 1; });
                    // Selecting the query sends it; the two rows come back from the GetBios branch
                    // of the handler.
                    queries.SelectedIndex = 0;
                    WaitFor(() => Rows(form).Length == 2);
                    Assert.Equal(new[] { "Vendor=Lab", "Version=BIOS 1.2" }, Rows(form));
                    // The first status item names the mode, and a form built on a live link
                    // reports Interactive Mode.
                    Assert.Equal("Interactive Mode", form.Controls.OfType<StatusStrip>().Single().Items[0].Text);
                }
            }
        }
    }
}
