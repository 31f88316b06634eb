/*
 * Optional conversion templates for every ordered pair of seconds, minutes, hours and days, twelve
 * in all. Unlike the other sections, none is marked required.
 */
namespace lanleRa.ConnectorLib.Sql.Syntax;

public class TimeSpanSyntax
{
    public string? FromSecondsToMinutes { get; set; }
    public string? FromSecondsToHours { get; set; }
    public string? FromSecondsToDays { get; set; }
    public string? FromMinutesToSeconds { get; set; }
    public string? FromMinutesToHours { get; set; }
    public string? FromMinutesToDays { get; set; }
    public string? FromHoursToSeconds { get; set; }
    public string? FromHoursToMinutes { get; set; }
    public string? FromHoursToDays { get; set; }
    public string? FromDaysToSeconds { get; set; }
    public string? FromDaysToMinutes { get; set; }
    public string? FromDaysToHours { get; set; }
}
