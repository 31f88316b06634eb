using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Query;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace lanleRa.ConnectorLib
{
    public static class RowFilterHelper
    {
        /// <summary>
        /// Filters a single row against the provided restriction predicates.
        /// </summary>
        /// <param name="row">A single data row as a dictionary of column name/value pairs.</param>
        /// <param name="restrictions">Restriction predicates to evaluate against the row.</param>
        /// <returns>true if the row passes all <c>And</c>-conjunctive predicates, or at least one <c>Or</c>-conjunctive predicate; false otherwise.</returns>
        public static bool FilterRow(Dictionary<string, object?> row, List<QueryRestrictionModel>? restrictions)
        {
            // No restrictions means no filtering, so every row is kept.
            if (restrictions == null || restrictions.Count == 0)
            {
                return true;
            }
            // A null, None or First conjunctive counts as And, so restrictions without a conjunctive
            // must all hold.
            var filters = restrictions
                .Where(r => r.Conjunctive is null or RestrictionConjunctive.None or RestrictionConjunctive.And or RestrictionConjunctive.First)
                .ToList();

            var predicateValues = restrictions
                .Where(r => r.Conjunctive == RestrictionConjunctive.Or)
                .ToList();

            var passesFilters = filters.All(f => MatchRestriction(row, f));
            var passesPredicateValues = predicateValues.Any(f => MatchRestriction(row, f));

            // Rows must pass every And restriction, or at least one Or restriction. With no Or
            // restrictions, Any is false, so only the And set decides. With no And restrictions,
            // All is true, so every row passes whatever the Or restrictions say.
            return passesFilters || passesPredicateValues;
        }

        /// <summary>
        /// Returns the key used to look up a field value in a row dictionary, preferring any alias over the original column name.
        /// </summary>
        /// <param name="field">The query field model whose key should be determined.</param>
        /// <returns>The field's alias if set; otherwise the field's name.</returns>
        private static string GetFieldKey(QueryFieldModel field)
        {
            return field.Alias ?? field.Name;
        }

        /// <summary>
        /// Evaluates whether a row satisfies a single query restriction.
        /// </summary>
        /// <param name="row">Column name → value map from a pipeline data row; values are produced by JSON deserialization (e.g. <see cref="JValue"/>, <see cref="string"/>, boxed numerics).</param>
        /// <param name="restriction">The restriction to evaluate against the row value.</param>
        /// <returns><c>true</c> if the row value satisfies the restriction; otherwise <c>false</c>.</returns>
        private static bool MatchRestriction(Dictionary<string, object?> row, QueryRestrictionModel restriction)
        {
            var key = GetFieldKey(restriction.Field);
            // A restriction on a column the row does not have is treated as satisfied, so it never
            // removes the row. This includes IsNull and the negated types.
            if (!row.TryGetValue(key, out var rawValue))
            {
                return true;
            }
            var value = Normalize(rawValue);
            if (restriction.Type == RestrictionType.Between)
            {
                return MatchBetween(value, restriction);
            }

            if (restriction.Type == RestrictionType.NotBetween)
            {
                return MatchNotBetween(value, restriction);
            }
            // A single Value takes precedence. Otherwise the first entry of Values is used, so
            // list-style restrictions still supply a value or field here.
            var restrictionValue = restriction.Value ?? restriction.Values?.FirstOrDefault();
            // When the restriction value refers to another field, the row is compared with itself
            // field to field. The types here without a field-to-field variant resolve to true.
            if (restrictionValue is { Type: RestrictionValueType.Field })
            {
                var valueField2Key = GetFieldKey(restrictionValue.Field);
                // If the compared field is missing from the row, the restriction passes, the same
                // as a missing restricted field.
                if (!row.TryGetValue(valueField2Key, out var rawValueField2))
                {
                    return true;
                }
                var valueField2 = Normalize(rawValueField2);
                return restriction.Type switch
                {
                    RestrictionType.Equals => MatchEqualsField(value, valueField2),
                    RestrictionType.NotEquals => !MatchEqualsField(value, valueField2),
                    RestrictionType.GreaterThan => MatchGreaterThanField(value, valueField2),
                    RestrictionType.LessThan => MatchLessThanField(value, valueField2),
                    RestrictionType.GreaterThanOrEqualTo => MatchGreaterThanOrEqualToField(value, valueField2),
                    RestrictionType.LessThanOrEqualTo => MatchLessThanOrEqualToField(value, valueField2),
                    RestrictionType.Contains => MatchContainsField(value, valueField2),
                    RestrictionType.DoesNotContain => !MatchContainsField(value, valueField2),
                    RestrictionType.StartsWith => MatchStartsWithField(value, valueField2),
                    RestrictionType.DoesNotStartWith => !MatchStartsWithField(value, valueField2),
                    RestrictionType.EndsWith => MatchEndsWithField(value, valueField2),
                    RestrictionType.DoesNotEndWith => !MatchEndsWithField(value, valueField2),
                    _ => true,
                };
            }
            // A null ConstantValue reaches the typed comparisons as null. Nullable lifted
            // comparisons then yield false, so NotEquals against null yields true for any non-null
            // value.
            var constantValue = restrictionValue?.ConstantValue;
            return restriction.Type switch
            {
                RestrictionType.Equals => MatchEquals(value, constantValue),
                RestrictionType.NotEquals => !MatchEquals(value, constantValue),
                RestrictionType.GreaterThan => MatchGreaterThan(value, constantValue),
                RestrictionType.LessThan => MatchLessThan(value, constantValue),
                RestrictionType.GreaterThanOrEqualTo => MatchGreaterThanOrEqualTo(value, constantValue),
                RestrictionType.LessThanOrEqualTo => MatchLessThanOrEqualTo(value, constantValue),
                RestrictionType.Contains => MatchStringPredicate(value, s => s.Contains(constantValue ?? string.Empty, StringComparison.CurrentCultureIgnoreCase)),
                RestrictionType.DoesNotContain => MatchStringPredicate(value, s => !s.Contains(constantValue ?? string.Empty, StringComparison.CurrentCultureIgnoreCase)),
                RestrictionType.StartsWith => MatchStringPredicate(value, s => s.StartsWith(constantValue ?? string.Empty, StringComparison.CurrentCultureIgnoreCase)),
                RestrictionType.DoesNotStartWith => MatchStringPredicate(value, s => !s.StartsWith(constantValue ?? string.Empty, StringComparison.CurrentCultureIgnoreCase)),
                RestrictionType.EndsWith => MatchStringPredicate(value, s => s.EndsWith(constantValue ?? string.Empty, StringComparison.CurrentCultureIgnoreCase)),
                RestrictionType.DoesNotEndWith => MatchStringPredicate(value, s => !s.EndsWith(constantValue ?? string.Empty, StringComparison.CurrentCultureIgnoreCase)),
                RestrictionType.IsNull => value == null,
                RestrictionType.IsNotNull => value != null,
                RestrictionType.In => MatchIn(value, GetConstantValues(restriction)),
                RestrictionType.NotIn => !MatchIn(value, GetConstantValues(restriction)),
                RestrictionType.ContainsOneOf => MatchContainsOneOf(value, restriction),
                RestrictionType.DoesNotContainOneOf => !MatchContainsOneOf(value, restriction),
                RestrictionType.StartsWithOneOf => MatchStartsWithOneOf(value, restriction),
                RestrictionType.DoesNotStartWithOneOf => !MatchStartsWithOneOf(value, restriction),
                RestrictionType.EndsWithOneOf => MatchEndsWithOneOf(value, restriction),
                RestrictionType.DoesNotEndWithOneOf => !MatchEndsWithOneOf(value, restriction),
                _ => true,
            };
        }

        /// <summary>
        /// Gets the constant value strings from the restriction's <c>Values</c> list in order.
        /// </summary>
        /// <param name="restriction">The query restriction to extract constant values from.</param>
        /// <returns>
        /// A list of strings containing each entry's <c>ConstantValue</c> in order;
        /// returns an empty list when <c>restriction.Values</c> is <c>null</c>.
        /// </returns>
        private static List<string> GetConstantValues(QueryRestrictionModel restriction)
        {
            return restriction.Values?.Select(v => v.ConstantValue).ToList() ?? [];
        }

        /// <summary>
        /// Normalizes a value for comparison: unboxes <c>JValue</c> (from JSON deserialization), widens integer types to <see cref="long"/> and converts floating-point values to <see cref="decimal"/> when in range.
        /// </summary>
        /// <param name="value">The value to normalize; may be null or a <c>JValue</c> wrapper.</param>
        /// <returns>The normalized value.</returns>
        private static object? Normalize(object? value)
        {
            // The value must be normalized before any switch, because every comparison matches
            // only long, decimal, string and the other listed types. Anything else, such as ulong
            // or a double outside decimal range, falls to the default and fails every typed
            // comparison.
            return value switch
            {
                JValue jv => Normalize(jv.Value),
                int or short or sbyte or byte or ushort or uint => Convert.ToInt64(value),
                float f => InRangeOfDecimal(f) ? (decimal)f : value,
                double d => InRangeOfDecimal(d) ? (decimal)d : value,
                _ => value
            };
        }

        private static bool InRangeOfDecimal(double value)
        {
            // NaN and infinities have no decimal form and would throw on the cast, so they keep
            // their floating type and then match no typed branch.
            return !double.IsNaN(value) && !double.IsInfinity(value) &&
                   value >= (double)decimal.MinValue && value <= (double)decimal.MaxValue; ;
        }

        /// <summary>
        /// Tests whether a row value satisfies an equality restriction, dispatching to the appropriate type-specific comparison.
        /// </summary>
        /// <param name="value">The row value to test (may be null).</param>
        /// <param name="restrictionValue">The restriction value to compare against; interpreted according to the runtime type of <paramref name="value"/>.</param>
        /// <returns>True when <paramref name="value"/> is equal to <paramref name="restrictionValue"/>; otherwise false.</returns>
        private static bool MatchEquals(object? value, string? restrictionValue) => value switch
        {
            string s => MatchStringEquals(s, restrictionValue),
            long l => l == restrictionValue?.ToLong(),
            decimal d => d == restrictionValue?.ToDecimal(),
            bool b => b == restrictionValue?.ToBool(),
            DateTime dt => dt.Date == restrictionValue?.ToDate(),
            Guid g => g == restrictionValue?.ToGuid(),
            TimeOnly t => t == restrictionValue?.ToTimeOnly(),
            null => restrictionValue == null,
            DateTimeOffset dto => dto.Date == restrictionValue?.ToDate(),
            _ => false,
        };

        /// <summary>
        /// Performs a case-insensitive comparison between a row string value and a query restriction string,
        /// falling back to date-normalized comparison if string equality fails.
        /// </summary>
        /// <param name="s">The row string value.</param>
        /// <param name="restrictionValue">The restriction value to compare against.</param>
        /// <returns>True if the values are string-equal or represent the same calendar date; otherwise false.</returns>
        private static bool MatchStringEquals(string s, string? restrictionValue)
        {
            // Text equality is tried first, ignoring case under invariant rules. Strings that
            // differ as text still match when both parse to the same calendar date.
            if (string.Equals(s ?? string.Empty, restrictionValue, StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }
            var sDate = s.ToDate();
            var restrictionDate = restrictionValue.ToDate();
            // When the row string is not a date, the result is false. When only the restriction
            // fails to parse, comparing with null also gives false.
            return sDate == null ? false : sDate.Value.Date == restrictionDate?.Date;
        }

        /// <summary>
        /// Returns null unless both strings parse as dates. Callers then fall back to text
        /// ordering, so "10" sorts before "9" as text.
        /// </summary>
        private static bool? MatchStringComparison(string s, string? restrictionValue, Func<DateTime, DateTime, bool> compare)
        {
            var sDate = s.ToDate();
            var restrictionDate = restrictionValue.ToDate();
            // Both sides are cut to their date part, so times within the same day compare as
            // equal.
            return sDate == null || restrictionDate == null ? null : compare(sDate.Value.Date, restrictionDate.Value.Date);
        }

        /// <summary>
        /// Determines whether a row value is strictly greater than a query restriction value.
        /// </summary>
        /// <param name="value">The row value to evaluate; supports string, long, decimal, DateTime, DateTimeOffset, Guid, and TimeOnly types.</param>
        /// <param name="restrictionValue">The restriction value string to compare against.</param>
        /// <returns>True when the row value is strictly greater than the parsed restriction value; false otherwise.</returns>
        private static bool MatchGreaterThan(object? value, string? restrictionValue) => value switch
        {
            string s => MatchStringComparison(s, restrictionValue, (d1, d2) => d1 > d2) ?? string.Compare(s ?? string.Empty, restrictionValue, StringComparison.InvariantCultureIgnoreCase) > 0,
            long l => l > restrictionValue?.ToLong(),
            decimal d => d > restrictionValue?.ToDecimal(),
            DateTime dt => dt.Date > restrictionValue?.ToDate(),
            DateTimeOffset dto => dto.Date > restrictionValue?.ToDate(),
            Guid g => g > restrictionValue?.ToGuid(),
            TimeOnly t => t > restrictionValue?.ToTimeOnly(),
            _ => false,
        };

        /// <summary>
        /// Determines whether a row value is strictly less than the given restriction value.
        /// </summary>
        /// <param name="value">The row value to evaluate; supports string, long, decimal, DateTime, DateTimeOffset, Guid, and TimeOnly.</param>
        /// <param name="restrictionValue">The restriction value string to compare against, parsed into the type of <paramref name="value"/>.</param>
        /// <returns>True when <paramref name="value"/> is less than the parsed restriction value; otherwise false.</returns>
        private static bool MatchLessThan(object? value, string? restrictionValue) => value switch
        {
            string s => MatchStringComparison(s, restrictionValue, (d1, d2) => d1 < d2) ?? string.Compare(s ?? string.Empty, restrictionValue, StringComparison.InvariantCultureIgnoreCase) < 0,
            long l => l < restrictionValue?.ToLong(),
            decimal d => d < restrictionValue?.ToDecimal(),
            DateTime dt => dt.Date < restrictionValue?.ToDate(),
            DateTimeOffset dto => dto.Date < restrictionValue?.ToDate(),
            Guid g => g < restrictionValue?.ToGuid(),
            TimeOnly t => t < restrictionValue?.ToTimeOnly(),
            _ => false,
        };

        /// <summary>
        /// Determines whether a row value is greater than or equal to a query restriction value.
        /// </summary>
        /// <param name="value">The row value to evaluate; supports string, long, decimal, DateTime, DateTimeOffset, Guid, TimeSpan, and TimeOnly types.</param>
        /// <param name="restrictionValue">The restriction value string to compare against.</param>
        /// <returns>True when the row value is greater than or equal to the parsed restriction value; false otherwise.</returns>
        private static bool MatchGreaterThanOrEqualTo(object? value, string? restrictionValue) => value switch
        {
            string s => MatchStringComparison(s, restrictionValue, (d1, d2) => d1 >= d2) ?? string.Compare(s ?? string.Empty, restrictionValue, StringComparison.InvariantCultureIgnoreCase) >= 0,
            long l => l >= restrictionValue?.ToLong(),
            decimal d => d >= restrictionValue?.ToDecimal(),
            DateTime dt => dt.Date >= restrictionValue?.ToDate(),
            DateTimeOffset dto => dto.Date >= restrictionValue?.ToDate(),
            Guid g => g >= restrictionValue?.ToGuid(),
            TimeSpan ts => ts >= restrictionValue?.ToTimeSpan(),
            TimeOnly t => t >= restrictionValue?.ToTimeOnly(),
            _ => false,
        };

        /// <summary>
        /// Determines whether a row value is less than or equal to a query restriction value.
        /// </summary>
        /// <param name="value">The row value to evaluate; supports string, long, decimal, DateTime, DateTimeOffset, Guid, and TimeOnly types.</param>
        /// <param name="restrictionValue">The restriction value string to compare against.</param>
        /// <returns>True when the row value is less than or equal to the parsed restriction value; false otherwise.</returns>
        private static bool MatchLessThanOrEqualTo(object? value, string? restrictionValue) => value switch
        {
            string s => MatchStringComparison(s, restrictionValue, (d1, d2) => d1 <= d2) ?? string.Compare(s ?? string.Empty, restrictionValue, StringComparison.InvariantCultureIgnoreCase) <= 0,
            long l => l <= restrictionValue?.ToLong(),
            decimal d => d <= restrictionValue?.ToDecimal(),
            DateTime dt => dt.Date <= restrictionValue?.ToDate(),
            DateTimeOffset dto => dto.Date <= restrictionValue?.ToDate(),
            Guid g => g <= restrictionValue?.ToGuid(),
            TimeOnly t => t <= restrictionValue?.ToTimeOnly(),
            _ => false,
        };

        /// <summary>
        /// Determines whether two row values of compatible types are equal.
        /// </summary>
        /// <param name="value1">The row value of the restricted field.</param>
        /// <param name="value2">The row value of the compared field.</param>
        /// <returns>True when both values are of compatible types and equal, or both are null; otherwise false.</returns>
        private static bool MatchEqualsField(object? value1, object? value2) => (value1, value2) switch
        {
            (string s1, string s2) => string.Equals(s1, s2, StringComparison.InvariantCultureIgnoreCase),
            (long l1, long l2) => l1 == l2,
            (long l1, decimal d2) => l1 == d2,
            (decimal d1, decimal d2) => d1 == d2,
            (decimal d1, long l2) => d1 == l2,
            (bool b1, bool b2) => b1 == b2,
            (DateTime dt1, DateTime dt2) => dt1.Date == dt2.Date,
            (DateTimeOffset dto1, DateTimeOffset dto2) => dto1.Date == dto2.Date,
            (Guid g1, Guid g2) => g1 == g2,
            (TimeOnly t1, TimeOnly t2) => t1 == t2,
            (null, null) => true,
            _ => false,
        };

        /// <summary>
        /// Determines whether one row value is strictly greater than another row value of a compatible type.
        /// </summary>
        /// <param name="value1">The row value of the restricted field.</param>
        /// <param name="value2">The row value of the compared field.</param>
        /// <returns>True when both values are of compatible types and <paramref name="value1"/> is greater; otherwise false.</returns>
        private static bool MatchGreaterThanField(object? value1, object? value2) => (value1, value2) switch
        {
            (string s1, string s2) => string.Compare(s1, s2, StringComparison.InvariantCultureIgnoreCase) > 0,
            (long l1, long l2) => l1 > l2,
            (long l1, decimal d2) => l1 > d2,
            (decimal d1, decimal d2) => d1 > d2,
            (decimal d1, long l2) => d1 > l2,
            (DateTime dt1, DateTime dt2) => dt1.Date > dt2.Date,
            (DateTimeOffset dto1, DateTimeOffset dto2) => dto1.Date > dto2.Date,
            (Guid g1, Guid g2) => g1 > g2,
            (TimeOnly t1, TimeOnly t2) => t1 > t2,
            _ => false,
        };

        /// <summary>
        /// Determines whether one row value is strictly less than another row value of a compatible type.
        /// </summary>
        /// <param name="value1">The row value of the restricted field.</param>
        /// <param name="value2">The row value of the compared field.</param>
        /// <returns>True when both values are of compatible types and <paramref name="value1"/> is less; otherwise false.</returns>
        private static bool MatchLessThanField(object? value1, object? value2) => (value1, value2) switch
        {
            (string s1, string s2) => string.Compare(s1, s2, StringComparison.InvariantCultureIgnoreCase) < 0,
            (long l1, long l2) => l1 < l2,
            (long l1, decimal d2) => l1 < d2,
            (decimal d1, decimal d2) => d1 < d2,
            (decimal d1, long l2) => d1 < l2,
            (DateTime dt1, DateTime dt2) => dt1.Date < dt2.Date,
            (DateTimeOffset dto1, DateTimeOffset dto2) => dto1.Date < dto2.Date,
            (Guid g1, Guid g2) => g1 < g2,
            (TimeOnly t1, TimeOnly t2) => t1 < t2,
            _ => false,
        };

        /// <summary>
        /// Determines whether one row value is greater than or equal to another row value of a compatible type.
        /// </summary>
        /// <param name="value1">The row value of the restricted field.</param>
        /// <param name="value2">The row value of the compared field.</param>
        /// <returns>True when both values are of compatible types and <paramref name="value1"/> is greater or equal; otherwise false.</returns>
        private static bool MatchGreaterThanOrEqualToField(object? value1, object? value2) => (value1, value2) switch
        {
            (string s1, string s2) => string.Compare(s1, s2, StringComparison.InvariantCultureIgnoreCase) >= 0,
            (long l1, long l2) => l1 >= l2,
            (long l1, decimal d2) => l1 >= d2,
            (decimal d1, decimal d2) => d1 >= d2,
            (decimal d1, long l2) => d1 >= l2,
            (DateTime dt1, DateTime dt2) => dt1.Date >= dt2.Date,
            (DateTimeOffset dto1, DateTimeOffset dto2) => dto1.Date >= dto2.Date,
            (Guid g1, Guid g2) => g1 >= g2,
            (TimeSpan ts1, TimeSpan ts2) => ts1 >= ts2,
            (TimeOnly t1, TimeOnly t2) => t1 >= t2,
            _ => false,
        };

        /// <summary>
        /// Determines whether one row value is less than or equal to another row value of a compatible type.
        /// </summary>
        /// <param name="value1">The row value of the restricted field.</param>
        /// <param name="value2">The row value of the compared field.</param>
        /// <returns>True when both values are of compatible types and <paramref name="value1"/> is less or equal; otherwise false.</returns>
        private static bool MatchLessThanOrEqualToField(object? value1, object? value2) => (value1, value2) switch
        {
            (string s1, string s2) => string.Compare(s1, s2, StringComparison.InvariantCultureIgnoreCase) <= 0,
            (long l1, long l2) => l1 <= l2,
            (long l1, decimal d2) => l1 <= d2,
            (decimal d1, decimal d2) => d1 <= d2,
            (decimal d1, long l2) => d1 <= l2,
            (DateTime dt1, DateTime dt2) => dt1.Date <= dt2.Date,
            (DateTimeOffset dto1, DateTimeOffset dto2) => dto1.Date <= dto2.Date,
            (Guid g1, Guid g2) => g1 <= g2,
            (TimeOnly t1, TimeOnly t2) => t1 <= t2,
            _ => false,
        };

        /// <summary>
        /// Applies a string predicate to a row value when it is a string.
        /// </summary>
        /// <param name="value">The value to test.</param>
        /// <param name="predicate">The predicate to apply to the string value.</param>
        /// <returns><see langword="true"/> if the value is a string and satisfies <paramref name="predicate"/>; otherwise <see langword="false"/>.</returns>
        private static bool MatchStringPredicate(object? value, Func<string, bool> predicate)
        {
            // Any non-string row value, including numbers and dates, fails every text predicate.
            return value is string s && predicate(s);
        }

        /// <summary>
        /// Returns <see langword="true"/> when the dynamic row value is a string that contains the dynamic restriction value as a substring; otherwise <see langword="false"/>.
        /// </summary>
        /// <param name="value1">The dynamic row value, expected to be a <see cref="string"/>; returns <see langword="false"/> if not.</param>
        /// <param name="value2">The dynamic restriction value, expected to be a <see cref="string"/>; returns <see langword="false"/> if not.</param>
        /// <returns><see langword="true"/> when both values are <see cref="string"/> and <paramref name="value1"/> contains the substring <paramref name="value2"/>; otherwise <see langword="false"/>.</returns>
        private static bool MatchContainsField(object? value1, object? value2)
        {
            // Contains, StartsWith and EndsWith use current-culture case rules, while equality
            // uses invariant rules. Results for some letters can therefore depend on the host
            // culture.
            return value1 is string s1 && value2 is string s2 && s1.Contains(s2 ?? string.Empty, StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Returns <c>true</c> when the dynamic row value is a string that starts with the dynamic restriction value as a prefix; otherwise <c>false</c>.
        /// </summary>
        /// <param name="value1">The dynamic row value, expected to be a <see cref="string"/>; returns <c>false</c> if not.</param>
        /// <param name="value2">The dynamic restriction value, expected to be a <see cref="string"/>; returns <c>false</c> if not.</param>
        /// <returns><c>true</c> when both arguments are <see cref="string"/> instances and <paramref name="value1"/> starts with <paramref name="value2"/>; otherwise <c>false</c>.</returns>
        private static bool MatchStartsWithField(object? value1, object? value2)
        {
            // Only this field variant trims both sides before comparing. A leading space in either
            // field is ignored here but not in Contains or EndsWith.
            return value1 is string s1 && value2 is string s2 && (s1?.Trim() ?? string.Empty).StartsWith((s2?.Trim() ?? string.Empty), StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Determines whether a row value ends with a restriction value.
        /// </summary>
        /// <param name="value1">The row value; only <c>string</c> values are checked.</param>
        /// <param name="value2">The restriction value to test as a suffix.</param>
        /// <returns><c>true</c> when <paramref name="value1"/> is a string that ends with <paramref name="value2"/>; otherwise <c>false</c>.</returns>
        private static bool MatchEndsWithField(object? value1, object? value2)
        {
            return value1 is string s1 && value2 is string s2 && s1.EndsWith(s2 ?? string.Empty, StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Tests whether a row value matches any of the predefined constant values provided for an IN-type restriction.
        /// </summary>
        /// <param name="value">The row value to test; may be any supported scalar type.</param>
        /// <param name="values">The list of string constants to compare against, converted to the runtime type of <paramref name="value"/>.</param>
        /// <returns>
        /// <c>true</c> if <paramref name="values"/> is non-null and contains at least one element equal to the converted <paramref name="value"/>; otherwise <c>false</c>.
        /// </returns>
        private static bool MatchIn(object? value, List<string>? values)
        {
            // A null row value is never in the list, so NotIn passes for nulls.
            if (value == null)
            {
                return false;
            }
            // Each list entry is parsed into the row value's type. Entries that fail to parse are
            // skipped rather than causing an error.
            var strings = values ?? [];
            return value switch
            {
                string s => strings.Any(v => MatchStringEquals(s, v)),
                long l => strings.Any(v => v.ToLong() == l),
                decimal d => strings.Any(v => v.ToDecimal() == d),
                bool b => strings.Any(v => v.ToBool() == b),
                DateTime dt => strings.Any(v => v.ToDate() == dt.Date),
                DateTimeOffset dto => strings.Any(v => v.ToDate() == dto.Date),
                Guid g => strings.Any(v => v.ToGuid() == g),
                TimeOnly t => strings.Any(v => v.ToTimeOnly() == t),
                _ => false,
            };
        }

        /// <summary>
        /// Tests whether a row value contains one of several restriction constants case-insensitively.
        /// </summary>
        /// <param name="value">The row value to search within; only <see cref="string"/> values are searched, all other types return false.</param>
        /// <param name="restriction">The restriction whose <c>Values</c> supply the set of candidate substrings to look for.</param>
        /// <returns>True if the string value contains at least one of the constant substrings extracted from the restriction; otherwise false.</returns>
        private static bool MatchContainsOneOf(object? value, QueryRestrictionModel restriction)
        {
            if (value is not string s)
            {
                return false;
            }

            // Any null entry becomes an empty string and so matches every string. An empty Values
            // list matches nothing, so the negated type passes.
            List<string> constants = GetConstantValues(restriction);
            return constants.Any(sv => s.Contains(sv ?? string.Empty, StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>
        /// Returns true when a string row value starts with any of the restriction's constant string values.
        /// </summary>
        /// <param name="value">The row value to test; must be a <c>string</c> to produce a positive result.</param>
        /// <param name="restriction">The restriction whose <c>Values</c> supply the prefix candidates.</param>
        /// <returns>
        /// <c>true</c> when <paramref name="value"/> is a string and it starts with any extracted constant; otherwise <c>false</c>.
        /// </returns>
        private static bool MatchStartsWithOneOf(object? value, QueryRestrictionModel restriction)
        {
            if (value is not string s)
            {
                return false;
            }

            var constants = GetConstantValues(restriction);
            return constants.Any(sv => s.StartsWith(sv ?? string.Empty, StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>
        /// Tests whether a string row value ends with any of the restriction's constant string values.
        /// </summary>
        /// <param name="value">The row value to test; only string values are supported.</param>
        /// <param name="restriction">The restriction providing the candidate end-of-string values via its constant value list.</param>
        /// <returns><see langword="true"/> if <paramref name="value"/> is a string and ends with at least one of the restriction's constant values (case-insensitive); otherwise <see langword="false"/>.</returns>
        private static bool MatchEndsWithOneOf(object? value, QueryRestrictionModel restriction)
        {
            if (value is not string s)
            {
                return false;
            }

            var constants = GetConstantValues(restriction);
            return constants.Any(sv => s.EndsWith(sv ?? string.Empty, StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>
        /// Determines whether a value falls within the inclusive range defined by the first two restriction values.
        /// </summary>
        /// <param name="value">The value to test.</param>
        /// <param name="restriction">The restriction containing at least two values that define the inclusive range boundaries.</param>
        /// <returns><c>true</c> if <paramref name="value"/> is greater than or equal to the first restriction value and less than or equal to the second; otherwise <c>false</c>.</returns>
        private static bool MatchBetween(object? value, QueryRestrictionModel restriction)
        {
            var vals = restriction.Values;
            // Between needs at least two Values. With fewer, it fails for every row. Value alone
            // is not used as a bound.
            if (vals == null || vals.Count < 2)
            {
                return false;
            }
            // Both bounds are inclusive and apply in the row value's type. For example, a long 5
            // is between "1" and "5". If a bound fails to parse, the row fails.
            return MatchGreaterThanOrEqualTo(value, vals[0].ConstantValue) && MatchLessThanOrEqualTo(value, vals[1].ConstantValue);
        }

        /// <summary>
        /// Evaluates whether the given value falls outside the range defined by the first two restriction values.
        /// </summary>
        /// <param name="value">The row value to test; may be of any comparable type supported by the range-matching helpers.</param>
        /// <param name="restriction">The restriction whose <c>Values</c> collection defines the lower and upper bounds of the range.</param>
        /// <returns><c>true</c> if <paramref name="value"/> is less than the lower bound or greater than the upper bound, or if the restriction does not contain two values; otherwise <c>false</c>.</returns>
        private static bool MatchNotBetween(object? value, QueryRestrictionModel restriction)
        {
            var vals = restriction.Values;
            if (vals == null || vals.Count < 2)
            {
                // With fewer than two bounds, NotBetween lets every row through, the opposite of
                // Between.
                return true;
            }
            // Both bounds are exclusive. A value equal to either bound is not outside the range.
            // If a bound fails to parse, that side is false.
            return MatchLessThan(value, vals[0].ConstantValue) || MatchGreaterThan(value, vals[1].ConstantValue);
        }

        /// <summary>
        /// Attempts to parse a string value as a decimal.
        /// </summary>
        /// <param name="value">The string value to convert.</param>
        /// <returns>The parsed decimal value, or <c>null</c> when the string cannot be converted.</returns>
        private static decimal? ToDecimal(this string? value)
        {
            // Parsing uses the current culture, so the decimal separator in constants follows the
            // host culture, unlike the date and time parsers, which use invariant culture.
            if (decimal.TryParse(value, out decimal num))
            {
                return num;
            }
            return null;
        }

        /// <summary>
        /// Attempts to parse a string value as an int64; returns null on parse failure.
        /// </summary>
        /// <param name="value">The string value to convert.</param>
        /// <returns>The parsed value, or <c>null</c> when the string cannot be converted.</returns>
        private static long? ToLong(this string? value)
        {
            if (long.TryParse(value, out long num))
            {
                return num;
            }
            return null;
        }

        /// <summary>
        /// Attempts to parse the given string as a date, returning the date component only.
        /// </summary>
        /// <param name="value">The string to parse as a date value.</param>
        /// <returns>The parsed <see cref="DateTime.Date"/> component when the string is a valid date; otherwise <see langword="null"/>.</returns>
        private static DateTime? ToDate(this string? value)
        {
            // NoCurrentDateDefault gives a time-only string the minimum date rather than today, so
            // such strings still count as dates and compare by that date.
            if (DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out DateTime date))
            {
                return date.Date;
            }
            return null;
        }

        /// <summary>
        /// Parses the specified string as a <see cref="Guid"/>.
        /// </summary>
        /// <param name="value">The string value to parse.</param>
        /// <returns>The parsed <see cref="Guid"/> when successful; otherwise <see langword="null"/>.</returns>
        private static Guid? ToGuid(this string? value)
        {
            if (Guid.TryParse(value, out Guid guid))
            {
                return guid;
            }
            return null;
        }

        /// <summary>
        /// Parses the specified string as a <see cref="TimeOnly"/> using the invariant culture.
        /// </summary>
        /// <param name="value">The string value to parse.</param>
        /// <returns>The parsed <see cref="TimeOnly"/> when successful; otherwise <see langword="null"/>.</returns>
        private static TimeOnly? ToTimeOnly(this string? value)
        {
            // Invariant culture fixes the accepted time formats regardless of host settings.
            if (TimeOnly.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out TimeOnly time))
            {
                return time;
            }
            return null;
        }

        /// <summary>
        /// Parses the specified string as a <see cref="TimeSpan"/> using the invariant culture.
        /// </summary>
        /// <param name="value">The string value to parse.</param>
        /// <returns>The parsed <see cref="TimeSpan"/> when successful; otherwise <see langword="null"/>.</returns>
        private static TimeSpan? ToTimeSpan(this string? value)
        {
            if (TimeSpan.TryParse(value, CultureInfo.InvariantCulture, out TimeSpan time))
            {
                return time;
            }
            return null;
        }

        /// <summary>
        /// Attempts to convert a nullable string to a nullable boolean.
        /// </summary>
        /// <param name="value">The string to parse, or <c>null</c>.</param>
        /// <returns><c>true</c> if the value is <c>"true"</c>, <c>"yes"</c>, <c>"1"</c>, <c>"t"</c>, or <c>"y"</c>; <c>false</c> if the value is <c>"false"</c>, <c>"no"</c>, <c>"0"</c>, <c>"f"</c>, or <c>"n"</c>; otherwise <c>null</c>.</returns>
        private static bool? ToBool(this string? value)
        {
            // bool.TryParse accepts "true" and "false" in any case and with surrounding spaces.
            // The short forms below are trimmed and compared in lower case, and anything else
            // yields null, which matches no bool.
            if (bool.TryParse(value, out bool result))
            {
                return result;
            }
            return value?.Trim().ToLowerInvariant() switch
            {
                "yes" or "1" or "t" or "y" => true,
                "no" or "0" or "f" or "n" => false,
                _ => null
            };
        }
    }
}
