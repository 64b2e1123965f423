/*
 * Wraps a native virtual-disk driver for managed code. An HD object collects mount options:
 * timeouts, a thread count, a bit set of feature flags, a tag and a licence. Mount packs these
 * into a native block together with a GCHandle to the object, and keeps the disk handle that comes
 * back. The virtual Trigger methods are overridable hooks for file and volume requests, and the
 * base versions only return fixed defaults. UnMount, or Dispose through ReleaseNative, gives back
 * the disk handle and the GCHandle. Failures are kept in LastErrorParam and LastErrorWindows, and
 * are raised as VDFS_Exception when Exception is true.
 */
using System;
using System.Runtime.InteropServices;

namespace Garlelio.Disk.FileSystem
{
	public class HD : IDisposable
	{
		/// <summary>
		/// Allocated by Mount, and its pointer value is written into the first 8 bytes of the block
		/// passed to VDFS_MountFileDisk. It keeps this object alive while mounted and is freed by
		/// UnMount or by a failed Mount.
		/// </summary>
		private GCHandle selfHandle;

		private License _lic;

		/// <summary>
		/// Bit set of mount options, with each bool property below owning one bit. The whole value
		/// is copied into the options only inside Mount, so a change takes effect at the next
		/// Mount.
		/// </summary>
		private uint Flags;
		private int timeoutcommand;
		private int timeoutdisk;
		private bool _exception;
		private string tag;
		private string volume;
		private string dosname;
		private string drivername;
		private uint flagsmounted;
		private ushort id;
		private uint lasterrorparam;
		private uint lasterrorwindows;
		private uint _numberthread;

		private unsafe TLICENSE_V4 * lv4;
		private unsafe TVDRS_LICENSE_GLOBAL * lfi;

		/// <summary>
		/// Native disk handle. IsMounted treats both -1 (set by the constructor, by UnMount and by
		/// a failed Mount) and zero as not mounted.
		/// </summary>
		private unsafe void * hDisk;
		public uint Error_BUG_VPB;

		/// <summary>
		/// True only when every bit of mask is set in v, not just some, and a mask of 0 always
		/// gives true. For example, v=6 with mask=2 gives true, while mask=3 gives false.
		/// </summary>
		private static bool flagon(uint v, uint mask)
		{
			bool result;
			if ((v & mask) == mask)
			{
				result = true;
			}
			else
			{
				result = false;
			}
			return result;
		}

		public unsafe HD()
		{
			Error_BUG_VPB = 1;
			Flags = 8588287;
			timeoutcommand = 4;
			_numberthread = 5;
			timeoutdisk = 30;
			tag = "Default";
			_exception = true;
			lv4 = default(TLICENSE_V4*);
			lfi = default(TVDRS_LICENSE_GLOBAL*);
			lasterrorparam = 0;
			lasterrorwindows = 0;
			hDisk = (void *) unchecked((int) 0xFFFFFFFF);
		}

		private unsafe void ReleaseNative()
		{
			// A mounted disk is unmounted before the native license buffers are released, so a
			// second Dispose does not throw. Each buffer is deleted only when its pointer is non-null.
			if (IsMounted())
			{
				UnMount();
			}
			if (lfi != default(TVDRS_LICENSE_GLOBAL*))
			{
				Module1.delete((void *) lfi);
			}
			if (lv4 != default(TLICENSE_V4*))
			{
				Module1.delete((void *) lv4);
			}
		}

		/// <summary>
		/// Default hooks: most return 1, TriggerEject and TriggerException return 0, TriggerLock
		/// and TriggerUnLock return true, and TriggerReportError returns false. A subclass
		/// overrides the ones it needs.
		/// </summary>
		public virtual uint TriggerCreateFile(HandlerV1.TCreateFile h)
		{
			return 1;
		}

		public virtual uint TriggerCleanup(HandlerV1.TClose h)
		{
			return 1;
		}

		public virtual uint TriggerEject()
		{
			return 0;
		}

		public virtual void TriggerDisconnect()
		{
		}

