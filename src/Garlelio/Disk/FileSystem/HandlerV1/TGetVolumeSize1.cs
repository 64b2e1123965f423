
/*
 * Holds a volume size reply: sector size, sectors per allocation unit, and total and available
 * allocation-unit counts, all zero until set through their setters. The class does no arithmetic
 * on them, so any byte totals are computed by the code that reads them.
 */
namespace Garlelio.Disk.FileSystem.HandlerV1
{
	public class TGetVolumeSize1 : TB
	{
		/// <summary>
		/// Only 16 bits wide, unlike the 32- and 64-bit counts beside it.
		/// </summary>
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
				return this._in_BytesPerSector;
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
				return this._in_TotalAllocationUnits;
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
				return this._in_AvailableAllocationUnits;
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
				return this._in_SectorsPerAllocationUnit;
			}
			set
			{
				this._in_SectorsPerAllocationUnit = value;
			}
		}


	}
}
