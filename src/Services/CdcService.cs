/*
 * Asks a device over its USB serial (CDC) port for its product type text, returning null when no
 * port or no valid answer is found. ReadProductType first checks the shared UsbService for a
 * present device in Normal mode, then FindComPortForCurrentDevice picks a COM port by the device's
 * VID and PID. A request frame from BuildFrame is written up to twice, the reply is collected
 * until its declared length has arrived, and ParseResponse extracts the text. The _seq counter
 * persists across calls and goes into every frame.
 */
using System;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using OkraDfu.Common;

namespace OkraDfu.Services
{
    public sealed class CdcService
    {
        private const string TAG = "Cdc";
        private readonly UsbService _usb;
        /// <summary>
        /// Sequence number written into byte 5 of each frame; it advances after every attempt,
        /// successful or not, and wraps from 255 to 0.
        /// </summary>
        private byte _seq;
        private const int TimeoutMs = 2000;

        /// <summary>
        /// Frame layout shared by BuildFrame and ParseResponse: SOH, 16-bit little-endian data
        /// length, type, command, sequence, receiver, sender, data, then one checksum byte, so a
        /// frame is 9 bytes plus its data.
        /// </summary>
        private const byte SOH = 0xAA;
        private const byte TYPE_REQUEST = 1;
        private const byte TYPE_ACK = 5;
        private const byte CMD_READ_MODEL = 0x56;
        private const byte RECEIVER_DEVICE = 2;
        private const byte SENDER_HOST = 1;

        public CdcService(UsbService usb) => _usb = usb;

