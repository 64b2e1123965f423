/*
 * Manages one native resource-control handle on behalf of a SoluMaze object. SetResource1 combines
 * the stored Flags with a cancel bit and a fixed mask, releases any handle already held and
 * creates a new one through SoluMaze_RC_Create; DeleteResource1, Done and Dispose release it
 * again. SetFlagCancel forwards a cancel signal to the live handle and reports failure, while
 * unsafeSetFlagCancel does the same silently. Every public operation first checks that both the
 * engine and the owning SoluMaze are initialised, and whether errors throw is decided by that
 * object's Exception flag.
 */
using System;
using System.Runtime.InteropServices;


namespace Garlelio
{
    // Managed Types
    public partial class SoluMaze_Resource : IDisposable
    {
        // Member Variables
        private unsafe void* _hrc;
        /// <summary>
        /// Cast to SoluMaze wherever it is used; its Exception flag decides whether errors here
        /// throw.
        /// </summary>
        private Object _sol;
        /// <summary>
        /// Extra creation flags ORed into the value SetResource1 passes on; a change affects only
        /// the next SetResource1.
        /// </summary>
        private UInt32 _flags;

        // Methods
        [return: MarshalAs( UnmanagedType.U1 )]
        private bool signalexceptifnoimpl( )
        {
            // Starts true, so builds that include resource control pass straight through.
            bool b = true;

            // When the native library reports resource control not built, this returns false, or
            // throws NotImplementedException if the owning SoluMaze has Exception set.
            if ( false == Module1.SoluMaze_RC_Builted( ) )
            {
                b = false;

                if ( ( ( SoluMaze )_sol ).Exception == true )
                {
                    throw new NotImplementedException( "Resource Control are not implemented of this version SoluMaze" );
                }
            }

            return b;
        }

        // Constructors
        public SoluMaze_Resource( Object s )
        {
            unsafe
            {
                // A new instance holds no resource until SetResource1 succeeds.
                _hrc = null;
                _sol = s;
            }
        }

        // Destructors
        private void ReleaseResource( )
        {
            Done( );
        }

        public void Done( )
        {
            unsafe
            {
                // Null and -1 both mean no resource and are never passed to SoluMaze_RC_Done.
                if ( default != _hrc &&
                     ( IntPtr )_hrc != new IntPtr( -1 ) )
                {
                    Module1.SoluMaze_RC_Done( _hrc );
                }

                // Reset unconditionally, so a repeated Done skips the native call.
                _hrc = null;
            }
        }

        // Properties
        public bool IsResource1
        {
            [return: MarshalAs( UnmanagedType.U1 )]
            get
            {
                unsafe
                {
                    // False for a null or -1 handle, which covers the time before SetResource1
                    // succeeds and after Done or DeleteResource1.
                    return ( ( IntPtr )_hrc != new IntPtr( -1 ) ) &&
                           ( default != _hrc );
                }
            }
        }
        public IntPtr Handle
        {
            get
            {
                unsafe
                {
                    // Raw native pointer, null whenever no resource is held.
                    return ( IntPtr )_hrc;
                }
            }
        }
        public UInt32 Flags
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

        // Methods
        [return: MarshalAs( UnmanagedType.U1 )]
        public bool SetResource1(
                                    SoluMaze_Wait wait,
                                    Int32 coef,
                                    [MarshalAs( UnmanagedType.U1 )] bool cancellable
                               )
        {
            bool b = false;

            SoluMaze s = ( ( SoluMaze )_sol );

            if ( ( Module1.SoluMaze_Inited( ) != false ) &&
                 ( s.Inited == true ) )
            {
                // A missing resource-control build returns false here without touching any
                // existing handle.
                if ( true == signalexceptifnoimpl( ) )
                {
                    // The value 2 is added only for a cancellable resource.
                    Int32 cancel = cancellable ? 2 : 0;

                    // Example: cancellable true gives 2 | 0x80001 = 0x80003, and with Flags 0x10
                    // the value passed on is 0x80013; cancellable false gives 0x80001 before Flags
                    // are added.
                    cancel |= 0x80001;

                    // _flags is reinterpreted as a signed int before the OR.
                    b = _SetResource1( ( int )_flags | cancel, wait, coef );
                }
            }
            else
            {
                s.errnotinitialized( );
            }

            return b;
        }

