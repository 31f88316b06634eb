using System.Runtime.CompilerServices;
using System.Text.Json;
using lanleRa.ConnectorLib.Rest;
using RestSharp;

namespace lanleRa.ConnectorLib.Pagination;

/// <summary>
/// Pages through a numeric page param: apply the page number to the request,
/// fetch it, and move on to `page + 1`. Stops when the next page exceeds the
/// total-pages source; when the source is total records, pages are computed
/// by dividing by the page size. Also stops on a configured `has_more` flag
/// being false, on an empty page, and on an empty or repeated response body.
/// When `count` and a page size are both set, stops once that many records
/// have been requested, and the page size sent is capped at `count`.
/// </summary>
public class PageNumberPaginator(
    PagingDestination pageParam,
    PagingSource? totalPages = null,
    PagingSource? totalRecords = null,
    PagingSource? hasMore = null,
    int? pageSize = null,
    PagingDestination? pageSizeParam = null,
    int initialPage = 1) : IPaginator
{
    private readonly PagingSource? _totalPages = totalPages;
    /// <summary>
    /// Records can only be turned into pages with a page size, so this is rejected when the
    /// paginator is constructed.
    /// </summary>
    private readonly PagingSource? _totalRecords = totalRecords is not null && pageSize is null
        ? throw new ArgumentException("totalRecords needs a pageSize to turn records into pages.", nameof(totalRecords))
        : totalRecords;
    private readonly PagingSource? _hasMore = hasMore;
    private readonly int? _pageSize = pageSize;
    private readonly PagingDestination _pageSizeParam = pageSizeParam ?? PagingDestination.None;

    public async IAsyncEnumerable<RestResponse> PaginateResponses(SellarioRestClient client, RestRequest request, int? count = null, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // The page size sent is capped at count, so count 30 with page size 100 asks for 30
        // records.
        var effectivePageSize = count is { } c && _pageSize is { } ps ? Math.Min(ps, c) : _pageSize;
        if (effectivePageSize is { } size)
        {
            PagingApplicator.Apply(_pageSizeParam, request, size);
        }

        // The record target applies only when both count and a page size are known; otherwise the
        // loop runs until another stop rule fires.
        var targeting = count.HasValue && effectivePageSize.HasValue;
        var page = initialPage;
        var total = 0;
        int? pages = null;
        string? previousContent = null;

        while (!targeting || total < count!.Value)
        {
            PagingApplicator.Apply(pageParam, request, page);
            var response = await client.Query(request, cancellationToken: cancellationToken);

            // An empty body or a body identical to the previous page ends paging, which stops
            // servers that keep returning the last page.
            if (string.IsNullOrEmpty(response.Content) || response.Content == previousContent)
            {
                yield break;
            }
            previousContent = response.Content;

            using var document = PagingExtractor.TryParse(response.Content);

            // The total is read only from the first response that provides it and is never re-read
            // afterwards.
            if (pages is null)
            {
                if (_totalPages is not null)
                {
                    pages = PagingExtractor.ExtractInt(_totalPages, response, document);
                }
                else if (_totalRecords is not null)
                {
                    var records = PagingExtractor.ExtractInt(_totalRecords, response, document);
                    if (records is { } countRecords)
                    {
                        // For example, 95 records at a page size of 20 give ceil(4.75) = 5 pages.
                        pages = (int)Math.Ceiling(countRecords / (double)effectivePageSize!.Value);
                    }
                }
            }

            var emptyBody = document is not null && PagingExtractor.IsEmptyResponse(document);
            // An empty first page is still yielded so the caller sees one response; an empty later
            // page is dropped.
            if (emptyBody && page != initialPage)
            {
                break;
            }
            yield return response;
            if (emptyBody)
            {
                break;
            }

            if (_hasMore is not null && PagingExtractor.ExtractBool(_hasMore, response, document) == false)
            {
                break;
            }

            // The total counts records requested, not records received, so a short page still adds
            // the full page size.
            total += effectivePageSize ?? 0;
            page++;

            // Page numbers are compared against the page total as absolute numbers, so a
            // non-default initial page shifts how many pages are fetched.
            if (pages is not null && page > pages.Value)
            {
                break;
            }
        }
    }

    public async IAsyncEnumerable<string> Paginate(SellarioRestClient client, RestRequest request, int? count = null, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        await foreach (var response in PaginateResponses(client, request, count, cancellationToken))
        {
            // A null body yields an empty string here, although null or empty bodies already end
            // paging upstream.
            yield return response.Content ?? "";
        }
    }
}
