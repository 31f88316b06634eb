using lanleRa.Microservice.Shared.Request;

namespace lanleRa.ConnectorLib;

/// <summary>
/// The middleware around a step request.
/// </summary>
public interface IConnectorMiddleware
{
    /// <summary>
    /// Wraps one step request.
    /// </summary>
    /// <param name="request">The step request.</param>
    /// <param name="next">Runs the following link, ending with the protocol call.</param>
    Task<TResponse> InvokeAsync<TResponse>(BaseRequest request, Func<Task<TResponse>> next);
}
