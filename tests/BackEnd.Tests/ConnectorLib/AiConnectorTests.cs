/*
 * Checks a chat completions connector against a local server. LoopbackAiConnector points the
 * shared base connector at the server and signs each request with the bearer key from the
 * credentials. The server answers any other key with a provider-style error, lists models, and
 * returns chat replies as JSON wrapped in a code fence.
 */
using lanleRa.ConnectorLib.Ai;
using lanleRa.ConnectorLib.Rest;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using RestSharp;

namespace BackEnd.Tests.ConnectorLib;

public class LoopbackAiConnector(IServiceProvider services, string url) : OpenAiCompatibleConnector(services)
{
    protected override string Name => "Loopback AI";
    /// <summary>
    /// The URL ends in v1, so calls go to /v1/models and /v1/chat/completions.
    /// </summary>
    protected override string BaseUrl(BaseRequest request) => url;
    protected override void Authenticate(SellarioRestClient client, BaseRequest request) =>
        client.AddDefaultHeader("Authorization", "Bearer " + request.Credentials["ApiKey"]);
}

public class AiConnectorTests
{
    [Fact]
    public async Task Chat_goes_over_the_chat_completions_wire_and_provider_errors_reach_validate()
    {
        using var server = new LoopbackServer((request, response) =>
        {
            if (request.Headers["Authorization"] != "Bearer good")
            {
                response.StatusCode = 401;
                return """{"error":{"type":"invalid_request_error","message":"Incorrect API key"}}""";
            }
            return request.Path == "/v1/models"
                ? """{"data":[{"id":"m1"}]}"""
                : """{"choices":[{"finish_reason":"stop","message":{"content":"```json\n{\"City\":\"Oslo\",\"extra\":1}\n```"}}]}""";
        });
        var connector = new LoopbackAiConnector(new ServiceCollection().BuildServiceProvider(), server.Url + "v1");

        // The provider's error message is passed on in the validate result.
        var refused = await connector.Validate(new ValidateRequest { Credentials = new() { ["ApiKey"] = "bad" } });
        Assert.Equal(("error", "Incorrect API key"), (refused.Status, refused.Message));
        Assert.Equal("valid", (await connector.Validate(new ValidateRequest { Credentials = new() { ["ApiKey"] = "good" } })).Status);

        // Asking for an object with one City property yields exactly one property. The code fence
        // is stripped and the extra key is not kept, and the request carries a json_schema
        // response format.
        var reply = await connector.RunChatCompletion(new ChatCompletionRequest
        {
            Credentials = new() { ["ApiKey"] = "good" },
            Model = "m1",
            Prompt = "Capital of Norway?",
            ResponseFormat = AiChatResponseFormat.Object,
            ResponseProperties = [new() { Name = "City", Type = FieldType.String }],
        });

        Assert.Equal("Oslo", (string?)(JToken)Assert.Single(reply.ObjectData!).Value);
        var body = JObject.Parse(server.Requests[^1].Body);
        Assert.Equal(("/v1/chat/completions", "m1", "Capital of Norway?", "json_schema"), (server.Requests[^1].Path,
            (string?)body["model"], (string?)body.SelectToken("messages[0].content[0].text"), (string?)body.SelectToken("response_format.type")));
    }
}
