/*
 * Checks the helpers that build restrictions for splitting a query into parts: one per string
 * value found in rows, per calendar month in a range, per year and per day. Show prints table and
 * field, then the value or the range joined by two dots.
 */
using lanleRa.ConnectorLib.Filters;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Query;
using Newtonsoft.Json.Linq;

namespace BackEnd.Tests.ConnectorData;

public class SplitRestrictionTests
{
    private static string Show(QueryRestrictionModel r) =>
        $"{r.Field!.TableName}.{r.Field.Name} {string.Join("..", (r.Values ?? [r.Value!]).Select(v => v.ConstantValue))}";

    [Fact]
    public void Split_rows_and_ranges_become_restrictions()
    {
        // Values are trimmed. With 3, a value of three or more characters becomes StartsWith and a
        // shorter one Equals.
        var codes = SplitRestrictionHelper.GetStringRestrictions([new() { ["c"] = "AB" }, new() { ["c"] = " ABC " }], "c", "code", "item", 3);
        // A range from the last day of one month to the first day of another yields whole months,
        // including the first and last months.
        var months = SplitRestrictionHelper.GetMonthRestrictions(new DateTime(2024, 1, 31), new DateTime(2024, 3, 1), "posted", "ledger");
        var years = SplitRestrictionHelper.GetYearRestrictions([new() { ["year"] = 2023 }], "posted", "ledger");
        var days = SplitRestrictionHelper.GetDailyRestrictions([new() { ["posted"] = new DateTime(2024, 3, 5) }, new() { ["other"] = 1 }], "posted", "ledger");

        Assert.Equal(["item.code AB", "item.code ABC"], codes.Select(Show));
        Assert.Equal(["ledger.posted 2024-01-01..2024-01-31", "ledger.posted 2024-02-01..2024-02-29", "ledger.posted 2024-03-01..2024-03-31"], months.Select(Show));
        Assert.Equal(["ledger.posted 2023-01-01..2023-12-31", "ledger.posted 2024-03-05..2024-03-05"], years.Concat(days).Select(Show));
        Assert.Equal([RestrictionType.Equals, RestrictionType.StartsWith], codes.Select(r => r.Type));
        Assert.All(months.Concat(years).Concat(days), r => Assert.Equal(RestrictionType.Between, r.Type));
        Assert.Throws<ArgumentException>(() => SplitRestrictionHelper.GetStringRestrictions([new JObject()], null, "code", "item", null));
    }
}
