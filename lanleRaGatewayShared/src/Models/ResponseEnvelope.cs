namespace lanleRa.Gateway.Shared.Models;

/// <summary>
/// Success is false by default, so an envelope built without setting it reads as a failure.
/// </summary>
public record ResponseEnvelope
{
    public string CorrelationId { get; init; } = "";
    public bool Success { get; init; }

    /// <summary>
    /// Free-form error string. For new code prefer the structured
    /// <see cref="Error"/> payload below.
    /// </summary>
    public string? ErrorMessage { get; init; }

    /// <summary>
    /// Structured error payload. When present, consumers should read it
    /// before consulting <see cref="ErrorMessage"/>.
    /// </summary>
    public GatewayErrorInfo? Error { get; init; }
}
