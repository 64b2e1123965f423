using System;
using System.Runtime.InteropServices;

namespace Garlelio.Disk.FileSystem
{
	public class HD : IDisposable
	{
		private GCHandle selfHandle;

		private License _lic;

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

		private unsafe void * hDisk;
		public uint Error_BUG_VPB;

		/// <summary>
		/// True only when every bit of mask is set in v. With v = 6, mask 2 gives true and mask 3
		/// gives false. A zero mask always gives true.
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
			Error_BUG_VPB = (uint) 1;
			// This is the preset option mask that the flag properties read and change bit by bit.
			Flags = (uint) 8588287;
			timeoutcommand = 4;
			_numberthread = (uint) 5;
			timeoutdisk = 30;
			tag = "Default";
			// Failures reported through InvokeException throw by default until Exception is set to
			// false.
			_exception = true;
			lv4 = default(TLICENSE_V4*);
			lfi = default(TVDRS_LICENSE_GLOBAL*);
			lasterrorparam = 0;
			lasterrorwindows = 0;
			// All-ones is the not-mounted marker that IsMounted checks and UnMount restores after
			// unmounting.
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
		/// The file and volume callbacks below return 1 unless overridden. TriggerEject and
		/// TriggerException return 0, and TriggerReportError returns false.
		/// </summary>
		public virtual uint TriggerCreateFile(HandlerV1.TCreateFile h)
		{
			uint errorcode = 1;
			return errorcode;
		}

		public virtual uint TriggerCleanup(HandlerV1.TClose h)
		{
			uint errorcode = 1;
			return errorcode;
		}

		public virtual uint TriggerEject()
		{
			uint errorcode = default(uint);
			return errorcode;
		}

		public virtual void TriggerDisconnect()
		{
		}

		public virtual uint TriggerException(HandlerV1.TException1 h)
		{
			uint erreur = default(uint);
			return erreur;
		}

		public virtual uint TriggerFlush(HandlerV1.TClose h)
		{
			uint erreur = 1;
			return erreur;
		}

		public virtual uint TriggerClose(HandlerV1.TClose h)
		{
			uint ret = 1;
			return ret;
		}

		public virtual uint TriggerCreateDirectory(HandlerV1.TCreateDirectory h)
		{
			uint erreur = 1;
			return erreur;
		}

		public virtual uint TriggerReadRaw(HandlerV1.TReadRaw h)
		{
			uint flags = 1;
			return flags;
		}

		public virtual uint TriggerWriteRaw(HandlerV1.TWriteRaw h)
		{
			uint rReturn = 1;
			return rReturn;
		}

		public virtual uint TriggerReadFile(HandlerV1.TReadFile h)
		{
			uint erreur = 1;
			return erreur;
		}

		public virtual uint TriggerWriteFile(HandlerV1.TWriteFile h)
		{
			uint erreur = 1;
			return erreur;
		}

		public virtual uint TriggerQueryFileInfo(HandlerV1.TGetInformation h)
		{
			uint ret = 1;
			return ret;
		}

		public virtual uint TriggerQueryVolumeInfo(HandlerV1.TGetVolumeInformation1 h)
		{
			uint erreur = 1;
			return erreur;
		}

		public virtual uint TriggerQueryVolumeSize1(HandlerV1.TGetVolumeSize1 h)
		{
			uint erreur = 1;
			return erreur;
		}

		public virtual uint TriggerQueryVolumeSize2(HandlerV1.TGetVolumeSize2 h)
		{
			uint erreur = 1;
			return erreur;
		}

		public virtual uint TriggerQueryVolumeAttribute(HandlerV1.TGetVolumeInformation2 h)
		{
			uint erreur = 1;
			return erreur;
		}

		public virtual uint TriggerQueryAttributesFile(HandlerV1.TGetAttributeFile h)
		{
			uint erreur = 1;
			return erreur;
		}

		public virtual uint TriggerQuerySizeFile(HandlerV1.TGetFileSize h)
		{
			uint erreur = 1;
			return erreur;
		}

		public virtual uint TriggerQueryListFiles1(HandlerV1.TGetList1 h)
		{
			uint erreur = 1;
			return erreur;
		}

