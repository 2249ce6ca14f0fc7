/*
 * Lists and edits the mappings of a TcpRedirector that the caller passes in; the form keeps no
 * mapping state of its own. Each Add or Remove calls the redirector and then rebuilds the whole
 * list from redirectorList. The view therefore shows what the redirector holds, not what was asked
 * for. The computer is used only for the title and may be null.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ManageabilityStack;

namespace ManageabilityControls
{
    /// <summary>
    /// The TCP port redirector's mappings: a local port forwarded through the serial link to a
    /// host and port that the managed computer reaches. Mappings are added and removed here.
    /// </summary>
    public class TcpRedirectForm : Form
    {
        private TcpRedirector redirector;
        private ListView mappingListView = new ListView { View = View.Details, FullRowSelect = true, HideSelection = false, Location = new Point(12, 12), Size = new Size(376, 150) };
        private TextBox localTextBox = new TextBox { Location = new Point(12, 190), Width = 70 }, hostTextBox = new TextBox { Location = new Point(90, 190), Width = 160, Text = "127.0.0.1" }, portTextBox = new TextBox { Location = new Point(258, 190), Width = 70 };
        private Button addButton = new Button { Text = "Add", Location = new Point(336, 188), Width = 52 }, removeButton = new Button { Text = "Remove", Location = new Point(232, 225) }, closeButton = new Button { Text = "Close", DialogResult = DialogResult.Cancel, Location = new Point(313, 225) };

        public TcpRedirectForm(TcpRedirector redirector, AmtSystem computer)
        {
            this.redirector = redirector;
            Text = "TCP Port Redirector" + ((computer == null) ? "" : " - " + computer.HostName);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            ClientSize = new Size(400, 260);
            mappingListView.Columns.Add("Local port", 80);
            mappingListView.Columns.Add("Host", 180);
            mappingListView.Columns.Add("Port", 80);
            Controls.Add(new Label { Text = "Local port, host and port:", Location = new Point(12, 170), AutoSize = true });
            Controls.AddRange(new Control[] { mappingListView, localTextBox, hostTextBox, portTextBox, addButton, removeButton, closeButton });
            CancelButton = closeButton;
            // Shown as a window, not a dialog: Close closes it, and the mappings stay.
            closeButton.Click += delegate { Close(); };
            addButton.Click += delegate
            {
                int local, port;
                // Ports that are not numbers, or a blank host, return without a message. The host
                // is trimmed both for this check and for the call, so " host " is mapped as
                // "host".
                if (!int.TryParse(localTextBox.Text, out local) || !int.TryParse(portTextBox.Text, out port) || hostTextBox.Text.Trim().Length == 0) return;
                // A SocketException from AddMapping is shown in a message box; the list is rebuilt
                // after it either way.
                try { redirector.AddMapping(local, hostTextBox.Text.Trim(), port); }
                catch (System.Net.Sockets.SocketException e) { MessageBox.Show(this, e.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error); }
                ShowMappings();
            };
            removeButton.Click += delegate
            {
                // Each row's Tag holds the Mapping object it was built from, so the redirector
                // gets back its own object. Every selected row is removed in one click.
                foreach (ListViewItem item in mappingListView.SelectedItems) redirector.RemoveMapping((TcpRedirector.Mapping)item.Tag);
                ShowMappings();
            };
            ShowMappings();
        }

        private void ShowMappings()
        {
            mappingListView.Items.Clear();
            // Locking redirectorList while it is enumerated keeps the list from changing under the
            // loop, for any code that locks it too.
            lock (redirector.redirectorList)
                foreach (TcpRedirector.Mapping m in redirector.redirectorList)
                    mappingListView.Items.Add(new ListViewItem(new[] { m.LocalPort.ToString(), m.Host, m.Port.ToString() }) { Tag = m });
        }
    }
}
