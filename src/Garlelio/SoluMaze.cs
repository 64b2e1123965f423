/*
 * Wraps a native maze-solving engine, reached through Module1, in a disposable object. The object
 * holds the grid size, start and end points, zoom, and an option bitmask that the boolean
 * properties read and write. Init must succeed before Solver, WorkFamily, Vec, IsFindCellAvailable
 * or KM_Create do any work, and each checks both the engine's own state and _inited. Solving calls
 * pin this object with a GCHandle for the length of the native call; Vec also parks its lists in
 * fields so that linkvec can resolve indexes during callbacks. A failed engine call goes through
 * echec, which stores both error codes and throws when Exception is true; otherwise callers only
 * get false or null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Drawing;
using System.ComponentModel;

namespace Garlelio
{
    public partial class SoluMaze : IDisposable
    {
        /// <summary>
        /// Last Win32 error code read from the engine after a failure. Callers can also overwrite
        /// it through GetWindowsError.
        /// </summary>
        int _error;
        /// <summary>
        /// Engine-specific error code. It is written only by echec, and StringErrorSoluMaze turns
        /// it into text.
        /// </summary>
        int _sl_error;
        int _width, _height;
        /// <summary>
        /// _exception chooses between throwing and returning false or null on failure. _inited
        /// becomes true only after a successful Init.
        /// </summary>
        bool _exception, _inited, _enablesvs;
        int _zoomx, _zoomy;
        /// <summary>
        /// Option bitmask passed to the engine. The constructor starts it at 0x00040000, the bit
        /// DebugError_87 reads, so that option is on by default.
        /// </summary>
        uint _flags;
        Point _start;
        Point _end;
        /// <summary>
        /// Authorization returns this field unchanged; the constructor sets it to null.
        /// </summary>
        SoluMaze_LicenseInfo autoris = null;
        /// <summary>
        /// Version and fallback choice recorded by SetVersion and read only by Init.
        /// </summary>
        private uint _forceversion = 0;
        private bool _loaddefaultiffail = false;

        // License
        public License _lic;

        /// <summary>
        /// Clears the mask bits, then sets them again only if fix is true. Example: value = 0x0F, mask
        /// = 0x06, fix = false gives 0x09.
        /// </summary>
        uint SetBits(uint value, uint mask, [MarshalAs(UnmanagedType.Bool)] bool fix)
        {
            value = value & ~mask; if ((fix)) { value = value | mask; } return value;
        }
        /// <summary>
        /// Same clear-then-set step as SetBits, but applied to _flags. Example: from _flags =
        /// 0x00040000, SetFlags(0x1004, true) gives 0x00041004, and a following SetFlags(0x1004,
        /// false) gives 0x00040000 again.
        /// </summary>
        void SetFlags(uint mask, [MarshalAs(UnmanagedType.Bool)] bool fix)
        {
            uint value = _flags & ~mask; if ((fix)) { value = value | mask; } _flags = value;

        }
        [return: MarshalAs(UnmanagedType.Bool)]
        bool HasBits(uint value, uint mask) {
            // True only when every bit of mask is set in value, so a zero mask always gives true.
            return (value & mask) == mask;
        }
        [return: MarshalAs(UnmanagedType.Bool)]
        bool HasFlags(uint mask) {
            // Same all-bits test against _flags. Diagonal's getter tests only 0x4 with it, even
            // though its setter writes 0x1004.
            return (_flags & mask) == mask;
        }

        [return: MarshalAs(UnmanagedType.Bool)]
        public unsafe bool ShowLicense()
        {
            // The handle is read from _lic on each call, so after UnLoadLicense it is zero.
            return Module1.SoluMaze_ShowLicense((void*)_lic.Handle);
        }
        public SoluMaze() 
        {
            _error = 0;
            _sl_error = 0;
            _forceversion = 0;
            _loaddefaultiffail = false;
            _flags = 0x00040000;
            _enablesvs = false;

            // valeur par defaut
            _exception = true;
            autoris = null;
        }
        private void Release()
        {
            UnLoadLicense(true);
            Module1.SoluMaze_Done();
        }
        [return: MarshalAs(UnmanagedType.Bool)]
        public bool setnatif([MarshalAs(UnmanagedType.Bool)]bool b) {
            // Writes a field on Module1 rather than on this instance, then returns b unchanged.
            Module1.sapi_natif = b; return b; 
        }
        [return: MarshalAs(UnmanagedType.Bool)]
        public bool SetVersion(uint  ver , [MarshalAs (UnmanagedType.Bool )]bool loaddefaultiffail)
        {
            // Only stored here. Init reads these values, and Init never loads the engine twice, so
            // a call after a successful Init has no effect.
            _forceversion = ver;
            _loaddefaultiffail = loaddefaultiffail;
            return true;
        }
        [return: MarshalAs(UnmanagedType.Bool)]
        public unsafe bool UnLoadLicense([MarshalAs (UnmanagedType.Bool )]bool exitappli)
        {
            void* h;
            bool retourne = false;

            h = (void*)(System.IntPtr)_lic.Handle;
            // A null or all-ones (-1) handle means no license is loaded, and false is returned.
            // Clearing the handle after unloading means a second call, such as Dispose after
            // Release, returns false without calling the engine again.
            if ((h!=null)&&(h!=((void *)-1))) {
                retourne = Module1.SoluMaze_UnLoadLicense(h, exitappli);
                // nullifier le handle ici
                _lic.Handle = System.IntPtr.Zero;
            }
            return retourne;
        }
        public SoluMaze_LicenseInfo Authorization()
        {
            return autoris;
        }
        // propriete
        public int GetWindowsError
        {
            get 
            {
                return _error;
            }
            set { _error = value; }
        }
        public int GetSoluMazeError
        {
            get { return _sl_error; }
        }
        [return: MarshalAs(UnmanagedType.Bool)]
        public bool Inited { get { return _inited; } }
        
        public License License
        {
            get { return _lic; }
            set { _lic = value; }
        }
        public Point Start
        {
            get { return _start; }
            set { _start = value; }
        }
        public Point End
        {
            get { return _end; }
            set { _end = value; }
        }
        public int ZoomX
        {
            get { return _zoomx; }
            set { _zoomx = value; }
        }
        public int ZoomY {
            get { return _zoomy; }
            set { _zoomy = value; }
        }
        public int Width {
            get { return _width; }
            set { _width = value; }
        }
        public int Height {
            get { return _height; }
            set { _height = value; }
        }
        public uint Flags
        {
            get { return _flags; }
            set { _flags = value; }
        }
        [return: MarshalAs(UnmanagedType.Bool)]
        public bool LicenseRequired
        {
            get {
                // Each capability property asks the engine on every read; nothing is cached in
                // this object.
                return Module1.SoluMaze_License_Required();
            }
        }
        [return: MarshalAs (UnmanagedType.Bool )]
        public bool SupportKeepMap
        {
            get {
                return Module1.SoluMaze_KM_Builted();
            }
        }
        [return: MarshalAs(UnmanagedType.Bool)]
        public bool SupportResource
        {
            get
            {
                return Module1.SoluMaze_RC_Builted();
            }
        }
        [return: MarshalAs(UnmanagedType.Bool)]
        public bool SupportFindCells
        {
            get
            {
                return Module1.SoluMaze_FindCells_Builted();
            }
        }
        [return: MarshalAs(UnmanagedType.Bool)]
        public bool SVS
        {
            get { return _enablesvs; }
            set { _enablesvs = value; }
        }
        [return: MarshalAs (UnmanagedType.Bool )]
        public bool Exception
        {
            get { return _exception;}
            set { _exception = value; }
        }
        [return: MarshalAs (UnmanagedType.Bool )]
        public bool Obstacle
        {
            // Obstacle and Brain share bit 0x2, so they are two names for one option.
            get { return HasFlags(0x00000002); }
            set { SetFlags(0x00000002, value); }
        }
        [return: MarshalAs (UnmanagedType.Bool )]
        public bool Brain
        {
            get { return HasFlags(0x00000002); }
            set { Obstacle = value; }
        }

        [return: MarshalAs (UnmanagedType.Bool )]
        public bool Diagonal
        {
            // The getter tests only 0x4, but the setter sets or clears 0x1004 together. Example:
            // Diagonal = true on flags 0 gives 0x1004, and Diagonal still reads true if 0x1000 is
            // later cleared through Flags.
            get { return HasFlags(0x00000004); }
            set { SetFlags(0x00001004, value); }
        }
        [return: MarshalAs (UnmanagedType.Bool )]
        public bool Straight
        {
            get { return HasFlags(0x00000400); }
            set { SetFlags(0x00000400, value); }
        }
        [return: MarshalAs(UnmanagedType.Bool)]
        public bool Bend
        {
            get { return HasFlags(0x00000010); }
            set { SetFlags(0x00000010, value); }
        }
        [return: MarshalAs(UnmanagedType.Bool)]
        public bool SimpleVector
        {
            get { return HasFlags(0x00010000); }
            set { SetFlags(0x00010000, value); }
        }
        [return: MarshalAs(UnmanagedType.Bool)]
        public bool EcoMemory
        {
            get { return HasFlags(0x00000080); }
            set { SetFlags(0x00000080, value); }
        }
        [return: MarshalAs(UnmanagedType.Bool)]
        public bool FindCell
        {
            get { return HasFlags(0x00080000); }
            set { SetFlags(0x00080000, value); }
        }
        [return: MarshalAs(UnmanagedType.Bool)]
        public bool FindCellOrder
        {
            get { return HasFlags(0x00200000); }
            set { SetFlags(0x00200000, value); }
        }
        [return: MarshalAs(UnmanagedType.Bool)]
        public bool Sign
        {
            get { return HasFlags(0x00020000); }
            set { SetFlags(0x00020000, value); }
        }
        [return: MarshalAs(UnmanagedType.Bool)]
        public bool DebugError_87
        {
            // The constructor sets this bit, so the option stays on until set to false.
            // DebugError_InvalidParameter reads and writes the same bit.
            get { return HasFlags(0x00040000); }
            set { SetFlags(0x00040000, value); }
        }
        [return: MarshalAs(UnmanagedType.Bool)]
        public bool DebugError_InvalidParameter
        {
            get { return HasFlags(0x00040000); }
            set { DebugError_87 = value; }
        }
        
        public unsafe String StringErrorSoluMaze
        {
            get
            {
                // Converts the engine's text for the last stored engine error code into a managed
                // string.
                return new string(Module1.SoluMaze_ErrorDenied2Pchar(_sl_error));
            }
        }

        public uint ClassVersion()
        {
            // Comes from Module1.classversion, unlike Version, which queries the loaded engine.
            return Module1.classversion;
        }
        // voici la version
        public uint Version()
        {
            return Module1.SoluMaze_Ver();
        }

        // function SoluMaze resoud
        [return: MarshalAs(UnmanagedType.Bool)]
        public bool Solver(SoluMaze_Resource resource, SoluMaze_Map map)
        {
            // ORed into _flags on every call, so these bits reach the engine for Solver whatever
            // the boolean properties hold.
            const uint default_msk = 0x00000069;
    
            return _Solver(
                _flags | default_msk,
                resource, map);
        }
        [return: MarshalAs (UnmanagedType.Bool )]
        public bool IsFindCellAvailable()
        {
            bool retourne = false;

            // Both the engine's state and this instance's _inited must be true. Otherwise false is
            // returned, or an exception is thrown when Exception is true.
            if ((Module1.SoluMaze_Inited() == true) && ( _inited == true))
            {
                retourne = Module1.SoluMaze_Is_FindCell();
            }
            else
            { if ((_exception == true)) { throw new SoluMaze_Exception("Not initialized"); } }
            return retourne;
        }
        public List<Point> WorkFamily(
            SoluMaze_Resource resource, SoluMaze_Map map )
        {
            List<Point> retourne = null;

            // execution
            if ((Module1.SoluMaze_Inited() == true) && (_inited == true))
            {
                // Initialization is checked here because _WorkFamily does not check it. The flags
                // get 0x61 ORed in, and nocells is passed as false.
                retourne  = _WorkFamily((int)_flags | 0x00000061, false ,resource, map);
            }
            else
            {
                if ((_exception == true)) { throw new SoluMaze_Exception("Not initialized");}
            }
            return retourne;
        }
        [return: MarshalAs(UnmanagedType.Bool)]
        public bool Vec( 
            object param , 
            List < SoluMaze_Vec > emitter ,
            List<SoluMaze_Vec> receiver,
             SoluMaze_Resource resource,  SoluMaze_Map map )
        {            
            // Forwards the call unchanged. Links arrive through Trigger_LinkVecCentral, and
            // families are written back into the SoluMaze_Vec items.
            return Routing(param , emitter , receiver, resource , map);
        }

        public unsafe String ErrorSoluMaze2String(int error)
        {
            return new string(Module1.SoluMaze_ErrorDenied2Pchar(error));
        }

        public void MiscException(String s, int errwin, int codeerrorlicence, int codeerrorinvalidparameter)
        {
            // When Exception is false every branch is skipped and the method returns normally,
            // leaving the stored error codes for callers to read.
            if (_exception)
            {
                // on regarde si l'erreur SOLUMAZE
                if (errwin == 0x00000057) {
                    throw new SoluMaze_Exception("Invalid Parameter on call function '" + s + "' errorcode: '" + codeerrorinvalidparameter + "'");
                }
                if (errwin == 0x00000005) {
                    throw new SoluMaze_Exception(
                    "SoluMaze function " + "'" + s +
                    "' has denied with error (" + ErrorSoluMaze2String(codeerrorlicence) +
                    ") license error: '" + codeerrorlicence + "'" 
                    );
                }
                else
                {
                    // Win32Exception(int) supplies the system message text for the code.
                    String msgsys=  new Win32Exception(errwin).Message;
                    throw new SoluMaze_Exception(
                        "Failure SoluMaze function " + "'" + s +
                        "' with error code '" + errwin + "' -> " +
                        "(" + msgsys + ")"
                    );
                }

            }
        }
        /// <summary>
        /// Three-argument form used by echec and Init. It sorts codes the same way as the
        /// four-argument form, but the invalid-parameter message carries no extra code.
        /// </summary>
        public void MiscException(String s, int errwin, int errorlicence)
        {
            if (_exception)
            {
                // on regarde si l'erreur SOLUMAZE
                if (errwin == 0x00000057)
                {
                    throw new SoluMaze_Exception ("Invalid Parameter on call function '" + s + "'");
                }
                else
                {
                    if (errwin == 0x00000005)
                    {
                        throw new SoluMaze_Exception(
                       "SoluMaze function " + "'" + s +
                       "' execution has denied with error (" + ErrorSoluMaze2String(errorlicence) +
                       ") license error: '" + errorlicence + "'"
                    );
                    }
                    else
                    {
                        String  msgsys = new Win32Exception(errwin).Message;
                        throw new SoluMaze_Exception(
                             "Failure SoluMaze function " + "'" + s +
                             "' with error code '" + errwin + "' -> " +
                             "(" + msgsys + ")");
                    }

                }
            }
        }
        public void errnotinitialized()
        {
            // Throws only when Exception is true; otherwise the caller's null or false return is
            // the only sign of failure.
            if (_exception)
            {
                throw new SoluMaze_Exception("Not initialized");
            }
        }
        public void exceptionnotkmminited()
        {
            if (_exception)
            {
                throw new SoluMaze_Exception("KeepMap Solumaze is not initialized");
            }
        }
        // demarrage du runtime
        [return: MarshalAs(UnmanagedType.Bool)]
        public bool Init()
        {
            // Already started: the runtime is not started a second time.
            if (_inited == true)
            {
                // With Exception false, a second Init reports success without reinitializing the
                // engine.
                if (_exception) { throw new SoluMaze_Exception("API already initialized"); }
                return true;
            }

            // The version asked for with SetVersion is loaded, falling back as set there, so
            // SetVersion must come before Init.
            bool b = Module1.SoluMaze_Init(_forceversion, _loaddefaultiffail);
            // On failure only the Win32 error is refreshed and reported, with license code 0.
            // Unlike echec, this does not update _sl_error.
            if (b == false)
            {
                _error = (int)Module1.SoluMaze_GetWin32Error();
                MiscException("SoluMaze_Init", _error, 0);
            }
            // _inited mirrors the result, so a failed Init can be retried.
            _inited = b;
            return b;
        }

        // carte gardee de Width x Height cellules ouvertes
        public unsafe SoluMaze_Map KM_Create()
        {
            SoluMaze_Map retourne = null;
            if ((Module1.SoluMaze_Inited() == true) && (_inited == true))
            {
                // Uses the current Width and Height, so set both before creating the map. The
                // resulting SoluMaze_Map wraps the handle and keeps a reference to this object.
                void* h = Module1.SoluMaze_KM_Create(_width, _height);
                echec(h != null, "SoluMaze_KM_Create");
                if (h != null) { retourne = new SoluMaze_Map(this, (IntPtr)h); }
            }
            else { errnotinitialized(); }
            return retourne;
        }

        // The engine calls back into the Trigger_* methods through Module1's sl* callbacks, with a
        // GCHandle to this object as their param.
        [return: MarshalAs(UnmanagedType.Bool)]
        unsafe bool _Solver(uint flags, SoluMaze_Resource resource, SoluMaze_Map map)
        {
            bool retourne = false;
            if ((Module1.SoluMaze_Inited() == true) && (_inited == true))
            {
                // The handle keeps this object reachable and gives the engine a pointer to it. It
                // is freed in finally even if the native call throws, so it is valid only during
                // the call.
                GCHandle h = GCHandle.Alloc(this);
                try
                {
                    // resource and map become null pointers when absent or not ready; see hrc and
                    // hkm.
                    retourne = Module1.SoluMaze_Solver((void*)GCHandle.ToIntPtr(h), flags, _width, _height,
                        _start.X, _start.Y, _end.X, _end.Y, hrc(resource), hkm(map));
                }
                finally { h.Free(); }
                // Error reporting runs after the handle is freed, so a thrown exception cannot
                // leak it.
                echec(retourne, "SoluMaze_Solver");
            }
            else { errnotinitialized(); }
            return retourne;
        }

        // nocells: the engine returns one point per family without numbering the cells.
        unsafe List<Point> _WorkFamily(int flags, [MarshalAs(UnmanagedType.Bool)] bool nocells,
            SoluMaze_Resource resource, SoluMaze_Map map)
        {
            List<Point> retourne = null;
            // The engine fills this through &count with the number of points in the returned
            // buffer.
            int count = 0;
            SOLUMAZE_VEC* pts;
            GCHandle h = GCHandle.Alloc(this);
            try
            {
                pts = Module1.SoluMaze_WorkFamily((void*)GCHandle.ToIntPtr(h), (uint)flags, nocells, _width, _height,
                    hrc(resource), hkm(map), &count);
            }
            finally { h.Free(); }
            // A null buffer counts as failure. Otherwise count points are copied into managed
            // Points and the native buffer is released with Module1.delete, so the list does not
            // depend on engine memory.
            echec(pts != null, "SoluMaze_WorkFamily");
            if (pts != null)
            {
                retourne = new List<Point>(count);
                for (int i = 0; i < count; i++) { retourne.Add(new Point(pts[i].X, pts[i].Y)); }
                Module1.delete(pts);
            }
            return retourne;
        }

        /// <summary>
        /// Valid only during a Routing call. linkvec reads these fields when the engine calls back,
        /// and Routing clears them in its finally block.
        /// </summary>
        object _vecparam;
        List<SoluMaze_Vec> _vecemitter, _vecreceiver;

        // Each receiver is linked to an emitter of its family through Trigger_LinkVecCentral, and
        // every emitter and receiver gets its family in FamilySource (0 on a closed cell).
        [return: MarshalAs(UnmanagedType.Bool)]
        unsafe bool Routing(object param, List<SoluMaze_Vec> emitter, List<SoluMaze_Vec> receiver,
            SoluMaze_Resource resource, SoluMaze_Map map)
        {
            bool retourne = false;
            if ((Module1.SoluMaze_Inited() == true) && (_inited == true))
            {
                // emitter and receiver must be non-null, since their Count is read. Each list is
                // copied into a native array in the same order, so engine indexes match list
                // indexes.
                SOLUMAZE_VEC* pe = tovec(emitter), pr = tovec(receiver);
                // Must be set before the native call, because callbacks that arrive during it go
                // through linkvec.
                _vecparam = param; _vecemitter = emitter; _vecreceiver = receiver;
                GCHandle h = GCHandle.Alloc(this);
                try
                {
                    retourne = Module1.SoluMaze_Vec((void*)GCHandle.ToIntPtr(h), _flags, _width, _height,
                        pe, emitter.Count, pr, receiver.Count, hrc(resource), hkm(map));
                }
                finally { h.Free(); _vecparam = null; _vecemitter = _vecreceiver = null; }
                // Families are copied back even when the call failed, and before the native arrays
                // are freed. Every item's FamilySource is therefore overwritten with what the
                // engine left, starting from 0.
                for (int i = 0; i < emitter.Count; i++) { emitter[i].FamilySource = pe[i].Family; }
                for (int i = 0; i < receiver.Count; i++) { receiver[i].FamilySource = pr[i].Family; }
                Module1.delete(pe);
                Module1.delete(pr);
                // echec runs last, so an exception is thrown only after both native arrays are
                // freed and every FamilySource is set.
                echec(retourne, "SoluMaze_Vec");
            }
            else { errnotinitialized(); }
            return retourne;
        }
        [return: MarshalAs(UnmanagedType.Bool)]
        internal bool linkvec(int central, int receiver)
        {
            // central and receiver are indexes into the lists saved by Routing; outside a Routing
            // call those fields are null.
            return Trigger_LinkVecCentral(_vecparam, _vecemitter[central], _vecreceiver[receiver]);
        }
        static unsafe SOLUMAZE_VEC* tovec(List<SoluMaze_Vec> l)
        {
            // Requests Count × sizeof(SOLUMAZE_VEC) bytes from Module1, so an empty list gives a
            // zero-byte request. The caller owns the array and frees it with Module1.delete.
            SOLUMAZE_VEC* v = (SOLUMAZE_VEC*)Module1.@new((uint)(l.Count * sizeof(SOLUMAZE_VEC)));
            for (int i = 0; i < l.Count; i++) { v[i].X = l[i].X; v[i].Y = l[i].Y; v[i].Family = 0; }
            return v;
        }
        /// <summary>
        /// A resource is passed only when IsResource1 is true, and a map only when IsMapTaked is
        /// true; otherwise the engine receives null.
        /// </summary>
        static unsafe void* hrc(SoluMaze_Resource r) { return (r != null && r.IsResource1) ? r.Handle.ToPointer() : null; }
        static unsafe void* hkm(SoluMaze_Map m) { return (m != null && m.IsMapTaked) ? m.Handle.ToPointer() : null; }

        // After a failed engine call: keeps its errors and reports them through MiscException.
        void echec([MarshalAs(UnmanagedType.Bool)] bool ok, String s)
        {
            // Does nothing on success. On failure both codes are refreshed before MiscException
            // decides whether to throw.
            if (ok == false)
            {
                _error = (int)Module1.SoluMaze_GetWin32Error();
                _sl_error = Module1.SoluMaze_GetError();
                MiscException(s, _error, _sl_error);
            }
        }

        #region virtuel

        // callback virtuel
        [return: MarshalAs(UnmanagedType.Bool)]
        public virtual bool Trigger_CountSolve(int c) { return true; }

        [return: MarshalAs(UnmanagedType.Bool)]
        public virtual bool Trigger_AddPointSolve(Point pnt) { return false; }

        [return: MarshalAs(UnmanagedType.Bool)]
        public virtual bool Trigger_IsAccessible(Point pnt)
        {
            return true;
        }
        public virtual SoluMaze_Cells1 Trigger_GetCells(Point pnt)
        {
            // Every point gets the cell kind SoluMaze_Cells1.slmaze by default.
            return SoluMaze_Cells1.slmaze;
        }
        [return: MarshalAs(UnmanagedType.Bool)]
        public virtual bool Trigger_DrawSolution( Point pde, Point pa) { return true; }

        [return: MarshalAs(UnmanagedType.Bool)]
        public virtual bool Trigger_GetVector(Point pnt, out bool VctX, out bool VctY)
        {
            // Both out values default to false, and the call returns false.
            VctX = false;
            VctY = false;
            return false;
        }
        [return: MarshalAs(UnmanagedType.Bool)]
        public virtual bool Trigger_SetCellFamily(Point pde, int family) { return false; }

        [return: MarshalAs(UnmanagedType.Bool)]
        public virtual bool Trigger_LinkVecCentral(object obj, SoluMaze_Vec central, SoluMaze_Vec receiver)
        {
            return false;
        }

        // destructeur
        protected virtual void Dispose([MarshalAs(UnmanagedType.Bool)]bool disposing)
        {
            // Only the disposing path releases anything; with disposing false nothing happens.
            if (disposing)
            {
                // suppression du membre
                UnLoadLicense(true);
                // The license is unloaded before the native library is shut down, in the same
                // order as Release().
                Module1.SoluMaze_Done();
            }
        }
        public void Dispose()
        {
            Dispose(true);
            // Tells the garbage collector not to run a finalizer for this object after explicit
            // disposal.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
