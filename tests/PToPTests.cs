/*
 * Checks the PToP wrapper in several areas: Init and version reporting, and LaunchProgram on a
 * present and a missing file. It also covers the refused licence, the clamping of Quality, the
 * bits the function properties set in Flags, and the licence handle reset on Dispose. Tests that
 * use the runtime call Init first; the settings test works without it.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using Garlelio;
using Xunit;

public class PToPTests
{
    [Fact]
    public void InitStartsOnceAndReportsVersions()
    {
        using (var ptop = new PToP())
        {
            Assert.True(ptop.Init());
            Assert.True(ptop.Version() >= 8);
            Assert.Equal(8u, ptop.ClassVersion());
            var e = Assert.Throws<PToP_Exception>(() => ptop.Init());
            Assert.Equal("API already initialized", e.Message);
            ptop.Exception = false;
            Assert.True(ptop.Init());
        }
    }

    [Fact]
    public void LaunchProgramRunsTheFileAndFailsOnAMissingOne()
    {
        string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        string script = Path.Combine(dir, "write.sh"), output = Path.Combine(dir, "out.txt");
        // The script writes into the path given as its first argument; chmod makes it runnable.
        File.WriteAllText(script, "#!/bin/sh\necho launched > \"$1\"\n");
        System.Diagnostics.Process.Start("chmod", "+x " + script).WaitForExit();
        using (var ptop = new PToP())
        {
            ptop.Init();
            // FileName holds the program followed by its argument, separated by a space.
            ptop.FileName = script + " " + output;
            Assert.True(ptop.LaunchProgram());
            // LaunchProgram returns before the script has run, so this polls for up to 100 * 50 ms
            // = 5 s for its output file.
            for (int i = 0; i < 100 && !File.Exists(output); i++)
            {
                Thread.Sleep(50);
            }
            Assert.True(File.Exists(output));
            ptop.FileName = Path.Combine(dir, "missing.sh");
            Assert.False(ptop.LaunchProgram());
        }
    }

    [Fact]
    public void LicenceIsRequiredAndNoneCanBeShownOrUnloaded()
    {
        using (var ptop = new PToP())
        {
            ptop.Init();
            Assert.True(ptop.LicenseRequired);
            Assert.False(ptop.ShowLicense());
            Assert.False(ptop.UnLoadLicense(true));
            Assert.Null(ptop.Authorization());
        }
    }

    [Fact]
    public void SettingsClampQualityAndOwnTheirFlagBits()
    {
        var ptop = new PToP();
        // Quality is clamped into 0..100: -5 becomes 0 and 150 becomes 100.
        ptop.Quality = -5;
        Assert.Equal(0, ptop.Quality);
        ptop.Quality = 150;
        Assert.Equal(100, ptop.Quality);
        ptop.Flags = 0;
        ptop.Color = true;
        ptop.ExportFunction = true;
        // Color and ExportFunction give 32768 | 8. Setting the other three function flags and
        // clearing Color gives 15, so the four function flags together fill the low four bits.
        Assert.Equal(32768u | 8u, ptop.Flags);
        ptop.ZoomFunction = true;
        ptop.MonoChromeFunction = true;
        ptop.CopyFunction = true;
        ptop.Color = false;
        Assert.Equal(15u, ptop.Flags);
        Assert.True(ptop.SetIcon(SystemIcons.Application));
    }

    [Fact]
    public void DisposeUnloadsTheLicenceHandle()
    {
        var ptop = new PToP();
        ptop.Init();
        // Dispose resets the licence handle, set here by hand, to IntPtr.Zero.
        ptop.License = new License { Handle = new IntPtr(1234) };
        ptop.Dispose();
        Assert.Equal(IntPtr.Zero, ptop.License.Handle);
    }
}
