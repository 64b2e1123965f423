/*
 * Holds the reply to an attribute query: the base keeps the remote-access object and parameter,
 * while Attributes and ReparseTag start at zero and are filled through their setters.
 */
using System.IO;

namespace Garlelio.Disk.FileSystem.HandlerV1
{
	public class TGetAttributeFile : TB
	{
		private FileAttributes in_FileAttributes;
		private uint in_ReparseTag;

		public  TGetAttributeFile(TRemoteAccess out_filename, TParam out_param) : base(out_filename, out_param)
		{
		}

		public FileAttributes Attributes
		{
			get
			{
				return this.in_FileAttributes;
			}
			set
			{
				this.in_FileAttributes = value;
			}
		}

		public uint ReparseTag
		{
			get
			{
				return this.in_ReparseTag;
			}
			set
			{
				this.in_ReparseTag = value;
			}
		}
	}
}