        /// <summary>
        /// Returns the trimmed product type, or null when no COM port matches, neither attempt
        /// yields a valid reply, or some other error occurs while the device is still present;
        /// disconnection and cancellation are thrown instead.
        /// </summary>
        public string ReadProductType(CancellationToken ct = default)
        {
            ct.ThrowIfCancellationRequested();

            if (!_usb.IsConnected || _usb.CurrentMode != UsbMode.Normal)
                throw new DeviceDisconnectedException("CDC device disconnected");

            if (!_usb.IsDeviceCurrentlyPresent())
                throw new DeviceDisconnectedException("CDC device disconnected");

            var port = FindComPortForCurrentDevice();
            if (port == null)
            {
                Logger.Warn(TAG, "no COM port matched current USB device");
                return null;
            }

            try
            {
                using var serial = new SerialPort(port, 115200, Parity.None, 8, StopBits.One);
                serial.ReadTimeout = TimeoutMs;
                serial.WriteTimeout = TimeoutMs;
                serial.Handshake = Handshake.None;
                serial.DtrEnable = true;
                serial.RtsEnable = true;
                serial.Open();
                // The pause and drain discard bytes already queued on the port, so the bytes read
                // later belong to the reply to this request; errors while draining are ignored.
                Thread.Sleep(100);
                try { while (serial.BytesToRead > 0) serial.ReadByte(); } catch { }

                for (var i = 0; i < 2; i++)
                {
                    ct.ThrowIfCancellationRequested();

                    // The request has no data, so it is 9 bytes; with _seq 0 the first eight bytes
                    // sum to 260, the low byte is 4, and the checksum byte is 0xFF - 4 = 0xFB.
                    var req = BuildFrame(TYPE_REQUEST, CMD_READ_MODEL, RECEIVER_DEVICE, SENDER_HOST, null);
                    serial.Write(req, 0, req.Length);
                    Logger.Debug(TAG, $"SEND({req.Length}): {ToHex(req)}");

                    var recv = new byte[256];
                    var total = 0;
                    var deadline = DateTime.UtcNow.AddMilliseconds(TimeoutMs);
                    while (total < recv.Length && DateTime.UtcNow < deadline)
                    {
                        ct.ThrowIfCancellationRequested();
                        try
                        {
                            // Asking for at least one byte makes Read block until data arrives or
                            // ReadTimeout expires, and that TimeoutException ends collection for
                            // this attempt.
                            var avail = Math.Max(1, serial.BytesToRead);
                            var n = serial.Read(recv, total, Math.Min(avail, recv.Length - total));
                            if (n > 0)
                            {
                                total += n;
                                if (total >= 3)
                                {
                                    // Once the length field has arrived, collection stops as soon
                                    // as the whole frame is buffered; a data length of 6 means 8 +
                                    // 6 + 1 = 15 bytes.
                                    var dataLen = (recv[1] & 0xFF) | ((recv[2] & 0xFF) << 8);
                                    var totalFrameLen = 8 + dataLen + 1;
                                    if (total >= totalFrameLen) break;
                                }
                            }
                        }
                        catch (TimeoutException) { break; }
                    }
                    Logger.Debug(TAG, $"RECV total({total}): {ToHex(recv, total)}");

                    // Fewer than 9 bytes cannot hold even an empty frame, so the attempt is
                    // dropped without parsing and the next one starts without the 200 ms pause.
                    if (total < 9)
                    {
                        _seq++;
                        continue;
                    }

                    var result = ParseResponse(recv, total);
                    if (result != null)
                    {
                        _seq++;
                        return result;
                    }

                    _seq++;
                    Thread.Sleep(200);
                }

                return null;
            }
            catch (DeviceDisconnectedException)
            {
                throw;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // An unexpected failure counts as a disconnection when the device has vanished, so
                // callers can tell an unplugged device from a bad reply.
                if (!_usb.IsDeviceCurrentlyPresent())
                    throw new DeviceDisconnectedException("CDC device disconnected", ex);

                Logger.Warn(TAG, "readProductType failed: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Requires the start byte, the ACK type and a positive data length that fits within the
        /// bytes read, then decodes the data as UTF-8 from offset 8, trimming NULs, spaces and line
        /// breaks; blank text counts as no answer.
        /// </summary>
        private static string ParseResponse(byte[] recv, int read)
        {
            if (recv[0] != SOH)
            {
                Logger.Warn(TAG, $"invalid SOH: 0x{recv[0]:x2}");
                return null;
            }

            var dataLen = (recv[1] & 0xFF) | ((recv[2] & 0xFF) << 8);
            var type = recv[3] & 0xFF;
            if (type != TYPE_ACK)
            {
                Logger.Warn(TAG, $"response TYPE=0x{type:x2} (expected ACK)");
                return null;
            }

            if (dataLen <= 0 || read < 8 + dataLen + 1)
            {
                Logger.Warn(TAG, $"response too short: dataLen={dataLen} read={read}");
                return null;
            }

            var productType = System.Text.Encoding.UTF8
                .GetString(recv, 8, dataLen)
                .Trim('\0', ' ', '\r', '\n');

            if (string.IsNullOrWhiteSpace(productType))
                return null;

            return productType;
        }

        /// <summary>
        /// Builds one frame around the current _seq; the last byte is 0xFF minus the low byte of
        /// the sum of all earlier bytes, so the low byte of the whole frame's sum is 0xFF.
        /// </summary>
        private byte[] BuildFrame(byte type, byte cmd, byte receiver, byte sender, byte[] data)
        {
            var dataLen = data?.Length ?? 0;
            var total = 8 + dataLen + 1;
            var frame = new byte[total];
            frame[0] = SOH;
            frame[1] = (byte)(dataLen & 0xFF);
            frame[2] = (byte)((dataLen >> 8) & 0xFF);
            frame[3] = type;
            frame[4] = cmd;
            frame[5] = _seq;
            frame[6] = receiver;
            frame[7] = sender;
            if (data != null) Array.Copy(data, 0, frame, 8, dataLen);
            var sum = 0;
            for (var i = 0; i < total - 1; i++) sum += frame[i];
            frame[total - 1] = (byte)(0xFF - (sum & 0xFF));
            return frame;
        }

        /// <summary>
        /// A WMI query lists Plug and Play entries whose caption contains '(COM', and the first
        /// whose DeviceID contains both VID_ and PID_ with the device's four hex digits wins. If
        /// WMI finds nothing, fails or takes over 3 seconds, the single serial port present is
        /// used; with none or several, null is returned.
        /// </summary>
        private string FindComPortForCurrentDevice()
        {
            if (_usb.CurrentMode != UsbMode.Normal) return null;

            var vidStr = $"VID_{_usb.DeviceVid:X4}";
            var pidStr = $"PID_{_usb.DevicePid:X4}";

            string match = null;

            try
            {
                // The query runs on a pool task so a slow WMI call cannot hold the caller past 3
                // seconds; a task that times out keeps running and its result is ignored.
                var task = System.Threading.Tasks.Task.Run<string>(() =>
                {
                    try
                    {
                        using var searcher = new System.Management.ManagementObjectSearcher(
                            "SELECT Caption, DeviceID FROM Win32_PnPEntity WHERE Caption LIKE '%(COM%'");
                        foreach (System.Management.ManagementObject obj in searcher.Get())
                        {
                            var deviceId = obj["DeviceID"]?.ToString() ?? "";
                            var caption = obj["Caption"]?.ToString() ?? "";

                            if (deviceId.IndexOf(vidStr, StringComparison.OrdinalIgnoreCase) >= 0 &&
                                deviceId.IndexOf(pidStr, StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                // The port name comes from the last parenthesised part of the
                                // caption, so a caption ending in '(COM5)' yields 'COM5'.
                                var open = caption.LastIndexOf('(');
                                var close = caption.LastIndexOf(')');
                                if (open >= 0 && close > open)
                                {
                                    var comPort = caption.Substring(open + 1, close - open - 1);
                                    Logger.Debug(TAG, $"matched COM port: {comPort} ({caption})");
                                    return comPort;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Warn(TAG, "WMI search failed: " + ex.Message);
                    }
                    return null;
                });

                if (task.Wait(3000))
                    match = task.Result;
                else
                    Logger.Warn(TAG, "WMI COM port search timed out (>3s)");
            }
            catch (Exception ex)
            {
                Logger.Warn(TAG, "WMI search wrapper failed: " + ex.Message);
            }

            if (match != null) return match;

            var ports = SerialPort.GetPortNames();
            return ports.Length == 1 ? ports[0] : null;
        }

        /// <summary>
        /// Formats the first len bytes, or all of them when len is negative, as space-separated
        /// lowercase hex pairs for debug logs.
        /// </summary>
        private static string ToHex(byte[] data, int len = -1)
        {
            if (len < 0) len = data.Length;
            return string.Join(' ', data.Take(len).Select(b => b.ToString("x2")));
        }
    }
}