        [return: MarshalAs( UnmanagedType.U1 )]
        public bool DeleteResource1( )
        {
            unsafe
            {
                bool r = false;

                SoluMaze s = ( ( SoluMaze )_sol );

                if ( ( Module1.SoluMaze_Inited( ) != false ) &&
                     ( s.Inited == true ) )
                {
                    if ( true == signalexceptifnoimpl( ) )
                    {
                        if ( default != _hrc &&
                             ( IntPtr )_hrc != new IntPtr( -1 ) )
                        {
                            // Unlike Done, this returns the native result, so the caller learns
                            // whether the release succeeded.
                            r = Module1.SoluMaze_RC_Done( _hrc );

                            // Cleared even when SoluMaze_RC_Done returns false, so this handle is
                            // never released twice from here.
                            _hrc = null;
                        }
                        else
                        {
                            // No live handle: throws only when the owning SoluMaze has Exception
                            // set, otherwise r stays false.
                            exceptnohrc( );
                        }
                    }
                }
                else
                {
                    s.errnotinitialized( );
                }

                return r;
            }
        }

        [return: MarshalAs( UnmanagedType.U1 )]
        public bool SetFlagCancel( [MarshalAs( UnmanagedType.U1 )] bool fv )
        {
            unsafe
            {
                bool r = false;

                SoluMaze s = ( ( SoluMaze )_sol );

                if ( ( Module1.SoluMaze_Inited( ) != false ) &&
                     ( s.Inited == true ) )
                {
                    // Cancellation needs a live handle; fv goes to the native signal unchanged.
                    if ( default != _hrc &&
                         ( IntPtr )_hrc != new IntPtr( -1 ) )
                    {
                        r = Module1.SoluMaze_RC_SignalCancel( _hrc, fv );
                        // The error code is read on every call, right after the native call, but
                        // used only when r is false.
                        Int32 win32 = ( Int32 )Module1.SoluMaze_GetWin32Error( );

                        if ( false == r )
                        {
                            s.MiscException( "SoluMaze_RC_SignalCancel", win32, 0 );
                        }
                    }
                    else
                    {
                        exceptnohrc( );
                    }
                }
                else
                {
                    s.errnotinitialized( );
                }

                return r;
            }
        }

        /// <summary>
        /// Same as SetFlagCancel, except that a failed signal or a missing handle returns false
        /// with no exception or error report; only the not-initialised case is reported.
        /// </summary>
        [return: MarshalAs( UnmanagedType.U1 )]
        public bool unsafeSetFlagCancel( [MarshalAs( UnmanagedType.U1 )] bool fv )
        {
            unsafe
            {
                bool r = false;

                SoluMaze s = ( ( SoluMaze )_sol );

                if ( ( Module1.SoluMaze_Inited( ) != false ) &&
                     ( s.Inited == true ) )
                {
                    if ( default != _hrc &&
                         ( IntPtr )_hrc != new IntPtr( -1 ) )
                    {
                        r = Module1.SoluMaze_RC_SignalCancel( _hrc, fv );
                    }
                }
                else
                {
                    s.errnotinitialized( );
                }

                return r;
            }
        }

        [return: MarshalAs( UnmanagedType.U1 )]
        private bool _SetResource1( Int32 flags, SoluMaze_Wait wait, Int32 coef )
        {
            unsafe
            {
                // A resource already held is released first: the new one replaces it.
                Done( );

                // wait is passed as its numeric value; a null return means creation failed.
                _hrc = Module1.SoluMaze_RC_Create( flags, ( Int32 )wait, coef );

                // On failure the Win32 error goes to MiscException, which decides whether to
                // throw.
                if ( null == _hrc )
                {
                    ( ( SoluMaze )_sol ).MiscException( "SoluMaze_RC_Create", ( Int32 )Module1.SoluMaze_GetWin32Error( ), 0 );
                }

                // True only when a handle was obtained; if MiscException returns, failure yields
                // false with _hrc left null.
                return null != _hrc;
            }
        }

        public void exceptnohrc( )
        {
            if ( ( ( SoluMaze )_sol ).Exception == true )
            {
                throw new SoluMaze_Exception( "Resource Control not initialized" );
            }
        }

        #region IDisposable Members

        protected virtual void Dispose( [MarshalAs( UnmanagedType.U1 )] bool disposing )
        {
            // Only explicit disposal releases the native resource; the disposing=false path does
            // nothing.
            if ( disposing )
                Done( );
        }

        public void Dispose( )
        {
            Dispose( true );
            GC.SuppressFinalize( this );
        }

        #endregion
    }
}
