using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Nodes;
using lanleRa.ConnectorLib.Converters;

namespace lanleRa.ConnectorLib.Filters
{
	/// <summary>
	/// <see cref="IParameterSink"/> that emits values into a JSON request body.
	/// When a converter is supplied it runs first and its output is serialized
	/// as a native JSON node. Multiple values are always written as a JSON array.
	/// </summary>
	public sealed class BodySink : IParameterSink
	{
		private readonly JsonObject _body;

		public BodySink(JsonObject body)
		{
			_body = body;
		}

		public void Set(string parameter, string value, IOutputConverter? converter)
		{
			// A null value or a null converter result leaves any existing property unchanged
			// instead of writing JSON null.
			var node = ToToken(value, converter);
			if (node != null)
				_body[parameter] = node;
		}

		public void SetMany(
			string parameter,
			IReadOnlyList<string> values,
			IOutputConverter? converter,
			bool repeated,
			Func<IEnumerable<string>, string> joinFormatter)
		{
			// The repeated flag and the join formatter are ignored here, because the body always
			// receives a JSON array.
			var array = new JsonArray();
			foreach (var value in values)
			{
				var node = ToToken(value, converter);
				if (node != null)
					array.Add(node);
			}
			// A list whose values are all null still writes an empty array.
			_body[parameter] = array;
		}

		private static JsonNode? ToToken(string value, IOutputConverter? converter)
		{
			if (value == null)
				return null;
			if (converter == null)
				return value;

			var converted = converter.Convert(value);
			// The converted object is serialized as its own JSON type, so a number or bool stays
			// native instead of becoming text.
			return converted is null ? null : JsonSerializer.SerializeToNode(converted);
		}
	}
}
