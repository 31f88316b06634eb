/*
 * Sets an HTTP Basic Authorization header on each request from the stored username and password.
 */
using lanleRa.Microservice.Shared.Request;
using RestSharp;

namespace lanleRa.ConnectorLib.Rest.Authentication;

public class BasicAuthenticationHandler : IAuthenticationHandler
{
    private readonly BaseRequest _request;

    public BasicAuthenticationHandler(BaseRequest request)
    {
        _request = request;
    }

    public ValueTask BeforeRequest(RestRequest request, CancellationToken cancellationToken)
    {
        var username = _request.Credentials["Username"];
        var password = _request.Credentials["Password"];

        // The pair is joined with a colon and UTF-8 encoded before Base64, so "user" and "pass"
        // produce "Basic dXNlcjpwYXNz".
        var encodedAuth = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(username + ":" + password));
        request.AddOrUpdateHeader("Authorization", "Basic " + encodedAuth);
        return ValueTask.CompletedTask;
    }
}