		public virtual uint TriggerIoctl(HandlerV1.TIoCtl h)
		{
			// The base version sets InternalIoctlExecute before returning. An override that skips
			// the base call must set it itself if it wants the same result.
			h.InternalIoctlExecute = true;
			uint rReturn = 1;
			return rReturn;
		}

		public virtual uint TriggerSetInformationFile(HandlerV1.TSetInformation h)
		{
			uint erreur = 1;
			return erreur;
		}

		public virtual uint TriggerSetSizeFile(HandlerV1.TSetSize h)
		{
			uint erreur = 1;
			return erreur;
		}

		public virtual uint TriggerSetEndOfFile(HandlerV1.TSetSize h)
		{
			uint erreur = 1;
			return erreur;
		}

		public virtual uint TriggerMoveFile(HandlerV1.TRename h)
		{
			uint erreur = 1;
			return erreur;
		}

		public virtual uint TriggerSetShortFile(HandlerV1.TShortname h)
		{
			uint erreur = 1;
			return erreur;
		}

		public virtual uint TriggerSetEA(HandlerV1.TSetSize h)
		{
			uint erreur = 1;
			return erreur;
		}

		public virtual uint TriggerIsDeleable(HandlerV1.TIsFileDeletable h)
		{
			uint erreur = 1;
			return erreur;
		}

		public virtual uint TriggerSetVolumeName(HandlerV1.TSetVolumeInformation1 h)
		{
			uint erreur = 1;
			return erreur;
		}

		public virtual bool TriggerLock()
		{
			bool rlock = true;
			return rlock;
		}

		public virtual bool TriggerUnLock()
		{
			bool runlock = true;
			return runlock;
		}

		public virtual bool TriggerReportError(uint error, string str)
		{
			bool out_ = default(bool);
			return out_;
		}

		public static bool IsAccessWrite(uint dwDesiredAccess)
		{
			bool ret;
			// Each mask is a single bit, so this is true when any one of the four bits is set. For
			// example, 3 contains bit 2 and returns true, while 1 returns false.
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
			string str_ = default(string);
			uint num;
			uint num2 = errorwin;
			num = errorparam;
			str_ = exception + " errorparam:" + num.ToString() + " errorwindows:" + num2.ToString();
			InvokeException(str_);
		}

		public void InvokeException(string exception)
		{
			// When Exception is false this returns silently, and the caller carries on as though
			// nothing failed.
			if (_exception)
			{
				throw new VDFS_Exception(exception);
			}
		}