		public virtual uint TriggerException(HandlerV1.TException1 h)
		{
			return 0;
		}

		public virtual uint TriggerFlush(HandlerV1.TClose h)
		{
			return 1;
		}

		public virtual uint TriggerClose(HandlerV1.TClose h)
		{
			return 1;
		}

		public virtual uint TriggerCreateDirectory(HandlerV1.TCreateDirectory h)
		{
			return 1;
		}

		public virtual uint TriggerReadRaw(HandlerV1.TReadRaw h)
		{
			return 1;
		}

		public virtual uint TriggerWriteRaw(HandlerV1.TWriteRaw h)
		{
			return 1;
		}

		public virtual uint TriggerReadFile(HandlerV1.TReadFile h)
		{
			return 1;
		}

		public virtual uint TriggerWriteFile(HandlerV1.TWriteFile h)
		{
			return 1;
		}

		public virtual uint TriggerQueryFileInfo(HandlerV1.TGetInformation h)
		{
			return 1;
		}

		public virtual uint TriggerQueryVolumeInfo(HandlerV1.TGetVolumeInformation1 h)
		{
			return 1;
		}

		public virtual uint TriggerQueryVolumeSize1(HandlerV1.TGetVolumeSize1 h)
		{
			return 1;
		}

		public virtual uint TriggerQueryVolumeSize2(HandlerV1.TGetVolumeSize2 h)
		{
			return 1;
		}

		public virtual uint TriggerQueryVolumeAttribute(HandlerV1.TGetVolumeInformation2 h)
		{
			return 1;
		}

		public virtual uint TriggerQueryAttributesFile(HandlerV1.TGetAttributeFile h)
		{
			return 1;
		}

		public virtual uint TriggerQuerySizeFile(HandlerV1.TGetFileSize h)
		{
			return 1;
		}

		public virtual uint TriggerQueryListFiles1(HandlerV1.TGetList1 h)
		{
			return 1;
		}

		public virtual uint TriggerIoctl(HandlerV1.TIoCtl h)
		{
			// Unlike the other defaults, this one changes the request by setting
			// InternalIoctlExecute; an override that skips the base call does not set it.
			h.InternalIoctlExecute = true;
			return 1;
		}

		public virtual uint TriggerSetInformationFile(HandlerV1.TSetInformation h)
		{
			return 1;
		}

		public virtual uint TriggerSetSizeFile(HandlerV1.TSetSize h)
		{
			return 1;
		}

		public virtual uint TriggerSetEndOfFile(HandlerV1.TSetSize h)
		{
			return 1;
		}

		public virtual uint TriggerMoveFile(HandlerV1.TRename h)
		{
			return 1;
		}

		public virtual uint TriggerSetShortFile(HandlerV1.TShortname h)
		{
			return 1;
		}

		public virtual uint TriggerSetEA(HandlerV1.TSetSize h)
		{
			return 1;
		}

		public virtual uint TriggerIsDeleable(HandlerV1.TIsFileDeletable h)
		{
			return 1;
		}

		public virtual uint TriggerSetVolumeName(HandlerV1.TSetVolumeInformation1 h)
		{
			return 1;
		}

		public virtual bool TriggerLock()
		{
			return true;
		}

		public virtual bool TriggerUnLock()
		{
			return true;
		}

		public virtual bool TriggerReportError(uint error, string str)
		{
			return false;
		}

		public static bool IsAccessWrite(uint dwDesiredAccess)
		{
			bool ret;
			// Write access is reported when any one of four access masks is fully present in
			// dwDesiredAccess. For example, 2 alone gives true, while 1 alone gives false.
			if (flagon(dwDesiredAccess, 1073741824) || flagon(dwDesiredAccess, 262144) || flagon(dwDesiredAccess, 524288) || flagon(dwDesiredAccess, 2))
			{
				ret = true;
			}
			else
			{
				ret = false;
			}
			return ret;
		}

