using RestSharp;

namespace lanleRa.ConnectorLib.Rest.Authentication;

/// <summary>
/// Only BeforeRequest is required; the other members default to no client configuration and no
/// refresh.
/// </summary>
public interface IAuthenticationHandler
{
    ValueTask BeforeRequest(RestRequest request, CancellationToken cancellationToken);

    /// <summary>
    /// Allows the handler to add RestClient-level configuration before the RestClient is created.
    /// </summary>
    void Configure(RestClientOptions options) { }

    /// <summary>
    /// Whether this handler supports refreshing credentials when a 401 response is received.
    /// </summary>
    bool CanRefresh => false;

    /// <summary>
    /// Refreshes credentials. Called during retry when <see cref="CanRefresh"/> is true and a 401 is received.
    /// By default, does nothing.
    /// </summary>
    Task Refresh() => Task.CompletedTask;
}
