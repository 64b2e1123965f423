/*
 * Wraps a native link runtime reached through Module1 and ties named channels to server and client
 * objects. The constructor allocates a zeroed licence block. SetVersion stores the version and
 * fallback flag that Init passes to LP_Init. OpenServer and Connect open channels and hand the
 * native handles to the server or client. Failures keep GetLastError in _error; when Exception is
 * true they throw LinkProcI_Exception, otherwise they return false. Dispose unloads the licence
 * handle and frees the block, while Done unloads the runtime separately.
 */
using System;


namespace Garlelio
{
    public class LinkProcI : IDisposable
    {
        /// <summary>
        /// Returned as is by Authorization; the constructor sets it to null.
        /// </summary>
        LinkProcI_LicenseInfo autoris;
        /// <summary>
        /// Version handed to LP_Init; it stays 0 unless SetVersion changes it.
        /// </summary>
        UInt32 _forceversion = 0;
        /// <summary>
        /// True by default: Init, OpenServer and Connect then throw instead of returning false, and
        /// Connect passes the setting on to each client.
        /// </summary>
        bool _exception = true;
        /// <summary>
        /// Set only by a successful Init, so a later Init throws or returns true without calling
        /// LP_Init again.
        /// </summary>
        bool _inited = false;
        UInt32 _flags = 0;
        /// <summary>
        /// Windows error code kept by the last failed Init or channel open, and exposed through
        /// GetWindowsError.
        /// </summary>
        int _error = 0;
        bool _loaddefaultiffail = false;
        License _lic;
        /// <summary>
        /// Becomes Channel only through ChannelFailure; until then it holds the enum's default
        /// value.
        /// </summary>
        LinkProcI_ErrorChild _errorchild;


        unsafe void* hLic;
        unsafe TLICENSE_LP_INFO* lic_lp;

        unsafe public LinkProcI()
		{
            // The licence information block that Free releases.
            lic_lp = (TLICENSE_LP_INFO*)Module1.@new((uint)sizeof(TLICENSE_LP_INFO));
            // Zeroing leaves both name pointers null until something fills them.
            Module1.memset(lic_lp, 0, (uint)sizeof(TLICENSE_LP_INFO));
			_error=0;
            _forceversion = 0;
            _loaddefaultiffail = false;
            _flags = 0;
            _exception = true;
            autoris = null;
		}
    
    
  
    
    unsafe void Free()
    {
        // A second Dispose finds the block already released.
        if (lic_lp == null) return;
        // The licence handle is unloaded, with exitappli true, before its information block is
        // freed.
        UnLoadLicense(true);
        Module1.delete<sbyte>(lic_lp->pCompanyName);
		Module1.delete<sbyte>(lic_lp->pCustomerName);
		Module1.delete(lic_lp);
        lic_lp = null;
    }


        public bool setnatif(bool b)
        {
            // Sets a flag in Module1 that every instance shares, and echoes the value back.
            Module1.sapi_natif = b;
            return b;
        }
        /// <summary>
        /// Only stores the values, which take effect at the next Init that reaches LP_Init.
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
            // Both null and -1 mean there is no handle. Zeroing the handle afterwards makes a
            // second call return false without unloading again.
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
        /// Starts the runtime with the version given to SetVersion. The Windows error of a failed
        /// start is kept for GetWindowsError.
        /// </summary>
        unsafe public bool Init()
        {
            if (_inited)
            {
                if (_exception)
                {
                    throw new LinkProcI_Exception("API already initialized");
                }
                return true;
            }
            // A failed start leaves _inited false, so a later Init tries LP_Init again.
            bool started = Module1.LP_Init(_forceversion, _loaddefaultiffail);
            if (!started)
            {
                _error = (int)Module1.GetLastError();
                if (_exception)
                {
                    // Code 2 gets the not-installed message; any other code is appended to the
                    // general failure message.
                    if (_error == 2)
                    {
                        throw new LinkProcI_Exception("API Runtime/LinkProcI not installed");
                    }
                    throw new LinkProcI_Exception("API Runtime/LinkProcI initialization failure with error code:" + _error.ToString());
                }
            }
            _inited = started;
            return started;
        }

        /// <summary>
        /// Opens the named channel on which server answers the requests of the clients.
        /// </summary>
        unsafe public bool OpenServer(LinkProcI_Server server, string channel)
        {
            // The native copy of the channel name is freed right after the open call, whether or
            // not the open succeeded.
            sbyte* name = Module1.cs(channel);
            // Passes the server's GCHandle pointer along with the channel name.
            void* h = Module1.LP_srv_openchannel(name, server.Ptr);
            Module1.freecs(name);
            if (h == null)
            {
                return ChannelFailure("Open", channel);
            }
            server.SetHandle(h);
            return true;
        }

        /// <summary>
        /// Connects client to the server behind the named channel.
        /// </summary>
        unsafe public bool Connect(LinkProcI_Client client, string channel)
        {
            sbyte* name = Module1.cs(channel);
            void* h = Module1.LP_cli_openchannel(name, client.Ptr);
            Module1.freecs(name);
            if (h == null)
            {
                return ChannelFailure("Connection", channel);
            }
            client.SetHandle(h, _exception);
            return true;
        }

        /// <summary>
        /// Shared failure path for OpenServer and Connect. For example, a failed open of channel
        /// "x" with error 5 throws "Open of channel 'x' failed with error code:5" when exceptions
        /// are on.
        /// </summary>
        bool ChannelFailure(string what, string channel)
        {
            _error = (int)Module1.GetLastError();
            _errorchild = LinkProcI_ErrorChild.Channel;
            if (_exception)
            {
                throw new LinkProcI_Exception(what + " of channel '" + channel + "' failed with error code:" + _error.ToString());
            }
            return false;
        }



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

        /// <summary>
        /// UnLoadLicense and ShowLicense both use the Handle of this object.
        /// </summary>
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
            return Module1.LP_ShowLicense(_lic.Handle.ToPointer());
        }
        



        /// <summary>
        /// The native licence memory is released only when disposing is true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
          if (disposing)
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