		public void InvokeException(string exception, uint errorparam, uint errorwin)
		{
			// Builds one message and hands it to the single-argument overload, e.g. "Disk VDFS not
			// mounted errorparam:5 errorwindows:2".
			InvokeException(exception + " errorparam:" + errorparam.ToString() + " errorwindows:" + errorwin.ToString());
		}

		public void InvokeException(string exception)
		{
			// With Exception set to false, the error is dropped here, and callers must rely on the
			// false result of Mount or UnMount instead.
			if (_exception)
			{
				throw new VDFS_Exception(exception);
			}
		}

		public unsafe bool IsMounted()
		{
			bool mounted = false;
			if ((IntPtr) hDisk != new IntPtr(-1) && (IntPtr) hDisk != IntPtr.Zero)
			{
				mounted = true;
			}
			return mounted;
		}

		/// <summary>
		/// Mounts this disk with the driver under the DOS name asked for (such as "X:"), with its
		/// options and licence; the driver then sends it the file requests. On failure,
		/// LastErrorParam and LastErrorWindows tell why and InvokeException reports it.
		/// </summary>
		public unsafe bool Mount(string name)
		{
			// Builds a zeroed block of the size Module1.At(null, 56) gives. The first 8 bytes hold
			// the GCHandle pointer for this object, and the options structure starts at offset 8.
			uint size = (uint) Module1.At(null, 56);
			void * v = Module1.memset(Module1.@new(size), 0, size);
			TIN_VDFS * options = (TIN_VDFS *) Module1.At(v, 8);
			// Stays allocated for the whole time the disk is mounted; UnMount frees it.
			selfHandle = GCHandle.Alloc(this);
			*(long *) v = (long) GCHandle.ToIntPtr(selfHandle);
			*(int *) Module1.At(options, 0) = timeoutcommand;
			*(int *) Module1.At(options, 4) = timeoutdisk;
			*(int *) Module1.At(options, 8) = (int) _numberthread;
			*(int *) Module1.At(options, 12) = (int) Flags;
			*Module1.Slot(options, 16) = Module1.wcs(name);
			*Module1.Slot(options, 20) = Module1.wcs(tag);
			*Module1.Slot(options, 24) = (void *) _lic.Handle;
			uint errorparam = 0;
			hDisk = Module1.VDFS_MountFileDisk((_TVDFS *) v, &errorparam);
			// The wide-string copies of name and tag made by Module1.wcs are freed right after the
			// driver call, whether or not the mount worked.
			Module1.freecsw((char *) *Module1.Slot(options, 16));
			Module1.freecsw((char *) *Module1.Slot(options, 20));
			bool ret = IsMounted();
			if (ret)
			{
				// Results are read back from the same block at offsets 36 to 52 and copied into
				// managed strings, because the block is deleted just below.
				id = *(ushort *) Module1.At(v, 36);
				flagsmounted = (uint) *(int *) Module1.At(v, 40);
				drivername = new string((char *) *Module1.Slot(v, 44));
				volume = new string((char *) *Module1.Slot(v, 48));
				dosname = new string((char *) *Module1.Slot(v, 52));
			}
			else
			{
				// On failure the handle is forced back to -1 and the GCHandle freed, so a later
				// Mount starts fresh. The driver's error parameter and the Windows last error are
				// saved before InvokeException can throw.
				hDisk = (void *) unchecked((int) 0xFFFFFFFF);
				selfHandle.Free();
				lasterrorparam = errorparam;
				lasterrorwindows = Module1.GetLastError();
			}
			// The block is deleted on both paths after its results were copied. Any exception is
			// thrown only afterwards, so the block is not leaked.
			Module1.delete(v);
			if (!ret)
			{
				InvokeException("Disk VDFS not mounted", lasterrorparam, lasterrorwindows);
			}
			return ret;
		}

		public unsafe bool UnMount()
		{
			bool ret = default(bool);
			// When mounted, the handle is reset and the GCHandle freed whatever
			// VDFS_UnMountFileDisk returns. Otherwise the result is false and InvokeException
			// reports it.
			if (IsMounted())
			{
				ret = Module1.VDFS_UnMountFileDisk((void *) hDisk);
				hDisk = (void *) unchecked((int) 0xFFFFFFFF);
				selfHandle.Free();
			}
			else
			{
				InvokeException("Disk VDFS not mounted");
			}
			return ret;
		}

