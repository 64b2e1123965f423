// Native types that the code names, with only the fields it uses; the Windows ones are shared
// by every part.
using System.Runtime.InteropServices;

internal struct HWND__ { }

internal struct HINSTANCE__ { }

internal struct HKEY__ { }

[StructLayout(LayoutKind.Sequential)]
internal struct _FILETIME
{
    internal uint dwLowDateTime;
    internal uint dwHighDateTime;
}

[StructLayout(LayoutKind.Sequential)]
internal struct _SYSTEMTIME
{
    internal ushort wYear;
    internal ushort wMonth;
    internal ushort wDayOfWeek;
    internal ushort wDay;
    internal ushort wHour;
    internal ushort wMinute;
    internal ushort wSecond;
    internal ushort wMilliseconds;
}

[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public unsafe struct _WIN32_FIND_DATAW
{
    internal uint dwFileAttributes;
    internal _FILETIME ftCreationTime;
    internal _FILETIME ftLastAccessTime;
    internal _FILETIME ftLastWriteTime;
    internal uint nFileSizeHigh;
    internal uint nFileSizeLow;
    internal uint dwReserved0;
    internal uint dwReserved1;
    internal fixed char cFileName[260];
    internal fixed char cAlternateFileName[14];
}
