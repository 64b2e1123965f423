/*
 * Collects the options for initializing a FAT volume, packing the boolean switches into one flag
 * word that GetFlags returns alongside the password, label, volume id and sector size.
 */
using System;

namespace Garlelio.FAT
{
	public class FATS_Config_InitFat
	{
		uint flags;
		String password;
		String label;
		uint idVolume;
		uint alignmentsector;
		bool _exception;

		public FATS_Config_InitFat()
		{
			// 0x54 sets bits 2, 4 and 6, so SensitiveCaseFile starts true while Encipher and both
			// protect switches start false; bits 4 and 6 have no property in this class.
			flags = 0x54;
			String ret = "";
			password = ret;
			label = ret;
			idVolume = 0;
			_exception = false;
		}

		public uint GetFlags()
		{
			return flags;
		}
        public String Password
		{

			set {
 				password = value;
			}
            get {
            	return password;
            }
		}
    public uint IDVolume
		{
			set {
 				idVolume = value;
			}
    	get {
            	return idVolume;
            }

		}

    public String Label
		{

    	set {
 				label = value;
			}
    	get {
            	return label;
            }
		}

    public bool Encipher
		{
			set {
				uint n;
				// Each flag setter clears only its own bit and then sets it again if asked,
				// leaving the other bits as they were: starting from 0x54, setting
				// ProtectWriteVDisk to true gives 0x8054.
				n = flags & (~((uint) 0x00000001));
				if (value) n |= 1;
				flags = n;
			}
			get {
            	return (flags & 0x00000001)!=0;
            }



		}

		public bool ProtectReadVDisk
		{
			set {
				uint n;
				n = (uint)(flags & (~(0x00004000)));
				if (value) n |= 0x00004000;
				flags = n;
			}
			get {
				return (flags>>14 & 1) != 0;
			}



		}

		public bool ProtectWriteVDisk
		{

    	set {
				uint n;
				n = (uint)(flags & (~(0x00008000)));
				if (value) n |= 0x00008000;
				flags = n;
			}
			get {
				return (flags>>15 & 1) != 0;
			}
		}

		public bool Exception
		{
			set {
 				_exception = value;
			}
			get {
				return _exception;
			}
		}

		public bool SensitiveCaseFile
		{

			set {
				uint n;
				n = (uint)(flags & (~(0x00000004)));
				if (value) n |= 0x00000004;
				flags = n;
			}
			get {
				return (flags>>2 & 1) != 0;
			}
    }

		public int SizeSector
		{
			set {
				// A negative value wraps to a large unsigned number and reads back unchanged
				// through the int cast; when never set, the value is 0.
				alignmentsector = (uint) value;
			}
			get {
				return (int) alignmentsector;
			}
    }



	}
}
