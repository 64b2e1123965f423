/*
 * Carries one raw write: the constructor fixes the IOMap flag, the seek offset and the data array,
 * and Length starts equal to the requested length so it can later be set to the count actually
 * written. Dispose() only drops this object's reference to the array.
 */
using System;
using Garlelio.Disk;

namespace Garlelio.Disk.FileSystem.HandlerV1
{
	using System.Runtime.InteropServices;

	public class TWriteRaw : TB, IDisposable
	{
		private uint _out_len; 
		private uint _in_nbwritten; 
		private bool _out_isio; 
		private ulong _out_seek; 

		private byte[] buf;

		public TWriteRaw(
			TRemoteAccess out_filename, 
			TParam out_param, 
			uint out_len, 
			[MarshalAs(UnmanagedType.U1)] bool out_isio, 
			ulong out_seek, 
			byte[] out_buf ) : base(out_filename,out_param)
		{
			this._out_len = out_len;
			this._out_isio = out_isio;
			this._out_seek = out_seek;

			// Because of this start value, IsSetted is already true for any nonzero request before
			// Length is set; setting Length to 0 makes it false.
			this._in_nbwritten = out_len;
			this.buf = out_buf;
		}

		
		/// <summary>
		/// After this, data returns null; the array itself is left unchanged.
		/// </summary>
		private void ReleaseBuffer()
		{
			if(this.buf != null)
			{
				this.buf = null;
			}
		}
		
		public uint Length 
		{
			get 
			{
				return this._in_nbwritten;
			}
			set 
			{
				this._in_nbwritten = value;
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

		public bool IsSetted 
		{
			[return: MarshalAs(UnmanagedType.U1)] 
			get 
			{
				return this._in_nbwritten != 0;
			}
		}

		public byte[] data
		{
			get
			{
				return this.buf;
			}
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
