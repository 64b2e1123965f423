// Stand-in for the VDFS disk driver (part 007) and for the operating system above it. The driver
// keeps the disks that HD.Mount registers, under their DOS names; a caller sends file requests to
// a mounted disk by its name through Garlelio.Disk.Vdfs, which lays each request out as the
// native block that Module1's p* callback reads (x86 offsets through Module1.At and Module1.Slot)
// and hands the answer back. The runtime's licence calls go to the licence stand-in in Mxas.cs.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Garlelio.Disk;
using Garlelio.Disk.FileSystem.HandlerV1;

internal unsafe partial class Module1
{
    /// <summary>
    /// Registers the disk of the mount block v under the DOS name asked for and writes back its ID,
    /// flags, driver name, volume UUID and DOS name. Null, with *errorparam 1 and the Windows error
    /// set, when the name is empty or already mounted.
    /// </summary>
    internal static void* VDFS_MountFileDisk(_TVDFS* v, uint* errorparam)
    {
        TIN_VDFS* options = (TIN_VDFS*)At(v, 8);
        string name = new string((char*)*Slot(options, 16)).ToUpperInvariant();
        lock (Vdfs.Disks)
        {
            if (name.Length == 0 || Vdfs.Disks.ContainsKey(name))
            {
                *errorparam = 1;
                SetLastError(name.Length == 0 ? 123u : 85u); // ERROR_INVALID_NAME, ERROR_ALREADY_ASSIGNED
                return null;
            }
            Vdfs.Mounted disk = new Vdfs.Mounted(name, *(long*)v, ++Vdfs.LastId, (*(int*)At(options, 12) & 32) == 0);
            Vdfs.Disks[name] = disk;
            *(ushort*)At(v, 36) = disk.Id;
            *(int*)At(v, 40) = *(int*)At(options, 12);
            *Slot(v, 44) = (void*)disk.DriverName;
            *Slot(v, 48) = (void*)disk.Uuid;
            *Slot(v, 52) = (void*)disk.DosName;
            SetLastError(0);
            return GCHandle.ToIntPtr(GCHandle.Alloc(disk)).ToPointer();
        }
    }

    internal static bool VDFS_UnMountFileDisk(void* hDisk)
    {
        GCHandle handle = GCHandle.FromIntPtr(new IntPtr(hDisk));
        Vdfs.Mounted disk = (Vdfs.Mounted)handle.Target;
        lock (Vdfs.Disks)
        {
            Vdfs.Disks.Remove(disk.Name);
        }
        Marshal.FreeHGlobal(disk.DriverName);
        Marshal.FreeHGlobal(disk.Uuid);
        Marshal.FreeHGlobal(disk.DosName);
        handle.Free();
        return true;
    }

    /// <summary>
    /// True once for each eject request that has reached the disk, false when timeout milliseconds
    /// pass first (above int.MaxValue, such as INFINITE, waits for ever).
    /// </summary>
    internal static bool VDFS_WaitEject(void* hDisk, uint timeout)
    {
        Vdfs.Mounted disk = (Vdfs.Mounted)GCHandle.FromIntPtr(new IntPtr(hDisk)).Target;
        return disk.Ejected.WaitOne(timeout > int.MaxValue ? -1 : (int)timeout);
    }

    // No vendor to report to: the report goes to standard error.
    internal static bool VDFS_ReportBug(uint err)
    {
        Console.Error.WriteLine("VDFS bug report: {0}", err);
        return true;
    }
}

namespace Garlelio.Disk
{
    /// <summary>
    /// The operating system's side of a mounted disk: each call sends one request to the disk
    /// mounted under that DOS name and returns the handler's error code (0 for success).
    /// </summary>
    public static unsafe class Vdfs
    {
        internal sealed class Mounted
        {
            internal readonly string Name;
            internal readonly long Param;
            internal readonly ushort Id;
            // Mounted without HD.Write: requests that would change the disk are refused.
            internal readonly bool ReadOnly;
            internal readonly IntPtr DriverName, Uuid, DosName;
            internal readonly AutoResetEvent Ejected = new AutoResetEvent(false);

            internal Mounted(string name, long param, ushort id, bool readOnly)
            {
                Name = name;
                Param = param;
                Id = id;
                ReadOnly = readOnly;
                DriverName = Marshal.StringToHGlobalUni("\\Device\\Vdfs" + id);
                Uuid = Marshal.StringToHGlobalUni(Guid.NewGuid().ToString("B"));
                DosName = Marshal.StringToHGlobalUni(name);
            }
        }

