/*
 * Tests SellarioRestClient against a LoopbackServer. It checks how replies are deserialised by
 * their content type, how error statuses and connection failures become ConnectorException, and
 * how ErrorHandlingOptions and RequestOptions change that outcome. Client builds a client for a
 * server URL, with default error handling unless other options are passed.
 */
using System.Net;
using System.Xml.Serialization;
using lanleRa.ConnectorLib;
using lanleRa.ConnectorLib.Rest;
using RestSharp;

namespace BackEnd.Tests.ConnectorLib;

public class RestClientTests
{
    /// <summary>
    /// The element names match the lowercase XML the server sends for /xml.
    /// </summary>
    [XmlRoot("item")]
    public class Item
    {
        [XmlElement("id")] public int Id { get; set; }
        [XmlElement("name")] public string Name { get; set; } = "";
    }

    private static SellarioRestClient Client(string url, ErrorHandlingOptions? errors = null) => new(new SellarioRestClientOptions
    {
        RestClientOptions = new RestClientOptions(url),
        ErrorHandlingOptions = errors ?? new ErrorHandlingOptions(),
    });

    [Fact]
    public async Task Replies_are_read_by_their_content_type()
    {
        using var server = new LoopbackServer((request, response) =>
        {
            // Replies are application/json unless the path is /xml or /html.
            if (request.Path == "/xml") response.ContentType = "application/xml";
            if (request.Path == "/html") response.ContentType = "text/html";
            return request.Path switch
            {
                "/xml" => "<item><id>2</id><name>Two</name></item>",
                "/html" => "<html>sign in</html>",
                _ => """{"id":1,"name":"One"}""",
            };
        });
        using var client = Client(server.Url);

        // Query and typed QueryData both deserialise, the XML reply by its content type; untyped
        // QueryData returns the raw body.
        Assert.Equal("One", (await client.Query<Item>(new RestRequest("json")))!.Name);
        Assert.Equal(2, (await client.QueryData<Item>(new RestRequest("xml"))).Id);
        Assert.Equal("""{"id":1,"name":"One"}""", await client.QueryData(new RestRequest("raw")));
        // An HTML reply to a JSON query raises a ConnectorException with its own description.
        var html = await Assert.ThrowsAsync<ConnectorException>(() => client.Query<Item>(new RestRequest("html")));
        Assert.Equal("Received HTML instead of JSON", html.ErrorDescription);
    }

    [Fact]
    public async Task Error_statuses_become_connector_exceptions()
    {
        using var server = new LoopbackServer((request, response) =>
        {
            // The path is the status to send, so /404 gives 404.
            response.StatusCode = int.Parse(request.Path[1..]);
            return """{"errors":[{"message":"bad filter"}]}""";
        });
        using var client = Client(server.Url);

        var notFound = await Assert.ThrowsAsync<ConnectorException>(() => client.Query(new RestRequest("404")));
        // By default the message is the status reason, the description is the raw body, and the
        // error is marked for logging.
        Assert.Equal((404, "Not Found", """{"errors":[{"message":"bad filter"}]}""", true),
            (notFound.ErrorNumber, notFound.Message, notFound.ErrorDescription, notFound.ShouldLog));
        // A 401 is still thrown but not marked for logging.
        Assert.False((await Assert.ThrowsAsync<ConnectorException>(() => client.Query(new RestRequest("401")))).ShouldLog);
        // A status listed as acceptable returns the response instead of throwing.
        var accepted = await client.Query(new RestRequest("404"), new RequestOptions { AcceptableStatuses = [HttpStatusCode.NotFound] });
        Assert.Equal(HttpStatusCode.NotFound, accepted.StatusCode);

        // With a JSON path extractor, the message is read from the error body at
        // errors[0].message.
        using var pathClient = Client(server.Url, new ErrorHandlingOptions { JsonPathErrorExtractor = new() { ErrorPath = "errors[0].message" } });
        Assert.Equal("bad filter", (await Assert.ThrowsAsync<ConnectorException>(() => pathClient.Action(new RestRequest("400")))).Message);

        var closed = server.Url;
        server.Dispose();
        using var refused = Client(closed);
        // After the server is disposed nothing listens there, and the failure comes back with
        // ErrorNumber 0 and the HttpRequestException as its inner exception.
        var connection = await Assert.ThrowsAsync<ConnectorException>(() => refused.Query(new RestRequest("x")));
        Assert.Equal(0, connection.ErrorNumber);
        Assert.IsType<HttpRequestException>(connection.InnerException);
    }
}
