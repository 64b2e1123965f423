/*
 * Shows a VEC console in a form: the runtime is initialised, a VEC_ViewCtrl is docked in a shown
 * form, configured and initialised, and text is written between turning SilentRefresh on and off.
 * With a file argument the form is pumped briefly, captured from the screen to a PNG and closed.
 * Without one, a timer echoes buffered keys and Application.Run holds the form open until it
 * closes. Mouse events print the page and cell of each click.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;
using System.Windows.Forms;
using Garlelio;

namespace Example
{
    internal static class VecExample
    {
        // Opens a Form with a VEC_ViewCtrl, writes a few coloured lines, prints mouse clicks and
        // echoes typed keys. With a file name it saves a screenshot of the form there and exits.
        internal static int Run(string[] args)
        {
            var vi = new VEC_Init();
            vi.Init();
            Console.WriteLine("runtime version {0}, class version {1}", vi.Version(), vi.ClassVersion());
            Console.WriteLine("licence shown: {0}", vi.ShowLicense());
            var form = new Form { Text = "VEC", ClientSize = new Size(640, 400) };
            var view = new VEC_ViewCtrl { Dock = DockStyle.Fill };
            form.Controls.Add(view);
            view.OnVECMouseLButtonDown += (s, page, pixel, cell) => Console.WriteLine("left click on page {0} at cell {1},{2}", page, cell.X, cell.Y);
            view.OnVECMouseRButtonDown += (s, page, pixel, cell) => Console.WriteLine("right click on page {0} at cell {1},{2}", page, cell.X, cell.Y);
            form.Show();
            view.Configure(vi);
            view.Init(2);
            VEC_Control console = view.runtime;
            console.SilentRefresh = true;
            console.Write("Hello\n");
            string[] names = { "light blue", "light green", "light cyan", "light red", "pink", "yellow", "white" };
            for (int c = 1; c <= names.Length; c++)
            {
                // Colour numbers run from 9 to 15, paired with the names in order: c = 1 gives 9
                // for "light blue", c = 7 gives 15 for "white".
                console.TextColor = (byte)(c + 8);
                console.Write("colour " + c + ": " + names[c - 1] + "\n");
            }
            // The status line is written in colour 15 on background 1, then the background goes
            // back to 0.
            console.TextColor = 15;
            console.TextBackGroundColor = 1;
            console.Write(" " + console.NumberX + " x " + console.NumberY + " cells, click or type here ");
            console.TextBackGroundColor = 0;
            console.WriteChar(79, 24, 0x4E, '*');
            console.GotoXY(0, 12);
            console.SilentRefresh = false;
            if (args.Length > 0)
            {
                // Processing messages for 50 × 20 ms, about a second, lets the form paint before
                // its pixels are copied.
                for (int i = 0; i < 50; i++)
                {
                    Application.DoEvents();
                    Thread.Sleep(20);
                }
                using (var bmp = new Bitmap(form.ClientSize.Width, form.ClientSize.Height))
                {
                    using (Graphics g = Graphics.FromImage(bmp))
                    {
                        // CopyFromScreen copies whatever is on screen at the form's client area,
                        // including any window covering it.
                        g.CopyFromScreen(form.PointToScreen(Point.Empty), Point.Empty, bmp.Size);
                    }
                    bmp.Save(args[0], ImageFormat.Png);
                }
                Console.WriteLine("screenshot saved to {0}", args[0]);
                // On this path Application.Run is never entered; closing the form is enough.
                form.Close();
                return 0;
            }
            var keys = new System.Windows.Forms.Timer { Interval = 50 };
            keys.Tick += (s, e) =>
            {
                // Polled every 50 ms on the UI thread; a '\0' result is skipped, and any other
                // character is echoed back into the console.
                char k = console.BufferReadKey();
                if (k != '\0')
                {
                    console.Write(k.ToString());
                }
            };
            keys.Start();
            view.Focus();
            // Blocks until the form is closed, so the timer keeps running until then.
            Application.Run(form);
            return 0;
        }
    }
}
