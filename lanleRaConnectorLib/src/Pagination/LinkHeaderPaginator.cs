/*
 * Pages through a REST endpoint by following the link that each response names under the
 * configured rel, handing every page back to the caller as it arrives. Paginate builds on
 * PaginateResponses and yields only the page bodies. An optional page size is written into the
 * first request, and a requested count can stop the loop early.
 */
using lanleRa.ConnectorLib.Rest;
using RestSharp;

namespace lanleRa.ConnectorLib.Pagination;

/// <summary>
/// Follows RFC 5988 Link header pagination. Reads <c>Link: &lt;url&gt;; rel="next"</c>
/// (or the configured rel) from each response and stops when no such link is present,
/// or when a page is empty or repeats the previous one.
/// </summary>
public class LinkHeaderPaginator : IPaginator
{
    private string _rel;
    private readonly int? _pageSize;
    private readonly PagingDestination _pageSizeParam;

    public LinkHeaderPaginator(int? pageSize = null, PagingDestination? pageSizeParam = null, string rel = "next")
    {
        _rel = rel;
        _pageSize = pageSize;
        _pageSizeParam = pageSizeParam ?? PagingDestination.None;
    }

    public async IAsyncEnumerable<RestResponse> PaginateResponses(
        SellarioRestClient client,
        RestRequest request,
        int? count = null,
        [System.Runtime.CompilerServices.EnumeratorCancellation] System.Threading.CancellationToken cancellationToken = default)
    {
        // When both are set, the smaller one wins: a page size of 100 with count 30 gives 30. If
        // only count is set, pageSize stays null and nothing is applied.
        var pageSize = count.HasValue && _pageSize.HasValue ? Math.Min(_pageSize.Value, count.Value) : _pageSize;
        if (pageSize.HasValue)
        {
            PagingApplicator.Apply(_pageSizeParam, request, pageSize.Value);
        }

        RestRequest? nextRequest = request;
        string? previousUrl = null;
        var pagesYielded = 0;

        while (nextRequest != null)
        {
            var response = await client.Query(nextRequest, null, cancellationToken).ConfigureAwait(false);
            // An empty body, or a body identical to the last page's, ends paging before that
            // response is yielded.
            if (string.IsNullOrEmpty(response.Content) || response.Content == previousUrl)
            {
                break;
            }

            previousUrl = response.Content;
            yield return response;
            pagesYielded++;
            // The long cast keeps the product from overflowing. With pageSize 30 and count 70,
            // paging stops after the third page because 90 ≥ 70.
            if (count.HasValue && pageSize.HasValue && (long)pagesYielded * pageSize.Value >= count.Value)
            {
                break;
            }

            var nextLink = PagingExtractor.ExtractString(PagingSource.LinkHeader(_rel), response, null);
            if (string.IsNullOrWhiteSpace(nextLink))
            {
                break;
            }

            // Each later page is a GET built from the original request and the extracted link.
            nextRequest = IPaginator.NextPageRequest(request, IPaginator.StripBaseUrl(client, nextLink), Method.Get);
        }
    }

    public async IAsyncEnumerable<string> Paginate(
        SellarioRestClient client,
        RestRequest request,
        int? count = null,
        [System.Runtime.CompilerServices.EnumeratorCancellation] System.Threading.CancellationToken cancellationToken = default)
    {
        await foreach (var response in PaginateResponses(client, request, count, cancellationToken).ConfigureAwait(false))
        {
            // A null body is yielded as an empty string.
            yield return response.Content ?? "";
        }
    }
}
