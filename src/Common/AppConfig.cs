namespace OkraDfu.Common;

/// <summary>
/// Central configuration for USB identifiers, endpoints and timing.
/// </summary>
public static class AppConfig
{
    /// <summary>App version shown in the UI.</summary>
    public const string AppVersion = "1.0.4";

    /// <summary>Firmware service host.</summary>
    public const string FirmwareApiHost = "http://firmware-host.example";

    /// <summary>Product kind identifier.</summary>
    public const string DeviceKind = "VENICE_IPA_APROW";

    /// <summary>Release channel.</summary>
    public const string Channel = "aoc";

    /// <summary>DfuSe VID — matches dfu-util -d 1155:57105.</summary>
    public const int DfuVid = 0x0483;

    /// <summary>DfuSe PID — matches dfu-util -d 1155:57105.</summary>
    public const int DfuPid = 0xDF11;

    /// <summary>Normal-mode VID/PID pairs.</summary>
    public static readonly (int Vid, int Pid)[] NormalDevices =
    {
        (0x0483, 0x5741),
        (0x4817, 0x4242),
        (0x0483, 0x5742),
        (0x17EF, 0xB816),
        (0x0483, 0x5743),
    };

    /// <summary>HID interface index for a normal-mode PID.</summary>
    public static int HidInterfaceIndex(int pid) => pid switch
    {
        0x5742 => 6,
        0xB816 => 4,
        0x5743 => 3,
        _      => 1,
    };

    /// <summary>Reconnect window while in DFU mode.</summary>
    public const int DfuReconnectTimeoutMs = 90_000;

    /// <summary>Reconnect window after a normal-mode switch command.</summary>
    public const int NormalReconnectTimeoutMs = 45_000;

    /// <summary>Firmware list local cache lifetime (7 days).</summary>
    public const int FirmwareCacheMaxAgeMs = 7 * 24 * 60 * 60 * 1000;

    /// <summary>Application display name (Strings.AppTitle).</summary>
    public static string AppName => Resources.Strings.AppTitle;
}
