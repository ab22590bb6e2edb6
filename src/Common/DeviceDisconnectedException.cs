namespace OkraDfu.Common;

/// <summary>
/// Thrown when the USB device disappears during a DFU write.
/// </summary>
public sealed class DeviceDisconnectedException : IOException
{
    /// <summary>
    /// Derives from IOException so handlers that catch IOException also catch a disconnect.
    /// </summary>
    public DeviceDisconnectedException(string message) : base(message) { }
    public DeviceDisconnectedException(string message, Exception inner) : base(message, inner) { }
}
