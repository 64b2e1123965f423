// Stand-in for the LinkProcI channel runtime. A server channel is a TCP listener on
// the loopback address; its name leads, through a file in the temporary folder, to its port, so
// clients of any process of this machine find it. Each request of a client is one connection:
// the request goes out, the server's answer comes back, and the connection closes. Licence
// calls go to the licence stand-in in Mxas.cs.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;

internal unsafe partial class Module1
{
    // Every read and write on a channel gives up after this many milliseconds.
    private const int lpTimeout = 10000;

    private const int lpChunk = 4096;

    private sealed class LpServerChannel
    {
        internal TcpListener listener;
        internal string file;
        internal IntPtr server;
        internal int requests;
    }

    private sealed class LpClientChannel
    {
        internal IPEndPoint endpoint;
        internal IntPtr client;
    }

    internal static bool LP_Init(uint forceversion, bool loaddefaultiffail)
    {
        return Mxas.Load();
    }

    internal static uint LP_Version()
    {
        return Mxas.Version;
    }

    internal static bool LP_UnLoad()
    {
        return true;
    }

    internal static bool LP_IsLicenseRequired()
    {
        return Mxas.LicenseRequired();
    }

    internal static bool LP_ShowLicense(void* hlic)
    {
        return Mxas.ShowLicense((IntPtr)hlic);
    }

    internal static bool LP_CommonUnloadLicense(void* hlic, bool exitappli)
    {
        return Mxas.UnLoadLicense((IntPtr)hlic);
    }

    private static string LpChannelFile(sbyte* name)
    {
        return Path.Combine(Path.GetTempPath(), "linkproci-" + Uri.EscapeDataString(new string(name)) + ".channel");
    }

    private static uint LpError(Exception e)
    {
        SocketException s = e as SocketException ?? e.InnerException as SocketException;
        return s != null ? (uint)s.ErrorCode : 109u; // ERROR_BROKEN_PIPE
    }

    // Opens the named channel; each request that reaches it is answered by the server object.
    internal static void* LP_srv_openchannel(sbyte* name, IntPtr server)
    {
        var channel = new LpServerChannel { file = LpChannelFile(name), server = server };
        try
        {
            channel.listener = new TcpListener(IPAddress.Loopback, 0);
            channel.listener.Start();
            File.WriteAllText(channel.file, channel.listener.LocalEndpoint.ToString());
        }
        catch (Exception e)
        {
            SetLastError(e is SocketException ? LpError(e) : 5u); // ERROR_ACCESS_DENIED
            channel.listener?.Stop();
            return null;
        }
        new Thread(() => LpServe(channel)) { IsBackground = true }.Start();
        return GCHandle.ToIntPtr(GCHandle.Alloc(channel)).ToPointer();
    }

    private static void LpServe(LpServerChannel channel)
    {
        while (true)
        {
            TcpClient connection;
            try
            {
                connection = channel.listener.AcceptTcpClient();
            }
            catch (Exception)
            {
                return; // the channel was closed
            }
            using (connection)
            {
                try
                {
                    connection.ReceiveTimeout = connection.SendTimeout = lpTimeout;
                    var reader = new BinaryReader(connection.GetStream());
                    var writer = new BinaryWriter(connection.GetStream());
                    int max = reader.ReadInt32();
                    byte[] request = reader.ReadBytes(reader.ReadInt32());
                    byte[] reply;
                    int result = pCommand(channel.server, Interlocked.Increment(ref channel.requests), request, out reply);
                    int size = Math.Max(0, Math.Min(max, reply.Length));
                    writer.Write(result);
                    writer.Write(size);
                    writer.Write(reply, 0, size);
                    writer.Flush();
                }
                catch (Exception)
                {
                    // A request that fails ends its own connection; the client reports it.
                }
            }
        }
    }

    internal static void LP_srv_donechannel(void* h)
    {
        GCHandle handle = GCHandle.FromIntPtr((IntPtr)h);
        var channel = (LpServerChannel)handle.Target;
        channel.listener.Stop();
        File.Delete(channel.file);
        handle.Free();
    }

    // Finds the server behind the named channel; fails with ERROR_FILE_NOT_FOUND when none is open.
    internal static void* LP_cli_openchannel(sbyte* name, IntPtr client)
    {
        string file = LpChannelFile(name);
        if (!File.Exists(file))
        {
            SetLastError(2u);
            return null;
        }
        string[] endpoint = File.ReadAllText(file).Split(':');
        var channel = new LpClientChannel
        {
            endpoint = new IPEndPoint(IPAddress.Parse(endpoint[0]), int.Parse(endpoint[1])),
            client = client
        };
        return GCHandle.ToIntPtr(GCHandle.Alloc(channel)).ToPointer();
    }

    // Moves count bytes in chunks, reporting each step to the client in permille.
    private static void LpTransfer(IntPtr client, int mode, int count, Func<int, int, int> move)
    {
        int done = 0;
        do
        {
            done += move(done, Math.Min(lpChunk, count - done));
            pProgress(client, mode, count == 0 ? 1000 : (int)(done * 1000L / count));
        } while (done < count);
    }

    // Sends one request and receives at most maxsizercv bytes of the answer, reporting progress
    // to the client. On failure the last error is set and *errorchild tells which step failed.
    internal static bool LP_cli_comm(void* h, byte[] snd, int maxsizercv, out byte[] rcv, out int result, out int errorchild)
    {
        rcv = new byte[0];
        result = -1;
        errorchild = 1; // Channel
        if (h == null)
        {
            SetLastError(6u); // ERROR_INVALID_HANDLE
            return false;
        }
        var channel = (LpClientChannel)GCHandle.FromIntPtr((IntPtr)h).Target;
        try
        {
            using (var connection = new TcpClient(channel.endpoint.AddressFamily))
            {
                connection.ReceiveTimeout = connection.SendTimeout = lpTimeout;
                connection.Connect(channel.endpoint);
                errorchild = 2; // Send
                NetworkStream stream = connection.GetStream();
                var writer = new BinaryWriter(stream);
                writer.Write(maxsizercv);
                writer.Write(snd.Length);
                LpTransfer(channel.client, 0, snd.Length, (at, n) => { writer.Write(snd, at, n); return n; });
                writer.Flush();
                errorchild = 3; // Receive
                var reader = new BinaryReader(stream);
                result = reader.ReadInt32();
                byte[] reply = new byte[reader.ReadInt32()];
                LpTransfer(channel.client, 1, reply.Length, (at, n) =>
                {
                    int r = stream.Read(reply, at, n);
                    if (r == 0 && n > 0)
                    {
                        throw new EndOfStreamException();
                    }
                    return r;
                });
                rcv = reply;
            }
        }
        catch (Exception e)
        {
            SetLastError(LpError(e));
            result = -1;
            return false;
        }
        errorchild = 0;
        return true;
    }

    internal static void LP_cli_donechannel(void* h)
    {
        GCHandle.FromIntPtr((IntPtr)h).Free();
    }
}
