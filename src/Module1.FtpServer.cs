/*
 * Connects a native FTP engine's callbacks to a managed Server object. Each callback reads the
 * Server from the first pointer of FTP_PARAM and the per-client object from TCLIENT, converts
 * native strings and buffers into managed values, raises the matching Server Trigger method, and
 * turns the returned Status into a native reply. When no status comes back, the reply is
 * errdenied. Managed objects cross into native memory as GCHandle pointers made by
 * Creervoidptrfromobject. Call order matters: fConnect stores the client handle that later
 * callbacks read and fDisconnect frees, fCreateFile hands out a file handle that fCloseFile frees,
 * and fFindFirstFile builds a block that fFindNextFile walks and fFindClose frees.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using Garlelio.FtpServer;
using Garlelio.Disk.FileSystem.HandlerV1;

internal unsafe partial class Module1
{
    [MethodImpl(
        MethodImplOptions.Unmanaged |
        MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* FTPS_OpenLicenseV4(
        void* p0,
        HWND__* p1,
        int p2,
        void* p3,
        int p4,
        void* p5,
        sbyte* p6,
        void* p7,
        void* p8,
        uint* p9,
        uint* p10);

    /// <summary>
    /// The first pointer-sized field of FTP_PARAM holds a handle to the Server, so every callback
    /// below can find its Server from param alone.
    /// </summary>
    internal static unsafe Server GetFtpServer(FTP_PARAM* param)
    {
        return (Server)GetObjectfromvoidptr(*(void**)param);
    }

    internal static unsafe object GetFtpClient(FTP_PARAM* param)
    {
        object client = null;
        // The client pointer sits one pointer into FTP_PARAM, and the client's GCHandle sits one
        // pointer into TCLIENT. A null client pointer yields a null client object.
        TCLIENT* tclient = *(TCLIENT**)((byte*)param + IntPtr.Size);
        if (tclient != null)
        {
            client = GetObjectfromvoidptr(*(void**)((byte*)tclient + IntPtr.Size));
        }
        return client;
    }

    internal static unsafe object HandleToObject(void* h)
    {
        return GetObjectfromvoidptr(h);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool fFindNextFile(
        FTP_PARAM* param,
        void* block,
        _WIN32_FIND_DATAW* ws)
    {
        // The native block holds three words: word 0 is a GCHandle to the TPSetList1 array (one
        // pointer wide), word 1 is the next index, and word 2 is the entry count (ints). Each call
        // fills one entry and moves the index on. It returns false once the index reaches the count.
        int* state = (int*)((byte*)block + IntPtr.Size) - 1;
        // With a count of 3, the calls at index 0, 1 and 2 each fill ws and return true; the
        // fourth call returns false and leaves ws untouched.
        if (state[1] < state[2])
        {
            ((TPSetList1[])GetObjectfromvoidptr(*(void**)block))[state[1]].completeinterne(ws);
            state[1] = state[1] + 1;
            return true;
        }
        return false;
    }

    /// <summary>
    /// The list handle is freed before the block, because the handle's pointer is stored inside the
    /// block and is gone once the block is deleted. The block pointer must not be used after this
    /// call.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool fFindClose(
        FTP_PARAM* param,
        void* block)
    {
        Deletevoidptr(*(void**)block);
        delete(block);
        return true;
    }

    /// <summary>
    /// Splits the 64-bit size into two 32-bit halves; for example, a size of 0x1_0000_0005 gives a
    /// low half of 5 and a high half of 1. The reply is null rather than a Status reply.
    /// </summary>
    internal static unsafe _ftp_error_return* fGetFileSize(
        FTP_PARAM* param,
        void* hFile,
        uint* out_lowsize,
        uint* out_highsize)
    {
        Server server = GetFtpServer(param);
        object client = GetFtpClient(param);
        object file = GetObjectfromvoidptr(hFile);
        ulong size;
        server.TriggerGetFileSize(client, file, out size);
        *out_lowsize = (uint)size;
        *out_highsize = (uint)(size >> 32);
        return null;
    }

    internal static unsafe _ftp_error_return* fSetFilePointer(
        FTP_PARAM* param,
        void* hFile,
        int low,
        int* high,
        uint mode)
    {
        Server server = GetFtpServer(param);
        object client = GetFtpClient(param);
        object file = GetObjectfromvoidptr(hFile);
        // The high word is shifted into the upper 32 bits, and low is cast to uint first so that
        // its sign bits cannot spill into them. For example, high 1 and low -1 give the offset
        // 0x1_FFFF_FFFF.
        server.TriggerSeekFile(client, file, (ulong)(*high) << 32 | (ulong)(uint)low);
        return null;
    }

    /// <summary>
    /// Copies at most size bytes, one at a time from the stream's current position, into buf, and
    /// *cb ends as the number of bytes actually copied.
    /// </summary>
    internal static unsafe _ftp_error_return* fReadFile(
        FTP_PARAM* param,
        void* hFile,
        void* buf,
        uint size,
        uint* cb,
        void* ovr)
    {
        Server server = GetFtpServer(param);
        object client = GetFtpClient(param);
        object file = GetObjectfromvoidptr(hFile);
        Stream data = null;
        Status status = server.TriggerReadFile(client, file, out data, size);
        if (cb != null)
        {
            *cb = 0u;
            if (data != null)
            {
                *cb = (uint)data.Length;
            }
        }
        if (data != null)
        {
            int count = 0;
            // With size 0 nothing is copied, so *cb stays 0 even when the stream has data.
            if (0u < size)
            {
                while (data.Position < data.Length)
                {
                    ((byte*)buf)[count] = (byte)data.ReadByte();
                    count = count + 1;
                    // The check runs after each increment, so a 10-byte stream read with size 4
                    // copies exactly 4 bytes and reports 4.
                    if ((uint)count >= size)
                    {
                        break;
                    }
                }
            }
            if (cb != null)
            {
                *cb = (uint)count;
            }
        }
        if (status != null)
        {
            return status.Reserved();
        }
        return errdenied;
    }

    internal static unsafe _ftp_error_return* fWriteFile(
        FTP_PARAM* param,
        void* hFile,
        void* buf,
        uint size,
        uint* cb,
        void* ovr)
    {
        Server server = GetFtpServer(param);
        object client = GetFtpClient(param);
        object file = GetObjectfromvoidptr(hFile);
        MemoryStream data = new MemoryStream();
        int index = 0;
        // The guard keeps a size of 0 from reading one byte through the do-while; the handler then
        // gets an empty stream.
        if (0u < size)
        {
            do
            {
                data.WriteByte(((byte*)buf)[index]);
                index = index + 1;
            } while ((uint)index < size);
        }
        // Rewinds the stream so the handler reads the copied bytes from the start rather than from
        // the end.
        data.Seek(0L, SeekOrigin.Begin);
        uint written = 0u;
        Status status = server.TriggerWriteFile(client, file, data, size, out written);
        if (cb != null)
        {
            *cb = written;
        }
        // The stream is disposed as soon as the handler returns, so a handler has to finish with
        // it before then and must not keep it.
        data.Dispose();
        if (status != null)
        {
            return status.Reserved();
        }
        return errdenied;
    }

    /// <summary>
    /// Raises the close event while the handle still resolves to the file, then frees the handle;
    /// hFile cannot be used after this call.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool fCloseFile(
        FTP_PARAM* param,
        void* hFile)
    {
        Server server = GetFtpServer(param);
        object client = GetFtpClient(param);
        object file = GetObjectfromvoidptr(hFile);
        server.TriggerCloseFile(client, file);
        Deletevoidptr(hFile);
        return true;
    }

    internal static unsafe _ftp_error_return* fCreateFile(
        FTP_PARAM* param,
        char* filename,
        uint access,
        uint share,
        void* p1,
        uint modeopen,
        uint attr,
        void* ovr,
        void** out_h)
    {
        Server server = GetFtpServer(param);
        object client = GetFtpClient(param);
        object file = null;
        string name = new string(filename);
        Status status = null;
        // Mode 3 opens an existing file, mode 1 creates without overwrite and mode 2 creates with
        // overwrite. Any other mode leaves status null and file null, so the reply is errdenied,
        // but out_h still receives a handle that wraps null.
        if (modeopen == 3u)
        {
            status = server.TriggerOpenFile(client, name, out file);
        }
        else if (modeopen == 1u || modeopen == 2u)
        {
            bool overwrite = modeopen == 2u;
            status = server.TriggerCreateFile(client, name, out file, overwrite);
        }
        *out_h = Creervoidptrfromobject(file);
        if (status != null)
        {
            return status.Reserved();
        }
        return errdenied;
    }

    internal static unsafe _ftp_error_return* fGetFileAttribute(
        FTP_PARAM* param,
        char* filename,
        uint* out_attr)
    {
        Server server = GetFtpServer(param);
        object client = GetFtpClient(param);
        string name = new string(filename);
        *out_attr = server.TriggerGetFileAttribute(client, name);
        return null;
    }

    internal static unsafe _ftp_error_return* fDeleteFile(
        FTP_PARAM* param,
        char* filename)
    {
        Server server = GetFtpServer(param);
        object client = GetFtpClient(param);
        string name = new string(filename);
        Status status = server.TriggerDeleteFile(client, name);
        if (status != null)
        {
            return status.Reserved();
        }
        return errdenied;
    }

    internal static unsafe _ftp_error_return* fDeleteDirectory(
        FTP_PARAM* param,
        char* filename)
    {
        Server server = GetFtpServer(param);
        object client = GetFtpClient(param);
        string name = new string(filename);
        Status status = server.TriggerDeleteDirectory(client, name);
        if (status != null)
        {
            return status.Reserved();
        }
        return errdenied;
    }

    internal static unsafe _ftp_error_return* fCreateDirectory(
        FTP_PARAM* param,
        char* filename,
        void* ovr)
    {
        Server server = GetFtpServer(param);
        object client = GetFtpClient(param);
        string name = new string(filename);
        Status status = server.TriggerCreateDirectory(client, name);
        if (status != null)
        {
            return status.Reserved();
        }
        return errdenied;
    }

    internal static unsafe _ftp_error_return* fGetFileSizeEx(
        FTP_PARAM* param,
        char* filename,
        _LARGE_INTEGER* lpFileSize)
    {
        Server server = GetFtpServer(param);
        object client = GetFtpClient(param);
        ulong size;
        string name = new string(filename);
        // This overload of TriggerGetFileSize receives the file name instead of an open file
        // object.
        server.TriggerGetFileSize(client, name, out size);
        *(long*)lpFileSize = (long)size;
        return null;
    }

    internal static unsafe _ftp_error_return* fMoveFileEx(
        FTP_PARAM* param,
        char* renfrom,
        char* filename,
        uint mode)
    {
        Server server = GetFtpServer(param);
        object client = GetFtpClient(param);
        string oldName = new string(renfrom);
        string newName = new string(filename);
        // The handler receives the source name first and the target name second.
        Status status = server.TriggerRenameFile(client, oldName, newName);
        if (status != null)
        {
            return status.Reserved();
        }
        return errdenied;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool fLog(
        FTP_PARAM* param,
        sbyte* s)
    {
        Server server = GetFtpServer(param);
        object client = GetFtpClient(param);
        string text = new string(s);
        server.TriggerLog(client, text);
        return true;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool fDisconnect(
        FTP_PARAM* param,
        sbyte* UserName)
    {
        Server server = GetFtpServer(param);
        object client = GetFtpClient(param);
        string userName = new string(UserName);
        // Logout is raised before the client handle is freed, so the handler still receives the
        // client object. No callback for this client may follow, because the TCLIENT slot keeps
        // the freed handle.
        server.TriggerLogOut(client, userName);
        TCLIENT* tclient = *(TCLIENT**)((byte*)param + IntPtr.Size);
        if (tclient != null)
        {
            Deletevoidptr(*(void**)((byte*)tclient + IntPtr.Size));
        }
        return true;
    }

    // The reply that a callback gives when the server hands back no status.
    internal static unsafe _ftp_error_return* errdenied
    {
        get { return Status.Denied.Reserved(); }
    }

    /// <summary>
    /// The reverse of GetObjectfromvoidptr: a new GCHandle to the object (null included), which
    /// Deletevoidptr frees.
    /// </summary>
    internal static unsafe void* Creervoidptrfromobject(object o)
    {
        // Each call allocates a new normal handle, which keeps the object alive until it is freed.
        // Every pointer returned here therefore needs its own matching free.
        return GCHandle.ToIntPtr(GCHandle.Alloc(o)).ToPointer();
    }

    internal static unsafe _ftp_error_return* fFindFirstFile(
        FTP_PARAM* param,
        char* filename,
        void** out_block)
    {
        Server server = GetFtpServer(param);
        object client = GetFtpClient(param);
        string name = new string(filename);
        TPSetList1[] list = null;
        // The block below is built whatever the status is, so fFindClose must still be called to
        // free it even when the listing is refused.
        Status status = server.TriggerGetList(client, name, out list);
        // Builds the block that fFindNextFile walks and fFindClose frees: a GCHandle to the list,
        // then the next index and the entry count.
        void* block = @new((uint)IntPtr.Size + 8u);
        *(void**)block = Creervoidptrfromobject(list);
        // Points one int before the word after the handle, so that state[1] and state[2] fall on
        // the two ints that follow the pointer-sized handle.
        int* state = (int*)((byte*)block + IntPtr.Size) - 1;
        state[1] = 0;
        // A null list gives a count of 0, so the first fFindNextFile call returns false at once.
        state[2] = list != null ? list.Length : 0;
        *out_block = block;
        if (status != null)
        {
            return status.Reserved();
        }
        return errdenied;
    }

    internal static unsafe _ftp_error_return* fLogin(
        FTP_PARAM* param,
        sbyte* UserName,
        sbyte* Password)
    {
        Server server = GetFtpServer(param);
        object client = GetFtpClient(param);
        // User name and password are converted from native strings and passed to the handler in
        // that order.
        Status status = server.TriggerLogin(client, new string(UserName), new string(Password));
        if (status != null)
        {
            return status.Reserved();
        }
        return errdenied;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool fConnect(
        FTP_PARAM* param,
        sbyte* address)
    {
        // The server's object for this client is kept in TCLIENT until fDisconnect frees it.
        Server server = GetFtpServer(param);
        // Whatever the handler returns, null included, becomes the client object that later
        // callbacks receive through GetFtpClient.
        object client = server.TriggerConnect(new string(address));
        TCLIENT* tclient = *(TCLIENT**)((byte*)param + IntPtr.Size);
        *(void**)((byte*)tclient + IntPtr.Size) = Creervoidptrfromobject(client);
        return true;
    }
}
