using System;
using System.IO;
using System.Text;
using System.Threading;

namespace ManageabilityStack
{
    /// <summary>
    /// The serial link to a managed computer: its serial-over-LAN session (through
    /// AmtRedirectorWrapper) or a stream. What comes in is text for the terminal
    /// (ProcessCharEvent), except data blocks, which an agent on the managed computer and this
    /// console exchange in the same link: 0x01, the name's length (16 bits) and name (UTF-8), the
    /// data's length (32 bits) and data, lengths little-endian. A block's arrival is reported
    /// as it comes, once a read (ProcessDataBlockProgressEvent), and once whole
    /// (ProcessDataBlockEvent). In the text, a terminal query (ESC [ ... n, the status or cursor
    /// position; ESC [ ... c, the terminal's identity) is reported to be answered
    /// (ProcessEscapeEvent), and so are the bell and the far end closing the link
    /// (ProcessSpecialEvent).
    /// </summary>
    public class SerialHighDriver : IDisposable
    {
        public delegate void ProcessCharHandler(SerialHighDriver sender, byte[] data);
        public delegate void ProcessDataBlockHandler(SerialHighDriver sender, string name, byte[] data);
        public delegate void ProcessDataBlockProgressHandler(SerialHighDriver sender, string name, int received, int length);
        public delegate void ProcessEscapeHandler(SerialHighDriver sender, string sequence);
        public enum SpecialEvent { Bell, Closed }
        public delegate void ProcessSpecialHandler(SerialHighDriver sender, SpecialEvent special);
        public event ProcessCharHandler ProcessCharEvent;
        public event ProcessEscapeHandler ProcessEscapeEvent;
        public event ProcessSpecialHandler ProcessSpecialEvent;
        public event ProcessDataBlockHandler ProcessDataBlockEvent;
        public event ProcessDataBlockProgressHandler ProcessDataBlockProgressEvent;

        // Set when the program closes: every link stops reading.
        public static bool globalexit = false;

        const byte BlockStart = 0x01;
        private Stream stream;
        private AmtRedirectorWrapper redirector;
        private volatile bool disposed;
        private Thread reader;
        private MemoryStream block; // the block coming in, from its start byte on
        private StringBuilder escape; // the escape sequence coming in

        public SerialHighDriver(Stream stream) { this.stream = stream; }
        public SerialHighDriver(AmtRedirectorWrapper redirector) { this.redirector = redirector; }

        // Opens the link and starts reading it.
        public AmtRedirectorWrapper.IMRResult Start()
        {
            if (redirector != null)
            {
                AmtRedirectorWrapper.IMRResult result = redirector.OpenSol();
                if (result != AmtRedirectorWrapper.IMRResult.Success) return result;
            }
            reader = new Thread(ReadLoop) { IsBackground = true };
            reader.Start();
            return AmtRedirectorWrapper.IMRResult.Success;
        }

        private void ReadLoop()
        {
            byte[] buffer = new byte[4096];
            while (!disposed && !globalexit)
            {
                int n;
                try { n = (redirector != null) ? redirector.ReceiveSol(buffer, 200) : stream.Read(buffer, 0, buffer.Length); }
                catch (Exception) { n = -1; }
                if (n < 0 || (n == 0 && redirector == null)) { if (!disposed && ProcessSpecialEvent != null) ProcessSpecialEvent(this, SpecialEvent.Closed); return; }
                Process(buffer, n);
            }
        }

        private void Process(byte[] buffer, int n)
        {
            int text = 0, nameLength, length;
            for (int i = 0; i < n; i++)
            {
                if (block == null)
                {
                    if (buffer[i] != BlockStart) continue;
                    Text(buffer, text, i - text);
                    block = new MemoryStream();
                }
                block.WriteByte(buffer[i]);
                text = i + 1;
                if (!Header(out nameLength, out length) || block.Length < 7 + nameLength + length) continue;
                string name = Encoding.UTF8.GetString(block.GetBuffer(), 3, nameLength);
                if (ProcessDataBlockProgressEvent != null) ProcessDataBlockProgressEvent(this, name, length, length);
                byte[] data = new byte[length];
                Array.Copy(block.GetBuffer(), 7 + nameLength, data, 0, length);
                block = null;
                if (ProcessDataBlockEvent != null) ProcessDataBlockEvent(this, name, data);
            }
            if (block == null) Text(buffer, text, n - text);
            // A block still coming in is reported once for what this read brought of it.
            else if (ProcessDataBlockProgressEvent != null && Header(out nameLength, out length))
                ProcessDataBlockProgressEvent(this, Encoding.UTF8.GetString(block.GetBuffer(), 3, nameLength), (int)block.Length - 7 - nameLength, length);
        }

        // The lengths of the name and data of the block coming in, once its header is whole.
        private bool Header(out int nameLength, out int length)
        {
            byte[] b = block.GetBuffer();
            nameLength = (block.Length >= 3) ? b[1] | b[2] << 8 : -1;
            length = (nameLength >= 0 && block.Length >= 7 + nameLength) ? BitConverter.ToInt32(b, 3 + nameLength) : 0;
            return nameLength >= 0 && block.Length >= 7 + nameLength;
        }

        private void Text(byte[] buffer, int start, int length)
        {
            if (length <= 0) return;
            byte[] data = new byte[length];
            Array.Copy(buffer, start, data, 0, length);
            foreach (byte b in data)
            {
                if (b == 0x1B) { escape = new StringBuilder("\u001b"); continue; }
                if (escape == null) { if (b == 0x07 && ProcessSpecialEvent != null) ProcessSpecialEvent(this, SpecialEvent.Bell); continue; }
                escape.Append((char)b);
                if (escape.Length == 2 && b != '[') escape = null;
                else if (escape.Length > 2 && b >= 0x40)
                {
                    if ((b == 'n' || b == 'c') && ProcessEscapeEvent != null) ProcessEscapeEvent(this, escape.ToString());
                    escape = null;
                }
            }
            if (ProcessCharEvent != null) ProcessCharEvent(this, data);
        }

        // One write at a time, so that blocks written from several threads stay whole.
        public void Write(byte[] data)
        {
            lock (this)
            {
                if (redirector != null) redirector.SendSol(data);
                else stream.Write(data, 0, data.Length);
            }
        }

        public void WriteDataBlock(string name, byte[] data)
        {
            byte[] n = Encoding.UTF8.GetBytes(name);
            MemoryStream b = new MemoryStream();
            b.WriteByte(BlockStart);
            b.Write(BitConverter.GetBytes((ushort)n.Length), 0, 2);
            b.Write(n, 0, n.Length);
            b.Write(BitConverter.GetBytes((data == null) ? 0 : data.Length), 0, 4);
            if (data != null) b.Write(data, 0, data.Length);
            Write(b.ToArray());
        }

        // Asks the agent to answer: an empty PING block.
        public void Ping() { WriteDataBlock("PING", null); }

        // The reader of a session stops (within its wait of 200 ms) before the session closes: a
        // session opened next may get the same handle. A reader held up longer, or one blocked on a
        // stream, is not waited for.
        public void Dispose()
        {
            disposed = true;
            if (redirector == null) return;
            if (reader != null && reader != Thread.CurrentThread) reader.Join(1000);
            redirector.CloseSol();
        }
    }
}
