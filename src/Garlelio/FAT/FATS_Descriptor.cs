/*
 * Holds a pair of native handles, HMF for the runtime and hFat for an opened FAT image. Sector
 * access, volume naming, error codes, version and licence calls go through Module1 functions that
 * take both handles. Each call reads the handles through getHMF and getFAT, which throw only when
 * the Exception switch is on and otherwise pass null pointers through. Write, directory and time
 * options are bits of one Flags word, and Configure1 sets the limits. Close drops the image handle
 * and the stream's GCHandle, and Dispose also deletes the native authorization and licence blocks.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Garlelio.FAT;

public partial class FATS_Descriptor : IDisposable
{
	/// <summary>
	/// Native handle of the opened FAT image; Opened treats zero as not open, and Close resets it
	/// to zero while leaving HMF set.
	/// </summary>
	private IntPtr hFat;

	/// <summary>
	/// Native runtime handle, passed as the first argument of every Module1 call and set through
	/// RuntimeFAT.
	/// </summary>
	private IntPtr HMF;

	private GCHandle _streamHandle;

	private bool isstream;

	/// <summary>
	/// When false, the guard helpers return without throwing, so failures surface only as false
	/// results or null handles; i() and the Exception setter turn it on.
	/// </summary>
	private bool _exception;

	private int errorparam;

	/// <summary>
	/// Option bits are 0x10 for Write, 0x40 for Directory and 0x80 for Time; each property setter
	/// keeps all other bits unchanged.
	/// </summary>
	private uint Flags;

	private uint _sizecache;

	private uint IDVOLUME;

	private int _nbrecurpath;

	private int _nbfilebydir;

	private License _lic;

	private long _maxcapacity;

	private long _freecapacity;

	private long _usedcapacity;

	private FATS_LicenseInfo autoris;

	private string _password;

	private unsafe TLICENSE_V4* lv4;

	private unsafe TFATS_AUTHORIZATION* fvi;

	private unsafe TFATS_ALLOWED* fvf;

	private unsafe TFATS_HEADER* keepfats;

	private void ParameterLicenseRequired()
	{
		if (_exception)
		{
			throw new FATS_ExceptionParameter("[Class FATS_Descriptor]Handle license is required ! For obtaining handle please using same method from class Garlelio.License_LMS.");
		}
	}

	private void FatNotOpen()
	{
		if (_exception)
		{
			throw new FATS_ExceptionParameter("[Class FATS_Descriptor]FATS not initialized");
		}
	}

	private void ExceptionHMFNotInitialized()
	{
		if (_exception)
		{
			throw new FATS_ExceptionParameter("HMF variable is not initialized\nPlease using static method 'Garlelio.FAT.FATS_Initializer.Init'");
		}
	}

	private void ExceptionhFatNotInitialized()
	{
		if (_exception)
		{
			throw new FATS_ExceptionParameter("hFat variable is not initialized\nPlease using static method 'Garlelio.FAT.FATS_Descriptor.Open'");
		}
	}

	/// <summary>
	/// Unlike the other guard helpers, this one throws regardless of the Exception switch.
	/// </summary>
	private void ExceptionHMFEqualNull()
	{
		throw new FATS_ExceptionParameter("[Class FATS_Descriptor]HMF should be not null'");
	}

	[return: MarshalAs(UnmanagedType.U1)]
	private unsafe bool CacheVolumeId()
	{
		IDVOLUME = Module1.fFATS_GetIDVolume(getHMF(triggerexceptiononerreur: true), getFAT(triggerexceptiononerreur: true));
		return true;
	}

	/// <summary>
	/// Stores the recursion depth and per-directory file limits as given, without comparing them
	/// with the licence values.
	/// </summary>
	public void Configure1(int limitrecurpath, int limitnbfilebydirectory)
	{
		_nbrecurpath = limitrecurpath;
		_nbfilebydir = limitnbfilebydirectory;
	}

	public unsafe DiskStream GetVirtualDisk()
	{
		return new DiskStream(HMF.ToPointer(), hFat.ToPointer(), this);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public bool Open(Stream DataFat)
	{
		return Open(DataFat, false);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe bool ReadSector(uint sector, byte[] buf, byte number)
	{
		// A sector is 512 bytes (shift by 9), so number 2 gives 1024 bytes; the byte type caps one
		// call at 255 sectors, 130560 bytes, and buf must hold at least size bytes.
		int size = number << 9;
		// The runtime fills a separate native buffer, which is copied into buf and deleted even
		// when the read reports failure.
		byte* buffer = (byte*)Module1.@new((uint)size);
		bool success = Module1.fFATS_ReadSector(getHMF(triggerexceptiononerreur: true), getFAT(triggerexceptiononerreur: true), sector, number, buffer);
		int index = 0;
		// With number 0 the copy is skipped, but the native read is still made.
		if (0 < size)
		{
			do
			{
				buf[index] = buffer[index];
				index++;
			}
			while (index < size);
		}
		Module1.delete(buffer);
		return success;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe bool WriteSector(uint sector, byte[] buf, byte number)
	{
		// Uses the same 512-byte sizing as ReadSector; buf is copied into native memory before the
		// write, so it must hold number * 512 bytes.
		int size = number << 9;
		byte* buffer = (byte*)Module1.@new((uint)size);
		int index = 0;
		if (0 < size)
		{
			do
			{
				buffer[index] = buf[index];
				index++;
			}
			while (index < size);
		}
		bool success = Module1.fFATS_WriteSector(getHMF(triggerexceptiononerreur: true), getFAT(triggerexceptiononerreur: true), sector, number, buffer);
		Module1.delete(buffer);
		return success;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe bool SetVolumeName(string Name)
	{
		bool result = false;
		char* handle = Module1.wcs(Name);
		if (Module1.fFATS_SetVolumeName(getHMF(triggerexceptiononerreur: true), getFAT(triggerexceptiononerreur: true), handle))
		{
			result = true;
		}
		else if (_exception)
		{
			// Failure details are raised only when Exception is on, and the handles are read with
			// the check off so this path cannot throw the not-initialized errors.
			Module1.exception_fat(getHMF(triggerexceptiononerreur: false), getFAT(triggerexceptiononerreur: false), "FATS_Descriptor::SetVolumeName");
		}
		return result;
	}

	/// <summary>
	/// Switches exceptions on; only the Exception setter can switch them off again.
	/// </summary>
	public void i()
	{
		_exception = true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe bool UnLoadLicense([MarshalAs(UnmanagedType.U1)] bool exitappli)
	{
		bool result = false;
		// Null and all-ones (-1) handles both count as no licence loaded, and the call is then
		// skipped with false returned.
		void* value = ((IntPtr)_lic.Handle).ToPointer();
		if (value != null && value != (void*)-1)
		{
			result = Module1.FATS_UnLoadLicenseV4(getHMF(triggerexceptiononerreur: true), value, exitappli);
			// The handle is cleared whatever the result, so a second unload returns false without
			// calling the runtime.
			_lic.Handle = IntPtr.Zero;
		}
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe bool ShowLicense()
	{
		bool result = false;
		void* value = ((IntPtr)_lic.Handle).ToPointer();
		if (value != null && value != (void*)-1)
		{
			result = Module1.FATS_ShowSplash(getHMF(triggerexceptiononerreur: true), value);
			// Showing the splash also clears the licence handle, so a later UnLoadLicense finds
			// nothing to unload.
			_lic.Handle = IntPtr.Zero;
		}
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public bool Opened()
	{
		if (hFat != IntPtr.Zero && HMF != IntPtr.Zero)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Returns the raw runtime pointer; a null handle throws only when triggerexceptiononerreur is
	/// set and Exception is on, and otherwise null goes back to the caller.
	/// </summary>
	public unsafe void* getHMF([MarshalAs(UnmanagedType.U1)] bool triggerexceptiononerreur)
	{
		void* result = HMF.ToPointer();
		if (triggerexceptiononerreur && result == null && _exception)
		{
			ExceptionHMFNotInitialized();
		}
		return result;
	}

	public unsafe void* getFAT([MarshalAs(UnmanagedType.U1)] bool triggerexceptiononerreur)
	{
		void* result = hFat.ToPointer();
		if (triggerexceptiononerreur && result == null && _exception)
		{
			ExceptionhFatNotInitialized();
		}
		return result;
	}

	public FATS_LicenseInfo Authorization()
	{
		return autoris;
	}

	public int Error
	{
		get
		{
			return errorparam;
		}
		set
		{
			errorparam = value;
		}
	}

	/// <summary>
	/// Translates the stored errorparam, last set by UpdateError or the Error setter, into a
	/// Windows error code.
	/// </summary>
	public unsafe uint ErrorWindow => Module1.fFATS_Error2WinError(getHMF(triggerexceptiononerreur: true), (uint)errorparam);

	/// <summary>
	/// All bits above the low 8 form the high part and the low byte forms the low part, so a
	/// version of 0x0203 reads as HiVersion 2 and LoVersion 3.
	/// </summary>
	public unsafe int HiVersion => (int)Module1.fFATS_Version(getHMF(triggerexceptiononerreur: true)) >>> 8;

	public unsafe int LoVersion => (int)(Module1.fFATS_Version(getHMF(triggerexceptiononerreur: true)) & 0xFF);

	public License License
	{
		get
		{
			return _lic;
		}
		set
		{
			_lic = value;
		}
	}

	public bool Exception
	{
		[return: MarshalAs(UnmanagedType.U1)]
		get
		{
			return _exception;
		}
		[param: MarshalAs(UnmanagedType.U1)]
		set
		{
			_exception = value;
		}
	}

	public bool Write
	{
		[return: MarshalAs(UnmanagedType.U1)]
		get
		{
			// Reads bit 4: with Flags 0x90 this is true, and setting it false leaves 0x80.
			return ((Flags >> 4) & 1) != 0;
		}
		[param: MarshalAs(UnmanagedType.U1)]
		set
		{
			uint num = Flags & 0xFFFFFFEFu;
			if (value)
			{
				num |= 0x10;
			}
			Flags = num;
		}
	}

	public bool Time
	{
		[return: MarshalAs(UnmanagedType.U1)]
		get
		{
			return ((Flags >> 7) & 1) != 0;
		}
		[param: MarshalAs(UnmanagedType.U1)]
		set
		{
			uint num = Flags & 0xFFFFFF7Fu;
			if (value)
			{
				num |= 0x80;
			}
			Flags = num;
		}
	}

	public bool Directory
	{
		[return: MarshalAs(UnmanagedType.U1)]
		get
		{
			return ((Flags >> 6) & 1) != 0;
		}
		[param: MarshalAs(UnmanagedType.U1)]
		set
		{
			uint num = Flags & 0xFFFFFFBFu;
			if (value)
			{
				num |= 0x40;
			}
			Flags = num;
		}
	}

	public int SizeMbCache
	{
		get
		{
			return (int)_sizecache;
		}
		set
		{
			_sizecache = (uint)value;
		}
	}

	public uint IDVolume => IDVOLUME;

	public long CapacityBytes => _maxcapacity;

	public long UsedBytes => _usedcapacity;

	public long FreeBytes => _freecapacity;

	public unsafe bool LicenseRequired
	{
		[return: MarshalAs(UnmanagedType.U1)]
		get
		{
			// Passes HMF without the not-initialized check, so this property never raises that
			// error.
			return Module1.FATS_LicenseIsRequired(getHMF(triggerexceptiononerreur: false));
		}
	}

	public IntPtr RuntimeFAT
	{
		get
		{
			return HMF;
		}
		set
		{
			HMF = value;
		}
	}

	public IntPtr HandleFAT
	{
		get
		{
			return hFat;
		}
		set
		{
			hFat = value;
		}
	}

	public string Password
	{
		get
		{
			return _password;
		}
		set
		{
			_password = value;
		}
	}

	public unsafe void Close()
	{
		Module1.fFATS_Close(HMF.ToPointer(), hFat.ToPointer());
		// The GCHandle is freed only for an image opened from a stream, and only once: a closed
		// image is no longer open, so a later Close or Dispose does nothing more.
		if (isstream)
		{
			_streamHandle.Free();
		}
		// Only hFat is cleared, so Opened reports false afterwards while HMF stays set for
		// runtime-only calls such as the version properties.
		hFat = IntPtr.Zero;
		isstream = false;
	}

	public unsafe void UpdateError()
	{
		// Refreshes errorparam from the runtime's last error for the open image; Error and
		// ErrorWindow read this cached value.
		errorparam = (int)Module1.fFATS_GetLastError(getHMF(triggerexceptiononerreur: true), getFAT(triggerexceptiononerreur: true));
	}

	private unsafe void Release()
	{
		// Close runs before the native blocks are deleted, and each pointer is nulled so a second
		// Release skips its delete.
		Close();
		if (fvi != null)
		{
			Module1.delete(fvi);
			fvi = null;
		}
		if (lv4 != null)
		{
			Module1.delete(lv4);
			lv4 = null;
		}
	}

	/// <summary>
	/// Only the disposing path releases native resources; a false argument does nothing here.
	/// </summary>
	protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	{
		if (disposing)
		{
			Release();
		}
	}

	public void Dispose()
	{
		Dispose(disposing: true);
		GC.SuppressFinalize(this);
	}
}
