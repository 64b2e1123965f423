// Stand-in for the VEC console runtime and its renderer: a plain console that
// lets the library's own code run. Each registered window holds pages of character cells with a
// cursor and colours; on WM_PAINT the active page is drawn into the window's control with
// System.Drawing; typed characters queue for the key reads; mouse messages, the wheel (flag 8),
// a new window size and the loss of focus go to the VEC_Control installed by message 1064.
// Licence calls go to Mxas.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Garlelio;

internal unsafe partial class Module1
{
    // Runtime global that VEC_Control reads; nothing in this stand-in depends on its value.
    internal static int dk;

    private sealed class VecPage
    {
        internal VECMODE mode;
        internal VECCONSOLECOLOR colormode;
        internal int cols, rows, x, y;
        internal byte[] ch, attr;
        internal byte color = 7, back;
        internal byte cursorbegin, cursorend;
        internal bool locked;
        internal Color[] palette = DefaultPalette();
    }

    private sealed class VecConsole
    {
        internal Dictionary<byte, VecPage> pages = new Dictionary<byte, VecPage>();
        internal int refs;
        internal byte active;
        internal uint flags;
        internal VEC_Control input;
        internal Size size;
        internal bool halt;
        internal IntPtr savedproc;
        internal Queue<byte> keys = new Queue<byte>();
        internal Dictionary<int, uint> mouse = new Dictionary<int, uint>();
    }

    private static readonly Dictionary<IntPtr, VecConsole> consoles = new Dictionary<IntPtr, VecConsole>();

    private static sbyte* vecclass;

    private static Color[] DefaultPalette()
    {
        int[] rgb = { 0x000000, 0x0000AA, 0x00AA00, 0x00AAAA, 0xAA0000, 0xAA00AA, 0xAA5500, 0xAAAAAA, 0x555555, 0x5555FF, 0x55FF55, 0x55FFFF, 0xFF5555, 0xFF55FF, 0xFFFF55, 0xFFFFFF };
        return Array.ConvertAll(rgb, c => Color.FromArgb(255, Color.FromArgb(c)));
    }

    internal static bool VEC_InitByMxAS(uint forceversion, bool loaddefaultiffail, bool p2)
    {
        return Mxas.Load();
    }

    internal static uint VEC_GetVersion()
    {
        return Mxas.Version;
    }

    internal static bool VEC_ShowLicense(void* hlic)
    {
        return Mxas.ShowLicense((IntPtr)hlic);
    }

    // Registers the console window class and returns its name.
    internal static sbyte* VEC_InitCtrl(HINSTANCE__* hinst, void* hlic, uint flags)
    {
        if (vecclass == null)
        {
            vecclass = cs("VEC_Console");
        }
        return vecclass;
    }

    // Makes the window a console, or takes one more reference on the console it already is;
    // false when the handle is no window.
    internal static bool refhwnd(HWND__* hwnd)
    {
        if (Window(hwnd) == null)
        {
            return false;
        }
        if (!consoles.ContainsKey((IntPtr)hwnd))
        {
            consoles[(IntPtr)hwnd] = new VecConsole { size = Window(hwnd).ClientSize };
        }
        consoles[(IntPtr)hwnd].refs++;
        return true;
    }

    // Drops a reference; the last one destroys the console.
    internal static void unrefhwndanddestroy(HWND__* hwnd)
    {
        VecConsole c = VecOf(hwnd);
        if (c != null && --c.refs == 0)
        {
            consoles.Remove((IntPtr)hwnd);
            Control.FromHandle((IntPtr)hwnd)?.Invalidate();
        }
    }

    private static VecConsole VecOf(HWND__* hwnd)
    {
        consoles.TryGetValue((IntPtr)hwnd, out VecConsole c);
        return c;
    }

    private static VecPage Page(HWND__* hwnd, byte page)
    {
        VecConsole c = VecOf(hwnd);
        VecPage p = null;
        c?.pages.TryGetValue(page, out p);
        return p;
    }

    // Redraws the window when the page is the visible one and not locked.
    private static void Changed(HWND__* hwnd, byte page)
    {
        VecConsole c = VecOf(hwnd);
        if (c != null && c.active == page && !c.pages[page].locked)
        {
            Control.FromHandle((IntPtr)hwnd)?.Invalidate();
        }
    }

    internal static bool VEC_CreatePage(HWND__* hwnd, byte page)
    {
        VecConsole c = VecOf(hwnd);
        if (c == null || c.pages.ContainsKey(page))
        {
            return false;
        }
        c.pages[page] = new VecPage();
        VEC_SwitchMode(hwnd, page, VECMODE.TEXT_8X16);
        return true;
    }

