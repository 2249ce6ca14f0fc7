/*
 * A small fixed window that turns a line of hexadecimal byte codes into bytes and passes them to
 * the terminal's SendData. The red label shows a hint on bad input and is cleared after each
 * successful send.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ManageabilityControls
{
    /// <summary>
    /// Sends bytes that no key types to the managed computer: their codes, in hexadecimal,
    /// separated by spaces (for example 1B 5B 41).
    /// </summary>
    public class sendKeyCodeForm : Form
    {
        public sendKeyCodeForm(TerminalForm terminal)
        {
            Text = "Send key code";
            ClientSize = new Size(300, 62);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            TextBox codes = new TextBox { Bounds = new Rectangle(12, 12, 276, 20) };
            Button send = new Button { Text = "Send", Bounds = new Rectangle(213, 36, 75, 23) };
            Label error = new Label { Bounds = new Rectangle(12, 40, 195, 18), ForeColor = Color.DarkRed };
            Controls.AddRange(new Control[] { codes, send, error });
            // Setting AcceptButton makes Enter in the text box act as a click on Send.
            AcceptButton = send;
            send.Click += delegate
            {
                // RemoveEmptyEntries skips runs of spaces, so "1B  5B" gives two bytes, and an
                // empty box sends an empty array. Convert.ToByte in base 16 throws FormatException
                // on a code like "G1" and OverflowException on one like "100". The array is built
                // before SendData runs, so either error sends nothing and shows the hint.
                try { terminal.SendData(codes.Text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(c => Convert.ToByte(c, 16)).ToArray()); error.Text = ""; }
                catch (Exception ex) when (ex is FormatException || ex is OverflowException) { error.Text = "Codes 00 to FF, in hexadecimal."; }
            };
        }
    }
}
