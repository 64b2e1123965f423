
/*
 * Holds a file-system description reply: an attribute value, the maximum name-component length and
 * the file-system name, filled through setters after construction; the numbers start at zero and
 * the name at null.
 */
namespace Garlelio.Disk.FileSystem.HandlerV1
{
	public class TGetVolumeInformation2 : TB
	{
		/// <summary>
		/// Kept as a raw uint; no bit in it is checked or decoded here.
		/// </summary>
		private uint _in_FileSystemAttributes;
		private uint _in_MaximumComponentLength;
		private string _in_FileSystemName;

		public  TGetVolumeInformation2(TRemoteAccess out_filename, TParam out_param) : base(out_filename, out_param)
		{
		}

		public uint FileSystemAttributes
		{
			get
			{
				return this._in_FileSystemAttributes;
			}
			set
			{
				this._in_FileSystemAttributes = value;
			}
		}

		public uint MaximumComponentLength
		{
			get
			{
				return this._in_MaximumComponentLength;
			}
			set
			{
				this._in_MaximumComponentLength = value;
			}
		}

		public string FileSystemName
		{
			get
			{
				return this._in_FileSystemName;
			}
			set
			{
				this._in_FileSystemName = value;
			}
		}
	}
}
