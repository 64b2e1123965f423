// Stand-in for the Windows system libraries (kernel32, user32) and the C runtime that the parts
// call. Under Mono these DLLs do not exist, so each function the library calls is written here
// in managed code with the name and signature its callers use.
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;

internal unsafe partial class Module1
{
    [ThreadStatic]
    private static uint lastError;

    internal static uint GetLastError()
    {
        return lastError;
    }

    internal static void SetLastError(uint p0)
    {
        lastError = p0;
    }

    // Starts the program named first on the command line (quoted or up to the first space, looked
    // up on the PATH when it has no folder) with the rest as its arguments. Returns a value above 31 on success, else a Windows error code.
    internal static int WinExec(IntPtr cmdLine, uint cmdShow)
    {
        string line = (Marshal.PtrToStringAnsi(cmdLine) ?? "").Trim();
        string file, args;
        if (line.StartsWith("\""))
        {
            int end = line.IndexOf('"', 1);
            file = end < 0 ? line.Substring(1) : line.Substring(1, end - 1);
            args = end < 0 ? "" : line.Substring(end + 1).Trim();
        }
        else
        {
            int sp = line.IndexOf(' ');
            file = sp < 0 ? line : line.Substring(0, sp);
            args = sp < 0 ? "" : line.Substring(sp + 1);
        }
        if (file.Length == 0)
        {
            return 2; // ERROR_FILE_NOT_FOUND
        }
        try
        {
            Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false });
            return 33;
        }
        catch (Win32Exception e)
        {
            return e.NativeErrorCode > 31 ? 11 : e.NativeErrorCode; // 11: ERROR_BAD_FORMAT
        }
    }

    internal static void* @new(uint p0)
    {
        return Marshal.AllocHGlobal((int)Math.Max(p0, 1u)).ToPointer();
    }

    internal static void delete(void* p0)
    {
        if (p0 != null)
        {
            Marshal.FreeHGlobal((IntPtr)p0);
        }
    }

    internal static void* malloc(uint p0)
    {
        return @new(p0);
    }

    internal static void free(void* p0)
    {
        delete(p0);
    }

    internal static void* memset(void* destination, int value, uint size)
    {
        for (uint i = 0; i < size; i++)
        {
            ((byte*)destination)[i] = (byte)value;
        }
        return destination;
    }

    internal static void* memcpy(void* destination, void* source, uint size)
    {
        Buffer.MemoryCopy(source, destination, size, size);
        return destination;
    }

    internal static uint strlen(sbyte* text)
    {
        uint n = 0;
        while (text[n] != 0)
        {
            n++;
        }
        return n;
    }

    internal static uint wcslen(char* text)
    {
        uint n = 0;
        while (text[n] != '\0')
        {
            n++;
        }
        return n;
    }

    internal static char* wcscpy(char* destination, char* source)
    {
        uint n = wcslen(source);
        memcpy(destination, source, (n + 1) * 2);
        return destination;
    }

    // No desktop to show a box on: caption and text go to standard error. Answers IDOK.
    internal static int MessageBoxA(HWND__* p0, sbyte* p1, sbyte* p2, uint p3)
    {
        Console.Error.WriteLine("{0}: {1}", new string(p2), new string(p1));
        return 1;
    }

    // For callers that name the pointer's type, as in delete<sbyte>(p).
    internal static void delete<T>(T* p0) where T : unmanaged
    {
        delete((void*)p0);
    }

    internal static void GetSystemTime(_SYSTEMTIME* p0)
    {
        DateTime now = DateTime.UtcNow;
        p0->wYear = (ushort)now.Year;
        p0->wMonth = (ushort)now.Month;
        p0->wDayOfWeek = (ushort)now.DayOfWeek;
        p0->wDay = (ushort)now.Day;
        p0->wHour = (ushort)now.Hour;
        p0->wMinute = (ushort)now.Minute;
        p0->wSecond = (ushort)now.Second;
        p0->wMilliseconds = (ushort)now.Millisecond;
    }

    // Window calls act on the WinForms control whose handle they are given. A message is handed
    // to the procedure that RefCtrl put in place, else to the control's own WndProc.
    private static readonly System.Reflection.MethodInfo controlWndProc = typeof(System.Windows.Forms.Control).GetMethod("WndProc", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

    private static System.Windows.Forms.Control Window(HWND__* hwnd)
    {
        System.Windows.Forms.Control c = hwnd == null ? null : System.Windows.Forms.Control.FromHandle((IntPtr)hwnd);
        if (c == null)
        {
            SetLastError(1400); // ERROR_INVALID_WINDOW_HANDLE
        }
        return c;
    }

    private static IntPtr SendMessage(HWND__* hwnd, uint msg, IntPtr wParam, IntPtr lParam)
    {
        System.Windows.Forms.Control c = Window(hwnd);
        if (c == null)
        {
            return IntPtr.Zero;
        }
        if (subclasses.TryGetValue((IntPtr)hwnd, out WindowSubclass sub))
        {
            return sub.proc(hwnd, msg, wParam, lParam);
        }
        object[] args = { System.Windows.Forms.Message.Create((IntPtr)hwnd, (int)msg, wParam, lParam) };
        controlWndProc.Invoke(c, args);
        return ((System.Windows.Forms.Message)args[0]).Result;
    }

    internal static int SendMessage(HWND__* hwnd, uint msg, uint wParam, int lParam)
    {
        return (int)SendMessage(hwnd, msg, (IntPtr)wParam, (IntPtr)lParam);
    }

    internal static int SendMessage(HWND__* hwnd, uint msg, uint wParam, void* lParam)
    {
        return (int)SendMessage(hwnd, msg, (IntPtr)wParam, (IntPtr)lParam);
    }

    internal static int SendMessage(HWND__* hwnd, uint msg, void* wParam, int lParam)
    {
        return (int)SendMessage(hwnd, msg, (IntPtr)wParam, (IntPtr)lParam);
    }

    // Flags: 1 keeps the size, 2 keeps the position.
    internal static int SetWindowPos(HWND__* hwnd, HWND__* after, int x, int y, int cx, int cy, uint flags)
    {
        System.Windows.Forms.Control c = Window(hwnd);
        if (c == null)
        {
            return 0;
        }
        if ((flags & 2u) == 0)
        {
            c.Location = new System.Drawing.Point(x, y);
        }
        if ((flags & 1u) == 0)
        {
            c.Size = new System.Drawing.Size(cx, cy);
        }
        return 1;
    }

    // A replaced window procedure: every message of the window goes to proc, after the control's
    // own procedure (Mono hands a message to each procedure of a window in turn); original hands
    // one on to the default procedure. The replacement ends with the window.
    private sealed class WindowSubclass : System.Windows.Forms.NativeWindow
    {
        internal delegWndprocConsole proc;
        internal delegWndprocConsole original;

        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            m.Result = proc((HWND__*)m.HWnd, (uint)m.Msg, m.WParam, m.LParam);
        }

        internal IntPtr CallOriginal(HWND__* hwnd, uint msg, IntPtr wParam, IntPtr lParam)
        {
            System.Windows.Forms.Message m = System.Windows.Forms.Message.Create((IntPtr)hwnd, (int)msg, wParam, lParam);
            base.WndProc(ref m);
            return m.Result;
        }

        internal void End(object sender, EventArgs e)
        {
            subclasses.Remove(Handle);
            ReleaseHandle();
        }
    }

    private static readonly System.Collections.Generic.Dictionary<IntPtr, WindowSubclass> subclasses = new System.Collections.Generic.Dictionary<IntPtr, WindowSubclass>();

    // Only index -4, the window procedure, is kept. Putting back the procedure that was returned
    // ends the replacement.
    internal static void* SetWindowLongA(HWND__* hwnd, int index, void* value)
    {
        if (index != -4 || Window(hwnd) == null || value == null)
        {
            SetLastError(87); // ERROR_INVALID_PARAMETER
            return null;
        }
        subclasses.TryGetValue((IntPtr)hwnd, out WindowSubclass sub);
        void* old = sub == null ? null : (void*)Marshal.GetFunctionPointerForDelegate(sub.proc);
        if (sub != null && (IntPtr)value == Marshal.GetFunctionPointerForDelegate(sub.original))
        {
            Window(hwnd).HandleDestroyed -= sub.End;
            sub.End(null, EventArgs.Empty);
            return old;
        }
        if (sub == null)
        {
            sub = new WindowSubclass();
            sub.original = sub.CallOriginal;
            sub.AssignHandle((IntPtr)hwnd);
            subclasses[(IntPtr)hwnd] = sub;
            Window(hwnd).HandleDestroyed += sub.End;
            old = (void*)Marshal.GetFunctionPointerForDelegate(sub.original);
        }
        sub.proc = Marshal.GetDelegateForFunctionPointer<delegWndprocConsole>((IntPtr)value);
        return old;
    }

    // Calls a window procedure given by its pointer, as SetWindowLongA returned it.
    internal static IntPtr CallWindowProc(void* proc, HWND__* hwnd, uint msg, IntPtr wParam, IntPtr lParam)
    {
        return Marshal.GetDelegateForFunctionPointer<delegWndprocConsole>((IntPtr)proc)(hwnd, msg, wParam, lParam);
    }

    internal static int DestroyWindow(HWND__* hwnd)
    {
        System.Windows.Forms.Control c = Window(hwnd);
        if (c == null)
        {
            return 0;
        }
        c.Dispose();
        return 1;
    }

    internal static void SetFocus(HWND__* hwnd)
    {
        Window(hwnd)?.Focus();
    }

    // Flag 1 invalidates the window, 0x100 paints it at once.
    internal static int RedrawWindow(HWND__* hwnd, void* rect, void* region, uint flags)
    {
        System.Windows.Forms.Control c = Window(hwnd);
        if (c == null)
        {
            return 0;
        }
        if ((flags & 1u) != 0)
        {
            c.Invalidate();
        }
        if ((flags & 0x100u) != 0)
        {
            c.Update();
        }
        return 1;
    }

    // The handle of the program's module (the only form the callers use: a null name).
    internal static HINSTANCE__* GetModuleHandleA(sbyte* name)
    {
        System.Reflection.Module module = (System.Reflection.Assembly.GetEntryAssembly() ?? typeof(Module1).Assembly).ManifestModule;
        return (HINSTANCE__*)Marshal.GetHINSTANCE(module);
    }
}
