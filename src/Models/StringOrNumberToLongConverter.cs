using System.Text.Json;
using System.Text.Json.Serialization;

namespace OkraDfu.Models;

/// <summary>
/// Reads a long that the server sends either as a JSON number or as a string of digits, and
/// writes it back as a number.
/// </summary>
public sealed class StringOrNumberToLongConverter : JsonConverter<long>
{
    public override long Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType == JsonTokenType.String)
            return long.Parse(reader.GetString()!, System.Globalization.CultureInfo.InvariantCulture);
        return reader.GetInt64();
    }

    public override void Write(Utf8JsonWriter writer, long value, JsonSerializerOptions options)
        => writer.WriteNumberValue(value);
}
