/*
 * Wraps a runtime reached through PToP_* functions, holding a flag word, quality, title, file
 * name, icon and a License handle. Init starts the runtime once, using the version settings that
 * SetVersion stored, so SetVersion must come first. Dispose unloads the license and ends the
 * runtime. The _exception field decides, on each failure path, whether to throw PToP_Exception or
 * return false. The boolean feature properties each clear and optionally set a mask in _flags,
 * which starts as PTOP_FLAG.cp.
 */
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Windows.Forms;
using System;
using System.Drawing;
using static Module1;
namespace Garlelio
{
    public partial class PToP : IDisposable
    {

        /// <summary>
        /// Holds the Windows error code read from GetLastError when PToP_Init fails; it stays 0
        /// until then.
        /// </summary>
        private int _error;

        private int _sl_error;

        private IntPtr _hBmp;

        private IntPtr _hIco;

        private PToP_LicenseInfo autoris;

        /// <summary>
        /// Clears every bit of mask in value, then sets them all again if fix is true; for value
        /// 0b1010, mask 0b0010 and fix false the result is 0b1000.
        /// </summary>
        private uint SetBits(uint value, uint mask, bool fix)
        {
            value = value & (~mask);
            if (fix)
            {
                value |= mask;
            }

            return value;
        }

        /// <summary>
        /// Same clear-then-set step as SetBits, applied to _flags in place; bits outside mask keep
        /// their state.
        /// </summary>
        private void SetFlags(uint mask, bool fix)
        {
            uint v = _flags & (~mask);
            if (fix)
            {
                v |= mask;
            }

            _flags = v;
        }

        /// <summary>
        /// True only when every bit of mask is set, so a two-bit mask with one bit missing gives
        /// false; a zero mask always gives true.
        /// </summary>
        private bool HasBits(uint value, uint mask)
        {
            return (value & mask) == mask;
        }

        private bool HasFlags(uint mask)
        {
            return (_flags & mask) == mask;
        }

        /// <summary>
        /// When true, failures throw PToP_Exception; when false, the same paths return false or do
        /// nothing.
        /// </summary>
        private bool _exception;

        private uint _flags;

        private string _filename;

        private string _title;

        private ushort _quality;

        private bool _inited;

        private uint _forceversion;

        private bool _loaddefaultiffail;

        /// <summary>
        /// Both constructors call this; _forceversion and _loaddefaultiffail keep their zero/false
        /// defaults until SetVersion runs.
        /// </summary>
        private void SetDefaults()
        {
            _hBmp = IntPtr.Zero;
            _hIco = IntPtr.Zero;
            _flags = PTOP_FLAG.cp;
            _exception = true;
            _quality = 99;
            _sl_error = 0;
            _error = 0;
            _inited = false;
        }

        public bool ShowLicense()
        {
            return PToP_ShowLicense(_lic.Handle);
        }

        public bool setnatif(bool b)
        {
            // Module1.sapi_natif is static, so this setting applies to every PToP instance, not
            // only this one.
            Module1.sapi_natif = b;
            return b;
        }

        public PToP()
        {
            SetDefaults();
        }

        public PToP(bool natif)
        {
            Module1.sapi_natif = natif;
            SetDefaults();
        }

        private void Shutdown()
        {
            UnLoadLicense(true);
            PToP_Done();
        }

        /// <summary>
        /// Only stores the values, and Init passes them to PToP_Init, so this has no effect once
        /// Init has run. It returns true in every case.
        /// </summary>
        public bool SetVersion(uint ver, bool loaddefaultiffail)
        {
            _forceversion = ver;
            _loaddefaultiffail = loaddefaultiffail;
            return true;
        }

        public bool UnLoadLicense(bool exitappli)
        {
            bool unloaded = false;
            var p = _lic.Handle;
            // Zero and -1 are both treated as no loaded license and skipped. Resetting the handle
            // to zero afterwards makes a second call return false instead of unloading again.
            if ((p != IntPtr.Zero) && (p != new IntPtr(-1)))
            {
                unloaded = PToP_UnLoadLicense(p, exitappli);
                _lic.Handle = IntPtr.Zero;
            }

            return unloaded;
        }

        public uint ClassVersion()
        {
            return PTOP_VERSION.classversion;
        }

        public bool LaunchProgram()
        {
            // WinExec takes an ANSI pointer, so the name is copied to unmanaged memory and freed
            // right after the call.
            var ptrstr = Marshal.StringToHGlobalAnsi(_filename);
            // WinExec returns a value above 31 on success. 5 is SW_SHOW.
            bool launched = WinExec(ptrstr, 5u) > 31;
            Marshal.FreeHGlobal(ptrstr);
            return launched;
        }