    // 80x25 cells in 8x16 mode, 80x50 in 8x8; the page is emptied. Returns 1 once switched.
    internal static int VEC_SwitchMode(HWND__* hwnd, byte page, VECMODE mode)
    {
        VecPage p = Page(hwnd, page);
        if (p == null || (mode != VECMODE.TEXT_8X16 && mode != VECMODE.TEXT_8X8))
        {
            return 0;
        }
        p.mode = mode;
        p.cols = 80;
        p.rows = mode == VECMODE.TEXT_8X16 ? 25 : 50;
        p.ch = new byte[p.cols * p.rows];
        p.attr = new byte[p.cols * p.rows];
        p.cursorbegin = (byte)(mode == VECMODE.TEXT_8X16 ? 14 : 6);
        p.cursorend = (byte)(p.cursorbegin + 1);
        VEC_ClearScreen(hwnd, page);
        return 1;
    }

    internal static void VEC_TextColor(HWND__* hwnd, byte page, byte color)
    {
        VecPage p = Page(hwnd, page);
        if (p != null)
        {
            p.color = (byte)(color & 15);
        }
    }

    internal static void VEC_TextBackGround(HWND__* hwnd, byte page, byte color)
    {
        VecPage p = Page(hwnd, page);
        if (p != null)
        {
            p.back = (byte)(color & 15);
        }
    }

    internal static void VEC_SetColorMode(HWND__* hwnd, byte page, VECCONSOLECOLOR mode)
    {
        VecPage p = Page(hwnd, page);
        if (p != null)
        {
            p.colormode = mode;
            Changed(hwnd, page);
        }
    }

    // Fills the page with blanks in the current colours and puts the cursor home.
    internal static void VEC_ClearScreen(HWND__* hwnd, byte page)
    {
        VecPage p = Page(hwnd, page);
        if (p != null)
        {
            for (int i = 0; i < p.ch.Length; i++)
            {
                p.ch[i] = 32;
                p.attr[i] = (byte)(p.color | p.back << 4);
            }
            p.x = p.y = 0;
            Changed(hwnd, page);
        }
    }

    internal static bool VEC_ActivePage(HWND__* hwnd, byte page)
    {
        VecConsole c = VecOf(hwnd);
        if (c == null || !c.pages.ContainsKey(page))
        {
            return false;
        }
        c.active = page;
        Changed(hwnd, page);
        return true;
    }

    // Writes at the cursor: a line feed starts the next line, a carriage return goes to its
    // start, the text wraps at the last column and the page scrolls up past the last row.
    internal static void VEC_WriteString(HWND__* hwnd, byte page, sbyte* text)
    {
        VecPage p = Page(hwnd, page);
        if (p == null || text == null)
        {
            return;
        }
        for (; *text != 0; text++)
        {
            byte b = (byte)*text;
            if (b == 13)
            {
                p.x = 0;
                continue;
            }
            if (b != 10)
            {
                p.ch[p.y * p.cols + p.x] = b;
                p.attr[p.y * p.cols + p.x] = (byte)(p.color | p.back << 4);
            }
            if (b == 10 || ++p.x == p.cols)
            {
                p.x = 0;
                if (++p.y == p.rows)
                {
                    p.y = p.rows - 1;
                    Array.Copy(p.ch, p.cols, p.ch, 0, p.ch.Length - p.cols);
                    Array.Copy(p.attr, p.cols, p.attr, 0, p.attr.Length - p.cols);
                    for (int i = p.ch.Length - p.cols; i < p.ch.Length; i++)
                    {
                        p.ch[i] = 32;
                        p.attr[i] = (byte)(p.color | p.back << 4);
                    }
                }
            }
        }
        Changed(hwnd, page);
    }

    // The colour byte holds the text colour in its low half and the background in its high half.
    internal static void VEC_PutChar2(HWND__* hwnd, byte page, int x, int y, byte ch, byte color)
    {
        VecPage p = Page(hwnd, page);
        if (p != null && x >= 0 && y >= 0 && x < p.cols && y < p.rows)
        {
            p.ch[y * p.cols + x] = ch;
            p.attr[y * p.cols + x] = color;
            Changed(hwnd, page);
        }
    }

    internal static void VEC_GotoXY(HWND__* hwnd, byte page, int x, int y)
    {
        VecPage p = Page(hwnd, page);
        if (p != null && x >= 0 && y >= 0 && x < p.cols && y < p.rows)
        {
            p.x = x;
            p.y = y;
            Changed(hwnd, page);
        }
    }

    // The cursor covers the scan lines begin to end of its cell; begin above end hides it.
    internal static void VEC_DefineCursor(HWND__* hwnd, byte page, byte begin, byte end)
    {
        VecPage p = Page(hwnd, page);
        if (p != null)
        {
            p.cursorbegin = begin;
            p.cursorend = end;
            Changed(hwnd, page);
        }
    }

