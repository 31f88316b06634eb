/*
 * Walks a cursor-paged JSON API by sending one request again and again, each time setting the
 * cursor parameter to a field read from the last element of the page's data array.
 * PaginateResponses does the work and yields each raw response, while Paginate only maps those
 * responses to their body text. The loop stops on an empty or repeated body, JSON that fails to
 * parse, a more-flag that reads false, an empty or missing array, a missing cursor, or once the
 * item total reaches the requested count.
 */
using lanleRa.ConnectorLib.Rest;
using RestSharp;
using System.Text.Json;

namespace lanleRa.ConnectorLib.Pagination;

/// <summary>
/// Cursor paginator for APIs that have a nested array entry (e.g.
/// { "data": [...], "has_more": bool } for Stripe) and expose the cursor as a
/// field on the last item of that array.
/// </summary>
public class ExtractedCursorPaginator : IPaginator
{
    private readonly PagingDestination _cursorParam;
    private readonly PagingSource _dataArray;
    private readonly string _cursorField;
    private readonly PagingSource? _hasMore;
    private readonly int? _pageSize;
    private readonly PagingDestination? _pageSizeParam;

    public ExtractedCursorPaginator(
        PagingDestination cursorParam,
        PagingSource dataArray,
        string cursorField,
        PagingSource? hasMore = null,
        int? pageSize = null,
        PagingDestination? pageSizeParam = null)
    {
        _cursorParam = cursorParam;
        _dataArray = dataArray;
        _cursorField = cursorField;
        _pageSize = pageSize;
        _hasMore = hasMore;
        _pageSizeParam = pageSizeParam ?? PagingDestination.None;
    }

    public async IAsyncEnumerable<string> Paginate(
        SellarioRestClient client,
        RestRequest request,
        int? count = null,
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        await foreach (var resp in PaginateResponses(client, request, count, cancellationToken))
        {
            yield return resp.Content ?? "";
        }
    }

    public async IAsyncEnumerable<RestResponse> PaginateResponses(
        SellarioRestClient client,
        RestRequest request,
        int? count = null,
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // The page size is applied once before the loop, and the same request object is then
        // reused and changed in place for every page.
        if (_pageSize.HasValue)
        {
            PagingApplicator.Apply(_pageSizeParam!, request, _pageSize.Value);
        }

        string? cursor = null;
        string? previousContent = null;
        int totalFetched = 0;

        while (!cancellationToken.IsCancellationRequested)
        {
            if (!string.IsNullOrEmpty(cursor))
            {
                PagingApplicator.Apply(_cursorParam, request, cursor);
            }

            var resp = await client.Query(request, null, cancellationToken);

            // A body identical to the previous page means the cursor did not advance, so this
            // check prevents an endless loop.
            if (string.IsNullOrEmpty(resp.Content) || resp.Content == previousContent)
            {
                break;
            }

            previousContent = resp.Content;

            // The page is yielded before parsing, so a body that is not valid JSON still reaches
            // the caller and only ends the loop afterwards.
            yield return resp;

            JsonDocument doc;
            try
            {
                doc = JsonDocument.Parse(resp.Content);
            }
            catch
            {
                break;
            }

            using (doc)
            {
                if (_hasMore != null)
                {
                    var hasMore = PagingExtractor.ExtractBool(_hasMore, resp, doc);
                    // Comparing to false lets any other result, including null, fall through to
                    // the array check.
                    if (hasMore == false)
                    {
                        break;
                    }
                }

                var arr = PagingExtractor.ExtractArray(_dataArray, resp, doc);
                if (arr == null || arr.Value.GetArrayLength() == 0)
                {
                    break;
                }

                JsonElement last = default;
                foreach (var item in arr.Value.EnumerateArray())
                {
                    last = item;
                }

                // If the last item is not an object or lacks the cursor field, the cursor becomes
                // null and the check below ends the loop.
                cursor = last.ValueKind == JsonValueKind.Object && last.TryGetProperty(_cursorField, out var f) ? f.ToString() : null;
                totalFetched += arr.Value.GetArrayLength();
            }

            if (string.IsNullOrEmpty(cursor))
            {
                break;
            }

            // Whole pages are counted, so the limit can be passed: with a count of 250 and pages
            // of 100, the loop stops after the third page, having yielded 300 items.
            if (count.HasValue && totalFetched >= count.Value)
            {
                break;
            }
        }
    }
}