        public bool Init()
        {
            // A second Init does not restart the runtime: it throws when _exception is set and
            // otherwise reports success.
            if (_inited)
            {
                if (_exception)
                {
                    throw new PToP_Exception("API already initialized");
                }

                return true;
            }

            bool started = PToP_Init(false, false, _forceversion, _loaddefaultiffail);
            if (started)
            {
                // A runtime older than the class version is rejected; _inited stays false here
                // because the method returns before it is set.
                if (PToP_Ver() < PTOP_VERSION.classversion)
                {
                    if (_exception)
                    {
                        throw new PToP_Exception("C# supported but rejected by the class 'PToP' which require version 0.8");
                    }

                    return false;
                }
            }
            else
            {
                // Read right after the failed call so no later call can overwrite the last error;
                // code 2 gets its own message.
                uint lastError = GetLastError();
                _error = (int)lastError;
                if (_exception)
                {
                    if (lastError == 2u)
                    {
                        throw new PToP_Exception("API Runtime/PToP not installed");
                    }
                    else
                    {
                        throw new PToP_Exception("API Runtime/PToP initialization failure with error code:" + ((int)lastError).ToString());
                    }
                }
            }

            // Reached on success, or on failure with _exception off; in that case _inited stays
            // false and false is returned.
            _inited = started;
            return started;
        }

        public uint Version()
        {
            return PToP_Ver();
        }

        /// <summary>
        /// Default returns true; subclasses can override it.
        /// </summary>
        public virtual bool Trigger_SaveLine(int y)
        {
            return true;
        }

        public virtual bool Trigger_ErrorLicense(uint err, string erreur)
        {
            return true;
        }

        public void MiscException(int err)
        {
            // Throws whenever err is nonzero, whatever the Exception setting is.
            if (err != 0)
            {
                throw new PToP_Exception("Building win32 program fail with error code " + err.ToString());
            }
        }

        public void errnotinitialized()
        {
            // With _exception off this does nothing.
            if (_exception)
            {
                throw new PToP_Exception("Not initialized");
            }
        }

        public PToP_LicenseInfo Authorization()
        {
            return autoris;
        }

        public bool SetIcon(Icon ico)
        {
            _hIco = ico.Handle;
            return _hIco != IntPtr.Zero;
        }

        public int GetWindowsError
        {
            get
            {
                return _error;
            }
        }

        public int GetPToPError
        {
            get
            {
                return _sl_error;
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

        public License _lic;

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

        public uint Flags
        {
            get
            {
                return _flags;
            }

            set
            {
                _flags = value;
            }
        }

        public bool LicenseRequired
        {
            get
            {
                return PToP_License_Required();
            }
        }

        public string Title
        {
            get
            {
                return _title;
            }

            set
            {
                _title = value;
            }
        }

        public string FileName
        {
            get
            {
                return _filename;
            }

            set
            {
                _filename = value;
            }
        }

        public int Quality
        {
            get
            {
                return _quality;
            }

            set
            {
                int clamped = value < 0 ? 0 : value;
                // Clamps to 0..100 before narrowing to ushort: -5 becomes 0, 150 becomes 100, and
                // 42 stays 42.
                _quality = (ushort)(clamped > 100 ? 100 : clamped);
            }
        }

        public bool Color
        {
            get
            {
                // Tests bit 15, the same bit (32768) that the setter clears and sets.
                return (_flags >> 15 & 1u) != 0;
            }

            set
            {
                uint v = _flags & (~32768u);
                if (value)
                {
                    v |= 32768u;
                }

                _flags = v;
            }
        }

        public bool ZoomFunction
        {
            get
            {
                // Bit 0 (value 1); the other feature properties use bits 1, 2, 3 and 15 the same
                // way.
                return (_flags & 1u) != 0;
            }

            set
            {
                uint v = _flags & (~1u);
                if (value)
                {
                    v |= 1u;
                }

                _flags = v;
            }
        }

        public bool CopyFunction
        {
            get
            {
                // Tests bit 2 (value 4); the setter uses the PTOP_FLAG.cp mask.
                return (_flags >> 2 & 1u) != 0;
            }

            set
            {
                uint v = _flags & (~PTOP_FLAG.cp);
                if (value)
                {
                    v |= PTOP_FLAG.cp;
                }

                _flags = v;
            }
        }

        public bool MonoChromeFunction
        {
            get
            {
                return (_flags >> 1 & 1u) != 0;
            }

            set
            {
                uint v = _flags & (~2u);
                if (value)
                {
                    v |= 2u;
                }

                _flags = v;
            }
        }

        public bool ExportFunction
        {
            get
            {
                return (_flags >> 3 & 1u) != 0;
            }

            set
            {
                uint v = _flags & (~8u);
                if (value)
                {
                    v |= 8u;
                }

                _flags = v;
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only this path unloads the license, passing true for exitappli, and ends the
            // runtime; Dispose(false) releases nothing.
            if (disposing)
            {
                UnLoadLicense(true);
                PToP_Done();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
