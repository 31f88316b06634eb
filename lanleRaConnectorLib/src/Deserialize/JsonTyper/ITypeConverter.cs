using System.Text.Json;

namespace lanleRa.ConnectorLib.Deserialize.JsonTyper;

public interface ITypeConverter
{
    /// <summary>
    /// The result may be null when the value cannot be converted.
    /// </summary>
    object? Convert(JsonElement value);

    /// <summary>
    /// Converts plain text. By default the text is wrapped as a JSON string
    /// and passed through <see cref="Convert(JsonElement)"/>.
    /// </summary>
    object? Convert(string? text) => Convert(JsonSerializer.SerializeToElement(text));
}
