/*
 * Checks that UTC dates in records are moved into a time zone and then split into separate date
 * and time strings, leaving other values as they are.
 */
using lanleRa.ConnectorLib.Deserialize;
using Newtonsoft.Json.Linq;

namespace BackEnd.Tests.ConnectorData;

public class TimeZoneTests
{
    [Fact]
    public void Utc_dates_in_records_shift_to_a_zone_and_split_into_date_and_time()
    {
        var zone = TimeZoneInfo.CreateCustomTimeZone("Plus2", TimeSpan.FromHours(2), "Plus2", "Plus2");
        var records = new List<JObject> { new() { ["at"] = new DateTime(2024, 3, 5, 23, 30, 0, DateTimeKind.Utc), ["n"] = 1 } };

        // The zone name is unknown, so the given zone is used, two hours ahead, which moves late
        // evening into the next day.
        records.AdjustTimeZone("no such zone".ToTimeZoneInfo(zone));
        records.SplitDatesAndTimes();

        Assert.Equal(new DateTime(2024, 3, 6, 1, 30, 0), (DateTime)records[0]["at"]!);
        Assert.Equal(("2024-03-06", "01:30", 1), ((string?)records[0]["at.date"], (string?)records[0]["at.time"], (int)records[0]["n"]!));
    }
}
