/*
 * Checks that the Connector base class answers metadata, query and search requests from the entity
 * known as "test-item", whose class TestItemEntity declares two fields and yields five fixed rows.
 * Metadata goes to the entity's own methods, while Query and Search read its rows and then apply
 * the request's restrictions and record limit. Rows come back as compressed JSON, and an unknown
 * entity name raises ConnectorException.
 */
using lanleRa.ConnectorLib;
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Query;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;

namespace BackEnd.Tests.ConnectorLib;

/// <summary>
/// The name in the attribute matches the name used by every request below and returned by
/// GetEntityMetadata.
/// </summary>
[Entity("test-item")]
public class TestItemEntity : ConnectorEntity
{
    public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request) =>
        Task.FromResult(new EntityMetadata("test-item", "Test items"));

    public override Task<List<FieldMetadata>> GetFields(MetadataRequest request) =>
        Task.FromResult(new List<FieldMetadata> { new("Item", "No", "Number", FieldType.Integer), new("Item", "Name", "Name", FieldType.String) });

    /// <summary>
    /// The query is ignored: rows 1 to 5 are always produced, so any filtering or limiting seen in
    /// the tests is done by the connector. Task.Yield makes each row arrive asynchronously.
    /// </summary>
    public override async IAsyncEnumerable<Dictionary<string, object>> GetData(QueryRequest query)
    {
        for (var no = 1; no <= 5; no++)
        {
            await Task.Yield();
            yield return new() { ["No"] = no, ["Name"] = "Item " + no };
        }
    }

    /// <summary>
    /// Search reads the same five rows through GetData with an empty query, leaving the search's
    /// restrictions to the caller.
    /// </summary>
    public override IAsyncEnumerable<Dictionary<string, object>> Search(SearchRequest request) => GetData(new QueryRequest());
}

public class TestConnector(IServiceProvider services) : Connector(services)
{
    /// <summary>
    /// The ApiKey credential is echoed back as the second argument of a valid response.
    /// </summary>
    public override Task<ValidateResponse> Validate(ValidateRequest request) =>
        Task.FromResult(new ValidateResponse(true, request.Credentials["ApiKey"]));
}

public class ConnectorRoutingTests
{
    private readonly TestConnector _connector = new(new ServiceCollection().BuildServiceProvider());

    [Fact]
    public async Task Metadata_lists_entities_and_fields_of_the_entity_classes()
    {
        // The plural spelling used by the exporter reaches the singular Entity branch.
        var entities = (EntityMetadataResponse)await _connector.Metadata(new MetadataRequest { Type = MetadataType.Entities });
        Assert.Contains(entities.Entities, e => e.Entity == "test-item" && e.Name == "Test items");

        // Fields come back in the order GetFields lists them.
        var fields = (FieldMetadataResponse)await _connector.Metadata(new MetadataRequest { Type = MetadataType.Field, Entity = "test-item" });
        Assert.Equal(["No", "Name"], fields.Fields.Select(f => f.Field));
    }

    [Fact]
    public async Task Query_filters_limits_and_compresses_the_entity_rows()
    {
        // Trace: OneOf keeps 1, 3, 4 and 5; NotEqual "item 3" removes row 3 even though its name
        // is "Item 3", so the comparison ignores case; MaxRecords 2 then leaves rows 1 and 4.
        var response = await _connector.Query(new QueryRequest
        {
            Entity = "test-item",
            Query = new QueryModel
            {
                MaxRecords = 2,
                Restrictions =
                [
                    new() { Field = new() { Name = "No" }, Type = RestrictionType.OneOf, Values = [new("1"), new("3"), new("4"), new("5")] },
                    new() { Field = new() { Name = "Name" }, Type = RestrictionType.NotEqual, Value = new("item 3") },
                ]
            }
        });

        Assert.True(response.IsCompressed);
        var rows = JArray.Parse(CompressionHelper.Decompress(response.CompressedData!));
        Assert.Equal([1, 4], rows.Select(r => (int)r["No"]!));
        Assert.Equal("Item 4", (string?)rows[1]["Name"]);

        // An entity name that no class answers to raises ConnectorException.
        await Assert.ThrowsAsync<ConnectorException>(() => _connector.Query(new QueryRequest { Entity = "missing" }));

        var sorted = await _connector.Search(new SearchRequest
        {
            Entity = "test-item",
            Restrictions = [new() { Field = new() { Name = "No" }, Type = RestrictionType.OneOf, Values = [new("2"), new("5")] }],
            Sorting = [new() { Field = new() { Name = "No" }, Direction = SortDirection.Descending }],
        });
        // The rows come back as 2, 5, the entity's own order, so the descending sort in the
        // request does not reorder these Search results.
        Assert.Equal([2, 5], JArray.Parse(CompressionHelper.Decompress(sorted.CompressedData!)).Select(r => (int)r["No"]!));
    }
}
