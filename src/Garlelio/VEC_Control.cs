/*
 * Drives a native text console from .NET through Module1. VEC_Init starts the runtime and checks
 * its version. VEC_Control attaches a console to a Windows Forms control, then writes text, reads
 * keys and mouse, and switches pages. VEC_LicenseInfo reads license fields from a native block by
 * byte offset. The usual order is Init, assigning License, SetCtrl with a control and page count,
 * then RefCtrl or RefCtrlForView; after that, drawing calls go to hConsole on the current Page,
 * and many methods first pass through IsC.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Garlelio
{
	public class Class_VEC_Version
	{
		/// <summary>
		/// Returns the same constant that VEC_Init.Init requires the loaded runtime version to
		/// reach.
		/// </summary>
		public static uint Version()
		{
			return Module1.classversion;
		}
	}

	public partial class VEC_LicenseInfo : IDisposable
	{
		/// <summary>
		/// Points to a native license block. Each property reads a fixed byte offset from it and
		/// returns 0 or false while it is null.
		/// </summary>
		private unsafe TLICENSE_V4_VEC* tlic;

		/// <summary>
		/// tlic starts as null before the call with i, so if it is still null afterwards, every
		/// property returns its default.
		/// </summary>
		public unsafe VEC_LicenseInfo(void* i)
		{
			tlic = null;
			I(i);
		}

		private unsafe void FreeLicense()
		{
			Module1.delete((void*)tlic);
			// Clearing the pointer after delete makes the properties fall back to 0 or false after
			// Dispose instead of reading the released block.
			tlic = null;
		}

		public unsafe int NumberCharWidth
		{
			get
			{
				int bonus;
				if (tlic != null)
				{
					// Integer fields are 4 bytes at fixed offsets: width at 4, height at 8, page
					// count at 24 and console count at 28. These offsets must match the native
					// layout.
					bonus = *(int*)((byte*)tlic + 4);
				}
				else
				{
					bonus = 0;
				}
				return bonus;
			}
		}

		public unsafe int NumberCharHeight
		{
			get
			{
				int bonus;
				if (tlic != null)
				{
					bonus = *(int*)((byte*)tlic + 8);
				}
				else
				{
					bonus = 0;
				}
				return bonus;
			}
		}

		public unsafe bool ModeText_8x8
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				bool flag;
				if (tlic != null)
				{
					// Boolean fields are single bytes at offsets 12 to 18, 36 and 44 to 46. Any
					// non-zero byte counts as true.
					sbyte bonus = *(sbyte*)((byte*)tlic + 12);
					flag = bonus != 0;
				}
				else
				{
					flag = false;
				}
				return flag;
			}
		}

		public unsafe bool ModeText_8x16
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				bool flag;
				if (tlic != null)
				{
					sbyte bonus = *(sbyte*)((byte*)tlic + 13);
					flag = bonus != 0;
				}
				else
				{
					flag = false;
				}
				return flag;
			}
		}

		public unsafe bool InsideHWND
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				bool flag;
				if (tlic != null)
				{
					sbyte inhwnd = *(sbyte*)((byte*)tlic + 14);
					flag = inhwnd != 0;
				}
				else
				{
					flag = false;
				}
				return flag;
			}
		}

		public unsafe bool DirectBuffer
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				bool flag;
				if (tlic != null)
				{
					sbyte inhwnd = *(sbyte*)((byte*)tlic + 15);
					flag = inhwnd != 0;
				}
				else
				{
					flag = false;
				}
				return flag;
			}
		}

		public unsafe bool InputMouse
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				bool flag;
				if (tlic != null)
				{
					// The input bytes sit at 44 for keyboard, 45 for mouse and 46 for clipboard,
					// so these getters do not follow offset order.
					sbyte inhwnd = *(sbyte*)((byte*)tlic + 45);
					flag = inhwnd != 0;
				}
				else
				{
					flag = false;
				}
				return flag;
			}
		}

		public unsafe bool InputKeyboard
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				bool flag;
				if (tlic != null)
				{
					sbyte inhwnd = *(sbyte*)((byte*)tlic + 44);
					flag = inhwnd != 0;
				}
				else
				{
					flag = false;
				}
				return flag;
			}
		}

		public unsafe bool InputClipBoard
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				bool flag;
				if (tlic != null)
				{
					sbyte inhwnd = *(sbyte*)((byte*)tlic + 46);
					flag = inhwnd != 0;
				}
				else
				{
					flag = false;
				}
				return flag;
			}
		}

		public unsafe bool Color
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				bool flag;
				if (tlic != null)
				{
					sbyte inhwnd = *(sbyte*)((byte*)tlic + 17);
					flag = inhwnd != 0;
				}
				else
				{
					flag = false;
				}
				return flag;
			}
		}

		public unsafe bool ModifyPalette
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				bool flag;
				if (tlic != null)
				{
					sbyte inhwnd = *(sbyte*)((byte*)tlic + 18);
					flag = inhwnd != 0;
				}
				else
				{
					flag = false;
				}
				return flag;
			}
		}

		public unsafe int NumberPage
		{
			get
			{
				int bonus;
				if (tlic != null)
				{
					bonus = *(int*)((byte*)tlic + 24);
				}
				else
				{
					bonus = 0;
				}
				return bonus;
			}
		}

		public unsafe int NumberConsole
		{
			get
			{
				int bonus;
				if (tlic != null)
				{
					bonus = *(int*)((byte*)tlic + 28);
				}
				else
				{
					bonus = 0;
				}
				return bonus;
			}
		}

		public unsafe bool GiveConsole
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				bool flag;
				if (tlic != null)
				{
					sbyte ofvec = *(sbyte*)((byte*)tlic + 36);
					flag = ofvec != 0;
				}
				else
				{
					flag = false;
				}
				return flag;
			}
		}

		/// <summary>
		/// With disposing true, the native block is released through FreeLicense; with false,
		/// nothing is freed.
		/// </summary>
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				FreeLicense();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}

	public class VEC_Exception : Exception
	{
		public VEC_Exception(string str) : base(str)
		{
		}

		public VEC_Exception()
		{
		}
	}

	public class VEC_Init : IDisposable
	{
		private VEC_LicenseInfo autoris;

		private unsafe sbyte* _nameconsole;

		private bool _exception;

		/// <summary>
		/// Holds GetLastError from a failed Init and is exposed through GetWindowsError.
		/// </summary>
		private int _error;

		private bool _inited;

		private License _lic;

		/// <summary>
		/// _forceversion and _loaddefaultiffail are passed to VEC_InitByMxAS, so SetVersion only
		/// has an effect when called before Init.
		/// </summary>
		private uint _forceversion;

		private bool _loaddefaultiffail;

		[return: MarshalAs(UnmanagedType.U1)]
		public bool SetVersion(uint ver, [MarshalAs(UnmanagedType.U1)] bool loaddefaultiffail)
		{
			_forceversion = ver;
			_loaddefaultiffail = loaddefaultiffail;
			return true;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool setnatif([MarshalAs(UnmanagedType.U1)] bool b)
		{
			// Writes a static in Module1, so the setting is shared by every instance. The argument
			// is returned unchanged.
			Module1.sapi_natif = b;
			return b;
		}

		public uint ClassVersion()
		{
			return Module1.classversion;
		}

		/// <summary>
		/// Starts the runtime with the stored version settings. A failed start saves the Windows
		/// error in _error. A runtime whose version is below Module1.classversion is rejected. When
		/// Exception is true, both failures throw VEC_Exception; otherwise Init returns false.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool Init()
		{
			bool flag = false;
			string msg = null;
			flag = Module1.VEC_InitByMxAS(_forceversion, _loaddefaultiffail, false);
			if (flag)
			{
				uint ver = Module1.VEC_GetVersion();
				// This path returns before _inited is assigned, so _inited keeps its previous
				// value.
				if (ver < Module1.classversion)
				{
					if (_exception)
					{
						throw new VEC_Exception("C# supported but rejected by the class 'VEC' which require version 2.4");
					}
					return false;
				}
			}
			else
			{
				// GetLastError is read right after the failed call, before any other call can
				// overwrite it. Code 2 gives the "not installed" text; any other code, for example
				// 5, is appended to the generic message.
				_error = (int)Module1.GetLastError();
				if (_exception)
				{
					msg = null;
					if (_error == 2)
					{
						msg = "API Runtime/VEC not installed";
					}
					else
					{
						msg = "API Runtime/VEC initialization failure with error code:" + _error.ToString();
					}
					throw new VEC_Exception(msg);
				}
			}
			_inited = flag;
			return flag;
		}

		public uint Version()
		{
			return Module1.VEC_GetVersion();
		}

		public string ErrorVEC2String(uint error)
		{
			return null;
		}

		public void MiscException(int err, uint flags)
		{
		}

		/// <summary>
		/// Throws only when Exception is true; otherwise it returns silently.
		/// </summary>
		public void errnotinitialized()
		{
			if (_exception)
			{
				throw new VEC_Exception("API/Runtime not initialized");
			}
		}

		public VEC_LicenseInfo Authorization()
		{
			VEC_LicenseInfo result = autoris;
			return result;
		}

		/// <summary>
		/// Exception defaults to true, so failures throw unless the caller clears it.
		/// </summary>
		public unsafe VEC_Init()
		{
			_nameconsole = null;
			_exception = true;
			_error = 0;
			_inited = false;
		}

		private void Release()
		{
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool ShowLicense()
		{
			// License must be assigned first, because _lic.Handle is read directly.
			bool result = Module1.VEC_ShowLicense((void*)_lic.Handle);
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool Trigger_ErrorLicense(uint error, string pnt)
		{
			bool result = true;
			return result;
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

		public int GetWindowsError
		{
			get
			{
				return _error;
			}
		}

		public License License
		{
			get
			{
				License licence = _lic;
				return licence;
			}
			set
			{
				_lic = value;
			}
		}

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				Release();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}

	public partial class VEC_Control : IDisposable
	{
		/// <summary>
		/// The console window. Null means not attached, which IsC checks. RefCtrl and
		/// RefCtrlForView set it to the control's handle, and DestroyConsole destroys and clears
		/// it.
		/// </summary>
		private unsafe HWND__* hConsole;

		private License _lic;

		private int _error;

		/// <summary>
		/// The page that drawing calls target. It is cast to byte, so 256 reaches native calls as
		/// 0.
		/// </summary>
		private int _page;

		private unsafe HINSTANCE__* _hInst;

		private bool _exception;

		private bool _installedinput;

		private VEC_InputType _typeinput;

		private bool _silentrefresh;

		private bool _lock;

		/// <summary>
		/// Option bits mirrored to the console: 1 keyboard, 2 mouse, 4 clipboard, 8 wheel.
		/// RefCtrlForView also sets 16.
		/// </summary>
		private uint _flags;

		/// <summary>
		/// Keeps the window-procedure delegate installed by RefCtrl alive, so its native entry
		/// point stays valid.
		/// </summary>
		private GCHandle _wndprochandle;

		/// <summary>
		/// The GC handle for this instance whose pointer InstallMouseInput sends to the console
		/// window.
		/// </summary>
		private GCHandle _selfhandle;

		private Control _ctr;

		/// <summary>
		/// _isref is true while RefCtrl's window procedure is installed. _installedref becomes true
		/// once refhwnd succeeds for the control.
		/// </summary>
		private bool _isref;

		private bool _installedref;

		/// <summary>
		/// Number of pages initconsole creates. It is 1 by default and replaced by SetCtrl.
		/// </summary>
		private int _nbpageforref;

		/// <summary>
		/// textcolor and textbackground hold the last values assigned through their properties;
		/// they are never read back from the console.
		/// </summary>
		private byte textcolor;

		private byte textbackground;

		/// <summary>
		/// Clears every bit of mask in value, then sets them all again only when fix is true. For
		/// example, value 0b1011 with mask 0b0010 gives 0b1001 when fix is false and 0b1011 when it is
		/// true.
		/// </summary>
		private uint SetBits(uint value, uint mask, [MarshalAs(UnmanagedType.U1)] bool fix)
		{
			value &= ~mask;
			if (fix)
			{
				value |= mask;
			}
			return value;
		}

		/// <summary>
		/// Changes the bits locally, then sends the whole set to the console. The reply replaces
		/// _flags, so the getters reflect what the console returned. hConsole must already be set.
		/// </summary>
		private void SetFlags(uint mask, [MarshalAs(UnmanagedType.U1)] bool fix)
		{
			_flags = SetBits(_flags, mask, fix);
			_flags = setflags(_flags);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		private bool HasBits(uint value, uint mask)
		{
			// Every bit of mask must be present. For example, value 0b0110 with mask 0b0011 gives
			// false.
			return (value & mask) == mask;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		private bool HasFlags(uint mask)
		{
			return HasBits(_flags, mask);
		}

		private unsafe uint setflags(uint flags)
		{
			// The flags travel in lParam as an int, and the reply is cast back to uint.
			return (uint)Module1.SendMessage(hConsole, 1066u, 0u, (int)flags);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		private unsafe bool initconsole(int numberpage)
		{
			// For pages 0 to numberpage-1, each page that is created is given 8x16 text mode,
			// color 7 and color mode, then cleared. Page 0 is made active again after each one.
			// The result is true whatever the calls return.
			for (int i = 0; i < numberpage; i++)
			{
				if (Module1.VEC_CreatePage(hConsole, (byte)i))
				{
					Module1.VEC_SwitchMode(hConsole, (byte)i, VECMODE.TEXT_8X16);
					Module1.VEC_TextColor(hConsole, (byte)i, 7);
					Module1.VEC_SetColorMode(hConsole, (byte)i, VECCONSOLECOLOR.COLOR);
					Module1.VEC_ClearScreen(hConsole, (byte)i);
					Module1.VEC_ActivePage(hConsole, 0);
				}
			}
			return true;
		}

		/// <summary>
		/// Only c8x16 and c8x8 are mapped; any other value leaves default(VECMODE), which SetMode
		/// treats as no switch.
		/// </summary>
		private VECMODE modetext_msiltonatif(VEC_TextMode mode)
		{
			VECMODE value = default(VECMODE);
			if (mode == VEC_TextMode.c8x16)
			{
				value = VECMODE.TEXT_8X16;
			}
			if (mode == VEC_TextMode.c8x8)
			{
				value = VECMODE.TEXT_8X8;
			}
			return value;
		}

		public unsafe VEC_Control()
		{
			// The module handle is taken with a null name and later passed to VEC_InitCtrl.
			_hInst = Module1.GetModuleHandleA(null);
			hConsole = null;
			_exception = true;
			_silentrefresh = false;
			_typeinput = VEC_InputType.@string;
			_ctr = null;
			_page = 0;
			_flags = 0u;
			_isref = false;
			_installedref = false;
			_installedinput = false;
			_nbpageforref = 1;
		}

		/// <summary>
		/// When a control was set, its window is unreferenced first. Allocated GC handles are freed
		/// before the window is destroyed. Clearing hConsole afterwards makes later IsC calls fail
		/// and makes a second call do nothing.
		/// </summary>
		private unsafe void DestroyConsole()
		{
			if (hConsole != null)
			{
				if (_ctr != null)
				{
					Module1.unrefhwndanddestroy(hConsole);
				}
				// Each GC handle is freed only if it was allocated: _selfhandle is taken by
				// InstallMouseInput alone.
				if (_wndprochandle.IsAllocated)
				{
					_wndprochandle.Free();
				}
				if (_selfhandle.IsAllocated)
				{
					_selfhandle.Free();
				}
				Module1.DestroyWindow(hConsole);
				hConsole = null;
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool SetCtrl(Control c, int nbpage)
		{
			bool result;
			// _lic must be set before this call, because its Handle is read unconditionally. The
			// control and page count are stored only when VEC_InitCtrl returns non-null. If they
			// are not stored, false comes back, _ctr stays null and RefCtrl and RefCtrlForView
			// report "Please use method SetCtrl".
			void* licwindows = (void*)_lic.Handle;
			sbyte* classname = Module1.VEC_InitCtrl(_hInst, licwindows, 0u);
			if (classname != null)
			{
				_nbpageforref = nbpage;
				_ctr = c;
			}
			result = classname != null;
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool RefCtrlForView()
		{
			bool flag = false;
			bool created = false;
			bool result;
			if (_ctr != null)
			{
				HWND__* hwnd = (HWND__*)_ctr.Handle;
				if (!_installedref)
				{
					created = Module1.refhwnd(hwnd);
					flag = created;
					_installedref = flag;
				}
				else
				{
					flag = true;
				}
				if (flag)
				{
					hConsole = hwnd;
					if (created)
					{
						initconsole(_nbpageforref);
						SetFlags(16u, true);
					}
				}
				result = flag;
			}
			else
			{
				if (_exception)
				{
					throw new VEC_Exception("Please use method SetCtrl");
				}
				result = flag;
			}
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool RefCtrl()
		{
			bool flag = false;
			bool created = false;
			Delegate proc = null;
			bool result;
			if (_ctr != null)
			{
				HWND__* hwnd = (HWND__*)_ctr.Handle;
				if (!_installedref)
				{
					created = Module1.refhwnd(hwnd);
					flag = created;
					_installedref = flag;
				}
				else
				{
					flag = true;
				}
				// The window procedure is swapped once until UnrefCtrl puts the saved one back.
				if (flag && !_isref)
				{
					hConsole = hwnd;
					proc = new delegWndprocConsole(Module1.WindowProcConsole1);
					// The handle keeps the delegate, and so its native entry point, alive until it
					// is replaced here or the console is destroyed.
					if (_wndprochandle.IsAllocated)
					{
						_wndprochandle.Free();
					}
					_wndprochandle = GCHandle.Alloc(proc);
					IntPtr procptr = Marshal.GetFunctionPointerForDelegate(proc);
					// Index -4 replaces the window procedure. The old procedure is saved for
					// UnrefCtrl and also sent to the console.
					ref_oldwndproc = Module1.SetWindowLongA(hConsole, -4, (void*)procptr);
					Module1.SendMessage(hConsole, 1068u, 0u, ref_oldwndproc);
					if (created)
					{
						initconsole(_nbpageforref);
					}
					_isref = flag;
				}
			}
			else if (_exception)
			{
				throw new VEC_Exception("Please use method SetCtrl");
			}
			result = flag;
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool UnrefCtrl()
		{
			bool flag = false;
			if (_ctr != null)
			{
				if (_installedref)
				{
					flag = true;
				}
				if (flag)
				{
					if (ref_oldwndproc != null)
					{
						Module1.SetWindowLongA(hConsole, -4, ref_oldwndproc);
						Module1.SendMessage(hConsole, 1068u, 0u, 0);
						Module1.RedrawWindow(hConsole, null, null, 263u);
					}
					ref_oldwndproc = null;
					_isref = false;
				}
			}
			return flag;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool Window_Resize(int width, int height)
		{
			bool flag = false;
			if (IsC())
			{
				// Flag 2 keeps the window's position while resizing; flag 1 in Window_SetPosition
				// keeps its size.
				flag = Module1.SetWindowPos(hConsole, null, 0, 0, width, height, 2u) != 0;
			}
			return flag;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool Window_SetPosition(int left, int top)
		{
			bool flag = false;
			if (IsC())
			{
				flag = Module1.SetWindowPos(hConsole, null, left, top, 0, 0, 1u) != 0;
			}
			return flag;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool Write(string s)
		{
			bool result;
			if (IsC())
			{
				// The native copy of s is freed right after writing. Messages are then pumped
				// unless SilentRefresh is set.
				sbyte* text = Module1.cs(s);
				Module1.VEC_WriteString(hConsole, (byte)_page, text);
				Module1.freecs(text);
				if (!_silentrefresh)
				{
					Module1.VEC_ProcessMessage(false);
				}
				result = true;
			}
			else
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Returns -1 when there is no console or the mode is unmapped; otherwise it returns the
		/// switch result and clears the page when that result is 1.
		/// </summary>
		public unsafe int SetMode(VEC_TextMode vt)
		{
			int num = -1;
			if (IsC())
			{
				VECMODE mode = modetext_msiltonatif(vt);
				if (mode != default(VECMODE))
				{
					num = Module1.VEC_SwitchMode(hConsole, (byte)_page, mode);
				}
				if (num == 1)
				{
					Module1.VEC_ClearScreen(hConsole, (byte)_page);
				}
			}
			return num;
		}

		public unsafe void ClearScreen()
		{
			if (IsC())
			{
				Module1.VEC_ClearScreen(hConsole, (byte)_page);
			}
		}

		public void Loop([MarshalAs(UnmanagedType.U1)] bool take)
		{
			// Pumps pending messages once, with the same call Write uses.
			Module1.VEC_ProcessMessage(false);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool Focus()
		{
			bool flag = false;
			if (IsC())
			{
				Module1.SetFocus(hConsole);
				flag = true;
			}
			return flag;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool HaltLoopInputKey([MarshalAs(UnmanagedType.U1)] bool b)
		{
			bool rt = false;
			if (IsC())
			{
				// b is sent as 1 or 0 in lParam.
				Module1.SendMessage(hConsole, 1065u, 0u, (!b) ? 0 : 1);
			}
			return rt;
		}

		[return: MarshalAs(UnmanagedType.U2)]
		public unsafe char ReadKey()
		{
			// The key passes through sbyte and is read back as a byte, so codes above 127 keep
			// their value. For example, 0xE9 gives char 0xE9.
			sbyte ch1 = 0;
			ch1 = (sbyte)Module1.VEC_ReadKeyChar(hConsole);
			return (char)(byte)ch1;
		}

		[return: MarshalAs(UnmanagedType.U2)]
		public unsafe char BufferReadKey()
		{
			// Pumps messages first unless SilentRefresh is set, then converts the key through byte
			// like ReadKey.
			sbyte ch1 = 0;
			if (!_silentrefresh)
			{
				Module1.VEC_ProcessMessage(false);
			}
			ch1 = (sbyte)Module1.VEC_BufferReadKey(hConsole);
			return (char)(byte)ch1;
		}

		public unsafe Point ReadMouse(VEC_Msg_Input vi)
		{
			// uint.MaxValue gives (0, 0). Otherwise X is the low 8 bits and Y the high 16 bits;
			// for example, 0x0005000C gives (12, 5).
			uint mouse = Module1.VEC_InputMouse(hConsole, (int)vi);
			Point pt = default(Point);
			pt.X = 0;
			pt.Y = 0;
			if (mouse != uint.MaxValue)
			{
				pt.X = (int)(mouse & 0xFFu);
				pt.Y = (int)(mouse >> 16);
			}
			return pt;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool GotoXY(int x, int y)
		{
			bool flag = false;
			if (IsC())
			{
				Module1.VEC_GotoXY(hConsole, (byte)_page, x, y);
				flag = true;
			}
			return flag;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool DefineCursor(int begin, int end)
		{
			bool flag = false;
			if (IsC())
			{
				Module1.VEC_DefineCursor(hConsole, (byte)_page, (byte)begin, (byte)end);
				flag = true;
			}
			return flag;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool IsC()
		{
			bool rt = hConsole != null;
			if (!rt && _exception)
			{
				throw new VEC_Exception("VEC-Control not initialized, please passed by method Create");
			}
			return rt;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool ActivePage(int page)
		{
			bool result;
			if (IsC())
			{
				result = Module1.VEC_ActivePage(hConsole, (byte)page);
			}
			else
			{
				result = false;
			}
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool WriteChar(int x, int y, int color, [MarshalAs(UnmanagedType.U2)] char ch)
		{
			bool flag = false;
			if (IsC())
			{
				Module1.VEC_PutChar2(hConsole, (byte)_page, x, y, (byte)ch, (byte)color);
				flag = true;
			}
			return flag;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool ResetRGBPalette([MarshalAs(UnmanagedType.U1)] bool toreset)
		{
			return Module1.VEC_LoadDefaultRGBPalette(hConsole, (byte)_page);
		}

		public unsafe int CtrlConsole(int message, IntPtr wParam, IntPtr lParam)
		{
			return Module1.GiveConsole(hConsole, (uint)message, wParam, lParam);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool InstallMouseInput([MarshalAs(UnmanagedType.U1)] bool mouseinput)
		{
			bool rt;
			bool flag;
			if (_installedinput)
			{
				flag = true;
			}
			else
			{
				rt = false;
				if (mouseinput)
				{
					_installedinput = true;
					_selfhandle = GCHandle.Alloc(this);
					IntPtr i = GCHandle.ToIntPtr(_selfhandle);
					void* p = (void*)i;
					rt = Module1.SendMessage(hConsole, 1064u, p, Module1.dk) == 1;
				}
				flag = rt;
			}
			return flag;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool Trigger_Input1(int page, VEC_Msg_Input msg, Point petrue, Point pepos)
		{
			return true;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool Trigger_OnReSize(int page, Point pepos)
		{
			return true;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool Trigger_InputWheelMouse(int page, uint param)
		{
			return true;
		}

		public unsafe IntPtr Handle
		{
			get
			{
				return (IntPtr)hConsole;
			}
		}

		public unsafe byte NumberX
		{
			get
			{
				// One reply packs both sizes: the low 8 bits are columns, and NumberY takes the
				// byte above bit 16. For example, 0x00190050 gives 80 and 25.
				uint nb = (uint)Module1.SendMessage(hConsole, 1047u, (uint)_page, 0);
				return (byte)(nb & 0xFFu);
			}
		}

		public unsafe byte NumberY
		{
			get
			{
				uint nb = (uint)Module1.SendMessage(hConsole, 1047u, (uint)_page, 0);
				return (byte)(nb >> 16);
			}
		}

		public unsafe byte X
		{
			get
			{
				// Same packing as NumberX and NumberY, but for the cursor position on the current
				// page.
				uint nb = (uint)Module1.SendMessage(hConsole, 1069u, (uint)_page, 0);
				return (byte)(nb & 0xFFu);
			}
		}

		public unsafe byte Y
		{
			get
			{
				uint nb = (uint)Module1.SendMessage(hConsole, 1069u, (uint)_page, 0);
				return (byte)(nb >> 16);
			}
		}

		public unsafe byte TextColor
		{
			get
			{
				return textcolor;
			}
			set
			{
				// The value is stored, then sent for the current page. The getter returns only the
				// stored value.
				textcolor = value;
				Module1.VEC_TextColor(hConsole, (byte)_page, textcolor);
			}
		}

		public unsafe byte TextBackGroundColor
		{
			get
			{
				return textbackground;
			}
			set
			{
				textbackground = value;
				Module1.VEC_TextBackGround(hConsole, (byte)_page, textbackground);
			}
		}

		public bool ClipBoard
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				// Flag getters read _flags as last returned by the console.
				return HasFlags(4u);
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				SetFlags(4u, value);
			}
		}

		public bool InputMouseWheel
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return HasFlags(8u);
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				SetFlags(8u, value);
			}
		}

		public bool InputMouse
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return HasFlags(2u);
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				SetFlags(2u, value);
			}
		}

		public bool InputKeyboard
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return HasFlags(1u);
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				SetFlags(1u, value);
			}
		}

		public bool IsInsided
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				// True only between a RefCtrl that installs its procedure and the next UnrefCtrl.
				return _isref;
			}
		}

		public unsafe bool Lock
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return _lock;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				// The value is stored only when attached; otherwise, with Exception false, it is
				// dropped.
				if (IsC())
				{
					Module1.VEC_LockScreen(hConsole, (byte)_page, value);
					_lock = value;
				}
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

		public bool SilentRefresh
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return _silentrefresh;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				_silentrefresh = value;
			}
		}

		public VEC_InputType InputType
		{
			get
			{
				return _typeinput;
			}
			set
			{
				_typeinput = value;
			}
		}

		public int GetWindowsError
		{
			get
			{
				return _error;
			}
		}

		public int Page
		{
			get
			{
				return _page;
			}
			// The value is not checked; it takes effect on the next drawing call.
			set
			{
				_page = value;
			}
		}

		public License License
		{
			get
			{
				License licence = _lic;
				return licence;
			}
			set
			{
				_lic = value;
			}
		}

		/// <summary>
		/// With disposing true, the console is destroyed; with false, nothing is released.
		/// </summary>
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				DestroyConsole();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
