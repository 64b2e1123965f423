/*
 * Tests drive the FAT library against an in-memory 1.44 MB image built by Floppy and opened
 * through Open, which binds a descriptor to a freshly initialised runtime and asserts that the
 * open succeeded. Each test covers one area: runtime set-up, volume figures, rejection of bad
 * images, sector and stream access, the write switch, volume labels, flag packing and licence
 * objects. Tests that check what reached the image keep the MemoryStream and read its buffer,
 * which works because Floppy builds the stream with a publicly visible buffer. Errors are checked
 * as exceptions, the descriptor's default, or as return values and ErrorWindow once Exception is
 * turned off.
 */
using System;
using System.IO;
using System.Text;
using Garlelio;
using Garlelio.FAT;
using Xunit;

public class FatTests
{
    // A 1.44 MB FAT12 floppy image: 2847 one-sector clusters, of which clusters 2 to 4 hold a chain.
    internal static MemoryStream Floppy()
    {
        // The image is 2880 zero-filled sectors of 512 bytes, so any byte the builder does not set
        // reads as 0.
        var image = new byte[2880 * 512];
        byte[] boot = { 0xEB, 0x3C, 0x90, (byte)'M', (byte)'K', (byte)'F', (byte)'S', (byte)'.', (byte)'F', (byte)'A', (byte)'T',
            0x00, 0x02, 1, 1, 0, 2, 224, 0, 0x40, 0x0B, 0xF0, 9, 0, 18, 0, 2, 0 };
        // The header bytes go at offset 0, and the fields set below follow them at the fixed
        // offsets 38, 39 and 43.
        boot.CopyTo(image, 0);
        image[38] = 0x29;
        // BitConverter writes the value in the machine's byte order, and the open test reads it
        // back as IDVolume 0x1234ABCD.
        BitConverter.GetBytes(0x1234ABCDu).CopyTo(image, 39);
        // The 19 characters are an 11-character space-padded label followed by an 8-character type
        // field; the label test reads the same 11 bytes at offset 43.
        Encoding.ASCII.GetBytes("TESTVOL    FAT12   ").CopyTo(image, 43);
        // Bytes 510 and 511 end the boot sector; the virtual-disk test reads them back by seeking
        // to 510.
        image[510] = 0x55;
        image[511] = 0xAA;
        // The same table is written at sector 1 and at sector 10, byte offsets 512 and 5120.
        byte[] fat = { 0xF0, 0xFF, 0xFF, 0x03, 0x40, 0x00, 0xFF, 0x0F };
        fat.CopyTo(image, 512);
        fat.CopyTo(image, 10 * 512);
        // writable is true so sector writes can land, and publiclyVisible is true so tests can
        // call GetBuffer and see writes without copying the image.
        return new MemoryStream(image, 0, image.Length, true, true);
    }

    internal static FATS_Descriptor Open(Stream image, bool write = true)
    {
        // Each call initialises a runtime under a new Guid. Write is set in the initialiser,
        // before Open; the write test changes it only between Close and a fresh Open, not on an
        // open descriptor.
        var fat = new FATS_Descriptor(FATS_Initializer.Init(Guid.NewGuid(), 0, true, false, false)) { Write = write };
        // Asserting here means every caller starts from an opened volume, and a failed open stops
        // the test at this point.
        Assert.True(fat.Open(image));
        return fat;
    }

