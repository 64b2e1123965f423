/*
 * Helpers shared by every part: they set the last error, set or test bit masks, and copy strings
 * into unmanaged memory and free them. They also turn a GCHandle pointer handed to native code
 * back into its object, or release it.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Members of the native module shared by every part.
/// </summary>
internal partial class Module1
{
    // One process-wide switch: use the native API rather than the default one.
    internal static bool sapi_natif;

    // Version of the managed classes, reported by each part's ClassVersion().
    internal const uint classversion = 516u;

    internal static void SetInvalidFunctionError()
    {
        SetLastError(1);
    }

    /// <summary>
    /// Clears every bit of mask, then sets them all again when fix is true; value 6, mask 4 gives 2
    /// without fix and 6 with it.
    /// </summary>
    internal static uint ApplyMask(uint value, uint mask, [MarshalAs(UnmanagedType.U1)] bool fix)
    {
        value = value & ~mask;
        if (fix)
        {
            value = value | mask;
        }
        return value;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool HasMask(uint value, uint mask)
    {
        // True only when all mask bits are set; value 6, mask 5 gives false because bit 0 is
        // clear.
        return (value & mask) == mask;
    }

    internal static unsafe void freecsw(char* str)
    {
        if (str != null)
        {
            Marshal.FreeHGlobal((IntPtr)str);
        }
    }

    internal static unsafe void freecs(sbyte* str)
    {
        if (str != null)
        {
            Marshal.FreeHGlobal((IntPtr)str);
        }
    }

    /// <summary>
    /// The copy must be released with freecs.
    /// </summary>
    internal static unsafe sbyte* cs(string text)
    {
        return (sbyte*)Marshal.StringToHGlobalAnsi(text).ToPointer();
    }

    internal static unsafe char* wcs(string text)
    {
        return (char*)Marshal.StringToHGlobalUni(text).ToPointer();
    }

    internal static unsafe object GetObjectfromvoidptr(void* p)
    {
        GCHandle handle = GCHandle.FromIntPtr(new IntPtr(p));
        return handle.Target;
    }

    internal static unsafe void Deletevoidptr(void* p)
    {
        if (p != null)
        {
            GCHandle handle = GCHandle.FromIntPtr(new IntPtr(p));
            handle.Free();
        }
    }
}
