using lanleRa.ConnectorLib.Rest;
using RestSharp;
using System.Runtime.CompilerServices;

namespace lanleRa.ConnectorLib.Pagination;

public interface IPaginator
{
    /// <summary>
    /// The full response for each page, in order. Paginators that track
    /// counts or totals (<see cref="PageNumberPaginator"/>) need these so
    /// every ExtractXxx call runs against the right response.
    /// </summary>
    public IAsyncEnumerable<RestResponse> PaginateResponses(SellarioRestClient client, RestRequest request, int? count = null,
        CancellationToken cancellationToken = default);

    public IAsyncEnumerable<string> Paginate(SellarioRestClient client, RestRequest request, int? count = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Strips the client's base-url scheme+host from an absolute URL if
    /// present, so paginators don't send a second absolute request when a
    /// provider returns one in a link header, body, or cursor.
    /// </summary>
    public static string StripBaseUrl(SellarioRestClient client, string url)
    {
        // The base URL comes from resolving an empty resource, so any client-level base path is
        // part of the prefix; the trailing slash is trimmed so the stripped remainder keeps its
        // leading slash.
        var baseUrl = client.BuildUri(new RestRequest("")).ToString().TrimEnd('/');
        // An URL on another host, or a relative one, is returned unchanged.
        return url.StartsWith(baseUrl, StringComparison.OrdinalIgnoreCase) ? url[baseUrl.Length..] : url;
    }

    /// <summary>
    /// Creates a follow-up request for the next page, copying over any
    /// authenticator and the caller-added header parameters so page N sends
    /// the same headers as page 1 (HTTP-level and OAuth auth in particular).
    /// Copies header parameters always and body parameters only on
    /// non-GET requests; other parameters are not copied.
    /// </summary>
    public static RestRequest NextPageRequest(RestRequest original, string resource, Method method)
    {
        var request = new RestRequest(resource, method)
        {
            Authenticator = original.Authenticator
        };

        foreach (var parameter in original.Parameters)
        {
            // Headers are always carried over; a body is carried over only when the follow-up is
            // not a GET, since a GET page request would otherwise send the first page's body.
            if (parameter.Type is ParameterType.HttpHeader or ParameterType.RequestBody && (method != Method.Get || parameter.Type != ParameterType.RequestBody))
            {
                // The same parameter instance is added, so a later update to it on either request
                // reaches both.
                request.AddParameter(parameter);
            }
        }

        return request;
    }
}