        internal static readonly Dictionary<string, Mounted> Disks = new Dictionary<string, Mounted>();
        internal static ushort LastId;
        // ERROR_WRITE_PROTECT, the answer of a read-only disk to a request that would change it.
        private const uint WriteProtect = 19;
        private static readonly IntPtr processId = new IntPtr(Process.GetCurrentProcess().Id);

        /// <summary>
        /// A file opened by CreateFile, until CloseFile.
        /// </summary>
        public sealed class OpenFile
        {
            internal readonly Mounted Disk;
            internal long Param;
            internal bool DeleteOnClose;

            internal OpenFile(Mounted disk, string name, long param, TModeCreated created)
            {
                Disk = disk;
                Name = name;
                Param = param;
                Created = created;
            }

            public string Name { get; internal set; }

            public TModeCreated Created { get; private set; }
        }

        /// <summary>
        /// One directory entry as the listing returns it.
        /// </summary>
        public sealed class Entry
        {
            public readonly string Name, ShortName;
            public readonly FileAttributes Attributes;
            public readonly ulong Size;
            public readonly DateTime CreationTime, LastWriteTime;

            internal Entry(_WIN32_FIND_DATAW* data)
            {
                Name = new string(data->cFileName);
                ShortName = new string(data->cAlternateFileName);
                Attributes = (FileAttributes)data->dwFileAttributes;
                Size = ((ulong)data->nFileSizeHigh << 32) | data->nFileSizeLow;
                CreationTime = DateTime.FromFileTimeUtc(*(long*)&data->ftCreationTime);
                LastWriteTime = DateTime.FromFileTimeUtc(*(long*)&data->ftLastWriteTime);
            }
        }

        // A request block, zeroed, reached at x86 offsets; the strings it holds are freed with it.
        private sealed class Block : IDisposable
        {
            internal readonly byte* P;
            private readonly List<IntPtr> owned = new List<IntPtr>();

            internal Block(int size)
            {
                uint bytes = (uint)Module1.At(null, size);
                P = (byte*)Module1.memset(Module1.@new(bytes), 0, bytes);
            }

            internal int* Int(int offset) => (int*)Module1.At(P, offset);

            internal long* Long(int offset) => (long*)Module1.At(P, offset);

            internal void** Ptr(int offset) => Module1.Slot(P, offset);

            internal char* Text(string text)
            {
                IntPtr p = Marshal.StringToHGlobalUni(text);
                owned.Add(p);
                return (char*)p;
            }

            // Remote names: the caller's process, the name, no related name, the full name.
            internal void Remote(int offset, string name)
            {
                *Ptr(offset) = processId.ToPointer();
                *Ptr(offset + 4) = Text(name);
                *Ptr(offset + 8) = Text("");
                *Ptr(offset + 12) = Text(name);
            }

            // The disk must still be mounted: a file opened on a disk since unmounted is refused.
            internal void Param(int offset, Mounted disk, OpenFile file)
            {
                *Long(offset) = file == null ? 0L : file.Param;
                *Long(offset + 8) = Find(disk.Name, disk).Param;
            }

            public void Dispose()
            {
                foreach (IntPtr p in owned)
                {
                    Marshal.FreeHGlobal(p);
                }
                Module1.delete(P);
            }
        }

        private static Mounted Find(string disk, Mounted opened = null)
        {
            lock (Disks)
            {
                Mounted mounted;
                if (Disks.TryGetValue(disk.ToUpperInvariant(), out mounted) && (opened == null || opened == mounted))
                {
                    return mounted;
                }
            }
            throw new DriveNotFoundException("No disk mounted as " + disk);
        }

        /// <summary>
        /// Creates or opens name; file is set only when the handler answers 0.
        /// </summary>
        public static uint CreateFile(string disk, string name, FileMode mode, FileAccess access, FileShare share, out OpenFile file)
        {
            Mounted mounted = Find(disk);
            file = null;
            if (mounted.ReadOnly && (access & FileAccess.Write) != 0)
            {
                return WriteProtect;
            }
            using (Block b = new Block(68))
            {
                b.Remote(4, name);
                *b.Int(24) = (int)mode;
                *b.Int(28) = (int)FileAttributes.Normal;
                *b.Int(36) = (int)share;
                *b.Int(40) = (int)access;
                b.Param(48, mounted, null);
                uint result = (uint)Module1.pCreateFile((_PROC_TCREATEFILE*)b.P);
                if (result == 0)
                {
                    file = new OpenFile(mounted, name, *b.Long(48), (TModeCreated)(*b.Int(64)));
                }
                return result;
            }
        }

