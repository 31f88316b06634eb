using lanleRa.ConnectorLib.Deserialize.JsonFlattener;
using Json.Path;

namespace lanleRa.ConnectorLib.Deserialize.JsonFlattener.Compilation;

/// <summary>
/// Compiled representation of a field ready for execution.
/// </summary>
public class CompiledField
{
    public required string Name { get; init; }
    public string[]? PathSegments { get; init; }
    /// <summary>
    /// Exactly one of PathSegments and JsonPath is set; CompileField prefers JsonPath when both are
    /// given.
    /// </summary>
    public JsonPath? JsonPath { get; init; }
}
