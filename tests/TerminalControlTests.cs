using System.Linq;
using System.Text;
using ManageabilityControls;
using Xunit;

namespace AMTInfoBrowser.Tests
{
    // The serial terminal's screen, as the managed computer's console writes to it.
    public class TerminalControlTests
    {
        static byte[] Bytes(string s) { return s.Select(c => (byte)c).ToArray(); }

        [Fact]
        public void EscapeSequencesMoveClearAndColour()
        {
            TerminalControl screen = new TerminalControl();
            screen.ProcessData(Bytes("BIOS setup\r\nline two\u001b[2J\u001b[3;5HX\u001b[31;1mR\u001b[0mN\u001b[1;1Habc\u001b[1;2H\u001b[K"));
            Assert.Equal("a", screen.GetLine(0).TrimEnd());
            Assert.Equal("    XRN", screen.GetLine(2).TrimEnd());
            Assert.Equal(new byte[] { 7, 9, 7 }, new[] { screen.colors[2, 4], screen.colors[2, 5], screen.colors[2, 6] });

            // A line feed on the last row scrolls; text wraps at the 80th column.
            screen.ResetScreen();
            screen.ProcessData(Bytes(string.Concat(Enumerable.Range(1, 25).Select(i => "row " + i + "\r\n")) + new string('w', 81)));
            Assert.Equal(new[] { "row 3", "w" }, new[] { screen.GetLine(0).TrimEnd(), screen.GetLine(24).TrimEnd() });

            // The PC character set, or UTF-8 under VT100 emulation.
            screen.ResetScreen();
            screen.ProcessData(new byte[] { 0xC9, 0xCD, 0xBB });
            screen.UTF8TerminalEmulation = true;
            screen.ProcessData(new byte[] { 0xC3 });
            screen.ProcessData(new byte[] { 0xA9 });
            Assert.Equal("╔═╗é", screen.GetLine(0).TrimEnd());
        }
    }
}
