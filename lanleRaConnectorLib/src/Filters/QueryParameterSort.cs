using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Query;
using RestSharp;
using System.Collections.Generic;
using System.Linq;

namespace lanleRa.ConnectorLib.Filters
{
	/// <summary>
	/// Maps a service-level sort field + direction into a downstream API's
	/// query parameters. Unlike OData sort (which expresses sort as a
	/// comma-separated list in one parameter), each mapped sort entry is
	/// written as a field parameter plus a direction parameter.
	/// </summary>
	public class QueryParameterSort
	{
		private readonly List<SortMapping> _mappings;
		private readonly string _sortParam;
		private readonly string _directionParam;
		private readonly string _ascValue;
		private readonly string _descValue;

		public QueryParameterSort(
			List<SortMapping> mappings,
			string sortParam = "orderBy",
			string directionParam = "orderMode",
			string ascValue = "asc",
			string descValue = "desc")
		{
			_mappings = mappings;
			_sortParam = sortParam;
			_directionParam = directionParam;
			_ascValue = ascValue;
			_descValue = descValue;
		}

		public bool Apply(RestRequest request, List<QuerySortModel> sorts)
		{
			// Null or empty adds no parameters and counts as fully applied.
			if (sorts is null || sorts.Count == 0) return true;

			var allMapped = true;
			foreach (var sort in sorts)
			{
				if (sort?.Field?.Name is null)
				{
					allMapped = false;
					continue;
				}

				// Only the first mapping for a field is used, and sort mappings have no direction
				// of their own.
				var mapping = _mappings.FirstOrDefault(m => m.Field == sort.Field.Name);
				if (mapping is null)
				{
					allMapped = false;
					continue;
				}

				// Each entry adds one sort parameter and one direction parameter, so several sorts
				// repeat both names in order, for example
				// orderBy=a&orderMode=desc&orderBy=b&orderMode=asc.
				request.AddQueryParameter(_sortParam, mapping.Parameter);
				request.AddQueryParameter(
					_directionParam,
					sort.Direction == SortDirection.Descending ? _descValue : _ascValue);
			}

			return allMapped;
		}
	}
}
