/*
 * Solves a text maze: PathMaze gives the engine each cell's allowed direction from the text lines
 * and records the points of the solved path. Run sizes the maze from the line count and the
 * longest line, creates a map, marks walls and sets start and end, then calls Solver, WorkFamily
 * and Vec in that order on the same resource and map. Lines must be set before solving, since
 * Trigger_GetVector reads it. Finally the path is drawn on a padded copy of the text and printed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Garlelio;

namespace Example
{
    internal static class MazeExample
    {
        // Collects the solved path that the engine hands back point by point; a '-' cell is left
        // only to the left or right, a '|' cell only up or down.
        private class PathMaze : SoluMaze
        {
            internal readonly List<Point> Path = new List<Point>();
            internal string[] Lines;

            public override bool Trigger_GetVector(Point pnt, out bool VctX, out bool VctY)
            {
                // Columns past the end of a short line read as ' ', so ragged lines never index
                // out of range.
                char c = pnt.X < Lines[pnt.Y].Length ? Lines[pnt.Y][pnt.X] : ' ';
                VctX = c == '-';
                VctY = c == '|';
                // Only '-' and '|' cells report a direction.
                return VctX || VctY;
            }

            public override bool Trigger_AddPointSolve(Point pnt)
            {
                // Points are kept in the order the engine passes them.
                Path.Add(pnt);
                return true;
            }
        }

        // Reads a text maze ('#' wall, 'S' start, 'E' end), solves it through a keep map and
        // prints it with the path ('.') and the number of regions.
        internal static int Run(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: Example.exe maze <file>");
                return 2;
            }
            // ReadAllLines throws if the file is missing.
            string[] lines = File.ReadAllLines(args[0]);
            using (var maze = new PathMaze { Lines = lines, SimpleVector = true })
            {
                maze.Init();
                Console.WriteLine("runtime version {0}, class version {1}, licence required: {2}",
                    maze.Version(), maze.ClassVersion(), maze.LicenseRequired);
                maze.Height = lines.Length;
                foreach (string line in lines)
                {
                    // Width grows to the longest line; lines of lengths 5, 8 and 3 give 8.
                    maze.Width = Math.Max(maze.Width, line.Length);
                }
                maze.Exception = false;
                using (SoluMaze_Map map = maze.KM_Create())
                using (var resource = new SoluMaze_Resource(maze))
                {
                    // A using statement accepts a null map and skips Dispose, so checking here is
                    // not too late.
                    if (map == null)
                    {
                        Console.Error.WriteLine("cannot keep a {0}x{1} map: {2}", maze.Width, maze.Height, maze.StringErrorSoluMaze);
                        return 1;
                    }
                    for (int y = 0; y < lines.Length; y++)
                    {
                        for (int x = 0; x < lines[y].Length; x++)
                        {
                            char c = lines[y][x];
                            // Only '#' is written to the map; every other cell keeps the map's
                            // initial value. With several 'S' or 'E' cells, the last one scanned
                            // wins.
                            if (c == '#') map.KM_SetCell(x, y, SoluMaze_Cells1.slwall);
                            if (c == 'S') maze.Start = new Point(x, y);
                            if (c == 'E') maze.End = new Point(x, y);
                        }
                    }
                    resource.SetResource1(SoluMaze_Wait.slyield, 64, true);
                    bool solved = maze.Solver(resource, map);
                    int regions = maze.WorkFamily(resource, map).Count;
                    var emitter = new List<SoluMaze_Vec> { new SoluMaze_Vec { X = maze.Start.X, Y = maze.Start.Y } };
                    var receiver = new List<SoluMaze_Vec> { new SoluMaze_Vec { X = maze.End.X, Y = maze.End.Y } };
                    maze.Vec(null, emitter, receiver, resource, map);

                    var grid = new List<char[]>();
                    foreach (string line in lines)
                    {
                        // Padding every row to Width keeps path points on short lines inside the
                        // row.
                        grid.Add(line.PadRight(maze.Width).ToCharArray());
                    }
                    foreach (Point p in maze.Path)
                    {
                        // Only blank cells become '.', so walls, S, E, '-' and '|' stay visible.
                        if (grid[p.Y][p.X] == ' ') grid[p.Y][p.X] = '.';
                    }
                    foreach (char[] row in grid)
                    {
                        Console.WriteLine(new string(row));
                    }
                    // Both arguments are always passed, and each format uses just one. Steps are
                    // points minus one: 5 points give 4 steps.
                    Console.WriteLine(solved ? "path: {0} steps" : "no path ({1})", maze.Path.Count - 1, maze.StringErrorSoluMaze);
                    Console.WriteLine("regions: {0}, end in the start's region: {1}", regions,
                        receiver[0].FamilySource != 0 && receiver[0].FamilySource == emitter[0].FamilySource);
                    return solved ? 0 : 1;
                }
            }
        }
    }
}
