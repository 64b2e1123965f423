

/*
 * Holds a fuller volume size reply: the same sector and allocation-unit values as TGetVolumeSize1
 * plus a 64-bit FileFullSize value, all zero until set through their setters. Both classes derive
 * from TB directly, so code that accepts one of the two types does not accept the other.
 */
namespace Garlelio.Disk.FileSystem.HandlerV1
{
	public class TGetVolumeSize2 : TB
	{
		private ulong _in_FileFsFullSizeInformation;
		private ulong _in_CallerAvailableAllocationUnits;
		private uint _in_SectorsPerAllocationUnit;
		private ushort _in_BytesPerSector;
		private ulong _in_TotalAllocationUnits;
		private ulong _in_ActualAvailableAllocationUnits;
		
		
		public  TGetVolumeSize2(TRemoteAccess out_filename, TParam out_param) : base(out_filename, out_param)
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

		/// <summary>
		/// Backed by the field named for actual available units, not the caller-available one.
		/// </summary>
		public ulong AvailableAllocationUnits
		{
			get
			{
				return this._in_ActualAvailableAllocationUnits;
			}
			set
			{
				this._in_ActualAvailableAllocationUnits = value;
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

		/// <summary>
		/// Stored and read back as 64 bits, as pQueryFullSizeInformation writes it.
		/// </summary>
		public ulong FileFullSize
		{
			get
			{
				return this._in_FileFsFullSizeInformation;
			}
			set
			{
				this._in_FileFsFullSizeInformation = value;
			}
		}
	}
}
