// Stand-in for System.IO.Ports.SerialPort and the CDC side of the device behind it, which the
// net10.0 build of src/OkraDfu.csproj compiles against in place of the System.IO.Ports package.
// It has only the members that CdcService calls. The device is the one that libusb_device.c keeps
// in its folder ($OKRADFU_DEVICE_DIR, else okradfu-device under $TMPDIR or /tmp): its port is
// listed while the `usb` file names a normal-mode device, and it answers a read-model request
// with the text of the folder's `product` file.

namespace System.IO.Ports;

public enum Parity { None, Odd, Even, Mark, Space }

public enum StopBits { None, One, Two, OnePointFive }

public enum Handshake { None, XOnXOff, RequestToSend, RequestToSendXOnXOff }

public sealed class SerialPort : IDisposable
{
    private const string DevicePort = "/dev/ttyACM0";
    private const byte SOH = 0xAA;
    private const byte TYPE_REQUEST = 1;
    private const byte TYPE_ACK = 5;
    private const byte CMD_READ_MODEL = 0x56;

    private static readonly string DeviceDir =
        Environment.GetEnvironmentVariable("OKRADFU_DEVICE_DIR") is { Length: > 0 } dir
            ? dir
            : Path.Combine(Path.GetTempPath(), "okradfu-device");

    private readonly string _portName;
    private readonly Queue<byte> _received = new();

    public SerialPort(string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits)
    {
        _portName = portName;
    }

    public int ReadTimeout { get; set; } = -1;

    public int WriteTimeout { get; set; } = -1;

    public Handshake Handshake { get; set; }

    public bool DtrEnable { get; set; }

    public bool RtsEnable { get; set; }

    public int BytesToRead => _received.Count;

    /// <summary>The device's port while a normal-mode device is attached, else none.</summary>
    public static string[] GetPortNames() => NormalModeDeviceAttached() ? new[] { DevicePort } : Array.Empty<string>();

    public void Open()
    {
        if (!NormalModeDeviceAttached())
            throw new IOException($"{_portName}: no such device");
    }

    /// <summary>Hands one frame to the device, which queues its answer.</summary>
    public void Write(byte[] buffer, int offset, int count)
    {
        var answer = Answer(buffer.AsSpan(offset, count));
        if (answer != null)
            foreach (var b in answer) _received.Enqueue(b);
    }

    public int Read(byte[] buffer, int offset, int count)
    {
        WaitForData();
        var n = 0;
        while (n < count && _received.Count > 0) buffer[offset + n++] = _received.Dequeue();
        return n;
    }

    public int ReadByte()
    {
        WaitForData();
        return _received.Dequeue();
    }

    public void Dispose() => _received.Clear();

    /// <summary>The device sends nothing but its answers, so an empty read times out.</summary>
    private void WaitForData()
    {
        if (_received.Count > 0) return;
        Thread.Sleep(ReadTimeout);
        throw new TimeoutException("The operation has timed out.");
    }

    private static bool NormalModeDeviceAttached()
    {
        var usb = Path.Combine(DeviceDir, "usb");
        if (!File.Exists(usb)) return false;
        var ids = File.ReadAllText(usb).Split(' ', StringSplitOptions.RemoveEmptyEntries);
        return ids.Length >= 2 && !(Convert.ToInt32(ids[0], 16) == 0x0483 && Convert.ToInt32(ids[1], 16) == 0xDF11);
    }

    /// <summary>
    /// An ACK to a read-model request whose checksum holds: same command and sequence, receiver
    /// and sender swapped, the product text as data. Anything else gets no answer.
    /// </summary>
    private static byte[] Answer(ReadOnlySpan<byte> request)
    {
        if (request.Length < 9 || request[0] != SOH) return null;
        if (request.Length != 9 + (request[1] | request[2] << 8)) return null;
        if (request[^1] != Checksum(request[..^1])) return null;
        if (request[3] != TYPE_REQUEST || request[4] != CMD_READ_MODEL) return null;

        var product = File.ReadAllBytes(Path.Combine(DeviceDir, "product"));
        var ack = new byte[9 + product.Length];
        ack[0] = SOH;
        ack[1] = (byte)product.Length;
        ack[2] = (byte)(product.Length >> 8);
        ack[3] = TYPE_ACK;
        ack[4] = request[4];
        ack[5] = request[5];
        ack[6] = request[7];
        ack[7] = request[6];
        product.CopyTo(ack, 8);
        ack[^1] = Checksum(ack.AsSpan(0, ack.Length - 1));
        return ack;
    }

    /// <summary>0xFF minus the low byte of the sum, as CdcService.BuildFrame makes it.</summary>
    private static byte Checksum(ReadOnlySpan<byte> bytes)
    {
        var sum = 0;
        foreach (var b in bytes) sum += b;
        return (byte)(0xFF - (sum & 0xFF));
    }
}
