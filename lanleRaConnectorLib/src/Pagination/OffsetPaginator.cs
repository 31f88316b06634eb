/*
 * Walks an offset-paged REST endpoint, writing the page size and current offset into the same
 * request before each query and yielding each response in turn. PaginateResponses runs the loop
 * and its stop rules: empty or repeated content, an empty document after the first page, a false
 * has-more flag, reaching the reported total, or using up the caller's count. Paginate yields only
 * the bodies.
 */
using System.Runtime.CompilerServices;
using System.Text.Json;
using lanleRa.ConnectorLib.Rest;
using RestSharp;

namespace lanleRa.ConnectorLib.Pagination;

public class OffsetPaginator : IPaginator
{
    private int _initialOffset;

    private readonly PagingDestination _offset;
    private readonly PagingSource? _hasMore;
    private readonly PagingSource? _totalCount;
    private readonly int _pageSize;
    private readonly PagingDestination _pageSizeParam;

    public OffsetPaginator(
        PagingDestination offset,
        int pageSize,
        PagingSource? hasMore = null,
        PagingSource? totalCount = null,
        PagingDestination? pageSizeParam = null,
        int initialOffset = 0)
    {
        _initialOffset = initialOffset;
        _offset = offset;
        _hasMore = hasMore;
        _totalCount = totalCount;
        _pageSize = pageSize;
        _pageSizeParam = pageSizeParam ?? PagingDestination.None;
    }

    public async IAsyncEnumerable<RestResponse> PaginateResponses(
        SellarioRestClient client,
        RestRequest request,
        int? count = null,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        var currentOffset = _initialOffset;
        var requestCount = 0;
        int? expectedCount = null;
        string? lastContent = null;
        while (!count.HasValue || requestCount < count.Value)
        {
            // The count caps items, not requests; with page size 50 and count 120 the pages ask
            // for 50, 50 and 20 items at offsets 0, 50 and 100.
            var effectivePageSize = _pageSize;
            if (count.HasValue)
            {
                var remaining = count.Value - requestCount;
                effectivePageSize = Math.Min(_pageSize, remaining);
            }

            PagingApplicator.Apply(_pageSizeParam, request, effectivePageSize);
            PagingApplicator.Apply(_offset, request, currentOffset);

            var response = await client.Query(request, cancellationToken: cancellationToken);

            // Content identical to the previous page ends the loop, so an endpoint that ignores
            // the offset cannot repeat forever.
            if (string.IsNullOrEmpty(response.Content) || response.Content == lastContent)
            {
                break;
            }
            lastContent = response.Content;

            using var doc = PagingExtractor.TryParse(response.Content);

            // The total is read only from the first response that supplies it.
            if (_totalCount != null && !expectedCount.HasValue)
            {
                expectedCount = PagingExtractor.ExtractInt(_totalCount, response, doc);
            }

            // Empty doc: terminate; yield only on first request
            var emptyDoc = doc != null && PagingExtractor.IsEmptyResponse(doc);
            // An empty document on the first page is still yielded once before the loop ends.
            if (emptyDoc && currentOffset != _initialOffset)
            {
                break;
            }

            yield return response;

            if (emptyDoc)
            {
                break;
            }

            if (_hasMore != null)
            {
                var hm = PagingExtractor.ExtractBool(_hasMore, response, doc);
                // Only an explicit false stops; a null result lets paging continue.
                if (hm == false)
                {
                    break;
                }
            }

            requestCount += effectivePageSize;
            currentOffset += effectivePageSize;

            // With a total of 120 and page size 50, the offset reaches 150 after the third page
            // and the loop stops.
            if (expectedCount.HasValue && currentOffset >= expectedCount.Value)
            {
                break;
            }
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
            yield return response.Content ?? "";
        }
    }
}
