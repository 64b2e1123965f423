using System;
using System.IO;
using System.Text;
using Garlelio.FAT;

namespace Example
{
    internal static class FatExample
    {
        // Opens the FAT image file given, prints its volume ID, label, capacity, used and free bytes,
        // and sets a new label when one is given (opening the volume for writing).
        internal static int Run(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: Example.exe fat <image> [label]");
                return 2;
            }
            if (!File.Exists(args[0]))
            {
                Console.Error.WriteLine("{0}: no such file", args[0]);
                return 1;
            }
            IntPtr runtime = FATS_Initializer.Init(Guid.NewGuid(), 0, true, false, false);
            using (var image = new FileStream(args[0], FileMode.Open, args.Length > 1 ? FileAccess.ReadWrite : FileAccess.Read))
            using (var fat = new FATS_Descriptor(runtime))
            {
                fat.Write = args.Length > 1;
                try
                {
                    fat.Open(image);
                    if (args.Length > 1)
                    {
                        fat.SetVolumeName(args[1]);
                    }
                }
                catch (FATS_Exception e)
                {
                    Console.Error.WriteLine(e.Message);
                    return 1;
                }
                var boot = new byte[512];
                fat.ReadSector(0, boot, 1);
                // The label sits in the boot sector at 43 (FAT12/16) or 71 (FAT32, no 16-bit FAT size).
                int at = boot[22] == 0 && boot[23] == 0 ? 71 : 43;
                Console.WriteLine("volume ID {0:X4}-{1:X4}", fat.IDVolume >> 16, fat.IDVolume & 0xFFFF);
                Console.WriteLine("label     {0}", Encoding.ASCII.GetString(boot, at, 11).TrimEnd());
                Console.WriteLine("capacity  {0} bytes", fat.CapacityBytes);
                Console.WriteLine("used      {0} bytes", fat.UsedBytes);
                Console.WriteLine("free      {0} bytes", fat.FreeBytes);
            }
            FATS_Initializer.Done(runtime);
            return 0;
        }
    }
}