    internal static bool VEC_LoadDefaultRGBPalette(HWND__* hwnd, byte page)
    {
        VecPage p = Page(hwnd, page);
        if (p == null)
        {
            return false;
        }
        p.palette = DefaultPalette();
        Changed(hwnd, page);
        return true;
    }

    // A locked page is not redrawn; unlocking draws it again.
    internal static void VEC_LockScreen(HWND__* hwnd, byte page, bool locked)
    {
        VecPage p = Page(hwnd, page);
        if (p != null)
        {
            p.locked = locked;
            Changed(hwnd, page);
        }
    }

    internal static void VEC_ProcessMessage(bool wait)
    {
        Application.DoEvents();
    }

    // Waits for a typed character, pumping messages, unless the wait is halted (message 1065).
    internal static int VEC_ReadKeyChar(HWND__* hwnd)
    {
        VecConsole c = VecOf(hwnd);
        while (c != null && c.keys.Count == 0 && !c.halt && consoles.ContainsKey((IntPtr)hwnd))
        {
            Application.DoEvents();
            Thread.Sleep(10);
        }
        return c != null && c.keys.Count > 0 ? c.keys.Dequeue() : 0;
    }

    internal static int VEC_BufferReadKey(HWND__* hwnd)
    {
        VecConsole c = VecOf(hwnd);
        return c != null && c.keys.Count > 0 ? c.keys.Dequeue() : 0;
    }

    // The cell of the last mouse message of that kind, x in the low half and y in the high half;
    // uint.MaxValue when there was none.
    internal static uint VEC_InputMouse(HWND__* hwnd, int msg)
    {
        VecConsole c = VecOf(hwnd);
        return c != null && c.mouse.TryGetValue(msg, out uint cell) ? cell : uint.MaxValue;
    }

    internal static int GiveConsole(HWND__* hwnd, uint msg, IntPtr wParam, IntPtr lParam)
    {
        return (int)ConsoleMessage(hwnd, msg, wParam, lParam);
    }

    // The window procedure RefCtrl installs: the console answers its own messages (painting and
    // the 0x400-0x800 range) and hands the others on to the procedure saved by message 1068.
    internal static IntPtr WindowProcConsole1(HWND__* hwnd, uint msg, IntPtr wParam, IntPtr lParam)
    {
        IntPtr res = ConsoleMessage(hwnd, msg, wParam, lParam);
        VecConsole c = VecOf(hwnd);
        bool own = msg == 15 || msg == 20 || msg == 133 || (msg >= 0x400 && msg <= 0x800);
        if (!own && c != null && c.savedproc != IntPtr.Zero)
        {
            res = CallWindowProc((void*)c.savedproc, hwnd, msg, wParam, lParam);
        }
        return res;
    }

    private static IntPtr ConsoleMessage(HWND__* hwnd, uint msg, IntPtr wParam, IntPtr lParam)
    {
        VecConsole c = VecOf(hwnd);
        VecPage p = c == null ? null : Page(hwnd, c.active);
        if (c == null)
        {
            return IntPtr.Zero;
        }
        uint page = (uint)wParam.ToInt64();
        switch (msg)
        {
            case 15: // WM_PAINT
            case 133: // WM_NCPAINT: the window has no frame to draw
                Paint(hwnd, msg, wParam, lParam, msg == 15 ? p : null);
                return IntPtr.Zero;
            case 20: // WM_ERASEBKGND: the page covers the whole window
                return (IntPtr)1;
            case 0x102: // WM_CHAR
                c.keys.Enqueue((byte)page);
                return IntPtr.Zero;
            case 8: // WM_KILLFOCUS
                c.input?.Trigger_Input1(c.active, VEC_Msg_Input.KILLFOCUS, Point.Empty, Point.Empty);
                return IntPtr.Zero;
            case 5: // WM_SIZE: the page keeps its cells, stretched over the new size
            case 0x47: // WM_WINDOWPOSCHANGED: Mono sends it in place of WM_SIZE (and on moves)
                Size now = Control.FromHandle((IntPtr)hwnd).ClientSize;
                if (p != null && now != c.size)
                {
                    c.size = now;
                    c.input?.Trigger_OnReSize(c.active, new Point(p.cols, p.rows));
                }
                return IntPtr.Zero;
            case 0x20A: // WM_MOUSEWHEEL, when flag 8 (InputMouseWheel) is on
                if ((c.flags & 8u) != 0)
                {
                    c.input?.Trigger_InputWheelMouse(c.active, (uint)wParam.ToInt64());
                }
                return IntPtr.Zero;
            case 1047: // size of a page
                return Page(hwnd, (byte)page) is VecPage sp ? (IntPtr)(sp.cols | sp.rows << 16) : IntPtr.Zero;
            case 1069: // cursor of a page
                return Page(hwnd, (byte)page) is VecPage cp ? (IntPtr)(cp.x | cp.y << 16) : IntPtr.Zero;
            case 1066: // flags
                c.flags = (uint)lParam.ToInt64();
                return (IntPtr)c.flags;
            case 1064: // input target: a GCHandle to the VEC_Control
                c.input = GCHandle.FromIntPtr(wParam).Target as VEC_Control;
                return (IntPtr)(c.input != null ? 1 : 0);
            case 1065: // halt the key wait
                c.halt = lParam != IntPtr.Zero;
                return IntPtr.Zero;
            case 1068: // saved window procedure
                c.savedproc = lParam;
                return IntPtr.Zero;
        }
        if (msg >= 0x200 && msg <= 0x205 && p != null)
        {
            Control ctl = Control.FromHandle((IntPtr)hwnd);
            Point pixel = new Point((short)(lParam.ToInt64() & 0xFFFF), (short)((lParam.ToInt64() >> 16) & 0xFFFF));
            Size size = ctl.ClientSize;
            Point cell = new Point(Math.Max(0, Math.Min(p.cols - 1, pixel.X * p.cols / Math.Max(1, size.Width))), Math.Max(0, Math.Min(p.rows - 1, pixel.Y * p.rows / Math.Max(1, size.Height))));
            c.mouse[(int)msg] = (uint)(cell.X | cell.Y << 16);
            c.input?.Trigger_Input1(c.active, (VEC_Msg_Input)msg, pixel, cell);
        }
        return IntPtr.Zero;
    }

