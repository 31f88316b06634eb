using lanleRa.ConnectorLib.Rest;
using lanleRa.Microservice.Shared.Request;

namespace lanleRa.ConnectorLib.Ai;

/// <summary>
/// The per-request connection: one authenticated client and the request it was built from.
/// </summary>
public sealed class AiContext : IDisposable
{
    /// <summary>
    /// Takes ownership of the client, which is disposed together with this context.
    /// </summary>
    internal AiContext(BaseRequest request, SellarioRestClient client)
    {
        Request = request; Client = client;
    }

    public BaseRequest Request       { get; }
    public SellarioRestClient Client  { get; }

    /// <summary>
    /// Disposing the context disposes the client, so a context must not be used after disposal.
    /// </summary>
    public void Dispose() => Client.Dispose();
}
