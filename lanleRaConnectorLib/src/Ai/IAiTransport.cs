namespace lanleRa.ConnectorLib.Ai;

/// <summary>
/// The HTTP transport provider of a chat action.
/// </summary>
public interface IAiTransport
{
    /// <summary>
    /// The handler of the HTTP client used for the endpoint calls.
    /// </summary>
    HttpMessageHandler CreateHandler();
}
