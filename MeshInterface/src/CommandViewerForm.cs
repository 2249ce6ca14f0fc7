using System;
using System.Net;
using System.Windows.Forms;

namespace MeshInterface
{
    /// <summary>
    /// Lists the blocks sent to and received from a mesh server (or the packets of a reliable UDP
    /// session), newest last. ProcessCommand may be called from any thread.
    /// </summary>
    public class CommandViewerForm : Form
    {
        private ListView commandListView = new ListView();
        private MeshSwarmServer server;

        public CommandViewerForm(MeshSwarmServer server) : this("Mesh Server Commands")
        {
            this.server = server;
            // A window closed by the user stops receiving commands.
            FormClosed += delegate { if (this.server.CommandViewer == this) this.server.CommandViewer = null; };
        }

        internal CommandViewerForm(string title)
        {
            Text = title;
            ClientSize = new System.Drawing.Size(640, 400);
            commandListView.Dock = DockStyle.Fill;
            commandListView.View = View.Details;
            commandListView.FullRowSelect = true;
            commandListView.Columns.Add("", 30);
            commandListView.Columns.Add("Type", 140);
            commandListView.Columns.Add("Length", 60);
            commandListView.Columns.Add("Data", 390);
            Controls.Add(commandListView);
        }

        /// <summary>
        /// Adds one block: its direction, type, length and first bytes. A null buffer marks a
        /// stream that broke its framing.
        /// </summary>
        public void ProcessCommand(bool incoming, byte[] buffer, int offset, int length)
        {
            if (buffer == null) { AddLine(incoming, "Framing error", 0, new byte[0]); return; }
            byte[] block = new byte[length];
            Array.Copy(buffer, offset, block, 0, length);
            AddLine(incoming, (length >= 2) ? ((ProtocolBlocks)IPAddress.NetworkToHostOrder(BitConverter.ToInt16(block, 0))).ToString() : "", length, block);
        }

        internal void AddLine(bool incoming, string type, int length, byte[] data)
        {
            byte[] head = new byte[Math.Min(data.Length, 32)];
            Array.Copy(data, head, head.Length);
            ListViewItem item = new ListViewItem(new string[] { incoming ? "<-" : "->", type, length.ToString(), MeshUtils.BytesToHex(head, 4) });
            if (IsDisposed) return;
            try { BeginInvoke((MethodInvoker)delegate { commandListView.Items.Add(item).EnsureVisible(); }); } catch (InvalidOperationException) { }
        }
    }
}
