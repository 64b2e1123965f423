/*
 * Tests run a Server subclass that maps FTP requests onto a temporary folder. The constructor
 * starts it on a free loopback port, and Dispose removes it with its folder after each test, since
 * xUnit builds a new instance per test. Requests come either from FtpWebRequest through Ftp and
 * Refused, or from a raw control connection through Session, whose Data opens a passive data
 * connection before sending the command. Triggers append to the server's Log, which triggers and
 * tests both lock on every access. Checks cover reply codes and text, file contents in the folder,
 * and log lines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Garlelio.Disk.FileSystem.HandlerV1;
using Garlelio.FtpServer;
using Xunit;

public class FtpServerTests : IDisposable
{
    // A host's server over a folder, as a program would write one; user "u", password "p".
    private class Folder : Server
    {
        /// <summary>
        /// Status returned when a requested file does not exist; the refusal test expects its text
        /// in the client's 550 reply.
        /// </summary>
        internal static readonly Status Missing = new Status(550, "No such file here.");
        /// <summary>
        /// Holds lines from the log triggers and from TriggerCreateFile; every access locks it.
        /// </summary>
        internal readonly List<string> Log = new List<string>();
        internal string Root;
        /// <summary>
        /// When set, it runs instead of the deletion in TriggerDeleteFile, and its result is
        /// returned, null included.
        /// </summary>
        internal Func<Status> OnDelete;
        private static readonly Status Done = new Status(250, "Done.");

        /// <summary>
        /// Maps a request path into Root, so /sub/in.txt becomes Root/sub/in.txt. Leading slashes
        /// are trimmed because Path.Combine drops Root when the second part is rooted.
        /// </summary>
        private string L(string name) => Path.Combine(Root, name.TrimStart('/'));
        /// <summary>
        /// The returned object is the client passed to every later trigger; its text prefixes each
        /// log line, and the full test rebuilds it to find those lines.
        /// </summary>
        public override object TriggerConnect(string address) => "client " + address;
        /// <summary>
        /// Only u with p is accepted; anything else gets 530 with this text, which the client sees
        /// as written.
        /// </summary>
        public override Status TriggerLogin(object client, string user, string password) =>
            user == "u" && password == "p" ? Status.Default : new Status(530, "Who are you?");
        public override void TriggerLog(object client, string text) { lock (Log) Log.Add(client + ": " + text); }
        public override void TriggerLogOut(object client, string userName) { lock (Log) Log.Add(client + " out " + userName); }
        /// <summary>
        /// A name that is neither a file nor a folder answers with all bits set; otherwise the
        /// answer is its attributes.
        /// </summary>
        public override uint TriggerGetFileAttribute(object client, string name) =>
            File.Exists(L(name)) || Directory.Exists(L(name)) ? (uint)File.GetAttributes(L(name)) : 0xFFFFFFFFu;
        public override void TriggerGetFileSize(object client, string name, out ulong size) => size = (ulong)new FileInfo(L(name)).Length;
        public override Status TriggerGetList(object client, string path, out TPSetList1[] list)
        {
            // Each entry becomes a TPSetList1 built from its FileInfo or DirectoryInfo.
            list = new DirectoryInfo(L(path)).GetFileSystemInfos().Select(i => i is FileInfo f ? new TPSetList1(f) : new TPSetList1((DirectoryInfo)i)).ToArray();
            return Status.SuccessTransfert;
        }
        public override Status TriggerOpenFile(object client, string name, out object file)
        {
            file = File.Exists(L(name)) ? File.OpenRead(L(name)) : null;
            return file == null ? Missing : Status.SuccessCommand;
        }
        public override Status TriggerCreateFile(object client, string name, out object file, bool overwrite)
        {
            lock (Log) Log.Add("create " + name + " " + overwrite);
            // Without overwrite, CreateNew throws if the name exists; the logged flag lets the
            // STOU test check which mode was asked for.
            file = new FileStream(L(name), overwrite ? FileMode.Create : FileMode.CreateNew);
            return Status.SuccessCommand;
        }
        public override Status TriggerReadFile(object client, object file, out Stream data, uint size)
        {
            // Reads at most size bytes and wraps only the count actually read: size 4096 with 10
            // bytes left gives a 10-byte stream, and end of file gives an empty one.
            var b = new byte[size];
            data = new MemoryStream(b, 0, ((Stream)file).Read(b, 0, b.Length));
            return Status.SuccessTransfert;
        }
        public override Status TriggerWriteFile(object client, object file, Stream data, uint size, out uint written)
        {
            // Copies all of data and reports size as written, without counting the bytes.
            data.CopyTo((Stream)file);
            written = size;
            return Status.SuccessTransfert;
        }
        public override void TriggerSeekFile(object client, object file, ulong offset) => ((Stream)file).Seek((long)offset, SeekOrigin.Begin);
        public override void TriggerGetFileSize(object client, object file, out ulong size) => size = (ulong)((Stream)file).Length;
        public override void TriggerCloseFile(object client, object file) => ((Stream)file).Dispose();
        public override Status TriggerDeleteFile(object client, string name)
        {
            // The hook runs in place of the deletion, so the file stays where it is.
            if (OnDelete != null) return OnDelete();
            File.Delete(L(name));
            return Done;
        }
        public override Status TriggerCreateDirectory(object client, string name) { Directory.CreateDirectory(L(name)); return new Status(257, "Made."); }
        /// <summary>
        /// Directory.Delete without recursion throws on a folder that still holds files, which one
        /// test uses to make a handler throw.
        /// </summary>
        public override Status TriggerDeleteDirectory(object client, string name) { Directory.Delete(L(name)); return Done; }
        public override Status TriggerRenameFile(object client, string oldName, string newName) { File.Move(L(oldName), L(newName)); return Done; }
    }

    /// <summary>
    /// ISO-8859-1 maps each byte to one char and back, so binary downloads compare as strings and
    /// raw replies are read byte for byte.
    /// </summary>
    private static readonly Encoding Raw = Encoding.GetEncoding("iso-8859-1");
    /// <summary>
    /// Each test instance gets its own uniquely named folder under the temp path.
    /// </summary>
    private readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
    private readonly Folder server;

    public FtpServerTests()
    {
        Directory.CreateDirectory(dir);
        // Start must succeed here, so every test begins with a running server.
        server = new Folder { Root = dir, Port = FreePort() };
        Assert.True(server.Start());
    }

    public void Dispose()
    {
        // The server is disposed before its folder is deleted with everything under it.
        server.Dispose();
        Directory.Delete(dir, true);
    }

    private static int FreePort()
    {
        // Port 0 lets the system choose a free port, and the listener is stopped so the server can
        // bind that number.
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    // One request of a real FTP client; answers the body (or the status line) it got back.
    private string Ftp(string path, string method, byte[] upload = null, string user = "u", string renameTo = null, int port = 0)
    {
        // A port of 0 means the shared server's port; any other value targets a second server.
        var req = (FtpWebRequest)WebRequest.Create("ftp://" + server.Address + ":" + (port == 0 ? server.Port : port) + "/" + path);
        req.Method = method;
        req.Credentials = new NetworkCredential(user, "p");
        // KeepAlive false ends each request's control connection, and the full test looks for the
        // resulting QUIT and logout lines in the log. Proxy null sends the request directly to the
        // server.
        req.KeepAlive = false;
        req.Proxy = null;
        if (renameTo != null) req.RenameTo = renameTo;
        if (upload != null)
        {
            using (var s = req.GetRequestStream())
            {
                s.Write(upload, 0, upload.Length);
            }
        }
        using (var resp = (FtpWebResponse)req.GetResponse())
        using (var body = new MemoryStream())
        {
            resp.GetResponseStream().CopyTo(body);
            // Downloads and listings answer their body; other methods answer the status text, such
            // as the 213 line of a size request.
            return method == WebRequestMethods.Ftp.DownloadFile || method.StartsWith("LIST") || method == "NLST"
                ? Raw.GetString(body.ToArray()) : resp.StatusDescription;
        }
    }

    private FtpWebResponse Refused(string path, string method, string user = "u", int port = 0)
    {
        // A refused request surfaces as a WebException whose Response carries the FTP code and
        // text.
        var e = Assert.Throws<WebException>(() => Ftp(path, method, user: user, port: port));
        return (FtpWebResponse)e.Response;
    }

    // One session of a raw FTP client, logged in as "u": each command answers its reply line.
    private sealed class Session
    {
        private readonly Stream s;
        private readonly StreamReader r;
        internal Session(int port)
        {
            // Connects, reads the greeting line, then logs in; construction fails the test unless
            // PASS is answered 230.
            s = new TcpClient("127.0.0.1", port).GetStream();
            r = new StreamReader(s, Raw);
            r.ReadLine();
            Send("USER u");
            Assert.StartsWith("230", Send("PASS p"));
        }
        internal string Send(string command)
        {
            // Each command is sent with CRLF, and one line is read back as its reply.
            byte[] b = Raw.GetBytes(command + "\r\n");
            s.Write(b, 0, b.Length);
            return r.ReadLine();
        }
        /// <summary>
        /// Reads a later reply, such as the 226 sent once a transfer ends.
        /// </summary>
        internal string Reply() => r.ReadLine();
        // PASV, then command; the data connection, and command's reply in started.
        internal NetworkStream Data(string command, out string started)
        {
            // The last two numbers before ')' in the PASV reply give the data port as p1 × 256 +
            // p2; for example, (127,0,0,1,19,137) gives 19 × 256 + 137 = 5001. The data connection
            // is opened before the command is sent.
            var m = Regex.Match(Send("PASV"), @"(\d+),(\d+)\)");
            var data = new TcpClient("127.0.0.1", int.Parse(m.Groups[1].Value) * 256 + int.Parse(m.Groups[2].Value)).GetStream();
            started = Send(command);
            return data;
        }
    }

    /// <summary>
    /// After REST 5, the 150 reply still reports the file's full 10 bytes, while the data
    /// connection carries only the bytes from offset 5, 56789. The 226 reply is read after the data
    /// stream has been drained and disposed.
    /// </summary>
    [Fact]
    public void RestSeeksTheFileAndThe150ReplyGivesItsSize()
    {
        File.WriteAllText(Path.Combine(dir, "f"), "0123456789");
        var c = new Session(server.Port);
        Assert.StartsWith("350", c.Send("REST 5"));
        var got = new MemoryStream();
        using (var data = c.Data("RETR f", out string started))
        {
            Assert.Matches(@"^150 .* \(10 bytes\)", started);
            data.CopyTo(got);
        }
        Assert.Equal("56789", Raw.GetString(got.ToArray()));
        Assert.StartsWith("226", c.Reply());
    }

    /// <summary>
    /// STOU on an existing f stores under f.1, which the 150 reply names. The handler is asked to
    /// create it without overwrite, and f keeps its old text.
    /// </summary>
    [Fact]
    public void StouStoresUnderANewNameAndNeverReplacesAFile()
    {
        File.WriteAllText(Path.Combine(dir, "f"), "old");
        var c = new Session(server.Port);
        using (var data = c.Data("STOU f", out string started))
        {
            Assert.Equal("150 FILE: /f.1", started);
            data.Write(Raw.GetBytes("new"), 0, 3);
        }
        Assert.StartsWith("226", c.Reply());
        Assert.Equal("old", File.ReadAllText(Path.Combine(dir, "f")));
        Assert.Equal("new", File.ReadAllText(Path.Combine(dir, "f.1")));
        lock (server.Log) Assert.Contains("create /f.1 False", server.Log);
    }

    /// <summary>
    /// RMD on a folder that holds a file makes TriggerDeleteDirectory throw; the reply is 550, and
    /// the same session still answers PWD with 257.
    /// </summary>
    [Fact]
    public void AHandlerThatThrowsIsAnswered550AndTheSessionGoesOn()
    {
        Directory.CreateDirectory(Path.Combine(dir, "d"));
        File.WriteAllText(Path.Combine(dir, "d", "in"), "");
        var c = new Session(server.Port);
        Assert.StartsWith("550", c.Send("RMD d"));
        Assert.StartsWith("257", c.Send("PWD"));
    }

    /// <summary>
    /// Stop is called while the upload's data connection is still open and must return true within
    /// 5 seconds.
    /// </summary>
    [Fact]
    public void StopReturnsWhileAnUploadIsOpen()
    {
        var c = new Session(server.Port);
        using (var data = c.Data("STOR up", out string started))
        {
            Assert.StartsWith("150", started);
            data.Write(new byte[10], 0, 10);
            var watch = System.Diagnostics.Stopwatch.StartNew();
            Assert.True(server.Stop());
            Assert.InRange(watch.ElapsedMilliseconds, 0, 5000);
        }
    }

    /// <summary>
    /// The 200000 bytes of i × 7, cast to byte, go up and come back down unchanged, and SIZE
    /// answers 213 200000. In the details listing a file line shows its size right-aligned and a
    /// folder line starts with d and ends in CR. The name listing is sorted before comparing, so
    /// only the set of names is checked.
    /// </summary>
    [Fact]
    public void AFolderIsServedToARealClient()
    {
        var data = Enumerable.Range(0, 200000).Select(i => (byte)(i * 7)).ToArray();
        Ftp("big.bin", WebRequestMethods.Ftp.UploadFile, data);
        Assert.Equal(data, File.ReadAllBytes(Path.Combine(dir, "big.bin")));
        Assert.Equal(Raw.GetString(data), Ftp("big.bin", WebRequestMethods.Ftp.DownloadFile));
        Assert.Contains("213 200000", Ftp("big.bin", WebRequestMethods.Ftp.GetFileSize));
        Ftp("sub", WebRequestMethods.Ftp.MakeDirectory);
        Ftp("sub/in.txt", WebRequestMethods.Ftp.UploadFile, new byte[] { 42 });
        Assert.Equal(new byte[] { 42 }, File.ReadAllBytes(Path.Combine(dir, "sub", "in.txt")));
        Ftp("sub/in.txt", WebRequestMethods.Ftp.DeleteFile);
        Ftp("big.bin", WebRequestMethods.Ftp.Rename, renameTo: "moved.bin");
        string details = Ftp("", WebRequestMethods.Ftp.ListDirectoryDetails);
        Assert.Contains("-rw-r--r-- 1 owner group       200000", details);
        Assert.Contains("moved.bin", details);
        Assert.Matches("(?m)^d.* sub\r$", details);
        Assert.Equal(new[] { "moved.bin", "sub" }, Ftp("", WebRequestMethods.Ftp.ListDirectory).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).OrderBy(n => n));
        Ftp("moved.bin", WebRequestMethods.Ftp.DeleteFile);
        Ftp("sub", WebRequestMethods.Ftp.RemoveDirectory);
        // Once the file and the folder are deleted, the served folder must be empty.
        Assert.Empty(Directory.GetFileSystemEntries(dir));
        string c = "client " + server.Address;
        bool Has(string line) { lock (server.Log) return server.Log.Contains(line); }
        // Polls up to 100 times at 20 ms, about 2 s, for the logout line instead of expecting it
        // when the last request returns; after that the PASS, QUIT and logout lines must all be
        // present.
        for (int i = 0; i < 100 && !Has(c + " out u"); i++) System.Threading.Thread.Sleep(20);
        Assert.True(Has(c + ": PASS p") && Has(c + ": QUIT") && Has(c + " out u"));
    }

    // Only the login is answered: every other trigger keeps its default.
    private class LoginOnly : Server
    {
        /// <summary>
        /// Status.Default accepts every login, as it does in Folder.
        /// </summary>
        public override Status TriggerLogin(object client, string user, string password) => Status.Default;
    }

    /// <summary>
    /// User eve gets NotLoggedIn with the login trigger's text, and a missing file gets 550 with
    /// Missing's text. On a server that overrides only login, making a folder, downloading and
    /// listing each come back as CommandNotImplemented with "Function not implemented", the answer
    /// of a trigger left at its default.
    /// </summary>
    [Fact]
    public void RefusalsMissingFilesAndDefaultTriggersAnswerTheirErrors()
    {
        var r = Refused("", WebRequestMethods.Ftp.ListDirectory, user: "eve");
        Assert.Equal(FtpStatusCode.NotLoggedIn, r.StatusCode);
        Assert.Contains("Who are you?", r.StatusDescription);
        r = Refused("none.txt", WebRequestMethods.Ftp.DownloadFile);
        Assert.Equal(FtpStatusCode.ActionNotTakenFileUnavailable, r.StatusCode);
        Assert.Contains("No such file here.", r.StatusDescription);
        using (var bare = new LoginOnly { Port = FreePort() })
        {
            Assert.True(bare.Start());
            foreach (string method in new[] { WebRequestMethods.Ftp.MakeDirectory, WebRequestMethods.Ftp.DownloadFile, WebRequestMethods.Ftp.ListDirectory })
            {
                r = Refused("x", method, port: bare.Port);
                Assert.True(r.StatusCode == FtpStatusCode.CommandNotImplemented, method + " " + r.StatusDescription);
                Assert.Contains("Function not implemented", r.StatusDescription);
            }
        }
    }

    /// <summary>
    /// A second Start on a running server fails with 1247, and another server on the same port
    /// fails with 10048. Stop succeeds once and then returns false, after which connecting fails.
    /// The other server can then take the freed port and lists the empty folder as an empty string.
    /// </summary>
    [Fact]
    public void StartFailsTwiceOrOnABusyPortAndStopFreesThePort()
    {
        Assert.False(server.Start());
        Assert.Equal(1247, server.GetWindowsError);
        using (var other = new Folder { Root = dir, Port = server.Port })
        {
            Assert.False(other.Start());
            Assert.Equal(10048, other.GetWindowsError);
            Assert.True(server.Stop());
            Assert.False(server.Stop());
            Assert.Equal(WebExceptionStatus.ConnectFailure, Assert.Throws<WebException>(() => Ftp("", WebRequestMethods.Ftp.ListDirectory)).Status);
            Assert.True(other.Start());
            Assert.Equal("", Ftp("", WebRequestMethods.Ftp.ListDirectory));
        }
    }

    /// <summary>
    /// A status returned by a trigger reaches the client with its code and text unchanged, and
    /// disposing it twice does not throw. A trigger that returns null is answered 550 Access
    /// Denied.
    /// </summary>
    [Fact]
    public void StatusesReachTheClientAsWrittenAndANullOneIsDenied()
    {
        File.WriteAllText(Path.Combine(dir, "f"), "");
        var fire = new Status(451, "Disk on fire");
        server.OnDelete = () => fire;
        var r = Refused("f", WebRequestMethods.Ftp.DeleteFile);
        Assert.Equal((FtpStatusCode)451, r.StatusCode);
        Assert.StartsWith("451 Disk on fire", r.StatusDescription);
        fire.Dispose();
        fire.Dispose();
        server.OnDelete = () => null;
        r = Refused("f", WebRequestMethods.Ftp.DeleteFile);
        Assert.StartsWith("550 Access Denied", r.StatusDescription);
    }

    /// <summary>
    /// The server refuses a licence the same way as the FAT descriptor: UnLoadLicense returns false
    /// yet clears the handle. LicenseInfo over null reports every permission false and each limit
    /// as −1.
    /// </summary>
    [Fact]
    public unsafe void LicenceIsRefusedAndLicenseInfoGivesItsDefaults()
    {
        Assert.True(server.LicenseRequired);
        Assert.Null(server.Authorization());
        server.License = new Garlelio.License { Handle = new IntPtr(1234) };
        Assert.False(server.UnLoadLicense(true));
        Assert.Equal(IntPtr.Zero, server.License.Handle);
        using (var none = new LicenseInfo(null))
        {
            Assert.False(none.Log || none.Login || none.Write || none.CreateDirectory || none.DeleteDirectory || none.DeleteFile
                || none.SupportDirectory || none.WANAccess || none.MultipleStringWelcomeConnect || none.MultipleStringWelcomeLogin);
            Assert.Equal(new[] { -1, -1, -1 }, new[] { none.MaxConnection, none.MaxSendKb, none.MaxReceiveKb });
        }
    }
}
