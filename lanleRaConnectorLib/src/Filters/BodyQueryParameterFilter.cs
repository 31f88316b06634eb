using System.Collections.Generic;
using System.Text.Json.Nodes;
using lanleRa.Microservice.Shared.Query;

namespace lanleRa.ConnectorLib.Filters
{
	/// <summary>
	/// Body-sink sibling of <see cref="QueryParameterFilter"/>: reuses the shared
	/// <see cref="AbstractQueryParameterFilter"/> mapping logic but writes resolved
	/// values as JSON body properties instead of RestSharp query parameters.
	/// </summary>
	public class BodyQueryParameterFilter : AbstractQueryParameterFilter
	{
		public BodyQueryParameterFilter(List<QueryParameterMapping> mappings) : base(mappings)
		{
		}

		public bool Apply(JsonObject body, List<QueryRestrictionModel> restrictions)
		{
			// Properties are written straight into the given object, and an existing key of the
			// same name is overwritten.
			return Apply(new BodySink(body), restrictions);
		}
	}
}
