/*
 * Deserializes a one-entry server list with fileTotalSize given as a JSON number and as a string.
 * It then checks the parsed fields, the Summary text, and that serializing writes the size back as
 * a number.
 */
using System.Text.Json;
using OkraDfu.Models;
using Xunit;

namespace OkraDfu.Tests;

public class FirmwareInfoTests
{
    /// <summary>
    /// Each | stands for Environment.NewLine, and 1536 bytes show as 1 KB. In the second case, a
    /// blank devicekind drops the Device line, and a null versionDescription drops the note, though
    /// a final line break remains.
    /// </summary>
    [Theory]
    [InlineData("1536", "\"devicekind\":\"VENICE_IPA_APROW\",\"versionDescription\":\"fixes\"",
        "Version: 1.0.4|Device : VENICE_IPA_APROW|Size   : 1 KB|MD5    : 9e1f|Note   : fixes")]
    [InlineData("\"1536\"", "\"devicekind\":\" \",\"versionDescription\":null",
        "Version: 1.0.4|Size   : 1 KB|MD5    : 9e1f|")]
    public void ReadsServerEntry_WithSizeAsNumberOrString(string size, string optional, string summary)
    {
        var json = "[{\"id\":7,\"itemPath\":\"fw/1.0.4.dfu\",\"itemVersion\":\"1.0.4\",\"itemMD5Sign\":\"9e1f\"," +
                   $"\"itemCreatTime\":\"2026-12-01\",\"fileTotalSize\":{size},\"channelNumber\":\"aoc\",{optional}}}]";

        var info = Assert.Single(JsonSerializer.Deserialize<List<FirmwareInfo>>(json)!);

        Assert.Equal(1536, info.FileTotalSize);
        Assert.Equal("fw/1.0.4.dfu", info.ItemPath);
        Assert.Equal(summary.Replace("|", Environment.NewLine), info.Summary());
        Assert.Contains("\"fileTotalSize\":1536,", JsonSerializer.Serialize(info));
    }
}
