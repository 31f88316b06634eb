namespace lanleRa.Gateway.Shared.Models;

/// <summary>
/// Categorises a Gateway error.
/// </summary>
public enum GatewayErrorKind
{
    /// <summary>Unused / unset.</summary>
    Unknown = 0,
    /// <summary>The database returned an error.</summary>
    Sql = 1,
    /// <summary>Agent-side failure.</summary>
    Agent = 2,
    /// <summary>Gateway-side HTTP / transport / envelope error.</summary>
    Http = 3,
    /// <summary>Protocol-level error.</summary>
    Protocol = 4,
    /// <summary>The caller cancelled the operation.</summary>
    User = 5,
}

/// <summary>
/// Structured description of an error that happened on the Gateway/Agent side.
/// </summary>
public sealed record GatewayErrorInfo
{
    /// <summary>
    /// Unknown is the default, so an error built without a kind reads as unset.
    /// </summary>
    public GatewayErrorKind Kind { get; init; }
    public string Message { get; init; } = "";
    /// <summary>Optional HRESULT value.</summary>
    public int HResult { get; init; }
    /// <summary>True iff the failure is expected to be transient.</summary>
    public bool IsTransient { get; init; }
    /// <summary>Underlying HTTP status when the failing layer is HTTP.</summary>
    public int? HttpStatusCode { get; init; }
    /// <summary>Per-SQL-error breakdown.</summary>
    public GatewaySqlErrorInfo[] Errors { get; init; } = [];

    /// <summary>
    /// A null, empty or whitespace message is replaced with a generic text, so Message is never
    /// blank; Errors stays empty.
    /// </summary>
    public static GatewayErrorInfo Create(
        GatewayErrorKind kind, string message,
        bool isTransient = false, int? httpStatusCode = null, int hResult = 0)
        => new()
        {
            Kind           = kind,
            Message        = string.IsNullOrWhiteSpace(message) ? "Gateway operation failed." : message,
            IsTransient    = isTransient,
            HttpStatusCode = httpStatusCode,
            HResult        = hResult,
        };
}

/// <summary>
/// Single SQL error entry.
/// </summary>
public sealed record GatewaySqlErrorInfo
{
    public string Message { get; init; } = "";
    /// <summary>
    /// Number, State and Class mirror the fields of a SQL Server error; other engines may leave
    /// them zero and use Code.
    /// </summary>
    public int    Number { get; init; }
    public byte   State  { get; init; }
    public byte   Class  { get; init; }
    public int    LineNumber { get; init; }
    public string Server  { get; init; } = "";
    public string Procedure { get; init; } = "";
    public string Source  { get; init; } = "";
    /// <summary>Optional error code.</summary>
    public string Code    { get; init; } = "";
}
