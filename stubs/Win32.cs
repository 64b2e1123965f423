// Stand-in for the Windows system libraries (kernel32, user32) and the C runtime that the parts
// call. Under Mono these DLLs do not exist, so each function the library calls is written here
// in managed code with the name and signature its callers use.
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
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

    // Starts the program named first on the command line (quoted or up to the first space) with
    // the rest as its arguments. Returns a value above 31 on success, else a Windows error code.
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
        if (file.Length == 0 || !File.Exists(file))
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
}
