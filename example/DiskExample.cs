/*
 * FolderDisk answers disk requests from a folder on this machine: each request name is mapped
 * under the root folder, and the file object that create stores on the request is what read and
 * close later cast or dispose. Run mounts the disk, reads the volume name and the root listing,
 * then opens the first plain file, reads at most 200 bytes and closes it before unmounting. The
 * exit code comes from the last error recorded: listing, then open, then read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Garlelio.Disk;
using Garlelio.Disk.FileSystem;
using Garlelio.Disk.FileSystem.HandlerV1;

namespace Example
{
    internal static class DiskExample
    {
        // Serves a folder of this machine: open, read, close, list and the volume name.
        private sealed class FolderDisk : HD
        {
            /// <summary>
            /// Made absolute once in the constructor, so every path from Local stays absolute even
            /// if the working directory changes.
            /// </summary>
            private readonly string root;

            internal FolderDisk(string root)
            {
                this.root = Path.GetFullPath(root);
            }

            private string Local(string name)
            {
                // Leading backslashes are stripped because Path.Combine returns a rooted second
                // path as it stands. For example, root C:\data and name "\docs\a.txt" give
                // C:\data\docs\a.txt.
                return Path.Combine(root, name.TrimStart('\\').Replace('\\', Path.DirectorySeparatorChar));
            }

            public override uint TriggerCreateFile(TCreateFile h)
            {
                string path = Local(h.Remote.GetFileName);
                // A name that exists only as a directory gets 0 with no stream stored; anything
                // else missing gets 2.
                if (!File.Exists(path))
                {
                    return System.IO.Directory.Exists(path) ? 0u : 2u; // ERROR_FILE_NOT_FOUND
                }
                // Mode, access and share come from the request as they are, so the driver's
                // disposition decides whether the open may fail.
                h.ParamFile = new FileStream(path, h.CreateDisposition, h.DesiredAccess, h.ShareAccess);
                h.o_ModeCreated = TModeCreated.Opened;
                return 0;
            }

            /// <summary>
            /// Allocates the requested length, reads from the requested offset and passes on only
            /// what was read. With a 100-byte file, Seek 60 and Length 200, count is 40.
            /// </summary>
            public override uint TriggerReadFile(TReadFile h)
            {
                FileStream stream = (FileStream)h.Param.File;
                byte[] buffer = new byte[h.Length];
                // Each request carries its own offset, so the position is set every time rather
                // than relying on the previous read.
                stream.Position = (long)h.Seek;
                int count = stream.Read(buffer, 0, buffer.Length);
                h.SetData(buffer, (uint)count);
                return 0;
            }

            /// <summary>
            /// Nothing is released here; the file object is disposed in TriggerClose.
            /// </summary>
            public override uint TriggerCleanup(TClose h)
            {
                return 0;
            }

            /// <summary>
            /// Disposes the stored file object only if it is disposable; a null one, as left by a
            /// directory open, is skipped.
            /// </summary>
            public override uint TriggerClose(TClose h)
            {
                (h.Param.File as IDisposable)?.Dispose();
                return 0;
            }

            public override uint TriggerQueryListFiles1(TGetList1 h)
            {
                // Directories are added before files, each group in the order DirectoryInfo
                // returns it.
                DirectoryInfo directory = new DirectoryInfo(Local(h.Directory));
                foreach (DirectoryInfo d in directory.GetDirectories())
                {
                    h.Add(new TPSetList1(d));
                }
                foreach (FileInfo f in directory.GetFiles())
                {
                    h.Add(new TPSetList1(f));
                }
                return 0;
            }

            public override uint TriggerQueryVolumeInfo(TGetVolumeInformation1 h)
            {
                // The volume name is the last segment of the root; root C:\data\photos gives
                // "photos".
                h.Name = Path.GetFileName(root);
                return 0;
            }
        }

        // Mounts the folder as disk V:, lists its root and reads its first file through the
        // driver stand-in, then unmounts.
        internal static int Run(string[] args)
        {
            // With no argument the current directory is served.
            string folder = args.Length > 0 ? args[0] : ".";
            if (!Directory.Exists(folder))
            {
                Console.Error.WriteLine("no such folder: {0}", folder);
                return 1;
            }
            using (FolderDisk disk = new FolderDisk(folder))
            {
                disk.Mount("V:");
                Console.WriteLine("mounted {0} ({1}, id {2}), driver version {3}.{4}", disk.DosName, disk.DriverName, disk.ID, disk.HiVersion, disk.LoVersion);
                TGetVolumeInformation1 volume;
                Vdfs.VolumeInformation("V:", out volume);
                Console.WriteLine("volume name: {0}", volume.Name);
                List<Vdfs.Entry> entries;
                uint error = Vdfs.List("V:", "\\", out entries);
                Vdfs.Entry first = null;
                foreach (Vdfs.Entry entry in entries)
                {
                    Console.WriteLine("  {0,-30} {1,10} {2:u}", entry.Name, entry.Size, entry.LastWriteTime);
                    // Keeps the first entry that is not a directory; directories leave it null, so
                    // the search goes on. For entries dir "a", file "b.txt", file "c.txt", first
                    // becomes b.txt.
                    first = first ?? ((entry.Attributes & FileAttributes.Directory) == 0 ? entry : null);
                }
                if (first != null)
                {
                    Vdfs.OpenFile file;
                    error = Vdfs.CreateFile("V:", "\\" + first.Name, FileMode.Open, FileAccess.Read, FileShare.Read, out file);
                    // Caps the read at 200 bytes: a 50-byte file gives a 50-byte buffer, a
                    // 5000-byte file gives 200.
                    byte[] buffer = new byte[Math.Min(first.Size, 200)];
                    uint count = 0;
                    // The read runs only if the open succeeded; otherwise the open's error is kept
                    // and count stays 0, so nothing is printed.
                    error = error != 0 ? error : Vdfs.ReadFile(file, 0, buffer, false, out count);
                    Console.WriteLine("read {0} bytes of {1}:\n{2}", count, first.Name, Encoding.UTF8.GetString(buffer, 0, (int)count));
                    Vdfs.CloseFile(file);
                }
                Console.WriteLine("unmounted: {0}", disk.UnMount());
                // error holds the listing result when no plain file was found, otherwise the open
                // or read result.
                return error == 0 ? 0 : 1;
            }
        }
    }
}