        /// <summary>
        /// Reads into buffer from offset; raw sends a raw read instead of a file read.
        /// </summary>
        public static uint ReadFile(OpenFile file, ulong offset, byte[] buffer, bool raw, out uint count)
        {
            return Transfer(file, offset, buffer, raw ? 0 : 1, out count);
        }

        public static uint WriteFile(OpenFile file, ulong offset, byte[] data, bool raw, out uint count)
        {
            return Transfer(file, offset, data, raw ? 2 : 3, out count);
        }

        private static uint Transfer(OpenFile file, ulong offset, byte[] buffer, int kind, out uint count)
        {
            count = 0;
            if (kind >= 2 && file.Disk.ReadOnly)
            {
                return WriteProtect;
            }
            using (Block b = new Block(64))
            {
                b.Remote(4, file.Name);
                *b.Int(20) = buffer.Length;
                *b.Long(32) = (long)offset;
                b.Param(48, file.Disk, file);
                fixed (byte* p = buffer)
                {
                    *b.Ptr(40) = p;
                    int result = kind == 0 ? Module1.pReadRaw((_PROC_TREADRAW*)b.P)
                        : kind == 1 ? Module1.pReadFile((_PROC_TREADFILE*)b.P)
                        : kind == 2 ? Module1.pWriteRaw((_PROC_TWRITERAW*)b.P)
                        : Module1.pWriteFile((_PROC_TWRITEFILE*)b.P);
                    count = (uint)*b.Int(24);
                    return (uint)result;
                }
            }
        }

        /// <summary>
        /// Asks the handler whether the file may be deleted; if so, CloseFile deletes it.
        /// </summary>
        public static uint SetDeleteOnClose(OpenFile file, bool directory)
        {
            if (file.Disk.ReadOnly)
            {
                return WriteProtect;
            }
            using (Block b = new Block(44))
            {
                b.Remote(4, file.Name);
                b.Param(24, file.Disk, file);
                *(byte*)Module1.At(b.P, 40) = (byte)(directory ? 1 : 0);
                uint result = (uint)Module1.pIsDeletable((_PROC_TIsDeletable*)b.P);
                file.DeleteOnClose = result == 0;
                return result;
            }
        }

        /// <summary>
        /// Sends the cleanup, then the close; the first error code that is not 0 comes back.
        /// </summary>
        public static uint CloseFile(OpenFile file)
        {
            return FlushClose(file, false);
        }

        public static uint FlushFile(OpenFile file)
        {
            return FlushClose(file, true);
        }

        // The flush, cleanup and close requests share one block.
        private static uint FlushClose(OpenFile file, bool flush)
        {
            using (Block b = new Block(40))
            {
                b.Remote(4, file.Name);
                *(byte*)Module1.At(b.P, 20) = (byte)(file.DeleteOnClose ? 1 : 0);
                b.Param(24, file.Disk, file);
                if (flush)
                {
                    return (uint)Module1.pFlushFile((_PROC_TFLUSHCLOSEFILE*)b.P);
                }
                uint cleanup = (uint)Module1.pCleanupFile((_PROC_TFLUSHCLOSEFILE*)b.P);
                uint close = (uint)Module1.pCloseFile((_PROC_TFLUSHCLOSEFILE*)b.P);
                file.Param = 0;
                return cleanup != 0 ? cleanup : close;
            }
        }

        public static uint List(string disk, string directory, out List<Entry> entries)
        {
            Mounted mounted = Find(disk);
            entries = new List<Entry>();
            using (Block b = new Block(40))
            {
                b.Remote(4, directory);
                b.Param(24, mounted, null);
                uint result = (uint)Module1.pFindFirstFile((_PROC_TFINDFILE*)b.P);
                if (result == 0)
                {
                    _TPARAM_VDFS* param = (_TPARAM_VDFS*)Module1.At(b.P, 24);
                    void* find = *b.Ptr(20);
                    _WIN32_FIND_DATAW data;
                    while (Module1.pFindNextFile(param, processId.ToPointer(), find, &data))
                    {
                        entries.Add(new Entry(&data));
                    }
                    Module1.pFindClose(param, processId.ToPointer(), find);
                }
                return result;
            }
        }

