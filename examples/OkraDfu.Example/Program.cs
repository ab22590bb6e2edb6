using OkraDfu.Common;
using OkraDfu.Models;
using OkraDfu.Services;

// Does the caller's part: connects the device, then programs the .dfu file named on the command
// line into a device in DFU mode, or, without a file, makes it leave DFU mode; a device in normal
// mode is asked for its product type.
Logger.OnLog += e => Console.WriteLine($"[{e.Level}] [{e.Tag}] {e.Message}");
Logger.Init();
Console.WriteLine($"{AppConfig.AppName} {AppConfig.AppVersion}");

using var usb = new UsbService();
if (!usb.Connect())
{
    Console.Error.WriteLine("no supported device connected");
    return 1;
}

try
{
    if (usb.CurrentMode == UsbMode.Dfu)
    {
        var dfu = new DfuService(usb, usb.DeviceVid, usb.DevicePid);
        if (args.Length > 0)
        {
            var path = args[0];
            dfu.DfuFile = new DfuFile(path, Path.GetFileName(path), File.ReadAllBytes(path));
            dfu.OnProgress += (phase, done, total) => Console.WriteLine($"{phase} {done}/{total}");
            dfu.ProgramFirmware();
            Console.WriteLine(dfu.DfuFile.Summary());
        }
        else
        {
            dfu.LeaveDfuMode();
            Console.WriteLine("left DFU mode");
        }
    }
    else
    {
        Console.WriteLine($"product type: {new CdcService(usb).ReadProductType() ?? "(no answer)"}");
    }
    return 0;
}
catch (Exception ex)
{
    Console.Error.WriteLine($"failed: {ex.Message}");
    return 1;
}
