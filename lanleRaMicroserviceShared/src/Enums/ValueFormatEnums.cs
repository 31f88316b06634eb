namespace lanleRa.Microservice.Shared.Enums;

/// <summary>
/// How a date is written as text or a number.
/// </summary>
public enum DateFormat
{
    Iso8601,
    CompactDate,
    YYYY_MM_DD,
    UnixSeconds,
    UnixMilliseconds,
    Custom,

    UnixMillis = UnixMilliseconds,
}

/// <summary>
/// The unit of a time span held as a number, or the layout of one held as text.
/// </summary>
public enum TimeSpanUnit
{
    Seconds,
    Minutes,
    Hours,
    Days,
    MinuteSecond,
    HourMinute,
    HourMinuteSecond,
}
