using System.Diagnostics.CodeAnalysis;

namespace lanleRa.ConnectorLib.Filters
{
	/// <summary>
	/// Maps a service-level sort field to a downstream API query parameter name.
	/// </summary>
	/// <remarks>
	/// Used by sort filter implementations to translate <c>QuerySortModel.Field.Name</c>
	/// into the downstream API's expected property/parameter name.
	/// </remarks>
	public class SortMapping
	{
		public required string Field { get; set; }
		public required string Parameter { get; set; }

		[SetsRequiredMembers]
		public SortMapping(string @field)
		{
			Field = @field;
			// When no rename is given, the downstream parameter uses the service field name.
			Parameter = @field;
		}

		[SetsRequiredMembers]
		public SortMapping(string @field, string parameter)
		{
			Field = @field;
			Parameter = parameter;
		}

		/// <summary>
		/// This constructor does not set the required members, so callers must set Field and
		/// Parameter in an object initializer.
		/// </summary>
		public SortMapping()
		{
		}
	}
}
