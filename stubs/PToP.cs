// Stand-in for the PToP native runtime: start, version, stop and the licence calls,
// which go to the licence stand-in in Mxas.cs.
using System;

namespace Garlelio
{
    public partial class PToP
    {
        private static bool PToP_Init(bool p0, bool p1, uint forceversion, bool loaddefaultiffail)
        {
            return Mxas.Load();
        }

        private static uint PToP_Ver()
        {
            return Mxas.Version;
        }

        private static void PToP_Done()
        {
        }

        private static bool PToP_ShowLicense(IntPtr hlic)
        {
            return Mxas.ShowLicense(hlic);
        }

        private static bool PToP_UnLoadLicense(IntPtr hlic, bool exitappli)
        {
            return Mxas.UnLoadLicense(hlic);
        }

        private static bool PToP_License_Required()
        {
            return Mxas.LicenseRequired();
        }
    }
}
