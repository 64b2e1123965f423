// Stand-in for the FAT runtime. It loads and unloads, and opens a FAT12/16/32 volume
// image that stays in the caller's stream, reached only through the callbacks of the TFATS_HEADER
// that the caller fills. On an open volume it reads and writes sectors and bytes, reads the volume
// ID, writes a new label into the image, counts the free clusters of the FAT, and keeps the last
// error. A volume opened without the header's Write flag (0x10) is write-protected. Licence calls
// go to the licence stand-in in Mxas.cs. Enciphered volumes and read-only image building are not
// part of it: the first needs the product's cipher, and nothing in the library makes a builder.
using System;
using System.Collections.Generic;
using System.Text;

internal unsafe partial class Module1
{
    // The runtime's error codes; fFATS_Error2WinError gives their Windows codes.
    private const uint FATS_NOT_FAT = 0x101, FATS_BAD_SECTOR = 0x102, FATS_IO = 0x103;
    private const uint FATS_BAD_HANDLE = 0x104, FATS_BAD_NAME = 0x105, FATS_NO_CIPHER = 0x106;
    private const uint FATS_WRITE_PROTECT = 0x107, FATS_WRITE = 0x10;

    // A loaded runtime, and (below) an open volume; each keeps its last error.
    private class FatsRuntime
    {
        internal uint error;
    }

    private sealed class FatsVolume : FatsRuntime
    {
        internal TFATS_HEADER h;
        internal uint sectors, fatStart, fatSectors, rootStart, rootSectors, dataStart, clusterSectors, clusters, rootCluster;
        internal int fatBits, ext; // ext: offset of the extended boot record, 36 (FAT12/16) or 64 (FAT32)
    }

    // Handles given out by the runtime: small numbers, so a closed or unknown one is simply absent.
    private static readonly Dictionary<IntPtr, FatsRuntime> fatsHandles = new Dictionary<IntPtr, FatsRuntime>();
    private static long fatsNext;

    private static void* FatsAdd(FatsRuntime o)
    {
        lock (fatsHandles)
        {
            IntPtr h = new IntPtr(++fatsNext);
            fatsHandles[h] = o;
            return h.ToPointer();
        }
    }

    private static T FatsFind<T>(void* handle) where T : FatsRuntime
    {
        lock (fatsHandles)
        {
            FatsRuntime o;
            return fatsHandles.TryGetValue((IntPtr)handle, out o) ? o as T : null;
        }
    }

    // The open volume behind hFat; with an unknown handle the runtime's last error says so.
    private static FatsVolume FatsVol(void* HMF, void* hFat)
    {
        FatsRuntime rt = FatsFind<FatsRuntime>(HMF);
        FatsVolume v = rt == null ? null : FatsFind<FatsVolume>(hFat);
        if (rt != null && v == null)
        {
            rt.error = FATS_BAD_HANDLE;
        }
        return v;
    }

    private static bool FatsFail(FatsRuntime o, uint code)
    {
        o.error = code;
        return false;
    }

    // Sector transfers through the caller's callbacks; a stream that throws is an I/O error.
    private static bool FatsSectors(FatsVolume v, uint sector, uint number, void* buffer, bool write)
    {
        if (write && (v.h.Flags & FATS_WRITE) == 0)
        {
            return FatsFail(v, FATS_WRITE_PROTECT);
        }
        if ((ulong)sector + number > v.sectors)
        {
            return FatsFail(v, FATS_BAD_SECTOR);
        }
        int err = 0;
        try
        {
            var proc = (delegate*<void*, uint, uint, void*, int*, bool>)(write ? v.h.ProcWriteSector : v.h.ProcReadSector);
            bool ok = proc(v.h.param, sector, number, buffer, &err);
            v.error = ok ? 0 : FATS_IO;
            return ok;
        }
        catch (Exception)
        {
            return FatsFail(v, FATS_IO);
        }
    }

    internal static void* fFATS_Load(sbyte* p0, uint p1, bool p2, bool p3)
    {
        return Mxas.Load() ? FatsAdd(new FatsRuntime()) : null;
    }

    internal static bool fFATS_UnLoad(void* p0)
    {
        lock (fatsHandles)
        {
            return fatsHandles.Remove((IntPtr)p0);
        }
    }

    internal static uint fFATS_Version(void* p0)
    {
        return Mxas.Version;
    }

