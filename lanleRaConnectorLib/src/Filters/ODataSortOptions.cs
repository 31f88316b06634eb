using System.Collections.Generic;

namespace lanleRa.ConnectorLib.Filters
{
	/// <summary>
	/// Options controlling how <see cref="ODataSort"/> translates service
	/// field names into OData <c>$orderby</c> syntax for the
	/// downstream connector.
	/// </summary>
	public class ODataSortOptions
	{
		/// <summary>
		/// Name of the OData query parameter used for sorting.
		/// Defaults to <c>$orderby</c>.
		/// </summary>
		public string SortParameterName { get; set; } = "$orderby";

		/// <summary>
		/// Per-field name overrides. Key is the service field name,
		/// value is the OData column name appended to <c>$orderby</c>.
		/// </summary>
		public Dictionary<string, string> FieldNameOverrides { get; set; } = new();

		/// <summary>
		/// Fields that should never be forwarded to OData sort. When a request
		/// contains any of these, <see cref="ODataSort.Apply"/> strips them and
		/// returns <c>false</c>.
		/// </summary>
		public HashSet<string> ExcludedFields { get; set; } = new();

		/// <summary>
		/// Optional predicate; fields for which the predicate returns
		/// <c>true</c> are treated as non-sortable. Evaluated in addition
		/// to <see cref="ExcludedFields"/>.
		/// </summary>
		public System.Func<string, bool>? ExcludeFieldPredicate { get; set; }
	}
}
