
/*
 * Holds the reply to a size query as two 64-bit values, Size and AllocationSize, which start at
 * zero and are filled through their setters; the constructor only forwards its arguments to the
 * base.
 */
namespace Garlelio.Disk.FileSystem.HandlerV1
{
	public class TGetFileSize : TB
	{
		private ulong in_StreamSize;
		private ulong in_StreamAllocationSize;

		public  TGetFileSize(TRemoteAccess out_filename, TParam out_param) : base(out_filename, out_param)
		{
		}

		public ulong Size
		{
			get
			{
				return this.in_StreamSize;
			}
			set
			{
				this.in_StreamSize = value;
			}
		}

		public ulong AllocationSize
		{
			get
			{
				return this.in_StreamAllocationSize;
			}
			set
			{
				this.in_StreamAllocationSize = value;
			}
		}
	}
}