    internal static uint fFATS_GetLastError(void* p0, void* p1)
    {
        FatsRuntime o = FatsFind<FatsVolume>(p1) ?? FatsFind<FatsRuntime>(p0);
        return o == null ? FATS_BAD_HANDLE : o.error;
    }

    internal static uint fFATS_Error2WinError(void* p0, uint p1)
    {
        switch (p1)
        {
            case 0: return 0;
            case FATS_NOT_FAT: return 1005; // ERROR_UNRECOGNIZED_VOLUME
            case FATS_BAD_SECTOR: return 27; // ERROR_SECTOR_NOT_FOUND
            case FATS_IO: return 1117; // ERROR_IO_DEVICE
            case FATS_BAD_HANDLE: return 6; // ERROR_INVALID_HANDLE
            case FATS_BAD_NAME: return 123; // ERROR_INVALID_NAME
            case FATS_NO_CIPHER: return 50; // ERROR_NOT_SUPPORTED
            case FATS_WRITE_PROTECT: return 19; // ERROR_WRITE_PROTECT
            default: return 31; // ERROR_GEN_FAILURE
        }
    }

    // Checks the boot sector (512-byte sectors, 0x55AA, a FAT12/16/32 BPB) and lays out the volume.
    internal static void* fFATS_Open(void* p0, TFATS_HEADER* p1, int* p2)
    {
        FatsRuntime rt = FatsFind<FatsRuntime>(p0);
        FatsVolume v = new FatsVolume { h = *p1 };
        uint code = rt == null ? FATS_BAD_HANDLE : p1->Encipher != 0 ? FATS_NO_CIPHER : FATS_NOT_FAT;
        byte* b = stackalloc byte[512];
        uint n = 0;
        _ULARGE_INTEGER size = default(_ULARGE_INTEGER);
        if (code == FATS_NOT_FAT && ((delegate*<void*, uint*, bool>)p1->ProcGetNumberSector)(p1->param, &n)
            && ((delegate*<void*, _ULARGE_INTEGER*, uint*, bool>)p1->ProcGetSize)(p1->param, &size, null) && n > 0)
        {
            v.sectors = 1;
            if (FatsSectors(v, 0, 1, b, false) && b[510] == 0x55 && b[511] == 0xAA && *(ushort*)(b + 11) == 512)
            {
                uint spc = b[13], reserved = *(ushort*)(b + 14), fats = b[16], rootEntries = *(ushort*)(b + 17);
                uint fat16 = *(ushort*)(b + 22);
                v.sectors = *(ushort*)(b + 19) != 0 ? *(ushort*)(b + 19) : *(uint*)(b + 32);
                v.fatSectors = fat16 != 0 ? fat16 : *(uint*)(b + 36);
                v.fatStart = reserved;
                v.rootStart = reserved + fats * v.fatSectors;
                v.rootSectors = (rootEntries * 32 + 511) / 512;
                v.dataStart = v.rootStart + v.rootSectors;
                v.clusterSectors = spc;
                v.clusters = spc == 0 || v.sectors <= v.dataStart ? 0 : (v.sectors - v.dataStart) / spc;
                v.fatBits = v.clusters < 4085 ? 12 : v.clusters < 65525 ? 16 : 32;
                v.ext = v.fatBits == 32 ? 64 : 36;
                v.rootCluster = v.fatBits == 32 ? *(uint*)(b + 44) : 0;
                if (spc != 0 && (spc & (spc - 1)) == 0 && reserved != 0 && fats != 0 && v.clusters != 0
                    && (fat16 == 0) == (v.fatBits == 32) && (v.fatBits == 32) == (rootEntries == 0)
                    && (ulong)v.fatSectors * 4096 / (uint)v.fatBits >= v.clusters + 2
                    && v.sectors <= n && size.QuadPart >= (ulong)v.sectors * 512)
                {
                    code = 0;
                }
            }
        }
        *p2 = (int)code;
        if (code != 0)
        {
            if (rt != null)
            {
                rt.error = code;
            }
            return null;
        }
        v.h.Password = null; // the caller frees it once Open returns
        rt.error = 0;
        return FatsAdd(v);
    }

    internal static bool fFATS_Close(void* p0, void* p1)
    {
        if (FatsVol(p0, p1) == null)
        {
            return false;
        }
        lock (fatsHandles)
        {
            return fatsHandles.Remove((IntPtr)p1);
        }
    }

