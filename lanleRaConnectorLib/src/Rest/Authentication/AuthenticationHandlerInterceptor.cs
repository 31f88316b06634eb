/*
 * Adapts an authentication handler to RestSharp's interceptor pipeline by passing each
 * BeforeRequest call, with its cancellation token, straight through to the handler.
 */
using RestSharp;
using RestSharp.Interceptors;

namespace lanleRa.ConnectorLib.Rest.Authentication;

internal class AuthenticationHandlerInterceptor : Interceptor
{
    private IAuthenticationHandler _handler;

    public AuthenticationHandlerInterceptor(IAuthenticationHandler handler)
    {
        _handler = handler;
    }

    public override ValueTask BeforeRequest(RestRequest request, CancellationToken cancellationToken)
    {
        return _handler.BeforeRequest(request, cancellationToken);
    }
}
