/*
 * Runs a serial-over-LAN terminal window for one managed computer, or for a plain stream when
 * there is no computer, and its menu commands. Bytes from the serial driver go to
 * ProcessCharHandler, which passes them to the screen, the capture file, the relay clients and a
 * running script; typed keys and pastes go back through SendData. The agent's named data blocks
 * (INFO, EXEC, DEVM, FILE) come in through ProcessDataBlockHandler, and the menus request them
 * with WriteDataBlock. Firmware power and boot commands go through RemoteCommand and Reboot, and
 * IDE-R through the computer's redirector wrapper using the image paths kept in settings. Most
 * commands first check `serial` or `computer` for null and do nothing without them.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using ManageabilityControls.Properties;
using ManageabilityStack;

namespace ManageabilityControls
{
    /// <summary>
    /// The serial-over-LAN terminal of a computer: its console, the power and boot commands,
    /// IDE-R of a floppy and a CD, capture and replay, scripts, and the tools of the agent on the
    /// managed computer. The fields, construction and the menu commands.
    /// </summary>
    public partial class TerminalForm : Form
    {
        /// <summary>
        /// Designer container; Dispose releases its components with the window.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private ManageabilityControls.TerminalAutoSizeControl terminalAutoSizeControl;
        private System.Windows.Forms.FontDialog fontDialog;
        private System.Windows.Forms.ImageList hardDiskImageList;
        private System.Windows.Forms.Label exitLabel, redirectStatusLabel, floppyPathLabel, cdromPathLabel, label4, label3, label2, tcpLabel2, tcpLabel1, label1, solLabel, powerStateLabel;
        private System.Windows.Forms.MenuStrip mainMenuStrip;
        private System.Windows.Forms.OpenFileDialog imageFileDialog, openFileDialog, openScriptFileDialog, replayFileDialog;
        private System.Windows.Forms.Panel idePanel, panel1, serialPanel, bottomPanel, tcprPanel, panel2;
        private System.Windows.Forms.PictureBox padlockPictureBox, hdPictureBox1, hdPictureBox2, hdPictureBox3, hdPictureBox4, harddiskPictureBox;
        private System.Windows.Forms.SaveFileDialog saveFileDialog, captureFileDialog;
        private System.Windows.Forms.StatusStrip statusStrip;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem, connectSOLToolStripMenuItem, disconnectSOLToolStripMenuItem, setFontToolStripMenuItem, terminalEmulationToolStripMenuItem, aNSIExtendedASCIIToolStripMenuItem, vT100UTF8ToolStripMenuItem, terminalSizeToolStripMenuItem, x25ToolStripMenuItem, x25ToolStripMenuItem1, specialKeyTranslationToolStripMenuItem, vT100IntelToolStripMenuItem, alternateToolStripMenuItem, vT100F1ESCOPToolStripMenuItem, debugFeaturesToolStripMenuItem, showDebugInformationToolStripMenuItem, terminalAnalyzerToolStripMenuItem, resetTerminalToolStripMenuItem, sendKeyCodeToolStripMenuItem, launchDefaultTelnetToolStripMenuItem, launchIAmtTermToolStripMenuItem, launchPuttyToolStripMenuItem, captureToolStripMenuItem, captureTerminalDataToolStripMenuItem, binaryCaptureToolStripMenuItem, replayFileToolStripMenuItem, runScriptToolStripMenuItem, scriptingToolStripMenuItem, userConsentToolStripMenuItem, exitToolStripMenuItem, editToolStripMenuItem, copyScreenToolStripMenuItem, pasteToolStripMenuItem, advancedPropertiesToolStripMenuItem, resetToolStripMenuItem, normalBootToolStripMenuItem, powerUpToolStripMenuItem, powerDownToolStripMenuItem, remotedBootToolStripMenuItem, remoteBIOSSetupToolStripMenuItem, remoteBootToRedirectFloppyToolStripMenuItem, remoteBootToRedirectCDToolStripMenuItem, remoteRebootToRedirectSecureCDToolStripMenuItem, remoteRebootToPXEToolStripMenuItem, remoteRebootToDiagnosticToolStripMenuItem, softRemoteCommandsToolStripMenuItem, powerDownToolStripMenuItem1, resetToolStripMenuItem1, sleepToolStripMenuItem1, hibernateToolStripMenuItem, agentCommandsToolStripMenuItem, sleepToolStripMenuItem, shutdownToolStripMenuItem, restartToolStripMenuItem, logoffToolStripMenuItem, agentCommandToolStripMenuItem, customCommandToolStripMenuItem, viewBootCapabilitiesToolStripMenuItem1, redirectionToolStripMenuItem, redirectActiveToolStripMenuItem, redirectStateToolStripMenuItem, immediatelyToolStripMenuItem, gracefullyToolStripMenuItem, onResetToolStripMenuItem, changeTargetFloppyToolStripMenuItem, redirectToImageFileToolStripMenuItem, changeTargetCDROMToolStripMenuItem, redirectToImageFileToolStripMenuItem1, showRedirectionStatsToolStripMenuItem, serialPacketsToolStripMenuItem, packetCodesActiveToolStripMenuItem, windowsManagementToolStripMenuItem, tCPPortRedirectorToolStripMenuItem, processMonitorToolStripMenuItem, deviceManagerToolStripMenuItem, fileManagerToolStripMenuItem, watchdogsToolStripMenuItem, consoleToolStripMenuItem, refreshConsoleToolStripMenuItem, exitConsoleToolStripMenuItem, sendSpecialKeysToolStripMenuItem, helpToolStripMenuItem, showDebugInformationToolStripMenuItem1;
        private System.Windows.Forms.ToolStripProgressBar toolStripFileProgressBar1, toolStripFileProgressBar2;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem9, toolStripMenuItem1, toolStripMenuItem11, toolStripMenuItem2, toolStripMenuItem10, toolStripMenuItem12, toolStripMenuItem6, toolStripMenuItem3, toolStripMenuItem4, toolStripMenuItem5, toolStripMenuItem7, toolStripMenuItem8;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel, toolStripFileStatusLabel1, toolStripFileStatusLabel2;

        // Silent: off screen, logging to script.log; Simplified and LocalTerminalMode hide menus.
        public bool Silent, Simplified, LocalTerminalMode;
        // A serial link other than a computer's serial-over-LAN, used when computer is null.
        public Stream NetStream;
        // The expected thumbprint of the computer's TLS certificate; OpenRedirect enables the
        // listener and the interfaces on connection; AutoStartScript runs once connected.
        public string HashCheck, AutoStartScript;
        public bool OpenRedirect;
        // Whether the computer's power state is polled and shown.
        public bool powerPollState = true;

        /// <summary>
        /// The managed computer, or null when the terminal runs over NetStream; the firmware,
        /// IDE-R, consent and watchdog commands all reach it through this field.
        /// </summary>
        private AmtSystem computer;
        /// <summary>
        /// When true, this window connects the computer, then disconnects and disposes it on
        /// closing; ShowRemotingForm passes false, so the caller keeps ownership.
        /// </summary>
        private bool computerOwner;
        /// <summary>
        /// Full paths handed to OpenIder; they start from the saved settings and change through
        /// SetFloppyImage and SetIsoImage.
        /// </summary>
        private string floppyImagePath, cdromImagePath;
        private TerminalControl terminalControl;
        /// <summary>
        /// The live link. Null means no session, and then keys, paste, agent commands and the
        /// launchers all do nothing.
        /// </summary>
        private SerialHighDriver serial;
        private TcpRedirector tcpRedirect;
        private Thread powerPollThread;
        /// <summary>
        /// Volatile, so each read sees the latest write from any thread without a lock.
        /// </summary>
        private volatile bool powerPollThreadExit;
        /// <summary>
        /// Created on the first Launch and reused after that, so every launched program gets the
        /// same loopback port.
        /// </summary>
        private TcpListener relayListener;
        private Hashtable relayClientsBuffers = new Hashtable(); // TcpClient -> its read buffer
        /// <summary>
        /// Reboot reads this to choose between reset and power up. Unknown counts as not on, so it
        /// leads to power up.
        /// </summary>
        private AmtRemoteControl.AmtPowerStates CurrentPowerState = AmtRemoteControl.AmtPowerStates.Unknown;
        private bool g_BatteryPower, g_OsLockup;
        /// <summary>
        /// Set after a successful StartRedirect and cleared in StopRedirect; the menus ask the
        /// wrapper for live statistics rather than reading this.
        /// </summary>
        private AmtRedirectorWrapper.IderStatistics RedirectorStats;
        private long old_data_sent, old_data_received;
        /// <summary>
        /// Comma-separated feature codes from the agent's INFO block. Empty until that block
        /// arrives, so AgentSupports reports nothing before then.
        /// </summary>
        private string SerialAgentSupportedFeatures = "";
        private bool TerminalDisposed, enableOutpostFeatures = true;
        /// <summary>
        /// Null when not capturing. ProcessCharHandler copies it to a local before use, because the
        /// capture menu can null and close it at any time.
        /// </summary>
        private Stream CaptureStream;
        /// <summary>
        /// Created on demand by the scripting menu; ProcessCharHandler forwards received text to it
        /// while it is open.
        /// </summary>
        private ScriptingForm scriptingForm;
        private static readonly string[] PowerStates = { "Power on", "Sleep (S1)", "Sleep (S2)", "Sleep (S3)", "Hibernate (S4)", "Power off", "Power state unknown" };

        // Remote control: the Intel OEM command and its parameter bits (boot from IDE-R, enforce
        // secure boot, enter BIOS setup, IDE-R CD rather than floppy), the special commands PXE
        // and diagnostic boot, and the OEM parameter that shows the boot on serial-over-LAN.
        private const int IntelOemCommand = 0xC1, UseIder = 1, EnforceSecureBoot = 2, BiosSetup = 8, IderCd = 0x100, ForcePxeBoot = 1, ForceDiagnosticBoot = 4, UseSol = 1;

        // A terminal on a computer; computerOwner: this window connects it, and disconnects and
        // disposes it on closing.
        public TerminalForm(AmtSystem computer, bool computerOwner)
        {
            // These two are stored before InitializeComponent so they are set before any
            // designer-wired event can fire.
            this.computer = computer;
            this.computerOwner = computerOwner;
            InitializeComponent();
            // The inner terminal that the key, paste, copy and escape answers all work on; the
            // auto-size control wraps it for layout and font.
            terminalControl = terminalAutoSizeControl.Terminal;
            // Saved image paths are taken only when non-empty, so an empty setting leaves the path
            // null for OpenIder.
            if (!string.IsNullOrEmpty(Settings.Default.FloppyRedirect)) floppyImagePath = Settings.Default.FloppyRedirect;
            if (!string.IsNullOrEmpty(Settings.Default.CdromRedirect)) cdromImagePath = Settings.Default.CdromRedirect;
            // Prefixes the host name to the designer title, e.g. "host1" gives "host1 - " followed
            // by the original title.
            if (computer != null) Text = computer.HostName + " - " + Text;
        }

        protected override void Dispose(bool disposing)
        {
            // Designer pattern: managed components are released only on an explicit Dispose, not
            // from a finalizer.
            if (disposing && (components != null)) components.Dispose();
            base.Dispose(disposing);
        }

        // The computer's terminal window, one a computer (AmtSystem.ControlForm holds it); the
        // computer stays the caller's. startSerial: serial-over-LAN starts, as on connection.
        public static TerminalForm ShowRemotingForm(AmtSystem computer, Form owner, bool startSerial)
        {
            // Reuses the form registered on the computer unless it is missing or already disposed,
            // so a computer has at most one live terminal through this path.
            TerminalForm form = computer.ControlForm as TerminalForm;
            if (form == null || form.IsDisposed)
            {
                // Registers the new form before showing it; passing false means closing the window
                // will not dispose the caller's computer.
                computer.ControlForm = form = new TerminalForm(computer, false);
                form.Show(owner);
            }
            form.Activate();
            // Runs the same state-change handling that a connection triggers, which starts
            // serial-over-LAN.
            if (startSerial) form.SystemStateChangedHandler(computer);
            return form;
        }

        public static void DisposeRemotingForm(AmtSystem computer)
        {
            TerminalForm form = computer.ControlForm as TerminalForm;
            // Unregisters before closing, so FormClosing finds ControlForm no longer pointing at
            // this form and leaves it alone.
            computer.ControlForm = null;
            if (form != null) form.DisposeTerminal();
        }

        // Closes the window, which ends its sessions.
        public void DisposeTerminal() { if (!IsDisposed) Close(); }

        private void TerminalForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Clears the registration only when it still points here, so a newer form registered
            // for the same computer stays registered.
            if (computer != null && computer.ControlForm == this) computer.ControlForm = null;
            // IDE-R is closed on every exit path of the window, since StopRedirect ignores a
            // missing computer or wrapper.
            StopRedirect();
            if (scriptingForm != null) scriptingForm.Close();
        }

        // What the user types and the commands' bytes go to the managed computer.
        public void SendData(byte[] data) { if (serial != null) serial.Write(data); }

        /// <summary>
        /// UTF-8 in VT100 UTF-8 mode, otherwise code page 437, the OEM US code page used for ANSI
        /// extended ASCII. It is used for keys, paste and script text.
        /// </summary>
        private Encoding TerminalEncoding { get { return terminalControl.UTF8TerminalEmulation ? Encoding.UTF8 : Encoding.GetEncoding(437); } }

        // The managed computer's text: the screen (in hexadecimal under the analyzer), the
        // capture, the relay's clients and a running script.
        private void ProcessCharHandler(SerialHighDriver sender, byte[] data)
        {
            // Analyzer mode shows each byte as two hex digits followed by a space, e.g. bytes 0x41
            // 0x1B appear as "41 1B ". Capture, relay and script still get the raw bytes.
            if (terminalAnalyzerToolStripMenuItem.Checked) terminalControl.ProcessData(Encoding.ASCII.GetBytes(BitConverter.ToString(data).Replace('-', ' ') + " "));
            else terminalControl.ProcessData(data);
            // Reads the field once, so a concurrent stop cannot null it between the check and the
            // write; a stream closed in between throws ObjectDisposedException, which is ignored.
            Stream capture = CaptureStream;
            if (capture != null)
            {
                // A text capture leaves out the escape sequences.
                byte[] b = binaryCaptureToolStripMenuItem.Checked ? data : Encoding.GetEncoding(28591).GetBytes(Regex.Replace(Encoding.GetEncoding(28591).GetString(data), "\u001b\\[[0-9;?]*[A-Za-z]", ""));
                try { capture.Write(b, 0, b.Length); capture.Flush(); } catch (ObjectDisposedException) { }
            }
            // Every relay client gets the raw bytes under the table's lock. A failing client is
            // skipped without stopping the loop for the others.
            lock (relayClientsBuffers.SyncRoot) foreach (TcpClient client in relayClientsBuffers.Keys) { try { client.GetStream().Write(data, 0, data.Length); } catch (Exception) { } }
            ScriptingForm script = scriptingForm;
            // The script sees text decoded with the current terminal encoding, not raw bytes.
            if (script != null) script.Received(TerminalEncoding.GetString(data));
        }

        // The agent's answers: its features, its commands' results and the lists it sends.
        private void ProcessDataBlockHandler(SerialHighDriver sender, string name, byte[] data)
        {
            // A block with no payload decodes as an empty string rather than failing.
            string text = Encoding.UTF8.GetString(data ?? new byte[0]);
            // BeginInvoke queues each UI change onto the window's thread and returns without
            // waiting; receiving INFO also ticks the packet-codes item.
            if (name == "INFO") { SerialAgentSupportedFeatures = text; BeginInvoke((MethodInvoker)delegate { packetCodesActiveToolStripMenuItem.Checked = true; }); }
            if (name == "EXEC") BeginInvoke((MethodInvoker)delegate { toolStripStatusLabel.Text = "Agent: " + text; });
            // DEVM and FILE answers open a text window titled with the matching menu item's text.
            if (name == "DEVM" || name == "FILE") BeginInvoke((MethodInvoker)delegate { ShowText(name == "DEVM" ? deviceManagerToolStripMenuItem.Text : fileManagerToolStripMenuItem.Text, text); });
        }

        // A data block coming in, shown in the status line until it is whole.
        private void ProcessDataBlockProgressHandler(SerialHighDriver sender, string name, int received, int length)
        {
            BeginInvoke((MethodInvoker)delegate
            {
                // The label and bar stay visible only while received < length, so they hide when
                // the block is whole.
                toolStripFileStatusLabel1.Visible = toolStripFileProgressBar1.Visible = received < length;
                toolStripFileStatusLabel1.Text = name;
                // For example, 512 of 2048 bytes gives 25. The 100L keeps the product in long so
                // large blocks do not overflow int, and length 0 shows 100 instead of dividing by
                // zero.
                toolStripFileProgressBar1.Value = (length == 0) ? 100 : (int)(100L * received / length);
            });
        }

        // The managed computer asks the terminal: its status (ESC [ 5 n), the cursor position
        // (ESC [ 6 n) or its identity (ESC [ c: a VT100).
        private void ProcessEscapeHandler(SerialHighDriver sender, string sequence)
        {
            string answer = null;
            if (sequence == "\u001b[5n") answer = "\u001b[0n";
            // The terminal's cursor is zero-based and the reply is one-based, e.g. CursorY 4 and
            // CursorX 9 answer ESC[5;10R.
            if (sequence == "\u001b[6n") answer = "\u001b[" + (terminalControl.CursorY + 1) + ";" + (terminalControl.CursorX + 1) + "R";
            // Any sequence ending in "c" is treated as a device-attributes query and answered as a
            // VT100 with no options.
            if (sequence.EndsWith("c")) answer = "\u001b[?1;0c";
            // The answer goes to the link that asked, not through SendData.
            if (answer != null) sender.Write(Encoding.ASCII.GetBytes(answer));
        }

        // The bell rings; a link that the far end closed is stopped here.
        private void ProcessSpecialEventSink(SerialHighDriver sender, SerialHighDriver.SpecialEvent special)
        {
            if (special == SerialHighDriver.SpecialEvent.Bell) { System.Media.SystemSounds.Beep.Play(); return; }
            // Stops the link only if it is still the current one, so an event from a link that has
            // already been replaced does not end the new session.
            BeginInvoke((MethodInvoker)delegate { if (serial == sender) StopSerial(); });
        }

        // Special keys, by key translation: "Intel" (F1 to F12 as ESC [ 11 ~ to ESC [ 24 ~),
        // "VT100+" (F1 to F4 as ESC O P to ESC O S), "Alternate" (F1 to F12 as ESC 1 to ESC 0,
        // ESC ! and ESC @; Home, End, Insert, Delete, Page Up and Down as ESC h, k, +, -, ? and /).
        private static readonly Keys[] FunctionKeys = { Keys.F1, Keys.F2, Keys.F3, Keys.F4, Keys.F5, Keys.F6, Keys.F7, Keys.F8, Keys.F9, Keys.F10, Keys.F11, Keys.F12 };
        /// <summary>
        /// VT220 codes for F1 to F12 by index; the gaps at 16 and 22 follow that numbering.
        /// </summary>
        private static readonly string[] Vt220Keys = { "11", "12", "13", "14", "15", "17", "18", "19", "20", "21", "23", "24" };
        private static readonly Keys[] EditKeys = { Keys.Home, Keys.End, Keys.Insert, Keys.Delete, Keys.PageUp, Keys.PageDown };

        /// <summary>
        /// Precedence: Alternate overrides everything else; VT100+ changes only F1 to F4; all other
        /// cases, including Intel and nothing checked, use the VT220 codes. For example, F5 gives
        /// index 4, "15" and ESC[15~, while F11 under Alternate gives index 10 and ESC!.
        /// </summary>
        private string SpecialKey(Keys key)
        {
            int f = Array.IndexOf(FunctionKeys, key), edit = Array.IndexOf(EditKeys, key);
            bool alternate = alternateToolStripMenuItem.Checked;
            if (f >= 0 && alternate) return "\u001b" + "1234567890!@"[f];
            if (f >= 0 && f < 4 && vT100F1ESCOPToolStripMenuItem.Checked) return "\u001bO" + "PQRS"[f];
            if (f >= 0) return "\u001b[" + Vt220Keys[f] + "~";
            // Editing keys map by index into "142356", so Delete (index 3) sends ESC[3~, or ESC-
            // under Alternate.
            if (edit >= 0) return alternate ? "\u001b" + "hk+-?/"[edit] : "\u001b[" + "142356"[edit] + "~";
            switch (key) { case Keys.Up: return "\u001b[A"; case Keys.Down: return "\u001b[B"; case Keys.Right: return "\u001b[C"; case Keys.Left: return "\u001b[D"; }
            // Null means the key is not special; KeyPress then handles it as a character.
            return null;
        }

        private void TerminalForm_KeyDown(object sender, KeyEventArgs e)
        {
            string sequence = SpecialKey(e.KeyCode);
            // Without a link the key is left unhandled, so it still works on the window.
            if (sequence == null || serial == null) return;
            SendData(Encoding.ASCII.GetBytes(sequence));
            // SuppressKeyPress stops a following KeyPress from sending the key a second time.
            e.Handled = e.SuppressKeyPress = true;
        }

        private void TerminalForm_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (serial == null) return;
            // One character can become several bytes, e.g. "é" is two in UTF-8 but one in code
            // page 437.
            SendData(TerminalEncoding.GetBytes(new[] { e.KeyChar }));
            e.Handled = true;
        }

        private void SetKeyTranslation(string translation)
        {
            // At most one of the three items stays checked; an unknown name unchecks all, and
            // SpecialKey then falls back to the VT220 codes.
            vT100IntelToolStripMenuItem.Checked = translation == "Intel";
            alternateToolStripMenuItem.Checked = translation == "Alternate";
            vT100F1ESCOPToolStripMenuItem.Checked = translation == "VT100+";
            // Stores the choice in the settings object only; writing it to disk is left to a Save
            // call.
            Settings.Default.SpecialKeyTranslation = translation;
        }

        private void vT100IntelToolStripMenuItem_Click(object sender, EventArgs e) { SetKeyTranslation("Intel"); }
        private void microsoftHPToolStripMenuItem_Click(object sender, EventArgs e) { SetKeyTranslation("Alternate"); }
        private void vT100F1ESCOPToolStripMenuItem_Click(object sender, EventArgs e) { SetKeyTranslation("VT100+"); }

        private void SetColumns(int columns)
        {
            terminalControl.SetColumns(columns);
            // Only the 80- and 132-column items exist, so other widths leave both unchecked.
            x25ToolStripMenuItem.Checked = columns == 80;
            x25ToolStripMenuItem1.Checked = columns == 132;
            terminalAutoSizeControl.Invalidate();
        }

        private void x25ToolStripMenuItem_Click(object sender, EventArgs e) { SetColumns(80); }
        private void x25ToolStripMenuItem1_Click(object sender, EventArgs e) { SetColumns(132); }

        private void setFontToolStripMenuItem_Click(object sender, EventArgs e)
        {
            fontDialog.Font = terminalAutoSizeControl.Font;
            if (fontDialog.ShowDialog(this) == DialogResult.OK) fontDialog_Apply(sender, e);
        }

        private void fontDialog_Apply(object sender, EventArgs e)
        {
            // The chosen font is applied and stored in the settings in one assignment.
            terminalAutoSizeControl.Font = Settings.Default.TerminalFont = fontDialog.Font;
        }

        private void showDebugInformationToolStripMenuItem_Click(object sender, EventArgs e) { AmtDebugForm.ShowForm(); }
        private void showDebugInformationToolStripMenuItem1_Click(object sender, EventArgs e) { AmtDebugForm.ShowForm(); }

        // The analyzer shows what comes in as bytes in hexadecimal.
        private void terminalAnalyzerToolStripMenuItem_Click(object sender, EventArgs e) { terminalAnalyzerToolStripMenuItem.Checked = !terminalAnalyzerToolStripMenuItem.Checked; }

        private void resetTerminalToolStripMenuItem_Click(object sender, EventArgs e) { terminalControl.ResetScreen(); }

        // A terminal program of this computer's reaches the link through a relay port on 127.0.0.1.
        private void Launch(string program, string arguments)
        {
            // Without a live link there is nothing to relay, so no listener is opened and no
            // program is started.
            if (serial == null) return;
            if (relayListener == null)
            {
                // Port 0 lets the system pick a free loopback port; the listener accepts only
                // connections from this computer.
                relayListener = new TcpListener(IPAddress.Loopback, 0);
                relayListener.Start();
                relayListener.BeginAcceptTcpClient(ListenerAsyncCallback, null);
            }
            try { Process.Start(program, string.Format(arguments, ((IPEndPoint)relayListener.LocalEndpoint).Port)); }
            catch (Exception ex) { MessageBox.Show(this, program + ": " + ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error); }
        }

        private void launchDefaultTelnetToolStripMenuItem_Click(object sender, EventArgs e) { Launch("x-terminal-emulator", "-e telnet 127.0.0.1 {0}"); }
        private void launchIAmtTermToolStripMenuItem_Click(object sender, EventArgs e) { Launch("iamtterm", "127.0.0.1 {0}"); }
        private void launchPuttyToolStripMenuItem_Click(object sender, EventArgs e) { Launch("putty", "-telnet 127.0.0.1 -P {0}"); }

        private void captureTerminalDataToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (CaptureStream != null)
            {
                // The field is cleared before the stream is closed, so a receive running alongside
                // either sees null or gets ObjectDisposedException, which it catches.
                Stream capture = CaptureStream;
                CaptureStream = null;
                capture.Close();
                captureTerminalDataToolStripMenuItem.Checked = false;
                return;
            }
            if (captureFileDialog.ShowDialog(this) != DialogResult.OK) return;
            // Create overwrites an existing file; FileShare.Read lets other programs read the
            // capture while it is being written.
            try { CaptureStream = new FileStream(captureFileDialog.FileName, FileMode.Create, FileAccess.Write, FileShare.Read); }
            catch (Exception ex) { Utils.FileErrorMessageBox(this, ex); return; }
            captureTerminalDataToolStripMenuItem.Checked = true;
        }

        // A binary capture keeps every byte, the escape sequences too.
        private void binaryCaptureToolStripMenuItem_Click(object sender, EventArgs e) { binaryCaptureToolStripMenuItem.Checked = !binaryCaptureToolStripMenuItem.Checked; }

        private void replayFileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (replayFileDialog.ShowDialog(this) != DialogResult.OK) return;
            byte[] data;
            try { data = File.ReadAllBytes(replayFileDialog.FileName); }
            catch (Exception ex) { Utils.FileErrorMessageBox(this, ex); return; }
            // Replayed bytes go only to the screen, not to the computer, the capture, the relay or
            // a script, because ProcessCharHandler is bypassed.
            terminalControl.ResetScreen();
            terminalControl.ProcessData(data);
        }

        private void runScriptToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (openScriptFileDialog.ShowDialog(this) != DialogResult.OK) return;
            // Creates or activates the scripting window first, so scriptingForm is non-null when
            // RunScript is called.
            scriptingToolStripMenuItem_Click(sender, e);
            scriptingForm.RunScript(openScriptFileDialog.FileName);
        }

        private void scriptingToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (scriptingForm == null || scriptingForm.IsDisposed) { scriptingForm = new ScriptingForm(this); scriptingForm.Show(this); }
            scriptingForm.Activate();
        }

        // The managed computer shows a code; the user types it here.
        private void userConsentToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The prompt is shown only after the firmware agrees to start opt-in.
            if (!computer.UserConsent.StartOptIn()) { MessageBox.Show(this, "The computer refused to ask for user consent.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning); return; }
            string code = Prompt(userConsentToolStripMenuItem.Text, "The code shown on the managed computer's screen:", "");
            uint value;
            // Cancelling the prompt also cancels the opt-in on the computer, so no request is left
            // pending.
            if (code == null) { computer.UserConsent.CancelOptIn(); return; }
            // TryParse rejects letters, negatives and values above uint.MaxValue; a rejected or
            // refused code cancels the opt-in.
            bool accepted = uint.TryParse(code, out value) && computer.UserConsent.SendUserCode(value);
            if (!accepted) computer.UserConsent.CancelOptIn();
            MessageBox.Show(this, accepted ? "User consent given." : "The code was refused.", Text, MessageBoxButtons.OK, accepted ? MessageBoxIcon.Information : MessageBoxIcon.Warning);
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e) { Close(); }

        /// <summary>
        /// Paste is offered only with a live link and text on the clipboard.
        /// </summary>
        private void editToolStripMenuItem_DropDownOpening(object sender, EventArgs e) { pasteToolStripMenuItem.Enabled = (serial != null) && Clipboard.ContainsText(); }

        private void copyScreenToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Each row loses its trailing spaces and the whole text loses trailing blank lines,
            // then the rows are joined with CRLF.
            Clipboard.SetText(string.Join("\r\n", Enumerable.Range(0, TerminalControl.Rows).Select(r => terminalControl.GetLine(r).TrimEnd())).TrimEnd());
        }

        /// <summary>
        /// Every line end becomes a lone CR, the Enter key. CRLF is replaced first so it does not
        /// become CR CR, e.g. "a\r\nb\nc" becomes "a\rb\rc".
        /// </summary>
        private void pasteToolStripMenuItem_Click(object sender, EventArgs e) { SendData(TerminalEncoding.GetBytes(Clipboard.GetText().Replace("\r\n", "\r").Replace('\n', '\r'))); }

        private void advancedPropertiesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Form f = new Form { Text = advancedPropertiesToolStripMenuItem.Text.Replace("&", "").TrimEnd('.'), Size = new System.Drawing.Size(360, 480) };
            // The grid edits the live terminal control, so changes apply at once.
            f.Controls.Add(new PropertyGrid { Dock = DockStyle.Fill, SelectedObject = terminalAutoSizeControl });
            f.Show(this);
        }

        // A command for the firmware; its result shows in the status line once the state is polled.
        private void RemoteCommand(byte command, int special, int parameter, int oem)
        {
            // Does nothing without a computer or its remote-control interface, e.g. on a NetStream
            // terminal.
            if (computer == null || computer.Remote == null) return;
            // The value 343 is passed through unchanged with the caller's command, special
            // command, parameter and OEM parameter.
            AmtCallStatus status = computer.Remote.SendRemoteControl(command, 343, special, parameter, 0, oem);
            // Success clears the status line; failure shows the returned status.
            toolStripStatusLabel.Text = (status == AmtCallStatus.SUCCESS) ? "" : "The computer refused the command (" + status + ").";
        }

        // A boot resets a computer that is on, and powers up one that is not.
        private void Reboot(int special, int parameter, int oem)
        {
            // For example, when the state is Sleep or Unknown this sends power up rather than
            // reset.
            RemoteCommand((CurrentPowerState == AmtRemoteControl.AmtPowerStates.PowerOn) ? AmtRemoteControl.AG_RESET : AmtRemoteControl.AG_POWER_UP, special, parameter, oem);
        }

        private void normalBootToolStripMenuItem_Click(object sender, EventArgs e) { RemoteCommand(AmtRemoteControl.AG_RESET, 0, 0, 0); }
        private void powerUpToolStripMenuItem_Click(object sender, EventArgs e) { RemoteCommand(AmtRemoteControl.AG_POWER_UP, 0, 0, 0); }
        private void powerDownToolStripMenuItem_Click(object sender, EventArgs e) { RemoteCommand(AmtRemoteControl.AG_POWER_DOWN, 0, 0, 0); }
        /// <summary>
        /// The boot menus all set UseSol, so the boot shows in this terminal; normal boot sends the
        /// OEM command with no parameter bits.
        /// </summary>
        private void remotedNormalBootToolStripMenuItem_Click(object sender, EventArgs e) { Reboot(IntelOemCommand, 0, UseSol); }
        private void remoteBIOSSetupToolStripMenuItem_Click(object sender, EventArgs e) { Reboot(IntelOemCommand, BiosSetup, UseSol); }
        private void remoteRebootToPXEToolStripMenuItem_Click(object sender, EventArgs e) { Reboot(ForcePxeBoot, 0, UseSol); }
        private void remoteRebootToDiagnosticToolStripMenuItem_Click(object sender, EventArgs e) { Reboot(ForceDiagnosticBoot, 0, UseSol); }

        // Booting from a redirected drive, once IDE-R is on.
        public void remoteBootToRedirectFloppyToolStripMenuItem_Click(object sender, EventArgs e) { Reboot(IntelOemCommand, UseIder, UseSol); }
        /// <summary>
        /// Parameter 0x101: boot from IDE-R, from the CD rather than the floppy. The floppy boot
        /// sends just 1.
        /// </summary>
        public void remoteBootToRedirectCDToolStripMenuItem_Click(object sender, EventArgs e) { Reboot(IntelOemCommand, UseIder | IderCd, UseSol); }
        /// <summary>
        /// Parameter 1 | 0x100 | 2 = 0x103: the IDE-R CD with secure boot enforced.
        /// </summary>
        private void remoteRebootToRedirectSecureCDToolStripMenuItem_Click(object sender, EventArgs e) { Reboot(IntelOemCommand, UseIder | IderCd | EnforceSecureBoot, UseSol); }

        // The graceful commands of firmware 9.0 and later.
        private void SoftCommand(ushort powerState)
        {
            // The power state number is passed unchanged; success clears the status line and
            // failure shows the status.
            AmtCallStatus status = computer.Remote.RequestPowerStateChange(powerState);
            toolStripStatusLabel.Text = (status == AmtCallStatus.SUCCESS) ? "" : "The computer refused the command (" + status + ").";
        }

        private void powerDownToolStripMenuItem1_Click(object sender, EventArgs e) { SoftCommand(12); }
        private void resetToolStripMenuItem1_Click(object sender, EventArgs e) { SoftCommand(14); }
        private void sleepToolStripMenuItem1_Click(object sender, EventArgs e) { SoftCommand(4); }
        private void hibernateToolStripMenuItem_Click(object sender, EventArgs e) { SoftCommand(7); }

        // The agent carries out an operating system command; its answer shows in the status line.
        private void AgentCommand(string command) { if (serial != null && command != null) serial.WriteDataBlock("EXEC", Encoding.UTF8.GetBytes(command)); }

        private void sleepToolStripMenuItem_Click(object sender, EventArgs e) { AgentCommand("sleep"); }
        private void shutdownToolStripMenuItem_Click(object sender, EventArgs e) { AgentCommand("shutdown"); }
        private void restartToolStripMenuItem_Click(object sender, EventArgs e) { AgentCommand("restart"); }
        private void logoffToolStripMenuItem_Click(object sender, EventArgs e) { AgentCommand("logoff"); }
        private void agentCommandToolStripMenuItem_Click(object sender, EventArgs e) { AgentCommand(Prompt(agentCommandToolStripMenuItem.Text, "Command:", "")); }

        // A remote control command of the user's: command, special command, its parameter and the OEM parameters, in hexadecimal.
        private void customCommandToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The default "10 0 0 0" is read as hexadecimal, so the command byte is 16.
            string text = Prompt(customCommandToolStripMenuItem.Text, "Command, special command, parameter, OEM parameters (hexadecimal):", "10 0 0 0");
            if (text == null) return;
            int[] v;
            // Spaces and commas both separate, and empty pieces are dropped, e.g. "C1,0,8,1" gives
            // 193, 0, 8, 1.
            try { v = text.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => Convert.ToInt32(s, 16)).ToArray(); }
            catch (FormatException) { v = new int[0]; }
            if (v.Length != 4) { MessageBox.Show(this, "Four hexadecimal numbers are needed.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning); return; }
            RemoteCommand((byte)v[0], v[1], v[2], v[3]);
        }

        private void viewBootCapabilitiesToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            Intel.Manageability.Cim.Typed.AMT_BootCapabilities c = computer.Remote.GetBootCapabilities();
            // Shows "yes" only when the capability is both reported and set.
            MessageBox.Show(this, (c == null) ? "The firmware does not report its boot capabilities." : "Diagnostic boot: " + (c.ForceDiagnosticBootExist && c.ForceDiagnosticBoot ? "yes" : "no"), viewBootCapabilitiesToolStripMenuItem1.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        // IDE-R of the floppy and CD targets, enabled on the computer as the redirect state says.
        // False, with the reason shown, where it does not start.
        public bool StartRedirect()
        {
            if (computer == null || computer.RedirectorWrapper == null) return false;
            // 1 means immediately and 2 means gracefully; anything else, including on reset or no
            // item checked, gives 3.
            int start = immediatelyToolStripMenuItem.Checked ? 1 : (gracefullyToolStripMenuItem.Checked ? 2 : 3);
            // Both paths go as they are; a drive with no chosen image passes null.
            AmtRedirectorWrapper.IMRResult result = computer.RedirectorWrapper.OpenIder(floppyImagePath, cdromImagePath, start);
            if (result != AmtRedirectorWrapper.IMRResult.Success)
            {
                MessageBox.Show(this, "Unable to start IDE redirection (" + result + "). Check that the redirection port is enabled and IDE redirection is turned on.", "IDE-R", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            // The statistics are kept only after a successful open.
            RedirectorStats = computer.RedirectorWrapper.GetRedirectorStats();
            SetPowerStateLabel();
            return true;
        }

        public void StopRedirect()
        {
            // Safe to call with no session open, since it only needs the wrapper to exist;
            // FormClosing relies on this.
            if (computer != null && computer.RedirectorWrapper != null) computer.RedirectorWrapper.CloseIder();
            RedirectorStats = null;
        }

        public void SetFloppyImage(FileInfo file)
        {
            // The full path is kept for OpenIder and the settings, while the label shows only the
            // file name.
            floppyImagePath = Settings.Default.FloppyRedirect = file.FullName;
            floppyPathLabel.Text = file.Name;
            redirectToImageFileToolStripMenuItem.Checked = true;
        }

        public void SetIsoImage(FileInfo file)
        {
            cdromImagePath = Settings.Default.CdromRedirect = file.FullName;
            cdromPathLabel.Text = file.Name;
            redirectToImageFileToolStripMenuItem1.Checked = true;
        }

        private void redirectionToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
        {
            redirectActiveToolStripMenuItem.Enabled = (computer != null) && (computer.RedirectorWrapper != null);
            // Enabled is tested first, so the wrapper is read only when it exists; live statistics
            // mean a session is open.
            redirectActiveToolStripMenuItem.Checked = redirectActiveToolStripMenuItem.Enabled && (computer.RedirectorWrapper.GetRedirectorStats() != null);
        }

        private void redirectActiveToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Toggles based on live statistics, not the RedirectorStats field.
            if (computer.RedirectorWrapper.GetRedirectorStats() != null) StopRedirect(); else StartRedirect();
        }

        private void SetRedirectStart(int start)
        {
            // Exactly one start mode item is checked for values 1 to 3, and the value is stored in
            // the settings.
            immediatelyToolStripMenuItem.Checked = start == 1;
            gracefullyToolStripMenuItem.Checked = start == 2;
            onResetToolStripMenuItem.Checked = start == 3;
            Settings.Default.RedirectStart = start;
        }

        private void immediatelyToolStripMenuItem_Click(object sender, EventArgs e) { SetRedirectStart(1); }
        private void gracefullyToolStripMenuItem_Click(object sender, EventArgs e) { SetRedirectStart(2); }
        private void onResetToolStripMenuItem_Click(object sender, EventArgs e) { SetRedirectStart(3); }

        // A new image takes the place of the drive; IDE-R that is on starts again with it.
        private void ChooseImage(bool cd)
        {
            if (imageFileDialog.ShowDialog(this) != DialogResult.OK) return;
            if (cd) SetIsoImage(new FileInfo(imageFileDialog.FileName)); else SetFloppyImage(new FileInfo(imageFileDialog.FileName));
            // Unchecks the drive's items that carry a Tag, leaving only the image file choice
            // selected.
            foreach (ToolStripItem item in (cd ? changeTargetCDROMToolStripMenuItem : changeTargetFloppyToolStripMenuItem).DropDownItems)
                if (item.GetType() == typeof(ToolStripMenuItem) && item.Tag != null) ((ToolStripMenuItem)item).Checked = false;
            // The new path is written to disk at once.
            Settings.Default.Save();
            // An open session is restarted so the new image is used; a closed one stays closed.
            if (computer != null && computer.RedirectorWrapper != null && computer.RedirectorWrapper.GetRedirectorStats() != null) { StopRedirect(); StartRedirect(); }
        }

        private void redirectToImageFileToolStripMenuItem_Click(object sender, EventArgs e) { ChooseImage(false); }
        private void redirectToImageFileToolStripMenuItem1_Click(object sender, EventArgs e) { ChooseImage(true); }

        private void showRedirectionStatsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            AmtRedirectorWrapper.IderStatistics s = (computer == null || computer.RedirectorWrapper == null) ? null : computer.RedirectorWrapper.GetRedirectorStats();
            // No session, or no computer, shows the resource text instead of numbers.
            string text = (s == null) ? Resources.Term_SetPwrState_IDER_Dis : string.Format("Drives enabled: {0}\r\nBytes sent: {1}\r\nBytes received: {2}", s.data_transfer ? "yes" : "no", s.data_sent, s.data_received);
            MessageBox.Show(this, text, showRedirectionStatsToolStripMenuItem.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Exact match against the INFO list, e.g. with "DIAG,PROC" DIAG is supported and DEVM is
        /// not; before INFO, "" splits to one empty entry and matches nothing.
        /// </summary>
        private bool AgentSupports(string feature) { return (serial != null) && SerialAgentSupportedFeatures.Split(',').Contains(feature); }

        private void serialPacketsToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
        {
            // Each tool is enabled only when the link is up and the agent lists its code;
            // watchdogs need only the computer.
            packetCodesActiveToolStripMenuItem.Enabled = tCPPortRedirectorToolStripMenuItem.Enabled = (serial != null);
            windowsManagementToolStripMenuItem.Enabled = AgentSupports("DIAG");
            processMonitorToolStripMenuItem.Enabled = AgentSupports("PROC");
            deviceManagerToolStripMenuItem.Enabled = AgentSupports("DEVM");
            fileManagerToolStripMenuItem.Enabled = AgentSupports("FILE");
            consoleToolStripMenuItem.Enabled = AgentSupports("CONS");
            watchdogsToolStripMenuItem.Enabled = (computer != null) && (computer.Watchdog != null);
        }

        private void windowsManagementToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (serial != null) new DiagnosticViewerForm(serial, computer.HostName, computer).Show(this);
        }

        /// <summary>
        /// A DEVM request has no payload; the answer opens a text window through
        /// ProcessDataBlockHandler.
        /// </summary>
        private void deviceManagerToolStripMenuItem_Click(object sender, EventArgs e) { if (serial != null) serial.WriteDataBlock("DEVM", null); }

        private void fileManagerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string folder = Prompt(fileManagerToolStripMenuItem.Text, "Folder of the managed computer:", "/");
            // The answer returns as a FILE block and is shown the same way as DEVM.
            if (folder != null && serial != null) serial.WriteDataBlock("FILE", Encoding.UTF8.GetBytes(folder));
        }

        private void watchdogsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // One line per watchdog: its ID, state name and timeout, separated by tabs.
            ShowText(watchdogsToolStripMenuItem.Text, string.Concat(computer.Watchdog.GetWatchdogs().Select(w => w.DeviceID + "\t" + AmtWatchdog.StateName(w.CurrentState) + "\t" + w.TimeoutInterval + " s\r\n")));
        }

        /// <summary>
        /// Console requests are CONS blocks whose payload names the action.
        /// </summary>
        private void refreshConsoleToolStripMenuItem_Click(object sender, EventArgs e) { if (serial != null) serial.WriteDataBlock("CONS", Encoding.UTF8.GetBytes("refresh")); }
        private void exitConsoleToolStripMenuItem_Click(object sender, EventArgs e) { if (serial != null) serial.WriteDataBlock("CONS", Encoding.UTF8.GetBytes("exit")); }

        private void padlockPictureBox_Click(object sender, EventArgs e)
        {
            System.Security.Cryptography.X509Certificates.X509Certificate2[] certs = computer.GetTlsCertificates();
            // Only the first certificate is shown; none at all shows nothing.
            if (certs == null || certs.Length == 0) return;
            MessageBox.Show(this, string.Format("Subject: {0}\r\nIssuer: {1}\r\nValid: {2} to {3}\r\nThumbprint: {4}", certs[0].Subject, certs[0].Issuer, certs[0].NotBefore, certs[0].NotAfter, certs[0].Thumbprint), "TLS", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        // A click turns the power state polling off or on again.
        private void powerStateLabel_Click(object sender, EventArgs e)
        {
            // The label is redrawn at once to show the new polling state.
            powerPollState = !powerPollState;
            SetPowerStateLabel();
        }

        // A window of text, or a question answered with a line of text (null when cancelled).
        private void ShowText(string title, string text)
        {
            Form f = new Form { Text = title.Replace("&", ""), Size = new System.Drawing.Size(480, 360) };
            // Line ends are normalized in two steps so that mixed input such as "a\nb\r\nc"
            // becomes "a\r\nb\r\nc" without doubling CR; a multiline TextBox breaks lines only on
            // CRLF.
            f.Controls.Add(new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill, Text = text.Replace("\r\n", "\n").Replace("\n", "\r\n") });
            f.Show(this);
        }

        private string Prompt(string title, string question, string value)
        {
            // Menu text loses its "&" mnemonic and trailing dots, e.g. "Command..." becomes
            // "Command"; the using block disposes the dialog once it closes.
            using (Form f = new Form { Text = title.Replace("&", "").TrimEnd('.'), ClientSize = new System.Drawing.Size(360, 90), FormBorderStyle = FormBorderStyle.FixedDialog, MinimizeBox = false, MaximizeBox = false, StartPosition = FormStartPosition.CenterParent })
            {
                TextBox box = new TextBox { Text = value, Bounds = new System.Drawing.Rectangle(12, 30, 336, 20) };
                Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Bounds = new System.Drawing.Rectangle(192, 60, 75, 23) };
                Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Bounds = new System.Drawing.Rectangle(273, 60, 75, 23) };
                f.Controls.AddRange(new Control[] { new Label { Text = question, Bounds = new System.Drawing.Rectangle(12, 9, 336, 18) }, box, ok, cancel });
                // Enter chooses OK and Esc chooses Cancel.
                f.AcceptButton = ok;
                f.CancelButton = cancel;
                // The text is read before the using block disposes the form; a cancelled dialog
                // returns null, which callers treat as no request.
                return (f.ShowDialog(this) == DialogResult.OK) ? box.Text : null;
            }
        }
    }
}
