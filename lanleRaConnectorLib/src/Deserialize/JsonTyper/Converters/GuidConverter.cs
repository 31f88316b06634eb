/*
 * Parses GUIDs only from string input; any other JSON kind or unparseable text yields null.
 */
using System.Text.Json;

namespace lanleRa.ConnectorLib.Deserialize.JsonTyper.Converters;

public class GuidConverter : ITypeConverter
{
    public object? Convert(JsonElement value)
    {
        if (value.ValueKind != JsonValueKind.String) return null;
        return Guid.TryParse(value.GetString(), out var g) ? g : null;
    }

    public object? Convert(string? text)
    {
        return Guid.TryParse(text, out var g) ? g : null;
    }
}