		public bool ReportBug(uint err)
		{
			return Module1.VDFS_ReportBug(err);
		}

		public unsafe bool WaitEject(int timeout)
		{
			bool ret = false;
			// When not mounted, the driver is not called and the result is false. The timeout is
			// cast to uint, so -1 becomes 4294967295.
			if (IsMounted())
			{
				ret = Module1.VDFS_WaitEject(hDisk, (uint) timeout);
			}
			return ret;
		}

		public unsafe bool UnLoadLicense(bool exitappli)
		{
			bool ret = false;
			void * handle = (void *) (IntPtr) _lic.Handle;
			// Only a handle that is neither zero nor -1 is unloaded, and it is cleared afterwards,
			// so a second call returns false without calling the driver.
			if ((handle != default(void*)) && (IntPtr) handle != new IntPtr(-1))
			{
				ret = Module1.VDFS_UnLoadLicenseV4(handle, exitappli);
				_lic.Handle = IntPtr.Zero;
			}
			return ret;
		}

		public unsafe bool ShowLicense()
		{
			void * handle = (void *) (IntPtr) _lic.Handle;
			bool ret;
			if ((handle != default(void*)) && (IntPtr) handle != new IntPtr(-1))
			{
				_lic.Handle = IntPtr.Zero;
			}
			ret = false;
			return ret;
		}

