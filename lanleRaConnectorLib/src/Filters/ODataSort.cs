using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Query;
using RestSharp;
using System;
using System.Collections.Generic;

namespace lanleRa.ConnectorLib.Filters
{
	/// <summary>
	/// Translates service-level <see cref="QuerySortModel"/> entries into
	/// OData <c>$orderby</c> query parameters on a downstream RestRequest.
	/// </summary>
	/// <remarks>
	/// Multiple sorts produce the comma-separated form
	/// <c>$orderby=field1 desc,field2</c>. List order is preserved so the
	/// primary sort stays first.
	/// </remarks>
	public class ODataSort
	{
		/// <summary>
		/// Falls back to default options when null is passed, so the option collections read below
		/// are non-null as long as the caller does not set them to null.
		/// </summary>
		private readonly ODataSortOptions _options;

		public ODataSort(ODataSortOptions options)
		{
			_options = options ?? new ODataSortOptions();
		}

		public ODataSort() : this(new ODataSortOptions())
		{
		}

		/// <summary>
		/// Serializes the given sort entries into OData <c>$orderby</c>
		/// syntax and appends it to the request. List order is preserved so the
		/// primary sort stays first.
		/// </summary>
		/// <param name="request">The downstream RestSharp request to mutate.</param>
		/// <param name="sorts">
		/// The service-level sort list. <c>null</c> or empty is a no-op
		/// returning <c>true</c>.
		/// </param>
		/// <returns>
		/// <c>true</c> if every sort entry was applied. Returns <c>false</c> if
		/// any entry has no field name, has a <c>Script</c>, is in
		/// <see cref="ODataSortOptions.ExcludedFields"/>, or matches
		/// <see cref="ODataSortOptions.ExcludeFieldPredicate"/>. Valid
		/// entries are still serialized into the comma-separated string;
		/// only the denied entries are dropped.
		/// </returns>
		public bool Apply(RestRequest request, List<QuerySortModel> sorts)
		{
			// A null or empty list adds no parameter at all, which leaves the downstream default
			// order in place.
			if (sorts == null || sorts.Count == 0)
			{
				return true;
			}

			var orderParts = new List<string>();
			var allNew = true;

			foreach (var sort in sorts)
			{
				// Entries without a field name are dropped but still mark the result as not exact.
				if (sort?.Field?.Name == null)
				{
					allNew = false;
					continue;
				}

				if (_options.ExcludedFields.Contains(sort.Field.Name))
				{
					allNew = false;
					continue;
				}

				if (_options.ExcludeFieldPredicate != null && _options.ExcludeFieldPredicate(sort.Field.Name))
				{
					allNew = false;
					continue;
				}

				if (!String.IsNullOrWhiteSpace(sort.Field.Script))
				{
					// Script-based fields carry a Field.Name label that downstream
					// connectors cannot index. Reject regardless of whether the
					// denylist also picked up that name.
					allNew = false;
					continue;
				}

				// Overrides are looked up by the service name; an unmapped name is sent unchanged.
				var orderField = GetFieldName(sort.Field);
				// Ascending has no suffix because OData treats a bare field as ascending, e.g.
				// "name desc,id".
				var direction = sort.Direction == SortDirection.Descending ? " desc" : "";
				orderParts.Add($"{orderField}{direction}");
			}

			// When every entry was denied, no empty $orderby is added.
			if (orderParts.Count > 0)
			{
				// The third argument tells RestSharp the value is already encoded, so the commas
				// and spaces reach the API as written.
				request.AddQueryParameter(_options.SortParameterName, String.Join(",", orderParts), true);
			}

			return allNew;
		}

		private string GetFieldName(QueryFieldModel field)
		{
			var fieldName = field?.Name;
			if (fieldName == null)
			{
				return null;
			}

			return _options.FieldNameOverrides.TryGetValue(fieldName, out var mapped)
				? mapped
				: fieldName;
		}
	}
}
