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
internal unsafe struct _WIN32_FIND_DATAW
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

[StructLayout(LayoutKind.Sequential)]
internal struct _ULARGE_INTEGER
{
    internal ulong QuadPart;
}

internal struct _OVERLAPPED { }

internal struct _SECURITY_ATTRIBUTES { }

internal struct _BY_HANDLE_FILE_INFORMATION { }

internal struct _WIN32_FIND_DATAA { }

internal struct _EXCEPTION_POINTERS { }

// FAT runtime types.

// What Open hands the FAT runtime: the caller's stream (a GCHandle) and the callbacks that reach
// it, with the descriptor's settings. The callbacks are Module1's Proc* and GetTime, held as plain
// pointers (Mono cannot load a struct with function-pointer fields).
[StructLayout(LayoutKind.Sequential)]
internal unsafe struct TFATS_HEADER
{
    internal void* param;
    internal void* ProcRead;
    internal void* ProcWrite;
    internal void* ProcGetSize;
    internal void* ProcReadSector;
    internal void* ProcWriteSector;
    internal void* ProcGetNumberSector;
    internal void* GetTime;
    internal uint Flags;
    internal uint SizeMbCache;
    internal byte Encipher;
    internal char* Password;
}

[StructLayout(LayoutKind.Sequential)]
internal struct TFATS_AUTHORIZATION
{
    internal byte Write;
    internal long capacity;
    internal byte EnumDirectory;
    internal int RecursionCounter;
    internal byte GetTime;
    internal byte OpenFatStream;
    internal byte Tag;
    internal byte Runtime_Extra1;
    internal byte Runtime_Extra2;
    internal byte format;
    internal byte sameopenfile;
    internal byte Encipher;
    internal byte FormatWithProtectSector;
    internal byte FormatWithSizeSector;
    internal int FileCounter;
    internal int OpenedFileCounter;
}

[StructLayout(LayoutKind.Sequential)]
internal struct TFATS_ALLOWED
{
    internal byte FAT_Reever;
    internal byte FAT_Roover;
    internal byte FAT_Rooxster;
    internal byte FAT_IgMa;
}

internal struct TLICENSE_V4 { }

internal struct TFATS_FIXERROR { }

internal struct TFATS_MAKERO { }

internal struct TFATS_MAKERO_EMBEDDEDFILE { }

internal struct TFAT_TIME { }

namespace d
{
    // Fixed text buffers of Module1.CopyShortName (32 bytes) and CopyPath/AppendPath (260 bytes).
    [StructLayout(LayoutKind.Sequential, Size = 32)]
    internal struct bu { }

    [StructLayout(LayoutKind.Sequential, Size = 260)]
    internal struct bv { }
}
