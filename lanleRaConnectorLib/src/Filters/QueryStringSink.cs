using System;
using System.Collections.Generic;
using lanleRa.ConnectorLib.Converters;
using RestSharp;

namespace lanleRa.ConnectorLib.Filters
{
	/// <summary>
	/// <see cref="IParameterSink"/> that emits values as RestSharp query parameters.
	/// Output converters are not applied; values are written as given.
	/// </summary>
	public sealed class QueryStringSink : IParameterSink
	{
		private readonly RestRequest _request;

		public QueryStringSink(RestRequest request)
		{
			_request = request;
		}

		/// <summary>
		/// The converter is ignored here, so the query string always carries the value text after
		/// Transform.
		/// </summary>
		public void Set(string parameter, string value, IOutputConverter? converter)
		{
			_request.AddQueryParameter(parameter, value);
		}

		public void SetMany(
			string parameter,
			IReadOnlyList<string> values,
			IOutputConverter? converter,
			bool repeated,
			Func<IEnumerable<string>, string> joinFormatter)
		{
			// Repeated writes one parameter per value, for example param=a&param=b; otherwise one
			// joined value is sent.
			if (repeated)
			{
				foreach (var value in values)
				{
					_request.AddQueryParameter(parameter, value);
				}
				return;
			}

			// An empty list still goes through the join formatter and adds the parameter with the
			// formatter's result.
			_request.AddQueryParameter(parameter, joinFormatter(values));
		}
	}
}
