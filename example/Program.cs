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
            string[] rest = args.Length > 0 ? args.Skip(1).ToArray() : args;
            switch (part)
            {
                case "ptop": return PToPExample.Run(rest);
                case "vec": return VecExample.Run(rest);
                default:
                    Console.Error.WriteLine("usage: Example.exe ptop <program> | vec [png]");
                    return 2;
            }
        }
    }
}
