using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Garlelio.FAT;

public partial class FATS_Descriptor
{
	/// <summary>
	/// Takes the runtime handle that FATS_Initializer.Init returns. A zero handle always throws;
	/// exceptions start on and Error at 0.
	/// </summary>
	private void Initialize(IntPtr _HMF)
	{
		if (_HMF == IntPtr.Zero)
		{
			ExceptionHMFEqualNull();
		}
		HMF = _HMF;
		_exception = true;
		errorparam = 0;
	}

	public FATS_Descriptor(IntPtr _HMF, License License)
	{
		Initialize(_HMF);
		_lic = License;
	}

	public FATS_Descriptor(IntPtr _HMF)
	{
		Initialize(_HMF);
	}

	/// <summary>
	/// Opens the FAT volume held in the stream, which stays in use until Close. The runtime reaches
	/// it through Module1's stream callbacks. On failure Error holds the runtime's code, and a
	/// FATS_Exception is thrown when Exception is on; otherwise false comes back.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe bool Open(Stream DataFat, [MarshalAs(UnmanagedType.U1)] bool encipher)
	{
		TFATS_HEADER header = default(TFATS_HEADER);
		int error = 0;
		char* password = Module1.wcs(_password ?? "");
		_streamHandle = GCHandle.Alloc(DataFat);
		header.param = GCHandle.ToIntPtr(_streamHandle).ToPointer();
		header.ProcRead = (delegate*<void*, _ULARGE_INTEGER*, uint, void*, uint*, bool>)&Module1.ProcRead;
		header.ProcWrite = (delegate*<void*, _ULARGE_INTEGER*, uint, void*, uint*, bool>)&Module1.ProcWrite;
		header.ProcGetSize = (delegate*<void*, _ULARGE_INTEGER*, uint*, bool>)&Module1.ProcGetSize;
		header.ProcReadSector = (delegate*<void*, uint, uint, void*, int*, bool>)&Module1.ProcReadSector;
		header.ProcWriteSector = (delegate*<void*, uint, uint, void*, int*, bool>)&Module1.ProcWriteSector;
		header.ProcGetNumberSector = (delegate*<void*, uint*, bool>)&Module1.ProcGetNumberSector;
		header.GetTime = (delegate*<void*, _SYSTEMTIME*, bool>)&Module1.GetTime;
		header.Flags = Flags;
		header.SizeMbCache = _sizecache;
		header.Encipher = (byte)(encipher ? 1 : 0);
		header.Password = password;
		void* fat = Module1.fFATS_Open(getHMF(triggerexceptiononerreur: true), &header, &error);
		Module1.freecsw(password);
		if (fat == null)
		{
			_streamHandle.Free();
			errorparam = error;
			if (_exception)
			{
				Module1.exception_fat(getHMF(triggerexceptiononerreur: false), (uint)error, "FATS_Descriptor::Open");
			}
			return false;
		}
		hFat = (IntPtr)fat;
		isstream = true;
		CacheVolumeId();
		long max, free, used;
		if (Module1.fFATS_GetSpaceDisk(HMF.ToPointer(), fat, &max, &free, &used, true))
		{
			_maxcapacity = max;
			_freecapacity = free;
			_usedcapacity = used;
		}
		return true;
	}
}
