using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace lanleRa.ConnectorLib.Deserialize;

public static class DateTimeHelper
{
    /// <summary>
    /// Converts a time-zone ID string into a <see cref="TimeZoneInfo"/>,
    /// returning <paramref name="defaultTimeZone"/> when the value is null, whitespace,
    /// or does not name a known system time zone.
    /// </summary>
    /// <param name="value">The time-zone ID, e.g. "Asia/Jakarta" or "Europe/Rome".</param>
    /// <param name="defaultTimeZone">Fallback when the value cannot be resolved. Default <c>null</c>.</param>
    [return: System.Diagnostics.CodeAnalysis.NotNullIfNotNull(nameof(defaultTimeZone))]
    public static TimeZoneInfo? ToTimeZoneInfo(
        this string? value,
        TimeZoneInfo? defaultTimeZone = null)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return defaultTimeZone;
        }
        try
        {
            // Any lookup failure, whether the zone is unknown or the id is invalid, falls back to
            // the default and does not throw.
            return TimeZoneInfo.FindSystemTimeZoneById(value);
        }
        catch (Exception)
        {
            return defaultTimeZone;
        }
    }

    extension(List<JObject> records)
    {
        /// <summary>
        /// Convert any utc datetime values inside the result into the given time zone
        /// </summary>
        public void AdjustTimeZone(TimeZoneInfo? to)
        {
            // Treats the stored date values as UTC.
            AdjustTimeZone(records, TimeZoneInfo.Utc, to);
        }

        public void AdjustTimeZone(
            TimeZoneInfo? from, TimeZoneInfo? to)
        {
            // A null zone on either side leaves the records unchanged.
            if (from == null || to == null)
            {
                return; // no source; nothing to do
            }
            if (from.HasSameRules(to))
            {
                return; // same zone; nothing to do
            }
            foreach (JObject record in records)
            {
                // ToList takes a snapshot, so values can be replaced safely while the properties
                // are looped over.
                foreach (JProperty item in record.Properties().ToList()
                                 .Where(property => property.Value.Type == JTokenType.Date))
                {
                    item.Value = AdjustTimeZone(item.Value, from, to);
                }
            }
        }
    }

    extension(JToken value)
    {
        /// <summary>
        /// If the value is a DateTime, convert it to the output time zone,
        /// otherwise return the original value
        /// </summary>
        public JToken AdjustTimeZone(TimeZoneInfo from, TimeZoneInfo to)
        {
            if (value.Type != JTokenType.Date)
            {
                return value;
            }
            if (from.HasSameRules(to))
            {
                return value; // same zone, return original
            }
            // Only UTC-kind values are converted; local and unspecified values are returned
            // untouched.
            DateTime utcTime = (DateTime)value;
            if (utcTime.Kind != DateTimeKind.Utc)
            {
                return value; // not utc, no conversion needed
            }
            return TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(utcTime, DateTimeKind.Unspecified), from, to);
        }
    }

    extension(List<JObject> records)
    {
        public void SplitDatesAndTimes()
        {
            foreach (JObject record in records)
            {
                foreach (JProperty item in record.Properties().ToList()
                    .Where(property => property.Value.Type == JTokenType.Date))
                {
                    // Adds two sibling properties such as "shipped.date" and "shipped.time"; Add
                    // throws if either name already exists on the record. The original value is
                    // kept.
                    record.Add($"{item.Name}.date", ((DateTime)item.Value).ToString("yyyy-MM-dd"));
                    record.Add($"{item.Name}.time", ((DateTime)item.Value).ToString("HH:mm"));
                }
            }
        }
    }
}
