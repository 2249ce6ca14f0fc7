/*
 * A Windows Forms viewer that shows management data as a table and lets the user pick a query from
 * a drop-down. It works in one of three modes. In local mode each selection runs a WMI query on a
 * worker thread. In offline mode it reads a cached ManagementData array loaded from binary or XML.
 * In interactive mode it sends queries through a SerialHighDriver and handles the answers it
 * raises as data-block events. Each display ends in DisplayManagementDataEx on the GUI thread,
 * which rebuilds the list and decrements PendingRequests, the counter the selection handler raises
 * before each request and UpdateStatusLabel shows.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Text;
using System.Xml.Xsl;
using System.Threading;
using System.Collections;
using System.Management;
using System.Security.Cryptography.X509Certificates;
using System.Drawing;
using System.Windows.Forms;
using ManageabilityControls;
using ManageabilityStack;

namespace ManageabilityControls
{
    public class DiagnosticViewerForm : Form
    {
        private MenuStrip mainMenuStrip;
        private ToolStripMenuItem fileToolStripMenuItem;
        private ToolStripMenuItem closeToolStripMenuItem;
        private StatusStrip mainStatusStrip;
        private ImageList treeImageList;
        private ToolStripStatusLabel mainToolStripStatusLabel;
        private ToolStripSeparator toolStripMenuItem1;
        private OpenFileDialog openFileDialog;
        private SaveFileDialog saveFileDialog;
        private ToolStripMenuItem openToolStripMenuItem;
        private ToolStripMenuItem saveToolStripMenuItem;
        private ComboBox customRequestComboBox;
        private ListView customListView;
        private Panel topPanel;
        private ToolStripMenuItem newToolStripMenuItem;
        private ToolStripMenuItem compatibilityToolStripMenuItem;
        private ToolStripMenuItem ManageabilityOutpostToolGuardpostToolStripMenuItem;
        private ToolStripMenuItem intelAgentFondationToolStripMenuItem;
        private ToolStripSeparator toolStripMenuItem2;
        private ToolStripMenuItem testToolStripMenuItem;
        private ToolStripMenuItem xToolStripMenuItem;
        private IContainer components = null;

        /// <summary>
        /// Set only by the serial constructor; when its state becomes anything other than
        /// Connected, the form closes. The handler is attached there and detached in FormClosing.
        /// </summary>
        AmtSystem computer = null;
        /// <summary>
        /// A non-null value selects interactive mode. Opening a file sets it to null, which
        /// switches the form to offline mode.
        /// </summary>
        SerialHighDriver serial = null;
        /// <summary>
        /// Starts true and is cleared at the end of Load, so ProcessDataBlockHandler ignores blocks
        /// that arrive before the form has loaded.
        /// </summary>
        bool disposed = true;
        /// <summary>
        /// When true, UpdateStatusLabel reports Local Mode and each selection runs a WMI query on
        /// this machine.
        /// </summary>
        bool local = false;
        /// <summary>
        /// Raised by one before each request and lowered by one in DisplayManagementDataEx, so it
        /// counts displays still awaited.
        /// </summary>
        int PendingRequests = 0;
        /// <summary>
        /// Holds the last query built, always prefixed "WMI|" and with a '|' in the rest; for
        /// example, the text "abc" becomes "WMI||abc".
        /// </summary>
        string customQuery;
        /// <summary>
        /// The loaded data set; UpdateComboBox turns each entry into a drop-down item tagged with
        /// that entry, and Save writes the whole array.
        /// </summary>
        ManagementData[] offLineCache = null;
        /// <summary>
        /// Snapshot of the designer's drop-down strings, taken right after InitializeComponent; New
        /// restores the list from it.
        /// </summary>
        ArrayList possibleQueries = null;
        /// <summary>
        /// Provider names from the reply to GetNames; provider i is queried with sequence 10001 +
        /// i, so replies map back by index.
        /// </summary>
        string[] AF_Providers = null;
        /// <summary>
        /// Maps each provider name to the string[] of queries it reported; when it is not empty,
        /// UpdateComboBox builds the drop-down from it instead of from the cache.
        /// </summary>
        Hashtable AF_ProvidersQueries = new Hashtable();

        // Local mode constructor
        public DiagnosticViewerForm()
        {
            // Setup control state
            local = true;
            // Must run before the next line, which copies the combo box items that
            // InitializeComponent fills from resources.
            InitializeComponent();
            possibleQueries = new ArrayList(customRequestComboBox.Items);
            UpdateStatusLabel();
        }

        // Off-line constructor 
        public DiagnosticViewerForm(byte[] buf)
        {
            // Setup control state
            local = false;
            InitializeComponent();
            possibleQueries = new ArrayList(customRequestComboBox.Items);
            // UpdateComboBox then selects the first cached entry, and the SelectedIndexChanged
            // handler displays it.
            offLineCache = ManagementData.GetFromBinary(buf);
            UpdateComboBox();
            UpdateStatusLabel();
        }

        // Off-line constructor 
        public DiagnosticViewerForm(string xml)
        {
            // Setup control state
            local = false;
            InitializeComponent();
            possibleQueries = new ArrayList(customRequestComboBox.Items);
            offLineCache = ManagementData.GetFromXml(xml);
            UpdateComboBox();
            UpdateStatusLabel();
        }

        // Serial-over-LAN constructor
        public DiagnosticViewerForm(SerialHighDriver serial, string title, AmtSystem computer)
        {
            local = false;
            InitializeComponent();
            // A null title leaves the resource caption unchanged; otherwise it is appended after "
            // - ".
            if (title != null) Text = Text + " - " + title;
            possibleQueries = new ArrayList(customRequestComboBox.Items);
            // Hiding New and Open keeps the menu from switching this window to local or file-based
            // data.
            newToolStripMenuItem.Visible = false;
            openToolStripMenuItem.Visible = false;
            this.computer = computer;
            this.serial = serial;
            // Both subscriptions are removed in DiagnosticViewerForm_FormClosing.
            if (computer != null) computer.OnStateChanged += SystemStateChangedHandler;
            if (serial != null) serial.ProcessDataBlockEvent += ProcessDataBlockHandler;
            UpdateStatusLabel();
        }

        // Called when one of the machines we are monitoring has it's state changed
        private void SystemStateChangedHandler(AmtSystem computer)
        {
            // The event may come from another thread, so it is marshalled; any exception from
            // Invoke is swallowed, leaving the form as it is.
            try
            {
                // We got an event from some thread and we need to move it over to the GUI thread.
                this.Invoke(new AmtSystem.ObjectStateHandler(this.SystemStateChangedHandlerEx), new object[] { computer });
            }
            catch (Exception) { }
        }

        // Called when one of the machines we are monitoring has it's state changed
        private void SystemStateChangedHandlerEx(AmtSystem computer)
        {
            // Only the Connected state keeps the window open; any other state closes it.
            if (computer.State != AmtSystemObjState.Connected) Close();
        }

        private void WindowsManagementForm_Load(object sender, EventArgs e)
        {
            // Takes the owner's icon when the form is shown with an owner; otherwise it keeps its
            // own.
            if (Owner != null) Icon = Owner.Icon;
            UpdateStatusLabel();
            // From here on ProcessDataBlockHandler accepts "WMIQ" and "DIAG" blocks.
            disposed = false;

            if (serial != null)
            {
                // Starts provider discovery; the reply is recognised by sequence 10000 in
                // ProcessDataBlockHandlerEx, which then asks each provider for its queries.
                SOLQuery query = new SOLQuery("DiagnosticAgent", "GetNames", null);
                query.Sequence = 10000;
                serial.WriteDataBlock("DIAG", query.Serialize());
            }
        }

        private void ProcessDataBlockHandler(SerialHighDriver sender, string name, byte[] data)
        {
            // If this is the right data block and we are not disposing things, process this event.
            if ((name.Length == 4) && (name.Equals("WMIQ") || name.Equals("DIAG")) && !disposed)
            {
                // Invoke blocks the driver's calling thread until the GUI thread has handled the
                // block.
                this.Invoke(new SerialHighDriver.ProcessDataBlockHandler(this.ProcessDataBlockHandlerEx), new object[] { sender, name, data });
            }
        }

        private void ProcessDataBlockHandlerEx(SerialHighDriver sender, string name, byte[] data)
        {
            if (name.Equals("WMIQ"))
            {
                // A "WMIQ" block carries binary ManagementData; only its first element is shown.
                DisplayManagementData(ManagementData.GetFromBinary(data)[0]);
            }
            else
            {
                if (name.Equals("DIAG"))
                {
                    SOLResponse reply = new SOLResponse(data);
                    // Replies with a nonzero HRESULT are dropped without any display, so
                    // PendingRequests stays raised for them.
                    if (reply.HRESULT == 0)
                    {
                        // Data in the reply takes priority; the provider-discovery branches run
                        // only when XmlData is null or empty.
                        if ((reply.XmlData != null) && (reply.XmlData.Length > 0)) DisplayManagementData(reply.XmlData[0]);
                        else
                        {
                            // Check the providers
                            if ((reply.Sequence == 10000) && (reply.StringData != null) && (reply.StringData.Length > 0))
                            {
                                // Discards queries from a previous discovery before new provider
                                // names are stored.
                                AF_ProvidersQueries.Clear();
                                AF_Providers = reply.StringData;
                                for (int i = 0; i < AF_Providers.Length; i++)
                                {
                                    SOLQuery query = new SOLQuery(AF_Providers[i], "GetQueries", null);
                                    // Sequence numbers give each provider its own slot; with
                                    // providers A, B, C the queries go out as 10001, 10002 and
                                    // 10003.
                                    query.Sequence = (ushort)(10001 + i);
                                    serial.WriteDataBlock("DIAG", query.Serialize());
                                }
                            }
                            else if ((reply.Sequence > 10000) && (reply.Sequence < 11000) && (AF_Providers != null))
                            {
                                // A provider that lists no queries offers none.
                                AF_ProvidersQueries[AF_Providers[reply.Sequence - 10001]] = (reply.StringData != null) ? reply.StringData : new string[0];
                                // Only the reply for the last provider rebuilds the drop-down;
                                // with three providers, 10003 - 10001 = 2 = Length - 1. The list
                                // is built from whatever entries are stored at that moment.
                                if ((reply.Sequence - 10001) == (AF_Providers.Length - 1)) UpdateComboBox();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lets DisplayManagementData marshal a ManagementData argument onto the GUI thread.
        /// </summary>
        private delegate void DisplayManagementDataHandler(ManagementData mdata);

        private void DisplayManagementData(ManagementData mdata)
        {
            // Both the WMI worker thread and the serial reply path call this; Invoke runs
            // DisplayManagementDataEx on the GUI thread and waits for it to finish.
            this.Invoke(new DisplayManagementDataHandler(DisplayManagementDataEx), new object[] { mdata });
        }
        
        private void DisplayManagementDataEx(ManagementData mdata) 
        {
            // A null or empty result clears columns and rows but still lowers the pending count
            // below.
            if ((mdata == null) || (mdata.Data == null) || (mdata.Data.Length == 0))
            {
                customListView.Columns.Clear();
                customListView.Items.Clear();
            }
            else
            {
                // A single row is shown turned on its side: one line per field, with its name and
                // value in two columns.
                if (mdata.Data.Length == 1)
                {
                    customListView.Columns.Clear();
                    customListView.Items.Clear();

                    // Add columns, first columns is the name, next columns are values
                    ColumnHeader nameColumnHeader = new ColumnHeader();
                    nameColumnHeader.Text = "Name";
                    nameColumnHeader.Width = 150;
                    customListView.Columns.Add(nameColumnHeader);
                    ColumnHeader valueColumnHeader = new ColumnHeader();
                    valueColumnHeader.Text = "Value";
                    customListView.Columns.Add(valueColumnHeader);
                    valueColumnHeader.Width = 350;

                    // Add rows
                    Hashtable content = mdata.Data[0];
                    // Each value is cast to string, so this view expects string-valued fields.
                    foreach (object fieldname in content.Keys)
                    {
                        string field = (string)fieldname;
                        ListViewItem item = new ListViewItem(new string[] { field, (string)content[field] });
                        customListView.Items.Add(item);
                    }
                }
                else
                {
                    // Multiple rows produce one column per key of the first row, in the
                    // Hashtable's enumeration order.
                    customListView.Columns.Clear();
                    customListView.Items.Clear();

                    // Add columns
                    Hashtable content = mdata.Data[0];
                    foreach (object fieldname in content.Keys)
                    {
                        string field = (string)fieldname;
                        ColumnHeader dataColumnHeader = new ColumnHeader();
                        dataColumnHeader.Text = field;
                        dataColumnHeader.Width = 150;
                        customListView.Columns.Add(dataColumnHeader);
                    }

                    // Add rows
                    ArrayList rowset = new ArrayList();
                    foreach (Hashtable row in mdata.Data)
                    {
                        ListViewItem item = new ListViewItem();
                        int column = 0;
                        // Each row's cells are read by the column header text, so later rows are
                        // matched to the first row's keys.
                        foreach (object key in customListView.Columns)
                        {
                            ColumnHeader h = (ColumnHeader)key;
                            if (column == 0) item.Text = (string)row[h.Text];
                            else item.SubItems.Add((string)row[h.Text]);
                            column++;
                        }
                        rowset.Add(item);
                    }
                    // The rows are collected first and added to the view in a single AddRange
                    // call.
                    customListView.Items.AddRange((ListViewItem[])rowset.ToArray(typeof(ListViewItem)));
                }
            }
            // Balances the increment made before each request; every caller that expects a display
            // raises the counter first.
            PendingRequests--;
            UpdateStatusLabel();
        }

        private void closeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Builds the mode name plus a pending suffix; for example, serial mode with 2 pending
        /// gives "Interactive Mode, 2 pending requests.", and a count of 0 adds nothing.
        /// </summary>
        private void UpdateStatusLabel()
        {
            string text = "";
            if (local)
            {
                text = "Local Mode";
            }
            else
            {
                if (serial != null) text = "Interactive Mode";
                else text = "Offline Mode";
            }

            if (PendingRequests == 1) text += ", 1 pending request.";
            if (PendingRequests > 1) text += String.Format(", {0} pending requests.", PendingRequests);
            mainToolStripStatusLabel.Text = text;
            // Processes queued window messages so the new label text is painted before a possibly
            // long request starts.
            Application.DoEvents();
        }

        private void openToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (openFileDialog.ShowDialog(this) == DialogResult.OK)
            {
                ManagementData[] newMdata = null;

                // Load the file based on its extension
                FileInfo fi = new FileInfo(openFileDialog.FileName);
                // The extension is compared exactly to ".xml" or ".bin"; any other extension loads
                // nothing and leaves the current state as it was.
                if (fi.Extension.Equals(".xml"))
                {
                    FileStream f;
                    try { f = new FileStream(openFileDialog.FileName, FileMode.Open); }
                    catch (Exception ex) { ManageabilityStack.Utils.FileErrorMessageBox(this, ex); return; }

                    // The whole file is read into one buffer sized from the stream length.
                    byte[] filedata = new byte[f.Length];
                    f.Read(filedata, 0, filedata.Length);
                    f.Close();
                    // XML files are decoded as UTF-8 before parsing.
                    newMdata = ManagementData.GetFromXml(UTF8Encoding.UTF8.GetString(filedata));
                }
                else if (fi.Extension.Equals(".bin"))
                {
                    FileStream f;
                    try { f = new FileStream(openFileDialog.FileName, FileMode.Open); }
                    catch (Exception ex) { ManageabilityStack.Utils.FileErrorMessageBox(this, ex); return; }

                    byte[] filedata = new byte[f.Length];
                    f.Read(filedata, 0, filedata.Length);
                    f.Close();
                    newMdata = ManagementData.GetFromBinary(filedata);
                }

                // Check if the data is valid
                if (newMdata != null)
                {
                    // A successful load switches to offline mode: local is cleared and serial set
                    // to null, so selections read from the cache.
                    offLineCache = newMdata;
                    local = false;
                    serial = null;
                    UpdateStatusLabel();
                    UpdateComboBox();
                }
            }
        }

        /// <summary>
        /// Returns to local mode with the designer's query list, and clears any loaded cache and
        /// the current display.
        /// </summary>
        private void newToolStripMenuItem_Click(object sender, EventArgs e)
        {
            offLineCache = null;
            local = true;
            customRequestComboBox.Items.Clear();
            customRequestComboBox.Items.AddRange((string[])possibleQueries.ToArray(typeof(string)));
            customRequestComboBox.Enabled = true;
            // Counted as the offline display is, so the decrement in DisplayManagementDataEx balances.
            PendingRequests++;
            UpdateStatusLabel();
            // Clears the view through the display path so the counter raised above is lowered
            // again.
            DisplayManagementDataEx(null);
        }

        /// <summary>
        /// Rebuilds the drop-down from provider queries when any are stored, otherwise from
        /// offLineCache entries.
        /// </summary>
        private void UpdateComboBox()
        {
            ArrayList Queries;

            if (AF_ProvidersQueries.Count > 0)
            {
                // Look at all registered providers
                Queries = new ArrayList();
                foreach (string key in AF_ProvidersQueries.Keys)
                {
                    foreach (string query in (string[])AF_ProvidersQueries[key])
                    {
                        // Only queries whose text starts with "Get" are offered; these items get
                        // handle 1 and carry the provider name as their Tag.
                        if (query.StartsWith("Get")) Queries.Add(new Utils.DropDownItem(query, 1, key));
                    }
                }

                customRequestComboBox.Items.Clear();
                customRequestComboBox.Items.AddRange((Utils.DropDownItem[])Queries.ToArray(typeof(Utils.DropDownItem)));
                // The drop-down is disabled when no provider offered a "Get" query; no item is
                // preselected in this branch.
                customRequestComboBox.Enabled = customRequestComboBox.Items.Count > 0; 
            }
            else
            {
                Queries = new ArrayList();
                if (offLineCache != null)
                {
                    foreach (ManagementData mdata in offLineCache)
                    {
                        if (mdata.WmiQuery != null)
                        {
                            // Cache items get handle 0 and carry their ManagementData; the label
                            // is the WMI query if present, else QueryDetail.
                            Queries.Add(new Utils.DropDownItem(mdata.WmiQuery, 0, mdata));
                        }
                        else
                        {
                            Queries.Add(new Utils.DropDownItem(mdata.QueryDetail, 0, mdata));
                        }
                    }
                }

                customRequestComboBox.Items.Clear();
                customRequestComboBox.Items.AddRange((Utils.DropDownItem[])Queries.ToArray(typeof(Utils.DropDownItem)));
                customRequestComboBox.Enabled = customRequestComboBox.Items.Count > 0;
                // Selecting index 0 triggers the selection handler, which displays that entry at
                // once.
                if (customRequestComboBox.Items.Count > 0) customRequestComboBox.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Picks the route by mode: a local WMI query on a thread, a request over the serial link,
        /// or a cached entry shown directly.
        /// </summary>
        private void customRequestComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (customRequestComboBox.SelectedItem == null)
            {
                customListView.Columns.Clear();
                customListView.Items.Clear();
            }
            else
            {
                if (local)
                {
                    // Check if the string contains BIOS/CIMV2 or something...
                    string queryname = customRequestComboBox.Text;
                    int sep = queryname.IndexOf('|');
                    // Ensures the text has a '|' separator; "abc" becomes "|abc", and "x|abc" is
                    // kept as it is.
                    if (sep < 0) queryname = "|" + queryname;
                    customQuery = "WMI|" + queryname;

                    PendingRequests++;
                    UpdateStatusLabel();
                    // The WMI query runs on a worker thread, which is handed this customQuery. Its
                    // result, or none, comes back to the GUI thread through DisplayManagementData.
                    new Thread(new ParameterizedThreadStart(WmiLocalRead)).Start(customQuery);
                }
                else
                {
                    if (serial != null)
                    {
                        // Items from provider discovery are Utils.DropDownItem objects, while the
                        // designer's items are plain strings and take the else branch.
                        if (customRequestComboBox.SelectedItem.GetType() == typeof(Utils.DropDownItem))
                        {
                            Utils.DropDownItem item = (Utils.DropDownItem)customRequestComboBox.SelectedItem;
                            // Only handle 1, a provider query, sends a request; other handles do
                            // nothing and leave the counter unchanged.
                            if (item.Handle == 1)
                            {
                                PendingRequests++;
                                UpdateStatusLabel();                        
                                SOLQuery query = new SOLQuery((string)item.Tag, item.Text, null);
                                serial.WriteDataBlock("DIAG", query.Serialize());
                            }
                        }
                        else
                        {
                            PendingRequests++;
                            UpdateStatusLabel();

                            // Check if the string contains BIOS/CIMV2 or something...
                            int sep = customRequestComboBox.Text.IndexOf("|");

                            // Builds the same "WMI|..." form as local mode, adding the empty part
                            // before '|' when the text has none.
                            if (sep >= 0)
                            {
                                customQuery = "WMI|" + customRequestComboBox.Text;
                            }
                            else
                            {
                                customQuery = "WMI||" + customRequestComboBox.Text;
                            }

                            // The query travels in the block name with no data; its answer comes
                            // back as a "WMIQ" block.
                            serial.WriteDataBlock("WMIQ|" + customQuery, null);
                        }
                    }
                    else
                    {
                        // In offline mode the item's Tag is the cached ManagementData, which is
                        // shown directly because this already runs on the GUI thread.
                        ManagementData mdata = (ManagementData)((Utils.DropDownItem)customRequestComboBox.SelectedItem).Tag;
                        PendingRequests++;
                        UpdateStatusLabel();
                        DisplayManagementDataEx(mdata);
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the worker thread started by the selection handler and passes its result, or
        /// null, to DisplayManagementData.
        /// </summary>
        private void WmiLocalRead(object query)
        {
            ManagementData mdata = ManagementData.GetWmiQuery((string)query);
            DisplayManagementData(mdata);
        }

        private void saveToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Writes offLineCache in the format chosen by the extension; any extension other than
            // ".xml" or ".bin" writes nothing.
            if (saveFileDialog.ShowDialog(this) == DialogResult.OK)
            {
                // Save the file bases on it's extension
                FileInfo fi = new FileInfo(saveFileDialog.FileName);
                if (fi.Extension.Equals(".xml"))
                {
                    FileStream f;
                    try { f = new FileStream(saveFileDialog.FileName, FileMode.Create); }
                    catch (Exception ex) { ManageabilityStack.Utils.FileErrorMessageBox(this, ex); return; }
                    // The XML text is stored as UTF-8, matching how Open decodes it.
                    byte[] data = UTF8Encoding.UTF8.GetBytes(ManagementData.ToXml(offLineCache));
                    f.Write(data, 0, data.Length);
                    f.Close();
                }
                else if (fi.Extension.Equals(".bin"))
                {
                    FileStream f;
                    try { f = new FileStream(saveFileDialog.FileName, FileMode.Create); }
                    catch (Exception ex) { ManageabilityStack.Utils.FileErrorMessageBox(this, ex); return; }
                    byte[] data = ManagementData.ToBinary(offLineCache);
                    f.Write(data, 0, data.Length);
                    f.Close();
                }
            }
        }

        /// <summary>
        /// Detaching here stops the AmtSystem and the serial driver from calling back into a closed
        /// form.
        /// </summary>
        private void DiagnosticViewerForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (computer != null) computer.OnStateChanged -= SystemStateChangedHandler;
            if (serial != null) serial.ProcessDataBlockEvent -= ProcessDataBlockHandler;
        }

        /// <summary>
        /// The two compatibility items act as a pair: checking one unchecks the other.
        /// </summary>
        private void ManageabilityOutpostToolGuardpostToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ManageabilityOutpostToolGuardpostToolStripMenuItem.Checked = true;
            intelAgentFondationToolStripMenuItem.Checked = false;
        }

        private void intelAgentFondationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ManageabilityOutpostToolGuardpostToolStripMenuItem.Checked = false;
            intelAgentFondationToolStripMenuItem.Checked = true;
        }

        /// <summary>
        /// Sends a fixed provider request over the serial link, with no sequence set and without
        /// raising PendingRequests.
        /// </summary>
        private void xToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (serial != null)
            {
                SOLQuery query = new SOLQuery("IntelDP.Win32ServiceInfo", "Get All Win32 Service Information", null);
                serial.WriteDataBlock("DIAG", query.Serialize());
            }
        }

        /// <summary>
        /// Releases the designer's component container, which owns treeImageList, and then the form
        /// itself.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls and wires the Load, FormClosing, menu Click and combo
        /// SelectedIndexChanged handlers. The combo box uses DropDownList, so its Text is always
        /// the selected item's text; its resource items are what the constructors copy into
        /// possibleQueries.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(DiagnosticViewerForm));
            this.mainMenuStrip = new MenuStrip();
            this.fileToolStripMenuItem = new ToolStripMenuItem();
            this.newToolStripMenuItem = new ToolStripMenuItem();
            this.openToolStripMenuItem = new ToolStripMenuItem();
            this.saveToolStripMenuItem = new ToolStripMenuItem();
            this.toolStripMenuItem1 = new ToolStripSeparator();
            this.compatibilityToolStripMenuItem = new ToolStripMenuItem();
            this.ManageabilityOutpostToolGuardpostToolStripMenuItem = new ToolStripMenuItem();
            this.intelAgentFondationToolStripMenuItem = new ToolStripMenuItem();
            this.toolStripMenuItem2 = new ToolStripSeparator();
            this.closeToolStripMenuItem = new ToolStripMenuItem();
            this.testToolStripMenuItem = new ToolStripMenuItem();
            this.xToolStripMenuItem = new ToolStripMenuItem();
            this.mainStatusStrip = new StatusStrip();
            this.mainToolStripStatusLabel = new ToolStripStatusLabel();
            this.treeImageList = new ImageList(this.components);
            this.openFileDialog = new OpenFileDialog();
            this.saveFileDialog = new SaveFileDialog();
            this.customRequestComboBox = new ComboBox();
            this.customListView = new ListView();
            this.topPanel = new Panel();
            this.mainMenuStrip.SuspendLayout();
            this.mainStatusStrip.SuspendLayout();
            this.topPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainMenuStrip
            // 
            this.mainMenuStrip.Items.AddRange(new ToolStripItem[] {
                this.fileToolStripMenuItem,
                this.testToolStripMenuItem});
            resources.ApplyResources(this.mainMenuStrip, "mainMenuStrip");
            this.mainMenuStrip.Name = "mainMenuStrip";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
                this.newToolStripMenuItem,
                this.openToolStripMenuItem,
                this.saveToolStripMenuItem,
                this.toolStripMenuItem1,
                this.compatibilityToolStripMenuItem,
                this.toolStripMenuItem2,
                this.closeToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            resources.ApplyResources(this.fileToolStripMenuItem, "fileToolStripMenuItem");
            // 
            // newToolStripMenuItem
            // 
            this.newToolStripMenuItem.Name = "newToolStripMenuItem";
            resources.ApplyResources(this.newToolStripMenuItem, "newToolStripMenuItem");
            this.newToolStripMenuItem.Click += new EventHandler(this.newToolStripMenuItem_Click);
            // 
            // openToolStripMenuItem
            // 
            this.openToolStripMenuItem.Name = "openToolStripMenuItem";
            resources.ApplyResources(this.openToolStripMenuItem, "openToolStripMenuItem");
            this.openToolStripMenuItem.Click += new EventHandler(this.openToolStripMenuItem_Click);
            // 
            // saveToolStripMenuItem
            // 
            this.saveToolStripMenuItem.Name = "saveToolStripMenuItem";
            resources.ApplyResources(this.saveToolStripMenuItem, "saveToolStripMenuItem");
            this.saveToolStripMenuItem.Click += new EventHandler(this.saveToolStripMenuItem_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            resources.ApplyResources(this.toolStripMenuItem1, "toolStripMenuItem1");
            // 
            // compatibilityToolStripMenuItem
            // 
            this.compatibilityToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
                this.ManageabilityOutpostToolGuardpostToolStripMenuItem,
                this.intelAgentFondationToolStripMenuItem});
            this.compatibilityToolStripMenuItem.Name = "compatibilityToolStripMenuItem";
            resources.ApplyResources(this.compatibilityToolStripMenuItem, "compatibilityToolStripMenuItem");
            // 
            // ManageabilityOutpostToolGuardpostToolStripMenuItem
            // 
            this.ManageabilityOutpostToolGuardpostToolStripMenuItem.Checked = true;
            this.ManageabilityOutpostToolGuardpostToolStripMenuItem.CheckState = CheckState.Checked;
            this.ManageabilityOutpostToolGuardpostToolStripMenuItem.Name = "ManageabilityOutpostToolGuardpostToolStripMenuItem";
            resources.ApplyResources(this.ManageabilityOutpostToolGuardpostToolStripMenuItem, "ManageabilityOutpostToolGuardpostToolStripMenuItem");
            this.ManageabilityOutpostToolGuardpostToolStripMenuItem.Click += new EventHandler(this.ManageabilityOutpostToolGuardpostToolStripMenuItem_Click);
            // 
            // intelAgentFondationToolStripMenuItem
            // 
            this.intelAgentFondationToolStripMenuItem.Name = "intelAgentFondationToolStripMenuItem";
            resources.ApplyResources(this.intelAgentFondationToolStripMenuItem, "intelAgentFondationToolStripMenuItem");
            this.intelAgentFondationToolStripMenuItem.Click += new EventHandler(this.intelAgentFondationToolStripMenuItem_Click);
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            resources.ApplyResources(this.toolStripMenuItem2, "toolStripMenuItem2");
            // 
            // closeToolStripMenuItem
            // 
            this.closeToolStripMenuItem.Name = "closeToolStripMenuItem";
            resources.ApplyResources(this.closeToolStripMenuItem, "closeToolStripMenuItem");
            this.closeToolStripMenuItem.Click += new EventHandler(this.closeToolStripMenuItem_Click);
            // 
            // testToolStripMenuItem
            // 
            this.testToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
                this.xToolStripMenuItem});
            this.testToolStripMenuItem.Name = "testToolStripMenuItem";
            resources.ApplyResources(this.testToolStripMenuItem, "testToolStripMenuItem");
            // 
            // xToolStripMenuItem
            // 
            this.xToolStripMenuItem.Name = "xToolStripMenuItem";
            resources.ApplyResources(this.xToolStripMenuItem, "xToolStripMenuItem");
            this.xToolStripMenuItem.Click += new EventHandler(this.xToolStripMenuItem_Click);
            // 
            // mainStatusStrip
            // 
            this.mainStatusStrip.Items.AddRange(new ToolStripItem[] {
                this.mainToolStripStatusLabel});
            resources.ApplyResources(this.mainStatusStrip, "mainStatusStrip");
            this.mainStatusStrip.Name = "mainStatusStrip";
            // 
            // mainToolStripStatusLabel
            // 
            this.mainToolStripStatusLabel.Name = "mainToolStripStatusLabel";
            resources.ApplyResources(this.mainToolStripStatusLabel, "mainToolStripStatusLabel");
            // 
            // treeImageList
            // 
            this.treeImageList.ImageStream = ((ImageListStreamer)(resources.GetObject("treeImageList.ImageStream")));
            this.treeImageList.TransparentColor = Color.Transparent;
            this.treeImageList.Images.SetKeyName(0, "");
            this.treeImageList.Images.SetKeyName(1, "");
            this.treeImageList.Images.SetKeyName(2, "");
            this.treeImageList.Images.SetKeyName(3, "");
            this.treeImageList.Images.SetKeyName(4, "");
            this.treeImageList.Images.SetKeyName(5, "");
            this.treeImageList.Images.SetKeyName(6, "");
            this.treeImageList.Images.SetKeyName(7, "");
            this.treeImageList.Images.SetKeyName(8, "");
            this.treeImageList.Images.SetKeyName(9, "");
            this.treeImageList.Images.SetKeyName(10, "");
            this.treeImageList.Images.SetKeyName(11, "");
            this.treeImageList.Images.SetKeyName(12, "");
            this.treeImageList.Images.SetKeyName(13, "");
            this.treeImageList.Images.SetKeyName(14, "");
            this.treeImageList.Images.SetKeyName(15, "");
            this.treeImageList.Images.SetKeyName(16, "");
            this.treeImageList.Images.SetKeyName(17, "");
            this.treeImageList.Images.SetKeyName(18, "");
            this.treeImageList.Images.SetKeyName(19, "");
            this.treeImageList.Images.SetKeyName(20, "");
            this.treeImageList.Images.SetKeyName(21, "Device16-1.bmp");
            this.treeImageList.Images.SetKeyName(22, "Device16-2.bmp");
            this.treeImageList.Images.SetKeyName(23, "Device16-3.bmp");
            // 
            // openFileDialog
            // 
            this.openFileDialog.DefaultExt = "bin";
            this.openFileDialog.FileName = "ComputerDiagnostic";
            resources.ApplyResources(this.openFileDialog, "openFileDialog");
            // 
            // saveFileDialog
            // 
            this.saveFileDialog.DefaultExt = "bin";
            this.saveFileDialog.FileName = "ComputerDiagnostic";
            resources.ApplyResources(this.saveFileDialog, "saveFileDialog");
            // 
            // customRequestComboBox
            // 
            resources.ApplyResources(this.customRequestComboBox, "customRequestComboBox");
            this.customRequestComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.customRequestComboBox.FormattingEnabled = true;
            this.customRequestComboBox.Items.AddRange(new object[] {
                resources.GetString("customRequestComboBox.Items"),
                resources.GetString("customRequestComboBox.Items1"),
                resources.GetString("customRequestComboBox.Items2"),
                resources.GetString("customRequestComboBox.Items3"),
                resources.GetString("customRequestComboBox.Items4"),
                resources.GetString("customRequestComboBox.Items5"),
                resources.GetString("customRequestComboBox.Items6"),
                resources.GetString("customRequestComboBox.Items7"),
                resources.GetString("customRequestComboBox.Items8"),
                resources.GetString("customRequestComboBox.Items9"),
                resources.GetString("customRequestComboBox.Items10"),
                resources.GetString("customRequestComboBox.Items11"),
                resources.GetString("customRequestComboBox.Items12"),
                resources.GetString("customRequestComboBox.Items13"),
                resources.GetString("customRequestComboBox.Items14"),
                resources.GetString("customRequestComboBox.Items15"),
                resources.GetString("customRequestComboBox.Items16"),
                resources.GetString("customRequestComboBox.Items17"),
                resources.GetString("customRequestComboBox.Items18"),
                resources.GetString("customRequestComboBox.Items19"),
                resources.GetString("customRequestComboBox.Items20"),
                resources.GetString("customRequestComboBox.Items21"),
                resources.GetString("customRequestComboBox.Items22"),
                resources.GetString("customRequestComboBox.Items23"),
                resources.GetString("customRequestComboBox.Items24"),
                resources.GetString("customRequestComboBox.Items25"),
                resources.GetString("customRequestComboBox.Items26"),
                resources.GetString("customRequestComboBox.Items27"),
                resources.GetString("customRequestComboBox.Items28"),
                resources.GetString("customRequestComboBox.Items29"),
                resources.GetString("customRequestComboBox.Items30"),
                resources.GetString("customRequestComboBox.Items31"),
                resources.GetString("customRequestComboBox.Items32"),
                resources.GetString("customRequestComboBox.Items33"),
                resources.GetString("customRequestComboBox.Items34"),
                resources.GetString("customRequestComboBox.Items35"),
                resources.GetString("customRequestComboBox.Items36"),
                resources.GetString("customRequestComboBox.Items37"),
                resources.GetString("customRequestComboBox.Items38"),
                resources.GetString("customRequestComboBox.Items39"),
                resources.GetString("customRequestComboBox.Items40"),
                resources.GetString("customRequestComboBox.Items41"),
                resources.GetString("customRequestComboBox.Items42"),
                resources.GetString("customRequestComboBox.Items43"),
                resources.GetString("customRequestComboBox.Items44"),
                resources.GetString("customRequestComboBox.Items45"),
                resources.GetString("customRequestComboBox.Items46"),
                resources.GetString("customRequestComboBox.Items47"),
                resources.GetString("customRequestComboBox.Items48"),
                resources.GetString("customRequestComboBox.Items49"),
                resources.GetString("customRequestComboBox.Items50"),
                resources.GetString("customRequestComboBox.Items51"),
                resources.GetString("customRequestComboBox.Items52"),
                resources.GetString("customRequestComboBox.Items53"),
                resources.GetString("customRequestComboBox.Items54"),
                resources.GetString("customRequestComboBox.Items55"),
                resources.GetString("customRequestComboBox.Items56"),
                resources.GetString("customRequestComboBox.Items57"),
                resources.GetString("customRequestComboBox.Items58"),
                resources.GetString("customRequestComboBox.Items59")});
            this.customRequestComboBox.Name = "customRequestComboBox";
            this.customRequestComboBox.SelectedIndexChanged += new EventHandler(this.customRequestComboBox_SelectedIndexChanged);
            // 
            // customListView
            // 
            resources.ApplyResources(this.customListView, "customListView");
            this.customListView.FullRowSelect = true;
            this.customListView.GridLines = true;
            this.customListView.MultiSelect = false;
            this.customListView.Name = "customListView";
            this.customListView.UseCompatibleStateImageBehavior = false;
            this.customListView.View = View.Details;
            // 
            // topPanel
            // 
            this.topPanel.BackColor = Color.LightGray;
            this.topPanel.Controls.Add(this.customRequestComboBox);
            resources.ApplyResources(this.topPanel, "topPanel");
            this.topPanel.Name = "topPanel";
            // 
            // DiagnosticViewerForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.customListView);
            this.Controls.Add(this.topPanel);
            this.Controls.Add(this.mainMenuStrip);
            this.Controls.Add(this.mainStatusStrip);
            this.MainMenuStrip = this.mainMenuStrip;
            this.Name = "DiagnosticViewerForm";
            this.FormClosing += new FormClosingEventHandler(this.DiagnosticViewerForm_FormClosing);
            this.Load += new EventHandler(this.WindowsManagementForm_Load);
            this.mainMenuStrip.ResumeLayout(false);
            this.mainMenuStrip.PerformLayout();
            this.mainStatusStrip.ResumeLayout(false);
            this.mainStatusStrip.PerformLayout();
            this.topPanel.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
