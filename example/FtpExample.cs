/*
 * Serves a folder over FTP: Run checks the folder, builds a FolderServer, sets the port (2121 by
 * default), starts it and keeps it running until a line is read, or for a minute if input is
 * already at end, then stops it. FolderServer answers each engine callback with a file-system call
 * under its root. The client object that TriggerConnect returns is the address string, which the
 * log callbacks print. Open and create hand the engine a Stream, and the read, write, seek, size
 * and close callbacks cast that object back to Stream.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Garlelio.Disk.FileSystem.HandlerV1;
using Garlelio.FtpServer;

namespace Example
{
    internal static class FtpExample
    {
        // Serves a folder over FTP on 127.0.0.1 (user "anonymous", any password) until Enter is
        // pressed; with no input at all, for one minute.
        internal static int Run(string[] args)
        {
            // The folder must exist before the server is built.
            if (args.Length < 1 || !Directory.Exists(args[0]))
            {
                Console.Error.WriteLine("usage: Example.exe ftp <folder> [port]");
                return 2;
            }
            using (var server = new FolderServer(args[0]))
            {
                // int.Parse throws on a non-numeric port argument.
                server.Port = args.Length > 1 ? int.Parse(args[1]) : 2121;
                Console.WriteLine("runtime version {0}, licence required: {1}", server.Version(), server.LicenseRequired);
                if (!server.Start())
                {
                    Console.Error.WriteLine("cannot serve on {0}:{1}: error {2}", server.Address, server.Port, server.GetWindowsError);
                    return 1;
                }
                Console.WriteLine("serving {0} on ftp://{1}:{2}/ (user anonymous); Enter stops", args[0], server.Address, server.Port);
                // ReadLine returns null when standard input is already at its end, such as an
                // empty redirect; the sleep then keeps the server up for a minute.
                if (Console.ReadLine() == null)
                {
                    Thread.Sleep(60000);
                }
                // Stopped explicitly before the using block disposes the server.
                server.Stop();
                return 0;
            }
        }
    }

    // Answers each request of the engine from a folder; the client object is the client's address.
    internal class FolderServer : Server
    {
        /// <summary>
        /// The replies use the standard FTP codes: 230 logged in, 530 refused, 550 not found, 250
        /// action done. They are shared, immutable instances.
        /// </summary>
        private static readonly Status LoggedIn = new Status(230, "User logged in.");
        private static readonly Status Refused = new Status(530, "Not logged in: only anonymous.");
        private static readonly Status Missing = new Status(550, "No such file or directory.");
        private static readonly Status Done = new Status(250, "Requested file action okay, completed.");
        private readonly string root;

        internal FolderServer(string root)
        {
            this.root = Path.GetFullPath(root);
        }

        // The engine's paths are absolute ("/a/b") and already free of "..".
        private string Local(string name)
        {
            // The leading slash is trimmed so Path.Combine does not return the name alone; "/a/b"
            // under C:\srv gives C:\srv\a/b, which Windows accepts.
            return Path.Combine(root, name.TrimStart('/'));
        }

        public override object TriggerConnect(string address)
        {
            return address;
        }

        public override Status TriggerLogin(object client, string user, string password)
        {
            // The password is ignored and the user name is compared case-sensitively, so
            // "Anonymous" is refused.
            return user == "anonymous" ? LoggedIn : Refused;
        }

        public override void TriggerLog(object client, string text)
        {
            Console.WriteLine("[{0}] {1}", client, text);
        }

        public override void TriggerLogOut(object client, string userName)
        {
            Console.WriteLine("[{0}] {1} left", client, userName);
        }

        /// <summary>
        /// list stays null when the directory is missing. Otherwise each entry picks the TPSetList1
        /// constructor that matches its type.
        /// </summary>
        public override Status TriggerGetList(object client, string path, out TPSetList1[] list)
        {
            list = null;
            if (!Directory.Exists(Local(path)))
            {
                return Missing;
            }
            list = new DirectoryInfo(Local(path)).GetFileSystemInfos()
                .Select(i => i is FileInfo f ? new TPSetList1(f) : new TPSetList1((DirectoryInfo)i)).ToArray();
            return Status.SuccessTransfert;
        }

        public override uint TriggerGetFileAttribute(object client, string name)
        {
            string p = Local(name);
            // A missing path returns all bits set instead of attributes.
            return File.Exists(p) || Directory.Exists(p) ? (uint)File.GetAttributes(p) : 0xFFFFFFFFu;
        }

        public override void TriggerGetFileSize(object client, string name, out ulong size)
        {
            // FileInfo.Length throws for a missing file or a directory.
            size = (ulong)new FileInfo(Local(name)).Length;
        }

        public override Status TriggerOpenFile(object client, string name, out object file)
        {
            // File.OpenRead gives a read-only stream; a missing file yields null and the 550
            // reply.
            file = File.Exists(Local(name)) ? File.OpenRead(Local(name)) : null;
            return file != null ? Status.SuccessCommand : Missing;
        }

        public override Status TriggerCreateFile(object client, string name, out object file, bool overwrite)
        {
            // With overwrite, FileMode.Create truncates an existing file; without it, CreateNew
            // throws if the file exists.
            file = new FileStream(Local(name), overwrite ? FileMode.Create : FileMode.CreateNew);
            return Status.SuccessCommand;
        }

        public override Status TriggerReadFile(object client, object file, out Stream data, uint size)
        {
            var buffer = new byte[size];
            // The MemoryStream covers only the bytes actually read. With size 4096 and 1000 bytes
            // left, data holds 1000 bytes; at the end of the file it is empty.
            data = new MemoryStream(buffer, 0, ((Stream)file).Read(buffer, 0, (int)size));
            return Status.SuccessTransfert;
        }

        public override Status TriggerWriteFile(object client, object file, Stream data, uint size, out uint written)
        {
            // Copies everything from data's current position to the file at its current position;
            // written reports size, not the count copied.
            data.CopyTo((Stream)file);
            written = size;
            return Status.SuccessTransfert;
        }

        /// <summary>
        /// Sets an absolute position for the next read or write on that stream.
        /// </summary>
        public override void TriggerSeekFile(object client, object file, ulong offset)
        {
            ((Stream)file).Seek((long)offset, SeekOrigin.Begin);
        }

        /// <summary>
        /// This overload measures the open stream, unlike the name-based one above.
        /// </summary>
        public override void TriggerGetFileSize(object client, object file, out ulong size)
        {
            size = (ulong)((Stream)file).Length;
        }

        /// <summary>
        /// After disposal the file object must not reach the read, write or seek callbacks again.
        /// </summary>
        public override void TriggerCloseFile(object client, object file)
        {
            ((Stream)file).Dispose();
        }

        public override Status TriggerDeleteFile(object client, string name)
        {
            // Only files count here; a directory name gets the 550 reply.
            if (!File.Exists(Local(name)))
            {
                return Missing;
            }
            File.Delete(Local(name));
            return Done;
        }

        public override Status TriggerCreateDirectory(object client, string name)
        {
            // CreateDirectory also creates missing parents and succeeds if the directory already
            // exists.
            Directory.CreateDirectory(Local(name));
            // A 257 reply names the directory in quotes.
            return new Status(257, "\"" + name + "\" created.");
        }

        public override Status TriggerDeleteDirectory(object client, string name)
        {
            if (!Directory.Exists(Local(name)))
            {
                return Missing;
            }
            // Without the recursive flag, Directory.Delete throws on a directory that is not
            // empty.
            Directory.Delete(Local(name));
            return Done;
        }

        public override Status TriggerRenameFile(object client, string oldName, string newName)
        {
            // Directories are checked before files. Both Move calls throw if the new name already
            // exists.
            if (Directory.Exists(Local(oldName)))
            {
                Directory.Move(Local(oldName), Local(newName));
            }
            else if (File.Exists(Local(oldName)))
            {
                File.Move(Local(oldName), Local(newName));
            }
            else
            {
                return Missing;
            }
            return Done;
        }
    }
}