		public unsafe bool IsMounted()
		{
			bool mounted = false;
			// Both -1 and zero count as not mounted, so either value left in hDisk makes UnMount
			// and WaitEject skip the native calls.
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
			uint size = (uint) Module1.At(null, 56);
			void * v = Module1.memset(Module1.@new(size), 0, size);
			TIN_VDFS * options = (TIN_VDFS *) Module1.At(v, 8);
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
			Module1.freecsw((char *) *Module1.Slot(options, 16));
			Module1.freecsw((char *) *Module1.Slot(options, 20));
			bool ret = IsMounted();
			if (ret)
			{
				id = *(ushort *) Module1.At(v, 36);
				flagsmounted = (uint) *(int *) Module1.At(v, 40);
				drivername = new string((char *) *Module1.Slot(v, 44));
				volume = new string((char *) *Module1.Slot(v, 48));
				dosname = new string((char *) *Module1.Slot(v, 52));
			}
			else
			{
				hDisk = (void *) unchecked((int) 0xFFFFFFFF);
				selfHandle.Free();
				lasterrorparam = errorparam;
				lasterrorwindows = Module1.GetLastError();
			}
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
			if (IsMounted())
			{
				ret = Module1.VDFS_UnMountFileDisk((void *) hDisk);
				hDisk = (void *) unchecked((int) 0xFFFFFFFF);
				// The free happens only on the mounted path, after hDisk is reset, so a second
				// UnMount call reaches InvokeException and never frees the handle twice.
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
			bool rReturn = Module1.VDFS_ReportBug(err);
			return rReturn;
		}

		public unsafe bool WaitEject(int timeout)
		{
			bool ret = false;
			if (IsMounted())
			{
				// The timeout is cast to uint, so a negative value wraps, for example -1 becomes
				// 4294967295. When nothing is mounted this returns false without waiting.
				ret = Module1.VDFS_WaitEject(hDisk, (uint) timeout);
			}
			return ret;
		}

		public unsafe bool UnLoadLicense(bool exitappli)
		{
			bool ret = false;
			void * handle = (void *) (IntPtr) _lic.Handle;
			if ((handle != default(void*)) && (IntPtr) handle != new IntPtr(-1))
			{
				ret = Module1.VDFS_UnLoadLicenseV4(handle, exitappli);
				// The handle is cleared after unloading, so a repeated call sees zero and returns
				// false without calling the native unload again.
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
			// Native cleanup runs only when disposing is true.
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
		/// Each option property below passes its own single-bit mask for Flags. The masks must stay
		/// distinct so that two options never share a bit.
		/// </summary>
		public bool Directory
		{
			get
			{
				bool diro = Module1.HasMask(Flags, 2);
				return diro;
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
				bool retreiveprocess = Module1.HasMask(Flags, 4);
				return retreiveprocess;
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
				bool retreiveprocess = Module1.HasMask(Flags, 16);
				return retreiveprocess;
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
				uint numberthread = _numberthread;
				return numberthread;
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
				bool write = Module1.HasMask(Flags, 32);
				return write;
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
				bool out_ = Module1.HasMask(Flags, 8388608);
				return out_;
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
				bool out_ = Module1.HasMask(Flags, 16777216);
				return out_;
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
				bool out_ = Module1.HasMask(Flags, 64);
				return out_;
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
				bool out_ = Module1.HasMask(Flags, 128);
				return out_;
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
				bool out_ = Module1.HasMask(Flags, 256);
				return out_;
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
				bool out_ = Module1.HasMask(Flags, 512);
				return out_;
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
				bool out_ = Module1.HasMask(Flags, 2048);
				return out_;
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
				bool out_ = Module1.HasMask(Flags, 4096);
				return out_;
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
				bool out_ = Module1.HasMask(Flags, 8192);
				return out_;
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
				bool out_ = Module1.HasMask(Flags, 65536);
				return out_;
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
				bool out_ = Module1.HasMask(Flags, 131072);
				return out_;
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
				bool out_ = Module1.HasMask(Flags, 2097152);
				return out_;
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
				bool out_ = Module1.HasMask(Flags, 4194304);
				return out_;
			}
			set
			{
				Flags = Module1.ApplyMask(Flags, 4194304, value);
			}
		}

		public int Wait
		{
			get
			{
				int tempor = timeoutcommand;
				return tempor;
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
				int tempor = timeoutdisk;
				return tempor;
			}
			set
			{
				timeoutdisk = value;
			}
		}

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
				bool exception = _exception;
				return exception;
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
				string tagout = tag;
				return tagout;
			}
			set
			{
				tag = value;
			}
		}

		public string DriverName
		{
			get
			{
				string name = drivername;
				return name;
			}
		}

		public string DosName
		{
			get
			{
				string name = dosname;
				return name;
			}
		}

		public string VolumeUUID
		{
			get
			{
				string uuid = volume;
				return uuid;
			}
		}

		public uint FlagsMounted
		{
			get
			{
				uint out_ = flagsmounted;
				return out_;
			}
		}

		public uint LastErrorWindows
		{
			get
			{
				uint out_ = lasterrorwindows;
				return out_;
			}
		}

		public uint LastErrorParam
		{
			get
			{
				uint out_ = lasterrorparam;
				return out_;
			}
		}

		public ushort ID
		{
			get
			{
				ushort out_ = id;
				return out_;
			}
		}

		public int HiVersion
		{
			get
			{
				int HiVersion;
				uint num = Module1.VDFS_Version();
				// Everything above the low byte forms the high part, so a version word of 0x0205
				// gives HiVersion 2 and LoVersion 5.
				HiVersion = (int) (num >> 8);
				return HiVersion;
			}
		}

		public int LoVersion
		{
			get
			{
				// Only the low byte is kept, so LoVersion is always between 0 and 255.
				uint num = Module1.VDFS_Version() & 255;
				int lo = (int) num;
				return lo;
			}
		}
	}
}
