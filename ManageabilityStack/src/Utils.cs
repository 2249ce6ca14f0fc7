using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Soap;
using System.Windows.Forms;

namespace ManageabilityStack
{
    /// <summary>
    /// Helpers of the stack and its forms.
    /// </summary>
    public static class Utils
    {
        static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        // The firmware's clock: seconds since 1970 UTC, shown in local time.
        public static DateTime ClockToDate(uint clock) { return Epoch.AddSeconds(clock).ToLocalTime(); }
        public static uint DateToClock(DateTime date) { return (uint)date.ToUniversalTime().Subtract(Epoch).TotalSeconds; }

        // True in a 64-bit process, which loads 64-bit native libraries only.
        public static bool is64Bit() { return IntPtr.Size == 8; }

        static char[] hexlookup = { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F' };

        // Uppercase, no separators.
        public static string BytesToHex(byte[] data)
        {
            char[] block = new char[data.Length * 2];
            for (int i = 0; i < data.Length; i++) { block[i * 2] = hexlookup[data[i] >> 4]; block[i * 2 + 1] = hexlookup[data[i] & 15]; }
            return new string(block);
        }

        // Carries the stack's settings over from the previous version's.
        public static void UpdateProperties() { Properties.Settings.Default.Upgrade(); }

        public static byte[] SerializeSoap(object graph)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                new SoapFormatter().Serialize(stream, graph);
                return stream.ToArray();
            }
        }

        public static object UnserializeSoap(byte[] data)
        {
            using (MemoryStream stream = new MemoryStream(data)) return new SoapFormatter().Deserialize(stream);
        }

        // A list entry that shows Text and carries a handle and an object.
        public class DropDownItem
        {
            public string Text;
            public int Handle;
            public object Tag;
            public DropDownItem(string Text, int Handle, object Tag) { this.Text = Text; this.Handle = Handle; this.Tag = Tag; }
            public override string ToString() { return Text; }
        }

        // Tells that a file could not be opened or written, and why.
        public static void FileErrorMessageBox(IWin32Window owner, Exception e) { MessageBox.Show(owner, e.Message, "File Error", MessageBoxButtons.OK, MessageBoxIcon.Error); }
    }
}
