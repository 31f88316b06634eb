using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Query;
using System.Collections.Generic;
using System.Linq;

namespace lanleRa.ConnectorLib.Filters
{
	/// <summary>
	/// Helpers for handling <see cref="QueryRestrictionModel"/> entries that carry
	/// <see cref="RestrictionConjunctive.Or"/>.
	/// </summary>
	/// <remarks>
	/// <para>
	/// <b>Why this exists</b>: Several downstream connector APIs only support
	/// AND-only query string semantics (<c>?email=a&amp;status=b</c>).
	/// Forwarding the original restriction list verbatim to those APIs would
	/// silently drop the OR clauses.
	/// </para>
	/// <para>
	/// These helpers give the filter layer a single, named way to:
	/// </para>
	/// <list type="number">
	///   <item>Detect whether an OR is present (<see cref="HasOr"/>).</item>
	///   <item>Collapse a homogeneous OR-of-equality group on the same field
	///         into an <see cref="RestrictionType.OneOf"/> restriction
	///         (<see cref="TryCollapseToOneOf"/>) so downstream mappings that
	///         declare <c>RestrictionType.OneOf</c> can be reused.</item>
	/// </list>
	/// <para>
	/// Heterogeneous OR groups (different fields, mixed operators) cannot be
	/// collapsed; <see cref="TryCollapseToOneOf"/> returns <c>null</c> for them
	/// and the caller is expected to reject the request.
	/// </para>
	/// </remarks>
	public static class OrRestrictions
	{
		/// <summary>
		/// Returns <c>true</c> if any entry in <paramref name="restrictions"/>
		/// carries an explicit <see cref="RestrictionConjunctive.Or"/>.
		/// </summary>
		public static bool HasOr(List<QueryRestrictionModel> restrictions)
			=> restrictions.Any(r => r.Conjunctive == RestrictionConjunctive.Or);

		/// <summary>
		/// Attempts to collapse a list of OR-joined equality restrictions on
		/// the same field into a single <see cref="RestrictionType.OneOf"/>
		/// restriction.
		/// </summary>
		/// <remarks>
		/// Returns <c>null</c> when the list is empty or the group is not
		/// homogeneous: different fields, a non-equality operator, a
		/// non-constant operand, a missing value, or a first entry that
		/// itself carries Or.
		/// </remarks>
		/// <param name="restrictions">The full restriction list, including any OR-joined entries.</param>
		/// <returns>
		/// A new list with the OR group replaced by one
		/// <see cref="RestrictionType.OneOf"/> entry containing every
		/// constant value, or <c>null</c> if the group is not homogeneous.
		/// </returns>
		public static List<QueryRestrictionModel>? TryCollapseToOneOf(List<QueryRestrictionModel> restrictions)
		{
			// An empty list has no group to collapse; the caller treats null as a rejection.
			if (restrictions.Count == 0)
			{
				return null;
			}

			var firstField = restrictions[0].Field?.Name;
			if (firstField == null)
			{
				return null;
			}

			// All entries must be OR-joined. The first entry's conjunctive is
			// null/unset and the rest carry Or.
			if (restrictions[0].Conjunctive == RestrictionConjunctive.Or)
			{
				return null;
			}

			// Every entry must be an equality on the same field with a
			// constant value.
			if (!restrictions.All(r =>
				r.Type == RestrictionType.Equals &&
				r.Field?.Name == firstField &&
				r.Value != null &&
				!HasNonConstantValue(r)
			))
			{
				return null;
			}

			// Tail entries must each carry Or, otherwise the list isn't a
			// homogeneous OR group.
			if (!restrictions.Skip(1).All(r => r.Conjunctive == RestrictionConjunctive.Or))
			{
				return null;
			}

			// The collapsed list holds only this entry, so it stands in for the whole restriction
			// list.
			var collapsed = new QueryRestrictionModel
			{
				Field = restrictions[0].Field,
				Type = RestrictionType.OneOf,
				Values = restrictions.ConvertAll(r => r.Value)
			};

			return new List<QueryRestrictionModel> { collapsed };
		}

		/// <summary>
		/// Returns <c>true</c> if a restriction references a non-constant operand
		/// instead of a constant — the filter layer cannot translate those safely
		/// into a query string parameter.
		/// </summary>
		public static bool HasNonConstantValue(QueryRestrictionModel restriction)
		{
			// A single constant or missing Value still needs checking, because a OneOf or Between
			// restriction keeps its operands in Values instead.
			if (restriction.Value == null ||
			    restriction.Value.Type == RestrictionValueType.Constant)
			{
				var values = restriction.Values;
				// Null entries in Values are skipped here, so they do not count as non-constant.
				return values != null && values.Any(v => v != null && v.Type != RestrictionValueType.Constant);
			}

			return true;
		}
	}
}