    /// <summary>
    /// GuidToString is expected to give the Guid upper-cased inside braces. The descriptor built on
    /// a runtime is disposed before Done is called on that runtime, and a zero handle is refused
    /// when a descriptor is constructed.
    /// </summary>
    [Fact]
    public void InitLoadsTheRuntimeAndPopupsReachStandardError()
    {
        var uuid = Guid.NewGuid();
        Assert.Equal("{" + uuid.ToString().ToUpper() + "}", FATS_Initializer.GuidToString(uuid));
        Assert.Equal(IntPtr.Zero, FATS_Initializer.Init("", 0, true, false, false));
        Assert.True(FATS_Initializer.IsInstalled(uuid, false, 0));
        IntPtr runtime = FATS_Initializer.Init(uuid, 0, true, false, false);
        Assert.NotEqual(IntPtr.Zero, runtime);
        using (var fat = new FATS_Descriptor(runtime))
        {
            Assert.Equal(4, fat.HiVersion);
        }
        FATS_Initializer.Done(runtime);
        Assert.Throws<FATS_ExceptionParameter>(() => new FATS_Descriptor(IntPtr.Zero));
        // Standard error is swapped for a StringWriter so the popup text can be read, and it is
        // restored in finally so a throwing popup cannot leave later tests writing into this
        // writer.
        TextWriter old = Console.Error;
        var err = new StringWriter();
        Console.SetError(err);
        try
        {
            FATS_Initializer.ShowPopupWarning(IntPtr.Zero, "disk is full", "FAT");
        }
        finally
        {
            Console.SetError(old);
        }
        // The expected text is the caption, a colon and a space, then the message.
        Assert.Contains("FAT: disk is full", err.ToString());
    }

    /// <summary>
    /// With 3 clusters in use, capacity is 2847 × 512 = 1457664 bytes, used is 3 × 512 = 1536 and
    /// free is 2844 × 512 = 1456128, so used plus free equals capacity. Close then makes Opened
    /// false while still inside the using block.
    /// </summary>
    [Fact]
    public void OpenReadsTheVolumeIdAndCountsFreeClusters()
    {
        using (var fat = Open(Floppy()))
        {
            Assert.True(fat.Opened());
            Assert.Equal(0x1234ABCDu, fat.IDVolume);
            Assert.Equal(2847L * 512, fat.CapacityBytes);
            Assert.Equal(3L * 512, fat.UsedBytes);
            Assert.Equal(2844L * 512, fat.FreeBytes);
            fat.Close();
            Assert.False(fat.Opened());
        }
    }

    /// <summary>
    /// Under the descriptor's default Exception setting, a zero-filled 4096-byte stream makes Open
    /// throw, and the message names the method and the code after error-windows. Once Exception is
    /// false, the same kind of failure returns false with the code in ErrorWindow. The descriptor
    /// stays closed but can still open a valid image afterwards.
    /// </summary>
    [Fact]
    public void OpenRejectsWhatIsNotAFatVolume()
    {
        IntPtr runtime = FATS_Initializer.Init(Guid.NewGuid(), 0, true, false, false);
        var fat = new FATS_Descriptor(runtime);
        var e = Assert.Throws<FATS_Exception>(() => fat.Open(new MemoryStream(new byte[4096])));
        Assert.Contains("FATS_Descriptor::Open", e.Message);
        Assert.Contains("error-windows : '1005'", e.Message);
        fat.Exception = false;
        MemoryStream image = Floppy();
        image.GetBuffer()[12] = 4; // 1024-byte sectors
        Assert.False(fat.Open(image));
        Assert.Equal(1005u, fat.ErrorWindow);
        Assert.False(fat.Opened());
        Assert.True(fat.Open(Floppy()));
    }

    /// <summary>
    /// WriteSector(100, data, 2) covers sectors 100 and 101, so data[600] lands 600 − 512 = 88
    /// bytes into sector 101, at buffer offset 101 × 512 + 88 = 51800. The last sector is 2879:
    /// reading one sector there works, while reading two would run past the end and fails, as does
    /// writing at 2880. The code is read through UpdateError after the failed write.
    /// </summary>
    [Fact]
    public void SectorsRoundTripAndStopAtTheLastOne()
    {
        MemoryStream image = Floppy();
        using (var fat = Open(image))
        {
            var data = new byte[1024];
            // A seeded Random gives the same bytes on every run.
            new Random(3).NextBytes(data);
            Assert.True(fat.WriteSector(100, data, 2));
            Assert.Equal(data[600], image.GetBuffer()[101 * 512 + 88]);
            var back = new byte[1024];
            Assert.True(fat.ReadSector(100, back, 2));
            Assert.Equal(data, back);
            Assert.True(fat.ReadSector(2879, back, 1));
            Assert.False(fat.ReadSector(2879, back, 2));
            Assert.False(fat.WriteSector(2880, data, 1));
            fat.UpdateError();
            Assert.Equal(27u, fat.ErrorWindow);
        }
    }

