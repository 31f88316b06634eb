/*
 * Tests JsonRpcClient's session handling through RpcClient, which logs in with a "login" call,
 * reads the session from the sid of its result, adds it as a sid parameter to each call, and
 * treats an error message of "expired" as an expired session. The LoopbackServer hands out s1, s2
 * and so on, one per login, and rejects s1. The first call therefore has to log in again and
 * retry, and the second must reuse the new session.
 */
using System.Text.Json.Nodes;
using lanleRa.ConnectorLib;
using lanleRa.ConnectorLib.Rest;
using lanleRa.ConnectorLib.Rpc;
using lanleRa.Microservice.Shared.Request;
using RestSharp;

namespace BackEnd.Tests.ConnectorLib;

public class JsonRpcClientTests
{
    public sealed record Session(string Id);

    private sealed class RpcClient(string url) : JsonRpcClient<Session>(
        new SellarioRestClientOptions { RestClientOptions = new RestClientOptions(url) },
        new BaseRequest { Credentials = new() { ["User"] = "ann" } })
    {
        protected override string ConnectorName => "Rpc";
        // Returning the URL as the key makes every call of this client share one session.
        protected override string SessionKey(GenericJsonRpcRequest request) => url;
        protected override GenericJsonRpcRequest BuildAuthRequest(GenericJsonRpcRequest forRequest) =>
            new(forRequest.ServicePath, "login", new JsonObject { ["user"] = Request.Credentials["User"] });
        protected override Session ParseSession(JsonObject authResult) => new((string)authResult["sid"]!);
        protected override void InjectSession(GenericJsonRpcRequest request, Session session) => request.Set("sid", session.Id);
        protected override bool IsSessionExpired(ConnectorException error) => error.ErrorDescription == "expired";
        protected override ConnectorException BuildError(JsonObject envelope) => new("Rpc", (string)envelope["error"]!["message"]!);
    }

    [Fact]
    public async Task Calls_reuse_the_session_and_log_in_again_when_it_expired()
    {
        var logins = 0;
        using var server = new LoopbackServer((request, _) =>
        {
            var body = JsonNode.Parse(request.Body)!;
            // Each login returns the next sid, s1 then s2.
            if ((string)body["method"]! == "login") return new JsonObject { ["result"] = new JsonObject { ["sid"] = "s" + ++logins } }.ToJsonString();
            return (string)body["params"]!["sid"]! == "s1" ? """{"error":{"message":"expired"}}""" : """{"result":[1,2]}""";
        });
        var client = new RpcClient(server.Url);

        var first = await client.Invoke(new GenericJsonRpcRequest("rpc", "list", new JsonObject { ["page"] = 1 }));
        await client.Invoke(new GenericJsonRpcRequest("rpc", "list"));

        Assert.Equal("""{"result":[1,2]}""", first);
        // Trace: login gives s1, list is refused as expired, login gives s2, list is retried and
        // answered, and the second Invoke reuses s2 with no login.
        Assert.Equal(["login", "list", "login", "list", "list"], server.Requests.Select(r => (string)JsonNode.Parse(r.Body)!["method"]!));
        // The retry is the fourth request; it keeps the original params and appends the new sid.
        Assert.Equal("""{"method":"list","params":{"page":1,"sid":"s2"}}""", server.Requests[3].Body);
    }
}
