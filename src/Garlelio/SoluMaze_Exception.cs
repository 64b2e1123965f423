using System;

namespace Garlelio
{
    /// <summary>
    /// Raised by SoluMaze, SoluMaze_Map and SoluMaze_Resource when the SoluMaze's Exception
    /// property is true; otherwise failures are reported through return values.
    /// </summary>
    public class SoluMaze_Exception : Exception
    {
        public SoluMaze_Exception( String str )
            : base( str ) { }

        public SoluMaze_Exception( ) { }
    }
}
