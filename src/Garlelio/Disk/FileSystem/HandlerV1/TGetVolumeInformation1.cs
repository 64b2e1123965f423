

/*
 * Holds a volume identity reply: a serial number, a name and a SupportObject flag, each filled
 * through a setter after construction and left at 0, null and false until then.
 */
namespace Garlelio.Disk.FileSystem.HandlerV1
{
	public class TGetVolumeInformation1 : TB
	{
		private uint _serialnumber;
		private string _name;
		private bool _SupportObject;

		public  TGetVolumeInformation1(TRemoteAccess out_filename, TParam out_param) : base(out_filename, out_param)
		{
		}

		public uint SerialNumber
		{
			get
			{
				return this._serialnumber;
			}
			set
			{
				this._serialnumber = value;
			}
		}

		
		public bool SupportObject
		{
			// Both accessors marshal the flag as a single byte, like the other one-byte bool
			// members in this namespace.
			[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
			get
			{
				return this._SupportObject;
			}
			[param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
			set
			{
				this._SupportObject = value;
			}
		}

		public string Name
		{
			get
			{
				return this._name;
			}
			set
			{
				this._name = value;
			}
		}
	}
}
