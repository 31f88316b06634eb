using lanleRa.Microservice.Shared.Enums;
using lanleRa.ConnectorLib.Converters;
using System;
using System.Diagnostics.CodeAnalysis;

namespace lanleRa.ConnectorLib.Filters
{
	/// <summary>
	/// Maps a service-level query field name to a downstream API query parameter.
	/// Supports optional value transformation and range expansion.
	/// </summary>
	public class QueryParameterMapping
	{
		/// <summary>
		/// The field name used by the service layer (e.g. "dateFrom").
		/// </summary>
		public required string Field { get; set; }

		/// <summary>
		/// The query parameter name sent to the downstream API (e.g. "visitTimeFrom").
		/// When <c>null</c>, the <see cref="Field"/> name is used as-is.
		/// </summary>
		public string? Parameter { get; set; }

		/// <summary>
		/// The effective parameter name — <see cref="Parameter"/> if set, otherwise <see cref="Field"/>.
		/// </summary>
		public string ParameterName => Parameter ?? Field;

		/// <summary>
		/// The <see cref="RestrictionType"/> this mapping applies to.
		/// </summary>
		public required RestrictionType Type { get; set; }

		/// <summary>
		/// Optional value transformation. For example, converting a date string "2024-01-15"
		/// to "2024-01-15T00:00:00" for a time-range boundary.
		/// If <c>null</c>, the value is passed through as-is.
		/// </summary>
		public Func<string, string>? Transform { get; set; }

		/// <summary>
		/// When <c>true</c> and the restriction is an <see cref="RestrictionType.Equals"/>,
		/// the filter expands the single field-level restriction into both Min and Max
		/// query parameters (equivalent to a between filter).
		/// </summary>
		public bool ExpandEqualityToRange { get; set; }

		/// <summary>
		/// Parameter name for the minimum boundary when expanding an equality to a range.
		/// Only used when <see cref="ExpandEqualityToRange"/> is <c>true</c>.
		/// </summary>
		public string? MinParameter { get; set; }

		/// <summary>
		/// Parameter name for the maximum boundary when expanding an equality to a range.
		/// Only used when <see cref="ExpandEqualityToRange"/> is <c>true</c>.
		/// </summary>
		public string? MaxParameter { get; set; }

		/// <summary>
		/// Optional value transformation applied only to the <see cref="MinParameter"/> boundary.
		/// </summary>
		public Func<string, string>? MinTransform { get; set; }

		/// <summary>
		/// Optional value transformation applied only to the <see cref="MaxParameter"/> boundary.
		/// </summary>
		public Func<string, string>? MaxTransform { get; set; }

		/// <summary>
		/// When mapping a <see cref="RestrictionType.Between"/> restriction, produces a combined
		/// parameter value instead of two separate Min/Max parameters. When set,
		/// <see cref="ParameterName"/> is used as the single output parameter name,
		/// e.g. one <c>&lt;field&gt;=&lt;lo&gt;,&lt;hi&gt;</c> value.
		/// </summary>
		public Func<string, string, string>? BetweenFormatter { get; set; }

		/// <summary>
		/// For a <see cref="RestrictionType.OneOf"/> mapping, this formatter produces
		/// the joined value string for the single output parameter
		/// (e.g. "applyStatus"). Providers that encode like
		/// <c>,a,b</c> set this to avoid the
		/// default comma-joined <c>string.Join(",", values)</c>.
		/// </summary>
		public Func<System.Collections.Generic.IEnumerable<string>, string>?
			OneOfFormatter { get; set; }

		/// <summary>
		/// When <c>true</c>, a multi-value <see cref="RestrictionType.OneOf"/>
		/// restriction is emitted once per value under the SAME parameter name
		/// (<c>?param=a&amp;param=b</c>) instead of being joined into one
		/// parameter via <see cref="OneOfFormatter"/>. Use for APIs that expect
		/// repeated query parameters; leave <c>false</c> for comma-joined or
		/// comma-list encodings.
		/// </summary>
		public bool Repeated { get; set; }

		/// <summary>
		/// Optional final-encoding stage passed to the <see cref="IParameterSink"/>
		/// together with the value.
		/// </summary>
		public IOutputConverter? OutputConverter { get; set; }

		/// <summary>
		/// Creates a mapping that passes a service-level field through to the same-named parameter unchanged.
		/// </summary>
		[SetsRequiredMembers]
		public QueryParameterMapping(string @field)
		{
			// Parameter is set explicitly, so ParameterName equals Field unless it is changed
			// later.
			Field = @field;
			Parameter = @field;
			// Defaults to Equals, so the filter uses this mapping only for equality restrictions
			// unless Type is changed.
			Type = RestrictionType.Equals;
		}

		/// <summary>
		/// Creates a mapping that renames the service-level field to a different parameter name.
		/// </summary>
		[SetsRequiredMembers]
		public QueryParameterMapping(string @field, string parameter)
		{
			Field = @field;
			Parameter = parameter;
			Type = RestrictionType.Equals;
		}

		/// <summary>
		/// Creates a renaming mapping bound to a specific <see cref="RestrictionType"/> so each
		/// operator (e.g. <see cref="RestrictionType.Since"/> vs. <see cref="RestrictionType.Until"/>)
		/// on the same field can have its own distinct mapping and parameter.
		/// </summary>
		[SetsRequiredMembers]
		public QueryParameterMapping(string @field, string parameter, RestrictionType type)
		{
			Field = @field;
			Parameter = parameter;
			// The filter looks mappings up by the pair of Field and Type, so each operator on a
			// field needs its own mapping.
			Type = type;
		}

		/// <summary>
		/// The parameterless constructor does not set the required members, so object initializers
		/// must set Field and Type.
		/// </summary>
		public QueryParameterMapping()
		{
		}
	}
}
