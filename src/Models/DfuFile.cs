/*
 * Checks a DFU image held in memory and pulls out its header and suffix fields. Call
 * VerifyAndParse after construction: it validates the file and fills the parsed properties, which
 * stay 0 or empty until then. Any failed check throws IOException, and properties set before the
 * failing check keep their values. Summary formats those values as text, and CalculateCrc uses a
 * lookup table built once, when the type is initialized.
 */
namespace OkraDfu.Models
{
    /// <summary>DFU file (format described at http://www.usb.org/developers/docs/DFU_1.1.pdf). Only STM32
    /// with a single "Target" element is supported.</summary>
    public sealed class DfuFile
    {
        public string FilePath
        {
            get;
        }

        public string DisplayName
        {
            get;
        }

        public byte[] Bytes
        {
            get;
        }

        public int Pid
        {
            get;
            private set;
        }

        public int Vid
        {
            get;
            private set;
        }

        public int BootVersion
        {
            get;
            private set;
        }

        /// <summary>
        /// The parser never reads this value, so changing it does not affect validation.
        /// </summary>
        public int MaxBlockSize
        {
            get; set;
        } = 2048;

        public string TargetName
        {
            get;
            private set;
        } = "";

        public int ElementStartAddress
        {
            get;
            private set;
        }

        public int ElementLength
        {
            get;
            private set;
        }

        public int TargetSize
        {
            get;
            private set;
        }

        public int NumElements
        {
            get;
            private set;
        }

        /// <summary>
        /// These are byte offsets into the file. The first element's data begins at 293, after its
        /// address (285) and length (289) fields.
        /// </summary>
        public const int ELEMENT1_OFFSET = 293;
        public const int TARGET_NAME_START = 22;
        public const int TARGET_NAME_MAX_END = 254;
        public const int TARGET_SIZE = 277;
        public const int TARGET_NUM_ELEMENTS = 281;

        private static readonly int[] CrcTable = BuildCrcTable();

        public DfuFile(string filePath, string displayName, byte[] bytes)
        {
            FilePath = filePath;
            DisplayName = displayName;
            Bytes = bytes;
        }

        /// <summary>Verifies CRC32 (ISO 3309) + DFU suffix, parses DFU prefix + Target 0 header.</summary>
        public void VerifyAndParse()
        {
            int length = Bytes.Length;
            // 309 bytes is the smallest size that holds every fixed offset read below: the element
            // header plus the 16-byte suffix.
            if (length < ELEMENT1_OFFSET + 16)
                throw new System.IO.IOException("DFU file too small");
            // The last four bytes hold the stored CRC in little-endian order. CalculateCrc skips
            // those same four bytes, so the two values are comparable.
            int crcOffset = length - 4;
            int fileCrc = (Bytes[crcOffset] & 0xFF) | ((Bytes[crcOffset + 1] & 0xFF) << 8)
                          | ((Bytes[crcOffset + 2] & 0xFF) << 16) | ((Bytes[crcOffset + 3] & 0xFF) << 24);
            if (fileCrc != CalculateCrc(Bytes))
                throw new System.IO.IOException("DFU CRC check failed");

            string prefix = System.Text.Encoding.ASCII.GetString(Bytes, 0, 5);
            if (prefix != "DfuSe")
                throw new System.IO.IOException("DFU file signature invalid: " + prefix);
            // DfuSeFormatVersion must be 0x01.
            if (Bytes[5] != 0x01)
                throw new System.IO.IOException("DFU file version must be 1");

            string suffix = System.Text.Encoding.ASCII.GetString(Bytes, length - 8, 3);
            if (suffix != "UFD")
                throw new System.IO.IOException("DFU file suffix invalid: " + suffix);
            // These check the suffix length byte (16) and the two bytes at length-10 and length-9,
            // which read little-endian as 0x011A.
            if (Bytes[length - 5] != 16 || Bytes[length - 10] != 26 || Bytes[length - 9] != 1)
                throw new System.IO.IOException("DFU file structure invalid");

            if (System.Text.Encoding.ASCII.GetString(Bytes, 11, 6) != "Target")
                throw new System.IO.IOException("Target signature invalid");

            if (Bytes[TARGET_NAME_START] != 0)
            {
                // The third argument is a byte count, so this decodes bytes 22 through 275. The
                // name is then cut at the first NUL.
                string name = System.Text.Encoding.UTF8.GetString(Bytes, TARGET_NAME_START, TARGET_NAME_MAX_END);
                int end = name.IndexOf('\0');
                TargetName = end >= 0 ? name.Substring(0, end) : name;
            }
            else
                throw new System.IO.IOException("No target name");

            TargetSize = ReadInt32(Bytes, TARGET_SIZE);
            NumElements = ReadInt32(Bytes, TARGET_NUM_ELEMENTS);
            // A count of 0 is accepted. The element fields are still read from their fixed
            // offsets.
            if (NumElements > 1)
                throw new System.IO.IOException("multi-element DFU not supported");

            ElementStartAddress = ReadInt32(Bytes, 285);
            ElementLength = ReadInt32(Bytes, 289);
            if (ElementLength < 512)
                throw new System.IO.IOException("element size too small");

            // The suffix stores each value low byte first. For example, 0x83 at length-12 and 0x04
            // at length-11 give Vid 0x0483.
            Vid = (Bytes[length - 11] & 0xFF) << 8 | Bytes[length - 12] & 0xFF;
            Pid = (Bytes[length - 13] & 0xFF) << 8 | Bytes[length - 14] & 0xFF;
            BootVersion = (Bytes[length - 15] & 0xFF) << 8 | Bytes[length - 16] & 0xFF;
        }

        private static int ReadInt32(byte[] src, int offset)
        {
            return (src[offset] & 0xFF) | ((src[offset + 1] & 0xFF) << 8)
                                        | ((src[offset + 2] & 0xFF) << 16) | ((src[offset + 3] & 0xFF) << 24);
        }

        public string Summary()
        {
            // VID, PID, boot version and element address are printed in hex, and sizes in decimal
            // bytes.
            return "File   : " + DisplayName + "\n" + "Size   : " + Bytes.Length + " B\n" + "Target : "
                   + TargetName + "\n" + "VID/PID: 0x" + Vid.ToString("X") + " / 0x" + Pid.ToString("X") + "\n"
                   + "Boot   : 0x" + BootVersion.ToString("X") + "\n" + "Element: 0x" + ElementStartAddress.ToString("X")
                   + " len=" + ElementLength + " B";
        }

        private static int[] BuildCrcTable()
        {
            int[] table = new int[256];
            for (int n = 0; n < 256; n++)
            {
                int c = n;
                for (int k = 0; k < 8; k++)
                    c = (c & 1) != 0 ? unchecked((int)0xEDB88320) ^ (c >>> 1) : c >>> 1;
                table[n] = c;
            }

            return table;
        }

        public static int CalculateCrc(byte[] data)
        {
            // The register starts at all ones and is returned without a final inversion. Input of
            // four bytes or fewer skips the loop and returns -1.
            int crc = unchecked((int)0xFFFFFFFF);
            for (int i = 0; i < data.Length - 4; i++)
                crc = (int)(CrcTable[(crc ^ data[i]) & 0xFF] ^ (uint)crc >> 8);

            return crc;
        }
    }
}
