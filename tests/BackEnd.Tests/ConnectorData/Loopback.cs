using BackEnd.Tests.ConnectorLib;
using RestSharp;

namespace BackEnd.Tests.ConnectorData;

internal static class Loopback
{
    /// <summary>The query parameters of a request, decoded, in order.</summary>
    public static List<string> Query(RestRequest request) =>
        [.. new RestClient("http://127.0.0.1/").BuildUri(request).Query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString)];

    /// <summary>Each request the server received as "path?query body".</summary>
    public static List<string> Sent(this LoopbackServer server) => [.. server.Requests.Select(r => (r.Path + " " + r.Body).TrimEnd())];
}
