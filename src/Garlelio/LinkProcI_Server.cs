/*
 * Base class for a server object whose channel LinkProcI opens. The constructor allocates a
 * GCHandle to the object, and its pointer goes to the native open call. Subclasses implement
 * TriggerCommand, which takes an ID, an input size and input and output streams. SetHandle stores
 * the channel handle that comes back. Done closes that channel, and Dispose closes it and then
 * frees the GCHandle.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;

namespace Garlelio
{
    public abstract class LinkProcI_Server : IDisposable
    {
        GCHandle gcHandle;
        IntPtr ptr;
        /// <summary>
        /// Set by the first SetHandle and never cleared, not even by Done.
        /// </summary>
        bool already = false;
        unsafe void* hServer = null;
        LinkProcI_ErrorChild _errorchild;


        internal unsafe void SetHandle(void* h)
        {
            // Only the first handle is kept; any later ones are ignored.
            if (!already)
            {
                hServer = h;
                already = true;
            }
        }
        
        
        
        public abstract int TriggerCommand(int ID, int sizein, Stream vin, Stream vout);
        
        
        
        
        public LinkProcI_Server()
        {
            already = false;

            // The handle keeps this object alive for the GC until Free releases it, even if no
            // managed reference remains.
            gcHandle=GCHandle.Alloc(this);
            ptr=GCHandle.ToIntPtr(gcHandle);
        }

        void Free()
        {
            // The channel is closed before the GCHandle is freed.
            Done();
            // The IsAllocated check makes a second Free skip the release.
            if (gcHandle.IsAllocated)
            {
                gcHandle.Free();
            }
        }

        /// <summary>
        /// Closes the server's channel; later calls do nothing.
        /// </summary>
        public unsafe void Done()
        {
            if (hServer != null)
            {
                Module1.LP_srv_donechannel(hServer);
                // Nulling the handle makes later calls do nothing.
                hServer = null;
            }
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
        internal IntPtr Ptr
        {
            get
            {
                return ptr;
            }
        }




        protected virtual void Dispose(bool disposing)
        {
          if (disposing)
          {
            Free();
          }
      
		}


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

    }
}
