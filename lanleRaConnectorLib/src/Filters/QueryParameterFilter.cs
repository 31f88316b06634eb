using System.Collections.Generic;
using lanleRa.Microservice.Shared.Query;
using RestSharp;

namespace lanleRa.ConnectorLib.Filters
{
	/// <summary>
	/// Generic query-string filter that translates service-level
	/// <see cref="QueryRestrictionModel"/>s into downstream API query parameters
	/// based on a configurable list of <see cref="QueryParameterMapping"/>s.
	/// </summary>
	/// <remarks>
	/// <para>
	/// <b>Why this exists</b>: Service-level query models are downstream-agnostic.
	/// This filter maps service-level restrictions (e.g. <c>dateFrom</c>,
	/// <c>isVaccinated</c>, <c>value</c>)
	/// onto the downstream API's specific parameter names and value
	/// semantics.
	/// </para>
	/// <para>
	/// <b>Range expansion</b>: when a mapping declares
	/// <see cref="QueryParameterMapping.ExpandEqualityToRange"/>, a single equality field
	/// is expanded into both a Min and Max query parameter (between semantics).
	/// Different operators on the same field each require distinct mappings —
	/// one per operator per downstream parameter.
	/// </para>
	/// <para>
	/// <b>OR restrictions</b>: if any restriction carries
	/// <see cref="RestrictionConjunctive.Or"/>, the filter first attempts to
	/// collapse a homogeneous OR-of-equality group on the same field into a
	/// <see cref="RestrictionType.OneOf"/> restriction
	/// (see <see cref="OrRestrictions.TryCollapseToOneOf"/>).
	/// Heterogeneous OR groups hard-reject with <c>false</c>, since silently
	/// dropping the OR would produce an over-broad result.
	/// </para>
	/// </remarks>
	public class QueryParameterFilter : AbstractQueryParameterFilter, IRestrictionsFilter
	{
		public QueryParameterFilter(List<QueryParameterMapping> mappings) : base(mappings)
		{
		}

		/// <summary>
		/// Translates service-level restrictions into query-string parameters on the
		/// request.
		/// </summary>
		/// <param name="request">The downstream RestSharp request to mutate.</param>
		/// <param name="restrictions">The restriction list.</param>
		/// <returns>
		/// <c>true</c> if every restriction had a direct (non-relaxed) mapping. A
		/// <c>false</c> result means at least one restriction was dropped or
		/// relaxed, so callers can surface a warning.
		/// </returns>
		public bool Apply(
			RestRequest request,
			List<QueryRestrictionModel> restrictions)
		{
			// Each call creates a new sink, so parameters are only added to the request that is
			// passed in.
			return Apply(new QueryStringSink(request), restrictions);
		}
	}
}
