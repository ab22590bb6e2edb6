/*
 * Parses DfuSe files built by DfuSeBuilder and checks the parsed header fields, the CRC routine,
 * and the message for each kind of broken file. Every broken case except the CRC one reseals the
 * CRC after editing, so only the intended fault is present.
 */
using System.Text;
using OkraDfu.Models;
using Xunit;

namespace OkraDfu.Tests;

public class DfuFileTests
{
    [Fact]
    public void VerifyAndParse_ReadsTargetElementAndSuffix()
    {
        var bytes = DfuSeBuilder.Build(0x08004000, DfuSeBuilder.Pattern(600), vid: 0x0483, pid: 0xDF11, bcdDevice: 0x2200);
        var file = new DfuFile("/tmp/fw.dfu", "fw.dfu", bytes);

        file.VerifyAndParse();

        // 909 B is the 11-byte prefix, the 274-byte target prefix, the 8-byte element header, 600
        // data bytes and the 16-byte suffix. Hex values are printed without leading zeros.
        Assert.Equal(
            "File   : fw.dfu\nSize   : 909 B\nTarget : ST...\nVID/PID: 0x483 / 0xDF11\n" +
            "Boot   : 0x2200\nElement: 0x8004000 len=600 B", file.Summary());
        Assert.Equal(1, file.NumElements);
        // TargetSize counts the element header together with its data: 8 + 600 = 608.
        Assert.Equal(608, file.TargetSize);
    }

    [Fact]
    public void CalculateCrc_IsDfuCrc32WithoutFinalInversion_OverAllButTheLastFourBytes()
    {
        // The four trailing bytes are left out of the CRC, so their values do not change the
        // result.
        var data = Encoding.ASCII.GetBytes("123456789").Concat(new byte[] { 1, 2, 3, 4 }).ToArray();

        // CRC-32 of "123456789" is 0xCBF43926; DFU stores it without the final inversion.
        Assert.Equal(unchecked((int)0x340BC6D9), DfuFile.CalculateCrc(data));
    }

    [Theory]
    [InlineData("too small", "DFU file too small")]
    [InlineData("crc", "DFU CRC check failed")]
    [InlineData("prefix", "DFU file signature invalid: DfuSx")]
    [InlineData("suffix", "DFU file suffix invalid: UFX")]
    [InlineData("two elements", "multi-element DFU not supported")]
    public void VerifyAndParse_RejectsBrokenFiles(string fault, string message)
    {
        // With two elements, the header declares two even though only one element follows.
        var bytes = DfuSeBuilder.Build(0x08000000, DfuSeBuilder.Pattern(600), elements: fault == "two elements" ? 2 : 1);
        switch (fault)
        {
            case "too small":
                // 308 bytes is one short of the 309 that the prefix, the target prefix, the
                // element header and the suffix need with no data.
                bytes = bytes[..308];
                DfuSeBuilder.SealCrc(bytes);
                break;
            case "crc":
                // Offset 400 lies in the element data, which starts at byte 293, and the CRC is
                // not resealed afterwards.
                bytes[400] ^= 0xFF;
                break;
            case "prefix":
                // Turns the prefix signature "DfuSe" into "DfuSx".
                bytes[4] = (byte)'x';
                DfuSeBuilder.SealCrc(bytes);
                break;
            case "suffix":
                // Counting from the end, four CRC bytes come first and then the length byte, so ^6
                // is the "D" of "UFD".
                bytes[^6] = (byte)'X';
                DfuSeBuilder.SealCrc(bytes);
                break;
        }

        var ex = Assert.Throws<IOException>(() => new DfuFile("f", "f", bytes).VerifyAndParse());
        Assert.Equal(message, ex.Message);
    }
}
