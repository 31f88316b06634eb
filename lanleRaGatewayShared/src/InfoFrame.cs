namespace lanleRa.Gateway.Shared;

/// <summary>
/// Provider-neutral INFO severity frame. Mirrors the subset of
/// <c>Microsoft.Data.SqlClient.SqlError</c> that retail customers reading
/// <c>SqlException.Errors</c> directly depend on. Used to convert SQL Server's
/// PRINT result-set marker into a synthetic <c>SqlError</c> for customer compatibility,
/// and available for any other INFO-like marker a future driver may surface.
/// </summary>
public readonly record struct InfoFrame(
    int Number,
    byte State,
    byte Class,
    int LineNumber,
    string Procedure,
    string Server,
    string Message);
