using System.Text.Json;
using System.Text.Json.Nodes;

namespace lanleRa.ConnectorLib.Extensions;

/// <summary>
/// Helpers for reading values out of <see cref="System.Text.Json.Nodes.JsonNode"/> trees,
/// so callers don't have to repeat
/// <c>(node as JsonValue)?.GetValue&lt;string?&gt;()</c> at every read site.
/// </summary>
public static class JsonNodeExtensions
{
    /// <summary>
    /// Reads the value at <paramref name="key"/> on <paramref name="node"/> as a string.
    /// Returns <see langword="null"/> when the node, key, or underlying value is missing
    /// or is not a JSON value (e.g. it is an object or array).
    /// </summary>
    public static string? GetString(this JsonNode? node, string key)
        => Member(node, key) is JsonValue value ? value.AsString() : null;

    /// <summary>
    /// Reads <paramref name="node"/> as a string. Strings are returned as they are, numbers and
    /// booleans as their JSON text; anything else gives <see langword="null"/>.
    /// </summary>
    public static string? AsString(this JsonNode? node)
        => node is JsonValue value
            ? value.GetValueKind() switch
            {
                JsonValueKind.String => value.GetValue<string>(),
                JsonValueKind.Number or JsonValueKind.True or JsonValueKind.False => value.ToJsonString(),
                _ => null
            }
            : null;

    /// <summary>
    /// Reads the value at <paramref name="key"/> on <paramref name="node"/> as a 64-bit integer.
    /// Returns <see langword="null"/> when the node, key, or value is missing or not an integer.
    /// </summary>
    public static long? GetInt64(this JsonNode? node, string key)
        => Member(node, key) is JsonValue value && long.TryParse(value.AsString(), out long number)
            ? number
            : null;

    /// <summary>
    /// Returns null when node is not an object or has no such key, and also when the key holds JSON
    /// null.
    /// </summary>
    private static JsonNode? Member(JsonNode? node, string key)
        => node is JsonObject obj && obj.TryGetPropertyValue(key, out JsonNode? value)
            ? value
            : null;
}
