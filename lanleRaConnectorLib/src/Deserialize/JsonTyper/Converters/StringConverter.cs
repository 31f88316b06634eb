using System.Text.Json;

namespace lanleRa.ConnectorLib.Deserialize.JsonTyper.Converters;

/// <summary>
/// Converts JSON values to strings.
/// Handles primitive to string conversion, with optional support for arrays.
/// </summary>
public class StringConverter : ITypeConverter
{
    private readonly Func<JsonElement, string?>? _arrayToString;

    /// <summary>
    /// Creates a string converter.
    /// </summary>
    /// <param name="arrayToString">
    /// Optional function to handle array → string conversion.
    /// If null, arrays will be serialized to JSON string.
    /// </param>
    public StringConverter(Func<JsonElement, string?>? arrayToString = null)
    {
        _arrayToString = arrayToString;
    }

    public object? Convert(JsonElement value)
    {
        return value.ValueKind switch
        {
            JsonValueKind.String => value.GetString(),

            // Primitives
            JsonValueKind.Number => value.ToString(), // Preserves original number format
            JsonValueKind.True => "true",
            JsonValueKind.False => "false",

            // Arrays/objects → use custom function or JSON string
            JsonValueKind.Object => JsonSerializer.Serialize(value),
            JsonValueKind.Array => _arrayToString != null
                ? _arrayToString(value)
                : JsonSerializer.Serialize(value),

            _ => null
        };
    }

    /// <summary>
    /// The text comes back unchanged, with no trimming, and empty text stays empty rather than
    /// becoming null.
    /// </summary>
    public object? Convert(string text)
    {
        // Text input is naturally a string - just pass through
        return text;
    }
}
