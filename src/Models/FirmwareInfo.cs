/*
 * Holds one firmware entry read by System.Text.Json, with each property bound to the server's JSON
 * key name, and formats it as text through Summary. String fields that are absent stay empty
 * strings, while the optional ones stay null.
 */
using System.Text.Json.Serialization;

namespace OkraDfu.Models;

/// <summary>Mirrors a firmware entry in the server's JSON list.</summary>
public sealed class FirmwareInfo
{
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonPropertyName("itemPath")]
    public string ItemPath { get; set; } = "";

    [JsonPropertyName("itemVersion")]
    public string ItemVersion { get; set; } = "";

    [JsonPropertyName("itemMD5Sign")]
    public string ItemMD5Sign { get; set; } = "";

    [JsonPropertyName("itemCreatTime")]
    public string ItemCreatTime { get; set; } = "";

    /// <summary>
    /// The size is read through StringOrNumberToLongConverter rather than the default numeric
    /// handling.
    /// </summary>
    [JsonPropertyName("fileTotalSize")]
    [JsonConverter(typeof(StringOrNumberToLongConverter))]
    public long FileTotalSize { get; set; }

    [JsonPropertyName("channelNumber")]
    public string ChannelNumber { get; set; } = "";

    [JsonPropertyName("language")]
    public string? Language { get; set; }

    [JsonPropertyName("devicekind")]
    public string? DeviceKind { get; set; }

    [JsonPropertyName("versionDescription")]
    public string? VersionDescription { get; set; }

    /// <summary>Human-readable summary of the firmware entry.</summary>
    public string Summary()
    {
        var b = new System.Text.StringBuilder();
        b.AppendLine($"Version: {ItemVersion}");
        // The device and note lines are left out when their values are null or whitespace.
        if (!string.IsNullOrWhiteSpace(DeviceKind))
            b.AppendLine($"Device : {DeviceKind}");
        // Integer division truncates to whole kilobytes: 1,500 bytes shows as 1 KB, and anything
        // under 1,024 shows as 0 KB.
        b.AppendLine($"Size   : {FileTotalSize / 1024} KB");
        b.AppendLine($"MD5    : {ItemMD5Sign}");
        if (!string.IsNullOrWhiteSpace(VersionDescription))
            b.Append($"Note   : {VersionDescription}");
        return b.ToString();
    }
}
