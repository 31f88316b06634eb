using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Query;
using System;
using System.Collections.Generic;
using System.Linq;

namespace lanleRa.ConnectorLib.Filters
{
	/// <summary>
	/// Sink-agnostic core of the query-parameter/body restriction mapping:
	/// applies declared <see cref="QueryParameterMapping"/>s to service-query
	/// restrictions, writing each into an <see cref="IParameterSink"/>. Packages
	/// the shared behavior so QueryString (RestRequest) and Body (JSON) filters
	/// differ only in their sink + public <c>Apply</c> shape.
	/// </summary>
	public abstract class AbstractQueryParameterFilter
	{
		private readonly List<QueryParameterMapping> _mappings;

		protected AbstractQueryParameterFilter(List<QueryParameterMapping> mappings)
		{
			_mappings = mappings;
		}

		/// <summary>
		/// True if any restriction targets a mapped field. Callers use this to
		/// decline untranslatable (unmapped) restrictions before committing a request.
		/// </summary>
		public bool HasApplicableFilters(List<QueryRestrictionModel> restrictions)
		{
			if (restrictions is null || restrictions.Count == 0)
				return false;

			// Only field names are compared; a restriction whose operator has no mapping still
			// counts as applicable.
			var mappedFields = _mappings.Select(m => m.Field).ToHashSet();
			return restrictions.Any(r => r.Field?.Name is not null && mappedFields.Contains(r.Field.Name));
		}

		/// <summary>
		/// Pairs Min/Max value restrictions on the same field into Between semantics,
		/// then emits each restriction into the sink via the matching mapping.
		/// Returns <c>false</c> if any restriction had no direct mapping (so the
		/// caller can refuse rather than silently drop a filter).
		/// </summary>
		protected bool Apply(IParameterSink sink, List<QueryRestrictionModel> restrictions)
		{
			if (restrictions is null || restrictions.Count == 0)
				return true;

			// An OR group is only supported when it collapses into a single
			// OneOf restriction; anything else is rejected up front.
			var collapsed = OrRestrictions.HasOr(restrictions);
			// The OR check runs first, because the steps below assume AND semantics.
			if (collapsed)
			{
				var withoutOr = OrRestrictions.TryCollapseToOneOf(restrictions);
				if (withoutOr is null)
					return false;
				// After a successful collapse, the list holds a single OneOf entry.
				restrictions = withoutOr;
			}

			var allMapped = true;
			var filtered = new List<QueryRestrictionModel>();

			foreach (var restriction in restrictions)
			{
				// Restrictions with non-constant operands are dropped and reported as not applied,
				// because they cannot become a literal parameter.
				if (OrRestrictions.HasNonConstantValue(restriction))
				{
					allMapped = false;
					continue;
				}

				filtered.Add(restriction);
			}

			// Pair Min/Max restrictions on the same field into Between semantics,
			// using a mapping that declares a BetweenFormatter.
			ApplyBetweenMappings(sink, filtered);

			// Expand Between restrictions into individual Since (>=) and Until (<=) restrictions
			// so they can match separate mappings.
			var expanded = ExpandBetweens(filtered);

			// Each restriction is still attempted after an earlier one fails, so every mappable
			// filter is sent and the result only reports whether any part was inexact.
			foreach (var restriction in expanded)
			{
				if (!TryApply(sink, restriction))
					allMapped = false;
			}

			return allMapped;
		}