    internal static bool fFATS_ReadSector(void* p0, void* p1, uint p2, byte p3, void* p4)
    {
        FatsVolume v = FatsVol(p0, p1);
        return v != null && FatsSectors(v, p2, p3, p4, false);
    }

    internal static bool fFATS_WriteSector(void* p0, void* p1, uint p2, byte p3, void* p4)
    {
        FatsVolume v = FatsVol(p0, p1);
        return v != null && FatsSectors(v, p2, p3, p4, true);
    }

    // Byte-addressed transfers for DiskStream, within the volume's size.
    private static bool FatsBytes(void* HMF, void* hFat, ulong addr, uint number, void* buffer, bool write)
    {
        FatsVolume v = FatsVol(HMF, hFat);
        if (v == null)
        {
            return false;
        }
        if (write && (v.h.Flags & FATS_WRITE) == 0)
        {
            return FatsFail(v, FATS_WRITE_PROTECT);
        }
        if (addr + number > (ulong)v.sectors * 512)
        {
            return FatsFail(v, FATS_BAD_SECTOR);
        }
        _ULARGE_INTEGER a;
        a.QuadPart = addr;
        uint err = 0;
        try
        {
            var proc = (delegate*<void*, _ULARGE_INTEGER*, uint, void*, uint*, bool>)(write ? v.h.ProcWrite : v.h.ProcRead);
            bool ok = proc(v.h.param, &a, number, buffer, &err);
            v.error = ok ? 0 : FATS_IO;
            return ok;
        }
        catch (Exception)
        {
            return FatsFail(v, FATS_IO);
        }
    }

    internal static bool fFATS_ReadAddr(void* p0, void* p1, ulong p2, uint p3, void* p4)
    {
        return FatsBytes(p0, p1, p2, p3, p4, false);
    }

    internal static bool fFATS_WriteAddr(void* p0, void* p1, ulong p2, uint p3, void* p4)
    {
        return FatsBytes(p0, p1, p2, p3, p4, true);
    }

    internal static bool fFATS_GetMaxSize(void* p0, void* p1, _ULARGE_INTEGER* p2)
    {
        FatsVolume v = FatsVol(p0, p1);
        if (v != null)
        {
            p2->QuadPart = (ulong)v.sectors * 512;
        }
        return v != null;
    }

    // The serial number of the extended boot record; 0 when the boot sector has none.
    internal static uint fFATS_GetIDVolume(void* p0, void* p1)
    {
        FatsVolume v = FatsVol(p0, p1);
        byte* b = stackalloc byte[512];
        if (v == null || !FatsSectors(v, 0, 1, b, false) || (b[v.ext + 2] != 0x29 && b[v.ext + 2] != 0x28))
        {
            return 0;
        }
        return *(uint*)(b + v.ext + 3);
    }

    // Writes the label (upper case, at most 11 characters) to the boot sector and to the volume
    // label entry of the root directory, adding the entry when there is none; an empty label
    // removes it.
    internal static bool fFATS_SetVolumeName(void* p0, void* p1, char* p2)
    {
        FatsVolume v = FatsVol(p0, p1);
        if (v == null)
        {
            return false;
        }
        string name = new string(p2).ToUpperInvariant();
        foreach (char c in name)
        {
            if (c < 0x20 || c > 0x7E || "\"*+,./:;<=>?[\\]|".IndexOf(c) >= 0)
            {
                name = null;
                break;
            }
        }
        if (name == null || name.Length > 11)
        {
            return FatsFail(v, FATS_BAD_NAME);
        }
        byte[] label = Encoding.ASCII.GetBytes((name.Length == 0 ? "NO NAME" : name).PadRight(11));
        byte* b = stackalloc byte[512];
        if (!FatsSectors(v, 0, 1, b, false))
        {
            return false;
        }
        if (b[v.ext + 2] == 0x29)
        {
            for (int i = 0; i < 11; i++)
            {
                b[v.ext + 7 + i] = label[i];
            }
            // FAT32 keeps a backup of the boot sector, at the sector its BPB names.
            uint backup = v.fatBits == 32 ? *(ushort*)(b + 50) : 0u;
            if (!FatsSectors(v, 0, 1, b, true) || (backup != 0 && !FatsSectors(v, backup, 1, b, true)))
            {
                return false;
            }
        }
        // The root directory: its own region on FAT12/16, its first cluster on FAT32.
        uint first = v.fatBits == 32 ? v.dataStart + (v.rootCluster - 2) * v.clusterSectors : v.rootStart;
        uint count = v.fatBits == 32 ? v.clusterSectors : v.rootSectors;
        uint freeSector = 0;
        int freeEntry = -1;
        for (uint s = first; s < first + count; s++)
        {
            if (!FatsSectors(v, s, 1, b, false))
            {
                return false;
            }
            for (int e = 0; e < 512; e += 32)
            {
                bool used = b[e] != 0 && b[e] != 0xE5;
                if (used && (b[e + 11] & 0x1F) == 0x08)
                {
                    return FatsLabelEntry(v, s, b, e, name.Length == 0 ? null : label);
                }
                if (!used && freeEntry < 0)
                {
                    freeSector = s;
                    freeEntry = e;
                }
            }
        }
        if (name.Length == 0 || freeEntry < 0)
        {
            v.error = 0;
            return true;
        }
        if (!FatsSectors(v, freeSector, 1, b, false))
        {
            return false;
        }
        for (int i = 0; i < 32; i++)
        {
            b[freeEntry + i] = 0;
        }
        b[freeEntry + 11] = 0x08;
        return FatsLabelEntry(v, freeSector, b, freeEntry, label);
    }

