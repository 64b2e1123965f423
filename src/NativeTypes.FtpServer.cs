// Native types of the FTP part, with only the fields used; the shared Windows ones are in
// src/NativeTypes.FAT.cs.
using System.Runtime.InteropServices;

// What Server.Start hands the engine: a GCHandle to the server, the address and port to listen
// on, and the welcome text.
[StructLayout(LayoutKind.Sequential)]
internal unsafe struct _FTP_HEADER
{
    internal void* root;
    internal sbyte* address;
    internal int port;
    internal sbyte* welcome;
}

// What each callback receives: the server's GCHandle (header.root), then the client.
[StructLayout(LayoutKind.Sequential)]
internal unsafe struct FTP_PARAM
{
    internal void* root;
    internal TCLIENT* client;
}

// One connected client: its number, then a GCHandle to the server's object for it.
[StructLayout(LayoutKind.Sequential)]
internal unsafe struct TCLIENT
{
    internal int id;
    internal void* client;
}

// A reply that a callback hands the engine: the FTP code and its text.
[StructLayout(LayoutKind.Sequential)]
public unsafe struct _ftp_error_return
{
    internal int code;
    internal sbyte* text;
}

// The licence's authorisation block, which LicenseInfo reads by byte offsets (4 to 9: write,
// create/delete directory, delete file, directories, login; 16 to 24: connections, send and
// receive kB; 32 to 35: log, WAN access, multi-line welcomes).
[StructLayout(LayoutKind.Sequential, Size = 36)]
internal struct TFTPS_AUTHORIZATION
{
}

[StructLayout(LayoutKind.Sequential)]
internal struct _LARGE_INTEGER
{
    internal long QuadPart;
}
