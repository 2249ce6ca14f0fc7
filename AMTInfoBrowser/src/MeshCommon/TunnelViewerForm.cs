/*
 * ShowForm reuses an open tunnel window or makes a new one, then brings it forward. The window
 * redraws its list from server.TcpFullTunnels every second on a timer that stops when the form
 * closes. Its button closes the selected tunnel through the server and redraws at once.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using MeshInterface;

namespace MeshCommon
{
    /// <summary>
    /// The tunnels open through the mesh server: the node, the local port, the node's port,
    /// the connections through it and the bytes each way. A tunnel can be closed here.
    /// </summary>
    public class TunnelViewerForm : Form
    {
        /// <summary>
        /// The window ShowForm made. A disposed window is replaced on the next call.
        /// </summary>
        private static TunnelViewerForm open;
        private MeshSwarmServer server;
        private ListView list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
        private Timer timer = new Timer { Interval = 1000 };

        public static void ShowForm(MeshSwarmServer server)
        {
            // A window that is still open is reused as it is. It keeps the server it was made
            // with, even if a different one is passed.
            if (open == null || open.IsDisposed) { open = new TunnelViewerForm(server); open.Show(); }
            open.Activate();
        }

        public TunnelViewerForm(MeshSwarmServer server)
        {
            this.server = server;
            Text = "Tunnels";
            ClientSize = new Size(560, 260);
            foreach (string c in new[] { "Node", "Local port", "Node port", "Connections", "Bytes in", "Bytes out" }) list.Columns.Add(c, 90);
            Button close = new Button { Text = "Close tunnel", Dock = DockStyle.Bottom };
            close.Click += delegate
            {
                if (list.SelectedItems.Count == 0) return;
                // Each row's Tag is the tunnel object set in Fill.
                MeshTcpTunnel tunnel = (MeshTcpTunnel)list.SelectedItems[0].Tag;
                server.CloseFullTunnel(tunnel);
                Fill();
            };
            Controls.AddRange(new Control[] { list, close });
            timer.Tick += delegate { Fill(); };
            timer.Start();
            FormClosed += delegate { timer.Stop(); };
            Fill();
        }

        // Refilled every second; the selected tunnel stays selected.
        private void Fill()
        {
            // The selection is recorded by tunnel object before Clear drops the rows, then
            // restored on the matching new row.
            object selected = (list.SelectedItems.Count > 0) ? list.SelectedItems[0].Tag : null;
            list.BeginUpdate();
            list.Items.Clear();
            // ToArray copies the server's list before the loop.
            foreach (MeshTcpTunnel t in server.TcpFullTunnels.ToArray())
            {
                MeshSwarmServer.NodeSummaryInfo node = server.GetMeshNodeSummaryInfo(t.targetnode);
                // A node without a summary entry is shown by the first 8 hex characters of its id.
                list.Items.Add(new ListViewItem(new[] { (node != null) ? node.computername : MeshUtils.BytesToHex(t.targetnode).Substring(0, 8), t.localport.ToString(), t.targetport.ToString(), t.TunnelCount.ToString(), t.InBytes.ToString(), t.OutBytes.ToString() }) { Tag = t }).Selected = (t == selected);
            }
            list.EndUpdate();
        }
    }
}
