/*
 * Wraps a native licence record of type TLICENSE_SOLUMAZE as read-only managed properties. The
 * constructor copies the record that its argument points to into a block allocated with
 * Module1.@new, so later changes to the caller's buffer are not seen here; a null argument leaves
 * no copy. Each property reads one field of that copy and returns false, or an empty Point,
 * whenever no copy is held. Dispose(true) frees the copy through Module1.delete and clears the
 * pointer, after which every property falls back to those defaults.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;


namespace Garlelio
{
    public partial class SoluMaze_LicenseInfo : IDisposable
    {
        // Member Variables
        private unsafe TLICENSE_SOLUMAZE* tlic;

        // Constructors
        public unsafe SoluMaze_LicenseInfo( void* i )
        {
            unsafe
            {
                // Starting from null means a null argument leaves tlic unset, and every property
                // then returns its default.
                tlic = null;

                // With a non-null pointer the struct is copied at once, so the properties reflect
                // the record as it was at construction.
                I( i );
            }
        }

        // Keeps its own copy of the engine's licence block, released by ReleaseLicense.
        private unsafe void I( void* i )
        {
            // A null pointer skips allocation entirely, leaving tlic null.
            if ( null != i )
            {
                // The block is sized by sizeof(TLICENSE_SOLUMAZE), and the next line copies the
                // whole struct by value through the pointer assignment.
                tlic = ( TLICENSE_SOLUMAZE* )Module1.@new( ( uint )sizeof( TLICENSE_SOLUMAZE ) );
                *tlic = *( TLICENSE_SOLUMAZE* )i;
            }
        }

        // Destructors
        private void ReleaseLicense( )
        {
            unsafe
            {
                Module1.delete( tlic );
                // Clearing the pointer sends every property down its no-copy branch after release.
                tlic = null;
            }
        }

        // Properties
        public bool Avoid
        {
            // MarshalAs U1 makes interop callers receive this bool as a single byte rather than a
            // four-byte BOOL; every flag property below uses the same marshalling.
            [return: MarshalAs( UnmanagedType.U1 )]
            get
            {
                unsafe
                {
                    // default for a pointer type is null, so this is the no-copy check that each
                    // property below repeats.
                    if( default == tlic )
                        return false;
                    else
                        return tlic->Avoid;
                }
            }
        }
        public bool Bend
        {
            [return: MarshalAs( UnmanagedType.U1 )]
            get
            {
                unsafe
                {
                    if (default == tlic)
                        return false;
                    else
                        return tlic->Bend;
                }
            }
        }
        public bool Brain
        {
            [return: MarshalAs( UnmanagedType.U1 )]
            get
            {
                unsafe
                {
                    if ( default == tlic )
                        return false;
                    else
                        return tlic->Brain;
                }
            }
        }
        public bool DirectionDiagonal
        {
            [return: MarshalAs( UnmanagedType.U1 )]
            get
            {
                unsafe
                {
                    if ( default == tlic )
                        return false;
                    else
                        return tlic->DirectionDiagonal;
                }
            }
        }
        public bool VEC
        {
            [return: MarshalAs( UnmanagedType.U1 )]
            get
            {
                unsafe
                {
                    if ( default == tlic )
                        return false;
                    else
                        return tlic->VEC;
                }
            }
        }
        public bool Solve
        {
            [return: MarshalAs( UnmanagedType.U1 )]
            get
            {
                unsafe
                {
                    if ( default == tlic )
                        return false;
                    else
                        return tlic->Solve;
                }
            }
        }
        public bool DirectionStraight
        {
            [return: MarshalAs( UnmanagedType.U1 )]
            get
            {
                unsafe
                {
                    if ( default == tlic )
                        return false;
                    else
                        return tlic->DirectionStraight;
                }
            }
        }
        public bool GetPointFamily
        {
            [return: MarshalAs( UnmanagedType.U1 )]
            get
            {
                unsafe
                {
                    if ( default == tlic )
                        return false;
                    else
                        return tlic->GetPointFamily;
                }
            }
        }
        public bool KeepMap
        {
            [return: MarshalAs( UnmanagedType.U1 )]
            get
            {
                unsafe
                {
                    if ( default == tlic )
                        return false;
                    else
                        return tlic->KeepMap;
                }
            }
        }
        public bool MultipleFamily
        {
            [return: MarshalAs( UnmanagedType.U1 )]
            get
            {
                unsafe
                {
                    if ( default == tlic )
                        return false;
                    else
                        return tlic->MultipleFamily;
                }
            }
        }
        public bool ShowSolution
        {
            [return: MarshalAs( UnmanagedType.U1 )]
            get
            {
                unsafe
                {
                    if ( default == tlic )
                        return false;
                    else
                        return tlic->ShowSolution;
                }
            }
        }
        public bool SolveSimpleVector
        {
            [return: MarshalAs( UnmanagedType.U1 )]
            get
            {
                unsafe
                {
                    // SolveSimpleVector reports the record's GetSimplePoint field; the property
                    // name and the field name differ.
                    if ( default == tlic )
                        return false;
                    else
                        return tlic->GetSimplePoint;
                }
            }
        }
        public bool ResourceControl
        {
            [return: MarshalAs( UnmanagedType.U1 )]
            get
            {
                unsafe
                {
                    // ResourceControl reports the record's Resource field.
                    if ( default == tlic )
                        return false;
                    else
                        return tlic->Resource;
                }
            }
        }
        public bool FindCells
        {
            [return: MarshalAs( UnmanagedType.U1 )]
            get
            {
                unsafe
                {
                    if ( default == tlic )
                        return false;
                    else
                        return tlic->FindCells;
                }
            }
        }
        public bool FamilyRuntime
        {
            [return: MarshalAs( UnmanagedType.U1 )]
            get
            {
                unsafe
                {
                    // FamilyRuntime reads the MultipleFamily field, so it always returns the same
                    // value as the MultipleFamily property.
                    if ( default == tlic )
                        return false;
                    else
                        return tlic->MultipleFamily;
                }
            }
        }
        public Point ResolutionAvoid
        {
            get
            {
                unsafe
                {
                    // Without a copy the result is Point(0,0); with one, lResolutionAvoid's X and
                    // Y are each cast to int, e.g. X 640 and Y 480 give Point(640, 480).
                    if ( default == tlic )
                        return new Point( );
                    else
                        return new Point { X = ( int )tlic->lResolutionAvoid.X, Y = ( int )tlic->lResolutionAvoid.Y };
                }
            }
        }
        public Point ResolutionSolve
        {
            get
            {
                unsafe
                {
                    // Same pattern as ResolutionAvoid, reading lResolutionSolve instead.
                    if ( default == tlic )
                        return new Point( );
                    else
                        return new Point { X = ( int )tlic->lResolutionSolve.X, Y = ( int )tlic->lResolutionSolve.Y };
                }
            }
        }
        public Point ResolutionVEC
        {
            get
            {
                unsafe
                {
                    // Same pattern again, reading lResolutionVEC.
                    if ( default == tlic )
                        return new Point( );
                    else
                        return new Point { X = ( int )tlic->lResolutionVEC.X, Y = ( int )tlic->lResolutionVEC.Y };
                }
            }
        }

        // Methods
        protected virtual void Dispose( [MarshalAs( UnmanagedType.U1 )] bool disposing )
        {
            // Only the disposing path frees the copy; Dispose(false) releases nothing.
            if ( disposing )
                ReleaseLicense();
        }

        #region IDisposable Members

        public void Dispose( )
        {
            Dispose( true );
            // Tells the runtime to skip finalization once the copy has been freed.
            GC.SuppressFinalize( this );
        }

        #endregion
    }
}