		protected virtual void Dispose(bool disposing)
		{
			// Native release happens only on the disposing path; Dispose(false) does nothing.
			if (disposing)
			{
				ReleaseNative();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Each bool property from here reads or writes one bit of Flags through Module1.HasMask
		/// and Module1.ApplyMask. Like Wait, TimeOut, NumberThread and Tag, they are read only by
		/// the next Mount.
		/// </summary>
		public bool Directory
		{
			get
			{
				return Module1.HasMask(Flags, 2);
			}
			set
			{
				Flags = Module1.ApplyMask(Flags, 2, value);
			}
		}

		public bool RetreiveProcess
		{
			get
			{
				return Module1.HasMask(Flags, 4);
			}
			set
			{
				Flags = Module1.ApplyMask(Flags, 4, value);
			}
		}

		public bool Browse
		{
			get
			{
				return Module1.HasMask(Flags, 16);
			}
			set
			{
				Flags = Module1.ApplyMask(Flags, 16, value);
			}
		}

		public uint NumberThread
		{
			get
			{
				return _numberthread;
			}
			set
			{
				_numberthread = value;
			}
		}

		public bool Write
		{
			get
			{
				return Module1.HasMask(Flags, 32);
			}
			set
			{
				Flags = Module1.ApplyMask(Flags, 32, value);
			}
		}

		public bool MTU
		{
			get
			{
				return Module1.HasMask(Flags, 8388608);
			}
			set
			{
				Flags = Module1.ApplyMask(Flags, 8388608, value);
			}
		}

		public bool CheckSharingViolation
		{
			get
			{
				return Module1.HasMask(Flags, 16777216);
			}
			set
			{
				Flags = Module1.ApplyMask(Flags, 16777216, value);
			}
		}

		public bool TimeVisible
		{
			get
			{
				return Module1.HasMask(Flags, 64);
			}
			set
			{
				Flags = Module1.ApplyMask(Flags, 64, value);
			}
		}

		public bool IoCtlDisk
		{
			get
			{
				return Module1.HasMask(Flags, 128);
			}
			set
			{
				Flags = Module1.ApplyMask(Flags, 128, value);
			}
		}

		public bool IoCtlFile
		{
			get
			{
				return Module1.HasMask(Flags, 256);
			}
			set
			{
				Flags = Module1.ApplyMask(Flags, 256, value);
			}
		}

		public bool MapSection
		{
			get
			{
				return Module1.HasMask(Flags, 512);
			}
			set
			{
				Flags = Module1.ApplyMask(Flags, 512, value);
			}
		}

		public bool TryFunctionDisk
		{
			get
			{
				return Module1.HasMask(Flags, 2048);
			}
			set
			{
				Flags = Module1.ApplyMask(Flags, 2048, value);
			}
		}

		public bool OpenOnStart
		{
			get
			{
				return Module1.HasMask(Flags, 4096);
			}
			set
			{
				Flags = Module1.ApplyMask(Flags, 4096, value);
			}
		}

		public bool Raw
		{
			get
			{
				return Module1.HasMask(Flags, 8192);
			}
			set
			{
				Flags = Module1.ApplyMask(Flags, 8192, value);
			}
		}

		public bool OpLock
		{
			get
			{
				return Module1.HasMask(Flags, 65536);
			}
			set
			{
				Flags = Module1.ApplyMask(Flags, 65536, value);
			}
		}

		public bool Notify
		{
			get
			{
				return Module1.HasMask(Flags, 131072);
			}
			set
			{
				Flags = Module1.ApplyMask(Flags, 131072, value);
			}
		}

		public bool UserIdleDisk
		{
			get
			{
				return Module1.HasMask(Flags, 2097152);
			}
			set
			{
				Flags = Module1.ApplyMask(Flags, 2097152, value);
			}
		}

		public bool NoLink
		{
			get
			{
				return Module1.HasMask(Flags, 4194304);
			}
			set
			{
				Flags = Module1.ApplyMask(Flags, 4194304, value);
			}
		}

		/// <summary>
		/// Mount writes Wait to options offset 0 and TimeOut to offset 4, both as int.
		/// </summary>
		public int Wait
		{
			get
			{
				return timeoutcommand;
			}
			set
			{
				timeoutcommand = value;
			}
		}

		public int TimeOut
		{
			get
			{
				return timeoutdisk;
			}
			set
			{
				timeoutdisk = value;
			}
		}

		/// <summary>
		/// Mount writes its Handle into the options at offset 24, and UnLoadLicense clears it, so
		/// the licence is set before mounting.
		/// </summary>
		public License License
		{
			get
			{
				License licensev4 = _lic;
				return licensev4;
			}
			set
			{
				_lic = value;
			}
		}

		public bool Exception
		{
			get
			{
				return _exception;
			}
			set
			{
				_exception = value;
			}
		}

		public bool LicenseRequired
		{
			get
			{
				// The licence manager answers; no licence set changes it.
				bool out_ = Module1.VDFS_IsLicenseRequired();
				return out_;
			}
		}

		public string Tag
		{
			get
			{
				return tag;
			}
			set
			{
				tag = value;
			}
		}

		/// <summary>
		/// DriverName, DosName, VolumeUUID, FlagsMounted and ID are filled only by a successful
		/// Mount. They are null or zero before one and keep their values after UnMount.
		/// </summary>
		public string DriverName
		{
			get
			{
				return drivername;
			}
		}

		public string DosName
		{
			get
			{
				return dosname;
			}
		}

		public string VolumeUUID
		{
			get
			{
				return volume;
			}
		}

		public uint FlagsMounted
		{
			get
			{
				return flagsmounted;
			}
		}

		/// <summary>
		/// Updated only by a failed Mount; a successful Mount or an UnMount leaves the previous
		/// values in place.
		/// </summary>
		public uint LastErrorWindows
		{
			get
			{
				return lasterrorwindows;
			}
		}

		public uint LastErrorParam
		{
			get
			{
				return lasterrorparam;
			}
		}

		public ushort ID
		{
			get
			{
				return id;
			}
		}

		public int HiVersion
		{
			get
			{
				// The version word is split at bit 8, so for 0x0305 HiVersion is 3 and LoVersion
				// is 5. HiVersion keeps every bit above the low byte, so 0x10203 gives 258.
				uint num = Module1.VDFS_Version();
				return (int) (num >> 8);
			}
		}

		public int LoVersion
		{
			get
			{
				uint num = Module1.VDFS_Version() & 255;
				return (int) num;
			}
		}
	}
}
