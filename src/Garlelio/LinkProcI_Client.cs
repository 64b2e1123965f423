/*
 * Wraps a native client handle for a stream link. The constructor pins the object with a GCHandle
 * and exposes its IntPtr internally, SetHandle stores the native handle once, and Link passes the
 * input and output streams with a receive size limit to Comm. Dispose frees the GCHandle and then
 * calls Done, which closes the native channel and clears the handle.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
        
namespace Garlelio
{
  public partial class LinkProcI_Client : IDisposable
  {
    private bool already;
    private unsafe void * hClient;
    private GCHandle gcHandle;
    private IntPtr ptr;
    private LinkProcI_ErrorChild _errorchild;
    private int _error;
    private bool exception;

    internal unsafe void SetHandle(void * h, bool _exception)
    {
        // Only the first call takes effect; later calls keep the original handle and exception
        // flag.
        if (!already) {
            hClient = h;
            already = true;
            exception = _exception;
        }
    }   

    public virtual void Progress(LinkProcI_ModeProgress mode, int permile)
    {
    }

    public LinkProcI_Client()
    {
        // Keeps this object reachable while its IntPtr is handed out; the handle is freed only
        // through Dispose.
        gcHandle = GCHandle.Alloc(this);
        ptr = GCHandle.ToIntPtr(gcHandle);
        already = false;
    }

    private void Release()
    {
        if (gcHandle.IsAllocated) {
         gcHandle.Free();
        }
       Done();
    }
        
    public bool AlreadyInited
    {
        get
        {
            return already;
        }
    }

    public LinkProcI_ErrorChild LastErrorChild
    {
        get
        {
            return _errorchild;
        }
    }

    public unsafe void Done()
    {
        // Clearing hClient after the call makes Done safe to repeat without a second
        // LP_cli_donechannel call.
        if (hClient != null) {
         Module1.LP_cli_donechannel(hClient);
         hClient = null;
        }
    }

    internal IntPtr Ptr
    {
        get
        {
            return ptr;
        }
    }

    public int Link(Stream _in, Stream _out, int maxsizercv)
    {
        return Comm(_in, _out, maxsizercv);
    }

    public int GetWindowsError
    {
        get
        { 
         return _error;
        }
        set
        {
         _error = value;
        }
    }

    protected virtual void Dispose(bool disposing)
    {
        if (disposing) {
         Release();
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
  }
}
