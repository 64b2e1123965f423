
namespace Garlelio.Disk.FileSystem.HandlerV1
{
	/// <summary>
	/// Volume size result. Total and available counts are in allocation units, and each unit is
	/// SectorsPerAllocationUnit times BytesPerSector bytes; for example, 8 × 512 = 4096.
	/// </summary>
	public class TGetVolumeSize1 : TB
	{
		private ushort _in_BytesPerSector;
		private ulong _in_TotalAllocationUnits;
		private uint _in_SectorsPerAllocationUnit;
		private ulong _in_AvailableAllocationUnits;
		
		public  TGetVolumeSize1(TRemoteAccess out_filename, TParam out_param) : base(out_filename, out_param)
		{
		}
		
		public ushort BytesPerSector
		{
			get
			{
				ushort varresult = this._in_BytesPerSector;
				return varresult;
			}
			set
			{
				this._in_BytesPerSector = value;
			}
		}

		public ulong TotalAllocationUnits
		{
			get
			{
				ulong varresult = this._in_TotalAllocationUnits;
				return varresult;
			}
			set
			{
				this._in_TotalAllocationUnits = value;
			}
		}

		public ulong AvailableAllocationUnits
		{
			get
			{
				ulong varresult = this._in_AvailableAllocationUnits;
				return varresult;
			}
			set
			{
				this._in_AvailableAllocationUnits = value;
			}
		}

		public uint SectorsPerAllocationUnit
		{
			get
			{
				uint varresult = this._in_SectorsPerAllocationUnit;
				return varresult;
			}
			set
			{
				this._in_SectorsPerAllocationUnit = value;
			}
		}


	}
}
