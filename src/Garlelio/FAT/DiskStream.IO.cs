using System;

namespace Garlelio.FAT
{
	public partial class DiskStream
	{
		/// <summary>
		/// Size of the volume in bytes, as the runtime reports it.
		/// </summary>
		unsafe public override long Length
		{
			get {
				_ULARGE_INTEGER size;
				size.QuadPart = 0;
				if (!valid()) errorClosed("DiskStream is closed");
				else if (!Module1.fFATS_GetMaxSize(HMF,hFat,&size)) error("DiskStream::Length ");
				return (long) size.QuadPart;
			}
		}

		/// <summary>
		/// Reads at the position and moves past what was read; reading stops at the end of the
		/// volume and returns 0 there.
		/// </summary>
		unsafe public override int Read(byte[] buffer,int offset,int count)
		{
			long len;
			if (!valid())
			{
				errorClosed("DiskStream is closed");
				return 0;
			}
			len = Length;
			if (position >= len || count <= 0) return 0;
			if (count > len-position) count = (int)(len-position);
			fixed (byte *b = &buffer[offset])
			{
				if (!Module1.fFATS_ReadAddr(HMF,hFat,(ulong)position,(uint)count,b))
				{
					error("DiskStream::Read ");
					return 0;
				}
			}
			position += count;
			return count;
		}

		unsafe public override void Write(byte[] buffer,int offset,int count)
		{
			if (!valid())
			{
				errorClosed("DiskStream is closed");
				return;
			}
			if (count <= 0) return;
			fixed (byte *b = &buffer[offset])
			{
				if (!Module1.fFATS_WriteAddr(HMF,hFat,(ulong)position,(uint)count,b))
				{
					error("DiskStream::Write ");
					return;
				}
			}
			position += count;
		}
	}
}