		/// <summary>
		/// Before expanding Between restrictions, pairs Min/Max value restrictions
		/// for the same field into a single combined parameter if a mapping declares
		/// a BetweenFormatter for that field.
		/// </summary>
		private void ApplyBetweenMappings(IParameterSink sink, List<QueryRestrictionModel> restrictions)
		{
			var betweenMappings = _mappings
				.Where(m => m.Type == RestrictionType.Between && m.BetweenFormatter is not null)
				.ToList();

			foreach (var mapping in betweenMappings)
			{
				var fieldName = mapping.Field;
				var consumedRestrictions = new List<QueryRestrictionModel>();
				string? minValue = null;
				string? maxValue = null;

				// Gather Between restrictions for this field
				var betweenRestriction = restrictions
					.FirstOrDefault(r => r.Field?.Name == fieldName && r.Type == RestrictionType.Between);

				// Only the first Between on the field is used; a Between with fewer than two
				// values falls through to Min/Max pairing.
				if (betweenRestriction is not null && betweenRestriction.Values?.Count >= 2)
				{
					minValue = betweenRestriction.Values[0]?.ConstantValue;
					maxValue = betweenRestriction.Values[1]?.ConstantValue;
					consumedRestrictions.Add(betweenRestriction);
				}
				else
				{
					// Look for Min + Max restrictions on the same field that have no
					// mapping of their own, so the BetweenFormatter can combine them.
					var minMapping = _mappings.FirstOrDefault(m => m.Field == fieldName
						&& (m.Type == RestrictionType.Min || m.Type == RestrictionType.Since));
					var maxMapping = _mappings.FirstOrDefault(m => m.Field == fieldName
						&& (m.Type == RestrictionType.Max || m.Type == RestrictionType.Until));

					// A Min or Since restriction that has its own mapping is left for TryApply, so
					// it is not sent twice.
					if (minMapping is null)
					{
						var minRestriction = restrictions
							.FirstOrDefault(r => r.Field?.Name == fieldName
								&& (r.Type == RestrictionType.Min || r.Type == RestrictionType.Since));
						if (minRestriction is not null)
						{
							minValue = minRestriction.Value?.ConstantValue;
							consumedRestrictions.Add(minRestriction);
						}
					}

					if (maxMapping is null)
					{
						var maxRestriction = restrictions
							.FirstOrDefault(r => r.Field?.Name == fieldName
								&& (r.Type == RestrictionType.Max || r.Type == RestrictionType.Until));
						if (maxRestriction is not null)
						{
							maxValue = maxRestriction.Value?.ConstantValue;
							consumedRestrictions.Add(maxRestriction);
						}
					}
				}

				// A half-open range consumes one side and passes null to the transform and
				// formatter for the other side.
				if (consumedRestrictions.Count > 0)
				{
					var transform = mapping.Transform ?? ValueTransforms.Passthrough;
					var formatted = mapping.BetweenFormatter!(transform(minValue!), transform(maxValue!));
					sink.Set(mapping.ParameterName, formatted, mapping.OutputConverter);

					foreach (var consumed in consumedRestrictions)
					{
						// The consumed restrictions are removed from the caller's list, so later
						// steps do not emit them again.
						restrictions.Remove(consumed);
					}
				}
			}
		}

		/// <summary>
		/// Expands a <see cref="RestrictionType.Between"/> restriction into two separate
		/// restrictions: <see cref="RestrictionType.Since"/> (>=) and <see cref="RestrictionType.Until"/> (&lt;=),
		/// each targeting a distinct parameter via its own mapping.
		/// </summary>
		private static List<QueryRestrictionModel> ExpandBetweens(List<QueryRestrictionModel> restrictions)
		{
			var expanded = new List<QueryRestrictionModel>();

			foreach (var restriction in restrictions)
			{
				// A Between with fewer than two values passes through unchanged and usually finds
				// no mapping.
				if (restriction.Type == RestrictionType.Between && restriction.Values?.Count >= 2)
				{
					expanded.Add(new QueryRestrictionModel
					{
						Field = restriction.Field,
						Type = RestrictionType.Since,
						Value = restriction.Values[0]
					});
					expanded.Add(new QueryRestrictionModel
					{
						Field = restriction.Field,
						Type = RestrictionType.Until,
						Value = restriction.Values[1]
					});
				}
				else
				{
					expanded.Add(restriction);
				}
			}

			return expanded;
		}