        /// <summary>
        /// info holds what the handler filled, read back from the native block.
        /// </summary>
        public static uint QueryInformation(OpenFile file, TFileInformationClass kind, out TGetInformation info)
        {
            using (Block b = new Block(136))
            {
                b.Remote(4, file.Name);
                *b.Int(116) = (int)kind;
                b.Param(120, file.Disk, file);
                uint result = (uint)Module1.pQueryInfo((_PROC_TGETINFORMATION*)b.P);
                info = new TGetInformation(null, null, kind);
                info.CreationTime = DateTime.FromFileTimeUtc(*b.Long(20));
                info.LastAccessTime = DateTime.FromFileTimeUtc(*b.Long(28));
                info.LastWriteTime = DateTime.FromFileTimeUtc(*b.Long(36));
                info.ChangeTime = DateTime.FromFileTimeUtc(*b.Long(44));
                info.CurrentByteOffset = (ulong)*b.Long(56);
                info.IndexNumber = (ulong)*b.Long(64);
                info.EndOfFile = (ulong)*b.Long(72);
                info.AllocationSize = (ulong)*b.Long(80);
                info.NumberOfLinks = (uint)*b.Int(88);
                info.AccessFlags = (uint)*b.Int(92);
                info.AlignmentRequirement = (uint)*b.Int(96);
                info.Attributes = (FileAttributes)(*b.Int(100));
                info.EaSize = (uint)*b.Int(104);
                info.Mode = (uint)*b.Int(108);
                info.IsDirectory = *Module1.At(b.P, 112) != 0;
                info.DeletePending = *Module1.At(b.P, 113) != 0;
                return result;
            }
        }

        public static uint QuerySize(OpenFile file, out ulong size, out ulong allocation)
        {
            using (Block b = new Block(32))
            {
                b.Param(16, file.Disk, file);
                uint result = (uint)Module1.pQueryStreamInformation((_PROC_TStream*)b.P);
                size = (ulong)*b.Long(0);
                allocation = (ulong)*b.Long(8);
                return result;
            }
        }

        public static uint Rename(OpenFile file, string name, bool replace)
        {
            if (file.Disk.ReadOnly)
            {
                return WriteProtect;
            }
            using (Block b = new Block(40))
            {
                *b.Ptr(4) = processId.ToPointer();
                *b.Ptr(8) = b.Text(file.Name);
                *b.Ptr(12) = b.Text(name);
                *Module1.At(b.P, 16) = (byte)(replace ? 1 : 0);
                b.Param(24, file.Disk, file);
                uint result = (uint)Module1.pSetRenameFile((_PROC_TRENAMEINFORMATION*)b.P);
                if (result == 0)
                {
                    file.Name = name;
                }
                return result;
            }
        }

        public static uint CreateDirectory(string disk, string name)
        {
            Mounted mounted = Find(disk);
            if (mounted.ReadOnly)
            {
                return WriteProtect;
            }
            using (Block b = new Block(40))
            {
                b.Remote(4, name);
                *b.Long(32) = mounted.Param;
                return (uint)Module1.pCreateDirectoryW((_PROC_TDirectory*)b.P);
            }
        }

        public static uint SetInformation(OpenFile file, DateTime creation, DateTime access, DateTime write, FileAttributes attributes)
        {
            using (Block b = new Block(64))
            {
                b.Remote(4, file.Name);
                Module1.transtime(creation, (_FILETIME*)b.Long(20));
                Module1.transtime(access, (_FILETIME*)b.Long(28));
                Module1.transtime(write, (_FILETIME*)b.Long(36));
                *b.Int(44) = (int)attributes;
                b.Param(48, file.Disk, file);
                return (uint)Module1.pSetBasicInformation((_PROC_TBASICINFORMATION*)b.P);
            }
        }

        public static uint SetSize(OpenFile file, ulong size)
        {
            return Resize(file, size, 0);
        }

        public static uint SetAllocationSize(OpenFile file, ulong size)
        {
            return Resize(file, size, 1);
        }

        public static uint SetValidDataLength(OpenFile file, ulong size)
        {
            return Resize(file, size, 2);
        }

