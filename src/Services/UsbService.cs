using System;
using System.Runtime.InteropServices;
using OkraDfu.Common;

namespace OkraDfu.Services
{
    /// <summary>
    /// Opens the first supported device, in normal or DFU mode, through libusb-1.0 and sends
    /// control transfers to it. On Windows libusb-1.0.dll reaches the device through WinUSB.
    /// </summary>
    public sealed class UsbService : IDisposable
    {
        private const string TAG = "Usb";
        private const string LIBUSB = "libusb-1.0";
        private const int LIBUSB_ERROR_NO_DEVICE = -4;

        private IntPtr _context;
        private IntPtr _handle;
        private bool _interfaceClaimed;

        public bool IsConnected { get; private set; }

        public UsbMode CurrentMode { get; private set; } = UsbMode.Unknown;

        public int DeviceVid { get; private set; }

        public int DevicePid { get; private set; }

        /// <summary>bcdDevice of the opened device; DfuService picks its block size from it.</summary>
        public int DeviceVersion { get; private set; }

        /// <summary>
        /// Opens the first attached device that is a normal-mode device of AppConfig.NormalDevices
        /// or the DfuSe bootloader, and claims interface 0 of the latter.
        /// </summary>
        public bool Connect()
        {
            Dispose();
            if (libusb_init(out _context) < 0)
            {
                Logger.Error(TAG, "libusb_init failed");
                return false;
            }

            return FindDevice(TryOpen);
        }

        /// <summary>Opens a supported device and claims interface 0 of the bootloader.</summary>
        private bool TryOpen(IntPtr device, DeviceDescriptor desc)
        {
            var mode = ModeOf(desc.idVendor, desc.idProduct);
            if (mode == UsbMode.Unknown) return false;

            var rc = libusb_open(device, out _handle);
            if (rc < 0)
            {
                Logger.Warn(TAG, $"open {desc.idVendor:X4}:{desc.idProduct:X4} failed ({rc})");
                return false;
            }
            if (mode == UsbMode.Dfu)
            {
                rc = libusb_claim_interface(_handle, 0);
                if (rc < 0)
                {
                    Logger.Warn(TAG, $"claim interface 0 failed ({rc})");
                    libusb_close(_handle);
                    _handle = IntPtr.Zero;
                    return false;
                }
                _interfaceClaimed = true;
            }

            DeviceVid = desc.idVendor;
            DevicePid = desc.idProduct;
            DeviceVersion = desc.bcdDevice;
            CurrentMode = mode;
            IsConnected = true;
            Logger.Info(TAG, $"connected {DeviceVid:X4}:{DevicePid:X4} bcdDevice=0x{DeviceVersion:X4} ({mode})");
            return true;
        }

        /// <summary>Lists the bus again and says whether the opened VID/PID is still on it.</summary>
        public bool IsDeviceCurrentlyPresent()
        {
            if (_context == IntPtr.Zero || CurrentMode == UsbMode.Unknown) return false;

            return FindDevice((_, desc) => desc.idVendor == DeviceVid && desc.idProduct == DevicePid);
        }

        public void ThrowIfDisconnected()
        {
            if (IsDeviceCurrentlyPresent()) return;
            IsConnected = false;
            throw new DeviceDisconnectedException("USB device disconnected");
        }

        /// <summary>
        /// Returns the number of bytes transferred, or a negative libusb error. A no-device error
        /// marks the service disconnected.
        /// </summary>
        public int ControlTransfer(byte requestType, byte request, ushort value, ushort index, byte[] data, int length, int timeoutMs)
        {
            if (_handle == IntPtr.Zero) return LIBUSB_ERROR_NO_DEVICE;
            var res = libusb_control_transfer(_handle, requestType, request, value, index, data, (ushort)length, (uint)timeoutMs);
            if (res == LIBUSB_ERROR_NO_DEVICE)
            {
                IsConnected = false;
                Logger.Warn(TAG, "control transfer: no device");
            }
            return res;
        }

        /// <summary>Releases the interface, closes the device and libusb; Connect may open it again.</summary>
        public void Dispose()
        {
            if (_handle != IntPtr.Zero)
            {
                if (_interfaceClaimed) libusb_release_interface(_handle, 0);
                libusb_close(_handle);
                _handle = IntPtr.Zero;
            }
            if (_context != IntPtr.Zero)
            {
                libusb_exit(_context);
                _context = IntPtr.Zero;
            }
            _interfaceClaimed = false;
            IsConnected = false;
            CurrentMode = UsbMode.Unknown;
        }

        /// <summary>
        /// Lists the bus and hands each device with its descriptor to match until it says true,
        /// while the list still holds the device.
        /// </summary>
        private bool FindDevice(Func<IntPtr, DeviceDescriptor, bool> match)
        {
            var count = libusb_get_device_list(_context, out var list);
            try
            {
                for (var i = 0; i < (int)count; i++)
                {
                    var device = Marshal.ReadIntPtr(list, i * IntPtr.Size);
                    if (libusb_get_device_descriptor(device, out var desc) == 0 && match(device, desc))
                        return true;
                }
                return false;
            }
            finally
            {
                if (count > 0) libusb_free_device_list(list, 1);
            }
        }

        private static UsbMode ModeOf(int vid, int pid)
        {
            if (vid == AppConfig.DfuVid && pid == AppConfig.DfuPid) return UsbMode.Dfu;
            return Array.IndexOf(AppConfig.NormalDevices, (vid, pid)) >= 0 ? UsbMode.Normal : UsbMode.Unknown;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct DeviceDescriptor
        {
            public byte bLength;
            public byte bDescriptorType;
            public ushort bcdUSB;
            public byte bDeviceClass;
            public byte bDeviceSubClass;
            public byte bDeviceProtocol;
            public byte bMaxPacketSize0;
            public ushort idVendor;
            public ushort idProduct;
            public ushort bcdDevice;
            public byte iManufacturer;
            public byte iProduct;
            public byte iSerialNumber;
            public byte bNumConfigurations;
        }

        [DllImport(LIBUSB)] private static extern int libusb_init(out IntPtr ctx);
        [DllImport(LIBUSB)] private static extern void libusb_exit(IntPtr ctx);
        [DllImport(LIBUSB)] private static extern nint libusb_get_device_list(IntPtr ctx, out IntPtr list);
        [DllImport(LIBUSB)] private static extern void libusb_free_device_list(IntPtr list, int unrefDevices);
        [DllImport(LIBUSB)] private static extern int libusb_get_device_descriptor(IntPtr device, out DeviceDescriptor desc);
        [DllImport(LIBUSB)] private static extern int libusb_open(IntPtr device, out IntPtr handle);
        [DllImport(LIBUSB)] private static extern void libusb_close(IntPtr handle);
        [DllImport(LIBUSB)] private static extern int libusb_claim_interface(IntPtr handle, int interfaceNumber);
        [DllImport(LIBUSB)] private static extern int libusb_release_interface(IntPtr handle, int interfaceNumber);

        [DllImport(LIBUSB)]
        private static extern int libusb_control_transfer(IntPtr handle, byte requestType, byte request, ushort value,
            ushort index, [In, Out] byte[] data, ushort length, uint timeout);
    }
}