		private bool TryApply(IParameterSink sink, QueryRestrictionModel restriction)
		{
			if (restriction is null || restriction.Field?.Name is null)
				return false;

			// The exact match of field and operator is tried before any fallback.
			var mapping = FindMapping(restriction.Field.Name, restriction.Type);
			if (mapping is not null)
			{
				ApplyMapping(sink, restriction, mapping);
				return true;
			}

			// An equality with no Equals mapping falls back to the field's
			// OneOf mapping, emitted as a single-value list.
			if (restriction.Type == RestrictionType.Equals)
			{
				mapping = FindMapping(restriction.Field.Name, RestrictionType.OneOf);
				if (mapping is not null)
				{
					ApplyMapping(sink, restriction, mapping);
					return true;
				}
			}

			// Single-value OneOf with no explicit OneOf mapping falls back on
			// the field's Equals mapping. Multi-value OneOf without an explicit
			// mapping is declined rather than silently picking one value.
			if (restriction.Type == RestrictionType.OneOf && restriction.Values?.Count == 1)
			{
				mapping = FindMapping(restriction.Field.Name, RestrictionType.Equals);
				if (mapping is not null)
				{
					ApplyMapping(sink, new QueryRestrictionModel
					{
						Field = restriction.Field,
						Type = RestrictionType.Equals,
						Value = restriction.Values![0]
					}, mapping);
					return true;
				}
			}

			// Walk the relaxation chain: find the closest supported equivalent
			// of the requested operator. Relaxed applies always return false so
			// the caller learns that the requested operator was not honoured
			// precisely.
			foreach (var relaxed in RestrictionTypeHelper.GetRelaxationChain(restriction.Type))
			{
				mapping = FindMapping(restriction.Field.Name, relaxed);
				if (mapping is not null)
				{
					ApplyMapping(sink, restriction, mapping);
					return false;
				}
			}

			return false;
		}

		private QueryParameterMapping? FindMapping(string fieldName, RestrictionType type)
		{
			return _mappings.FirstOrDefault(m => m.Field == fieldName && m.Type == type);
		}

		private static void ApplyMapping(
			IParameterSink sink,
			QueryRestrictionModel restriction,
			QueryParameterMapping mapping)
		{
			// Expand single equality into Min + Max parameters (between semantics)
			if (mapping.ExpandEqualityToRange && restriction.Type == RestrictionType.Equals)
			{
				if (mapping.MinParameter is not null)
				{
					var transform = mapping.MinTransform ?? ValueTransforms.Passthrough;
					sink.Set(
						mapping.MinParameter,
						transform(restriction.Value?.ConstantValue!),
						mapping.OutputConverter);
				}

				if (mapping.MaxParameter is not null)
				{
					var transform = mapping.MaxTransform ?? ValueTransforms.Passthrough;
					sink.Set(
						mapping.MaxParameter,
						transform(restriction.Value?.ConstantValue!),
						mapping.OutputConverter);
				}
			}
			else
			{
				// OneOf mappings join all constant values from the restriction into a
				// comma-separated list under one parameter. Non-OneOf mappings emit
				// only the restriction's single value. The OneOfFormatter lets
				// providers override the joiner for non-comma encodings (e.g. ",a,b").
				if (mapping.Type == RestrictionType.OneOf)
				{
					var transform = mapping.Transform ?? ValueTransforms.Passthrough;
					// Transformed values that come out null are dropped, so the list can be
					// shorter than the input or empty.
					var values = (restriction.Type == RestrictionType.OneOf
						? (restriction.Values?.Select(v => transform(v?.ConstantValue!)).Where(v => v is not null).Cast<string>() ?? Array.Empty<string>())
						: new[] { transform(restriction.Value?.ConstantValue!) }.Where(v => v is not null).Cast<string>()).ToList();

					// The default joiner gives "a,b"; for a list that is already empty, Repeated
					// adds no parameter at all.
					var joiner = mapping.OneOfFormatter ?? (vals => string.Join(",", vals));
					sink.SetMany(
						mapping.ParameterName,
						values,
						mapping.OutputConverter,
						mapping.Repeated,
						joiner);
				}
				else
				{
					var transform = mapping.Transform ?? ValueTransforms.Passthrough;
					sink.Set(
						mapping.ParameterName,
						transform(restriction.Value?.ConstantValue!),
						mapping.OutputConverter);
				}
			}
		}
	}
}
