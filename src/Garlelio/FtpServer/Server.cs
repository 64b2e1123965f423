using System;
using System.IO;
using System.Runtime.InteropServices;
using Garlelio.Disk.FileSystem.HandlerV1;

namespace Garlelio.FtpServer
{
    /// <summary>
    /// An FTP server. The engine speaks the protocol and calls back through Module1's f* callbacks;
    /// a subclass answers each request in its Trigger* methods, whose defaults answer
    /// Status.NotImplemented or do nothing. The Status a trigger returns is the client's reply.
    /// </summary>
    public class Server : IDisposable
    {
        private LicenseInfo autoris;
        private License _lic;
        private int _error;
        private string _address = "127.0.0.1";
        private int _port = 21;
        private string _welcome = "FTP server ready.";
        private GCHandle _rootHandle;
        private unsafe void* hServer;

        public Server()
        {
            autoris = null;
            _error = 0;
        }

        /// <summary>
        /// Loads and starts the engine on Address and Port. Returns false when it is already
        /// started or the engine cannot start (the port is busy…); GetWindowsError tells why.
        /// </summary>
        public unsafe bool Start()
        {
            if (hServer != null)
            {
                _error = 1247; // ERROR_ALREADY_INITIALIZED
                return false;
            }
            if (!Module1.FTPS_Load(0u, false, false))
            {
                _error = (int)Module1.GetLastError();
                return false;
            }
            // The engine calls back with this handle until Stop, which frees it.
            _rootHandle = GCHandle.Alloc(this);
            _FTP_HEADER header;
            header.root = GCHandle.ToIntPtr(_rootHandle).ToPointer();
            header.address = Module1.cs(_address);
            header.port = _port;
            header.welcome = Module1.cs(_welcome);
            hServer = Module1.FTPS_Init(&header);
            Module1.freecs(header.address);
            Module1.freecs(header.welcome);
            if (hServer == null)
            {
                _error = (int)Module1.GetLastError();
                _rootHandle.Free();
                Module1.FTPS_UnLoad();
                return false;
            }
            _error = 0;
            return true;
        }

        /// <summary>
        /// Stops the engine: the port is freed and no trigger is called any more.
        /// </summary>
        public unsafe bool Stop()
        {
            if (hServer == null)
            {
                return false;
            }
            bool done = Module1.FTPS_Done(hServer);
            hServer = null;
            _rootHandle.Free();
            Module1.FTPS_UnLoad();
            return done;
        }

        public unsafe bool UnLoadLicense(bool exitappli)
        {
            bool b = false;
            void* h = _lic.Handle.ToPointer();
            // Null and -1 both mean no licence; the handle is cleared once unloaded.
            if (h != null && h != (void*)-1)
            {
                b = Module1.FTPS_UnLoadLicenseV4(h, exitappli);
                _lic.Handle = IntPtr.Zero;
            }
            return b;
        }

        public LicenseInfo Authorization()
        {
            return autoris;
        }

        public uint Version()
        {
            return Module1.FTPS_Version();
        }

        public uint ClassVersion()
        {
            return Module1.classversion;
        }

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

        public bool LicenseRequired
        {
            get
            {
                return Module1.FTPS_LicenseIsRequired();
            }
        }

        public int GetWindowsError
        {
            get
            {
                return _error;
            }
        }

        /// <summary>
        /// Address to listen on (a setting; 127.0.0.1 unless set), read by Start.
        /// </summary>
        public string Address
        {
            get
            {
                return _address;
            }
            set
            {
                _address = value;
            }
        }

        public int Port
        {
            get
            {
                return _port;
            }
            set
            {
                _port = value;
            }
        }

        public string Welcome
        {
            get
            {
                return _welcome;
            }
            set
            {
                _welcome = value;
            }
        }

        /// <summary>
        /// A client connected from address; what it returns is the client object that every later
        /// trigger of that client receives.
        /// </summary>
        public virtual object TriggerConnect(string address)
        {
            return null;
        }

        public virtual Status TriggerLogin(object client, string user, string password)
        {
            return Status.NotImplemented;
        }

        /// <summary>
        /// The entries of the directory path, for LIST and NLST.
        /// </summary>
        public virtual Status TriggerGetList(object client, string path, out TPSetList1[] list)
        {
            list = null;
            return Status.NotImplemented;
        }

        public virtual Status TriggerOpenFile(object client, string name, out object file)
        {
            file = null;
            return Status.NotImplemented;
        }

        public virtual Status TriggerCreateFile(object client, string name, out object file, bool overwrite)
        {
            file = null;
            return Status.NotImplemented;
        }

        /// <summary>
        /// Hands back at most size bytes in data; no data, or none left, ends the file.
        /// </summary>
        public virtual Status TriggerReadFile(object client, object file, out Stream data, uint size)
        {
            data = null;
            return Status.NotImplemented;
        }

        public virtual Status TriggerWriteFile(object client, object file, Stream data, uint size, out uint written)
        {
            written = 0u;
            return Status.NotImplemented;
        }

        public virtual void TriggerSeekFile(object client, object file, ulong offset)
        {
        }

        public virtual void TriggerCloseFile(object client, object file)
        {
        }

        public virtual void TriggerGetFileSize(object client, object file, out ulong size)
        {
            size = 0uL;
        }

        public virtual void TriggerGetFileSize(object client, string name, out ulong size)
        {
            size = 0uL;
        }

        /// <summary>
        /// The Windows attributes of name (0x10 for a directory); 0xFFFFFFFF when it does not exist.
        /// </summary>
        public virtual uint TriggerGetFileAttribute(object client, string name)
        {
            return 0xFFFFFFFFu;
        }

        public virtual Status TriggerDeleteFile(object client, string name)
        {
            return Status.NotImplemented;
        }

        public virtual Status TriggerDeleteDirectory(object client, string name)
        {
            return Status.NotImplemented;
        }

        public virtual Status TriggerCreateDirectory(object client, string name)
        {
            return Status.NotImplemented;
        }

        public virtual Status TriggerRenameFile(object client, string oldName, string newName)
        {
            return Status.NotImplemented;
        }

        public virtual void TriggerLog(object client, string text)
        {
        }

        public virtual void TriggerLogOut(object client, string userName)
        {
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Stop();
                UnLoadLicense(true);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
