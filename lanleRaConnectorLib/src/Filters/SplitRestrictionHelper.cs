using System;
using System.Collections.Generic;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Query;
using Newtonsoft.Json.Linq;

namespace lanleRa.ConnectorLib.Filters;

/// <summary>
/// Converts row data returned by a <c>SplitBy</c> query into equivalent
/// <see cref="QueryRestrictionModel"/> instances, scoped to a specific field and table.
/// </summary>
public static class SplitRestrictionHelper
{
	/// <summary>
	/// Builds one restriction per row from the <paramref name="alias"/> (or
	/// <paramref name="field"/> when no alias is supplied) column.
	/// Empty values, and values shorter than <paramref name="granularity"/> when it is provided,
	/// use <see cref="RestrictionType.IsEqual"/>; all other values use <see cref="RestrictionType.StartsWith"/>.
	/// </summary>
	/// <param name="data">Rows returned by the split query.</param>
	/// <param name="alias">Column alias in <paramref name="data"/>; when <see langword="null"/>, <paramref name="field"/> is used.</param>
	/// <param name="field">Field name on <paramref name="table"/> to restrict.</param>
	/// <param name="table">Table name embedded in each restriction.</param>
	/// <param name="granularity">When set, values shorter than this length use exact equality.</param>
	public static List<QueryRestrictionModel> GetStringRestrictions(
		List<JObject> data,
		string? alias,
		string field,
		string table,
		int? granularity)
	{
		var restrictions = new List<QueryRestrictionModel>();

		foreach (var row in data)
		{
			// The alias names the column in the split result, while field still names the target
			// field in each restriction.
			var token = (object?)row[alias ?? field];
			// A missing column fails the whole call rather than silently producing fewer
			// restrictions than rows.
			if (token == null) throw new ArgumentException($"Split query row is missing field '{alias ?? field}'.", nameof(data));
			var value = token.ToString();
			RestrictionType type;
			// Short prefixes would match too broadly, so values below granularity match exactly;
			// with granularity 3, "ab" uses IsEqual and "abc" uses StartsWith.
			if (string.IsNullOrWhiteSpace(value) || (granularity.HasValue && value.Trim().Length < granularity))
				type = RestrictionType.IsEqual;
			else
				type = RestrictionType.StartsWith;
			
			// The value is trimmed inside GetStringRestriction, so the length check above also
			// uses the trimmed value.
			restrictions.Add(GetStringRestriction(value, field, table, type));
		}

		return restrictions;
	}

	/// <summary>
	/// Builds one year-range restriction per row from a <c>year</c> column in <paramref name="data"/>.
	/// </summary>
	/// <param name="data">Rows returned by the split query; each row must contain a <c>year</c> integer column.</param>
	/// <param name="field">Field name on <paramref name="table"/> to restrict.</param>
	/// <param name="table">Table name embedded in each restriction.</param>
	public static List<QueryRestrictionModel> GetYearRestrictions(List<JObject> data, string field, string table)
	{
		var restrictions = new List<QueryRestrictionModel>();

		foreach (var row in data)
		{
			// Unlike the month and day builders, a missing year throws instead of skipping the
			// row.
			var yearToken = row["year"] ?? throw new ArgumentException("Split query row is missing field 'year'.", nameof(data));
			// The explicit cast throws when the year token is null or cannot convert to an
			// integer.
			var year = (int)yearToken;
			restrictions.Add(GetYearRestriction(year, field, table));
		}

		return restrictions;
	}

	/// <summary>
	/// Builds one month-range restriction per row from <c>year</c> and <c>month</c> columns in <paramref name="data"/>.
	/// </summary>
	/// <param name="data">Rows returned by the split query; each row must contain <c>year</c> and <c>month</c> integer columns.</param>
	/// <param name="field">Field name on <paramref name="table"/> to restrict.</param>
	/// <param name="table">Table name embedded in each restriction.</param>
	public static List<QueryRestrictionModel> GetMonthRestrictions(List<JObject> data, string field, string table)
	{
		var restrictions = new List<QueryRestrictionModel>();

		foreach (var row in data)
		{
			var year = row["year"]?.Value<int?>();
			var month = row["month"]?.Value<int?>();

			// Rows lacking either column are skipped, so the result can have fewer entries than
			// data.
			if (month.HasValue && year.HasValue)
				restrictions.Add(GetMonthRestriction(year.Value, month.Value, field, table));
		}

		return restrictions;
	}

