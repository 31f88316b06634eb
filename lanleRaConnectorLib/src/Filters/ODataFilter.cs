/*
 * Turns a list of query restrictions into one OData filter expression and adds it to a RestSharp
 * request as a single query parameter. Apply walks the restrictions in order and asks
 * BuildFilterPart for one text fragment each. It prefixes every fragment after the first with "and
 * " or "or " and joins them, and its boolean result tells the caller whether every restriction was
 * written exactly. BuildFilterPart tries whole-day date expansion first, then the dedicated
 * multi-value builders, then single templates with a relaxation chain as fallback. All builders
 * read the shared options for supported types, OR and NOT availability, name overrides and value
 * formatting hooks, and each returns null when it cannot express a restriction.
 */
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Query;
using RestSharp;
using System.Globalization;

namespace lanleRa.ConnectorLib.Filters
{
    /// <summary>
    /// Filter that applies the CRUD get query restrictions to an OData request.
    /// </summary>
    public class ODataFilter : IRestrictionsFilter
    {
        /// <summary>
        /// Read by every builder; never null after construction, because both constructors end up
        /// supplying an instance.
        /// </summary>
        private readonly ODataFilterOptions _options;

        /// <summary>
        /// Creates a new instance of the OData restrictions filter.
        /// </summary>
        /// <param name="options">The filter options; a default configuration is used when not provided.</param>
        public ODataFilter(ODataFilterOptions options)
        {
            // A null argument falls back to the defaults, so no member needs to check _options
            // itself for null.
            _options = options ?? new ODataFilterOptions();
        }

        /// <summary>
        /// Creates a new instance of the OData restrictions filter with the default options.
        /// </summary>
        public ODataFilter()
            : this(new ODataFilterOptions())
        {
        }

        /// <inheritdoc />
        public bool Apply(RestRequest request, List<QueryRestrictionModel> restrictions)
        {
            // Having nothing to restrict counts as fully applied, and no query parameter is added.
            if (restrictions == null || restrictions.Count is 0)
            {
                return true;
            }

            // When the target cannot take "or", any Or-joined restrictions are handed to
            // OrRestrictions.TryCollapseToOneOf.
            if (!_options.EnableOrs && restrictions.Any(r => r.Conjunctive is RestrictionConjunctive.Or))
            {
                var normalized = OrRestrictions.TryCollapseToOneOf(restrictions);
                if (normalized is null)
                {
                    // The ORs could not be rewritten, so Apply stops before writing anything and
                    // reports that the request is unfiltered.
                    return false;
                }

                // From here on the loop works on the collapsed list, not on the caller's list.
                restrictions = normalized;
            }

            // Each entry in parts already carries its conjunctive prefix. fullyApplied turns false
            // as soon as any restriction is skipped or relaxed, and it never turns back.
            var parts = new List<string>();
            var fullyApplied = true;

            for (var index = 0; index < restrictions.Count; index++)
            {
                var restriction = restrictions[index];
                // A restriction without a field name is skipped instead of failing the whole
                // request.
                if (restriction is null || restriction.Field?.Name is null)
                {
                    fullyApplied = false;
                    continue;
                }

                // Excluded field names are left out of the filter; the false result lets the
                // caller know the server-side filter is looser than requested.
                if (_options.ExcludedFields.Contains(restriction.Field.Name))
                {
                    fullyApplied = false;
                    continue;
                }

                // The first written part's own conjunctive is ignored, because nothing precedes it.
                // Every later part carries its prefix, for example "and " or "or ".
                var conjunctive = parts.Count is 0 ? string.Empty : GetConjunctive(restriction.Conjunctive);
                // Part is null or blank when the restriction cannot be expressed; relaxed is true
                // when a different restriction type was used in place of the requested one.
                var (part, relaxed) = BuildFilterPart(restriction);
                // Because the prefix was taken from parts.Count before this check, a skipped
                // restriction never uses up the first-part slot. If restriction 0 is skipped,
                // restriction 1 is written with no leading "and ".
                if (string.IsNullOrWhiteSpace(part))
                {
                    fullyApplied = false;
                    continue;
                }

                // A relaxed part is still written, but the false result tells the caller the
                // filter is not the exact restriction.
                if (relaxed)
                {
                    fullyApplied = false;
                }

                // No parentheses are added around the joined parts, so OData precedence decides
                // the grouping. For example, "A eq 1", "or B eq 2", "and C eq 3" reads as A or (B
                // and C).
                parts.Add($"{conjunctive}{part}");
            }

            if (parts.Count > 0)
            {
                // Join puts a space between each fragment and the next one's prefix, giving for
                // example "Name eq 'x' and Age gt 3".
                var filter = string.Join(" ", parts).Trim();
                // The parameter name comes from the options, so services can use a name other than
                // the usual "$filter".
                // Values are already escaped by StringEscape, so RestSharp must not encode them again.
                request.AddQueryParameter(_options.FilterParameterName, filter, false);
            }

            // True only if no restriction was null, nameless, excluded, unexpressible or relaxed.
            return fullyApplied;
        }

