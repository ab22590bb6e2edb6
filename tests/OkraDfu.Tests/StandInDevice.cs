using Xunit;

namespace OkraDfu.Tests;

/// <summary>The folder where the stand-in of stubs/ keeps the device, as it finds it.</summary>
internal static class StandInDevice
{
    public static readonly string Dir =
        Environment.GetEnvironmentVariable("OKRADFU_DEVICE_DIR") is { Length: > 0 } dir
            ? dir
            : Path.Combine(Path.GetTempPath(), "okradfu-device");

    /// <summary>A new device, attached as "VVVV PPPP BBBB", with blank flash.</summary>
    public static void Attach(string usb)
    {
        if (Directory.Exists(Dir)) Directory.Delete(Dir, true);
        Directory.CreateDirectory(Dir);
        System.IO.File.WriteAllText(File("usb"), usb);
    }

    public static string File(string name) => Path.Combine(Dir, name);

    public static byte[] Flash(int offset, int length)
    {
        var path = File("flash.bin");
        return System.IO.File.Exists(path)
            ? System.IO.File.ReadAllBytes(path).AsSpan(offset, length).ToArray()
            : Enumerable.Repeat((byte)0xFF, length).ToArray();
    }
}

[CollectionDefinition("Stand-in device", DisableParallelization = true)]
public class StandInDeviceCollection { }
