// Stand-in for the FTP server engine (part 004): a small working FTP server. It listens on the
// header's address and port, runs a thread per client (idle ones dropped after 60 s) and
// answers USER/PASS, SYST, PWD, CWD, CDUP, TYPE, PASV, LIST, NLST, REST, RETR, STOR, STOU, SIZE,
// DELE, MKD, RMD, RNFR/RNTO, NOOP and QUIT by calling Module1's f* callbacks; the code and text of
// each reply come from the status that the callback returned, and a callback that throws is answered
// 550. Stop closes every connection, data ones included. Licence calls go to Mxas and refuse.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

internal unsafe partial class Module1
{
    internal static bool FTPS_Load(uint p0, bool p1, bool p2)
    {
        return Mxas.Load();
    }

    internal static bool FTPS_UnLoad()
    {
        return true;
    }

    internal static uint FTPS_Version()
    {
        return Mxas.Version;
    }

    internal static bool FTPS_LicenseIsRequired()
    {
        return Mxas.LicenseRequired();
    }

    internal static bool FTPS_UnLoadLicenseV4(void* p0, bool p1)
    {
        return Mxas.UnLoadLicense((IntPtr)p0);
    }

    // Starts listening; null, with the socket's error as last error, when it cannot.
    internal static void* FTPS_Init(_FTP_HEADER* p0)
    {
        IPAddress address;
        if (!IPAddress.TryParse(new string(p0->address), out address))
        {
            SetLastError(87u); // ERROR_INVALID_PARAMETER
            return null;
        }
        var engine = new Ftps(p0->root, address, p0->port, p0->welcome != null ? new string(p0->welcome) : "");
        try
        {
            engine.Start();
        }
        catch (SocketException e)
        {
            SetLastError((uint)e.ErrorCode);
            return null;
        }
        return Creervoidptrfromobject(engine);
    }

    // Stops listening and ends every client; no callback runs after it returns.
    internal static bool FTPS_Done(void* p0)
    {
        ((Ftps)GetObjectfromvoidptr(p0)).Stop();
        Deletevoidptr(p0);
        return true;
    }
}

internal sealed unsafe class Ftps
{
    private const int IdleMs = 60000, DataWaitMs = 10000, BufferSize = 65536;
    private readonly void* root;
    private readonly IPAddress address;
    private readonly int port;
    private readonly string welcome;
    private readonly List<Session> sessions = new List<Session>();
    private TcpListener listener;
    private Thread acceptor;
    private int count;

    internal Ftps(void* root, IPAddress address, int port, string welcome)
    {
        this.root = root;
        this.address = address;
        this.port = port;
        this.welcome = welcome;
    }

    internal void Start()
    {
        listener = new TcpListener(address, port);
        listener.Start();
        acceptor = new Thread(Accept) { IsBackground = true };
        acceptor.Start();
    }

    internal void Stop()
    {
        listener.Stop();
        acceptor.Join();
        Session[] all;
        lock (sessions)
        {
            all = sessions.ToArray();
        }
        foreach (Session s in all)
        {
            s.Close();
        }
        foreach (Session s in all)
        {
            s.Thread.Join();
        }
    }

    private void Accept()
    {
        while (true)
        {
            TcpClient c;
            try
            {
                c = listener.AcceptTcpClient();
            }
            catch (Exception)
            {
                return; // stopped
            }
            lock (sessions)
            {
                var s = new Session(this, c, ++count);
                sessions.Add(s);
                s.Thread.Start();
            }
        }
    }

    private sealed class Session
    {
        private readonly Ftps engine;
        private readonly TcpClient control;
        private readonly Stream stream;
        private readonly StreamReader reader;
        private readonly int id;
        internal readonly Thread Thread;
        private FTP_PARAM* param;
        private string cwd = "/", user, renameFrom;
        private bool logged;
        private TcpListener pasv;
        private TcpClient dataConnection;
        private long rest;

        internal Session(Ftps engine, TcpClient control, int id)
        {
            this.engine = engine;
            this.control = control;
            this.id = id;
            control.ReceiveTimeout = IdleMs;
            stream = control.GetStream();
            reader = new StreamReader(stream, new UTF8Encoding(false));
            Thread = new Thread(Run) { IsBackground = true };
        }

