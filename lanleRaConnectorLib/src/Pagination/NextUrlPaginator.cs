using System.Text.Json;
using RestSharp;
using lanleRa.ConnectorLib.Rest;

namespace lanleRa.ConnectorLib.Pagination;

/// <summary>
/// Paginator that follows a "next page" URL embedded in the response. Use it for APIs that don't expose a
/// numeric next-page token but instead return a URL for the next page (e.g. DocStar's
/// <c>next_page_uri</c>, GoTo Webinar's <c>links.next.href</c>).
///
/// Each pass extracts the next-page URL from the current response and issues a follow-up request, until
/// either the source path is missing, a <c>hasMore</c> flag evaluates to false, or the dedup check trips
/// (the source returned the same response content twice and would otherwise loop forever).
///
/// Optionally supports a page-size hint. The size is applied to the initial request, capped at the
/// caller-supplied count when one is set.
///
/// Example (DocStar — root next page):
///   var paginator = new NextUrlPaginator(
///       nextUrl: new PagingSource.JsonPath("$.next_page_uri"),
///       hasMore: new PagingSource.JsonPath("$.more_work_available"));
///
/// Example (GoTo Webinar — nested next page, with page-size param applied to the initial request):
///   var paginator = new NextUrlPaginator(
///       nextUrl: new PagingSource.JsonPath("$._links.next.href"),
///       pageSize: 100,
///       pageSizeParam: new PagingDestination.QueryString("max"));
///
/// Optional <paramref name="hasMore"/> lets APIs that split "another page" from "next URL exists" across
/// separate response fields (DocStar's <c>more_work_available</c> is one such case) short-circuit cleanly.
/// </summary>
public class NextUrlPaginator(
    PagingSource nextUrl,
    PagingSource? hasMore = null,
    int? pageSize = null,
    PagingDestination? pageSizeParam = null,
    Method method = Method.Get) : IPaginator
{
    public async IAsyncEnumerable<RestResponse> PaginateResponses(
        SellarioRestClient client,
        RestRequest request,
        int? count = null,
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // Apply the initial-request size hint, capping it at the caller-supplied count when one is set.
        var initialSize = 0;
        if (pageSize.HasValue && pageSizeParam != null)
        {
            // With pageSize 100 and count 30 the initial request asks for 30; with no count it
            // asks for 100.
            initialSize = count.HasValue ? Math.Min(pageSize.Value, count.Value) : pageSize.Value;
            PagingApplicator.Apply(pageSizeParam, request, initialSize);
        }

        var currentRequest = request;
        string? lastUrl = null;
        var fetched = 0;

        while (true)
        {
            var response = await client.Query(currentRequest, cancellationToken: cancellationToken);

            // The previous page's full body is kept in lastUrl, so an identical body stops the
            // loop; an empty or null body also ends it before anything is yielded.
            if (string.IsNullOrEmpty(response.Content) || response.Content == lastUrl) yield break;
            lastUrl = response.Content;
            yield return response;

            using var document = PagingExtractor.TryParse(response.Content);
            var next = PagingExtractor.ExtractString(nextUrl, response, document);

            // Only an explicit false stops here; a missing or unparseable flag falls through to
            // the next-URL check.
            if (hasMore != null && PagingExtractor.ExtractBool(hasMore, response, document) == false) yield break;

            // Cap-check using the size actually sent on the initial request.
            if (count != null && initialSize > 0)
            {
                // Each page is counted as initialSize records, not by what it actually held, so a
                // page shorter than the hint still advances the tally by the full hint. With
                // pageSize 100 and count 250, pages are counted 100, 200, 300 and the third page
                // ends it.
                fetched += initialSize;
                if (fetched >= count.Value) yield break;
            }

            if (string.IsNullOrWhiteSpace(next)) yield break;
            // Each follow-up is built from the original request, not the previous one, with the
            // client's base URL removed from the extracted link.
            currentRequest = IPaginator.NextPageRequest(request, IPaginator.StripBaseUrl(client, next), method);
        }
    }

    public async IAsyncEnumerable<string> Paginate(
        SellarioRestClient client,
        RestRequest request,
        int? count = null,
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // A null body becomes an empty string, though PaginateResponses never yields an empty
        // body.
        await foreach (var response in PaginateResponses(client, request, count, cancellationToken))
            yield return response.Content ?? "";
    }
}
