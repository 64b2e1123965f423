// Stand-in for the SoluMaze path engine. It does the engine's work for real on the
// caller's grid: the Width x Height cells are read first, from the keep map when one is given
// (open when slmaze), else through the SoluMaze's triggers (Trigger_GetCells with the FindCell
// flag 0x80000, Trigger_IsAccessible without); moves go in four directions, eight with the
// Diagonal flag 0x4. Solver is a breadth-first search for a shortest path (with the SimpleVector
// flag 0x10000 it asks Trigger_GetVector for each cell it leaves), WorkFamily numbers
// the connected open regions, Vec links receivers to emitters of the same region. Keep maps and
// resource controls are GCHandles to small managed objects; a resource paces the work and a
// cancelled one stops it. Licence calls hand on to the licence stand-in (Mxas.cs).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

internal unsafe partial class Module1
{
    // Starts not yet matched by SoluMaze_Done.
    private static int solumazeinits;

    [ThreadStatic]
    private static int solumazeerror;

    private static readonly Dictionary<int, IntPtr> solumazetexts = new Dictionary<int, IntPtr>();

    private static readonly string[] solumazeerrors =
    {
        "No error", "Invalid parameter", "No path from start to end", "Cancelled by the resource control",
        "The resource control cannot be cancelled"
    };

    private sealed class SlKeepMap
    {
        internal int Width, Height;
        internal SOLUMAZE_CELLS[] Cells;
    }

    private sealed class SlResource
    {
        internal int Flags, Wait, Coef, Count;
        internal volatile bool Cancel;
    }

    internal static bool SoluMaze_Init(uint forceversion, bool loaddefaultiffail)
    {
        if (!Mxas.Load())
        {
            return false;
        }
        Interlocked.Increment(ref solumazeinits);
        return true;
    }

    internal static bool SoluMaze_Inited()
    {
        return Volatile.Read(ref solumazeinits) > 0;
    }

    internal static void SoluMaze_Done()
    {
        int n;
        do
        {
            n = Volatile.Read(ref solumazeinits);
        } while (n > 0 && Interlocked.CompareExchange(ref solumazeinits, n - 1, n) != n);
    }

    internal static uint SoluMaze_Ver()
    {
        return Mxas.Version;
    }

    internal static uint SoluMaze_GetWin32Error()
    {
        return GetLastError();
    }

    internal static int SoluMaze_GetError()
    {
        return solumazeerror;
    }

    // The texts live for the whole process, as a native library's static strings do.
    internal static char* SoluMaze_ErrorDenied2Pchar(int error)
    {
        lock (solumazetexts)
        {
            IntPtr p;
            if (!solumazetexts.TryGetValue(error, out p))
            {
                string text = error >= 0 && error < solumazeerrors.Length ? solumazeerrors[error] : "Unknown error " + error;
                p = Marshal.StringToHGlobalUni(text);
                solumazetexts[error] = p;
            }
            return (char*)p;
        }
    }

    internal static bool SoluMaze_ShowLicense(void* hlic)
    {
        return Mxas.ShowLicense((IntPtr)hlic);
    }

    internal static bool SoluMaze_UnLoadLicense(void* hlic, bool exitappli)
    {
        return Mxas.UnLoadLicense((IntPtr)hlic);
    }

    internal static bool SoluMaze_License_Required()
    {
        return Mxas.LicenseRequired();
    }

    internal static bool SoluMaze_KM_Builted()
    {
        return true;
    }

    internal static bool SoluMaze_RC_Builted()
    {
        return true;
    }

    internal static bool SoluMaze_FindCells_Builted()
    {
        return true;
    }

    internal static bool SoluMaze_Is_FindCell()
    {
        return true;
    }

    // Keep map: every cell starts open (slmaze).
    internal static void* SoluMaze_KM_Create(int width, int height)
    {
        if (width <= 0 || height <= 0)
        {
            slfail(0x57, 1);
            return null;
        }
        var km = new SlKeepMap { Width = width, Height = height, Cells = new SOLUMAZE_CELLS[width * height] };
        slok();
        return (void*)GCHandle.ToIntPtr(GCHandle.Alloc(km));
    }

    internal static bool SoluMaze_KM_Set1(void* hkm, int x, int y, SOLUMAZE_CELLS cell)
    {
        var km = (SlKeepMap)GetObjectfromvoidptr(hkm);
        if (x < 0 || y < 0 || x >= km.Width || y >= km.Height)
        {
            return slfail(0x57, 1);
        }
        km.Cells[y * km.Width + x] = cell;
        return slok();
    }

