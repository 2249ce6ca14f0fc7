using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace ManageabilityControls
{
    /// <summary>
    /// Runs a script on a terminal, a command a line: "send text" types the text ("\r" Enter,
    /// "\e" escape, "\\" a backslash), "wait text" waits, up to 30 seconds, until the managed
    /// computer has shown the text, "sleep n" waits n milliseconds; empty lines and lines that
    /// begin with # are skipped.
    /// </summary>
    public class ScriptingForm : Form
    {
        private TerminalForm terminal;
        private TextBox scriptTextBox = new TextBox { Multiline = true, ScrollBars = ScrollBars.Both, WordWrap = false, Dock = DockStyle.Fill, Font = new Font(FontFamily.GenericMonospace, 9) };
        private Label statusLabel = new Label { Dock = DockStyle.Bottom, Height = 20 };
        private Button runButton = new Button { Text = "Run", Dock = DockStyle.Right };
        private StringBuilder received = new StringBuilder(); // what came in since the last wait matched
        private volatile bool stop;

        public ScriptingForm(TerminalForm terminal)
        {
            this.terminal = terminal;
            Text = "Scripting";
            ClientSize = new Size(420, 320);
            Button stopButton = new Button { Text = "Stop", Dock = DockStyle.Right };
            Panel buttons = new Panel { Dock = DockStyle.Bottom, Height = 26 };
            buttons.Controls.AddRange(new Control[] { runButton, stopButton });
            Controls.AddRange(new Control[] { scriptTextBox, buttons, statusLabel });
            runButton.Click += delegate { Run(scriptTextBox.Lines); };
            stopButton.Click += delegate { Stop(); };
            FormClosing += delegate { Stop(); };
        }

        // Loads the script from a file and runs it.
        public void RunScript(string file)
        {
            try { scriptTextBox.Text = File.ReadAllText(file); }
            catch (Exception e) { statusLabel.Text = e.Message; return; }
            Run(scriptTextBox.Lines);
        }

        // Stops the script, waking it from a wait.
        private void Stop() { stop = true; lock (received) Monitor.PulseAll(received); }

        // What the managed computer shows, from the terminal.
        public void Received(string text) { lock (received) { received.Append(text); Monitor.PulseAll(received); } }

        private void Run(string[] lines)
        {
            runButton.Enabled = false;
            stop = false;
            lock (received) received.Length = 0;
            new Thread(delegate ()
            {
                string status = "Done.";
                for (int i = 0; i < lines.Length && status == "Done."; i++)
                {
                    string line = lines[i].Trim(), argument = (line.IndexOf(' ') > 0) ? line.Substring(line.IndexOf(' ') + 1) : "";
                    if (stop) status = "Stopped.";
                    else if (line.StartsWith("send ")) terminal.SendData(Encoding.UTF8.GetBytes(argument.Replace("\\\\", "\u0000").Replace("\\r", "\r").Replace("\\e", "\u001b").Replace('\u0000', '\\')));
                    else if (line.StartsWith("wait ") && !Wait(argument)) status = stop ? "Stopped." : string.Format("Line {0}: \"{1}\" did not come.", i + 1, argument);
                    else if (line.StartsWith("sleep ")) { int ms; if (int.TryParse(argument, out ms) && ms >= 0) Thread.Sleep(ms); else status = string.Format("Line {0}: \"{1}\" is not a number.", i + 1, argument); }
                    else if (line.Length > 0 && !line.StartsWith("#") && !line.StartsWith("wait ")) status = string.Format("Line {0}: unknown command.", i + 1);
                    SetStatus((status == "Done.") ? string.Format("Line {0}", i + 1) : status, false);
                }
                SetStatus(status, true);
            }) { IsBackground = true }.Start();
        }

        private bool Wait(string text)
        {
            DateTime end = DateTime.Now.AddSeconds(30);
            lock (received)
            {
                int at;
                while ((at = received.ToString().IndexOf(text, StringComparison.Ordinal)) < 0)
                    if (stop || DateTime.Now >= end || !Monitor.Wait(received, end - DateTime.Now)) return false;
                received.Remove(0, at + text.Length);
                return true;
            }
        }

        // Run is enabled again once the script has ended, done, stopped or on an error.
        private void SetStatus(string text, bool ended)
        {
            try { BeginInvoke((MethodInvoker)delegate { statusLabel.Text = text; runButton.Enabled = ended; }); }
            catch (InvalidOperationException) { }
        }
    }
}