    /// <summary>
    /// With Write false, both WriteSector and the virtual disk's Write are refused, and the
    /// snapshot taken before opening shows the image left unchanged.
    /// </summary>
    [Fact]
    public void WritesAreRefusedUnlessOpenedWithWrite()
    {
        MemoryStream image = Floppy();
        byte[] before = image.ToArray(), data = new byte[512];
        new Random(5).NextBytes(data);
        using (var fat = Open(image, false))
        {
            Assert.False(fat.WriteSector(100, data, 1));
            fat.UpdateError();
            Assert.Equal(19u, fat.ErrorWindow);
            var e = Assert.Throws<IOException>(() => fat.GetVirtualDisk().Write(data, 0, 3));
            Assert.Contains("errorwindows : '19'", e.Message);
            Assert.Equal(before, image.ToArray());
            // Write is switched between Close and a fresh Open of the same image, after which the
            // sector write succeeds. Its last byte sits at 100 × 512 + 511 = 51711 and is checked
            // after the using block has disposed the descriptor.
            fat.Close();
            fat.Write = true;
            Assert.True(fat.Open(image));
            Assert.True(fat.WriteSector(100, data, 1));
        }
        Assert.Equal(data[511], image.GetBuffer()[100 * 512 + 511]);
    }

    /// <summary>
    /// A label is stored upper-cased and space-padded to 11 characters in two places: the boot
    /// sector at offset 43 and the first entry of sector 19, whose byte 11 is 0x08, the FAT
    /// volume-label attribute. A name with '*' is refused, by an exception under the default
    /// setting and by false once Exception is off.
    /// </summary>
    [Fact]
    public void SetVolumeNameWritesTheLabelIntoTheImage()
    {
        MemoryStream image = Floppy();
        using (var fat = Open(image))
        {
            Assert.True(fat.SetVolumeName("backup 1"));
            Assert.Throws<FATS_Exception>(() => fat.SetVolumeName("BAD*NAME"));
            fat.Exception = false;
            Assert.False(fat.SetVolumeName("BAD*NAME"));
        }
        // The second descriptor opens a copy taken after the first was disposed, so it sees only
        // what reached the image bytes.
        using (var fat = Open(new MemoryStream(image.ToArray())))
        {
            var boot = new byte[512];
            Assert.True(fat.ReadSector(0, boot, 1));
            Assert.Equal("BACKUP 1   ", Encoding.ASCII.GetString(boot, 43, 11));
            var root = new byte[512];
            Assert.True(fat.ReadSector(19, root, 1));
            Assert.Equal("BACKUP 1   ", Encoding.ASCII.GetString(root, 0, 11));
            Assert.Equal(0x08, root[11]);
        }
    }

    /// <summary>
    /// Length is the whole image, 2880 × 512 = 1474560 bytes, not the cluster capacity. After
    /// seeking to two bytes before the end, a 4-byte read gets 2 bytes and the next read gets 0.
    /// Reading at 510 fills only two[0] and two[1], so two[2] and two[3] keep their zeros. A write
    /// at 5000 moves Position to 5003 and puts its last byte at 5002. SetLength is refused and
    /// changes neither length nor position, and Close makes the stream invalid.
    /// </summary>
    [Fact]
    public void VirtualDiskReadsWritesAndSeeksOverTheVolume()
    {
        MemoryStream image = Floppy();
        using (var fat = Open(image))
        {
            DiskStream disk = fat.GetVirtualDisk();
            Assert.Equal(2880L * 512, disk.Length);
            Assert.Equal(disk.Length - 2, disk.Seek(-2, SeekOrigin.End));
            var two = new byte[4];
            Assert.Equal(2, disk.Read(two, 0, 4));
            Assert.Equal(0, disk.Read(two, 0, 4));
            disk.Seek(510, SeekOrigin.Begin);
            Assert.Equal(2, disk.Read(two, 0, 2));
            Assert.Equal(new byte[] { 0x55, 0xAA, 0, 0 }, two);
            disk.Position = 5000;
            disk.Write(new byte[] { 1, 2, 3 }, 0, 3);
            Assert.Equal(5003, disk.Position);
            Assert.Equal(3, image.GetBuffer()[5002]);
            Assert.Throws<NotSupportedException>(() => disk.SetLength(1024));
            Assert.Equal(2880L * 512, disk.Length);
            Assert.Equal(5003, disk.Position);
            disk.Close();
            Assert.False(disk.Valid);
        }
    }