    internal static SOLUMAZE_CELLS SoluMaze_KM_Get1(void* hkm, int x, int y)
    {
        var km = (SlKeepMap)GetObjectfromvoidptr(hkm);
        if (x < 0 || y < 0 || x >= km.Width || y >= km.Height)
        {
            slfail(0x57, 1);
            return SOLUMAZE_CELLS.slerror;
        }
        slok();
        return km.Cells[y * km.Width + x];
    }

    internal static void SoluMaze_KM_Destroy(void* hkm)
    {
        Deletevoidptr(hkm);
    }

    // Flags bit 0x2: the resource can be cancelled.
    internal static void* SoluMaze_RC_Create(int flags, int wait, int coef)
    {
        var rc = new SlResource { Flags = flags, Wait = wait, Coef = coef };
        slok();
        return (void*)GCHandle.ToIntPtr(GCHandle.Alloc(rc));
    }

    internal static bool SoluMaze_RC_SignalCancel(void* hrc, bool cancel)
    {
        var rc = (SlResource)GetObjectfromvoidptr(hrc);
        if (cancel && (rc.Flags & 2) == 0)
        {
            return slfail(50, 4); // ERROR_NOT_SUPPORTED
        }
        rc.Cancel = cancel;
        return slok();
    }

    internal static bool SoluMaze_RC_Done(void* hrc)
    {
        Deletevoidptr(hrc);
        return slok();
    }

    internal static bool SoluMaze_Solver(void* param, uint flags, int width, int height, int sx, int sy, int ex, int ey, void* hrc, void* hkm)
    {
        if (width <= 0 || height <= 0 || !slin(sx, sy, width, height) || !slin(ex, ey, width, height))
        {
            return slfail(0x57, 1);
        }
        SlResource rc = slrc(hrc);
        bool[] open = slgrid(param, flags, width, height, rc, hkm);
        if (open == null)
        {
            return slfail(1223, 3); // ERROR_CANCELLED
        }
        int start = sy * width + sx, end = ey * width + ex;
        int[] from = new int[width * height];
        for (int i = 0; i < from.Length; i++)
        {
            from[i] = -1;
        }
        var queue = new Queue<int>();
        if (open[start])
        {
            from[start] = start;
            queue.Enqueue(start);
        }
        while (queue.Count > 0 && from[end] < 0)
        {
            if (!slstep(rc))
            {
                return slfail(1223, 3);
            }
            int c = queue.Dequeue();
            // SimpleVector (0x10000): a cell whose vector is set is left only along its axes.
            bool vx = false, vy = false;
            bool vector = (flags & 0x00010000) != 0 && slGetVector(param, c % width, c / width, &vx, &vy);
            foreach (int n in slneighbours(c, flags, width, height))
            {
                if (open[n] && from[n] < 0 && (!vector || (n % width == c % width || vx) && (n / width == c / width || vy)))
                {
                    from[n] = c;
                    queue.Enqueue(n);
                }
            }
        }
        if (from[end] < 0)
        {
            return slfail(1168, 2); // ERROR_NOT_FOUND
        }
        var path = new List<int> { end };
        for (int c = end; c != start; c = from[c])
        {
            path.Add(from[c]);
        }
        path.Reverse();
        slCountSolve(param, path.Count);
        foreach (int c in path)
        {
            slAddPointSolve(param, c % width, c / width);
        }
        for (int i = 1; i < path.Count; i++)
        {
            slDrawSolution(param, path[i - 1] % width, path[i - 1] / width, path[i] % width, path[i] / width);
        }
        return slok();
    }

    // Returns one point per family (numbered from 1 in reading order), freed with delete.
    internal static SOLUMAZE_VEC* SoluMaze_WorkFamily(void* param, uint flags, bool nocells, int width, int height, void* hrc, void* hkm, int* count)
    {
        var seeds = new List<int>();
        int[] family = slfamilies(param, flags, width, height, hrc, hkm, seeds);
        if (family == null)
        {
            return null;
        }
        for (int i = 0; i < family.Length && !nocells; i++)
        {
            if (family[i] != 0)
            {
                slSetCellFamily(param, i % width, i / width, family[i]);
            }
        }
        var points = (SOLUMAZE_VEC*)@new((uint)(seeds.Count * sizeof(SOLUMAZE_VEC)));
        for (int k = 0; k < seeds.Count; k++)
        {
            points[k].X = seeds[k] % width;
            points[k].Y = seeds[k] / width;
            points[k].Family = k + 1;
        }
        *count = seeds.Count;
        slok();
        return points;
    }

