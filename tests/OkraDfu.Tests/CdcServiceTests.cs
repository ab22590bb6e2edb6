/*
 * Drives CdcService.ReadProductType against the device folder. Each test attaches a device with
 * the given VID, PID and bcdDevice, writes its product text, connects, and reads. Tests share that
 * folder, so the collection runs them one at a time.
 */
using OkraDfu.Common;
using OkraDfu.Services;
using Xunit;

namespace OkraDfu.Tests;

[Collection("Stand-in device")]
public class CdcServiceTests
{
    private static string ReadProductType(string usb, string product)
    {
        StandInDevice.Attach(usb);
        File.WriteAllText(StandInDevice.File("product"), product);
        using var usbService = new UsbService();
        Assert.True(usbService.Connect());
        return new CdcService(usbService).ReadProductType();
    }

    [Fact]
    public void ReadProductType_ReturnsTheTrimmedProductText()
    {
        // The leading space, the CR, the LF and the trailing NUL are all stripped from the answer.
        Assert.Equal("OKRA-X1 Pro", ReadProductType("0483 5741 0200", " OKRA-X1 Pro\r\n\0"));
    }

    [Fact]
    public void ReadProductType_OnADeviceInDfuMode_ThrowsDeviceDisconnected()
    {
        // Connect still succeeds on the bootloader id, but no serial port is listed, so the read
        // ends in a disconnect.
        Assert.Throws<DeviceDisconnectedException>(() => ReadProductType("0483 DF11 2200", "OKRA-X1"));
    }

    [Fact]
    public void ReadProductType_BlankAnswer_GivesNull()
    {
        // A reply of only whitespace comes back as null, not as an empty string.
        Assert.Null(ReadProductType("0483 5742 0200", " \r\n"));
    }
}
