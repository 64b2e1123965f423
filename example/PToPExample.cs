/*
 * Starts the PToP runtime, prints its versions and licence flag, launches the program named by the
 * first argument (an empty name when none is given) and returns 0 only if the launch succeeded.
 */
using System;
using Garlelio;

namespace Example
{
    internal static class PToPExample
    {
        // Starts the PToP runtime, prints its versions and launches the program given.
        internal static int Run(string[] args)
        {
            using (var ptop = new PToP())
            {
                ptop.Init();
                Console.WriteLine("runtime version {0}, class version {1}", ptop.Version(), ptop.ClassVersion());
                Console.WriteLine("licence required: {0}", ptop.LicenseRequired);
                ptop.FileName = args.Length > 0 ? args[0] : "";
                bool launched = ptop.LaunchProgram();
                Console.WriteLine("launch {0}: {1}", ptop.FileName, launched);
                return launched ? 0 : 1;
            }
        }
    }
}
