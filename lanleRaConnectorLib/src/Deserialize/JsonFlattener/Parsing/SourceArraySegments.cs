namespace lanleRa.ConnectorLib.Deserialize.JsonFlattener.Parsing;

/// <summary>
/// Base class for source array path segments (sourceArray or infer from field paths).
/// </summary>
public abstract class SourceArraySegment
{
}

/// <summary>
/// Property segment of path - navigates to a property by name.
/// </summary>
public class PropertySegment : SourceArraySegment
{
    /// <summary>
    /// Whitespace and other characters are kept as written, so " a" does not match property "a".
    /// </summary>
    public required string Name { get; init; }

    public override string ToString() => Name;
}

/// <summary>
/// Array segment of path - represents [] notation for array iteration.
/// </summary>
public class ArraySegment : SourceArraySegment
{
    /// <summary>
    /// An ArraySegment carries no name; the property before it names the array.
    /// </summary>
    public override string ToString() => "[]";
}