    // Under Mono, XplatUI's paint start and end play the part of BeginPaint and EndPaint: they
    // give the window's paint surface and mark the window as painted. Mono hands a message to the
    // control's own procedure before the one RefCtrl put in place, so the control may have marked
    // itself painted already: the page is drawn over the whole surface, whatever is left to paint.
    private static readonly Type xplatui = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUI");

    private static void Paint(HWND__* hwnd, uint msg, IntPtr wParam, IntPtr lParam, VecPage p)
    {
        Control ctl = Control.FromHandle((IntPtr)hwnd);
        if (xplatui == null)
        {
            using (Graphics g = ctl.CreateGraphics())
            {
                Draw(ctl, p, g);
            }
            return;
        }
        const System.Reflection.BindingFlags any = System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic;
        object[] args = { Message.Create((IntPtr)hwnd, (int)msg, wParam, lParam), (IntPtr)hwnd, msg == 15 };
        PaintEventArgs e = (PaintEventArgs)xplatui.GetMethod("PaintEventStart", any).Invoke(null, args);
        e.Graphics.ResetClip();
        Draw(ctl, p, e.Graphics);
        xplatui.GetMethod("PaintEventEnd", any).Invoke(null, new object[] { args[0], (IntPtr)hwnd, msg == 15, e });
    }

    // Draws the page over the whole client area, each cell in its colours, then the cursor.
    private static void Draw(Control ctl, VecPage p, Graphics target)
    {
        Size size = ctl.ClientSize;
        if (p == null || size.Width <= 0 || size.Height <= 0)
        {
            return;
        }
        float cw = size.Width / (float)p.cols, ch = size.Height / (float)p.rows;
        Color[] pal = p.palette;
        if (p.colormode != VECCONSOLECOLOR.COLOR)
        {
            pal = Array.ConvertAll(pal, k => { int l = (k.R * 30 + k.G * 59 + k.B * 11) / 100; return Color.FromArgb(l, l, l); });
        }
        using (Bitmap bmp = new Bitmap(size.Width, size.Height))
        using (Graphics g = Graphics.FromImage(bmp))
        using (Font font = new Font(FontFamily.GenericMonospace, ch * 0.75f, GraphicsUnit.Pixel))
        {
            for (int y = 0; y < p.rows; y++)
            {
                for (int x = 0; x < p.cols; x++)
                {
                    byte a = p.attr[y * p.cols + x], k = p.ch[y * p.cols + x];
                    using (SolidBrush back = new SolidBrush(pal[a >> 4]))
                    {
                        g.FillRectangle(back, x * cw, y * ch, cw + 1, ch + 1);
                    }
                    if (k != 32 && k != 0)
                    {
                        using (SolidBrush fore = new SolidBrush(pal[a & 15]))
                        {
                            g.DrawString(((char)k).ToString(), font, fore, x * cw - cw * 0.2f, y * ch);
                        }
                    }
                }
            }
            int lines = p.mode == VECMODE.TEXT_8X8 ? 8 : 16;
            if (p.cursorbegin <= p.cursorend)
            {
                using (SolidBrush cur = new SolidBrush(pal[p.color]))
                {
                    g.FillRectangle(cur, p.x * cw, p.y * ch + p.cursorbegin * ch / lines, cw, (p.cursorend - p.cursorbegin + 1) * ch / lines);
                }
            }
            target.DrawImage(bmp, 0, 0);
        }
    }
}
