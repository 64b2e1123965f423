using System.Drawing;
using System.Runtime.InteropServices;
using Garlelio;

/// <summary>
/// Callbacks of the SoluMaze engine: param is a GCHandle to the SoluMaze whose Trigger_* method
/// answers, and it stays allocated for as long as the engine call runs.
/// </summary>
internal partial class Module1
{
    internal static unsafe SoluMaze getsolumaze(void* param)
    {
        return (SoluMaze)GetObjectfromvoidptr(param);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool slIsAccessible(void* param, int x, int y)
    {
        return getsolumaze(param).Trigger_IsAccessible(new Point(x, y));
    }

    internal static unsafe SOLUMAZE_CELLS slGetCells(void* param, int x, int y)
    {
        return (SOLUMAZE_CELLS)getsolumaze(param).Trigger_GetCells(new Point(x, y));
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool slCountSolve(void* param, int count)
    {
        return getsolumaze(param).Trigger_CountSolve(count);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool slAddPointSolve(void* param, int x, int y)
    {
        return getsolumaze(param).Trigger_AddPointSolve(new Point(x, y));
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool slDrawSolution(void* param, int x1, int y1, int x2, int y2)
    {
        return getsolumaze(param).Trigger_DrawSolution(new Point(x1, y1), new Point(x2, y2));
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool slGetVector(void* param, int x, int y, bool* vctx, bool* vcty)
    {
        return getsolumaze(param).Trigger_GetVector(new Point(x, y), out *vctx, out *vcty);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool slSetCellFamily(void* param, int x, int y, int family)
    {
        return getsolumaze(param).Trigger_SetCellFamily(new Point(x, y), family);
    }

    /// <summary>
    /// central and receiver index the emitter and receiver lists handed to SoluMaze.Vec.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool slLinkVecCentral(void* param, int central, int receiver)
    {
        return getsolumaze(param).linkvec(central, receiver);
    }
}
