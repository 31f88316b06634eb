/*
 * Sets a Bearer Authorization header on each request from the stored "Token" credential.
 */
using lanleRa.Microservice.Shared.Request;
using RestSharp;

namespace lanleRa.ConnectorLib.Rest.Authentication;

public class BearerTokenAuthenticationHandler : IAuthenticationHandler
{
    private readonly BaseRequest _request;

    public BearerTokenAuthenticationHandler(BaseRequest request)
    {
        _request = request;
    }

    public ValueTask BeforeRequest(RestRequest request, CancellationToken cancellationToken)
    {
        var token = _request.Credentials["Token"];

        // AddOrUpdateHeader replaces any Authorization header already on the request rather than
        // adding a second one.
        request.AddOrUpdateHeader("Authorization", "Bearer " + token);
        return ValueTask.CompletedTask;
    }
}
