namespace lanleRa.Gateway.Shared;

/// <summary>
/// Identifies which ADO.NET provider namespace originated a type code.
/// </summary>
public enum TypeNamespace
{
    /// <summary>
    /// Values are bit flags, though each type code is tagged with exactly one.
    /// </summary>
    Generic    = 0x0000,
    SqlServer  = 0x0001,
    Postgres   = 0x0002,
    Sqlite     = 0x0004,
}
