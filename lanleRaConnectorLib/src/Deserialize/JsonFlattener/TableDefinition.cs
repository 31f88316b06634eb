namespace lanleRa.ConnectorLib.Deserialize.JsonFlattener;

/// <summary>
/// Pure schema definition: what to extract and how to name the output columns.
/// 
/// This is the first layer of user input; compile this into a <see cref="Compilation.JsonFlattenerCompiledTable"/>
/// before use. The schema defines:
/// - Which array to iterate (SourceArray)
/// - What columns to extract (Fields)
/// 
/// Separation of this from runtime binding enables:
/// - Testing schema validation independently
/// - Reusable schemas across multiple data sources
/// - Clear serialization format for templates
/// </summary>
public class TableDefinition
{
    /// <summary>
    /// Dot-separated path to the array whose elements will each produce one flattened row.
    /// Example: "person.friends[]" or "items[]".
    /// 
    /// IMPORTANT: Must end with [] to indicate array iteration.
    /// The base JSON root object is implied; do not include a leading "$".
    /// 
    /// Special case: Empty string "" means the root itself is an array.
    /// Example: "" for [{object1}, {object2}, ...]
    /// </summary>
    public string? SourceArray { get; set; }

    /// <summary>
    /// When true, infer SourceArray from field paths (e.g. "businesses.name").
    /// When false, SourceArray must be set explicitly.
    /// </summary>
    public bool InferSourceArray { get; set; }

    /// <summary>
    /// Columns to extract from each element. Must contain at least one field.
    /// Order is preserved in output; column names must be unique.
    /// </summary>
    public required List<FieldDefinition> Fields { get; set; }
}