        /// <summary>
        /// Picks exactly one builder per restriction, and the order matters. For date fields,
        /// whole-day expansion runs first, and if it returns null the switch still gets a chance.
        /// The multi-value types go to dedicated builders that never report relaxation. Everything
        /// the switch does not catch goes through the template path, which may relax.
        /// </summary>
        private (string Filter, bool Relaxed) BuildFilterPart(QueryRestrictionModel restriction)
        {
            // Runs only for date fields, when WholeDay mode is on or the WholeDayField predicate
            // accepts the field.
            if (ShouldExpandWholeDay(restriction))
            {
                var wholeDayFilter = GetWholeDayFilter(restriction);
                // A null here means whole-day expansion cannot handle this type or value, for
                // example a null DateConstant, so the normal builders below still get a chance.
                if (wholeDayFilter != null)
                {
                    return (wholeDayFilter, false);
                }
            }

            switch (restriction.Type)
            {
                case RestrictionType.Between:
                    return (GetBetweenFilter(restriction), false);
                case RestrictionType.NotBetween:
                    return (GetNotBetweenFilter(restriction), false);
                case RestrictionType.OneOf:
                    return (GetOneOfFilter(restriction), false);
                case RestrictionType.NotOneOf:
                    return (GetNotOneOfFilter(restriction), false);
                case RestrictionType.ContainsOneOf:
                    return (GetContainsOneOfFilter(restriction), false);
                case RestrictionType.DoesNotContainOneOf:
                    return (GetDoesNotContainOneOfFilter(restriction), false);
                case RestrictionType.StartsWithOneOf:
                    return (GetStartsWithOneOfFilter(restriction), false);
                case RestrictionType.DoesNotStartWithOneOf:
                    return (GetDoesNotStartWithOneOfFilter(restriction), false);
                case RestrictionType.EndsWithOneOf:
                    return (GetEndsWithOneOfFilter(restriction), false);
                case RestrictionType.DoesNotEndWithOneOf:
                    return (GetDoesNotEndWithOneOfFilter(restriction), false);
                // Only in EqualityOnly mode; in other modes a date Equal falls through to the
                // template path and compares against a single formatted date literal.
                case RestrictionType.Equal when ShouldExpandDateEquality(restriction):
                    return (GetDateEqualityFilter(restriction), false);
            }

            // Reached by single-value comparisons, single string matches, null checks, and any
            // Equal not expanded above.
            return GetSimpleFilterWithRelaxation(restriction);
        }

        /// <summary>
        /// EqualityOnly expands only date equality. WholeDay mode is handled separately by
        /// ShouldExpandWholeDay, which runs earlier.
        /// </summary>
        private bool ShouldExpandDateEquality(QueryRestrictionModel restriction)
        {
            if (_options.DateRangeExpansion is DateRangeExpansionMode.EqualityOnly)
            {
                return restriction.Field?.Type is FieldType.Date;
            }

            return false;
        }

        /// <summary>
        /// Tries the requested type first. It then walks RestrictionTypeHelper.GetRelaxationChain
        /// in order and takes the first type that yields a fragment, flagging that result as
        /// relaxed. It returns (null, false) when nothing works, which Apply counts as a skipped
        /// restriction.
        /// </summary>
        private (string Filter, bool Relaxed) GetSimpleFilterWithRelaxation(QueryRestrictionModel restriction)
        {
            var direct = TryGetSimpleFilter(restriction, restriction.Type);
            if (direct != null)
            {
                return (direct, false);
            }

            foreach (var relaxedType in RestrictionTypeHelper.GetRelaxationChain(restriction.Type))
            {
                var relaxed = TryGetSimpleFilter(restriction, relaxedType);
                if (relaxed != null)
                {
                    return (relaxed, true);
                }
            }

            return (null, false);
        }

