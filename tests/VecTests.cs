/*
 * Runs the VEC text console inside real WinForms windows and checks it both by its state and by
 * pixels read back from the screen. VEC_ViewCtrl exposes the console as runtime once it has been
 * given an initialised VEC_Init through Configure and then Init. VEC_Control can instead take over
 * an ordinary Panel through SetCtrl and RefCtrl. Input is fed either straight into WndProc or
 * through the window's full message path. Screenshots need the form shown and messages pumped
 * first. The grid is 80 by 25 cells over 640 by 400 pixels, so one cell is 8 by 16.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Garlelio;
using Xunit;

public class VecTests
{
    // The control, with a way to hand it a window message as the system would.
    private class View : VEC_ViewCtrl
    {
        /// <summary>
        /// Packs x into the low 16 bits of lParam and y into the high 16, as mouse messages carry
        /// them, and calls WndProc directly rather than through the message queue.
        /// </summary>
        public int Send(int msg, int wParam, int x, int y)
        {
            Message m = Message.Create(Handle, msg, (IntPtr)wParam, (IntPtr)(x | y << 16));
            WndProc(ref m);
            return (int)m.Result;
        }
    }

    private static Form Show(View view)
    {
        // 640 by 400 pixels at the screen origin, so the view maps onto 80 by 25 cells of 8 by 16.
        var form = new Form { ClientSize = new Size(640, 400), StartPosition = FormStartPosition.Manual, Location = new Point(0, 0) };
        view.Dock = DockStyle.Fill;
        form.Controls.Add(view);
        form.Show();
        Pump();
        return form;
    }

    /// <summary>
    /// About 200 ms of message processing, so pending layout and paint messages run before a
    /// screenshot or a check.
    /// </summary>
    private static void Pump()
    {
        for (int i = 0; i < 20; i++)
        {
            Application.DoEvents();
            Thread.Sleep(10);
        }
    }

    private static Bitmap Screenshot(Control c)
    {
        Pump();
        var bmp = new Bitmap(c.Width, c.Height);
        using (Graphics g = Graphics.FromImage(bmp))
        {
            // Copies from the screen itself, so the form must be visible and not covered by other
            // windows.
            g.CopyFromScreen(c.PointToScreen(Point.Empty), Point.Empty, bmp.Size);
        }
        return bmp;
    }

    // True when some pixel of r is light grey or white, as text in colours 7 and 15 is.
    private static bool Lit(Bitmap bmp, Rectangle r)
    {
        for (int x = r.Left; x < r.Right; x++)
        {
            for (int y = r.Top; y < r.Bottom; y++)
            {
                Color k = bmp.GetPixel(x, y);
                // A pixel counts when all three channels exceed 100.
                if (Math.Min(k.R, Math.Min(k.G, k.B)) > 100)
                {
                    return true;
                }
            }
        }
        return false;
    }

    // A console that records its resize and wheel triggers.
    private class Recorder : VEC_Control
    {
        public List<string> seen = new List<string>();

        public override bool Trigger_OnReSize(int page, Point pepos)
        {
            seen.Add("size " + page + " " + pepos.X + "," + pepos.Y);
            return true;
        }

        public override bool Trigger_InputWheelMouse(int page, uint param)
        {
            // The wheel delta is the high word of param; the short cast keeps -120 negative.
            seen.Add("wheel " + page + " " + (short)(param >> 16));
            return true;
        }
    }

    // A Form with an ordinary Panel that RefCtrl makes a console.
    private static Recorder InPanel(Form form, Panel panel)
    {
        panel.Size = new Size(640, 400);
        form.Controls.Add(panel);
        form.Show();
        Pump();
        // The console shares the runtime's licence; SetCtrl binds it to the panel on page 1 and
        // RefCtrl makes it draw there.
        var c = new Recorder { License = Runtime().License };
        c.SetCtrl(panel, 1);
        Assert.True(c.RefCtrl());
        c.InstallMouseInput(true);
        return c;
    }

    // Hands a message to the window as the system would, through every procedure set on it.
    private static void Post(Control c, int msg, int wParam)
    {
        Type xplatui = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUI");
        Type m = typeof(Control).Assembly.GetType("System.Windows.Forms.Msg");
        // Calls the non-public static SendMessage of the internal XplatUI type through reflection,
        // so the message passes through every procedure on the window rather than a single
        // WndProc.
        xplatui.GetMethod("SendMessage", BindingFlags.Static | BindingFlags.NonPublic, null, new[] { typeof(IntPtr), m, typeof(IntPtr), typeof(IntPtr) }, null).Invoke(null, new object[] { c.Handle, Enum.ToObject(m, msg), (IntPtr)wParam, IntPtr.Zero });
    }

    private static VEC_Init Runtime()
    {
        var vi = new VEC_Init();
        Assert.True(vi.Init());
        return vi;
    }

    [Fact]
    public void InitReportsVersionsAndRefusesTheLicence()
    {
        using (VEC_Init vi = Runtime())
        {
            Assert.True(vi.Version() >= 516u);
            Assert.Equal(516u, vi.ClassVersion());
            Assert.Equal(516u, Class_VEC_Version.Version());
            Assert.False(vi.ShowLicense());
        }
    }

    [Fact]
    public void ViewBeforeInitPaintsItsFrameAndInitNeedsConfigure()
    {
        var view = new View();
        using (Form form = Show(view))
        {
            using (Bitmap bmp = Screenshot(view))
            {
                // Before Init the view paints a red frame; pixel (0,200) lies on its left edge.
                Color frame = bmp.GetPixel(0, 200);
                Assert.True(frame.R > 200 && frame.G < 50 && frame.B < 50, frame.ToString());
            }
            // Init without Configure throws and leaves runtime null.
            Assert.Throws<VEC_Exception>(() => view.Init(1));
            Assert.Null(view.runtime);
        }
    }

    [Fact]
    public void InitedConsoleWritesAndKeepsItsCursor()
    {
        var view = new View();
        using (Form form = Show(view))
        {
            int inited = 0;
            view.OnVECInited += s => inited++;
            view.Configure(Runtime());
            // Init(2) creates two pages, so ActivePage accepts 0 and 1 and refuses 2; OnVECInited
            // fires once.
            view.Init(2);
            VEC_Control c = view.runtime;
            Assert.Equal(1, inited);
            Assert.True(c.ActivePage(1));
            Assert.False(c.ActivePage(2));
            Assert.True(c.ActivePage(0));
            Assert.Equal(80, c.NumberX);
            Assert.Equal(25, c.NumberY);
            Assert.True(c.Write("Hello"));
            Assert.Equal(5, c.X);
            Assert.Equal(0, c.Y);
            // Five characters 8 pixels wide end at x 40, so the text lights the first 40 pixels
            // and nothing from x 48 on.
            using (Bitmap bmp = Screenshot(view))
            {
                Assert.True(Lit(bmp, new Rectangle(0, 0, 40, 16)));
                Assert.False(Lit(bmp, new Rectangle(48, 0, 40, 16)));
            }
            // From column 78, 'a' and 'b' fill columns 78 and 79 and 'c' wraps to (0,4), leaving
            // the cursor at (1,4).
            Assert.True(c.GotoXY(78, 3));
            c.Write("abc");
            Assert.Equal(1, c.X);
            Assert.Equal(4, c.Y);
            c.TextColor = 14;
            c.TextBackGroundColor = 1;
            // ClearScreen fills the screen with the background colour and returns the cursor to
            // column 0.
            c.ClearScreen();
            Assert.Equal(0, c.X);
            // Attribute 0x40 paints the last cell red; pixel (636,396) lies in column 79 (x 632 to
            // 639) and row 24 (y 384 to 399).
            Assert.True(c.WriteChar(79, 24, 0x40, ' '));
            using (Bitmap bmp = Screenshot(view))
            {
                Color back = bmp.GetPixel(100, 100), red = bmp.GetPixel(636, 396);
                Assert.True(back.B > 150 && back.R < 50, back.ToString());
                Assert.True(red.R > 150 && red.B < 50, red.ToString());
                Assert.False(Lit(bmp, new Rectangle(0, 0, 40, 16)));
            }
            // The 8x8 mode gives 400 / 8 = 50 rows, on the active page only; page 1 keeps 25.
            Assert.Equal(1, c.SetMode(VEC_TextMode.c8x8));
            Assert.Equal(50, c.NumberY);
            c.Page = 1;
            Assert.Equal(25, c.NumberY);
        }
    }

    [Fact]
    public void MouseMessagesRaiseTheirEventsAndKeysAreRead()
    {
        var view = new View();
        using (Form form = Show(view))
        {
            view.Configure(Runtime());
            view.Init(1);
            var seen = new List<string>();
            view.OnVECMouseLButtonDown += (s, page, px, cell) => seen.Add("ld " + page + " " + px.X + "," + px.Y + " " + cell.X + "," + cell.Y);
            view.OnVECMouseLButtonUp += (s, page, px, cell) => seen.Add("lu " + cell.X + "," + cell.Y);
            view.OnVECMouseRButtonDown += (s, page, px, cell) => seen.Add("rd " + cell.X + "," + cell.Y);
            view.OnVECMouseRButtonUp += (s, page, px, cell) => seen.Add("ru " + cell.X + "," + cell.Y);
            view.OnVECMouseMove += (s, page, px, cell) => seen.Add("mv " + cell.X + "," + cell.Y);
            view.OnVECRequestKillFocus += s => seen.Add("kf");
            // Standard Windows codes for left button down and up, right button down and up, mouse
            // move and kill focus. The cell is pixel / (8,16), so (100,50) is (12,3), (639,399) is
            // (79,24), (8,16) is (1,1) and (320,200) is (40,12).
            view.Send(0x201, 1, 100, 50);
            view.Send(0x202, 0, 100, 50);
            view.Send(0x204, 2, 639, 399);
            view.Send(0x205, 0, 8, 16);
            view.Send(0x200, 0, 320, 200);
            view.Send(0x0008, 0, 0, 0);
            Assert.Equal(new[] { "ld 0 100,50 12,3", "lu 12,3", "rd 79,24", "ru 1,1", "mv 40,12", "kf" }, seen);
            // ReadMouse returns the last cell seen for the given message kind, and (0,0) for a
            // kind never received.
            Assert.Equal(new Point(12, 3), view.runtime.ReadMouse(VEC_Msg_Input.LBUTTONDOWN));
            Assert.Equal(new Point(0, 0), view.runtime.ReadMouse(VEC_Msg_Input.LBUTTONDBLCLK));
            // 0x102 is the character message; ReadKey takes 'k', BufferReadKey takes the second
            // character, then gives '\0' once the buffer is empty.
            view.Send(0x102, 'k', 0, 0);
            view.Send(0x102, 0xE9, 0, 0);
            Assert.Equal('k', view.runtime.ReadKey());
            Assert.Equal('\u00E9', view.runtime.BufferReadKey());
            Assert.Equal('\0', view.runtime.BufferReadKey());
            // Once the key loop is halted, ReadKey returns '\0'.
            view.runtime.HaltLoopInputKey(true);
            Assert.Equal('\0', view.runtime.ReadKey());
        }
    }

    [Fact]
    public void ControlWithoutConsoleThrowsOrAnswersFalse()
    {
        var c = new VEC_Control();
        // A control never given a console throws while Exception is true; with it false the calls
        // return false, and SetMode returns -1.
        Assert.Throws<VEC_Exception>(() => c.IsC());
        Assert.Throws<VEC_Exception>(() => c.Write("x"));
        Assert.Throws<VEC_Exception>(() => c.RefCtrlForView());
        c.Exception = false;
        Assert.False(c.IsC());
        Assert.False(c.Write("x"));
        Assert.False(c.GotoXY(1, 1));
        Assert.False(c.WriteChar(0, 0, 7, 'a'));
        Assert.False(c.ActivePage(0));
        Assert.Equal(-1, c.SetMode(VEC_TextMode.c8x8));
        Assert.False(c.RefCtrlForView());
    }

    [Fact]
    public void DisposeReleasesTheConsoleAndItsWindow()
    {
        var view = new View();
        using (Form form = Show(view))
        {
            view.Configure(Runtime());
            view.Init(1);
            VEC_Control c = view.runtime;
            // Disposing the console zeroes its handle and also disposes the view that holds it.
            c.Dispose();
            Assert.Equal(IntPtr.Zero, c.Handle);
            Assert.True(view.IsDisposed);
        }
    }

    [Fact]
    public void RefCtrlDrawsTheConsoleInAPanelUntilUnref()
    {
        using (var form = new Form { ClientSize = new Size(640, 400), StartPosition = FormStartPosition.Manual, Location = new Point(0, 0) })
        {
            var panel = new Panel();
            Recorder c = InPanel(form, panel);
            c.TextColor = 14;
            c.Write("yellow text on the console");
            // Counts yellow pixels, with high red and green and low blue, over the first 240 by 16
            // pixels, the start of row 0.
            Func<int> yellow = () =>
            {
                int n = 0;
                using (Bitmap bmp = Screenshot(panel))
                {
                    for (int x = 0; x < 240; x++)
                    {
                        for (int y = 0; y < 16; y++)
                        {
                            Color k = bmp.GetPixel(x, y);
                            n += k.R > 200 && k.G > 200 && k.B < 120 ? 1 : 0;
                        }
                    }
                }
                return n;
            };
            Assert.True(yellow() > 50);
            // A second RefCtrl still returns true. UnrefCtrl stops the console drawing into the
            // panel, so no yellow remains.
            Assert.True(c.RefCtrl());
            Assert.True(c.UnrefCtrl());
            Assert.Equal(0, yellow());
        }
    }

    [Fact]
    public void ResizingThePanelReachesOnReSize()
    {
        using (var form = new Form())
        {
            var panel = new Panel();
            Recorder c = InPanel(form, panel);
            // Moving the panel reports nothing; resizing does, on page 0, with the grid still 80
            // by 25.
            panel.Location = new Point(5, 5);
            Pump();
            Assert.Empty(c.seen);
            panel.Size = new Size(320, 200);
            Pump();
            Assert.Equal(new[] { "size 0 80,25" }, c.seen);
        }
    }

    [Fact]
    public void WheelReachesItsTriggerOnlyWhenInputMouseWheelIsOn()
    {
        using (var form = new Form())
        {
            var panel = new Panel();
            Recorder c = InPanel(form, panel);
            // 120 << 16 puts the wheel delta in the high word. This first turn is dropped while
            // InputMouseWheel is off, so only the -120 turn is recorded.
            Post(panel, 0x20A, 120 << 16);
            c.InputMouseWheel = true;
            Post(panel, 0x20A, -120 << 16);
            Assert.Equal(new[] { "wheel 0 -120" }, c.seen);
        }
    }
}
