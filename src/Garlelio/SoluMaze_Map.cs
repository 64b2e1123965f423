/*
 * Holds a native keep-map handle together with the owning SoluMaze object, and forwards
 * single-cell writes and reads to Module1's KM functions. Each cell call first checks that both
 * the engine and the owning SoluMaze report initialised, then that the handle is neither null nor
 * -1; a failing check or native failure is reported through the SoluMaze's error methods. Done and
 * Dispose destroy the handle once and reset it to null, after which IsMapTaked is false and cell
 * calls report a missing map.
 */
using System;
using System.Runtime.InteropServices;


namespace Garlelio
{
    // Managed Types
    public class SoluMaze_Map : IDisposable
    {
        // Member Variables
        private unsafe void* _keepmap;
        /// <summary>
        /// Stored as Object but cast to SoluMaze in each cell method, so any other type makes those
        /// calls throw InvalidCastException.
        /// </summary>
        private Object _sol;

        // Constructors
        public SoluMaze_Map( Object s, IntPtr H )
        {
            unsafe
            {
                // The pointer is taken as given without any check; from here this object owns it,
                // and Done destroys it.
                _keepmap = H.ToPointer( );
                _sol = s;
            }
        }

        // Destructors
        private void ReleaseMap( )
        {
            Done( );
        }

        public void Done( )
        {
            unsafe
            {
                // Both null and -1 count as no map, so neither value is ever passed to
                // SoluMaze_KM_Destroy.
                if ( default != _keepmap &&
                     ( IntPtr )_keepmap != new IntPtr( -1 ) )
                {
                    Module1.SoluMaze_KM_Destroy( _keepmap );
                }

                // Reset after destroying, so a second Done or Dispose skips the native call; a -1
                // handle is also turned into null here.
                _keepmap = null;
            }
        }

        // Properties
        public bool IsMapTaked
        {
            [return: MarshalAs( UnmanagedType.U1 )]
            get
            {
                unsafe
                {
                    // True only for a handle that is neither -1 nor null, which is never the case
                    // after Done.
                    if ( ( IntPtr )_keepmap != new IntPtr( -1 ) &&
                         default != _keepmap )
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
        }
        public IntPtr Handle
        {
            get
            {
                unsafe
                {
                    // Returns the raw pointer, which is null after Done and stays -1 if that was
                    // passed to the constructor.
                    return ( IntPtr )_keepmap;
                }
            }
        }

        // Methods
        [return: MarshalAs( UnmanagedType.U1 )]
        public bool KM_SetCell( Int32 x, Int32 y, SoluMaze_Cells1 cell )
        {
            unsafe
            {
                bool r = false;

                SoluMaze s = ( ( SoluMaze )_sol );

                // Both the engine-wide flag and the owning SoluMaze's Inited flag must be set
                // before the map is touched.
                if ( ( Module1.SoluMaze_Inited( ) != false ) &&
                     ( s.Inited == true ) )
                {
                    if ( ( IntPtr )_keepmap != new IntPtr( -1 ) &&
                         null != _keepmap )
                    {
                        // The managed cell value is cast straight to the native SOLUMAZE_CELLS, so
                        // the two enums must share numeric values.
                        r = Module1.SoluMaze_KM_Set1( _keepmap, x, y, ( SOLUMAZE_CELLS )cell );

                        if ( false == r )
                        {
                            // The Win32 error is fetched right after the failing call, before any
                            // other call can overwrite it.
                            Int32 win32 = ( Int32 )Module1.SoluMaze_GetWin32Error( );

                            s.MiscException( "SoluMaze_KM_Set1", win32, 0 );
                        }
                    }
                    else
                    {
                        // Reached when the engine is ready but this map holds no handle; r stays
                        // false.
                        s.exceptionnotkmminited( );
                    }
                }
                else
                {
                    s.errnotinitialized( );
                }

                return r;
            }
        }

        public SoluMaze_Cells1 KM_GetCell( Int32 x, Int32 y )
        {
            unsafe
            {
                // slerror is what callers receive whenever a check fails and the reporting call
                // returns instead of throwing.
                SoluMaze_Cells1 value = SoluMaze_Cells1.slerror;

                SoluMaze s = ( ( SoluMaze )_sol );

                if ( ( Module1.SoluMaze_Inited( ) != false ) &&
                     ( s.Inited == true ) )
                {
                    if ( ( IntPtr )_keepmap != new IntPtr( -1 ) &&
                         null != _keepmap )
                    {
                        // No failure check follows the read; the native result is cast back to
                        // SoluMaze_Cells1 as it is.
                        value = ( SoluMaze_Cells1 )Module1.SoluMaze_KM_Get1( _keepmap, x, y );
                    }
                    else
                    {
                        s.exceptionnotkmminited( );
                    }
                }
                else
                {
                    s.errnotinitialized( );
                }

                return value;
            }
        }

        #region IDisposable Members

        protected virtual void Dispose( [MarshalAs( UnmanagedType.U1 )] bool disposing )
        {
            // Only explicit disposal destroys the native map; the disposing=false path does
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
