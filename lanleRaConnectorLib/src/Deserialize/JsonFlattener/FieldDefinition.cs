using System.Text.Json;

namespace lanleRa.ConnectorLib.Deserialize.JsonFlattener;

/// <summary>
/// Defines a column to extract from the source data.
///
/// Each FieldDefinition specifies:
/// - Which path to follow in the JSON (Path or JsonPath)
/// - What to name the resulting column (Name)
/// 
/// Use <see cref="Path"/> for simple dot-separated nested properties (e.g., "name.last").
/// Use <see cref="JsonPath"/> for advanced traversal with array indices and filters
/// (e.g., "$.items[0].name", "$.store.book[?(@.price > 10)].title").
///
/// Provide exactly one of <see cref="Path"/> or <see cref="JsonPath"/>.
/// </summary>
public class FieldDefinition
{
    /// <summary>
    /// Name of the output column in the resulting FlattenedRow.
    /// Must be unique within the table.
    /// </summary>
    public required string Name { get; set; }

    /// <summary>
    /// Simple dot-separated path to the value, relative to each row element (e.g., "name", "name.last").
    /// Mutually exclusive with <see cref="JsonPath"/>.
    /// </summary>
    public string? Path { get; set; }

    /// <summary>
    /// Full RFC 9535 JSONPath expression evaluated against each row element (e.g., "$.tags[0]", "$.name.first").
    /// Mutually exclusive with <see cref="Path"/>.
    /// </summary>
    public string? JsonPath { get; set; }
}
