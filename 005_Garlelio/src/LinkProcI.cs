using System;


namespace Garlelio
{
    public class LinkProcI : IDisposable
    {
        LinkProcI_LicenseInfo autoris;
        UInt32 _forceversion = 0;
        bool _exception = true;
        bool _inited = false;
        UInt32 _flags = 0;
        int _error = 0;
        bool _loaddefaultiffail = false;
        License _lic;
        LinkProcI_ErrorChild _errorchild;


        unsafe void* hLic;
        unsafe TLICENSE_LP_INFO* lic_lp;

        public LinkProcI()
		{
			_error=0;
            _forceversion = 0;
            _loaddefaultiffail = false;
            _flags = 0;
            _exception = true;
            autoris = null;
		}
    
    
  
    
    /// <summary>
    /// The license is unloaded first, before the native info strings and struct are deleted.
    /// </summary>
    unsafe void Free()
    {
        UnLoadLicense(true);
        Module1.delete<sbyte>(lic_lp->pCompanyName);
		Module1.delete<sbyte>(lic_lp->pCustomerName);
		Module1.delete(lic_lp);
    }


        /// <summary>
        /// Sets a static flag on Module1, so it affects every instance. Returns its argument.
        /// </summary>
        public bool setnatif(bool b)
        {
            Module1.sapi_natif = b;
            return b;
        }
        /// <summary>
        /// Only stores the values. Always returns true.
        /// </summary>
        public bool SetVersion(UInt32 ver, bool loaddefaultiffail)
        {
            _forceversion = ver;
            _loaddefaultiffail = loaddefaultiffail;
            return true;
        }


        unsafe public bool UnLoadLicense(bool exitappli)
        {
            void* h;
            bool b = false;

            h = _lic.Handle.ToPointer();
            // Both null and -1 mean no license is loaded. The handle is zeroed after unloading, so
            // a second call returns false without unloading again.
            if (h != null && h != ((void*)-1))
            {
                b = Module1.LP_CommonUnloadLicense(h, exitappli);
                _lic.Handle = System.IntPtr.Zero;
            }

            return b;

        }







        public LinkProcI_LicenseInfo Authorization()
        {
            return autoris;
        }








        public bool Done()
        {
            return Module1.LP_UnLoad();
        }



        /// <summary>
        /// Read and write, zero after construction. It holds whatever value was last assigned.
        /// </summary>
        public int GetWindowsError
        {
            get
            {
                return _error;
            }
            set
            {
                _error = value;
            }
        }

        public bool Inited
        {
            get
            {
                return _inited;
            }
        }

        public License License
        {
          get
          {
            return _lic;
          }
          set
          {
            _lic=value;
          }
        }

        public bool LicenseRequired
        {
            get
            {
                return Module1.LP_IsLicenseRequired();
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
        public LinkProcI_ErrorChild LastErrorChild
        {
            get
            {
                return _errorchild;
            }
        }


        /// <summary>
        /// Comes from a Module1 field, unlike Version, which asks the native library.
        /// </summary>
        public UInt32 ClassVersion()
        {
            return Module1.classversion;
        }
        public UInt32 Version()
        {
            return Module1.LP_Version();
        }



        unsafe public bool ShowLicense()
        {
            // The handle is passed as is, even when it is zero.
            return Module1.LP_ShowLicense(_lic.Handle.ToPointer());
        }
        



        protected virtual void Dispose(bool disposing)
        {
          if (disposing==true)
          {
            Free();
          }
      
		}


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

    }



}