        internal void Close()
        {
            control.Close();
            pasv?.Stop();
            dataConnection?.Close();
        }

        private void Run()
        {
            TCLIENT* tclient = (TCLIENT*)Module1.@new((uint)sizeof(TCLIENT));
            tclient->id = id;
            tclient->client = null;
            param = (FTP_PARAM*)Module1.@new((uint)sizeof(FTP_PARAM));
            param->root = engine.root;
            param->client = tclient;
            try
            {
                sbyte* from = Module1.cs(((IPEndPoint)control.Client.RemoteEndPoint).Address.ToString());
                Module1.fConnect(param, from);
                Module1.freecs(from);
                Send(220, engine.welcome);
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    sbyte* text = Module1.cs(line);
                    Module1.fLog(param, text);
                    Module1.freecs(text);
                    int sp = line.IndexOf(' ');
                    string verb = (sp < 0 ? line : line.Substring(0, sp)).ToUpperInvariant();
                    string arg = sp < 0 ? "" : line.Substring(sp + 1);
                    bool go;
                    try
                    {
                        go = Command(verb, arg);
                    }
                    catch (Exception)
                    {
                        // A handler that throws aborts its command, not the session; when the
                        // client is gone, this reply fails and ends the session.
                        Send(550, "Requested action not taken.");
                        go = true;
                    }
                    if (!go)
                    {
                        break;
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is SocketException)
            {
                // the client went away, stayed idle too long, or the server stopped
            }
            finally
            {
                sbyte* name = Module1.cs(user ?? "");
                Module1.fDisconnect(param, name);
                Module1.freecs(name);
                Close();
                Module1.delete(tclient);
                Module1.delete(param);
                lock (engine.sessions)
                {
                    engine.sessions.Remove(this);
                }
            }
        }

        private void Send(int code, string text)
        {
            byte[] b = Encoding.UTF8.GetBytes(code.ToString(CultureInfo.InvariantCulture) + " " + text + "\r\n");
            stream.Write(b, 0, b.Length);
        }

        // A callback's answer: null, code 0 or below 400 means it went through.
        private static bool Ok(_ftp_error_return* r)
        {
            return r == null || r->code < 400;
        }

        // Sends the callback's code and text; code and text stand in where it gave none.
        private void Reply(_ftp_error_return* r, int code, string text)
        {
            if (r != null && r->code != 0)
            {
                code = r->code;
                text = r->text != null ? new string(r->text) : "";
            }
            Send(code, text);
        }

        // The absolute path that arg names from the current directory.
        private string Resolve(string arg)
        {
            var parts = new List<string>();
            foreach (string p in ((arg.StartsWith("/") ? "" : cwd) + "/" + arg).Split('/'))
            {
                if (p == "..")
                {
                    if (parts.Count > 0)
                    {
                        parts.RemoveAt(parts.Count - 1);
                    }
                }
                else if (p.Length > 0 && p != ".")
                {
                    parts.Add(p);
                }
            }
            return "/" + string.Join("/", parts);
        }

        private uint Attributes(string path)
        {
            uint attr;
            fixed (char* n = path)
            {
                Module1.fGetFileAttribute(param, n, &attr);
            }
            return attr;
        }

        private bool Command(string verb, string arg)
        {
            string path = Resolve(arg);
            _ftp_error_return* r;
            switch (verb)
            {
                case "USER":
                    user = arg;
                    logged = false;
                    Send(331, "User name okay, need password.");
                    return true;
                case "PASS":
                    if (user == null)
                    {
                        Send(503, "Login with USER first.");
                        return true;
                    }
                    sbyte* u = Module1.cs(user), pw = Module1.cs(arg);
                    r = Module1.fLogin(param, u, pw);
                    Module1.freecs(u);
                    Module1.freecs(pw);
                    logged = Ok(r);
                    if (logged)
                    {
                        Reply(r, 230, "User logged in.");
                    }
                    else
                    {
                        Send(530, r->text != null ? new string(r->text) : "Not logged in.");
                    }
                    return true;
                case "QUIT":
                    Send(221, "Goodbye.");
                    return false;
                case "NOOP":
                    Send(200, "OK.");
                    return true;
            }
            if (!logged)
            {
                Send(530, "Please login with USER and PASS.");
                return true;
            }
            switch (verb)
            {
                case "SYST":
                    Send(215, "UNIX Type: L8");
                    break;
                case "PWD":
                    Send(257, "\"" + cwd + "\" is the current directory.");
                    break;
                case "CWD":
                case "CDUP":
                    path = verb == "CDUP" ? Resolve("..") : path;
                    uint attr = Attributes(path);
                    if (attr != 0xFFFFFFFFu && (attr & 0x10u) != 0)
                    {
                        cwd = path;
                        Send(250, "Directory changed to " + cwd + ".");
                    }
                    else
                    {
                        Reply(Module1.errdenied, 550, "");
                    }
                    break;
                case "TYPE":
                    Send(200, "Type set to " + arg + ".");
                    break;
                case "PASV":
                    pasv?.Stop();
                    pasv = new TcpListener(engine.address, 0);
                    pasv.Start();
                    byte[] a = ((IPEndPoint)control.Client.LocalEndPoint).Address.MapToIPv4().GetAddressBytes();
                    int p = ((IPEndPoint)pasv.LocalEndpoint).Port;
                    Send(227, string.Format("Entering Passive Mode ({0},{1},{2},{3},{4},{5}).", a[0], a[1], a[2], a[3], p >> 8, p & 255));
                    break;
                case "LIST":
                case "NLST":
                    List(verb == "LIST", arg.StartsWith("-") ? cwd : path);
                    break;
                case "REST":
                    rest = long.Parse(arg, CultureInfo.InvariantCulture);
                    Send(350, "Restarting at " + rest + ".");
                    break;
                case "RETR":
                    Transfer(3u, path);
                    break;
                case "STOR":
                    Transfer(2u, path);
                    break;
                case "STOU":
                    // A name not in use: the one asked for, else with .1, .2 … added.
                    string name = arg.Length > 0 ? path : Resolve("stou");
                    path = name;
                    for (int i = 1; Attributes(path) != 0xFFFFFFFFu; i++)
                    {
                        path = name + "." + i;
                    }
                    Transfer(1u, path);
                    break;
                case "SIZE":
                    attr = Attributes(path);
                    if (attr == 0xFFFFFFFFu || (attr & 0x10u) != 0)
                    {
                        Reply(Module1.errdenied, 550, "");
                        break;
                    }
                    _LARGE_INTEGER size;
                    fixed (char* n = path)
                    {
                        r = Module1.fGetFileSizeEx(param, n, &size);
                    }
                    Reply(r, 213, size.QuadPart.ToString(CultureInfo.InvariantCulture));
                    break;
                case "DELE":
                    fixed (char* n = path)
                    {
                        Reply(Module1.fDeleteFile(param, n), 250, "File deleted.");
                    }
                    break;
                case "MKD":
                    fixed (char* n = path)
                    {
                        Reply(Module1.fCreateDirectory(param, n, null), 257, "\"" + path + "\" created.");
                    }
                    break;
                case "RMD":
                    fixed (char* n = path)
                    {
                        Reply(Module1.fDeleteDirectory(param, n), 250, "Directory removed.");
                    }
                    break;
                case "RNFR":
                    renameFrom = path;
                    Send(350, "Ready for RNTO.");
                    break;
                case "RNTO":
                    if (renameFrom == null)
                    {
                        Send(503, "RNFR first.");
                        break;
                    }
                    fixed (char* o = renameFrom)
                    fixed (char* n = path)
                    {
                        Reply(Module1.fMoveFileEx(param, o, n, 1u), 250, "Renamed.");
                    }
                    renameFrom = null;
                    break;
                default:
                    Send(502, "Command not implemented.");
                    break;
            }
            return true;
        }

        // The passive data connection that the client opens, or null (after a 425) if none comes.
        private Stream OpenData()
        {
            dataConnection = null;
            if (pasv != null && pasv.Server.Poll(DataWaitMs * 1000, SelectMode.SelectRead))
            {
                dataConnection = pasv.AcceptTcpClient();
            }
            pasv?.Stop();
            pasv = null;
            if (dataConnection == null)
            {
                Send(425, "Can't open data connection.");
                return null;
            }
            dataConnection.ReceiveTimeout = IdleMs;
            dataConnection.SendTimeout = IdleMs;
            return dataConnection.GetStream();
        }

        private void List(bool details, string path)
        {
            void* v;
            _ftp_error_return* r;
            fixed (char* n = path)
            {
                r = Module1.fFindFirstFile(param, n, &v);
            }
            try
            {
                if (!Ok(r))
                {
                    Reply(r, 550, "");
                    return;
                }
                Send(150, "Opening data connection for the list.");
                Stream data = OpenData();
                if (data == null)
                {
                    return;
                }
                using (var w = new StreamWriter(data, new UTF8Encoding(false)))
                {
                    _WIN32_FIND_DATAW f;
                    while (Module1.fFindNextFile(param, v, &f))
                    {
                        string name = new string(f.cFileName);
                        if (!details)
                        {
                            w.Write(name + "\r\n");
                            continue;
                        }
                        bool dir = (f.dwFileAttributes & 0x10u) != 0;
                        long when = (long)f.ftLastWriteTime.dwHighDateTime << 32 | f.ftLastWriteTime.dwLowDateTime;
                        w.Write(string.Format(CultureInfo.InvariantCulture, "{0}rw-r--r-- 1 owner group {1,12} {2:MMM dd HH:mm} {3}\r\n",
                            dir ? 'd' : '-', (long)f.nFileSizeHigh << 32 | f.nFileSizeLow, DateTime.FromFileTimeUtc(when), name));
                    }
                }
                Reply(r, 226, "Transfer complete.");
            }
            finally
            {
                Module1.fFindClose(param, v);
            }
        }

        // Mode 3 opens an existing file (RETR), 2 creates or overwrites one (STOR), 1 creates a
        // new one and never overwrites (STOU).
        private void Transfer(uint mode, string path)
        {
            bool store = mode != 3u;
            long offset = rest;
            rest = 0;
            void* h = null;
            _ftp_error_return* r;
            fixed (char* n = path)
            {
                r = Module1.fCreateFile(param, n, store ? 0x40000000u : 0x80000000u, store ? 0u : 1u, null, mode, 0x80u, null, &h);
            }
            if (!Ok(r))
            {
                Module1.Deletevoidptr(h);
                Reply(r, 550, "");
                return;
            }
            void* buf = Module1.@new(BufferSize);
            var chunk = new byte[BufferSize];
            try
            {
                if (store)
                {
                    Send(150, mode == 1u ? "FILE: " + path : "Opening data connection.");
                }
                else
                {
                    if (offset > 0)
                    {
                        // REST n: the transfer starts at byte n (FILE_BEGIN).
                        int high = (int)(offset >> 32);
                        Module1.fSetFilePointer(param, h, (int)offset, &high, 0u);
                    }
                    uint sizeLow, sizeHigh;
                    Module1.fGetFileSize(param, h, &sizeLow, &sizeHigh);
                    Send(150, "Opening data connection (" + ((long)sizeHigh << 32 | sizeLow) + " bytes).");
                }
                Stream data = OpenData();
                r = null;
                if (data == null)
                {
                    return;
                }
                using (data)
                {
                    while (true)
                    {
                        uint cb = 0u;
                        if (store)
                        {
                            int got = data.Read(chunk, 0, BufferSize);
                            if (got == 0)
                            {
                                break;
                            }
                            Marshal.Copy(chunk, 0, (IntPtr)buf, got);
                            r = Module1.fWriteFile(param, h, buf, (uint)got, &cb, null);
                        }
                        else
                        {
                            r = Module1.fReadFile(param, h, buf, BufferSize, &cb, null);
                            if (Ok(r) && cb > 0u)
                            {
                                Marshal.Copy((IntPtr)buf, chunk, 0, (int)cb);
                                data.Write(chunk, 0, (int)cb);
                            }
                        }
                        if (!Ok(r) || (!store && cb == 0u))
                        {
                            break;
                        }
                    }
                }
                Reply(r, 226, "Transfer complete.");
            }
            finally
            {
                Module1.delete(buf);
                Module1.fCloseFile(param, h);
            }
        }
    }
}
