// Native types of the SoluMaze part that the code names, with only the fields it uses.
using System.Runtime.InteropServices;

/// <summary>
/// A cell of a map as the engine stores it: slmaze is an open cell, slwall a closed one, and
/// slerror answers a cell that cannot be read.
/// </summary>
internal enum SOLUMAZE_CELLS
{
    slerror = -1,
    slmaze = 0,
    slwall = 1
}

/// <summary>
/// A point handed to and from the engine, with the family (connected region) it belongs to.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct SOLUMAZE_VEC
{
    internal int X;
    internal int Y;
    internal int Family;
}

[StructLayout(LayoutKind.Sequential)]
internal struct SOLUMAZE_RESOLUTION
{
    internal int X;
    internal int Y;
}

/// <summary>
/// Features and resolutions of an opened SoluMaze licence, as SoluMaze_LicenseInfo reads them.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct TLICENSE_SOLUMAZE
{
    internal bool Avoid;
    internal bool Bend;
    internal bool Brain;
    internal bool DirectionDiagonal;
    internal bool DirectionStraight;
    internal bool VEC;
    internal bool Solve;
    internal bool GetPointFamily;
    internal bool GetSimplePoint;
    internal bool KeepMap;
    internal bool MultipleFamily;
    internal bool ShowSolution;
    internal bool Resource;
    internal bool FindCells;
    internal SOLUMAZE_RESOLUTION lResolutionAvoid;
    internal SOLUMAZE_RESOLUTION lResolutionSolve;
    internal SOLUMAZE_RESOLUTION lResolutionVEC;
}