        // End of file, allocation size and valid data length share one block.
        private static uint Resize(OpenFile file, ulong size, int kind)
        {
            if (file.Disk.ReadOnly)
            {
                return WriteProtect;
            }
            using (Block b = new Block(48))
            {
                b.Remote(4, file.Name);
                *b.Long(24) = (long)size;
                b.Param(32, file.Disk, file);
                return (uint)(kind == 0 ? Module1.pSetEndOfFileInformation((PROC_TALLOCINFORMATION*)b.P)
                    : kind == 1 ? Module1.pSetAllocateInformation((PROC_TALLOCINFORMATION*)b.P)
                    : Module1.pSetValidDataLength((_PROC_TVALIDDATALENGTH*)b.P));
            }
        }

        /// <summary>
        /// The short name goes inline in the block; one longer than the room there is refused.
        /// </summary>
        public static uint SetShortName(OpenFile file, string name)
        {
            if (file.Disk.ReadOnly)
            {
                return WriteProtect;
            }
            using (Block b = new Block(48))
            {
                char* inline = (char*)Module1.At(b.P, 8);
                if (name.Length >= (char*)Module1.At(b.P, 32) - inline)
                {
                    return 123; // ERROR_INVALID_NAME
                }
                *b.Ptr(4) = processId.ToPointer();
                Marshal.Copy(name.ToCharArray(), 0, (IntPtr)inline, name.Length);
                b.Param(32, file.Disk, file);
                return (uint)Module1.pSetShortFile((_PROC_TSHORTNAME*)b.P);
            }
        }

        public static uint QueryAttributes(OpenFile file, out TGetAttributeFile attributes)
        {
            using (Block b = new Block(40))
            {
                b.Remote(0, file.Name);
                b.Param(24, file.Disk, file);
                uint result = (uint)Module1.pQueryAttributeTag((_PROC_TAttributeTag*)b.P);
                attributes = new TGetAttributeFile(null, null) { Attributes = (FileAttributes)(*b.Int(16)), ReparseTag = (uint)*b.Int(20) };
                return result;
            }
        }

        /// <summary>
        /// Sends a device I/O control with the input bytes; output holds the bytes that came back,
        /// at most outputLength.
        /// </summary>
        public static uint IoControl(OpenFile file, uint code, byte[] input, int outputLength, out byte[] output)
        {
            using (Block b = new Block(64))
            {
                byte[] buffer = new byte[Math.Max(input.Length, outputLength)];
                input.CopyTo(buffer, 0);
                b.Remote(4, file.Name);
                *b.Int(20) = input.Length;
                *b.Int(24) = outputLength;
                *b.Int(32) = (int)code;
                b.Param(48, file.Disk, file);
                fixed (byte* p = buffer)
                {
                    *b.Ptr(36) = p;
                    uint result = (uint)Module1.pDeviceIoControlDirectBuffer((_TVDFS_IOCTLDB*)b.P);
                    Array.Resize(ref buffer, *b.Int(28));
                    output = buffer;
                    return result;
                }
            }
        }

        /// <summary>
        /// Locks (or unlocks) the file; true when the driver reports success.
        /// </summary>
        public static bool Lock(OpenFile file, bool locking)
        {
            using (Block b = new Block(24))
            {
                *Module1.At(b.P, 4) = (byte)(locking ? 1 : 0);
                b.Param(8, file.Disk, file);
                return Module1.pLock((_PROC_TLOCK*)b.P) != 0;
            }
        }

        public static uint VolumeInformation(string disk, out TGetVolumeInformation1 info)
        {
            uint serial, support;
            string name;
            uint result = Volume(disk, false, out serial, out support, out name);
            info = new TGetVolumeInformation1(null, null) { SerialNumber = serial, SupportObject = (byte)support != 0, Name = name };
            return result;
        }

        public static uint VolumeAttributes(string disk, out TGetVolumeInformation2 info)
        {
            uint attributes, length;
            string name;
            uint result = Volume(disk, true, out attributes, out length, out name);
            info = new TGetVolumeInformation2(null, null) { FileSystemAttributes = attributes, MaximumComponentLength = length, FileSystemName = name };
            return result;
        }