    // Puts the label into the entry at e of the root sector s held in b, stamped with the time
    // that the caller's GetTime gives; a null label deletes the entry.
    private static bool FatsLabelEntry(FatsVolume v, uint s, byte* b, int e, byte[] label)
    {
        if (label == null)
        {
            b[e] = 0xE5;
        }
        else
        {
            for (int i = 0; i < 11; i++)
            {
                b[e + i] = label[i];
            }
            _SYSTEMTIME t;
            if (((delegate*<void*, _SYSTEMTIME*, bool>)v.h.GetTime)(v.h.param, &t))
            {
                *(ushort*)(b + e + 22) = (ushort)((t.wHour << 11) | (t.wMinute << 5) | (t.wSecond / 2));
                *(ushort*)(b + e + 24) = (ushort)(((t.wYear - 1980) << 9) | (t.wMonth << 5) | t.wDay);
            }
        }
        return FatsSectors(v, s, 1, b, true);
    }

    // Total, free and used bytes of the data area; free counts the clusters whose FAT entry is 0.
    // The FAT is always counted, so the last argument changes nothing.
    internal static bool fFATS_GetSpaceDisk(void* p0, void* p1, long* p2, long* p3, long* p4, bool p5)
    {
        FatsVolume v = FatsVol(p0, p1);
        if (v == null)
        {
            return false;
        }
        byte[] fat = new byte[v.fatSectors * 512];
        fixed (byte* f = fat)
        {
            if (!FatsSectors(v, v.fatStart, v.fatSectors, f, false))
            {
                return false;
            }
        }
        long free = 0, cluster = v.clusterSectors * 512L;
        for (uint c = 2; c < v.clusters + 2; c++)
        {
            uint entry = v.fatBits == 12 ? (uint)(BitConverter.ToUInt16(fat, (int)(c + c / 2)) >> (int)(c % 2 * 4)) & 0xFFF
                : v.fatBits == 16 ? BitConverter.ToUInt16(fat, (int)c * 2) : BitConverter.ToUInt32(fat, (int)c * 4) & 0x0FFFFFFF;
            if (entry == 0)
            {
                free++;
            }
        }
        *p2 = v.clusters * cluster;
        *p3 = free * cluster;
        *p4 = (v.clusters - free) * cluster;
        return true;
    }

    // No builder is ever made here (nothing in the library calls fFATS_MakeRO_Init), so a builder
    // handle never resolves.
    internal static bool fFATS_MakeRO_EndDirectory(void* p0, void* p1)
    {
        return false;
    }

    internal static uint fFATS_MakeRO_GetError(void* p0, void* p1)
    {
        return FATS_BAD_HANDLE;
    }

    internal static bool FATS_LicenseIsRequired(void* p0)
    {
        return Mxas.LicenseRequired();
    }

    internal static bool FATS_ShowSplash(void* p0, void* p1)
    {
        return Mxas.ShowLicense((IntPtr)p1);
    }

    internal static bool FATS_UnLoadLicenseV4(void* p0, void* p1, bool p2)
    {
        return Mxas.UnLoadLicense((IntPtr)p1);
    }
}
