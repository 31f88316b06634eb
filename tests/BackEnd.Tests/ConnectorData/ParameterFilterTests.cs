/*
 * Checks that mappings from query field names to parameter names turn restrictions into query
 * parameters, JSON body properties, custom field parameters and sort parameters. The same Mappings
 * and Restrictions feed both the query filter and the body filter, so their outputs can be
 * compared directly.
 */
using System.Text.Json.Nodes;
using lanleRa.ConnectorLib.Converters;
using lanleRa.ConnectorLib.Filters;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Query;
using RestSharp;

namespace BackEnd.Tests.ConnectorData;

public class ParameterFilterTests
{
    /// <summary>
    /// A single value goes in Value unless the type is OneOf. Any other count goes in Values.
    /// </summary>
    private static QueryRestrictionModel R(string field, RestrictionType type, params string[] values) =>
        values.Length == 1 && type != RestrictionType.OneOf
            ? new() { Field = new() { Name = field }, Type = type, Value = new(values[0]) }
            : new() { Field = new() { Name = field }, Type = type, Values = [.. values.Select(v => new QueryRestrictionValueModel(v))] };

    /// <summary>
    /// created is mapped twice, once for Since and once for Until, so a Between on it is written as
    /// from and to.
    /// </summary>
    private static List<QueryParameterMapping> Mappings() =>
    [
        new("status", "state"),
        new("created", "from", RestrictionType.Since) { Transform = ValueTransforms.BeginOfDay() },
        new("created", "to", RestrictionType.Until) { Transform = ValueTransforms.EndOfDay() },
        new("tag", "tag", RestrictionType.OneOf) { Repeated = true },
        new("amount", "amount", RestrictionType.Between) { BetweenFormatter = (lo, hi) => $"{lo}..{hi}", OutputConverter = new StringOutputConverter() },
        new("qty", "qty") { OutputConverter = new IntegerOutputConverter() },
    ];

    private static List<QueryRestrictionModel> Restrictions() =>
    [
        R("status", RestrictionType.Equals, "open"), R("created", RestrictionType.Between, "2024-03-01", "2024-03-05"),
        R("tag", RestrictionType.OneOf, "a", "b"), R("amount", RestrictionType.Min, "1"), R("amount", RestrictionType.Max, "9"),
        R("qty", RestrictionType.OneOf, "4"),
    ];

    [Fact]
    public void Restrictions_map_to_query_parameters_and_body_properties()
    {
        var request = new RestRequest("items");
        var filter = new QueryParameterFilter(Mappings());

        Assert.True(filter.HasApplicableFilters(Restrictions()));
        Assert.True(filter.Apply(request, Restrictions()));
        // Min and Max on amount merge into one value, built by the between formatter and listed
        // first. The created dates are widened to the start and end of their days, and the
        // repeated tag writes one parameter per value.
        Assert.Equal(["amount=1..9", "state=open", "from=2024-03-01T00:00:00", "to=2024-03-05T23:59:59", "tag=a", "tag=b", "qty=4"], Loopback.Query(request));

        var body = new JsonObject();
        // The unmapped other field makes Apply return false, yet the mapped restrictions are still
        // written. In the body, tag becomes an array and qty a number.
        Assert.False(new BodyQueryParameterFilter(Mappings()).Apply(body, [.. Restrictions(), R("other", RestrictionType.Equals, "x")]));
        Assert.Equal("""{"amount":"1..9","state":"open","from":"2024-03-01T00:00:00","to":"2024-03-05T23:59:59","tag":["a","b"],"qty":4}""", body.ToJsonString());
    }

    [Fact]
    public void Custom_fields_go_through_the_name_builder()
    {
        var request = new RestRequest("items");
        // The builder names each custom_field.<id> restriction from the id and an operator code,
        // which is eq for EqualsTo.
        var filter = new CustomFieldFilter(Mappings(), (id, op) => $"cf[{id}][{op}]");

        Assert.True(filter.Apply(request, [R("status", RestrictionType.Equals, "open"), R("custom_field.42", RestrictionType.EqualsTo, "x")]));
        // A StartsWith on a custom field is not written, and Apply returns false.
        Assert.False(filter.Apply(new RestRequest("items"), [R("custom_field.42", RestrictionType.StartsWith, "x")]));

        Assert.Equal(["state=open", "cf[42][eq]=x"], Loopback.Query(request));
    }

    [Fact]
    public void Sorts_write_field_and_direction_parameters_including_custom_fields()
    {
        var request = new RestRequest("items");
        var sort = new CustomFieldSort([new SortMapping("name", "sort_name")], "custom", "customFieldId");
        List<QuerySortModel> sorts = [new() { Field = new() { Name = "custom_field.7" }, Direction = SortDirection.Descending }, new() { Field = new() { Name = "name" } }];

        Assert.True(sort.Apply(request, sorts));
        Assert.False(new QueryParameterSort([]).Apply(new RestRequest("items"), sorts));

        // Each sort writes its field and then its direction. A custom field writes the custom
        // orderBy value with its id in between, and an empty mapping list writes nothing.
        Assert.Equal(["orderBy=sort_name", "orderMode=asc", "orderBy=custom", "customFieldId=7", "orderMode=desc"], Loopback.Query(request));
    }
}
