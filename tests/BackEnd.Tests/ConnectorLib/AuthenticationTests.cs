/*
 * Checks each authentication handler by sending requests to local servers and reading back the
 * headers or query it added. Client wraps a handler in a client, and Request builds credentials
 * from key and value pairs. The OAuth2 and NTLM tests also check what the handler sends to refresh
 * a token or answer a challenge.
 */
using System.Net;
using lanleRa.ConnectorLib;
using lanleRa.ConnectorLib.Rest;
using lanleRa.ConnectorLib.Rest.Authentication;
using lanleRa.Microservice.Shared.Request;
using RestSharp;

namespace BackEnd.Tests.ConnectorLib;

public class AuthenticationTests
{
    private static SellarioRestClient Client(string url, IAuthenticationHandler handler) =>
        new(new SellarioRestClientOptions { RestClientOptions = new RestClientOptions(url), AuthenticationHandler = handler });

    private static BaseRequest Request(params (string Key, string Value)[] credentials) =>
        new() { Service = [], Credentials = credentials.ToDictionary(c => c.Key, c => c.Value) };

    [Fact]
    public async Task Basic_bearer_and_api_key_handlers_sign_every_request()
    {
        // The query key's first two tries are busy, so it is sent on two retries as well.
        var busy = 0;
        using var server = new LoopbackServer((request, response) =>
        {
            // A zero Retry-After lets each retry go out at once.
            if (request.Query["key"] != null && ++busy <= 2) { response.StatusCode = 429; response.AddHeader("Retry-After", "0"); }
            return "{}";
        });
        var handlers = new IAuthenticationHandler[]
        {
            new BasicAuthenticationHandler(Request(("Username", "ann"), ("Password", "pw"))),
            new BearerTokenAuthenticationHandler(Request(("Token", "t1"))),
            new ApiKeyAuthenticationHandler(Request(("Type", "Header"), ("Key", "X-Key"), ("Value", "k1"))),
            new ApiKeyAuthenticationHandler(Request(("Type", "Query"), ("Key", "key"), ("Value", "k2"))),
        };
        // Each handler gets its own client and sends one request, so the first three server
        // requests match the first three handlers.
        foreach (var handler in handlers)
        {
            using var client = Client(server.Url, handler);
            await client.Query(new RestRequest("items"));
        }

        // A Basic scheme header built from the Username and Password credentials.
        Assert.Equal("Basic YW5uOnB3", server.Requests[0].Headers["Authorization"]);
        Assert.Equal("Bearer t1", server.Requests[1].Headers["Authorization"]);
        Assert.Equal("k1", server.Requests[2].Headers["X-Key"]);
        Assert.Equal(["/items?key=k2", "/items?key=k2", "/items?key=k2"], server.Requests.Skip(3).Select(r => r.Path));
    }

    [Fact]
    public async Task OAuth2_refreshes_an_expiring_token_and_once_more_on_401()
    {
        var issued = 0;
        using var tokens = new LoopbackServer((request, _) =>
            "{\"Status\":\"ok\",\"Service\":{},\"Credentials\":{\"Token\":\"new" + ++issued + "\"}}");
        using var api = new LoopbackServer((request, response) =>
        {
            // Only new2 is accepted, so the call with new1 gets 401 and forces one more refresh.
            response.StatusCode = request.Headers["Authorization"] == "Bearer new2" ? 200 : 401;
            return "{}";
        });
        var authId = Guid.NewGuid();
        // The token expires in 30 seconds, and the handler refreshes it before the first call.
        var request = Request(("Token", "old"), ("TokenExpiresOn", DateTimeOffset.UtcNow.AddSeconds(30).ToString("O")));
        request.RefreshTokenUrl = tokens.Url + "Token/Refresh";
        request.ConnectorAuthId = authId;
        using var client = Client(api.Url, new OAuth2AuthenticationHandler(request));

        var response = await client.Query(new RestRequest("items"));

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal(["Bearer new1", "Bearer new2"], api.Requests.Select(r => r.Headers["Authorization"]));
        // The refresh goes to the refresh URL with the auth id appended, and its body carries the
        // expiry credential.
        Assert.Equal($"/Token/Refresh/{authId}", tokens.Requests[0].Path);
        Assert.Contains("\"TokenExpiresOn\"", tokens.Requests[0].Body);
    }

    [Fact]
    public async Task Ntlm_puts_the_credentials_on_the_client_and_answers_the_challenge()
    {
        // Without a domain or gss-ntlmssp only the managed NTLM can start; the loopback server cannot finish it.
        AppContext.SetSwitch("System.Net.Security.UseManagedNtlm", true);
        using var server = new LoopbackServer((request, response) =>
        {
            response.StatusCode = 401;
            response.AddHeader("WWW-Authenticate", "NTLM");
            return "";
        });
        var request = Request(("Username", "ann"), ("Password", "pw"));
        // Domain is read from the Service settings, not from Credentials.
        request.Service["Domain"] = "CORP";
        var options = new SellarioRestClientOptions { RestClientOptions = new RestClientOptions(server.Url), AuthenticationHandler = new NtlmAuthenticationHandler(request) };
        using var client = new SellarioRestClient(options);

        // The server answers every request with a bare NTLM challenge, so the handshake never
        // finishes and the query fails with ConnectorException.
        await Assert.ThrowsAsync<ConnectorException>(() => client.Query(new RestRequest("items")));

        var credential = Assert.IsType<NetworkCredential>(options.RestClientOptions.Credentials);
        Assert.Equal(("ann", "pw", "CORP"), (credential.UserName, credential.Password, credential.Domain));
        // The second request carries an NTLM token, which shows the client answered the challenge
        // with its credential.
        Assert.StartsWith("NTLM ", server.Requests[1].Headers["Authorization"]);
    }
}