    /// <summary>
    /// Format on an empty stream must throw exactly Exception, since Assert.Throws does not accept
    /// subclasses. GetFlags packs each config's switches into one value, and the constants pin that
    /// packing for these settings. A licence with a non-zero handle is refused by ShowLicense and
    /// by UnLoadLicense, yet UnLoadLicense still clears the handle.
    /// </summary>
    [Fact]
    public unsafe void UtilityConfigAndLicenceKeepTheirRules()
    {
        IntPtr runtime = FATS_Initializer.Init(Guid.NewGuid(), 0, true, false, false);
        var utility = new FATS_Utility(runtime);
        Assert.Throws<Exception>(() => utility.Format(new MemoryStream(), false, 256));
        Assert.True(utility.LicenseRequired);
        var config = new FATS_ConfigInit { Encipher = true, SensitiveCaseFile = false };
        Assert.Equal(0x51u, config.GetFlags());
        var init = new FATS_Config_InitFat { ProtectWriteVDisk = true, SensitiveCaseFile = false };
        Assert.Equal(0x8050u, init.GetFlags());
        using (var fat = Open(Floppy()))
        {
            Assert.True(fat.LicenseRequired);
            Assert.Null(fat.Authorization());
            fat.License = new License { Handle = new IntPtr(1234) };
            Assert.False(fat.ShowLicense());
            Assert.False(fat.UnLoadLicense(false));
            Assert.Equal(IntPtr.Zero, fat.License.Handle);
        }
        // With neither pointer, Capacity is −1 and FAT_Reever is false.
        var none = new FATS_LicenseInfo(null, null);
        Assert.Equal(-1L, none.Capacity);
        Assert.False(none.FAT_Reever);
        byte[] allowed = { 1, 0, 0, 0 }, authorization = new byte[64];
        authorization[28] = 1; // Runtime_Extra2
        // fixed pins both arrays so the pointers stay valid while info reads them, and info is
        // disposed inside the block. FAT_Reever follows the allowed block even with no
        // authorization, the runtime flags come from the authorization block, and after Dispose
        // FAT_Reever reads false.
        fixed (byte* a = authorization, f = allowed)
        {
            Assert.True(new FATS_LicenseInfo(null, f).FAT_Reever);
            var info = new FATS_LicenseInfo(a, f);
            Assert.True(info.FAT_Reever);
            Assert.True(info.RuntimeExtra2);
            Assert.False(info.RuntimeExtra1);
            info.Dispose();
            Assert.False(info.FAT_Reever);
        }
    }

    /// <summary>
    /// Unlike the descriptor, FATS_MakeRO does not throw by default: with no builder PopDirectory
    /// returns false. It throws only once Exception is set, and the message names the step that
    /// failed.
    /// </summary>
    [Fact]
    public void PopDirectoryFailsWithoutABuilder()
    {
        var ro = new FATS_MakeRO();
        Assert.False(ro.PopDirectory());
        ro.Exception = true;
        var e = Assert.Throws<FATS_Exception>(() => ro.PopDirectory());
        Assert.StartsWith("Build-FATS Error 'Pop Directory'", e.Message);
    }
}
