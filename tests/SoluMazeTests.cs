/*
 * Drives the SoluMaze engine through a Grid subclass that reads its maze from strings and records
 * the triggers the engine calls back. To solve, the engine asks Trigger_IsAccessible, or
 * Trigger_GetCells, or a KeepMap, about cells. It reports the point count through
 * Trigger_CountSolve, each path point through Trigger_AddPointSolve and each step between points
 * through Trigger_DrawSolution. WorkFamily and Vec number the connected regions through
 * Trigger_SetCellFamily, and Vec pairs receivers with emitters through Trigger_LinkVecCentral.
 * Width and Height are set before Init in the Grid constructor, and End is set before each Solver
 * call.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Garlelio;
using Xunit;

public class SoluMazeTests
{
    // A maze read from text ('#' closed), answering the engine's triggers and recording its calls.
    private class Grid : SoluMaze
    {
        /// <summary>
        /// Indexed as rows[y][x]; Width comes from the first row, so every row must be that long.
        /// </summary>
        private readonly string[] rows;
        internal readonly List<Point> Points = new List<Point>();
        internal readonly Dictionary<Point, int> Families = new Dictionary<Point, int>();
        internal readonly List<string> Links = new List<string>();
        /// <summary>
        /// Count holds the last CountSolve value, Steps counts DrawSolution calls, and Reads counts
        /// accessibility queries.
        /// </summary>
        internal int Count, Steps, Reads;
        /// <summary>
        /// Runs inside every accessibility query, letting a test act in the middle of a solve.
        /// </summary>
        internal Action OnRead;

        internal Grid(params string[] rows)
        {
            this.rows = rows;
            Width = rows[0].Length;
            Height = rows.Length;
            // Init runs only after Width and Height are set.
            Init();
        }

        public override bool Trigger_IsAccessible(Point p)
        {
            Reads++;
            OnRead?.Invoke();
            return rows[p.Y][p.X] != '#';
        }

        public override SoluMaze_Cells1 Trigger_GetCells(Point p)
        {
            // Only 'x' is a wall here; '#' counts as open maze, which the FindCell test relies on.
            return rows[p.Y][p.X] == 'x' ? SoluMaze_Cells1.slwall : SoluMaze_Cells1.slmaze;
        }

        public override bool Trigger_CountSolve(int c) { Count = c; return true; }
        public override bool Trigger_AddPointSolve(Point p) { Points.Add(p); return true; }
        public override bool Trigger_DrawSolution(Point a, Point b) { Steps++; return true; }
        public override bool Trigger_SetCellFamily(Point p, int family) { Families[p] = family; return true; }

        // '-' is left only sideways, '|' only up or down.
        public override bool Trigger_GetVector(Point p, out bool VctX, out bool VctY)
        {
            VctX = rows[p.Y][p.X] == '-';
            VctY = rows[p.Y][p.X] == '|';
            return VctX || VctY;
        }

        public override bool Trigger_LinkVecCentral(object obj, SoluMaze_Vec central, SoluMaze_Vec receiver)
        {
            // Each link is recorded as obj:emitter>receiver.
            Links.Add(obj + ":" + central.User + ">" + receiver.User);
            return true;
        }
    }

    private static SoluMaze_Vec V(int x, int y, string name)
    {
        return new SoluMaze_Vec { X = x, Y = y, User = name };
    }

    [Fact]
    public void InitStartsTheRuntimeAndCallsBeforeItFail()
    {
        using (var sm = new SoluMaze { Width = 2, Height = 2 })
        {
            // Before Init, Solver throws or returns false, depending on Exception, and WorkFamily
            // returns null.
            Assert.Equal("Not initialized", Assert.Throws<SoluMaze_Exception>(() => sm.Solver(null, null)).Message);
            sm.Exception = false;
            Assert.False(sm.Solver(null, null));
            Assert.Null(sm.WorkFamily(null, null));
            Assert.True(sm.Init());
            Assert.True(sm.Inited);
            Assert.Equal(1024u, sm.Version());
            Assert.Equal(516u, sm.ClassVersion());
            Assert.Equal(516u, Class_SoluMaze_Version.Version());
            // A repeated Init returns true while Exception is false and throws once it is true.
            Assert.True(sm.Init());
            sm.Exception = true;
            Assert.Equal("API already initialized", Assert.Throws<SoluMaze_Exception>(() => sm.Init()).Message);
        }
    }

    [Fact]
    public void SolverFindsTheShortestPathAndFailsWithoutOne()
    {
        using (var g = new Grid("S.#.", "..#.", "...."))
        {
            g.End = new Point(3, 0);
            // Walls in column 2 block rows 0 and 1, so the shortest route from (0,0) to (3,0) must
            // go round through row 2: eight points and seven steps between them.
            Assert.True(g.Solver(null, null));
            Assert.Equal(8, g.Count);
            Assert.Equal(new Point(0, 0), g.Points[0]);
            Assert.Equal(new Point(3, 0), g.Points[7]);
            Assert.Equal(7, g.Steps);
            // Each consecutive pair of points differs by exactly one orthogonal move.
            for (int i = 1; i < g.Points.Count; i++)
            {
                Assert.Equal(1, Math.Abs(g.Points[i].X - g.Points[i - 1].X) + Math.Abs(g.Points[i].Y - g.Points[i - 1].Y));
            }
        }
        using (var g = new Grid("S#.", "#..", "..."))
        {
            g.End = new Point(1, 1);
            // (0,0) is walled in on its right and below, so only the diagonal step to (1,1)
            // reaches the end, in two points.
            g.Diagonal = true;
            Assert.True(g.Solver(null, null));
            Assert.Equal(2, g.Count);
            g.Diagonal = false;
            var e = Assert.Throws<SoluMaze_Exception>(() => g.Solver(null, null));
            Assert.Contains("'SoluMaze_Solver'", e.Message);
            g.Exception = false;
            Assert.False(g.Solver(null, null));
            // Without Diagonal there is no path, which is error code 2.
            Assert.Equal(2, g.GetSoluMazeError);
            Assert.Equal("No path from start to end", g.StringErrorSoluMaze);
            g.Exception = true;
            // An End at x 5 lies outside the 3-wide grid and counts as an invalid parameter.
            g.End = new Point(5, 0);
            Assert.Equal("Invalid Parameter on call function 'SoluMaze_Solver'",
                Assert.Throws<SoluMaze_Exception>(() => g.Solver(null, null)).Message);
        }
    }

    [Fact]
    public void SimpleVectorLeavesACellOnlyAlongItsAxes()
    {
        using (var g = new Grid("-|.", "...", "..."))
        {
            g.End = new Point(2, 0);
            Assert.True(g.Solver(null, null));
            // Without SimpleVector the marks are ignored and the path is the straight top row,
            // three points.
            Assert.Equal(3, g.Count);
            // With SimpleVector, '-' at (0,0) may only be left sideways and '|' at (1,0) only
            // vertically, so the path dips through row 1: five points.
            g.SimpleVector = true;
            g.Points.Clear();
            Assert.True(g.Solver(null, null));
            Assert.Equal(new[] { new Point(0, 0), new Point(1, 0), new Point(1, 1), new Point(2, 1), new Point(2, 0) }, g.Points);
        }
    }

    [Fact]
    public void FindCellReadsCellsThroughGetCells()
    {
        using (var g = new Grid(".x.", "#.."))
        {
            g.End = new Point(2, 0);
            g.FindCell = true;
            // With FindCell the engine asks GetCells instead of IsAccessible, so Reads stays 0.
            // Here 'x' at (1,0) blocks while '#' at (0,1) is open, giving
            // (0,0),(0,1),(1,1),(2,1),(2,0).
            Assert.True(g.Solver(null, null));
            Assert.Equal(0, g.Reads);
            Assert.Equal(5, g.Count);
        }
    }

    [Fact]
    public void WorkFamilyNumbersEachRegion()
    {
        using (var g = new Grid(".#.#.", "#..#."))
        {
            List<Point> seeds = g.WorkFamily(null, null);
            // Regions join only orthogonally: (0,0) and (1,1) touch diagonally yet get families 1
            // and 2. Seeds are each region's first cell in row-major order, families count from 1,
            // and all six open cells are numbered.
            Assert.Equal(new[] { new Point(0, 0), new Point(2, 0), new Point(4, 0) }, seeds);
            Assert.Equal(6, g.Families.Count);
            Assert.Equal(1, g.Families[new Point(0, 0)]);
            Assert.Equal(2, g.Families[new Point(1, 1)]);
            Assert.Equal(3, g.Families[new Point(4, 1)]);
        }
    }

    [Fact]
    public void VecLinksReceiversToEmittersOfTheirRegion()
    {
        using (var g = new Grid("..#..", "..#.."))
        {
            var emitters = new List<SoluMaze_Vec> { V(0, 0, "a"), V(4, 1, "b") };
            var receivers = new List<SoluMaze_Vec> { V(3, 0, "r1"), V(1, 1, "r2"), V(2, 0, "wall") };
            // The wall in column 2 splits the grid into two regions. r1 links to b and r2 to a, in
            // receiver order, while the receiver on the wall keeps FamilySource 0 and gets no
            // link.
            Assert.True(g.Vec("p", emitters, receivers, null, null));
            Assert.Equal(new[] { "p:b>r1", "p:a>r2" }, g.Links);
            Assert.Equal(emitters[1].FamilySource, receivers[0].FamilySource);
            Assert.NotEqual(receivers[0].FamilySource, receivers[1].FamilySource);
            Assert.Equal(0, receivers[2].FamilySource);
        }
    }

    [Fact]
    public void KeepMapHoldsCellsAndTheSolverUsesIt()
    {
        using (var g = new Grid("...", "...", "..."))
        {
            // A KeepMap sized from the grid, whose cells start as open maze.
            SoluMaze_Map map = g.KM_Create();
            Assert.True(map.IsMapTaked);
            Assert.True(map.KM_SetCell(1, 0, SoluMaze_Cells1.slwall));
            Assert.True(map.KM_SetCell(1, 1, SoluMaze_Cells1.slwall));
            Assert.Equal(SoluMaze_Cells1.slwall, map.KM_GetCell(1, 1));
            Assert.Equal(SoluMaze_Cells1.slmaze, map.KM_GetCell(2, 2));
            // Reading outside the 3x3 map returns slerror, while writing there throws.
            Assert.Equal(SoluMaze_Cells1.slerror, map.KM_GetCell(3, 0));
            Assert.Throws<SoluMaze_Exception>(() => map.KM_SetCell(-1, 0, SoluMaze_Cells1.slwall));
            g.End = new Point(2, 0);
            // With a map the engine makes no accessibility queries. Walls at (1,0) and (1,1) force
            // the route from (0,0) down and round: seven points.
            Assert.True(g.Solver(null, map));
            Assert.Equal(0, g.Reads);
            Assert.Equal(7, g.Count);
            // Done may be called twice; after it the handle is zero and access throws.
            map.Done();
            map.Done();
            Assert.Equal(IntPtr.Zero, map.Handle);
            Assert.Equal("KeepMap Solumaze is not initialized",
                Assert.Throws<SoluMaze_Exception>(() => map.KM_GetCell(0, 0)).Message);
        }
    }

    [Fact]
    public void ResourceCancelsARunningSolve()
    {
        using (var g = new Grid("....", "....", "...."))
        {
            var rc = new SoluMaze_Resource(g);
            // SetFlagCancel needs a resource to be created first.
            Assert.Equal("Resource Control not initialized",
                Assert.Throws<SoluMaze_Exception>(() => rc.SetFlagCancel(true)).Message);
            Assert.True(rc.SetResource1(SoluMaze_Wait.slsleep, 2, true));
            g.End = new Point(3, 2);
            Assert.True(g.Solver(rc, null));
            // Cancelling during the third read stops the solve at once: no further reads, and
            // Solver returns false with error 3.
            g.OnRead = () => { if (g.Reads == 3) rc.SetFlagCancel(true); };
            g.Reads = 0;
            g.Exception = false;
            Assert.False(g.Solver(rc, null));
            Assert.Equal(3, g.Reads);
            Assert.Equal(3, g.GetSoluMazeError);
            // The cancel flag stays set until cleared; once it is, the same resource solves again.
            Assert.True(rc.SetFlagCancel(false));
            Assert.True(g.Solver(rc, null));
            Assert.True(rc.DeleteResource1());
            Assert.False(rc.IsResource1);
            g.Exception = true;
            // After a resource is created with its last argument false, SetFlagCancel throws.
            Assert.True(rc.SetResource1(SoluMaze_Wait.slnowait, 0, false));
            Assert.Throws<SoluMaze_Exception>(() => rc.SetFlagCancel(true));
            rc.Done();
        }
    }

    [Fact]
    public void LicenceIsRefusedAndFlagsOwnTheirBits()
    {
        using (var sm = new SoluMaze())
        {
            sm.Init();
            Assert.True(sm.LicenseRequired);
            Assert.False(sm.ShowLicense());
            sm.License = new License { Handle = new IntPtr(1234) };
            // UnLoadLicense returns false yet still zeroes the handle.
            Assert.False(sm.UnLoadLicense(false));
            Assert.Equal(IntPtr.Zero, sm.License.Handle);
            sm.Flags = 0;
            sm.Diagonal = true;
            sm.Brain = true;
            // Diagonal and Brain together give 0x1006 and turn Obstacle on.
            Assert.Equal(0x1006u, sm.Flags);
            Assert.True(sm.Obstacle);
            sm.Diagonal = false;
            sm.FindCell = true;
            sm.Sign = true;
            // Starting from 0x1006, clearing Diagonal and then setting FindCell and Sign ends at
            // 0xA0002.
            Assert.Equal(0xA0002u, sm.Flags);
        }
    }
}
