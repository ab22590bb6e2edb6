/*
 * Lays out, little-endian, a prefix, one target prefix, one element and the 16-byte suffix, then
 * stores the CRC. Size fields are counted from those parts rather than measured from the list.
 */
using System.Text;
using OkraDfu.Models;

namespace OkraDfu.Tests;

/// <summary>Builds a DfuSe file with one target, as a firmware release ships it.</summary>
internal static class DfuSeBuilder
{
    public static byte[] Build(int address, byte[] data, int vid = 0x0483, int pid = 0xDF11,
        int bcdDevice = 0x2200, int elements = 1, string target = "ST...")
    {
        var b = new List<byte>();
        b.AddRange(Encoding.ASCII.GetBytes("DfuSe"));
        b.Add(1);
        // Image size without the suffix: prefix 11 ("DfuSe", version, this field, target count) +
        // target prefix 274 ("Target", alternate setting, named flag, 255-byte name, size, count)
        // + element header 8 + data.
        AddInt32(b, 11 + 274 + 8 + data.Length);
        b.Add(1);

        b.AddRange(Encoding.ASCII.GetBytes("Target"));
        b.Add(0);
        AddInt32(b, 1);
        // The name is zero-padded to a fixed 255 bytes, and a target longer than that makes CopyTo
        // throw.
        var name = new byte[255];
        Encoding.ASCII.GetBytes(target).CopyTo(name, 0);
        b.AddRange(name);
        // The target size covers the element header and its data, but not the target prefix.
        AddInt32(b, 8 + data.Length);
        // This sets only the declared count: one element is written whatever the value.
        AddInt32(b, elements);

        AddInt32(b, address);
        AddInt32(b, data.Length);
        b.AddRange(data);

        AddInt16(b, bcdDevice);
        AddInt16(b, pid);
        AddInt16(b, vid);
        AddInt16(b, 0x011A);
        b.AddRange(Encoding.ASCII.GetBytes("UFD"));
        b.Add(16);
        // The CRC is written as zero here and then overwritten by SealCrc.
        AddInt32(b, 0);
        var bytes = b.ToArray();
        SealCrc(bytes);
        return bytes;
    }

    /// <summary>Stores the file's CRC in its last four bytes.</summary>
    public static void SealCrc(byte[] bytes) =>
        BitConverter.GetBytes(DfuFile.CalculateCrc(bytes)).CopyTo(bytes, bytes.Length - 4);

    /// <summary>Bytes 0, 1, 2 … wrapping at 251, so that every block differs.</summary>
    public static byte[] Pattern(int length) => Enumerable.Range(0, length).Select(i => (byte)(i % 251)).ToArray();

    private static void AddInt32(List<byte> b, int v) => b.AddRange(BitConverter.GetBytes(v));
    /// <summary>
    /// Truncates v to 16 bits so that BitConverter yields exactly two bytes.
    /// </summary>
    private static void AddInt16(List<byte> b, int v) => b.AddRange(BitConverter.GetBytes((ushort)v));
}
