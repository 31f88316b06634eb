namespace lanleRa.ConnectorLib.Deserialize.JsonFlattener.Compilation;

/// <summary>
/// Compiled, immutable execution plan ready for repeated fast execution against data.
/// Compile once before execution.
/// Definition -> compiled table -> FlattenerExecutor -> Flattened rows
/// </summary>
public class JsonFlattenerCompiledTable
{
    /// <summary>
    /// Source path: property names interleaved with array descents (true = array descent at that segment).
    /// Empty when sourceArray is "" (root is the array); null when the source array is inferred.
    /// </summary>
    public SourcePathSegment[]? SourcePath { get; init; }

    /// <summary>
    /// Compiled fields in the same order as the user's definition.
    /// </summary>
    public required CompiledField[] Fields { get; init; }
}
