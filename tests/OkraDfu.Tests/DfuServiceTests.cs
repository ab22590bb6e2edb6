/*
 * Runs DfuService against a device attached in DFU mode as 0483:DF11 with bcdDevice 0x2200.
 * Afterwards the tests read the device folder to see what reached flash, the option bytes and the
 * USB ids. Flash offsets are relative to 0x08000000, and the flash holds 512 KB, so it ends at
 * 0x08080000. Faults such as unplugging and canceling are injected from inside OnProgress at a
 * chosen phase and count.
 */
using OkraDfu.Common;
using OkraDfu.Models;
using OkraDfu.Services;
using Xunit;

namespace OkraDfu.Tests;

[Collection("Stand-in device")]
public class DfuServiceTests
{
    /// <summary>
    /// A varying pattern, so that a shifted or repeated block would show up in the flash
    /// comparison.
    /// </summary>
    private static readonly byte[] Image = DfuSeBuilder.Pattern(5000);

    private static (UsbService Usb, DfuService Dfu) ConnectDfu(byte[] dfuFile = null)
    {
        StandInDevice.Attach("0483 DF11 2200");
        var usb = new UsbService();
        Assert.True(usb.Connect());
        // DfuService gets the ids of the connected device, and the file's VID/PID is compared
        // against them.
        var dfu = new DfuService(usb, usb.DeviceVid, usb.DevicePid);
        if (dfuFile != null) dfu.DfuFile = new DfuFile("fw.dfu", "fw.dfu", dfuFile);
        return (usb, dfu);
    }

    [Fact]
    public void ProgramFirmware_WritesTheElement_TheOptionBytes_AndResetsToNormalMode()
    {
        var (usb, dfu) = ConnectDfu(DfuSeBuilder.Build(0x08004000, Image));
        var phases = new List<DfuPhase>();
        // Records each phase once, on its first event, so the list shows the order of the phases.
        dfu.OnProgress += (phase, _, _) => { if (phases.LastOrDefault() != phase) phases.Add(phase); };

        using (usb) dfu.ProgramFirmware();

        // The element at 0x08004000 lands at flash offset 0x4000.
        Assert.Equal(Image, StandInDevice.Flash(0x4000, Image.Length));
        Assert.Equal(new byte[] { 0xE8, 0xAA }, File.ReadAllBytes(StandInDevice.File("option-bytes.bin")));
        // After programming, the device attaches again with a normal-mode id.
        Assert.StartsWith("0483 5741", File.ReadAllText(StandInDevice.File("usb")));
        Assert.Equal(new[] { DfuPhase.Erase, DfuPhase.Write, DfuPhase.Verify }, phases);
    }

    [Fact]
    public void LeaveDfuMode_BringsTheDeviceBackInNormalMode()
    {
        var (usb, dfu) = ConnectDfu();

        using (usb) dfu.LeaveDfuMode();

        using var again = new UsbService();
        Assert.True(again.Connect());
        Assert.Equal(UsbMode.Normal, again.CurrentMode);
        Assert.Equal((0x0483, 0x5741), (again.DeviceVid, again.DevicePid));
    }

    /// <summary>
    /// 0x07FFF000 lies below the flash start. 0x0807F000 plus 5000 bytes ends at 0x08080388, past
    /// 0x08080000.
    /// </summary>
    [Theory]
    [InlineData(0x08000000, 0xDF12, "PID/VID mismatch: file=0x483/0xDF12, expected=0x483/0xDF11")]
    [InlineData(0x07FFF000, 0xDF11, "firmware does not start at internal flash")]
    [InlineData(0x0807F000, 0xDF11, "firmware too large")]
    public void ProgramFirmware_RefusesAFileThatDoesNotFitTheDevice(int address, int pid, string message)
    {
        var (usb, dfu) = ConnectDfu(DfuSeBuilder.Build(address, Image, pid: pid));
        using (usb)
        {
            var ex = Assert.Throws<IOException>(() => dfu.ProgramFirmware());
            Assert.Equal(message, ex.Message);
        }
        // No flash.bin means that no write reached the device.
        Assert.False(File.Exists(StandInDevice.File("flash.bin")));
    }

    [Fact]
    public void ProgramFirmware_AnImageEndingAtTheLastByteOfFlash_IsWrittenAndVerified()
    {
        var image = DfuSeBuilder.Pattern(8192);
        // 0x08080000 − 8192 = 0x0807E000, so the last image byte is the last flash byte, and the
        // size limit must accept it.
        var (usb, dfu) = ConnectDfu(DfuSeBuilder.Build(0x08080000 - image.Length, image));

        using (usb) dfu.ProgramFirmware();

        Assert.Equal(image, StandInDevice.Flash(512 * 1024 - image.Length, image.Length));
    }

    [Fact]
    public void ProgramFirmware_OnAReadProtectedDevice_RemovesProtectionAndStops()
    {
        var (usb, dfu) = ConnectDfu(DfuSeBuilder.Build(0x08000000, Image));
        File.WriteAllText(StandInDevice.File("protected"), "");
        // Zeroed flash lets the test see the erase turn every byte into 0xFF.
        File.WriteAllBytes(StandInDevice.File("flash.bin"), new byte[512 * 1024]);

        using (usb)
        {
            var ex = Assert.Throws<IOException>(() => dfu.ProgramFirmware());
            Assert.Equal("Read protection was removed and the flash erased. Reconnect the device and start the update again.",
                ex.Message);
        }
        // The protection marker is cleared, and all 512 KB read as 0xFF.
        Assert.False(File.Exists(StandInDevice.File("protected")));
        Assert.All(StandInDevice.Flash(0, 512 * 1024), b => Assert.Equal(0xFF, b));
    }

    [Fact]
    public void ProgramFirmware_DeviceUnpluggedDuringTheWrite_ThrowsDeviceDisconnected()
    {
        var (usb, dfu) = ConnectDfu(DfuSeBuilder.Build(0x08000000, Image));
        dfu.OnProgress += (phase, done, _) =>
        {
            // Removing the usb file at the first write event takes the device off the bus partway
            // through programming.
            if (phase == DfuPhase.Write && done == 0) File.Delete(StandInDevice.File("usb"));
        };

        using (usb)
        {
            Assert.Throws<DeviceDisconnectedException>(() => dfu.ProgramFirmware());
            // The service records the disconnect as well as throwing.
            Assert.False(usb.IsConnected);
        }
    }

    [Fact]
    public void ProgramFirmware_CanceledDuringTheErase_StopsBeforeWriting()
    {
        var (usb, dfu) = ConnectDfu(DfuSeBuilder.Build(0x08000000, Image));
        using var cts = new CancellationTokenSource();
        // Cancels once the first erase step has reported.
        dfu.OnProgress += (phase, done, _) => { if (phase == DfuPhase.Erase && done == 1) cts.Cancel(); };

        using (usb) Assert.ThrowsAny<OperationCanceledException>(() => dfu.ProgramFirmware(cts.Token));

        // Because the cancel comes before any write, the flash stays blank and the device is not
        // reset out of DFU mode.
        Assert.All(StandInDevice.Flash(0, Image.Length), b => Assert.Equal(0xFF, b));
        Assert.StartsWith("0483 DF11", File.ReadAllText(StandInDevice.File("usb")));
    }
}
