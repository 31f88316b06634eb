using System.Text.Json;

namespace lanleRa.ConnectorLib.Deserialize.JsonFlattener;

/// <summary>
/// Represents one flattened row extracted from a single element of the source array.
/// </summary>
public sealed class FlattenedRow
{
    /// <summary>
    /// Extracted field values keyed by FieldDefinition.Name.
    /// Value is null if the path was not found or the field is missing.
    /// </summary>
    public required Dictionary<string, JsonElement?> Fields { get; init; }

    /// <summary>
    /// Optional whole-row context carrier.
    /// </summary>
    public JsonElement? Context { get; init; }
}
