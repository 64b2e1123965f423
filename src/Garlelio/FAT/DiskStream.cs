/*
 * Wraps two native handles and a descriptor object as a seekable Stream whose position is tracked
 * in managed code. The stream is valid while the FAT handle is not the -1 sentinel and the other
 * handle is non-null. Close sets that sentinel, so afterwards Valid is false and Position
 * assignments are ignored. Native failures go through error, which records the code on the
 * descriptor and throws only when the descriptor asks for exceptions.
 */
using System;
using System.IO;

namespace Garlelio.FAT
{
	public partial class DiskStream : Stream
	{
		#region Attributes

		long position;

		unsafe void *HMF;
		unsafe void *hFat;
		object _descriptor;

		/// <summary>
		/// Both checks must pass: a -1 FAT handle (set by Close) or a null HMF makes the stream
		/// invalid.
		/// </summary>
		unsafe bool valid() 
		{
			bool ret = false;
			if (hFat != (void *)(-1))
			if (HMF != null) ret = true;
			return ret;
		}

		#endregion

		#region Constructor - Destructor

		internal unsafe DiskStream(void *_HMF,void *_hFat,object descriptor)
		{
			bool isok = false;
			try
			{
				hFat = _hFat;
				HMF = _HMF;
				_descriptor = descriptor;
				isok = true;
			}
			finally
			{
				if (!isok) base.Dispose(true);
			}
		}

		#endregion
		
		#region Error stuff
		
		internal unsafe void error(String err)
		{
			uint code;
			uint win;
			// The code is stored on the descriptor even when no exception follows, so callers with
			// exceptions off can still read it there; when an exception is thrown, a code of 255
			// appears as FF in its message.
			code = Module1.fFATS_GetLastError(HMF,hFat);
			((FATS_Descriptor)_descriptor).Error = (int) code;
			if (Exception)
			{
				win = Module1.fFATS_Error2WinError(HMF,code);
				throw new IOException(err+"with errorparam : '"+String.Format("{0:X}",code)+"' errorwindows : '"+win+"' : '"+Module1.GetError(win)+"'");
			}
		}

		internal void errorClosed(String err)
		{
			if (Exception) throw new NotImplementedException(err);
		}
		#endregion

		void release()
		{
			Close();
		}

		#region Properties
		public bool Valid
		{
			get {
				return valid();
			}
		}
		public bool Exception
		{
			get { 
				object descriptor;
				bool ret = false;
				descriptor = this._descriptor;
				// Without a descriptor, Exception is false, so errors are only recorded and never
				// thrown.
				if (descriptor!=null)
					ret = ((FATS_Descriptor)descriptor).Exception;
				return ret;

			}
		}

		#endregion

		#region Stream Override

		public override bool CanRead
		{
			get {
				return true;
			}
		}

		public override bool CanSeek
		{
			get {
				return true;
			}
		}

		public override bool CanWrite
		{
			get {
				return true;
			}
		}



		public override long Position
		{
			get {
				return position;
			}
			set {
				if (valid()) position = value;
			}
		}
		public override void Flush()
		{
		}
		/// <summary>
		/// From End the offset is added to the length: length 1000 and pos -10 gives 990. The
		/// result is not range-checked.
		/// </summary>
		public override long Seek(long pos,SeekOrigin m)
		{
			long ret;
			long len;

			ret = 0;
			len = Length;
			
			if (m==SeekOrigin.Begin)
			{
				ret = pos;
			}
			if (m==SeekOrigin.Current)
			{
				ret = Position+pos;
			}
			if (m==SeekOrigin.End)
			{
				ret = len+pos;
			}
			position = ret;
			return ret;
		}
		public override void SetLength(long NewLength)
		{
			// The volume keeps the size of its image, so another length is refused.
			if (NewLength != Length) throw new NotSupportedException("DiskStream::SetLength");
		}
		unsafe public override void Close()
		{
			if (valid())
			{
				hFat = (void *)(-1);
			}
		}
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The base Dispose runs in the finally block so it still happens if Close throws.
				try
				{
					release();
				}
				finally
				{
					base.Dispose(true);
				}
			}
			else
			{
				base.Dispose(false);
			}
		}
		#endregion
	}
}
