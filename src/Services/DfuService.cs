/*
 * Programs a device's internal flash through USB DFU class control requests: it erases, writes,
 * reads back and compares the image held in the DfuFile property, and can write option bytes and
 * leave DFU mode. ProgramFirmware runs file verification, CheckCompatibility (which also sets the
 * file's MaxBlockSize), a read-protection check, page-by-page MassErase, block-by-block
 * WriteImage, then up to four read-back comparisons before WriteOptionBytes. Each command is a
 * DNLOAD or UPLOAD followed by GETSTATUS polls, and WaitUntilIdle brings the device back to the
 * idle state before most steps. Progress and log text go out through the OnProgress and OnLog
 * events.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using OkraDfu.Common;
using OkraDfu.Models;

namespace OkraDfu.Services
{
    public sealed class DfuService
    {
        private const string TAG = "Dfu";

        private const byte USB_DIR_IN = 128;
        private const byte DFU_REQUEST_TYPE = 0x21;

        /// <summary>
        /// State values compared against byte 4 of each GETSTATUS reply.
        /// </summary>
        private const byte STATE_DFU_IDLE = 2;
        private const byte STATE_DFU_DOWNLOAD_BUSY = 4;
        private const byte STATE_DFU_ERROR = 10;

        private const byte DFU_DETACH = 0;
        private const byte DFU_DNLOAD = 1;
        private const byte DFU_UPLOAD = 2;
        private const byte DFU_GETSTATUS = 3;
        private const byte DFU_CLRSTATUS = 4;
        private const byte DFU_ABORT = 6;

        public const int INTERNAL_FLASH_START = 0x08000000;
        public const int INTERNAL_FLASH_SIZE = 512 * 1024;
        public const int OPTION_BYTE_START = 0x1FFFF800;
        private const int ERASE_PAGE_SIZE = 2048;

        public const int OPT_BOR_1 = 0x08;
        public const int OPT_WDG_SW = 0x20;
        public const int OPT_NRST_STOP = 0x40;
        public const int OPT_NRST_STDBY = 0x80;
        public const int OPT_RDP_OFF = 0xAA00;

        private readonly UsbService _usb;
        private readonly int _deviceVid;
        private readonly int _devicePid;

        public event Action<string> OnLog;
        /// <summary>
        /// Raised with the phase, the pages or blocks done so far and that phase's total; every
        /// phase first reports 0 of its total.
        /// </summary>
        public event Action<DfuPhase, int, int> OnProgress;

        /// <summary>
        /// Shared by all operations; ProgramFirmware, MassErase, WriteImage and IsWrittenImageOk
        /// throw IOException while it is null.
        /// </summary>
        public DfuFile DfuFile { get; set; }

        public DfuService(UsbService usb, int deviceVid, int devicePid)
        {
            _usb = usb;
            _deviceVid = deviceVid;
            _devicePid = devicePid;
        }

        /// <summary>
        /// When the device reports read protection, protection removal is requested and an
        /// IOException with the resource message is thrown, so that call erases and writes nothing.
        /// </summary>
        public void ProgramFirmware(CancellationToken ct = default)
        {
            var file = DfuFile ?? throw new IOException("no DFU file loaded");
            EnsureConnected();

            ct.ThrowIfCancellationRequested();
            Log("verify firmware…");
            file.VerifyAndParse();

            CheckCompatibility(file);

            if (IsDeviceProtected())
            {
                Log("device is read-protected, removing RDP…");
                RemoveReadProtection();
                throw new IOException(OkraDfu.Resources.Strings.ErrReadProtectionRemoved);
            }

            EnsureConnectedAndNotCanceled(ct);
            Log("mass erase…");
            MassErase(ct);

            EnsureConnectedAndNotCanceled(ct);
            Log($"writing image… (elementLength={file.ElementLength}, maxBlockSize={file.MaxBlockSize})");
            WriteImage(ct);
            Log("write complete");

            EnsureConnectedAndNotCanceled(ct);
            // The short pause precedes the aborts that return the device to idle before the first
            // read-back.
            Thread.Sleep(100);
            ResetDfuStateForUpload();

            var ok = false;
            // Up to four read-backs: a mismatch on attempts 1 to 3 triggers a full erase and
            // rewrite, and a mismatch on attempt 4 throws, so at most three re-programs happen.
            for (var attempt = 1; attempt <= 4; attempt++)
            {
                EnsureConnectedAndNotCanceled(ct);
                Log($"verifying written image (attempt {attempt})…");
                var result = IsWrittenImageOk(ct);
                Log($"verify attempt {attempt}: {(result ? "OK" : "FAILED")}");
                if (result) { ok = true; break; }
                if (attempt > 3)
                    throw new IOException("verify failed after 3 retries");

                Log($"re-programming: mass erase + writeImage (retry {attempt}/3)");
                MassErase(ct);
                WriteImage(ct);
                ResetDfuStateForUpload();
            }

            if (!ok) throw new IOException("verify failed");

            Log("writing option bytes…");
            // The combined value is 0xAA00 | 0x80 | 0x40 | 0x20 | 0x08 = 0xAAE8, which
            // WriteOptionBytes sends low byte first as 0xE8, 0xAA.
            var options = OPT_RDP_OFF | OPT_NRST_STDBY | OPT_NRST_STOP | OPT_WDG_SW | OPT_BOR_1;
            // An option byte error is logged rather than thrown, because the image has already
            // passed verification at this point.
            try
            {
                WriteOptionBytes(options);
                Log("option bytes written; device will self-reset");
            }
            catch (IOException ex)
            {
                Log($"⚠ option bytes write reported error: {ex.Message} (firmware OK, ignoring)");
            }
        }

        /// <summary>
        /// Erases one ERASE_PAGE_SIZE page per loop from the image start, rounding the page count
        /// up: a 5000-byte image erases 3 pages, at start, start + 2048 and start + 4096. The
        /// protection check repeats before every page and throws after requesting removal.
        /// </summary>
        public void MassErase(CancellationToken ct = default)
        {
            var file = DfuFile ?? throw new IOException("no DFU file loaded");
            EnsureConnected();
            var status = new DfuStatus();
            var erasePages = (file.ElementLength + ERASE_PAGE_SIZE - 1) / ERASE_PAGE_SIZE;
            var doneEraseCount = 0;
            OnProgress?.Invoke(DfuPhase.Erase, 0, erasePages);

            var pos = 0;
            while (pos < file.ElementLength)
            {
                EnsureConnectedAndNotCanceledThrottled(ct, doneEraseCount);
                WaitUntilIdle(status, ct);

                EnsureConnectedAndNotCanceledThrottled(ct, doneEraseCount);
                if (IsDeviceProtected())
                {
                    RemoveReadProtection();
                    throw new IOException(OkraDfu.Resources.Strings.ErrReadProtectionRemoved);
                }

                EraseCommand(file.ElementStartAddress + pos);
                GetStatus(status);
                // Waits the poll timeout the device reported, but at least 5 ms, before polling
                // again for idle.
                Thread.Sleep(Math.Max(5, status.PollTimeout));
                WaitUntilIdle(status, ct);

                pos += ERASE_PAGE_SIZE;
                doneEraseCount++;
                OnProgress?.Invoke(DfuPhase.Erase, doneEraseCount, erasePages);
            }

            Log("erase done");
        }

        /// <summary>
        /// Splits the image into MaxBlockSize blocks: 5000 bytes with 1024-byte blocks gives 4 full
        /// blocks plus a 904-byte remainder padded with 120 bytes of 0xFF, 5 blocks in all.
        /// MaxBlockSize must be positive; on the ProgramFirmware path CheckCompatibility sets it.
        /// </summary>
        public void WriteImage(CancellationToken ct = default)
        {
            var file = DfuFile ?? throw new IOException("no DFU file loaded");
            EnsureConnected();
            var address = file.ElementStartAddress;
            var maxBlockSize = file.MaxBlockSize;
            var block = new byte[maxBlockSize];
            var imageLength = file.ElementLength;
            var fullBlocks = imageLength / maxBlockSize;
            var remainingBytes = imageLength - fullBlocks * maxBlockSize;
            var totalBlocks = fullBlocks + (remainingBytes > 0 ? 1 : 0);

            OnProgress?.Invoke(DfuPhase.Write, 0, totalBlocks);

            var blockNumber = 0;
            while (blockNumber < fullBlocks)
            {
                EnsureConnectedAndNotCanceledThrottled(ct, blockNumber);
                // Image data starts at DfuFile.ELEMENT1_OFFSET in file.Bytes, as IsWrittenImageOk
                // expects it.
                Array.Copy(file.Bytes, blockNumber * maxBlockSize + DfuFile.ELEMENT1_OFFSET, block, 0, maxBlockSize);
                WriteBlock(address, block, blockNumber);
                blockNumber++;
                OnProgress?.Invoke(DfuPhase.Write, blockNumber, totalBlocks);
            }

            if (remainingBytes > 0)
            {
                EnsureConnectedAndNotCanceledThrottled(ct, blockNumber);
                Array.Copy(file.Bytes, fullBlocks * maxBlockSize + DfuFile.ELEMENT1_OFFSET, block, 0, remainingBytes);
                for (var i = remainingBytes; i < block.Length; i++)
                    block[i] = 0xFF;
                // Every block is passed the start address, and WriteBlock sets the address pointer
                // only for block 0, so the placement of later blocks rests on the block number the
                // device receives.
                WriteBlock(address, block, fullBlocks);
                OnProgress?.Invoke(DfuPhase.Write, totalBlocks, totalBlocks);
            }
        }

        /// <summary>return: Is the data in the current flash the same as the file data?</summary>
        public bool IsWrittenImageOk(CancellationToken ct = default)
        {
            // Reads back exactly ElementLength bytes and compares them with the file bytes from
            // ELEMENT1_OFFSET; only the first mismatch is logged.
            var file = DfuFile ?? throw new IOException("no DFU file loaded");
            var actual = new byte[file.ElementLength];
            var sw = Stopwatch.StartNew();
            ReadImage(actual, ct);
            sw.Stop();

            var expected = new byte[file.ElementLength];
            Array.Copy(file.Bytes, DfuFile.ELEMENT1_OFFSET, expected, 0, file.ElementLength);

            var same = true;
            for (var i = 0; i < file.ElementLength; i++)
            {
                if (expected[i] != actual[i])
                {
                    same = false;
                    Log($"verify MISMATCH at offset {i}: expected=0x{expected[i]:X2}, actual=0x{actual[i]:X2}");
                    break;
                }
            }
            if (!same)
            {
                Log($"verify lengths: file.elementLength={file.ElementLength}, deviceFw.size={actual.Length}");
            }
            Log($"verify {(same ? "OK" : "FAILED")} in {sw.ElapsedMilliseconds} ms");
            return same;
        }

        /// <summary>
        /// Reads dest.Length bytes from the image start address into dest. The full blocks are
        /// uploaded, then one more block only for a remainder, so an image that ends at the end of
        /// flash reads nothing beyond it.
        /// </summary>
        private void ReadImage(byte[] dest, CancellationToken ct = default)
        {
            var file = DfuFile ?? throw new IOException("no DFU file loaded");
            var maxBlockSize = file.MaxBlockSize;
            var address = file.ElementStartAddress;
            var block = new byte[maxBlockSize];
            var remainingBytes = dest.Length;
            var fullReadBlocks = remainingBytes / maxBlockSize;
            var readBlocks = fullReadBlocks + (remainingBytes % maxBlockSize > 0 ? 1 : 0);
            var status = new DfuStatus();

            // Sets the address pointer to the image start between two aborts, polling status after
            // each command, before the first UPLOAD is sent.
            _usb.ControlTransfer(DFU_REQUEST_TYPE, DFU_ABORT, 0, 0, null, 0, 500);
            GetStatus(status);

            SetAddressPointer(address);
            GetStatus(status);

            GetStatus(status);

            _usb.ControlTransfer(DFU_REQUEST_TYPE, DFU_ABORT, 0, 0, null, 0, 500);
            GetStatus(status);

            OnProgress?.Invoke(DfuPhase.Verify, 0, readBlocks);

            for (var blockNumber = 0; blockNumber < readBlocks; blockNumber++)
            {
                EnsureConnectedAndNotCanceledThrottled(ct, blockNumber);
                // Upload block numbers start at 2, matching the download numbering in WriteBlock;
                // each upload requests a full block even for the remainder, of which only
                // remainingBytes are kept.
                Upload(block, maxBlockSize, blockNumber + 2);

                if (remainingBytes >= maxBlockSize)
                {
                    Array.Copy(block, 0, dest, blockNumber * maxBlockSize, maxBlockSize);
                    remainingBytes -= maxBlockSize;
                }
                else if (remainingBytes > 0)
                {
                    Array.Copy(block, 0, dest, blockNumber * maxBlockSize, remainingBytes);
                    remainingBytes = 0;
                }

                OnProgress?.Invoke(DfuPhase.Verify, blockNumber + 1, readBlocks);
            }

            _usb.ControlTransfer(DFU_REQUEST_TYPE, DFU_ABORT, 0, 0, null, 0, 500);
            GetStatus(status);
            Log($"readImage: after final ABORT, state=0x{status.State:X2}");
        }

        /// <summary>
        /// Sends the two option bytes as the first data block at OPTION_BYTE_START; an error state
        /// after pointing there throws, and a failed status poll after the write is taken as the
        /// device resetting.
        /// </summary>
        public void WriteOptionBytes(int options)
        {
            var status = new DfuStatus();

            WaitUntilIdle(status);
            SetAddressPointer(OPTION_BYTE_START);
            GetStatus(status);
            GetStatus(status);

            if (status.State == STATE_DFU_ERROR)
                throw new IOException("option byte address not supported");

            var data = new byte[] { (byte)(options & 0xFF), (byte)((options >> 8) & 0xFF) };
            DownloadFirmware(data, 2);

            try { GetStatus(status); }
            catch (IOException) { Log("device reset during option bytes write (expected)"); }
        }

        /// <summary>
        /// Points the device at the image start, or at INTERNAL_FLASH_START when no file is loaded,
        /// then sends an empty DNLOAD; a later GetStatus failure is only logged because the device
        /// may reset.
        /// </summary>
        public void LeaveDfuMode()
        {
            var startAddress = DfuFile?.ElementStartAddress ?? INTERNAL_FLASH_START;
            var status = new DfuStatus();

            WaitUntilIdle(status);
            SetAddressPointer(startAddress);
            GetStatus(status);
            GetStatus(status);

            var res = _usb.ControlTransfer(DFU_REQUEST_TYPE, DFU_DNLOAD, 0, 0, null, 0, 50);
            if (res < 0)
                throw new IOException("leaveDfu control transfer failed");

            try { GetStatus(status); }
            catch (IOException) { Log("device reset during leaveDfu (expected)"); }
        }

        /// <summary>
        /// Aborts at most twice to return to idle before uploads; it does not throw if the device
        /// is still not idle afterwards.
        /// </summary>
        private void ResetDfuStateForUpload()
        {
            var status = new DfuStatus();

            _usb.ControlTransfer(DFU_REQUEST_TYPE, DFU_ABORT, 0, 0, null, 0, 500);
            GetStatus(status);

            if (status.State != STATE_DFU_IDLE)
            {
                _usb.ControlTransfer(DFU_REQUEST_TYPE, DFU_ABORT, 0, 0, null, 0, 500);
                GetStatus(status);
            }
        }

        private void EnsureConnected()
        {
            if (!_usb.IsConnected)
                throw new DeviceDisconnectedException("USB not connected");
        }

        private void EnsureConnectedAndNotCanceled(CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();
            _usb.ThrowIfDisconnected();
        }

        /// <summary>
        /// Checks cancellation on every call but queries the connection only when iteration is a
        /// multiple of interval, so iterations 0, 16 and 32 with the default.
        /// </summary>
        private void EnsureConnectedAndNotCanceledThrottled(CancellationToken ct, int iteration, int interval = 16)
        {
            ct.ThrowIfCancellationRequested();
            if (iteration % interval == 0)
                _usb.ThrowIfDisconnected();
        }

        private void CheckCompatibility(DfuFile file)
        {
            if (file.Pid != _devicePid || file.Vid != _deviceVid)
                throw new IOException($"PID/VID mismatch: file=0x{file.Vid:X}/0x{file.Pid:X}, expected=0x{_deviceVid:X}/0x{_devicePid:X}");
            // Rejects images outside internal flash: a start below INTERNAL_FLASH_START, or an end
            // beyond INTERNAL_FLASH_START + 512 KiB.
            if (file.ElementStartAddress < INTERNAL_FLASH_START)
                throw new IOException("firmware does not start at internal flash");
            if (file.ElementStartAddress + file.ElementLength > INTERNAL_FLASH_START + INTERNAL_FLASH_SIZE)
                throw new IOException("firmware too large");

            // Block size follows the device's reported version: 0x2100 and 0x2200 use the
            // 2048-byte page size, every other value 1024 bytes.
            file.MaxBlockSize = _usb.DeviceVersion switch
            {
                0x011A or 0x0200 => 1024,
                0x2100 or 0x2200 => ERASE_PAGE_SIZE,
                _ => 1024
            };
        }

        /// <summary>
        /// Treats an error state after setting the address pointer to the flash start as read
        /// protection; it then clears that error, or aborts any other non-idle state, before
        /// returning.
        /// </summary>
        private bool IsDeviceProtected()
        {
            var status = new DfuStatus();

            WaitUntilIdle(status);
            SetAddressPointer(INTERNAL_FLASH_START);
            GetStatus(status);
            GetStatus(status);

            var protectedState = status.State == STATE_DFU_ERROR;

            if (protectedState)
            {
                ClearStatus();
                GetStatus(status);
            }
            else if (status.State != STATE_DFU_IDLE)
            {
                _usb.ControlTransfer(DFU_REQUEST_TYPE, DFU_ABORT, 0, 0, null, 0, 500);
                GetStatus(status);
            }

            return protectedState;
        }

        /// <summary>
        /// Sends a single-byte command and only checks that the device entered the download-busy
        /// state; it does not wait for completion, and both callers throw straight afterwards.
        /// </summary>
        private void RemoveReadProtection()
        {
            var status = new DfuStatus();
            var unprotect = new byte[] { 0x92 };
            Download(unprotect);
            GetStatus(status);
            if (status.State != STATE_DFU_DOWNLOAD_BUSY)
                throw new IOException("unprotect failed");
        }

        /// <summary>
        /// Waits for idle, sets the address pointer for block 0 only, sends the block with wValue
        /// blockNumber + 2, requires the busy state, sleeps the poll timeout (at least 1 ms), then
        /// rejects an error state and aborts back to idle if needed.
        /// </summary>
        private void WriteBlock(int address, byte[] block, int blockNumber)
        {
            var status = new DfuStatus();

            WaitUntilIdle(status);

            if (blockNumber == 0)
            {
                SetAddressPointer(address);
                GetStatus(status);
                GetStatus(status);
                if (status.State == STATE_DFU_ERROR)
                    throw new IOException("start address not supported");
            }

            WaitUntilIdle(status);
            DownloadFirmware(block, blockNumber + 2);
            GetStatus(status);
            if (status.State != STATE_DFU_DOWNLOAD_BUSY)
                throw new IOException($"download not busy (block={blockNumber})");

            Thread.Sleep(Math.Max(1, status.PollTimeout));

            GetStatus(status);
            if (status.State == STATE_DFU_ERROR)
                throw new IOException($"device error during download (block={blockNumber})");

            if (status.State != STATE_DFU_IDLE)
            {
                _usb.ControlTransfer(DFU_REQUEST_TYPE, DFU_ABORT, 0, 0, null, 0, 500);
                GetStatus(status);
            }
        }

        /// <summary>
        /// The command byte is followed by the 32-bit address in little-endian order, so 0x08000800
        /// goes out as 00 08 00 08.
        /// </summary>
        private void EraseCommand(int address)
        {
            var data = new byte[5];
            data[0] = 0x41;
            data[1] = (byte)(address & 0xFF);
            data[2] = (byte)((address >> 8) & 0xFF);
            data[3] = (byte)((address >> 16) & 0xFF);
            data[4] = (byte)((address >> 24) & 0xFF);
            Download(data);
        }

        private void SetAddressPointer(int address)
        {
            var data = new byte[5];
            data[0] = 0x21;
            data[1] = (byte)(address & 0xFF);
            data[2] = (byte)((address >> 8) & 0xFF);
            data[3] = (byte)((address >> 16) & 0xFF);
            data[4] = (byte)((address >> 24) & 0xFF);
            Download(data);
        }

        /// <summary>
        /// Returns at once when idle, otherwise tries one abort, then repeats clear-status and
        /// poll; it throws when the 50th such round is reached.
        /// </summary>
        private void WaitUntilIdle(DfuStatus status, CancellationToken ct = default)
        {
            GetStatus(status);
            if (status.State == STATE_DFU_IDLE) return;

            _usb.ControlTransfer(DFU_REQUEST_TYPE, DFU_ABORT, 0, 0, null, 0, 500);
            GetStatus(status);
            if (status.State == STATE_DFU_IDLE) return;

            var attempts = 0;
            do
            {
                EnsureConnectedAndNotCanceledThrottled(ct, attempts);
                ClearStatus();
                GetStatus(status);
                if (++attempts >= 50)
                    throw new IOException($"WaitUntilIdle: device stuck in state 0x{status.State:X2} after 50 attempts");
            } while (status.State != STATE_DFU_IDLE);
        }

        /// <summary>
        /// Parses the 6-byte GETSTATUS reply: byte 0 is the status, bytes 1 to 3 a little-endian
        /// poll timeout in milliseconds, byte 4 the state; bytes 0x64 0x00 0x00 give 100 ms.
        /// </summary>
        private void GetStatus(DfuStatus status)
        {
            var data = new byte[6];
            var res = _usb.ControlTransfer((byte)(USB_DIR_IN | DFU_REQUEST_TYPE), DFU_GETSTATUS,
                0, 0, data, 6, 500);
            if (res < 0)
                throw new IOException("getStatus failed");

            status.StatusCode = data[0];
            status.State = data[4];
            status.PollTimeout = (data[1] & 0xFF) | ((data[2] & 0xFF) << 8) | ((data[3] & 0xFF) << 16);
        }

        private void ClearStatus()
        {
            var res = _usb.ControlTransfer(DFU_REQUEST_TYPE, DFU_CLRSTATUS, 0, 0, null, 0, 0);
            if (res < 0)
                throw new IOException("clearStatus failed");
        }

        /// <summary>
        /// Command downloads use wValue 0 and a 50 ms timeout, while DownloadFirmware sends data
        /// blocks with their block number and 5000 ms.
        /// </summary>
        private void Download(byte[] data)
        {
            var res = _usb.ControlTransfer(DFU_REQUEST_TYPE, DFU_DNLOAD, 0, 0, data, data.Length, 50);
            if (res < 0)
                throw new IOException("command download failed");
        }

        private void DownloadFirmware(byte[] data, int blockNumber)
        {
            var res = _usb.ControlTransfer(DFU_REQUEST_TYPE, DFU_DNLOAD, (ushort)blockNumber, 0, data, data.Length, 5000);
            if (res < 0)
                throw new IOException($"firmware download failed (block={blockNumber})");
        }

        private void Upload(byte[] data, int length, int blockNum)
        {
            const byte USB_DFU_REQUEST_TYPE = (byte)(USB_DIR_IN | DFU_REQUEST_TYPE);
            var res = _usb.ControlTransfer(USB_DFU_REQUEST_TYPE, DFU_UPLOAD, (ushort)blockNum, 0, data, length, 500);
            if (res < 0)
                throw new IOException("upload failed");
        }

        private void Log(string msg)
        {
            Logger.Info(TAG, msg);
            OnLog?.Invoke(msg);
        }

        /// <summary>
        /// Mutable holder filled by GetStatus; one instance is reused through a sequence of
        /// commands, so each poll overwrites the previous values.
        /// </summary>
        private sealed class DfuStatus
        {
            public byte StatusCode;
            public byte State;
            public int PollTimeout;
        }
    }
}
