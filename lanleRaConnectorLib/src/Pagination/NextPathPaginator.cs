using System.Runtime.CompilerServices;
using lanleRa.ConnectorLib.Rest;
using RestSharp;

namespace lanleRa.ConnectorLib.Pagination;

/// <summary>
/// Cursor pagination by extracting the next-page URL from the response body
/// (JSONPath). Pages until the next path resolves to null/empty or
/// <c>hasMore</c> evaluates false.
/// </summary>
public class NextPathPaginator : IPaginator
{
    private PagingDestination? _pageSizeParam;
    private readonly PagingSource _nextPath;
    private readonly PagingSource? _hasMore;
    private readonly int? _pageSize;

    public NextPathPaginator(
        PagingSource nextPath,
        PagingSource? hasMore = null,
        int? pageSize = null,
        PagingDestination? pageSizeParam = null)
    {
        _pageSizeParam = pageSizeParam;
        _nextPath = nextPath;
        _hasMore = hasMore;
        _pageSize = pageSize;
    }

    public async IAsyncEnumerable<RestResponse> PaginateResponses(
        SellarioRestClient client,
        RestRequest request,
        int? count = null,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        if (_pageSize.HasValue && _pageSizeParam is not null)
        {
            // Page size is capped by the requested count, e.g. page size 100 with count 30 asks
            // for 30. Paging also ends once the pages yielded, counted at this size, reach the
            // count.
            var size = count.HasValue ? Math.Min(_pageSize.Value, count.Value) : _pageSize.Value;
            PagingApplicator.Apply(_pageSizeParam, request, size);
        }

        // Without a base URL the origin is empty and the next path is used as given.
        var origin = client.Options.BaseUrl?.GetLeftPart(UriPartial.Authority) ?? "";
        var nextRequest = request;
        string? previousBody = null;
        var pagesYielded = 0;

        while (true)
        {
            var response = await client.Query(nextRequest, cancellationToken: cancellationToken);

            // Empty or unchanged body means stop.
            if (string.IsNullOrEmpty(response.Content) || response.Content == previousBody)
            {
                yield break;
            }
            previousBody = response.Content;
            yield return response;
            pagesYielded++;
            if (count.HasValue && _pageSize.HasValue && (long)pagesYielded * Math.Min(_pageSize.Value, count.Value) >= count.Value)
            {
                yield break;
            }

            // The response is yielded before its next link is read, so a consumer that stops early
            // never triggers the extra request.
            using var doc = PagingExtractor.TryParse(response.Content);
            var next = PagingExtractor.ExtractString(_nextPath, response, doc);

            // `hasMore` overrides when it resolves to false; a value that
            // cannot be resolved from this response keeps paging.
            if (_hasMore is not null)
            {
                var more = PagingExtractor.ExtractBool(_hasMore, response, doc);
                if (more == false)
                {
                    yield break;
                }
            }

            if (string.IsNullOrWhiteSpace(next))
            {
                yield break;
            }

            // The next address is appended to the base URL's scheme, host and port only, so it is
            // expected to be a path; an absolute URL here would produce a malformed address.
            nextRequest = IPaginator.NextPageRequest(request, origin + next, Method.Get);
        }
    }

    public async IAsyncEnumerable<string> Paginate(
        SellarioRestClient client,
        RestRequest request,
        int? count = null,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        await foreach (var response in PaginateResponses(client, request, count, cancellationToken))
        {
            // A null body becomes an empty string, though PaginateResponses already stops on empty
            // bodies.
            yield return response.Content ?? "";
        }
    }
}
