namespace lanleRa.Gateway.Shared;

/// <summary>
/// Names of HTTP response headers used to communicate relay-side facts to the
/// caller out-of-band from the JSON body.
/// </summary>
public static class RelayHeaders
{
    /// <summary>
    /// Effective command timeout the server used for the request, expressed as
    /// integer seconds.
    /// </summary>
    public const string CommandTimeout = "X-Command-Timeout";

    /// <summary>
    /// Set to <c>"true"</c> when the relay could not deliver the command to any
    /// agent before the wait window elapsed.
    /// </summary>
    public const string CommandUndelivered = "X-Command-Undelivered";
}
