/*
 * Supplies two System.Text.Json converters. One maps a JSON string to and from a char array. The
 * other lets nullable value types read an empty string as null. The factory builds a generic
 * nullable converter for each underlying type at run time through reflection.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace WelreNo.CyleZo.API.Converters;

/// <summary>Reads a <c>char[]</c> from a JSON string and writes it as one.</summary>
public sealed class CharArrayToStringConverter : JsonConverter<char[]>
{
    public override char[]? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType == JsonTokenType.Null) return null;
        // The buffer is sized by the raw UTF-8 byte length, which is never less than the UTF-16
        // char count after unescaping. For example, "héllo" is 6 bytes and yields 5 chars.
        var chars = new char[reader.HasValueSequence ? (int) reader.ValueSequence.Length : reader.ValueSpan.Length];
        // CopyString returns the number of chars written, and the range copies exactly that many
        // into an array of that length.
        return chars[..reader.CopyString(chars)];
    }

    public override void Write(Utf8JsonWriter writer, char[] value, JsonSerializerOptions options) =>
        writer.WriteStringValue(value);
}

/// <summary>Reads null or an empty string as a null <see cref="Nullable{T}"/>; otherwise the <c>T</c> converter.</summary>
public sealed class NullableConverterFactory : JsonConverterFactory
{
    public override bool CanConvert(Type typeToConvert) => Nullable.GetUnderlyingType(typeToConvert) != null;

    public override JsonConverter CreateConverter(Type typeToConvert, JsonSerializerOptions options) =>
        (JsonConverter) Activator.CreateInstance(
            typeof(NullableConverter<>).MakeGenericType(Nullable.GetUnderlyingType(typeToConvert)!))!;

    private sealed class NullableConverter<T> : JsonConverter<T?> where T : struct
    {
        public override bool HandleNull => true;

        public override T? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType == JsonTokenType.Null
                || (reader.TokenType == JsonTokenType.String && reader.ValueTextEquals(""u8))) return null;
            // Deserializing T rather than T? cannot re-enter this converter, because CanConvert
            // matches only Nullable types. For int?, "" gives null and 5 gives 5.
            return System.Text.Json.JsonSerializer.Deserialize<T>(ref reader, options);
        }

        public override void Write(Utf8JsonWriter writer, T? value, JsonSerializerOptions options)
        {
            if (value is null) writer.WriteNullValue();
            else System.Text.Json.JsonSerializer.Serialize(writer, value.Value, options);
        }
    }
}