        /// <summary>
        /// Returns null at each gate: the type is unsupported, it is a NOT type while NOTs are off,
        /// no template exists, there is no field name, the value is missing, or the template is
        /// empty. A null from any gate sends the caller on down the relaxation chain.
        /// </summary>
        private string TryGetSimpleFilter(QueryRestrictionModel restriction, RestrictionType type)
        {
            if (_options.UnsupportedRestrictionTypes.Contains(type))
            {
                return null;
            }

            if (!_options.EnableNots && NotKeywordTypes.Contains(type))
            {
                return null;
            }

            // An override wins over the built-in v4 or v2 table, and it also counts for a type
            // that the built-in table does not list.
            var overridden = _options.TemplateOverrides.TryGetValue(type, out var template);
            if (!overridden && !(_options.UseODataV4Syntax ? FilterTemplatesV4 : FilterTemplatesV2).TryGetValue(type, out template))
            {
                return null;
            }

            var fieldName = GetFieldName(restriction.Field);
            if (fieldName is null)
            {
                return null;
            }

            // With an overridden template, string-match types get the raw ConstantValue with no
            // quoting or escaping, so the override template must add its own. Built-in string
            // matches go through FormatMatchValue so the like escape applies, and every other type
            // goes through FormatValue.
            var value = overridden && StringMatchTypes.Contains(type)
                ? restriction.Value?.ConstantValue
                : StringMatchTypes.Contains(type)
                    ? FormatMatchValue(restriction.Value, restriction.Field)
                    : FormatValue(restriction.Value, restriction.Field);
            // HasNull and EmptyOrNull templates do not use {1}, so only those two may go on
            // without a value.
            if (value is null && type != RestrictionType.HasNull && type != RestrictionType.EmptyOrNull)
            {
                return null;
            }

            if (string.IsNullOrEmpty(template))
            {
                return null;
            }

            // Example: type GreaterThan, field Age, value 3 with the v4 table gives "Age gt 3";
            // with HasNull on Email it gives "Email eq null".
            return string.Format(template, fieldName, value ?? string.Empty);
        }

        /// <summary>
        /// Between is inclusive at both ends and needs both ge and le to be supported. Only the
        /// first two values are used, so for values 1 and 5 on Age the result is "(Age ge 1 and Age
        /// le 5)".
        /// </summary>
        private string GetBetweenFilter(QueryRestrictionModel restriction)
        {
            if (_options.UnsupportedRestrictionTypes.Contains(RestrictionType.GreaterThanOrEqual) ||
                _options.UnsupportedRestrictionTypes.Contains(RestrictionType.LessThanOrEqual))
            {
                return null;
            }

            if (restriction.Values is not { Count: >= 2 })
            {
                return null;
            }

            var fieldName = GetFieldName(restriction.Field);
            var min = FormatValue(restriction.Values[0], restriction.Field);
            var max = FormatValue(restriction.Values[1], restriction.Field);
            return $"({fieldName} ge {min} and {fieldName} le {max})";
        }

        /// <summary>
        /// NotBetween is the complement of Between and needs "or", so it returns null when ORs are
        /// disabled. For values 1 and 5 on Age the result is "(Age lt 1 or Age gt 5)".
        /// </summary>
        private string GetNotBetweenFilter(QueryRestrictionModel restriction)
        {
            if (!_options.EnableOrs)
            {
                return null;
            }

            if (_options.UnsupportedRestrictionTypes.Contains(RestrictionType.LessThan) ||
                _options.UnsupportedRestrictionTypes.Contains(RestrictionType.GreaterThan))
            {
                return null;
            }

            if (restriction.Values is not { Count: >= 2 })
            {
                return null;
            }

            var fieldName = GetFieldName(restriction.Field);
            var min = FormatValue(restriction.Values[0], restriction.Field);
            var max = FormatValue(restriction.Values[1], restriction.Field);
            return $"({fieldName} lt {min} or {fieldName} gt {max})";
        }

        /// <summary>
        /// A configured OneOfTemplate gets the field name and the comma-joined formatted values,
        /// and it skips the Equal and OR checks below. Otherwise each value becomes an equality
        /// joined by "or". For values 1 and 2 on Id that is "(Id eq 1 or Id eq 2)".
        /// </summary>
        private string GetOneOfFilter(QueryRestrictionModel restriction)
        {
            if (restriction.Values is not { Count: > 0 })
            {
                return null;
            }

            var fieldName = GetFieldName(restriction.Field);
            var values = restriction.Values.ConvertAll(v => FormatValue(v, restriction.Field));

            if (_options.OneOfTemplate != null)
            {
                return string.Format(_options.OneOfTemplate, fieldName, string.Join(",", values));
            }

            // A single value produces no "or", so one-value OneOf still works when ORs are
            // disabled.
            if (_options.UnsupportedRestrictionTypes.Contains(RestrictionType.Equal) || (values.Count > 1 && !_options.EnableOrs))
            {
                return null;
            }

            var equalities = values.Select(v => $"{fieldName} eq {v}");
            return $"({string.Join(" or ", equalities)})";
        }

