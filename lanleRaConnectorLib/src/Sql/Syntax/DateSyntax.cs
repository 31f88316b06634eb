/*
 * Date expression templates for a dialect. Only CurrentDate is required; each other member stays
 * null unless the JSON supplies it.
 */
using Newtonsoft.Json;

namespace lanleRa.ConnectorLib.Sql.Syntax;

public class DateSyntax
{
    [JsonProperty(Required = Required.Always)] public required string CurrentDate { get; set; }
    public string? MakeDate { get; set; }
    /// <summary>
    /// Start and end pairs for year, quarter, month and week, repeated below for the next and last
    /// periods; a dialect may supply any subset.
    /// </summary>
    public string? StartOfYear { get; set; }
    public string? EndOfYear { get; set; }
    public string? StartOfQuarter { get; set; }
    public string? EndOfQuarter { get; set; }
    public string? StartOfMonth { get; set; }
    public string? EndOfMonth { get; set; }
    public string? StartOfWeek { get; set; }
    public string? EndOfWeek { get; set; }
    public string? StartOfNextYear { get; set; }
    public string? EndOfNextYear { get; set; }
    public string? StartOfNextQuarter { get; set; }
    public string? EndOfNextQuarter { get; set; }
    public string? StartOfNextMonth { get; set; }
    public string? EndOfNextMonth { get; set; }
    public string? StartOfNextWeek { get; set; }
    public string? EndOfNextWeek { get; set; }
    public string? StartOfLastYear { get; set; }
    public string? EndOfLastYear { get; set; }
    public string? StartOfLastQuarter { get; set; }
    public string? EndOfLastQuarter { get; set; }
    public string? StartOfLastMonth { get; set; }
    public string? EndOfLastMonth { get; set; }
    public string? StartOfLastWeek { get; set; }
    public string? EndOfLastWeek { get; set; }
    /// <summary>
    /// Add and Remove pairs for days, weeks, months and years, each independently optional.
    /// </summary>
    public string? AddDays { get; set; }
    public string? RemoveDays { get; set; }
    public string? AddWeeks { get; set; }
    public string? RemoveWeeks { get; set; }
    public string? AddMonths { get; set; }
    public string? RemoveMonths { get; set; }
    public string? AddYears { get; set; }
    public string? RemoveYears { get; set; }
    /// <summary>
    /// Day, Month, Year and FromDateTime are optional single templates.
    /// </summary>
    public string? Day { get; set; }
    public string? Month { get; set; }
    public string? Year { get; set; }
    public string? FromDateTime { get; set; }
}