        // Both volume queries: two values at 20 and 24, a name of up to 32 characters.
        private static uint Volume(string disk, bool attributes, out uint first, out uint second, out string name)
        {
            Mounted mounted = Find(disk);
            using (Block b = new Block(48))
            {
                char* text = stackalloc char[33];
                text[0] = '\0';
                b.Remote(4, "\\");
                *b.Ptr(28) = text;
                *b.Int(32) = 33;
                *b.Long(40) = mounted.Param;
                int result = attributes ? Module1.pQueryAttributeInformation((_PROC_TATTRIBUTEINFORMATION*)b.P) : Module1.pQueryVolumeInformation((_PROC_TVOLUMEINFORMATION*)b.P);
                first = (uint)*b.Int(20);
                second = (uint)*b.Int(24);
                name = new string(text);
                return (uint)result;
            }
        }

        public static uint SetVolumeName(string disk, string label)
        {
            Mounted mounted = Find(disk);
            if (mounted.ReadOnly)
            {
                return WriteProtect;
            }
            using (Block b = new Block(40))
            {
                b.Remote(4, "\\");
                *b.Ptr(20) = b.Text(label);
                b.Param(24, mounted, null);
                return (uint)Module1.pSetVolumeName((_PROC_TSVI_NAME*)b.P);
            }
        }

        public static uint VolumeSize(string disk, out TGetVolumeSize1 size)
        {
            Mounted mounted = Find(disk);
            using (Block b = new Block(56))
            {
                b.Remote(4, "\\");
                *b.Long(48) = mounted.Param;
                uint result = (uint)Module1.pQuerySizeInformation((_PROC_TFileFsSizeInformation*)b.P);
                size = new TGetVolumeSize1(null, null) { BytesPerSector = *(ushort*)Module1.At(b.P, 20), TotalAllocationUnits = (ulong)*b.Long(24), SectorsPerAllocationUnit = (uint)*b.Int(32), AvailableAllocationUnits = (ulong)*b.Long(40) };
                return result;
            }
        }

        public static uint VolumeFullSize(string disk, out TGetVolumeSize2 size)
        {
            Mounted mounted = Find(disk);
            using (Block b = new Block(72))
            {
                b.Remote(4, "\\");
                *b.Long(64) = mounted.Param;
                uint result = (uint)Module1.pQueryFullSizeInformation((_PROC_TFileFsFullSizeInformation*)b.P);
                size = new TGetVolumeSize2(null, null) { FileFullSize = (ulong)*b.Long(24), AvailableAllocationUnits = (ulong)*b.Long(32), SectorsPerAllocationUnit = (uint)*b.Int(40), BytesPerSector = *(ushort*)Module1.At(b.P, 44), TotalAllocationUnits = (ulong)*b.Long(48) };
                return result;
            }
        }

        /// <summary>
        /// Sends the eject request and releases whoever waits in HD.WaitEject.
        /// </summary>
        public static uint Eject(string disk)
        {
            Mounted mounted = Find(disk);
            using (Block b = new Block(24))
            {
                *b.Long(16) = mounted.Param;
                uint result = (uint)Module1.pEjectMedia((_PROC_TEjectMedia*)b.P);
                mounted.Ejected.Set();
                return result;
            }
        }

        /// <summary>
        /// Reports an exception that the driver met in a request (its function, index, address
        /// and code) to the disk.
        /// </summary>
        public static uint ReportException(string disk, ushort function, uint index, uint address, uint code)
        {
            Mounted mounted = Find(disk);
            using (Block b = new Block(40))
            {
                *(ushort*)Module1.At(b.P, 4) = function;
                *b.Int(8) = (int)index;
                *b.Int(12) = (int)address;
                *b.Int(16) = (int)code;
                b.Param(24, mounted, null);
                return (uint)Module1.pException((_TVDFS_EXCEPTION*)b.P);
            }
        }

        /// <summary>
        /// Tells the disk that a process using it has gone.
        /// </summary>
        public static void Disconnect(string disk)
        {
            Mounted mounted = Find(disk);
            using (Block b = new Block(16))
            {
                b.Param(0, mounted, null);
                Module1.pDisconnect((_TPARAM_VDFS*)b.P);
            }
        }

        /// <summary>
        /// Reports an internal error of the driver, with its log line, to the disk; true when the
        /// disk took it.
        /// </summary>
        public static bool ReportError(string disk, uint error, string log)
        {
            Mounted mounted = Find(disk);
            fixed (byte* text = Encoding.Default.GetBytes(log + "\0"))
            {
                return Module1.ReportInternalError(mounted.Param, error, (sbyte*)text);
            }
        }
    }
}
