/*
 * Checks how restrictions, sorts and field lists are written into the OData $filter, $orderby and
 * $select parameters. R and D build restrictions, and Sent reads a parameter back after URL
 * decoding. In the filter tests, Apply returns false when a restriction was left out of the
 * filter.
 */
using System.Web;
using lanleRa.ConnectorLib.Filters;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Query;
using RestSharp;

namespace BackEnd.Tests.ConnectorData;

public class ODataTests
{
    private static readonly QueryFieldModel Name = new() { Name = "Name", Type = FieldType.Text };
    private static readonly QueryFieldModel Qty = new() { Name = "Qty", Type = FieldType.Int };
    private static readonly QueryFieldModel Day = new() { Name = "Day", Type = FieldType.Date };

    /// <summary>
    /// OneOf and Between carry Values. Every other type uses only the first value, or none, as
    /// IsNull does.
    /// </summary>
    private static QueryRestrictionModel R(QueryFieldModel field, RestrictionType type, params string[] values) =>
        type is not (RestrictionType.OneOf or RestrictionType.Between)
            ? new() { Field = field, Type = type, Value = values.Length > 0 ? new(values[0]) : null }
            : new() { Field = field, Type = type, Values = [.. values.Select(v => new QueryRestrictionValueModel(v))] };

    private static QueryRestrictionModel D(RestrictionType type, params int[] days)
    {
        // The time of day is set so that it is visibly dropped once a date is widened to a whole
        // day.
        List<QueryRestrictionValueModel> values = [.. days.Select(d => new QueryRestrictionValueModel { DateConstant = new DateTime(2024, 3, d, 14, 30, 0) })];
        return new() { Field = Day, Type = type, Value = values[0], Values = values };
    }

    /// <summary>The query parameter as the service reads it, after URL decoding.</summary>
    private static string? Sent(RestRequest request, string name) =>
        HttpUtility.ParseQueryString(new RestClient("http://127.0.0.1/").BuildUri(request).Query)[name];

    [Fact]
    public void Restrictions_become_one_filter_with_values_encoded_once()
    {
        var request = new RestRequest("items");
        var restrictions = new List<QueryRestrictionModel>
        {
            R(Name, RestrictionType.StartsWith, "50% & co/it's"), R(Qty, RestrictionType.Between, "1", "9"),
            R(Name, RestrictionType.IsNull), D(RestrictionType.Equal, 5), R(Qty, RestrictionType.Equals, "2"), R(Qty, RestrictionType.Equals, "3"),
        };
        // The last restriction is joined with or, and the terms before it get no brackets.
        restrictions[^1].Conjunctive = RestrictionConjunctive.Or;

        var exact = new ODataFilter(new ODataFilterOptions { EnableOrs = true, DateRangeExpansion = DateRangeExpansionMode.EqualityOnly }).Apply(request, restrictions);

        Assert.True(exact);
        // The apostrophe is doubled inside the quoted string, while % & and / are left to URL
        // encoding. Between becomes a bracketed ge/le pair, and the date Equal becomes a span from
        // day 5 up to, but not including, day 6.
        Assert.Equal("startswith(Name,'50% & co/it''s') and (Qty ge 1 and Qty le 9) and Name eq null and (Day ge 2024-03-05 and Day lt 2024-03-06) and Qty eq 2 or Qty eq 3",
            Sent(request, "$filter"));
    }

    [Fact]
    public void With_ors_off_no_or_is_written()
    {
        var request = new RestRequest("items");
        List<QueryRestrictionModel> restrictions = [R(Qty, RestrictionType.OneOf, "1", "2"), D(RestrictionType.NotEqual, 5),
            D(RestrictionType.NotBetween, 5, 6), D(RestrictionType.OneOf, 5, 6), D(RestrictionType.NotOneOf, 5, 6), R(Qty, RestrictionType.OneOf, "4")];

        // Without EnableOrs, each restriction that would need or is dropped: the two-value Qty
        // OneOf, NotBetween and the date OneOf. NotOneOf becomes a bracketed chain of ne terms
        // joined by and, and a one-value OneOf becomes a single eq.
        var exact = new ODataFilter(new ODataFilterOptions { DateRangeExpansion = DateRangeExpansionMode.WholeDay }).Apply(request, restrictions);

        Assert.False(exact);
        Assert.Equal("Day ne 2024-03-05 and (Day ne 2024-03-05 and Day ne 2024-03-06) and (Qty eq 4)", Sent(request, "$filter"));

        var listed = new RestRequest("items");
        // The template writes the values as one list instead of or terms, so the result is exact
        // even with ors off.
        Assert.True(new ODataFilter(new ODataFilterOptions { OneOfTemplate = "{0} in ({1})" }).Apply(listed, [R(Qty, RestrictionType.OneOf, "1", "2")]));
        Assert.Equal("Qty in (1,2)", Sent(listed, "$filter"));
    }

    [Fact]
    public void Sorts_become_orderby_and_fields_become_select()
    {
        var request = new RestRequest("items");
        var options = new ODataSortOptions { FieldNameOverrides = { ["Qty"] = "quantity" } };
        // The scripted calc field is not written, so Apply returns false. Qty is renamed by the
        // override, and ascending gets no suffix.
        List<QuerySortModel> sorts = [new() { Field = Qty, Direction = SortDirection.Descending }, new() { Field = Name }, new() { Field = new() { Name = "calc", Script = "1+1" } }];

        Assert.False(new ODataSort(options).Apply(request, sorts));
        // Duplicate and blank names are skipped in the select list.
        SelectHelper.Apply(request, [Name, Qty, Name, new QueryFieldModel { Name = " " }], "$select");

        Assert.Equal("quantity desc,Name", Sent(request, "$orderby"));
        Assert.Equal("Name,Qty", Sent(request, "$select"));
    }
}