        /// <summary>
        /// Same shape as OneOf, but the inequalities are joined by "and", so no OR check is needed.
        /// For values 1 and 2 the result is "(Id ne 1 and Id ne 2)"; NotOneOfTemplate takes the
        /// comma-joined values in the same way.
        /// </summary>
        private string GetNotOneOfFilter(QueryRestrictionModel restriction)
        {
            if (restriction.Values is not { Count: > 0 })
            {
                return null;
            }

            var fieldName = GetFieldName(restriction.Field);
            var values = restriction.Values.Select(v => FormatValue(v, restriction.Field)).ToList();

            if (_options.NotOneOfTemplate != null)
            {
                return string.Format(_options.NotOneOfTemplate, fieldName, string.Join(",", values));
            }

            if (_options.UnsupportedRestrictionTypes.Contains(RestrictionType.NotEqual))
            {
                return null;
            }

            var inequalities = values.Select(v => $"{fieldName} ne {v}");
            return $"({string.Join(" and ", inequalities)})";
        }

        /// <summary>
        /// Any value is enough to match, so the parts are joined by "or". The OR check comes before
        /// the value count, so even a one-value list returns null when ORs are disabled.
        /// </summary>
        private string GetContainsOneOfFilter(QueryRestrictionModel restriction)
        {
            if (!_options.EnableOrs)
            {
                return null;
            }

            if (_options.UnsupportedRestrictionTypes.Contains(RestrictionType.Contains))
            {
                return null;
            }

            if (restriction.Values is not { Count: > 0 })
            {
                return null;
            }

            var fieldName = GetFieldName(restriction.Field);
            // The v2 substringof takes its arguments in reverse order, the value first and the
            // field second, which is why the placeholders are swapped.
            var template = _options.UseODataV4Syntax ? "contains({0},{1})" : "substringof({1},{0})";
            var filters = restriction.Values.Select(v => string.Format(template, fieldName, FormatMatchValue(v, restriction.Field))).ToList();
            return $"({string.Join(" or ", filters)})";
        }

        /// <summary>
        /// Every value must be absent, so the negated parts are joined by "and". This builder
        /// depends on NOTs being enabled, not ORs.
        /// </summary>
        private string GetDoesNotContainOneOfFilter(QueryRestrictionModel restriction)
        {
            if (!_options.EnableNots)
            {
                return null;
            }

            if (_options.UnsupportedRestrictionTypes.Contains(RestrictionType.DoesNotContain))
            {
                return null;
            }

            if (restriction.Values is not { Count: > 0 })
            {
                return null;
            }

            var fieldName = GetFieldName(restriction.Field);
            var template = _options.UseODataV4Syntax ? "not contains({0},{1})" : "not substringof({1},{0})";
            var filters = restriction.Values.ConvertAll(v => string.Format(template, fieldName, FormatMatchValue(v, restriction.Field)));
            return $"({string.Join(" and ", filters)})";
        }

        /// <summary>
        /// startswith has the same name in v2 and v4, so no version switch is needed; values go
        /// through FormatMatchValue so the like escape applies.
        /// </summary>
        private string GetStartsWithOneOfFilter(QueryRestrictionModel restriction)
        {
            if (!_options.EnableOrs)
            {
                return null;
            }

            if (_options.UnsupportedRestrictionTypes.Contains(RestrictionType.StartsWith))
            {
                return null;
            }

            if (restriction.Values is not { Count: > 0 })
            {
                return null;
            }

            var fieldName = GetFieldName(restriction.Field);
            var filters = restriction.Values.Select(v => $"startswith({fieldName},{FormatMatchValue(v, restriction.Field)})").ToList();
            return $"({string.Join(" or ", filters)})";
        }

        /// <summary>
        /// Negated prefixes joined by "and"; returns null when NOTs are disabled or
        /// DoesNotStartWith is unsupported.
        /// </summary>
        private string GetDoesNotStartWithOneOfFilter(QueryRestrictionModel restriction)
        {
            if (!_options.EnableNots)
            {
                return null;
            }

            if (_options.UnsupportedRestrictionTypes.Contains(RestrictionType.DoesNotStartWith))
            {
                return null;
            }

            if (restriction.Values is not { Count: > 0 })
            {
                return null;
            }

            var fieldName = GetFieldName(restriction.Field);
            var filters = restriction.Values.Select(v => $"not startswith({fieldName},{FormatMatchValue(v, restriction.Field)})").ToList();
            return $"({string.Join(" and ", filters)})";
        }