    // Writes each point's family (0 on a closed or outside cell) and links each receiver to the
    // first emitter of its family.
    internal static bool SoluMaze_Vec(void* param, uint flags, int width, int height, SOLUMAZE_VEC* emitters, int ne, SOLUMAZE_VEC* receivers, int nr, void* hrc, void* hkm)
    {
        int[] family = slfamilies(param, flags, width, height, hrc, hkm, new List<int>());
        if (family == null)
        {
            return false;
        }
        for (int i = 0; i < ne; i++)
        {
            emitters[i].Family = slin(emitters[i].X, emitters[i].Y, width, height) ? family[emitters[i].Y * width + emitters[i].X] : 0;
        }
        for (int j = 0; j < nr; j++)
        {
            receivers[j].Family = slin(receivers[j].X, receivers[j].Y, width, height) ? family[receivers[j].Y * width + receivers[j].X] : 0;
            for (int i = 0; i < ne && receivers[j].Family != 0; i++)
            {
                if (emitters[i].Family == receivers[j].Family)
                {
                    slLinkVecCentral(param, i, j);
                    break;
                }
            }
        }
        return slok();
    }

    private static bool slok()
    {
        SetLastError(0);
        solumazeerror = 0;
        return true;
    }

    private static bool slfail(uint win32, int error)
    {
        SetLastError(win32);
        solumazeerror = error;
        return false;
    }

    private static bool slin(int x, int y, int width, int height)
    {
        return x >= 0 && y >= 0 && x < width && y < height;
    }

    private static SlResource slrc(void* hrc)
    {
        return hrc == null || hrc == (void*)-1 ? null : (SlResource)GetObjectfromvoidptr(hrc);
    }

    // False once the resource is cancelled; else paces the work as the resource asks.
    private static bool slstep(SlResource rc)
    {
        if (rc == null)
        {
            return true;
        }
        if (rc.Cancel)
        {
            return false;
        }
        if (rc.Wait != 0 && ++rc.Count >= Math.Max(rc.Coef, 1))
        {
            rc.Count = 0;
            if (rc.Wait == 1)
            {
                Thread.Sleep(1);
            }
            else
            {
                Thread.Yield();
            }
        }
        return true;
    }

    // Open cells of the grid, or null when the resource is cancelled while reading them.
    private static bool[] slgrid(void* param, uint flags, int width, int height, SlResource rc, void* hkm)
    {
        SlKeepMap km = hkm == null || hkm == (void*)-1 ? null : (SlKeepMap)GetObjectfromvoidptr(hkm);
        var open = new bool[width * height];
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                if (!slstep(rc))
                {
                    return null;
                }
                if (km != null)
                {
                    open[y * width + x] = x < km.Width && y < km.Height && km.Cells[y * km.Width + x] == SOLUMAZE_CELLS.slmaze;
                }
                else if ((flags & 0x00080000) != 0)
                {
                    open[y * width + x] = slGetCells(param, x, y) == SOLUMAZE_CELLS.slmaze;
                }
                else
                {
                    open[y * width + x] = slIsAccessible(param, x, y);
                }
            }
        }
        return open;
    }

    // The four straight moves, then the four diagonal ones.
    private static readonly int[] slmovex = { 1, -1, 0, 0, 1, 1, -1, -1 }, slmovey = { 0, 0, 1, -1, 1, -1, 1, -1 };

    private static IEnumerable<int> slneighbours(int c, uint flags, int width, int height)
    {
        int x = c % width, y = c / width;
        int moves = (flags & 0x00000004) != 0 ? 8 : 4;
        for (int k = 0; k < moves; k++)
        {
            int nx = x + slmovex[k], ny = y + slmovey[k];
            if (slin(nx, ny, width, height))
            {
                yield return ny * width + nx;
            }
        }
    }

    // Family of each cell (0 when closed), numbered from 1 in reading order; the first cell of
    // each family goes to seeds. Null, with the error set, on bad sizes or a cancelled resource.
    private static int[] slfamilies(void* param, uint flags, int width, int height, void* hrc, void* hkm, List<int> seeds)
    {
        if (width <= 0 || height <= 0)
        {
            slfail(0x57, 1);
            return null;
        }
        SlResource rc = slrc(hrc);
        bool[] open = slgrid(param, flags, width, height, rc, hkm);
        int[] family = new int[width * height];
        for (int s = 0; open != null && s < family.Length; s++)
        {
            if (!open[s] || family[s] != 0)
            {
                continue;
            }
            seeds.Add(s);
            family[s] = seeds.Count;
            var queue = new Queue<int>();
            queue.Enqueue(s);
            while (queue.Count > 0)
            {
                if (!slstep(rc))
                {
                    open = null;
                    break;
                }
                foreach (int n in slneighbours(queue.Dequeue(), flags, width, height))
                {
                    if (open[n] && family[n] == 0)
                    {
                        family[n] = seeds.Count;
                        queue.Enqueue(n);
                    }
                }
            }
        }
        if (open == null)
        {
            slfail(1223, 3);
            return null;
        }
        return family;
    }
}