	/// <summary>
	/// Generates one month-range restriction for every month from <paramref name="startDate"/> through <paramref name="endDate"/>.
	/// </summary>
	/// <param name="startDate">The lower bound of the range.</param>
	/// <param name="endDate">The upper bound of the range.</param>
	/// <param name="field">Field name on <paramref name="table"/> to restrict.</param>
	/// <param name="table">Table name embedded in each restriction.</param>
	public static List<QueryRestrictionModel> GetMonthRestrictions(DateTime startDate, DateTime endDate, string field, string? table = null)
	{
		int startYear = startDate.Year,
			startMonth = startDate.Month;

		var restrictions = new List<QueryRestrictionModel>();

		// Compares whole months only, so the days of startDate and endDate are ignored; Jan 31 to
		// Mar 1 gives January, February and March.
		while (startYear < endDate.Year || (startYear == endDate.Year && startMonth <= endDate.Month))
		{
			restrictions.Add(GetMonthRestriction(startYear, startMonth, field, table));

			// December rolls over to January of the next year.
			if (startMonth == 12)
			{
				startYear++;
				startMonth = 1;
			}
			else
			{
				startMonth++;
			}
		}

		return restrictions;
	}
	/// <summary>
	/// Builds one daily restriction per row from a date column in <paramref name="data"/>.
	/// When <paramref name="useRange"/> is <see langword="true"/>, each restriction spans the row's date,
	/// both bounds inclusive.
	/// </summary>
	/// <param name="data">Rows returned by the split query.</param>
	/// <param name="field">Date field name on <paramref name="table"/> to restrict.</param>
	/// <param name="table">Table name embedded in each restriction.</param>
	/// <param name="useRange">
	/// <see langword="true"/> produces a one-day range per row; <see langword="false"/> produces a single date equality.
	/// </param>
	public static List<QueryRestrictionModel> GetDailyRestrictions(
		List<JObject> data,
		string field,
		string table,
		bool useRange = true)
	{
		var restrictions = new List<QueryRestrictionModel>();

		foreach (var row in data)
		{
			// Rows with no value in the field, or a null one, are skipped.
			var date = row[field]?.Value<DateTime?>();
			if (date.HasValue)
				restrictions.Add(GetDailyRestriction(date.Value, field, table, useRange));
		}

		return restrictions;
	}
	
	private static QueryRestrictionModel GetStringRestriction(
		string value, string field, string table, RestrictionType type)
		=> new()
		{
			Field = new()
			{
				Name = field,
				TableName = table
			},
			Type = type,
			Value = new QueryRestrictionValueModel(value.Trim())
		};

	/// <summary>
	/// Creates a daily restriction, optionally as a one-day range.
	/// </summary>
	/// <param name="date">The base date of the restriction.</param>
	/// <param name="field">Field name to filter (e.g., "purchase_date").</param>
	/// <param name="table">Optional table name containing the field.</param>
	/// <param name="useRange">
	/// If <see langword="true"/>, generates a range from the given date to the same date.
	/// If <see langword="false"/>, produces a single-date equality.
	/// </param>
	private static QueryRestrictionModel GetDailyRestriction(DateTime date, string field, string? table = null, bool useRange = true)
	{
		var restriction = new QueryRestrictionModel
		{
			Field = new() { Name = field, TableName = table }
		};

		if (useRange)
		{
			restriction.Type = RestrictionType.IsBetween;
			
			// Both bounds are the same date, as with the month and year ranges, so adjacent days
			// do not overlap; 2024-03-05 gives 2024-03-05 to 2024-03-05.
			restriction.Values =
			[
				new()
				{
					// Only the date part is written, so the time of day in the row value is
					// dropped.
					Type = RestrictionValueType.Constant,
					ConstantValue = date.ToString("yyyy-MM-dd")
				},
				new()
				{
					Type = RestrictionValueType.Constant,
					ConstantValue = date.ToString("yyyy-MM-dd")
				}
			];
		}
		else
		{
			restriction.Type = RestrictionType.IsEqual;
			restriction.Value = new()
			{
				Type = RestrictionValueType.Constant,
				ConstantValue = date.ToString("yyyy-MM-dd")
			};
		}

		return restriction;
	}

	private static QueryRestrictionModel GetYearRestriction(int year, string field, string? table = null)
	{
		var restriction = new QueryRestrictionModel
		{
			Field = new() { Name = field, TableName = table },
			Type = RestrictionType.IsBetween,
			Values = new()
		};

		// Create a range from Jan 1 to Dec 31 of the year
		var rangeStart = new DateTime(year, 1, 1);
		// The upper bound is Dec 31 as a date only, so values later on that day depend on how the
		// target compares dates with times.
		var rangeEnd = new DateTime(year, 12, 31);

		// Add both dates as values for the range
		restriction.Values.Add(new()
		{
			Type = RestrictionValueType.Constant,
			ConstantValue = rangeStart.ToString("yyyy-MM-dd")
		});

		restriction.Values.Add(new()
		{
			Type = RestrictionValueType.Constant,
			ConstantValue = rangeEnd.ToString("yyyy-MM-dd")
		});

		return restriction;
	}

	private static QueryRestrictionModel GetMonthRestriction(int year, int month, string field, string? table = null)
	{
		var restriction = new QueryRestrictionModel
		{
			Field = new() { Name = field, TableName = table },
			Type = RestrictionType.IsBetween,
			Values = new()
		};

		// Create a range from 1st to last day of the month
		var rangeStart = new DateTime(year, month, 1);
		// Going to the first of the next month and back one day gives the real month length, e.g.
		// 2024-02-01 to 2024-02-29.
		var rangeEnd = rangeStart.AddMonths(1).AddDays(-1);

		// Add both dates as values for the range
		restriction.Values.Add(new()
		{
			Type = RestrictionValueType.Constant,
			ConstantValue = rangeStart.ToString("yyyy-MM-dd")
		});

		restriction.Values.Add(new()
		{
			Type = RestrictionValueType.Constant,
			ConstantValue = rangeEnd.ToString("yyyy-MM-dd")
		});

		return restriction;
	}
}
