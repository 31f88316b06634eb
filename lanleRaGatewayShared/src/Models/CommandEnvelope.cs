namespace lanleRa.Gateway.Shared.Models;

/// <summary>
/// Immutable record carried from caller to agent; init-only properties mean a signed envelope
/// cannot be altered in place after construction.
/// </summary>
public record CommandEnvelope
{
    public string CorrelationId { get; init; } = "";
    /// <summary>
    /// Service method name.
    /// </summary>
    public string Method { get; init; } = "";
    /// <summary>
    /// Timestamp the verifier checks against its clock, adjusted by any supplied offset.
    /// </summary>
    public long IssuedAt { get; init; }
    public string Signature { get; init; } = "";
    /// <summary>
    /// Optional payload identifier used to attach a larger request body
    /// without altering the envelope shape.
    /// </summary>
    public string? PayloadRef { get; init; }
    /// <summary>
    /// Optional transaction identifier.
    /// Null = use any available agent connection (default behaviour).
    /// </summary>
    public string? TransactionId { get; init; }
    /// <summary>
    /// Optional server-assigned bulk copy session identifier.
    /// </summary>
    public string? BulkSessionId { get; init; }
}
