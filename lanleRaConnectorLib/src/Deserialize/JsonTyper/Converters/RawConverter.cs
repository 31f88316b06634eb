using System.Text.Json;

namespace lanleRa.ConnectorLib.Deserialize.JsonTyper.Converters;

/// <summary>
/// Converts JSON elements to raw JsonElement (pass-through).
/// Useful when you want to keep the original JSON structure.
/// </summary>
public class RawConverter : ITypeConverter
{
    public object? Convert(JsonElement value)
    {
        // Return a clone to avoid lifetime issues
        return value.Clone();
    }

    public object? Convert(string text)
    {
        // Raw converter can't work with text-only parsers (CSV, fixed-width)
        // JsonElement requires a JSON document context, so the text is returned as is
        return text;
    }
}