        /// <summary>
        /// Suffix matches joined by "or"; the OR check comes first, so even one value needs ORs
        /// enabled.
        /// </summary>
        private string GetEndsWithOneOfFilter(QueryRestrictionModel restriction)
        {
            if (!_options.EnableOrs)
            {
                return null;
            }

            if (_options.UnsupportedRestrictionTypes.Contains(RestrictionType.EndsWith))
            {
                return null;
            }

            if (restriction.Values is not { Count: > 0 })
            {
                return null;
            }

            var fieldName = GetFieldName(restriction.Field);
            var filters = restriction.Values.Select(v => $"endswith({fieldName},{FormatMatchValue(v, restriction.Field)})").ToList();
            return $"({string.Join(" or ", filters)})";
        }

        /// <summary>
        /// Negated suffixes joined by "and"; this builder depends on NOTs being enabled.
        /// </summary>
        private string GetDoesNotEndWithOneOfFilter(QueryRestrictionModel restriction)
        {
            if (!_options.EnableNots)
            {
                return null;
            }

            if (_options.UnsupportedRestrictionTypes.Contains(RestrictionType.DoesNotEndWith))
            {
                return null;
            }

            if (restriction.Values is not { Count: > 0 })
            {
                return null;
            }

            var fieldName = GetFieldName(restriction.Field);
            var filters = restriction.Values.Select(v => $"not endswith({fieldName},{FormatMatchValue(v, restriction.Field)})").ToList();
            return $"({string.Join(" and ", filters)})";
        }

        /// <summary>
        /// Turns date equality into the half-open range [day, next day), so stored values with a
        /// time part still match. It falls back to the plain Equal template when ge or lt is
        /// unsupported or no DateConstant is present. Both bounds use FormatDateValue, the
        /// date-only literal, not the date-time boundary format used by whole-day expansion.
        /// </summary>
        private string GetDateEqualityFilter(QueryRestrictionModel restriction)
        {
            if (_options.UnsupportedRestrictionTypes.Contains(RestrictionType.GreaterThanOrEqual) ||
                _options.UnsupportedRestrictionTypes.Contains(RestrictionType.LessThan))
            {
                return TryGetSimpleFilter(restriction, restriction.Type);
            }

            var date = restriction.Value?.DateConstant;
            if (date is not { } instant)
            {
                return TryGetSimpleFilter(restriction, restriction.Type);
            }

            var fieldName = GetFieldName(restriction.Field);
            // Dropping the time part maps any instant within a day onto the same range.
            var day = instant.Date;
            var lowerBound = FormatDateValue(day);
            var upperBound = FormatDateValue(day.AddDays(1));
            return $"({fieldName} ge {lowerBound} and {fieldName} lt {upperBound})";
        }

        /// <summary>
        /// Applies only to date fields. It applies either to all of them through WholeDay mode or
        /// to single fields through the WholeDayField predicate.
        /// </summary>
        private bool ShouldExpandWholeDay(QueryRestrictionModel restriction)
        {
            if (restriction.Field?.Type is not FieldType.Date)
            {
                return false;
            }

            return _options.DateRangeExpansion is DateRangeExpansionMode.WholeDay
                || _options.WholeDayField?.Invoke(restriction.Field) == true;
        }

