/*
 * Main picks an example by its first argument, passes it the remaining arguments and returns that
 * example's exit code. A missing or unknown name prints the usage line and returns 2.
 */
using System;
using System.Linq;

namespace Example
{
    /// <summary>
    /// One short example per part of the library, chosen by the first argument.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            string part = args.Length > 0 ? args[0] : "";
            // With no arguments, the empty array itself is passed on.
            string[] rest = args.Length > 0 ? args.Skip(1).ToArray() : args;
            switch (part)
            {
                case "ptop": return PToPExample.Run(rest);
                case "link": return LinkExample.Run(rest);
                case "fat": return FatExample.Run(rest);
                case "maze": return MazeExample.Run(rest);
                case "disk": return DiskExample.Run(rest);
                case "ftp": return FtpExample.Run(rest);
                case "vec": return VecExample.Run(rest);
                default:
                    Console.Error.WriteLine("usage: Example.exe ptop <program> | fat <image> [label] | link <text> | maze <file> | disk <folder> | ftp <folder> [port] | vec [png]");
                    return 2;
            }
        }
    }
}
