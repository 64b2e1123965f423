/*
 * Carries one raw read: the constructor fixes the requested length, the IOMap flag and the seek
 * offset, and starts with no data. SetData copies bytes into a native buffer allocated through
 * Module1 and records how many were stored. GetPtr then returns that buffer and reports the
 * smaller of the stored count and Length. The buffer belongs to this object and is freed by the
 * next SetData or by Dispose(), so a pointer from GetPtr must not be used after either.
 */
using System;
using Garlelio.Disk;
using System.Runtime.InteropServices;

namespace Garlelio.Disk.FileSystem.HandlerV1
{
    public class TReadRaw : TB, IDisposable
    {
        private uint _out_len;
        private uint _in_nbread;
        private bool _out_isio;
        private ulong _out_seek;
        /// <summary>
        /// Null until SetData runs and again after ReleaseBuffer; GetPtr returns it as is, so
        /// before SetData the pointer it returns is null.
        /// </summary>
        private unsafe byte* _out_buffer;

        public unsafe TReadRaw(
            TRemoteAccess out_filename,
            TParam out_param,
            uint out_len,
            [MarshalAs(UnmanagedType.U1)]bool out_isio,
            ulong out_seek) : base(out_filename, out_param)
        {
            this._out_len = out_len;
            this._out_isio = out_isio;
            this._out_seek = out_seek;

            this._in_nbread = 0;
            this._out_buffer = null;
        }

        /// <summary>
        /// Clearing the field after freeing keeps a repeated Dispose() from freeing the same block
        /// twice.
        /// </summary>
        private unsafe void ReleaseBuffer()
        {
            if (this._out_buffer != null)
            {
                Module1.delete((void*)_out_buffer);
                this._out_buffer = null;
            }
        }

        public uint Length
        {
            get
            {
                return this._out_len;
            }
            set
            {
                this._out_len = value;
            }
        }

        public bool IOMap
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this._out_isio;
            }
        }


        public ulong Seek
        {
            get
            {
                return this._out_seek;
            }
        }

        /// <summary>
        /// Reads the stored count, so SetData with size 0 still leaves this false.
        /// </summary>
        public bool IsSetted
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this._in_nbread != 0;
            }
        }

        /// <summary>
        /// buf must hold at least size elements; a shorter array throws IndexOutOfRangeException
        /// partway through the copy.
        /// </summary>
        public unsafe void SetData(byte[] buf, uint size)
        {
            if (this._out_buffer != null)
            {
                Module1.delete((void*)_out_buffer);
            }

            this._out_buffer = (byte*)Module1.@new(size);
            this._in_nbread = size;

            for (int i = 0; i < size; ++i)
            {
                *(_out_buffer + i) = buf[i];
            }
        }

        /// <summary>
        /// Example: after SetData with 4096 bytes and Length 1024, *ret becomes 1024; with 512
        /// bytes stored it becomes 512. ret must point to writable memory.
        /// </summary>
        public unsafe void* GetPtr(uint* ret)
        {
            if (this._in_nbread < this._out_len)
            {
                *ret = this._in_nbread;
            }
            else
            {
                *ret = this._out_len;
            }
            return this._out_buffer;

        }


        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.ReleaseBuffer();
            }
            else
            {
                // Nothing to release: the base finalizer does nothing and may not be called here.
            }
        }

        public new void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

    }
}
