/*
 * Walks a cursor-paged REST endpoint by reusing one request: the page size is set once, then each
 * response is yielded and its body read for the next cursor and an optional has-more flag. The
 * cursor is written back into the same request before the next query. Paging stops on empty or
 * repeated content, a false has-more flag, reaching the requested count, or a blank or unchanged
 * cursor. Paginate only maps these responses to their bodies.
 */
using System.Runtime.CompilerServices;
using System.Text.Json;
using lanleRa.ConnectorLib.Rest;
using RestSharp;

namespace lanleRa.ConnectorLib.Pagination;

public class CursorPaginator : IPaginator
{
    private readonly PagingSource _cursor;
    private readonly PagingDestination _cursorParam;
    private readonly PagingSource? _hasMore;
    private readonly int? _pageSize;
    private readonly PagingDestination _pageSizeParam;

    public CursorPaginator(
        PagingDestination cursorParam,
        PagingSource cursor,
        PagingSource? hasMore = null,
        int? pageSize = null,
        PagingDestination? pageSizeParam = null)
    {
        _cursorParam = cursorParam;
        _cursor = cursor;
        _hasMore = hasMore;
        _pageSize = pageSize;
        _pageSizeParam = pageSizeParam ?? PagingDestination.None;
    }

    public async IAsyncEnumerable<string> Paginate(
        SellarioRestClient client, RestRequest request,
        int? count = null, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        await foreach (var response in PaginateResponses(client, request, count, cancellationToken))
            yield return response.Content ?? "";
    }

    public async IAsyncEnumerable<RestResponse> PaginateResponses(
        SellarioRestClient client, RestRequest request,
        int? count = null, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // The page size is capped by count: pageSize 50 and count 20 give 20. With no page size,
        // limit is null, so no size parameter is sent and count never stops paging.
        var limit = count.HasValue && _pageSize.HasValue
            ? Math.Min(_pageSize.Value, count.Value)
            : _pageSize;

        if (limit.HasValue)
            PagingApplicator.Apply(_pageSizeParam, request, limit.Value);

        string? cursor = null;
        string? lastContent = null;
        var total = 0;

        while (true)
        {
            // The first query goes out without a cursor.
            if (cursor is not null)
                PagingApplicator.Apply(_cursorParam, request, cursor);

            var response = await client.Query(request, cancellationToken: cancellationToken);
            // Identical consecutive bodies mean the server ignored the cursor, so this stops an
            // endless loop.
            if (string.IsNullOrEmpty(response.Content) || response.Content == lastContent)
                break;

            lastContent = response.Content;
            // Yielded before any stop check, so the caller always gets the last page fetched.
            yield return response;

            using var doc = PagingExtractor.TryParse(response.Content);
            var next = PagingExtractor.ExtractString(_cursor, response, doc);

            if (_hasMore is not null && PagingExtractor.ExtractBool(_hasMore, response, doc) == false)
                break;

            if (count.HasValue && limit.HasValue)
            {
                // Counts the requested size, not the items returned: count 120 with limit 50 stops
                // after three pages (50, 100, 150).
                total += limit.Value;
                if (total >= count.Value) break;
            }

            if (string.IsNullOrWhiteSpace(next) || next == cursor) break;
            cursor = next;
        }
    }
}
