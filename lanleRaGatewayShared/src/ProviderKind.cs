namespace lanleRa.Gateway.Shared;

/// <summary>
/// Identifies the target database engine.
/// </summary>
public enum ProviderKind
{
    /// <summary>
    /// Explicit values keep persisted or serialized kinds stable; append new engines rather than
    /// reorder.
    /// </summary>
    SqlServer  = 0,
    Sqlite     = 1,
    Postgres   = 2,
}
