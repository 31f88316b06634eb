/*
 * Supplies Windows-integrated credentials once, when the client options are built, rather than per
 * request, so BeforeRequest adds nothing.
 */
using System.Net;
using lanleRa.Microservice.Shared.Request;
using RestSharp;

namespace lanleRa.ConnectorLib.Rest.Authentication;

public class NtlmAuthenticationHandler : IAuthenticationHandler
{
    private BaseRequest _request;

    public NtlmAuthenticationHandler(BaseRequest request)
    {
        _request = request;
    }

    public void Configure(RestClientOptions options)
    {
        var username = _request.Credentials.GetValueOrDefault("Username", string.Empty);
        var password = _request.Credentials.GetValueOrDefault("Password", string.Empty);

        // An empty or missing username switches to the current process identity's default
        // credentials and ignores any password.
        if (string.IsNullOrEmpty(username))
        {
            options.UseDefaultCredentials = true;
            return;
        }

        // The domain comes from the Service dictionary, not from Credentials; without a non-empty
        // one, the credential carries only the username and password.
        if (_request.Service.TryGetValue("Domain", out var domain) && !string.IsNullOrEmpty(domain))
            options.Credentials = new NetworkCredential(username, password, domain);
        else
            options.Credentials = new NetworkCredential(username, password);
    }

    public ValueTask BeforeRequest(RestRequest request, CancellationToken cancellationToken)
    {
        return ValueTask.CompletedTask;
    }
}
