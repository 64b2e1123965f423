/*
 * Exercises the HD disk base class end to end: each test mounts a subclass on a drive letter,
 * sends requests through the static Vdfs calls, and checks both the code each call returns and
 * what the overridden Trigger methods recorded or handed back. DiskTests uses an in-memory disk
 * whose triggers log calls into a list and keep files as MemoryStreams keyed by path.
 * DiskRequestTests backs its disk with a fresh temporary folder, opened in the constructor and
 * removed in Dispose. A trigger's return value is the code the matching Vdfs call reports, and the
 * tests expect outputs to stay unset when a trigger fails or is not overridden.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Garlelio;
using Garlelio.Disk;
using Garlelio.Disk.FileSystem;
using Garlelio.Disk.FileSystem.HandlerV1;
using Xunit;

public class DiskTests
{
    // Serves files from memory; each open file's object is its MemoryStream.
    internal sealed class MemoryDisk : HD
    {
        /// <summary>
        /// Keyed by the path as the request carries it, leading backslash included (\a.txt). The
        /// same stream object becomes the open file's object, so writes through Vdfs show up here,
        /// and tests can seed a file by adding it directly.
        /// </summary>
        public readonly Dictionary<string, MemoryStream> Files = new Dictionary<string, MemoryStream>();
        /// <summary>
        /// Logs create, raw read, list, mkdir and close requests in the order they arrive. Tests
        /// check Last() or a fixed index, so the order of calls inside a test matters.
        /// </summary>
        public readonly List<string> Calls = new List<string>();
        /// <summary>
        /// The last set-information request, kept whole so a test can read the times and attributes
        /// it carried.
        /// </summary>
        public TSetInformation Set;
        /// <summary>
        /// The DeleteOnClose value the most recent cleanup request carried.
        /// </summary>
        public bool Deleted;

        /// <summary>
        /// A missing file asked for with FileMode.Open gets 2 and no ParamFile; any other
        /// disposition creates an empty stream first. The log line records the short name, the
        /// complete name and whether ParamDisk is this disk. The failed Open is logged too, which
        /// is why the later create sits at Calls[1].
        /// </summary>
        public override uint TriggerCreateFile(TCreateFile h)
        {
            string name = h.Remote.GetFileName;
            Calls.Add("create " + name + " " + h.Remote.GetCompletFileName + " " + (h.ParamDisk == this));
            bool exists = Files.ContainsKey(name);
            if (!exists && h.CreateDisposition == FileMode.Open)
            {
                return 2;
            }
            if (!exists)
            {
                Files[name] = new MemoryStream();
            }
            // Tells the caller whether the file was opened or created; a new name is expected to
            // come back as Created.
            h.o_ModeCreated = exists ? TModeCreated.Opened : TModeCreated.Created;
            h.ParamFile = Files[name];
            return 0;
        }

        /// <summary>
        /// Writes at the requested offset, overwriting or extending the stream. It reports no
        /// count, yet the test expects WriteFile to report all 5 bytes.
        /// </summary>
        public override uint TriggerWriteFile(TWriteFile h)
        {
            MemoryStream s = (MemoryStream)h.Param.File;
            s.Position = (long)h.Seek;
            s.Write(h.data, 0, h.data.Length);
            return 0;
        }

        /// <summary>
        /// Hands back every byte from Seek to the end, whatever the caller's buffer holds; the
        /// tests expect Vdfs to cut this down. Example: a file holding 1..5 read at offset 1 gives
        /// 4 bytes here, and a 3-byte buffer ends with 2,3,4 and a count of 3.
        /// </summary>
        public override uint TriggerReadFile(TReadFile h)
        {
            MemoryStream s = (MemoryStream)h.Param.File;
            byte[] all = s.ToArray().Skip((int)h.Seek).ToArray();
            h.SetData(all, (uint)all.Length);
            return 0;
        }

        /// <summary>
        /// Logs only IOMap and supplies no data, so a raw read through Vdfs reports 0 bytes.
        /// </summary>
        public override uint TriggerReadRaw(TReadRaw h)
        {
            Calls.Add("raw " + h.IOMap);
            return 0;
        }

        /// <summary>
        /// Lists every stored file whatever directory is asked for. Each name loses its leading
        /// backslash, gets a fixed UTC creation time, and its size is the stream length. The zero
        /// third argument is expected back as the zero file time for last write. One directory
        /// entry named "dir" follows the files.
        /// </summary>
        public override uint TriggerQueryListFiles1(TGetList1 h)
        {
            Calls.Add("list " + h.Directory);
            foreach (KeyValuePair<string, MemoryStream> f in Files)
            {
                h.Add(new TPSetList1(0x20u, new DateTime(2020, 5, 6, 7, 8, 9, DateTimeKind.Utc), 0u, (uint)f.Value.Length, f.Key.TrimStart('\\')));
            }
            h.Add(new TPSetList1(true, "dir"));
            return 0;
        }

        /// <summary>
        /// Fills every field before checking the class, then fails with 87 for any class but All.
        /// The test expects Vdfs to drop the fields on failure, so EndOfFile comes back 0.
        /// LastWriteTime is given in local time and is expected back as its UTC equivalent.
        /// </summary>
        public override uint TriggerQueryFileInfo(TGetInformation h)
        {
            MemoryStream s = (MemoryStream)h.Param.File;
            h.EndOfFile = (ulong)s.Length;
            h.AllocationSize = 4096;
            h.Attributes = FileAttributes.Archive;
            h.NumberOfLinks = 1;
            h.LastWriteTime = new DateTime(2021, 1, 2, 3, 4, 5, DateTimeKind.Local);
            return h.Class == TFileInformationClass.All ? 0u : 87u;
        }

        public override uint TriggerQuerySizeFile(TGetFileSize h)
        {
            h.Size = (ulong)((MemoryStream)h.Param.File).Length;
            h.AllocationSize = 4096;
            return 0;
        }

        /// <summary>
        /// Refuses a target that already exists unless ReplaceIfExists is set. Otherwise it stores
        /// the same stream under the new key, then removes the old key.
        /// </summary>
        public override uint TriggerMoveFile(TRename h)
        {
            if (Files.ContainsKey(h.New) && !h.ReplaceIfExists)
            {
                return 183; // ERROR_ALREADY_EXISTS
            }
            Files[h.New] = (MemoryStream)h.Param.File;
            Files.Remove(h.Old);
            return 0;
        }

        public override uint TriggerCreateDirectory(TCreateDirectory h)
        {
            Calls.Add("mkdir " + h.Name);
            return 0;
        }

        public override uint TriggerSetInformationFile(TSetInformation h)
        {
            Set = h;
            return 0;
        }

        /// <summary>
        /// Truncates or extends the stream; SetSize(file, 2) leaves 2 of the 5 bytes.
        /// </summary>
        public override uint TriggerSetEndOfFile(TSetSize h)
        {
            ((MemoryStream)h.Param.File).SetLength((long)h.Size);
            return 0;
        }

        /// <summary>
        /// A file named \keep is reported as not deletable with 5. SetDeleteOnClose is expected to
        /// return that code, and the later cleanup then sees DeleteOnClose false.
        /// </summary>
        public override uint TriggerIsDeleable(TIsFileDeletable h)
        {
            return h.Remote.GetFileName == "\\keep" ? 5u : 0u;
        }

        public override uint TriggerCleanup(TClose h)
        {
            Deleted = h.DeleteOnClose;
            return 0;
        }

        /// <summary>
        /// Logs the name the file has when it closes (after a rename, the new one) and whether its
        /// file object is still attached.
        /// </summary>
        public override uint TriggerClose(TClose h)
        {
            Calls.Add("close " + h.Remote.GetFileName + " " + (h.Param.File != null));
            return 0;
        }
    }

    [Fact]
    public void MountUnMountAndWaitEject()
    {
        // Two disks, so the second can try the letter the first one holds.
        using (MemoryDisk disk = new MemoryDisk(), other = new MemoryDisk())
        {
            disk.Tag = "memory";
            Assert.False(disk.IsMounted());
            // A lower-case letter is accepted, and DosName comes back upper-case.
            Assert.True(disk.Mount("m:"));
            Assert.True(disk.IsMounted());
            Assert.Equal("M:", disk.DosName);
            Assert.StartsWith("\\Device\\Vdfs", disk.DriverName);
            Assert.True(Guid.TryParse(disk.VolumeUUID, out _));
            Assert.NotEqual(0, disk.ID);
            Assert.Equal(8588287u, disk.FlagsMounted);

            // With Exception left on, a failed mount throws. The message carries the same two
            // values kept in LastErrorParam and LastErrorWindows.
            VDFS_Exception e = Assert.Throws<VDFS_Exception>(() => other.Mount("M:"));
            Assert.Equal("Disk VDFS not mounted errorparam:1 errorwindows:85", e.Message);
            Assert.Equal(1u, other.LastErrorParam);
            Assert.Equal(85u, other.LastErrorWindows);
            // With Exception off, failures return false instead of throwing; an empty drive name
            // gives 123.
            other.Exception = false;
            Assert.False(other.Mount(""));
            Assert.Equal(123u, other.LastErrorWindows);
            Assert.False(other.IsMounted());

            // WaitEject waits up to the given milliseconds for an eject. With none pending, 50 ms
            // gives false. The thread ejects after 100 ms, which releases the 5000 ms wait. The
            // wait after that is false again, so one eject answers one wait.
            Assert.False(disk.WaitEject(50));
            new Thread(() => { Thread.Sleep(100); Vdfs.Eject("M:"); }).Start();
            Assert.True(disk.WaitEject(5000));
            Assert.False(disk.WaitEject(50));

            Assert.True(disk.UnMount());
            Assert.False(disk.IsMounted());
            // After unmount, Eject no longer knows the letter. A second UnMount fails, throwing or
            // returning false according to Exception. The letter is then free for the other disk.
            Assert.Throws<DriveNotFoundException>(() => Vdfs.Eject("M:"));
            Assert.Throws<VDFS_Exception>(() => disk.UnMount());
            disk.Exception = false;
            Assert.False(disk.UnMount());
            Assert.False(disk.WaitEject(0));
            Assert.True(other.Mount("M:"));
        }
    }

    [Fact]
    public void FileRequestsReachTheTriggersAndAnswerBack()
    {
        using (MemoryDisk disk = new MemoryDisk())
        {
            disk.Mount("F:");
            Vdfs.OpenFile file;
            Assert.Equal(2u, Vdfs.CreateFile("F:", "\\a.txt", FileMode.Open, FileAccess.Read, FileShare.None, out file));
            Assert.Null(file);
            Assert.Equal(0u, Vdfs.CreateFile("F:", "\\a.txt", FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None, out file));
            Assert.Equal(TModeCreated.Created, file.Created);
            // Calls[0] holds the failed Open above; this is the create that succeeded.
            Assert.Equal("create \\a.txt \\a.txt True", disk.Calls[1]);
            uint count;
            Assert.Equal(0u, Vdfs.WriteFile(file, 0, new byte[] { 1, 2, 3, 4, 5 }, false, out count));
            Assert.Equal(5u, count);

            byte[] buffer = new byte[3];
            Assert.Equal(0u, Vdfs.ReadFile(file, 1, buffer, false, out count));
            Assert.Equal(3u, count);
            Assert.Equal(new byte[] { 2, 3, 4 }, buffer);

            List<Vdfs.Entry> entries;
            Assert.Equal(0u, Vdfs.List("F:", "\\", out entries));
            Assert.Equal("list \\", disk.Calls.Last());
            Assert.Equal(new[] { "a.txt", "dir" }, entries.Select(x => x.Name));
            Assert.Equal(5ul, entries[0].Size);
            // The UTC creation time compares equal to this value of unspecified kind, because
            // DateTime equality ignores Kind.
            Assert.Equal(new DateTime(2020, 5, 6, 7, 8, 9), entries[0].CreationTime);
            Assert.Equal(DateTime.FromFileTimeUtc(0), entries[0].LastWriteTime);
            // A directory entry built from only a flag and a name is expected back with Directory
            // and Normal set and zero times.
            Assert.Equal(FileAttributes.Directory | FileAttributes.Normal, entries[1].Attributes);
            Assert.Equal(DateTime.FromFileTimeUtc(0), entries[1].CreationTime);

            ulong size, allocation;
            Assert.Equal(0u, Vdfs.QuerySize(file, out size, out allocation));
            Assert.Equal(5ul, size);
            Assert.Equal(4096ul, allocation);
            TGetInformation info;
            Assert.Equal(0u, Vdfs.QueryInformation(file, TFileInformationClass.All, out info));
            Assert.Equal(5ul, info.EndOfFile);
            Assert.Equal(FileAttributes.Archive, info.Attributes);
            Assert.Equal(new DateTime(2021, 1, 2, 3, 4, 5, DateTimeKind.Local).ToUniversalTime(), info.LastWriteTime);
            Assert.Equal(87u, Vdfs.QueryInformation(file, TFileInformationClass.Basic, out info));
            Assert.Equal(0ul, info.EndOfFile);

            Assert.Equal(0u, Vdfs.SetSize(file, 2));
            Assert.Equal(2, disk.Files["\\a.txt"].Length);
            DateTime when = new DateTime(2019, 12, 31, 23, 0, 0, DateTimeKind.Utc);
            Assert.Equal(0u, Vdfs.SetInformation(file, when, when.AddDays(1), when.AddDays(2), FileAttributes.ReadOnly));
            Assert.Equal(when, disk.Set.CreationTime);
            Assert.Equal(when.AddDays(1), disk.Set.LastAccessTime);
            Assert.Equal(when.AddDays(2), disk.Set.LastWriteTime);
            Assert.Equal(FileAttributes.ReadOnly, disk.Set.Attributes);

            Assert.Equal(0u, Vdfs.CreateDirectory("F:", "\\sub"));
            Assert.Equal("mkdir \\sub", disk.Calls.Last());
            Vdfs.OpenFile keep;
            Vdfs.CreateFile("F:", "\\keep", FileMode.Create, FileAccess.Write, FileShare.None, out keep);
            // \keep exists by now, so renaming onto it without replace is refused with 183.
            Assert.Equal(183u, Vdfs.Rename(file, "\\keep", false));
            Assert.Equal(0u, Vdfs.Rename(file, "\\b.txt", false));
            Assert.Equal("\\b.txt", file.Name);
            Assert.Equal(new[] { "\\b.txt", "\\keep" }, disk.Files.Keys.OrderBy(k => k));

            Assert.Equal(5u, Vdfs.SetDeleteOnClose(keep, false));
            Assert.Equal(0u, Vdfs.CloseFile(keep));
            Assert.False(disk.Deleted);
            Assert.Equal(0u, Vdfs.SetDeleteOnClose(file, false));
            Assert.Equal(0u, Vdfs.CloseFile(file));
            Assert.True(disk.Deleted);
            // The close log shows the name after the rename.
            Assert.Equal("close \\b.txt True", disk.Calls.Last());
            disk.UnMount();
        }
    }

    [Fact]
    public void VolumeQueriesReturnWhatTheHandlerFilled()
    {
        using (VolumeDisk disk = new VolumeDisk())
        {
            disk.Mount("W:");
            TGetVolumeInformation1 info;
            Assert.Equal(0u, Vdfs.VolumeInformation("W:", out info));
            Assert.Equal(0xCAFEu, info.SerialNumber);
            Assert.True(info.SupportObject);
            // The handler's 40-character label comes back cut to 32.
            Assert.Equal(new string('L', 32), info.Name);
            TGetVolumeInformation2 attributes;
            Assert.Equal(0u, Vdfs.VolumeAttributes("W:", out attributes));
            Assert.Equal(3u, attributes.FileSystemAttributes);
            Assert.Equal(255u, attributes.MaximumComponentLength);
            Assert.Equal("MEMFS", attributes.FileSystemName);
            TGetVolumeSize1 size;
            Assert.Equal(0u, Vdfs.VolumeSize("W:", out size));
            Assert.Equal(512, size.BytesPerSector);
            Assert.Equal(8u, size.SectorsPerAllocationUnit);
            // A unit count too large for uint is expected back whole.
            Assert.Equal(5000000000ul, size.TotalAllocationUnits);
            Assert.Equal(1000ul, size.AvailableAllocationUnits);
            disk.UnMount();
        }
    }

    /// <summary>
    /// Answers only the three volume queries, each with fixed values.
    /// </summary>
    private sealed class VolumeDisk : HD
    {
        public override uint TriggerQueryVolumeInfo(TGetVolumeInformation1 h)
        {
            h.SerialNumber = 0xCAFE;
            h.SupportObject = true;
            h.Name = new string('L', 40); // cut to the 32 characters a label holds
            return 0;
        }

        public override uint TriggerQueryVolumeAttribute(TGetVolumeInformation2 h)
        {
            h.FileSystemAttributes = 3;
            h.MaximumComponentLength = 255;
            h.FileSystemName = "MEMFS";
            return 0;
        }

        public override uint TriggerQueryVolumeSize1(TGetVolumeSize1 h)
        {
            h.BytesPerSector = 512;
            h.SectorsPerAllocationUnit = 8;
            h.TotalAllocationUnits = 5000000000;
            h.AvailableAllocationUnits = 1000;
            return 0;
        }
    }

    [Fact]
    public void UnansweredRequestsKeepTheBaseErrorAndLeaveOutputsUnset()
    {
        // A bare HD overrides no trigger. Each request is expected to return 1 and leave its
        // output null, empty or "".
        using (HD disk = new HD())
        {
            disk.Mount("B:");
            Vdfs.OpenFile file;
            Assert.Equal(1u, Vdfs.CreateFile("B:", "\\x", FileMode.Open, FileAccess.Read, FileShare.None, out file));
            Assert.Null(file);
            List<Vdfs.Entry> entries;
            Assert.Equal(1u, Vdfs.List("B:", "\\", out entries));
            Assert.Empty(entries);
            TGetVolumeInformation1 info;
            Assert.Equal(1u, Vdfs.VolumeInformation("B:", out info));
            Assert.Equal("", info.Name);
            Assert.Equal(1u, Vdfs.CreateDirectory("B:", "\\d"));
        }
    }

    [Fact]
    public void ReadsGiveAtMostTheLengthAskedForAndRawReadsPassNoMapFlag()
    {
        using (MemoryDisk disk = new MemoryDisk())
        {
            disk.Mount("R:");
            // Seeded after the mount with the 100 bytes 0..99, so the Open below finds an existing
            // file.
            disk.Files["\\big"] = new MemoryStream(Enumerable.Range(0, 100).Select(i => (byte)i).ToArray());
            Vdfs.OpenFile file;
            Vdfs.CreateFile("R:", "\\big", FileMode.Open, FileAccess.Read, FileShare.Read, out file);
            byte[] buffer = new byte[10];
            uint count;
            // Offset 95 of 100 bytes leaves 5, fewer than the 10-byte buffer, so the count is 5.
            // Offset 0 fills all 10, and the last byte is 9.
            Assert.Equal(0u, Vdfs.ReadFile(file, 95, buffer, false, out count));
            Assert.Equal(5u, count);
            Assert.Equal(0u, Vdfs.ReadFile(file, 0, buffer, false, out count));
            Assert.Equal(10u, count);
            Assert.Equal(9, buffer[9]);
            // With the raw flag set, the read goes to TriggerReadRaw, which supplies nothing: the
            // count is 0 and IOMap is logged as False.
            Assert.Equal(0u, Vdfs.ReadFile(file, 0, buffer, true, out count));
            Assert.Equal(0u, count);
            Assert.Equal("raw False", disk.Calls.Last());
            // A TReadRaw built by hand with null arguments; SetData and a repeated Dispose are
            // expected not to throw.
            var raw = new TReadRaw(null, null, 4, false, 0);
            raw.SetData(buffer, 4);
            raw.Dispose();
            raw.Dispose();
            Vdfs.CloseFile(file);
            disk.UnMount();
        }
    }

    [Fact]
    public void VersionsAccessFlagsOptionsAndLicence()
    {
        using (HD disk = new HD())
        {
            // The two version parts combine to 1024, which is HiVersion 4 and LoVersion 0 while
            // LoVersion stays below 256.
            Assert.Equal(1024, disk.HiVersion << 8 | disk.LoVersion);
            // IsAccessWrite takes an access mask: 2 and 0x40000000 count as write, 1 does not.
            Assert.True(HD.IsAccessWrite(2));
            Assert.True(HD.IsAccessWrite(0x40000000));
            Assert.False(HD.IsAccessWrite(1));
            disk.Write = false;
            disk.Raw = false;
            disk.Notify = true;
            disk.Mount("O:");
            // Turning Write and Raw off clears 32 and 8192 from the default mounted flags; turning
            // Notify on adds no bit.
            Assert.Equal(8588287u & ~32u & ~8192u, disk.FlagsMounted);
            disk.UnMount();

            // UnLoadLicense(true) returns false both with no license and with a license holding a
            // handle, but in the second case the handle is zeroed.
            Assert.True(disk.LicenseRequired);
            Assert.False(disk.UnLoadLicense(true));
            disk.License = new License { Handle = new IntPtr(1234) };
            Assert.False(disk.UnLoadLicense(true));
            Assert.Equal(IntPtr.Zero, disk.License.Handle);
        }
    }
}

// Requests that the driver stand-in sends to an HD subclass serving a temporary folder; each
// trigger records the values it was sent.
public class DiskRequestTests : IDisposable
{
    /// <summary>
    /// A unique name per test instance, so tests never share files.
    /// </summary>
    private readonly string folder = Path.Combine(Path.GetTempPath(), "disk" + Guid.NewGuid().ToString("N"));
    private readonly FolderDisk disk;
    /// <summary>
    /// Opened by the constructor for reading with read sharing; most tests send their requests
    /// against it.
    /// </summary>
    private readonly Vdfs.OpenFile file;

    /// <summary>
    /// xUnit runs this before each test and Dispose after it, so every test gets its own folder
    /// holding a.txt with "hello", a mount on Q: and the open file.
    /// </summary>
    public DiskRequestTests()
    {
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "a.txt"), "hello");
        disk = new FolderDisk(folder);
        disk.Mount("Q:");
        Vdfs.CreateFile("Q:", "\\a.txt", FileMode.Open, FileAccess.Read, FileShare.Read, out file);
    }

    /// <summary>
    /// Disposes the disk first, then removes the folder its open file lives in.
    /// </summary>
    public void Dispose()
    {
        disk.Dispose();
        Directory.Delete(folder, true);
    }

    /// <summary>
    /// Serves the temporary folder's real files; triggers that take part in a test log a line
    /// through Called.
    /// </summary>
    private sealed class FolderDisk : HD
    {
        private readonly string root;
        public readonly List<string> Calls = new List<string>();

        public FolderDisk(string root)
        {
            this.root = root;
        }

        /// <summary>
        /// Logs the call and returns 0, so a trigger can log and report success in one expression.
        /// </summary>
        private uint Called(string call)
        {
            Calls.Add(call);
            return 0;
        }

        public override uint TriggerCreateFile(TCreateFile h)
        {
            // Maps the request name onto the folder: \a.txt becomes root + "/a.txt". The
            // disposition, access and share go straight to FileStream.
            h.ParamFile = new FileStream(root + h.Remote.GetFileName.Replace('\\', '/'), h.CreateDisposition, h.DesiredAccess, h.ShareAccess);
            return Called("create " + h.Remote.GetFileName);
        }

        /// <summary>
        /// Lists the root folder whatever directory is asked for, sorted by path, with a directory
        /// flag and the bare name.
        /// </summary>
        public override uint TriggerQueryListFiles1(TGetList1 h)
        {
            foreach (string path in System.IO.Directory.GetFileSystemEntries(root).OrderBy(p => p))
            {
                h.Add(new TPSetList1(System.IO.Directory.Exists(path), Path.GetFileName(path)));
            }
            return 0;
        }

        /// <summary>
        /// Sets only these four fields; the test expects each one back unchanged.
        /// </summary>
        public override uint TriggerQueryFileInfo(TGetInformation h)
        {
            h.AccessFlags = 0x120089;
            h.AlignmentRequirement = 3;
            h.EaSize = 12;
            h.Mode = 0x20;
            return 0;
        }

        /// <summary>
        /// Flushes the real stream behind the open file before logging.
        /// </summary>
        public override uint TriggerFlush(TClose h)
        {
            ((FileStream)h.Param.File).Flush();
            return Called("flush " + h.Remote.GetFileName);
        }

        /// <summary>
        /// Per the tests, SetAllocationSize arrives here and SetValidDataLength arrives at
        /// TriggerSetEA.
        /// </summary>
        public override uint TriggerSetSizeFile(TSetSize h) => Called("allocate " + h.Remote.GetFileName + " " + h.Size);

        public override uint TriggerSetEA(TSetSize h) => Called("valid " + h.Remote.GetFileName + " " + h.Size);

        /// <summary>
        /// Logs the short name and whether the open file's object is the FileStream created above.
        /// </summary>
        public override uint TriggerSetShortFile(TShortname h) => Called("short " + h.Name + " " + (h.Param.File is FileStream));

        public override uint TriggerQueryAttributesFile(TGetAttributeFile h)
        {
            h.Attributes = FileAttributes.Archive | FileAttributes.ReparsePoint;
            h.ReparseTag = 0xA000000C;
            return Called("attributes " + h.Remote.GetFileName);
        }

        /// <summary>
        /// FileFullSize goes past 32 bits, so the test can check that all 64 bits come back.
        /// </summary>
        public override uint TriggerQueryVolumeSize2(TGetVolumeSize2 h)
        {
            h.FileFullSize = 0x100000005;
            h.BytesPerSector = 4096;
            h.SectorsPerAllocationUnit = 2;
            h.TotalAllocationUnits = 5000000000;
            h.AvailableAllocationUnits = 7;
            return 0;
        }

        public override uint TriggerSetVolumeName(TSetVolumeInformation1 h) => Called("label " + h.Name);

        /// <summary>
        /// Answers with the input reversed plus three zero bytes: 1,2,3 gives 3,2,1,0,0,0. The test
        /// asks for 4 output bytes and expects 3,2,1,0.
        /// </summary>
        public override uint TriggerIoctl(TIoCtl h)
        {
            h.OutBytes = h.InBytes.Reverse().Concat(new byte[3]).ToArray();
            return Called("ioctl " + h.CtlCode.ToString("X") + " " + string.Join(",", h.InBytes));
        }

        // A lock is refused while one is held, an unlock while none is.
        private bool locked;

        /// <summary>
        /// When locked is already true, &amp;&amp; stops before the assignment and false is
        /// returned. Otherwise the assignment sets locked and yields true. The log line is written
        /// either way.
        /// </summary>
        public override bool TriggerLock() => Called("lock") == 0 && !locked && (locked = true);

        /// <summary>
        /// When locked is true, the assignment clears it and !(false) gives true. When no lock is
        /// held, it gives false and leaves the flag as it is.
        /// </summary>
        public override bool TriggerUnLock() => Called("unlock") == 0 && locked && !(locked = false);

        /// <summary>
        /// Addr is logged in decimal and Code in hex, so 0x1234 logs as 4660.
        /// </summary>
        public override uint TriggerException(TException1 h) => Called("exception " + h.Function + " " + h.Index + " " + h.Addr + " " + h.Code.ToString("X"));

        public override void TriggerDisconnect() => Called("disconnect");

        /// <summary>
        /// Always true, because Called returns 0.
        /// </summary>
        public override bool TriggerReportError(uint error, string str) => Called("error " + error + " " + str) == 0;
    }

    [Fact]
    public void Flush()
    {
        Assert.Equal(0u, Vdfs.FlushFile(file));
        Assert.Equal("flush \\a.txt", disk.Calls.Last());
    }

    [Fact]
    public void AllocationSizeAndValidDataLength()
    {
        Assert.Equal(0u, Vdfs.SetAllocationSize(file, 8192));
        Assert.Equal("allocate \\a.txt 8192", disk.Calls.Last());
        Assert.Equal(0u, Vdfs.SetValidDataLength(file, 3));
        Assert.Equal("valid \\a.txt 3", disk.Calls.Last());
    }

    [Fact]
    public void ShortName()
    {
        Assert.Equal(0u, Vdfs.SetShortName(file, "A~1.TXT"));
        Assert.Equal("short A~1.TXT True", disk.Calls.Last());
    }

    [Fact]
    public void AttributesAndReparseTag()
    {
        TGetAttributeFile attributes;
        Assert.Equal(0u, Vdfs.QueryAttributes(file, out attributes));
        Assert.Equal("attributes \\a.txt", disk.Calls.Last());
        Assert.Equal(FileAttributes.Archive | FileAttributes.ReparsePoint, attributes.Attributes);
        Assert.Equal(0xA000000Cu, attributes.ReparseTag);
    }

    [Fact]
    public void VolumeFullSizeKeepsAll64Bits()
    {
        TGetVolumeSize2 size;
        Assert.Equal(0u, Vdfs.VolumeFullSize("Q:", out size));
        Assert.Equal(0x100000005ul, size.FileFullSize);
        Assert.Equal(4096, size.BytesPerSector);
        Assert.Equal(2u, size.SectorsPerAllocationUnit);
        Assert.Equal(5000000000ul, size.TotalAllocationUnits);
        Assert.Equal(7ul, size.AvailableAllocationUnits);
    }

    [Fact]
    public void VolumeLabel()
    {
        Assert.Equal(0u, Vdfs.SetVolumeName("Q:", "NEW LABEL"));
        Assert.Equal("label NEW LABEL", disk.Calls.Last());
    }

    [Fact]
    public void IoControlGivesBackAtMostTheOutputLength()
    {
        byte[] output;
        Assert.Equal(0u, Vdfs.IoControl(file, 0x90028, new byte[] { 1, 2, 3 }, 4, out output));
        Assert.Equal("ioctl 90028 1,2,3", disk.Calls.Last());
        Assert.Equal(new byte[] { 3, 2, 1, 0 }, output);
    }

    [Fact]
    public void LockAndUnlock()
    {
        Assert.True(Vdfs.Lock(file, true));
        Assert.Equal("lock", disk.Calls.Last());
        Assert.False(Vdfs.Lock(file, true));
        Assert.True(Vdfs.Lock(file, false));
        Assert.Equal("unlock", disk.Calls.Last());
        Assert.False(Vdfs.Lock(file, false));
    }

    [Fact]
    public void ExceptionReport()
    {
        Assert.Equal(0u, Vdfs.ReportException("Q:", 7, 3, 0x1234, 0xC0000005));
        Assert.Equal("exception 7 3 4660 C0000005", disk.Calls.Last());
    }

    [Fact]
    public void Disconnect()
    {
        Vdfs.Disconnect("Q:");
        Assert.Equal("disconnect", disk.Calls.Last());
    }

    [Fact]
    public void InternalErrorReport()
    {
        Assert.True(Vdfs.ReportError("Q:", 42, "queue full"));
        Assert.Equal("error 42 queue full", disk.Calls.Last());
    }

    [Fact]
    public void QueryInformationGivesBackEveryField()
    {
        TGetInformation info;
        Assert.Equal(0u, Vdfs.QueryInformation(file, TFileInformationClass.All, out info));
        Assert.Equal(0x120089u, info.AccessFlags);
        Assert.Equal(3u, info.AlignmentRequirement);
        Assert.Equal(12u, info.EaSize);
        Assert.Equal(0x20u, info.Mode);
    }

    [Fact]
    public void ALongNameGetsNoShortName()
    {
        string name = new string('n', 42) + ".txt";
        File.WriteAllText(Path.Combine(folder, name), "");
        List<Vdfs.Entry> entries;
        Assert.Equal(0u, Vdfs.List("Q:", "\\", out entries));
        Assert.Equal(new[] { "a.txt", name }, entries.Select(e => e.Name));
        // The 46-character name is expected to get an empty short name.
        Assert.Equal(new[] { "a.txt", "" }, entries.Select(e => e.ShortName));
        // A name too long for the listing record is left out of it, not written past its end.
        using (DiskTests.MemoryDisk memory = new DiskTests.MemoryDisk())
        {
            memory.Mount("L:");
            memory.Files["\\" + new string('n', 300)] = new MemoryStream();
            Assert.Equal(0u, Vdfs.List("L:", "\\", out entries));
            // The 300-character name comes back as an empty name.
            Assert.Equal(new[] { "", "dir" }, entries.Select(e => e.Name));
            memory.UnMount();
        }
    }

    [Fact]
    public void AReadOnlyDiskRefusesChanges()
    {
        disk.UnMount();
        disk.Write = false;
        disk.Mount("Q:");
        Vdfs.OpenFile write, read;
        // On the read-only mount, a create with write access fails with 19.
        Assert.Equal(19u, Vdfs.CreateFile("Q:", "\\b.txt", FileMode.Create, FileAccess.Write, FileShare.None, out write));
        Assert.Equal(0u, Vdfs.CreateFile("Q:", "\\a.txt", FileMode.Open, FileAccess.Read, FileShare.Read, out read));
        uint count;
        // A handle opened for reading still gets 19 for a write, raw or not, and so do the other
        // changes below.
        Assert.Equal(19u, Vdfs.WriteFile(read, 0, new byte[] { 1 }, false, out count));
        Assert.Equal(19u, Vdfs.WriteFile(read, 0, new byte[] { 1 }, true, out count));
        Assert.Equal(19u, Vdfs.SetSize(read, 0));
        Assert.Equal(19u, Vdfs.SetDeleteOnClose(read, false));
        Assert.Equal(19u, Vdfs.Rename(read, "\\c.txt", false));
        Assert.Equal(19u, Vdfs.CreateDirectory("Q:", "\\d"));
        Assert.Equal(19u, Vdfs.SetVolumeName("Q:", "X"));
        // None of the refused requests reached a trigger: the last log line is still the create of
        // a.txt.
        Assert.Equal("create \\a.txt", disk.Calls.Last());
        // A flush is still allowed, and the file on disk keeps its text.
        Assert.Equal(0u, Vdfs.FlushFile(read));
        Assert.Equal("hello", File.ReadAllText(Path.Combine(folder, "a.txt")));
    }

    [Fact]
    public void AfterUnMountRequestsAreRefused()
    {
        disk.UnMount();
        uint count;
        // After unmount, requests on the old handle or the drive throw DriveNotFoundException.
        Assert.Throws<DriveNotFoundException>(() => Vdfs.ReadFile(file, 0, new byte[5], false, out count));
        List<Vdfs.Entry> entries;
        Assert.Throws<DriveNotFoundException>(() => Vdfs.List("Q:", "\\", out entries));
        disk.Mount("Q:");
        // Even after a fresh mount, the handle opened under the earlier mount is refused.
        Assert.Throws<DriveNotFoundException>(() => Vdfs.FlushFile(file));
    }
}
