namespace lanleRa.ConnectorLib.ActionSerializer;

/// <summary>
/// How null input values are serialized.
/// </summary>
public enum NullHandling
{
    /// <summary>
    /// Null values are left out.
    /// </summary>
    Omit,

    /// <summary>
    /// Null values are written as null.
    /// </summary>
    IncludeNull
}
