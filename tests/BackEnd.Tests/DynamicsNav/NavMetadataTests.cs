/*
 * Checks DynamicsNavSqlConnector's entity metadata for a named entity and for a physical table.
 * Request builds a metadata request with service, credentials, company and the entity id filled
 * in.
 */
using lanleRa.DynamicsNavSql.Shared;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace BackEnd.Tests.DynamicsNav;

public class NavMetadataTests
{
    private readonly DynamicsNavSqlConnector _connector = new();

    private static MetadataRequest Request(MetadataType type, string? entity = null) => new()
    {
        Service = new() { ["Server"] = "127.0.0.1", ["Database"] = "NAV" },
        Credentials = new() { ["Username"] = "sa", ["Password"] = "x" },
        Type = type,
        Entity = entity,
        Company = "CRONUS",
    };

    [Fact]
    public async Task Entity_metadata_of_a_named_entity_and_of_a_physical_table()
    {
        // The exporter's plural Entities reaches the entity branch; "table-…" is the pattern route.
        var customer = Assert.Single(((EntityMetadataResponse)await _connector.Metadata(Request(MetadataType.Entities, "customer"))).Entities);
        // The named entity keeps its id as both Entity and Endpoint, and the display name comes
        // back as "Customers".
        Assert.Equal(("customer", "customer", "Customers"), (customer.Entity, customer.Endpoint, customer.Name));

        var table = Assert.Single(((EntityMetadataResponse)await _connector.Metadata(Request(MetadataType.Entities, "table-CRONUS$Item"))).Entities);
        // For a "table-" id, the name is what follows the prefix.
        Assert.Equal(("table-CRONUS$Item", "CRONUS$Item"), (table.Entity, table.Name));
    }
}
