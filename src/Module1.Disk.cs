/*
 * Lets managed handler code serve a native virtual file system. Native code passes fixed-layout
 * request blocks whose fields are read at x86 offsets through At and Slot. Most p* callbacks
 * follow one pattern: recover the managed disk object from a GCHandle stored in the block, build a
 * HandlerV1 request, call the matching Trigger method, write results back into the block, then
 * dispose the request objects. pCreateFile leaves a file block holding a GCHandle to the handler's
 * file object; MakeParam reads it on later requests, and pCloseFile frees it. A small doubly
 * linked list carries directory entries from pFindFirstFile through pFindNextFile to pFindClose.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security;
using System.Runtime.InteropServices;
using System.Runtime.ConstrainedExecution;
using Garlelio;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using Garlelio.Disk;
using Garlelio.Disk.FileSystem;
using HandlerV1 = Garlelio.Disk.FileSystem.HandlerV1;

internal unsafe partial class Module1
{
    // Layout of a list node: data, next, previous, last (x86 pointers, scaled by At).
    private const int NodeData = 0;
    private const int NodeNext = 4;
    private const int NodePrev = 8;
    private const int NodeLast = 12;
    /// <summary>
    /// At with a null base returns only the scaled offset: 16 becomes 4 slots × IntPtr.Size, which
    /// is 16 bytes on 32-bit and 32 bytes on 64-bit, so the four node slots fit either way.
    /// </summary>
    private static readonly uint NodeSize = (uint)At(null, 16);

    // The blocks are laid out at x86 offsets, pointers 4 bytes apart: each 4-byte slot is scaled
    // to pointer size, so the same offsets hold on a 64-bit runtime.
    internal static byte* At(void* structure, int offset)
    {
        // Worked on 64-bit: offset 12 gives 12/4 = 3 slots × 8 = 24. Offset 113 gives 28 × 8 + 1 =
        // 225, so a byte field inside a slot keeps its position within that slot.
        return (byte*)structure + offset / 4 * IntPtr.Size + offset % 4;
    }

    /// <summary>
    /// Reads or writes a pointer-sized value at the scaled offset; the list code and the block
    /// readers use it for every pointer field.
    /// </summary>
    internal static void** Slot(void* structure, int offset)
    {
        return (void**)At(structure, offset);
    }

    /// <summary>
    /// Values that are null or do not implement IDisposable are skipped, so any request or
    /// parameter object can be passed without a check.
    /// </summary>
    private static void DisposeOf(object value)
    {
        IDisposable disposable = value as IDisposable;
        if (disposable != null)
        {
            disposable.Dispose();
        }
    }

    /// <summary>
    /// Detaches the first node and returns its data pointer; the caller then owns that data. list must
    /// point to a non-empty list.
    /// </summary>
    internal static void* Stack_DeleteFront(void** list)
    {
        TSTACK* head = (TSTACK*)*list;
        TSTACK* next = (TSTACK*)*Slot(head, NodeNext);
        void* data = *Slot(head, NodeData);
        // The new head takes over the root's last slot and has no previous node.
        if (next != null)
        {
            *Slot(next, NodeLast) = *Slot(head, NodeLast);
            *Slot(next, NodePrev) = null;
        }
        // Only the node is freed. The data pointer goes back to the caller unfreed, and the old
        // head's last slot survives in the new head.
        free(head);
        *list = next;
        return data;
    }

    /// <summary>
    /// Appends data at the tail and returns the list root. A null list starts a new one-node list
    /// whose last slot points to itself. Only the root's last slot is kept current, so every append
    /// reads and updates it.
    /// </summary>
    internal static void* Stack_Push(void* list, void* data)
    {
        // Zeroing leaves next and previous null, so a node that is the only node or the tail has
        // no links.
        TSTACK* node = (TSTACK*)malloc(NodeSize);
        memset(node, 0, NodeSize);
        *Slot(node, NodeData) = data;
        *Slot(node, NodeLast) = node;
        if (list == null)
        {
            return node;
        }
        TSTACK* root = (TSTACK*)list;
        // Worked: push A onto null, and A's last slot is A. Push B, and A.next = B, B.prev = A,
        // A.last = B. B's own last slot still points to B and is never read while B is not the
        // root.
        TSTACK* last = (TSTACK*)*Slot(root, NodeLast);
        *Slot(last, NodeNext) = node;
        *Slot(node, NodePrev) = last;
        *Slot(root, NodeLast) = node;
        return list;
    }

    /// <summary>
    /// Returns the data of the node at *cursor, or null at the end. The cursor moves forward only when
    /// popped is true, so passing false reads the same node again.
    /// </summary>
    internal static void* Stack_Next(void** cursor, bool popped)
    {
        if (*cursor == null)
        {
            return null;
        }
        TSTACK* node = (TSTACK*)*cursor;
        if (popped)
        {
            *cursor = *Slot(node, NodeNext);
        }
        return *Slot(node, NodeData);
    }

    /// <summary>
    /// Takes a node, not a list root, and overwrites its data slot; whatever data was there is not
    /// freed.
    /// </summary>
    internal static void Stack_Set(void* node, void* data)
    {
        *Slot(node, NodeData) = data;
    }

    /// <summary>
    /// Returns the tail node itself, not its data, read from the root's last slot; with Stack_Prec
    /// this lets a list be walked backward.
    /// </summary>
    internal static void* Stack_End(void* list)
    {
        if (list == null)
        {
            return null;
        }
        return *Slot(list, NodeLast);
    }

    /// <summary>
    /// Returns the data under the cursor and moves the cursor to the previous node. Starting from
    /// Stack_End, this visits nodes in reverse and ends on null after the root, whose previous slot
    /// is always null.
    /// </summary>
    internal static void* Stack_Prec(void** cursor)
    {
        if (*cursor == null)
        {
            return null;
        }
        TSTACK* node = (TSTACK*)*cursor;
        *cursor = *Slot(node, NodePrev);
        return *Slot(node, NodeData);
    }

    /// <summary>
    /// Counts by following next links from the root, so the cost grows with the list; a null list
    /// gives 0.
    /// </summary>
    internal static int Stack_Size(void* list)
    {
        int count = 0;
        TSTACK* node = (TSTACK*)list;
        while (node != null)
        {
            count++;
            node = (TSTACK*)*Slot(node, NodeNext);
        }
        return count;
    }

    /// <summary>
    /// Removes the first node whose data pointer equals data. The root is tested on the first pass;
    /// after that, each pass tests the node after previous, so the first condition can only hold
    /// for the root. The root's last slot is not updated here. freem also frees the data itself.
    /// Returns false for an empty list or no match.
    /// </summary>
    internal static bool _Stack_Delete(void** root, void* data, bool freem)
    {
        TSTACK* node = (TSTACK*)*root;
        while (node != null)
        {
            if (*Slot(node, NodeData) == data && node == *root)
            {
                *root = *Slot(node, NodeNext);
                if (*root != null)
                {
                    *Slot(*root, NodePrev) = null;
                }
                if (freem)
                {
                    free(*Slot(node, NodeData));
                }
                free(node);
                return true;
            }
            TSTACK* previous = node;
            node = (TSTACK*)*Slot(node, NodeNext);
            // Unlinking a middle or tail node joins previous to following in both directions;
            // following is null when the tail is removed.
            if (node != null && *Slot(node, NodeData) == data)
            {
                TSTACK* following = (TSTACK*)*Slot(node, NodeNext);
                *Slot(previous, NodeNext) = following;
                if (following != null)
                {
                    *Slot(following, NodePrev) = previous;
                }
                if (freem)
                {
                    free(*Slot(node, NodeData));
                }
                free(node);
                return true;
            }
        }
        return false;
    }

    internal static bool Stack_Delete(void** root, void* data, bool freem)
    {
        // After a removal the root's last slot can be stale, because removing the tail or the root
        // itself does not touch it. This pass walks to the node with no next and stores it in the
        // new root. An emptied list skips the loop.
        bool deleted = _Stack_Delete(root, data, freem);
        if (deleted)
        {
            TSTACK* first = (TSTACK*)*root;
            TSTACK* node = first;
            while (node != null)
            {
                if (*Slot(node, NodeNext) == null)
                {
                    *Slot(first, NodeLast) = node;
                }
                node = (TSTACK*)*Slot(node, NodeNext);
            }
        }
        return deleted;
    }

    internal static void Stack_Destroy(void* list, bool freememory)
    {
        TSTACK* node = (TSTACK*)list;
        while (node != null)
        {
            TSTACK* current = node;
            // The next pointer is read before current is freed, because the freed node can no
            // longer be read.
            node = (TSTACK*)*Slot(node, NodeNext);
            if (freememory)
            {
                free(*Slot(current, NodeData));
            }
            free(current);
        }
    }

    /// <summary>
    /// Skips data already in the list, compared by pointer, so a pointer appears at most once; each
    /// call scans the whole list first.
    /// </summary>
    internal static void* Stack_One_Push(void* list, void* data)
    {
        if (!Stack_Is(list, data))
        {
            list = Stack_Push(list, data);
        }
        return list;
    }

    internal static void SetInvalidHandleError()
    {
        SetLastError(6u);
    }

    internal static bool VDFS_SetShareMode(TIN_VDFS* v, _TVDFS_SHARE mode)
    {
        // Only values 0 to 3 are taken. The mode is ORed into bits 19 and 20 of the 32-bit field
        // at offset 12, so mode 2 adds 0x100000. Bits are only ever added here, never cleared.
        // Larger values return false and change nothing.
        byte value = (byte)mode;
        if (value <= 3)
        {
            *(int*)At(v, 12) |= value << 19;
            return true;
        }
        return false;
    }

    /// <summary>
    /// The inner block begins at scaled offset 8 of the outer one.
    /// </summary>
    internal static bool VDFS_SetShareMode(_TVDFS* v, _TVDFS_SHARE mode)
    {
        return VDFS_SetShareMode((TIN_VDFS*)At(v, 8), mode);
    }

    internal static bool VDFS_UnLoadLicenseV4(void* hLic, bool general)
    {
        return MXAS_UnLoadLicense(fp, hLic, general);
    }

    internal static int VDFS_GetWin32Error()
    {
        return MXAS_GetWin32Error(fp);
    }

    internal static void* VDXS_OpenLicenseV4(void* param, HWND__* hWnd, int sizemaster, void* master, int sizechild, void* child, sbyte* password, void* infomaster, void* infochild, uint* errmaster, uint* errchild)
    {
        // Both sizes are narrowed to ushort for the MXAS call, so only their low 16 bits pass. The
        // call uses the fp handle like the other MXAS forwards.
        return MXAS_OpenLicense1(fp, (ushort)sizemaster, (byte*)master, (ushort)sizechild, (byte*)child, password, infomaster, errmaster, errchild, true);
    }

    internal static bool VDFS_Done()
    {
        return MXAS_Done(fp);
    }

    internal static bool VDFS_IsLicenseRequired()
    {
        return MXAS_IsLicenseRequired(fp);
    }

    internal static uint VDXS_Version()
    {
        return MXAS_GetVersion(fp);
    }

    internal static uint VDFS_Version()
    {
        return VDXS_Version();
    }

    internal static bool VDXS_FillForReport1(byte* report, int* size)
    {
        SetLastError(1u);
        return false;
    }

    /// <summary>
    /// The low 16 bits of the version go to ver when it is non-null. A version of 65535 makes the
    /// result false, but ver is still written.
    /// </summary>
    internal static bool VDFS_GetVersion(ushort* ver)
    {
        uint version = MXAS_GetVersion(fp);
        if (ver != null)
        {
            *ver = (ushort)version;
        }
        return version != 65535u;
    }

    /// <summary>
    /// The native side carries a GCHandle to the managed disk object in a 64-bit field.
    /// </summary>
    internal static HD GetDisk(long param)
    {
        // param must be a value produced by GCHandle.ToIntPtr for a live handle, because
        // FromIntPtr does not accept zero. The cast fails if the target is not the expected type.
        GCHandle handle = GCHandle.FromIntPtr(new IntPtr(param));
        return (HD)handle.Target;
    }

    internal static HandlerV1.TRemoteAccess MakeRemote(_T_H_VDFS* vp)
    {
        IntPtr handle = new IntPtr(*(void**)vp);
        // The first slot holds a native handle. Slots 8, 4 and 12 hold NUL-terminated UTF-16
        // strings, which are copied into managed strings in that order; a null pointer yields an
        // empty string.
        return new HandlerV1.TRemoteAccess(new string((char*)*Slot(vp, 8)), new string((char*)*Slot(vp, 4)), new string((char*)*Slot(vp, 12)), handle);
    }

    /// <summary>
    /// A zero file parameter means no file object, so the target stays null. Otherwise, the first
    /// slot of the file block is a GCHandle.
    /// </summary>
    internal static HandlerV1.TParam MakeParam(_TPARAM_VDFS* vp)
    {
        object target = null;
        // The file parameter is read as 64 bits on any runtime. pCreateFile stores the file block
        // address in this same field as a long, and pCloseFile clears it.
        long paramFile = *(long*)vp;
        if (paramFile != 0L)
        {
            TPARAMFILE* file = (TPARAMFILE*)paramFile;
            GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(void**)file));
            target = handle.Target;
        }
        // The first TParam argument is always null here; only the file object from the GCHandle
        // travels to the handler.
        return new HandlerV1.TParam(null, target);
    }

    /// <summary>
    /// Reports success (1) when no disk object is found, else the handler's answer. A nonzero
    /// byte at offset 4 means lock, and zero means unlock.
    /// </summary>
    internal static byte pLock(_PROC_TLOCK* p)
    {
        HD disk = GetDisk(*(long*)At(p, 16));
        if (disk != null)
        {
            if (*At(p, 4) != 0)
            {
                return (byte)(disk.TriggerLock() ? 1 : 0);
            }
            else
            {
                return (byte)(disk.TriggerUnLock() ? 1 : 0);
            }
        }
        return 1;
    }

    /// <summary>
    /// The directory name pointer is in slot 16. The handler's result is cast to int and returned
    /// as is, after the remote and the request are disposed.
    /// </summary>
    internal static int pCreateDirectoryW(_PROC_TDirectory* cfile)
    {
        HD disk = GetDisk(*(long*)At(cfile, 32));
        HandlerV1.TRemoteAccess remote = MakeRemote((_T_H_VDFS*)At(cfile, 4));
        HandlerV1.TCreateDirectory request = new HandlerV1.TCreateDirectory(remote, (char*)*Slot(cfile, 16));
        int result = (int)disk.TriggerCreateDirectory(request);
        DisposeOf(request);
        DisposeOf(remote);
        return result;
    }

    internal static byte[] convertvoidtoarray(void* b, uint size)
    {
        // A size of 0 gives an empty array and reads nothing. A size above int.MaxValue turns
        // negative in the cast, and the allocation then throws.
        byte[] bytes = new byte[(int)size];
        byte* source = (byte*)b;
        for (int i = 0; (uint)i < size; i++)
        {
            bytes[i] = source[i];
        }
        return bytes;
    }

    /// <summary>
    /// Copies the first size bytes of ret into out. ret must hold at least size bytes, or the index
    /// throws; pDeviceIoControlDirectBuffer caps size with Math.Min for this.
    /// </summary>
    internal static void arraytobuffer(byte[] ret, void* @out, uint size)
    {
        byte* destination = (byte*)@out;
        int count = (int)size;
        for (int i = 0; i < count; i++)
        {
            destination[i] = ret[i];
        }
    }

    /// <summary>
    /// Layout: remote 4, length 20, written count back at 24, file offset 32, source buffer 40,
    /// parameters 48, disk 56. Raw writes always pass false where pWriteFile passes the flag byte
    /// at 28.
    /// </summary>
    internal static int pWriteRaw(_PROC_TWRITERAW* craw)
    {
        HD disk = GetDisk(*(long*)At(craw, 56));
        HandlerV1.TParam param = MakeParam((_TPARAM_VDFS*)At(craw, 48));
        HandlerV1.TRemoteAccess remote = MakeRemote((_T_H_VDFS*)At(craw, 4));
        uint length = (uint)*(int*)At(craw, 20);
        byte[] data = convertvoidtoarray(*Slot(craw, 40), length);
        HandlerV1.TWriteRaw request = new HandlerV1.TWriteRaw(remote, param, length, false, (ulong)*(long*)At(craw, 32), data);
        // The handler may change request.Length. That value, not the length asked for, is written
        // back as the count written.
        int result = (int)disk.TriggerWriteRaw(request);
        *(int*)At(craw, 24) = (int)request.Length;
        data = null;
        DisposeOf(remote);
        DisposeOf(param);
        DisposeOf(request);
        return result;
    }

    /// <summary>
    /// Same block layout as pWriteRaw, plus the flag byte at 28.
    /// </summary>
    internal static int pWriteFile(_PROC_TWRITEFILE* cfile)
    {
        HD disk = GetDisk(*(long*)At(cfile, 56));
        HandlerV1.TParam param = MakeParam((_TPARAM_VDFS*)At(cfile, 48));
        HandlerV1.TRemoteAccess remote = MakeRemote((_T_H_VDFS*)At(cfile, 4));
        uint length = (uint)*(int*)At(cfile, 20);
        byte[] data = convertvoidtoarray(*Slot(cfile, 40), length);
        HandlerV1.TWriteFile request = new HandlerV1.TWriteFile(remote, param, length, *At(cfile, 28) != 0, (ulong)*(long*)At(cfile, 32), data);
        int result = (int)disk.TriggerWriteFile(request);
        *(int*)At(cfile, 24) = (int)request.Length;
        data = null;
        DisposeOf(remote);
        DisposeOf(param);
        DisposeOf(request);
        return result;
    }

    internal static int pLockFile(_PROC_TLOCKFILE* cfile)
    {
        return 1;
    }

    internal static char ToUpperAscii(char c)
    {
        if (c >= 'a' && c <= 'z')
        {
            // Clearing bit 0x20 maps a–z to A–Z, so 'q' (0x71) becomes 'Q' (0x51). Non-letters and
            // non-ASCII characters pass through unchanged.
            c = (char)(c & ~0x20);
        }
        return c;
    }

    /// <summary>
    /// True when path starts with prefix, ignoring case for ASCII letters only. An empty prefix
    /// matches any path. A shorter path never matches.
    /// </summary>
    internal static bool HasPrefixW(char* path, char* prefix)
    {
        bool same = false;
        // The length test comes first, so path[i] is never read past the end of path inside the
        // loop.
        if (wcslen(path) >= wcslen(prefix))
        {
            same = true;
            for (int i = 0; (uint)i < wcslen(prefix); i++)
            {
                if (ToUpperAscii(prefix[i]) != ToUpperAscii(path[i]))
                {
                    same = false;
                }
            }
        }
        return same;
    }

    /// <summary>
    /// Byte-by-byte and case-sensitive, unlike HasPrefixW; the same length test guards the reads.
    /// </summary>
    internal static bool HasPrefix(sbyte* path, sbyte* prefix)
    {
        bool same = false;
        if (strlen(path) >= strlen(prefix))
        {
            same = true;
            for (int i = 0; (uint)i < strlen(prefix); i++)
            {
                if (prefix[i] != path[i])
                {
                    same = false;
                }
            }
        }
        return same;
    }

    internal static int pQueryPath(PROC_TQUERYPATH* DirectoryUnc)
    {
        return 0;
    }

    /// <summary>
    /// The three FILETIME fields at 20, 28 and 36 are passed as addresses inside the block, not as
    /// copies; the 32-bit value at 44 follows them.
    /// </summary>
    internal static int pSetBasicInformation(_PROC_TBASICINFORMATION* cfile)
    {
        HD disk = GetDisk(*(long*)At(cfile, 56));
        HandlerV1.TParam param = MakeParam((_TPARAM_VDFS*)At(cfile, 48));
        HandlerV1.TRemoteAccess remote = MakeRemote((_T_H_VDFS*)At(cfile, 4));
        HandlerV1.TSetInformation request = new HandlerV1.TSetInformation(remote, param, (_FILETIME*)At(cfile, 20), (_FILETIME*)At(cfile, 28), (_FILETIME*)At(cfile, 36), (uint)*(int*)At(cfile, 44));
        int result = (int)disk.TriggerSetInformationFile(request);
        DisposeOf(remote);
        DisposeOf(param);
        DisposeOf(request);
        return result;
    }

    /// <summary>
    /// New size as 64 bits at 24, parameters at 32, disk at 40.
    /// </summary>
    internal static int pSetAllocateInformation(PROC_TALLOCINFORMATION* cfile)
    {
        HD disk = GetDisk(*(long*)At(cfile, 40));
        HandlerV1.TParam param = MakeParam((_TPARAM_VDFS*)At(cfile, 32));
        HandlerV1.TRemoteAccess remote = MakeRemote((_T_H_VDFS*)At(cfile, 4));
        HandlerV1.TSetSize request = new HandlerV1.TSetSize(remote, param, (ulong)*(long*)At(cfile, 24));
        int result = (int)disk.TriggerSetSizeFile(request);
        DisposeOf(remote);
        DisposeOf(param);
        DisposeOf(request);
        return result;
    }

    /// <summary>
    /// Shares the request type of the allocation-size case above; the handler has its own call.
    /// </summary>
    internal static int pSetEndOfFileInformation(PROC_TALLOCINFORMATION* cfile)
    {
        HD disk = GetDisk(*(long*)At(cfile, 40));
        HandlerV1.TParam param = MakeParam((_TPARAM_VDFS*)At(cfile, 32));
        HandlerV1.TRemoteAccess remote = MakeRemote((_T_H_VDFS*)At(cfile, 4));
        HandlerV1.TSetSize request = new HandlerV1.TSetSize(remote, param, (ulong)*(long*)At(cfile, 24));
        int result = (int)disk.TriggerSetEndOfFile(request);
        DisposeOf(remote);
        DisposeOf(param);
        DisposeOf(request);
        return result;
    }

    internal static int pSetRenameFile(_PROC_TRENAMEINFORMATION* cfile)
    {
        HD disk = GetDisk(*(long*)At(cfile, 32));
        HandlerV1.TParam param = MakeParam((_TPARAM_VDFS*)At(cfile, 24));
        // Only the native handle from slot 4 goes into the remote; its three strings are null,
        // unlike blocks read through MakeRemote.
        HandlerV1.TRemoteAccess remote = new HandlerV1.TRemoteAccess(null, null, null, new IntPtr(*Slot(cfile, 4)));
        HandlerV1.TRename request = new HandlerV1.TRename(remote, param, (char*)*Slot(cfile, 8), (char*)*Slot(cfile, 12), *At(cfile, 16) != 0);
        int result = (int)disk.TriggerMoveFile(request);
        DisposeOf(remote);
        DisposeOf(param);
        DisposeOf(request);
        return result;
    }

    internal static int pSetShortFile(_PROC_TSHORTNAME* cfile)
    {
        HD disk = GetDisk(*(long*)At(cfile, 40));
        HandlerV1.TParam param = MakeParam((_TPARAM_VDFS*)At(cfile, 32));
        HandlerV1.TRemoteAccess remote = new HandlerV1.TRemoteAccess(null, null, null, new IntPtr(*Slot(cfile, 4)));
        // The short name is stored inline in the block at offset 8, so its address is passed (At)
        // instead of a pointer read from the slot.
        HandlerV1.TShortname request = new HandlerV1.TShortname(remote, param, (char*)At(cfile, 8));
        int result = (int)disk.TriggerSetShortFile(request);
        DisposeOf(remote);
        DisposeOf(param);
        DisposeOf(request);
        return result;
    }

    /// <summary>
    /// Same layout as the allocation-size block: length at 24, parameters at 32, disk at 40.
    /// </summary>
    internal static int pSetValidDataLength(_PROC_TVALIDDATALENGTH* cfile)
    {
        HD disk = GetDisk(*(long*)At(cfile, 40));
        HandlerV1.TParam param = MakeParam((_TPARAM_VDFS*)At(cfile, 32));
        HandlerV1.TRemoteAccess remote = MakeRemote((_T_H_VDFS*)At(cfile, 4));
        HandlerV1.TSetSize request = new HandlerV1.TSetSize(remote, param, (ulong)*(long*)At(cfile, 24));
        int result = (int)disk.TriggerSetEA(request);
        DisposeOf(remote);
        DisposeOf(param);
        DisposeOf(request);
        return result;
    }

    /// <summary>
    /// Flush, cleanup and close share one block type: flag byte at 20, parameters 24, disk 32.
    /// </summary>
    internal static int pFlushFile(_PROC_TFLUSHCLOSEFILE* cfile)
    {
        HD disk = GetDisk(*(long*)At(cfile, 32));
        HandlerV1.TParam param = MakeParam((_TPARAM_VDFS*)At(cfile, 24));
        HandlerV1.TRemoteAccess remote = MakeRemote((_T_H_VDFS*)At(cfile, 4));
        HandlerV1.TClose request = new HandlerV1.TClose(remote, param, *At(cfile, 20) != 0);
        int result = (int)disk.TriggerFlush(request);
        DisposeOf(remote);
        DisposeOf(param);
        DisposeOf(request);
        return result;
    }

    /// <summary>
    /// The flag is read at 40, after the disk handle at 32.
    /// </summary>
    internal static int pIsDeletable(_PROC_TIsDeletable* cfile)
    {
        HD disk = GetDisk(*(long*)At(cfile, 32));
        HandlerV1.TParam param = MakeParam((_TPARAM_VDFS*)At(cfile, 24));
        HandlerV1.TRemoteAccess remote = MakeRemote((_T_H_VDFS*)At(cfile, 4));
        HandlerV1.TIsFileDeletable request = new HandlerV1.TIsFileDeletable(remote, param, *At(cfile, 40) != 0);
        int result = (int)disk.TriggerIsDeleable(request);
        DisposeOf(remote);
        DisposeOf(param);
        DisposeOf(request);
        return result;
    }

    /// <summary>
    /// Unlike pCloseFile, this leaves the file block allocated, so later requests on the same file
    /// still reach the file object.
    /// </summary>
    internal static int pCleanupFile(_PROC_TFLUSHCLOSEFILE* cfile)
    {
        HD disk = GetDisk(*(long*)At(cfile, 32));
        HandlerV1.TParam param = MakeParam((_TPARAM_VDFS*)At(cfile, 24));
        HandlerV1.TRemoteAccess remote = MakeRemote((_T_H_VDFS*)At(cfile, 4));
        HandlerV1.TClose request = new HandlerV1.TClose(remote, param, *At(cfile, 20) != 0);
        int result = (int)disk.TriggerCleanup(request);
        DisposeOf(remote);
        DisposeOf(param);
        DisposeOf(request);
        return result;
    }

    internal static int pQueryDirectory(_PROC_TENUMDIR* enumdir)
    {
        return 0;
    }

    /// <summary>
    /// The information class is at 116, parameters at 120, disk at 128. Output fields lie between
    /// 20 and 113.
    /// </summary>
    internal static int pQueryInfo(_PROC_TGETINFORMATION* cfile)
    {
        HD disk = GetDisk(*(long*)At(cfile, 128));
        HandlerV1.TParam param = MakeParam((_TPARAM_VDFS*)At(cfile, 120));
        HandlerV1.TRemoteAccess remote = MakeRemote((_T_H_VDFS*)At(cfile, 4));
        HandlerV1.TGetInformation request = new HandlerV1.TGetInformation(remote, param, (HandlerV1.TFileInformationClass)(*(int*)At(cfile, 116)));
        int result = (int)disk.TriggerQueryFileInfo(request);
        // Nothing is written back on failure, so the block keeps whatever values it already held.
        if (result == 0)
        {
            *(int*)At(cfile, 92) = (int)request.AccessFlags;
            *(int*)At(cfile, 96) = (int)request.AlignmentRequirement;
            *(long*)At(cfile, 80) = (long)request.AllocationSize;
            *(long*)At(cfile, 56) = (long)request.CurrentByteOffset;
            *(bool*)At(cfile, 113) = request.DeletePending;
            *(int*)At(cfile, 104) = (int)request.EaSize;
            *(long*)At(cfile, 72) = (long)request.EndOfFile;
            *(int*)At(cfile, 100) = (int)request.Attributes;
            *(long*)At(cfile, 64) = (long)request.IndexNumber;
            *(bool*)At(cfile, 112) = request.IsDirectory;
            *(int*)At(cfile, 108) = (int)request.Mode;
            *(int*)At(cfile, 88) = (int)request.NumberOfLinks;
            // Each timestamp becomes a 64-bit FILETIME in the slot pair that starts at 20, 28, 36
            // or 44.
            transtime(request.CreationTime, (_FILETIME*)At(cfile, 20));
            transtime(request.LastAccessTime, (_FILETIME*)At(cfile, 28));
            transtime(request.LastWriteTime, (_FILETIME*)At(cfile, 36));
            transtime(request.ChangeTime, (_FILETIME*)At(cfile, 44));
        }
        DisposeOf(remote);
        DisposeOf(param);
        DisposeOf(request);
        return result;
    }

    internal static int pQuerySizeInformation(_PROC_TFileFsSizeInformation* cfile)
    {
        HD disk = GetDisk(*(long*)At(cfile, 48));
        HandlerV1.TRemoteAccess remote = MakeRemote((_T_H_VDFS*)At(cfile, 4));
        HandlerV1.TGetVolumeSize1 request = new HandlerV1.TGetVolumeSize1(remote, null);
        // Output fields are written whether or not the handler reports success.
        int result = (int)disk.TriggerQueryVolumeSize1(request);
        *(long*)At(cfile, 40) = (long)request.AvailableAllocationUnits;
        *(ushort*)At(cfile, 20) = request.BytesPerSector;
        *(int*)At(cfile, 32) = (int)request.SectorsPerAllocationUnit;
        *(long*)At(cfile, 24) = (long)request.TotalAllocationUnits;
        DisposeOf(remote);
        DisposeOf(request);
        return result;
    }

    internal static int pQueryFullSizeInformation(_PROC_TFileFsFullSizeInformation* cfile)
    {
        HD disk = GetDisk(*(long*)At(cfile, 64));
        HandlerV1.TRemoteAccess remote = MakeRemote((_T_H_VDFS*)At(cfile, 4));
        HandlerV1.TGetVolumeSize2 request = new HandlerV1.TGetVolumeSize2(remote, null);
        // The handler's available-unit count fills both offsets 32 and 56; as in the smaller size
        // query, all fields are written whatever the result.
        int result = (int)disk.TriggerQueryVolumeSize2(request);
        *(ushort*)At(cfile, 44) = request.BytesPerSector;
        *(int*)At(cfile, 40) = (int)request.SectorsPerAllocationUnit;
        *(long*)At(cfile, 48) = (long)request.TotalAllocationUnits;
        *(long*)At(cfile, 32) = (long)request.AvailableAllocationUnits;
        *(long*)At(cfile, 56) = (long)request.AvailableAllocationUnits;
        *(ulong*)At(cfile, 24) = request.FileFullSize;
        DisposeOf(remote);
        DisposeOf(request);
        return result;
    }

    internal static int pQueryAttributeTag(_PROC_TAttributeTag* cfile)
    {
        HD disk = GetDisk(*(long*)At(cfile, 32));
        HandlerV1.TParam param = MakeParam((_TPARAM_VDFS*)At(cfile, 24));
        // The remote sits at offset 0 of this block, not at 4 as in the other blocks.
        HandlerV1.TRemoteAccess remote = MakeRemote((_T_H_VDFS*)cfile);
        HandlerV1.TGetAttributeFile request = new HandlerV1.TGetAttributeFile(remote, param);
        int result = (int)disk.TriggerQueryAttributesFile(request);
        if (result == 0)
        {
            *(int*)At(cfile, 16) = (int)request.Attributes;
            *(int*)At(cfile, 20) = (int)request.ReparseTag;
        }
        DisposeOf(remote);
        DisposeOf(param);
        DisposeOf(request);
        return result;
    }

    /// <summary>
    /// On success, the file size goes to offset 0 and the allocation size to offset 8.
    /// </summary>
    internal static int pQueryStreamInformation(_PROC_TStream* cfile)
    {
        HD disk = GetDisk(*(long*)At(cfile, 24));
        HandlerV1.TParam param = MakeParam((_TPARAM_VDFS*)At(cfile, 16));
        // No remote is built; only the file parameter reaches the handler.
        HandlerV1.TGetFileSize request = new HandlerV1.TGetFileSize(null, param);
        int result = (int)disk.TriggerQuerySizeFile(request);
        if (result == 0)
        {
            *(long*)At(cfile, 8) = (long)request.AllocationSize;
            *(long*)cfile = (long)request.Size;
        }
        DisposeOf(param);
        DisposeOf(request);
        return result;
    }

    internal static void pFindClose(_TPARAM_VDFS* param, void* hProcessId, void* x)
    {
        TFINDFILE* find = (TFINDFILE*)x;
        // Passing true frees each entry with free, which matches the malloc in pFindFirstFile;
        // then the find block made with @new is deleted.
        Stack_Destroy(*(void**)find, true);
        delete(find);
    }

    /// <summary>
    /// The new label pointer is in slot 20.
    /// </summary>
    internal static int pSetVolumeName(_PROC_TSVI_NAME* nlabel)
    {
        HD disk = GetDisk(*(long*)At(nlabel, 32));
        HandlerV1.TParam param = MakeParam((_TPARAM_VDFS*)At(nlabel, 24));
        HandlerV1.TRemoteAccess remote = MakeRemote((_T_H_VDFS*)At(nlabel, 4));
        HandlerV1.TSetVolumeInformation1 request = new HandlerV1.TSetVolumeInformation1(remote, param, (char*)*Slot(nlabel, 20));
        int result = (int)disk.TriggerSetVolumeName(request);
        DisposeOf(param);
        DisposeOf(request);
        return result;
    }

    internal static int pEjectMedia(_PROC_TEjectMedia* ceject)
    {
        HD disk = GetDisk(*(long*)At(ceject, 16));
        // Returns 0 after the handler call, whatever the handler did.
        disk.TriggerEject();
        return 0;
    }

    internal static int pException(_TVDFS_EXCEPTION* exception)
    {
        HD disk = GetDisk(*(long*)At(exception, 32));
        HandlerV1.TParam param = MakeParam((_TPARAM_VDFS*)At(exception, 24));
        // A 16-bit code at 4 and three 32-bit values at 8, 12 and 16 go to the handler; the
        // callback always returns 0.
        HandlerV1.TException1 request = new HandlerV1.TException1(null, param, *(ushort*)At(exception, 4), (uint)*(int*)At(exception, 8), (uint)*(int*)At(exception, 12), (uint)*(int*)At(exception, 16));
        disk.TriggerException(request);
        DisposeOf(request);
        return 0;
    }

    internal static int pSetPosition(_PROC_TSEEKFILE* p)
    {
        return 0;
    }

    internal static void pDisconnect(_TPARAM_VDFS* param)
    {
        // Here the disk handle sits at offset 8 of the parameter block itself.
        HD disk = GetDisk(*(long*)At(param, 8));
        disk.TriggerDisconnect();
    }

    /// <summary>
    /// Output bytes are copied back into the same buffer that held the input, at offset 36, and
    /// their count goes to offset 28. That count is reset to 0 first, so a null output reports zero
    /// bytes. No more than the output length at offset 24 is copied.
    /// </summary>
    internal static int pDeviceIoControlDirectBuffer(_TVDFS_IOCTLDB* io)
    {
        HD disk = GetDisk(*(long*)At(io, 56));
        HandlerV1.TParam param = MakeParam((_TPARAM_VDFS*)At(io, 48));
        HandlerV1.TRemoteAccess remote = MakeRemote((_T_H_VDFS*)At(io, 4));
        // The input count at 20 sets how many bytes are copied from the buffer at 36; that same
        // buffer later receives the output.
        byte[] buffer = convertvoidtoarray(*Slot(io, 36), (uint)*(int*)At(io, 20));
        HandlerV1.TIoCtl request = new HandlerV1.TIoCtl(remote, param, (uint)*(int*)At(io, 24), (uint)*(int*)At(io, 32), buffer);
        int result = (int)disk.TriggerIoctl(request);
        buffer = request.OutBytes;
        *(int*)At(io, 28) = 0;
        // Worked: with an output length of 16 and 40 bytes returned, 16 bytes are copied and 28
        // holds 16. With 10 bytes returned, 10 are copied.
        if (buffer != null)
        {
            *(int*)At(io, 28) = Math.Min(buffer.Length, *(int*)At(io, 24));
            arraytobuffer(buffer, *Slot(io, 36), (uint)*(int*)At(io, 28));
        }
        buffer = null;
        DisposeOf(param);
        DisposeOf(remote);
        return result;
    }

    /// <summary>
    /// Returns false when the handle resolves to no disk object. log must be a NUL-terminated
    /// ANSI string.
    /// </summary>
    internal static bool ReportInternalError(long paramdisk, uint err, sbyte* log)
    {
        bool reported = false;
        HD disk = GetDisk(paramdisk);
        if (disk != null)
        {
            reported = disk.TriggerReportError(err, new string(log));
        }
        return reported;
    }

    // Handle of the runtime loader (Module1.gy, which MXAS_GetHandle hands out).
    private static void* fp => (void*)gy;

    /// <summary>
    /// True when data is in the list, compared by pointer.
    /// </summary>
    internal static bool Stack_Is(void* list, void* data)
    {
        for (TSTACK* node = (TSTACK*)list; node != null; node = (TSTACK*)*Slot(node, NodeNext))
        {
            if (*Slot(node, NodeData) == data)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Writes t as a FILETIME: 100 ns units since 1601 in UTC, a local time being converted first.
    /// A time before 1601, such as default(DateTime), gives 0.
    /// </summary>
    internal static void transtime(DateTime t, _FILETIME* ft)
    {
        // Unspecified and Utc kinds are used as they stand; only Local is converted.
        DateTime utc = t.Kind == DateTimeKind.Local ? t.ToUniversalTime() : t;
        *(long*)ft = utc.Year < 1601 ? 0L : utc.ToFileTimeUtc();
    }

    /// <summary>
    /// Remote at 4, target-directory flag at 20, disposition 24, attributes 28, options 32, share
    /// 36, access 40, EA length 44, parameters at 48, creation mode written back at 64. On success,
    /// the file object that the handler set in ParamFile is kept behind a GCHandle in a new file
    /// block, whose address goes to the file parameter; pCloseFile frees it.
    /// </summary>
    internal static int pCreateFile(_PROC_TCREATEFILE* cfile)
    {
        HD disk = GetDisk(*(long*)At(cfile, 56));
        HandlerV1.TRemoteAccess remote = MakeRemote((_T_H_VDFS*)At(cfile, 4));
        // Mode, share and access are cast straight from the native ints to the System.IO enums
        // without range checks.
        HandlerV1.TCreateFile request = new HandlerV1.TCreateFile(remote, *At(cfile, 20) != 0, (System.IO.FileMode)(*(int*)At(cfile, 24)), (uint)*(int*)At(cfile, 28), (uint)*(int*)At(cfile, 32), (System.IO.FileShare)(*(int*)At(cfile, 36)), (System.IO.FileAccess)(*(int*)At(cfile, 40)), (uint)*(int*)At(cfile, 44), disk);
        int result = (int)disk.TriggerCreateFile(request);
        if (result == 0)
        {
            *(int*)At(cfile, 64) = (int)request.o_ModeCreated;
            if (request.ParamFile != null)
            {
                // The file block is one pointer slot (At(null, 4) gives 4 or 8 bytes). The
                // GCHandle keeps the handler's file object alive while native code holds only the
                // block address. A null ParamFile leaves the field at 48 unchanged.
                TPARAMFILE* file = (TPARAMFILE*)@new((uint)At(null, 4));
                *(void**)file = GCHandle.ToIntPtr(GCHandle.Alloc(request.ParamFile)).ToPointer();
                *(long*)At(cfile, 48) = (long)file;
            }
        }
        DisposeOf(remote);
        DisposeOf(request);
        return result;
    }

    /// <summary>
    /// The last request on a file. After the handler's close, the file block that pCreateFile made
    /// and its GCHandle are freed, and the file parameter is cleared.
    /// </summary>
    internal static int pCloseFile(_PROC_TFLUSHCLOSEFILE* cfile)
    {
        HD disk = GetDisk(*(long*)At(cfile, 32));
        HandlerV1.TParam param = MakeParam((_TPARAM_VDFS*)At(cfile, 24));
        HandlerV1.TRemoteAccess remote = MakeRemote((_T_H_VDFS*)At(cfile, 4));
        HandlerV1.TClose request = new HandlerV1.TClose(remote, param, *At(cfile, 20) != 0);
        int result = (int)disk.TriggerClose(request);
        // MakeParam has already read the file object, so the handler sees it during TriggerClose
        // before the block is freed. The field is cleared so the block no longer points at freed
        // memory.
        TPARAMFILE* file = (TPARAMFILE*)*(long*)At(cfile, 24);
        if (file != null)
        {
            // The GCHandle pointer stored in the block is passed to Deletevoidptr before the block
            // itself is deleted.
            Deletevoidptr(*(void**)file);
            delete(file);
            *(long*)At(cfile, 24) = 0L;
        }
        DisposeOf(remote);
        DisposeOf(param);
        DisposeOf(request);
        return result;
    }

    /// <summary>
    /// Laid out as the write blocks: remote at 4, length 20, count read written back at 24, flag
    /// 28, offset 32, buffer 40, parameters at 48.
    /// </summary>
    internal static int pReadFile(_PROC_TREADFILE* cfile)
    {
        HD disk = GetDisk(*(long*)At(cfile, 56));
        HandlerV1.TParam param = MakeParam((_TPARAM_VDFS*)At(cfile, 48));
        HandlerV1.TRemoteAccess remote = MakeRemote((_T_H_VDFS*)At(cfile, 4));
        HandlerV1.TReadFile request = new HandlerV1.TReadFile(remote, param, (uint)*(int*)At(cfile, 20), *At(cfile, 28) != 0, (ulong)*(long*)At(cfile, 32));
        int result = (int)disk.TriggerReadFile(request);
        // readback runs whatever the handler returned, so the count at 24 is written even on
        // failure.
        readback(cfile, request);
        DisposeOf(remote);
        DisposeOf(param);
        DisposeOf(request);
        return result;
    }

    /// <summary>
    /// The same block as pReadFile; raw reads always pass false for the flag.
    /// </summary>
    internal static int pReadRaw(_PROC_TREADRAW* craw)
    {
        HD disk = GetDisk(*(long*)At(craw, 56));
        HandlerV1.TParam param = MakeParam((_TPARAM_VDFS*)At(craw, 48));
        HandlerV1.TRemoteAccess remote = MakeRemote((_T_H_VDFS*)At(craw, 4));
        HandlerV1.TReadRaw request = new HandlerV1.TReadRaw(remote, param, (uint)*(int*)At(craw, 20), false, (ulong)*(long*)At(craw, 32));
        int result = (int)disk.TriggerReadRaw(request);
        readback(craw, request);
        DisposeOf(remote);
        DisposeOf(param);
        DisposeOf(request);
        return result;
    }

    /// <summary>
    /// Copies the bytes that the handler supplied with SetData, at most the length asked for, to
    /// the buffer at 40 and their count to 24.
    /// </summary>
    private static void readback(void* block, HandlerV1.TReadRaw request)
    {
        uint count;
        // GetPtr returns the data pointer and sets count; a count of 0 makes the memcpy copy
        // nothing.
        void* data = request.GetPtr(&count);
        memcpy(*Slot(block, 40), data, count);
        *(int*)At(block, 24) = (int)count;
    }

    /// <summary>
    /// Remote at 4, serial number 20, object-support flag 24, name buffer 28 and its size in
    /// characters 32, disk 40. Filled only when the handler returns 0.
    /// </summary>
    internal static int pQueryVolumeInformation(_PROC_TVOLUMEINFORMATION* cfile)
    {
        HD disk = GetDisk(*(long*)At(cfile, 40));
        HandlerV1.TRemoteAccess remote = MakeRemote((_T_H_VDFS*)At(cfile, 4));
        HandlerV1.TGetVolumeInformation1 request = new HandlerV1.TGetVolumeInformation1(remote, null);
        int result = (int)disk.TriggerQueryVolumeInfo(request);
        if (result == 0)
        {
            *(int*)At(cfile, 20) = (int)request.SerialNumber;
            *At(cfile, 24) = (byte)(request.SupportObject ? 1 : 0);
            // The volume name goes through copyname into the buffer at 28, within the size at 32.
            copyname(request.Name, cfile);
        }
        DisposeOf(remote);
        DisposeOf(request);
        return result;
    }

    /// <summary>
    /// Remote at 4, file system attributes 20, longest name component 24, file system name buffer
    /// 28 and its size in characters 32, disk 40. Filled only when the handler returns 0.
    /// </summary>
    internal static int pQueryAttributeInformation(_PROC_TATTRIBUTEINFORMATION* cfile)
    {
        HD disk = GetDisk(*(long*)At(cfile, 40));
        HandlerV1.TRemoteAccess remote = MakeRemote((_T_H_VDFS*)At(cfile, 4));
        HandlerV1.TGetVolumeInformation2 request = new HandlerV1.TGetVolumeInformation2(remote, null);
        int result = (int)disk.TriggerQueryVolumeAttribute(request);
        if (result == 0)
        {
            *(int*)At(cfile, 20) = (int)request.FileSystemAttributes;
            *(int*)At(cfile, 24) = (int)request.MaximumComponentLength;
            copyname(request.FileSystemName, cfile);
        }
        DisposeOf(remote);
        DisposeOf(request);
        return result;
    }

    /// <summary>
    /// Copies name into the buffer at 28, cut to the size at 32 less the closing NUL.
    /// </summary>
    private static void copyname(string name, void* block)
    {
        char* buffer = (char*)*Slot(block, 28);
        // Worked: the name "DATA" with a size of 3 copies 'D' and 'A' and writes the NUL at index
        // 2. A null name is treated as empty and yields just the NUL.
        int count = Math.Min((name ?? "").Length, *(int*)At(block, 32) - 1);
        for (int i = 0; i < count; i++)
        {
            buffer[i] = name[i];
        }
        buffer[count] = '\0';
    }

    /// <summary>
    /// Remote at 4 (its full name is the directory), find block written back at 20, parameters at
    /// 24. Each entry that the handler added becomes a _WIN32_FIND_DATAW on a list; the find block
    /// holds the list and a cursor for pFindNextFile, and pFindClose frees both.
    /// </summary>
    internal static int pFindFirstFile(_PROC_TFINDFILE* cfind)
    {
        HD disk = GetDisk(*(long*)At(cfind, 32));
        HandlerV1.TParam param = MakeParam((_TPARAM_VDFS*)At(cfind, 24));
        HandlerV1.TRemoteAccess remote = MakeRemote((_T_H_VDFS*)At(cfind, 4));
        HandlerV1.TGetList1 request = new HandlerV1.TGetList1(remote, param, (char*)*Slot(cfind, 16));
        int result = (int)disk.TriggerQueryListFiles1(request);
        if (result == 0)
        {
            void* list = null;
            // Entries are pushed in their enumeration order, so pFindNextFile returns them in the
            // handler's order.
            foreach (HandlerV1.TPSetList1 entry in request.Entries)
            {
                // Each entry gets its own malloc block, which the list owns until pFindClose frees
                // it.
                _WIN32_FIND_DATAW* data = (_WIN32_FIND_DATAW*)malloc((uint)sizeof(_WIN32_FIND_DATAW));
                entry.completeinterne(data);
                list = Stack_Push(list, data);
            }
            // Slot 0 keeps the list root for freeing, and slot 4 is the cursor that pFindNextFile
            // advances. With no entries, both are null and the first pFindNextFile returns false.
            TFINDFILE* find = (TFINDFILE*)@new((uint)At(null, 8));
            *Slot(find, 0) = list;
            *Slot(find, 4) = list;
            *Slot(cfind, 20) = find;
        }
        DisposeOf(remote);
        DisposeOf(param);
        return result;
    }

    /// <summary>
    /// Copies the entry under the cursor of the find block x and moves on; false past the last.
    /// </summary>
    internal static bool pFindNextFile(_TPARAM_VDFS* param, void* hProcessId, void* x, _WIN32_FIND_DATAW* data)
    {
        // Passing true moves the cursor past the entry it returns.
        void* entry = Stack_Next(Slot(x, 4), true);
        if (entry == null)
        {
            return false;
        }
        // The entry is copied whole into the caller's buffer; the list keeps ownership of its own
        // copy.
        memcpy(data, entry, (uint)sizeof(_WIN32_FIND_DATAW));
        return true;
    }
}
