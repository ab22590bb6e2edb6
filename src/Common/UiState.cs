using OkraDfu.Resources;

namespace OkraDfu.Common;

/// <summary>Main-window UI state.</summary>
public enum UiState
{
    /// <summary>No supported device detected on USB.</summary>
    Disconnected,
    /// <summary>Device found but USB access rights are insufficient.</summary>
    PermissionNeeded,
    /// <summary>A driver is needed to access the device.</summary>
    DriverNeeded,
    /// <summary>Driver installation in progress.</summary>
    DriverInstalling,
    /// <summary>Normal-mode device connected and ready.</summary>
    Connected,
    /// <summary>Communicating with the device (reading firmware version).</summary>
    Checking,
    /// <summary>Installed version == latest server version.</summary>
    UpToDate,
    /// <summary>A newer version is available on the server.</summary>
    UpdateAvailable,
    /// <summary>Firmware download + DFU write in progress.</summary>
    Updating,
    /// <summary>Write completed successfully.</summary>
    Done,
    /// <summary>Error occurred.</summary>
    Error,
    /// <summary>Device in DFU mode and waiting for recovery.</summary>
    DfuRecovery,
}

/// <summary>USB mode of the connected device.</summary>
public enum UsbMode
{
    /// <summary>
    /// Unknown covers the case where no device, or no recognised one, has been classified yet.
    /// </summary>
    Unknown,
    Normal,
    Dfu,
}
