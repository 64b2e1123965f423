// Stand-in for the MxAS runtime loader and licence manager that every part's native runtime
// shares. Loading a runtime always succeeds. No licence can be had here: none opens, a licence
// is always required, and showing or unloading a licence that is not there answers false.
using System;

internal static class Mxas
{
    // Version that every stand-in runtime reports.
    internal const uint Version = 1024u;

    internal static bool Load()
    {
        Module1.SetLastError(0);
        return true;
    }

    internal static bool LicenseRequired()
    {
        return true;
    }

    internal static IntPtr OpenLicense()
    {
        Module1.SetLastError(5u); // ERROR_ACCESS_DENIED
        return IntPtr.Zero;
    }

    internal static bool ShowLicense(IntPtr handle)
    {
        return false;
    }

    internal static bool UnLoadLicense(IntPtr handle)
    {
        return false;
    }
}

internal unsafe partial class Module1
{
    // Every runtime counts as installed: the stand-ins are always there.
    internal static bool MXAS_IsAPIInstalled(bool natif, sbyte* uuid, uint version)
    {
        SetLastError(0);
        return true;
    }

    internal static int MXAS_GetWin32Error(void* runtime)
    {
        return (int)GetLastError();
    }

    internal static uint MXAS_GetVersion(void* runtime)
    {
        return Mxas.Version;
    }

    internal static bool MXAS_IsLicenseRequired(void* runtime)
    {
        return Mxas.LicenseRequired();
    }

    internal static void* MXAS_OpenLicense1(void* runtime, ushort sizemaster, byte* master, ushort sizechild, byte* child, sbyte* password, void* info, uint* errmaster, uint* errchild, bool show)
    {
        return Mxas.OpenLicense().ToPointer();
    }

    internal static bool MXAS_UnLoadLicense(void* runtime, void* licence, bool general)
    {
        return Mxas.UnLoadLicense(new IntPtr(licence));
    }

    internal static bool MXAS_Done(void* runtime)
    {
        return true;
    }
}
