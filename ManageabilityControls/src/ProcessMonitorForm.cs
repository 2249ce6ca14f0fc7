/*
 * Each request goes out as a PROC data block, both on Load and on Refresh. The answer comes back
 * through the driver's ProcessDataBlockEvent, to which the form subscribes until it closes. Each
 * answer replaces the whole list.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using ManageabilityStack;

namespace ManageabilityControls
{
    /// <summary>
    /// The processes that run on the managed computer, as its agent lists them over the serial
    /// link: a PROC data block asks, and the answer's lines hold each process's number, name and
    /// memory in use (bytes), tab-separated.
    /// </summary>
    public class ProcessMonitorForm : Form
    {
        private SerialHighDriver serial;
        private ListView processListView = new ListView { View = View.Details, FullRowSelect = true, Dock = DockStyle.Fill };
        private Button refreshButton = new Button { Text = "Refresh", Dock = DockStyle.Bottom };

        public ProcessMonitorForm(SerialHighDriver serial, AmtSystem computer)
        {
            this.serial = serial;
            Text = "Process Monitor" + ((computer == null) ? "" : " - " + computer.HostName);
            ClientSize = new Size(460, 400);
            processListView.Columns.Add("Process", 80);
            processListView.Columns.Add("Name", 230);
            processListView.Columns.Add("Memory (KB)", 110, HorizontalAlignment.Right);
            Controls.Add(processListView);
            Controls.Add(refreshButton);
            refreshButton.Click += delegate { serial.WriteDataBlock("PROC", null); };
            // Subscribing in the constructor, before Load sends the first request, means the first
            // answer cannot arrive unheard.
            serial.ProcessDataBlockEvent += Block;
            Load += delegate { serial.WriteDataBlock("PROC", null); };
            // Unsubscribing stops the shared driver from calling into a closed form.
            FormClosed += delegate { serial.ProcessDataBlockEvent -= Block; };
        }

        private void Block(SerialHighDriver sender, string name, byte[] data)
        {
            // BeginInvoke needs the window's handle, so answers before it exists are dropped,
            // along with blocks of any other name.
            if (name != "PROC" || !IsHandleCreated) return;
            BeginInvoke(new MethodInvoker(delegate
            {
                processListView.BeginUpdate();
                processListView.Items.Clear();
                foreach (string line in Encoding.UTF8.GetString(data).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] f = line.Split('\t');
                    // Memory is divided by 1024 with the remainder dropped and shown with group
                    // separators; for example, 5242880 bytes shows as "5,120".
                    processListView.Items.Add(new ListViewItem(new[] { f[0], f[1], (long.Parse(f[2]) / 1024).ToString("N0") }));
                }
                processListView.EndUpdate();
            }));
        }
    }
}
