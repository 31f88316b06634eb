/*
 * Checks each paginator against a local server that builds its reply from the request it receives.
 * Pages drives a paginator through a client pointed at that server, and server.Sent lists each
 * path with its query and body. Each test asserts both the pages returned and the requests made.
 */
using System.Text.Json.Nodes;
using lanleRa.ConnectorLib.Pagination;
using lanleRa.ConnectorLib.Rest;
using BackEnd.Tests.ConnectorLib;
using RestSharp;

namespace BackEnd.Tests.ConnectorData;

public class PaginationTests
{
    private static async Task<List<string>> Pages(IPaginator paginator, LoopbackServer server, RestRequest request, int? count = null)
    {
        var client = new SellarioRestClient(new SellarioRestClientOptions { RestClientOptions = new RestClientOptions(server.Url) });
        var pages = new List<string>();
        // A guard against a paginator that never stops.
        await foreach (var page in paginator.Paginate(client, request, count))
            if (pages.Count < 5) pages.Add(page); else break;
        return pages;
    }

    [Fact]
    public async Task None_sends_one_request()
    {
        using var server = new LoopbackServer((_, _) => "[1]");
        Assert.Equal(["[1]"], await Pages(new NonePaginator(), server, new RestRequest("items")));
        Assert.Equal(["/items"], server.Sent());
    }

    [Fact]
    public async Task Offset_advances_by_page_size_until_the_total()
    {
        using var server = new LoopbackServer((c, _) => $$"""{"total":5,"items":[{{c.Query["offset"]}}]}""");
        // Five items at two per page give offsets 0, 2 and 4. The next offset, 6, lies past the
        // total, so paging stops after three pages.
        var pages = await Pages(new OffsetPaginator("offset", 2, totalCount: "total", pageSizeParam: "limit"), server, new RestRequest("items"));
        Assert.Equal(3, pages.Count);
        Assert.Equal(["/items?limit=2&offset=0", "/items?limit=2&offset=2", "/items?limit=2&offset=4"], server.Sent());
    }

    [Fact]
    public async Task Page_number_is_written_into_a_json_body()
    {
        using var server = new LoopbackServer((c, _) => $$"""{"pages":2,"items":[{{JsonNode.Parse(c.Body)!["paging"]!["page"]}}]}""");
        var request = new RestRequest("search", Method.Post).AddJsonBody(new { Query = "x" });
        // The page number is written at paging.page inside the existing JSON body, and the query
        // property is kept. Paging stops once the page number reaches the pages total of two.
        var pages = await Pages(new PageNumberPaginator(PagingDestination.JsonBodyInt("paging.page"), totalPages: "pages"), server, request);
        Assert.Equal(["""{"pages":2,"items":[1]}""", """{"pages":2,"items":[2]}"""], pages);
        Assert.Equal(["""/search {"query":"x","paging":{"page":1}}""", """/search {"query":"x","paging":{"page":2}}"""], server.Sent());
    }

    [Fact]
    public async Task Cursor_from_the_body_is_sent_back_until_it_runs_out()
    {
        // The first reply's next value, c2, is sent back as cursor, and a null next ends paging.
        using var server = new LoopbackServer((c, _) => c.Query["cursor"] is null ? """{"next":"c2"}""" : """{"next":null}""");
        Assert.Equal(2, (await Pages(new CursorPaginator("cursor", "next"), server, new RestRequest("items"))).Count);
        Assert.Equal(["/items", "/items?cursor=c2"], server.Sent());
    }

    [Fact]
    public async Task Extracted_cursor_is_the_last_item_id()
    {
        using var server = new LoopbackServer((c, _) => c.Query["after"] is null
            ? """{"data":[{"id":"a"},{"id":"b"}],"has_more":true}""" : """{"data":[{"id":"c"}],"has_more":false}""");
        // The id of the last item in data becomes the after value, and has_more false ends paging.
        // The limit goes out on every page.
        var paginator = new ExtractedCursorPaginator("after", "data", "id", hasMore: "has_more", pageSize: 2, pageSizeParam: "limit");
        Assert.Equal(2, (await Pages(paginator, server, new RestRequest("items"))).Count);
        Assert.Equal(["/items?limit=2", "/items?limit=2&after=b"], server.Sent());

        // A service that ignores the cursor and answers the same page ends paging after that page.
        using var same = new LoopbackServer((_, _) => """{"data":[{"id":"a"}]}""");
        Assert.Single(await Pages(new ExtractedCursorPaginator("after", "data", "id"), same, new RestRequest("items")));
    }

    [Fact]
    public async Task Link_header_next_url_is_followed_even_with_commas()
    {
        // The variable is declared first so the handler can put the server's own URL into the Link
        // header.
        LoopbackServer server = null!;
        server = new LoopbackServer((c, response) =>
        {
            if (c.Query["page"] is null)
                response.AddHeader("Link", $"<{server.Url}items?page=9>; rel=\"last\", <{server.Url}items?ids=1,2&page=2>; rel=\"next\"");
            return $$"""{"page":"{{c.Query["page"]}}"}""";
        });
        // Disposal is set up after the server has been assigned to the variable the lambda
        // captured.
        using var _ = server;
        Assert.Equal(2, (await Pages(new LinkHeaderPaginator(), server, new RestRequest("items"))).Count);
        Assert.Equal("/items?ids=1,2&page=2", Uri.UnescapeDataString(server.Sent()[1]));
    }

    [Fact]
    public async Task Next_path_and_next_url_from_the_body_are_followed()
    {
        using var server = new LoopbackServer((c, _) => c.Query["page"] is null
            ? $$$$"""{"meta":{"next":"/items?page=2"},"links":{"next":{"href":"http://{{{{c.Headers["Host"]}}}}/items?page=2"}}}""" : "{}");
        Assert.Equal(2, (await Pages(new NextPathPaginator("meta.next"), server, new RestRequest("items"))).Count);
        // max=10 is added to the first request only. The followed URL is sent as given.
        Assert.Equal(2, (await Pages(new NextUrlPaginator("links.next.href", pageSize: 10, pageSizeParam: "max"), server, new RestRequest("items"))).Count);
        Assert.Equal(["/items", "/items?page=2", "/items?max=10", "/items?page=2"], server.Sent());
    }
}
