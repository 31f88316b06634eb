/*
 * Checks both halves of include handling. Apply requests only the includes whose prefix appears
 * among the fields, and JoinIncluded copies the included entity's properties into each row through
 * its key.
 */
using lanleRa.ConnectorLib.Filters;
using lanleRa.Microservice.Shared.Query;
using RestSharp;

namespace BackEnd.Tests.ConnectorData;

public class IncludeTests
{
    [Fact]
    public void Included_entities_are_requested_and_joined_into_rows()
    {
        List<QueryFieldModel> fields = [new() { Name = "id" }, new() { Name = "owner.name" }, new() { Name = "owner.email" }];
        var request = new RestRequest("deals");
        IncludeHelper.Apply(request, fields, ("owner", "owner"), ("stage", "stage"));

        List<Dictionary<string, object>> rows = [new() { ["id"] = "d1", ["ownerId"] = "u1" }, new() { ["id"] = "d2", ["ownerId"] = "u9" }];
        // Row d2 points at u9, which the included users map lacks, so its owner fields stay unset.
        IncludeHelper.JoinIncluded(rows, """{"included":{"users":{"u1":{"name":"Ann","email":"a@x"}}}}""", fields, [("owner", "users")]);

        Assert.Equal(["include=owner"], Loopback.Query(request));
        Assert.Equal(["Ann|a@x", "|"], rows.Select(r => $"{r.GetValueOrDefault("owner.name")}|{r.GetValueOrDefault("owner.email")}"));
    }
}
