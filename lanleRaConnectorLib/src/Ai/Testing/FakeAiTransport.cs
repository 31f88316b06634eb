/*
 * Records each HTTP request sent through its handler and answers it from a first-in, first-out
 * queue of scripted status and body pairs. Respond queues replies and returns the transport so
 * calls can chain. Replies must be queued before the connector runs, since each send takes the
 * next one in order.
 */
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;

namespace lanleRa.ConnectorLib.Ai.Testing;

/// <summary>
/// A scripted transport for connector tests – queue up responses, run a connector, then assert
/// on <see cref="Requests"/>. No network is involved, so everything stays fast and deterministic.
/// </summary>
public sealed class FakeAiTransport : IAiTransport
{
    private readonly Queue<(HttpStatusCode Status, string Body)> _responses = new();

    public List<FakeAiRequest> Requests { get; } = [];

    public FakeAiTransport Respond(string body, HttpStatusCode status = HttpStatusCode.OK)
    {
        _responses.Enqueue((status, body));
        return this;
    }

    public FakeAiTransport Respond(JToken body, HttpStatusCode status = HttpStatusCode.OK) =>
        Respond(body.ToString(), status);

    public HttpMessageHandler CreateHandler() => new Handler(this);

    private sealed class Handler(FakeAiTransport owner) : HttpMessageHandler
    {
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request,
            CancellationToken cancellationToken)
        {
            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var header in request.Headers)
            {
                // Repeated values of one header are joined with commas, and header names compare
                // case-insensitively.
                headers[header.Key] = string.Join(",", header.Value);
            }

            // Content headers only exist once there is content; reading them without checking
            // would throw for a GET.
            if (request.Content != null)
            {
                foreach (var header in request.Content.Headers)
                {
                    // Content headers are written after request headers, so one with the same name
                    // replaces the earlier value.
                    headers[header.Key] = string.Join(",", header.Value);
                }
            }

            var body = request.Content == null ? "" : await request.Content.ReadAsStringAsync(cancellationToken);
            // The request is recorded before the empty-queue check, so an unexpected call still
            // shows up in Requests when the exception is thrown.
            owner.Requests.Add(new FakeAiRequest(request.Method.Method, request.RequestUri!, headers, body));

            if (owner._responses.Count == 0)
            {
                throw new InvalidOperationException(
                    $"Unexpected HTTP request: {request.Method} {request.RequestUri}");
            }

            var (status, content) = owner._responses.Dequeue();
            // Every reply is sent as UTF-8 JSON content, whatever the queued body holds.
            return new HttpResponseMessage(status)
            {
                Content = new StringContent(content, Encoding.UTF8, "application/json"),
            };
        }
    }
}

public sealed record FakeAiRequest(
    string Method,
    Uri Url,
    IReadOnlyDictionary<string, string> Headers,
    string Body)
{
    /// <summary>
    /// Body is parsed again on each access, and parsing throws for an empty body such as a GET's.
    /// </summary>
    public JObject Json => JObject.Parse(Body);
}