        /// <summary>
        /// Maps each comparison onto day boundaries: start is midnight of the day, and end is
        /// midnight of the following day. Types not listed below return null, so BuildFilterPart
        /// falls back to its other builders.
        /// </summary>
        private string GetWholeDayFilter(QueryRestrictionModel restriction)
        {
            var fieldName = GetFieldName(restriction.Field);
            if (fieldName is null)
            {
                return null;
            }

            switch (restriction.Type)
            {
                case RestrictionType.Equal:
                case RestrictionType.NotEqual:
                case RestrictionType.GreaterThan:
                case RestrictionType.LessThan:
                case RestrictionType.GreaterThanOrEqual:
                case RestrictionType.LessThanOrEqual:
                    // Single-value comparisons need a DateConstant; otherwise null lets the normal
                    // path handle them.
                    if (restriction.Value?.DateConstant is not { } singleDate)
                    {
                        return null;
                    }

                    var singleDayStart = FormatDateTimeBoundary(singleDate.Date);
                    var singleDayEnd = FormatDateTimeBoundary(singleDate.Date.AddDays(1));
                    // For a day D: GreaterThan means after the whole day, so "f ge" the start of
                    // D+1. LessThanOrEqual includes all of D, so "f lt" the start of D+1. NotEqual
                    // needs "or", and the discard arm returns null when ORs are disabled.
                    return restriction.Type switch
                    {
                        RestrictionType.Equal => $"({fieldName} ge {singleDayStart} and {fieldName} lt {singleDayEnd})",
                        RestrictionType.NotEqual when _options.EnableOrs => $"({fieldName} lt {singleDayStart} or {fieldName} ge {singleDayEnd})",
                        RestrictionType.GreaterThan => $"{fieldName} ge {singleDayEnd}",
                        RestrictionType.GreaterThanOrEqual => $"{fieldName} ge {singleDayStart}",
                        RestrictionType.LessThan => $"{fieldName} lt {singleDayStart}",
                        RestrictionType.LessThanOrEqual => $"{fieldName} lt {singleDayEnd}",
                        _ => null
                    };
                // The range runs from the start of the first day to the end of the last day, so
                // both days are fully included.
                case RestrictionType.Between:
                case RestrictionType.NotBetween:
                    if (restriction.Values is not { Count: >= 2 })
                    {
                        return null;
                    }

                    // Both bounds must carry date constants; values past the second are ignored.
                    if (restriction.Values[0]?.DateConstant is not { } firstDate
                        || restriction.Values[1]?.DateConstant is not { } lastDate)
                    {
                        return null;
                    }

                    var rangeStart = FormatDateTimeBoundary(firstDate.Date);
                    var rangeEnd = FormatDateTimeBoundary(lastDate.Date.AddDays(1));
                    // NotBetween is the complement of that range and needs "or", so it returns
                    // null when ORs are disabled.
                    return restriction.Type is RestrictionType.Between
                        ? $"({fieldName} ge {rangeStart} and {fieldName} lt {rangeEnd})"
                        : _options.EnableOrs ? $"({fieldName} lt {rangeStart} or {fieldName} ge {rangeEnd})" : null;
                // Every value must carry a date; a single null among them aborts the whole
                // expansion.
                case RestrictionType.OneOf:
                case RestrictionType.NotOneOf:
                    var dates = restriction.Values?.Select(value => value?.DateConstant).ToList();
                    if (dates is null || dates.Count == 0 || dates.Any(date => date is null))
                    {
                        return null;
                    }

                    var exclude = restriction.Type is RestrictionType.NotOneOf;
                    // Without ORs, only a OneOf whose values all fall on one day can be written.
                    // NotOneOf always needs "or" inside each segment, so it is always rejected
                    // here.
                    if (!_options.EnableOrs && (exclude || dates.Select(date => date!.Value.Date).Distinct().Count() > 1))
                    {
                        return null;
                    }
                    // Distinct on the day removes duplicates, so two instants on the same day
                    // produce one segment.
                    var daySegments = dates
                        .Select(date => date!.Value.Date)
                        .Distinct()
                        .Select(day =>
                        {
                            var segmentStart = FormatDateTimeBoundary(day);
                            var segmentEnd = FormatDateTimeBoundary(day.AddDays(1));
                            return exclude
                                ? $"({fieldName} lt {segmentStart} or {fieldName} ge {segmentEnd})"
                                : $"({fieldName} ge {segmentStart} and {fieldName} lt {segmentEnd})";
                        });

                    // Inclusion segments are joined by "or"; exclusion segments are joined by
                    // "and", so the value must miss every day.
                    return $"({string.Join(exclude ? " and " : " or ", daySegments)})";
                // Other restriction types, such as string matches or null checks, get no whole-day
                // form and go on through BuildFilterPart.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Formats an instant against the date time boundary prefix, format and suffix in the filter options.
        /// </summary>
        private string FormatDateTimeBoundary(DateTime instant)
        {
            // A configured DateTimeLiteralFormat replaces the default text, and DatePrefix and
            // DateSuffix wrap it either way.
            var format = _options.DateTimeLiteralFormat ?? DefaultDateTimeLiteralFormat;
            return $"{_options.DatePrefix}{format(instant)}{_options.DateSuffix}";
        }

        private static string DefaultDateTimeLiteralFormat(DateTime instant)
        {
            // The instant's clock value is written as is, with the T and Z added as literal text;
            // for example, midnight gives a value ending in "T00:00:00Z".
            return instant.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Applies FieldNameOverrides so the model name can differ from the server's property name.
        /// A missing field returns null, which the callers treat as unusable.
        /// </summary>
        private string GetFieldName(QueryFieldModel field)
        {
            if (field?.Name is null)
            {
                return null;
            }

            return _options.FieldNameOverrides.TryGetValue(field.Name, out var overriddenName) ? overriddenName : field.Name;
        }

        /// <summary>
        /// Constants are formatted by field type. A Field value yields another field's name, so two
        /// columns can be compared, as in "Start lt End". Any other value type returns null.
        /// </summary>
        private string FormatValue(QueryRestrictionValueModel value, QueryFieldModel field)
        {
            if (value is null || field is null)
            {
                return null;
            }

            return value.Type switch
            {
                RestrictionValueType.Constant => FormatConstantValue(value, field),
                RestrictionValueType.Field => GetFieldName(value.Field),
                _ => null
            };
        }

        /// <summary>
        /// Chooses the literal form by the field's type, not the value's. Unparsable numbers and
        /// GUIDs become the OData null literal instead of the raw text.
        /// </summary>
        private string FormatConstantValue(QueryRestrictionValueModel value, QueryFieldModel field)
        {
            switch (field.Type)
            {
                case FieldType.Enumeration:
                    return FormatEnumValue(value.ConstantValue, field);
                case FieldType.Text:
                case FieldType.Email:
                case FieldType.PhoneNumber:
                case FieldType.Uri:
                case FieldType.HTMLText:
                case FieldType.Color:
                case FieldType.Markup:
                    return FormatStringValue(value.ConstantValue);
                case FieldType.Bool:
                    return FormatBoolean(value.ConstantValue);
                case FieldType.Date:
                    return FormatDateValue(value.DateConstant);
                case FieldType.Identifier:
                    return FormatGuid(value.ConstantValue);
                case FieldType.Int:
                case FieldType.LongInt:
                    // Only a leading sign is allowed, so "1.5" or "1,000" becomes null. A valid
                    // value is written as its original text, so "+7" stays "+7".
                    return long.TryParse(value.ConstantValue, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out _)
                        ? value.ConstantValue
                        : "null";
                case FieldType.Decimal:
                case FieldType.Double:
                    // Decimal points and exponents are allowed but thousands separators are not.
                    // DecimalSuffix is appended to valid values, so "2.5" with suffix X becomes
                    // "2.5X".
                    return double.TryParse(value.ConstantValue, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent, CultureInfo.InvariantCulture, out _)
                        ? $"{value.ConstantValue}{_options.DecimalSuffix}"
                        : "null";
                // Any field type not listed is quoted as text.
                default:
                    return FormatStringValue(value.ConstantValue);
            }
        }

        /// <summary>
        /// The EnumTransform hook can supply the literal; when there is no hook or it returns null,
        /// the value is quoted as a string.
        /// </summary>
        private string FormatEnumValue(string value, QueryFieldModel field)
        {
            return _options.EnumTransform?.Invoke(value, field) ?? FormatStringValue(value);
        }

        /// <summary>
        /// Formats a pattern match value, escaping wildcards of text constants when a like escape is configured.
        /// </summary>
        private string FormatMatchValue(QueryRestrictionValueModel value, QueryFieldModel field)
        {
            // The like escape applies only to constant values on text fields. Field references and
            // non-text types use plain formatting.
            if (_options.LikeEscape is null || value?.Type is not RestrictionValueType.Constant || !IsTextField(field))
            {
                return FormatValue(value, field);
            }

            return FormatStringValue(value.ConstantValue, _options.LikeEscape);
        }

        /// <summary>
        /// Text is defined by exclusion, so any type not listed here, including a null field type,
        /// counts as text.
        /// </summary>
        private static bool IsTextField(QueryFieldModel field)
        {
            return field?.Type is not (FieldType.Date or FieldType.Decimal or FieldType.Int or FieldType.Enumeration
                or FieldType.LongInt or FieldType.Bool or FieldType.Double or FieldType.Identifier);
        }

        /// <summary>
        /// The steps run in a fixed order: StringTransform first, then the like escape, then quote
        /// escaping, then wrapping in single quotes. Quote escaping runs last so characters added
        /// by the earlier steps are escaped too. Without a StringEscape hook, O'Brien becomes
        /// 'O''Brien'.
        /// </summary>
        private string FormatStringValue(string value, Func<string, string> likeEscape = null)
        {
            var transformed = _options.StringTransform?.Invoke(value) ?? value;
            if (likeEscape != null)
            {
                transformed = likeEscape(transformed);
            }

            var escaped = _options.StringEscape != null
                ? _options.StringEscape(transformed)
                : transformed?.Replace("'", "''");
            return $"'{escaped}'";
        }

        /// <summary>
        /// A missing date becomes the OData null literal. Otherwise the date-only text passes
        /// through DateTransform and is wrapped in the same prefix and suffix as the date-time
        /// boundaries.
        /// </summary>
        private string FormatDateValue(DateTime? date)
        {
            if (date is not { } instant)
            {
                return "null";
            }

            var formatted = _options.DateTransform(instant.ToString("yyyy-MM-dd"));
            return $"{_options.DatePrefix}{formatted}{_options.DateSuffix}";
        }

        /// <summary>
        /// A null from BooleanTransform becomes "false".
        /// </summary>
        private string FormatBoolean(string value)
        {
            return _options.BooleanTransform(value) ?? "false";
        }

        /// <summary>
        /// Blank or unparsable input gives the null literal. Guid.ToString writes the lowercase
        /// hyphenated form, quoted only when GuidQuoted is set.
        /// </summary>
        private string FormatGuid(string value)
        {
            if (string.IsNullOrWhiteSpace(value) || !Guid.TryParse(value, out var guid))
            {
                return "null";
            }

            var formatted = guid.ToString();
            return _options.GuidQuoted ? $"'{formatted}'" : formatted;
        }

        /// <summary>
        /// A null or unknown conjunctive defaults to "and ". The trailing space lets Apply put the
        /// fragment directly after it.
        /// </summary>
        private static string GetConjunctive(RestrictionConjunctive? conjunctive)
        {
            return conjunctive switch
            {
                RestrictionConjunctive.And => "and ",
                RestrictionConjunctive.Or => "or ",
                _ => "and "
            };
        }

        /// <summary>
        /// OData v4 filter templates; the `{0}` placeholder is the field name and `{1}` the comparison value.
        /// </summary>
        private static readonly Dictionary<RestrictionType, string> FilterTemplatesV4 = new()
        {
            { RestrictionType.Equal, "{0} eq {1}" },
            { RestrictionType.NotEqual, "{0} ne {1}" },
            { RestrictionType.GreaterThan, "{0} gt {1}" },
            { RestrictionType.LessThan, "{0} lt {1}" },
            { RestrictionType.GreaterThanOrEqual, "{0} ge {1}" },
            { RestrictionType.LessThanOrEqual, "{0} le {1}" },
            { RestrictionType.Contains, "contains({0},{1})" },
            { RestrictionType.StartsWith, "startswith({0},{1})" },
            { RestrictionType.EndsWith, "endswith({0},{1})" },
            { RestrictionType.DoesNotContain, "not contains({0},{1})" },
            { RestrictionType.DoesNotStartWith, "not startswith({0},{1})" },
            { RestrictionType.DoesNotEndWith, "not endswith({0},{1})" },
            { RestrictionType.HasNull, "{0} eq null" },
            { RestrictionType.EmptyOrNull, "{0} ne null" }
        };

        /// <summary>
        /// OData v2 filter templates; the `{0}` placeholder is the field name and `{1}` the comparison value.
        /// </summary>
        private static readonly Dictionary<RestrictionType, string> FilterTemplatesV2 = new()
        {
            { RestrictionType.Equal, "{0} eq {1}" },
            { RestrictionType.NotEqual, "{0} ne {1}" },
            { RestrictionType.GreaterThan, "{0} gt {1}" },
            { RestrictionType.LessThan, "{0} lt {1}" },
            { RestrictionType.GreaterThanOrEqual, "{0} ge {1}" },
            { RestrictionType.LessThanOrEqual, "{0} le {1}" },
            { RestrictionType.Contains, "substringof({1},{0})" },
            { RestrictionType.StartsWith, "startswith({0},{1})" },
            { RestrictionType.EndsWith, "endswith({0},{1})" },
            { RestrictionType.DoesNotContain, "not substringof({1},{0})" },
            { RestrictionType.DoesNotStartWith, "not startswith({0},{1})" },
            { RestrictionType.DoesNotEndWith, "not endswith({0},{1})" },
            { RestrictionType.HasNull, "{0} eq null" },
            { RestrictionType.EmptyOrNull, "{0} ne null" }
        };

        /// <summary>
        /// Restriction types that compare the value with a pattern match function rather than an operator.
        /// </summary>
        private static readonly HashSet<RestrictionType> StringMatchTypes = new()
        {
            RestrictionType.Contains,
            RestrictionType.StartsWith,
            RestrictionType.EndsWith,
            RestrictionType.DoesNotContain,
            RestrictionType.DoesNotStartWith,
            RestrictionType.DoesNotEndWith
        };

        /// <summary>
        /// Restriction types whose filter uses the NOT keyword.
        /// </summary>
        private static readonly HashSet<RestrictionType> NotKeywordTypes = new()
        {
            RestrictionType.DoesNotContain,
            RestrictionType.DoesNotStartWith,
            RestrictionType.DoesNotEndWith
        };
    }
}
