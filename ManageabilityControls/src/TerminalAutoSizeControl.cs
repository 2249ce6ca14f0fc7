using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace ManageabilityControls
{
    /// <summary>
    /// A serial terminal's screen, 80 (or 132) columns by 25 rows: the characters, their colours and the
    /// cursor, changed by what the managed computer sends. Besides text it follows CR, LF,
    /// backspace, tab and the ANSI sequences ESC [ n;m H or f (cursor to row n, column m), A, B,
    /// C, D (cursor up, down, right, left), J (2: clear the screen, 0: to its end), K (clear to
    /// the end of the line) and m (colours 30-37 and 40-47, 1 bright, 7 reverse, 0 normal). With
    /// UTF8TerminalEmulation (VT100) the bytes are UTF-8; otherwise each is a character of the
    /// PC character set (code page 437).
    /// </summary>
    public class TerminalControl
    {
        public const int Rows = 25;
        public int Columns { get; private set; }
        public bool UTF8TerminalEmulation;
        public event EventHandler Changed;
        public int CursorX, CursorY;

        internal char[,] text;
        internal byte[,] colors; // foreground in the low four bits, background in the high
        private byte color = 7;
        private List<byte> escape; // the sequence after ESC, while one comes in
        private Decoder utf8 = Encoding.UTF8.GetDecoder();
        private static Encoding pc = Encoding.GetEncoding(437);

        public TerminalControl() { SetColumns(80); }

        // The screen's width; it is cleared.
        public void SetColumns(int columns)
        {
            lock (this) { Columns = columns; text = new char[Rows, columns]; colors = new byte[Rows, columns]; }
            ResetScreen();
        }

        public void ResetScreen()
        {
            lock (this)
            {
                color = 7;
                Clear(0, Rows * Columns);
                CursorX = CursorY = 0;
                escape = null;
            }
            OnChanged();
        }

        public string GetLine(int row) { lock (this) { char[] line = new char[Columns]; for (int x = 0; x < Columns; x++) line[x] = text[row, x]; return new string(line); } }

        public void ProcessData(byte[] data)
        {
            lock (this)
            {
                char[] chars = new char[data.Length * 2];
                int n = 0;
                foreach (byte b in data)
                {
                    if (escape != null || b == 0x1B) { Escape(b); continue; }
                    if (b < 0x20) { Control(b); continue; }
                    if (UTF8TerminalEmulation) n = utf8.GetChars(new[] { b }, 0, 1, chars, 0);
                    else { chars[0] = pc.GetChars(new[] { b })[0]; n = 1; }
                    for (int i = 0; i < n; i++) Put(chars[i]);
                }
            }
            OnChanged();
        }

        private void OnChanged() { if (Changed != null) Changed(this, EventArgs.Empty); }

        private void Control(byte b)
        {
            switch (b)
            {
                case (byte)'\r': CursorX = 0; break;
                case (byte)'\n': LineFeed(); break;
                case 8: if (CursorX > 0) CursorX--; break;
                case (byte)'\t': CursorX = Math.Min(Columns - 1, (CursorX / 8 + 1) * 8); break;
            }
        }

        private void Put(char c)
        {
            if (CursorX >= Columns) { CursorX = 0; LineFeed(); }
            text[CursorY, CursorX] = c;
            colors[CursorY, CursorX] = color;
            CursorX++;
        }

        private void LineFeed()
        {
            if (++CursorY < Rows) return;
            CursorY = Rows - 1;
            Array.Copy(text, Columns, text, 0, (Rows - 1) * Columns);
            Array.Copy(colors, Columns, colors, 0, (Rows - 1) * Columns);
            Clear((Rows - 1) * Columns, Columns);
        }

        // Blanks count cells from the cell numbered start (row * Columns + column).
        private void Clear(int start, int count)
        {
            for (int i = start; i < start + count; i++) { text[i / Columns, i % Columns] = ' '; colors[i / Columns, i % Columns] = color; }
        }

        private void Escape(byte b)
        {
            if (escape == null) { escape = new List<byte>(); return; }
            escape.Add(b);
            if (escape[0] != '[') { escape = null; return; }
            if (escape.Count == 1 || (b >= '0' && b <= '9') || b == ';') return;
            string[] p = Encoding.ASCII.GetString(escape.ToArray(), 1, escape.Count - 2).Split(';');
            escape = null;
            Func<int, int, int> arg = (i, d) => { int v; return (i < p.Length && int.TryParse(p[i], out v)) ? v : d; };
            switch ((char)b)
            {
                case 'H': case 'f': CursorY = Math.Min(Rows, Math.Max(1, arg(0, 1))) - 1; CursorX = Math.Min(Columns, Math.Max(1, arg(1, 1))) - 1; break;
                case 'A': CursorY = Math.Max(0, CursorY - arg(0, 1)); break;
                case 'B': CursorY = Math.Min(Rows - 1, CursorY + arg(0, 1)); break;
                case 'C': CursorX = Math.Min(Columns - 1, CursorX + arg(0, 1)); break;
                case 'D': CursorX = Math.Max(0, CursorX - arg(0, 1)); break;
                case 'J': if (arg(0, 0) == 2) Clear(0, Rows * Columns); else Clear(CursorY * Columns + CursorX, Rows * Columns - CursorY * Columns - CursorX); break;
                case 'K': Clear(CursorY * Columns + CursorX, Columns - CursorX); break;
                case 'm':
                    for (int i = 0; i < p.Length; i++)
                    {
                        int v = arg(i, 0);
                        if (v == 0) color = 7;
                        else if (v == 1) color |= 8;
                        else if (v == 7) color = (byte)((color & 0x0F) << 4 | color >> 4);
                        else if (v >= 30 && v <= 37) color = (byte)((color & 0xF8) | (v - 30));
                        else if (v >= 40 && v <= 47) color = (byte)((color & 0x0F) | (v - 40) << 4);
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Shows a TerminalControl, the font scaled so that its columns and 25 rows fill the
    /// control. Its key events are the user's typing.
    /// </summary>
    public class TerminalAutoSizeControl : Control
    {
        static readonly Color[] Palette = { Color.Black, Color.Maroon, Color.Green, Color.Olive, Color.Navy, Color.Purple, Color.Teal, Color.Silver,
            Color.Gray, Color.Red, Color.Lime, Color.Yellow, Color.Blue, Color.Fuchsia, Color.Aqua, Color.White };

        public TerminalControl Terminal = new TerminalControl();

        public TerminalAutoSizeControl()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
            Terminal.Changed += delegate { if (IsHandleCreated) BeginInvoke(new MethodInvoker(Invalidate)); };
        }

        // Arrows and tab are typed to the terminal, not used to move between controls, and
        // characters are typed to it, not taken by the menus as their keys.
        protected override bool IsInputKey(Keys keyData) { return true; }

        protected override bool IsInputChar(char charCode) { return true; }

        protected override void OnMouseDown(MouseEventArgs e) { Focus(); base.OnMouseDown(e); }

        protected override void OnPaint(PaintEventArgs e)
        {
            float cellWidth = (float)ClientSize.Width / Terminal.Columns, cellHeight = (float)ClientSize.Height / TerminalControl.Rows;
            if (cellWidth < 1 || cellHeight < 1) return;
            using (Font font = new Font(Font.FontFamily, Math.Max(1, Math.Min(cellHeight * 0.7f, cellWidth * 1.15f)), GraphicsUnit.Pixel))
            lock (Terminal)
            {
                for (int y = 0; y < TerminalControl.Rows; y++)
                    for (int x = 0; x < Terminal.Columns; x++)
                    {
                        byte c = Terminal.colors[y, x];
                        if ((c >> 4) != 0) using (Brush back = new SolidBrush(Palette[c >> 4])) e.Graphics.FillRectangle(back, x * cellWidth, y * cellHeight, cellWidth, cellHeight);
                        if (Terminal.text[y, x] != ' ') using (Brush fore = new SolidBrush(Palette[c & 0x0F])) e.Graphics.DrawString(Terminal.text[y, x].ToString(), font, fore, x * cellWidth, y * cellHeight, StringFormat.GenericTypographic);
                    }
                if (Focused) e.Graphics.FillRectangle(Brushes.Silver, Terminal.CursorX * cellWidth, (Terminal.CursorY + 1) * cellHeight - 2, cellWidth, 2);
            }
        }
    }
}
