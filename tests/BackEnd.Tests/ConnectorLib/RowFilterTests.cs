/*
 * Tests RowFilterHelper.FilterRow, which decides whether a row dictionary passes a list of
 * restrictions, and the QueryModel helpers that read constant equality and list filters. On builds
 * a restriction from string values and sets Value only when there is exactly one.
 */
using lanleRa.ConnectorLib;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Query;

namespace BackEnd.Tests.ConnectorLib;

public class RowFilterTests
{
    private static QueryRestrictionModel On(string field, RestrictionType type, RestrictionConjunctive? conjunctive, params string[] values) =>
        new() { Field = new() { Name = field }, Type = type, Conjunctive = conjunctive, Value = values.Length == 1 ? new(values[0]) : null, Values = values.Select(v => new QueryRestrictionValueModel(v)).ToList() };

    [Fact]
    public void Rows_pass_every_and_restriction_from_the_first_on_or_any_or_restriction()
    {
        // The NAV connector marks the first restriction of a query First.
        List<QueryRestrictionModel> restrictions =
        [
            On("No", RestrictionType.GreaterThanOrEqual, RestrictionConjunctive.First, "2"),
            On("Name", RestrictionType.NotIn, RestrictionConjunctive.And, "item 4", "Item 6"),
            On("No", RestrictionType.Equals, RestrictionConjunctive.Or, "1"),
        ];
        // Rows are numbered 1 to 6, and each is named "Item n".
        IEnumerable<int> Kept(List<QueryRestrictionModel> list) =>
            Enumerable.Range(1, 6).Where(no => RowFilterHelper.FilterRow(new() { ["No"] = no, ["Name"] = "Item " + no }, list));

        // With the first two restrictions, No >= 2 keeps rows 2 to 6, and NotIn then drops 4
        // ("item 4" matches ignoring case) and 6, leaving 2, 3 and 5.
        Assert.Equal([2, 3, 5], Kept(restrictions[..2]));
        // The Or restriction No = 1 also lets row 1 through.
        Assert.Equal([1, 2, 3, 5], Kept(restrictions));
    }

    [Fact]
    public void Constant_filters_are_read_for_pushing_to_an_api()
    {
        var query = new QueryModel
        {
            Restrictions =
            [
                On("Id", RestrictionType.InList, null, "7"),
                On("Status", RestrictionType.Equals, null, "open"),
                new() { Field = new() { Name = "Owner" }, Type = RestrictionType.Equals, Value = new() { Type = RestrictionValueType.Field, Field = new() { Name = "Creator" } } },
            ]
        };

        // An InList with one value is read as an equality value, and an Equals is read as a
        // one-item list.
        Assert.True(query.TryGetEqualsRestrictionValue("Id", out var id) && id == "7");
        Assert.True(query.TryGetOneOfRestrictionValues("Status", out var statuses) && statuses.SequenceEqual(["open"]));
        // Owner is compared with another field, not with a constant, so no value is read.
        Assert.False(query.TryGetEqualsRestrictionValue("Owner", out _));
        Assert.True(query.Restrictions[1].TryGetEqualsConstantValue(out var status) && status == "open");
    }
}
