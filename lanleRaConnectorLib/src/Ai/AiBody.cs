using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace lanleRa.ConnectorLib.Ai;

public static class AiBody
{
	/// <summary>Parse a raw JSON string, failing cleanly instead of leaking a bare Json.NET exception.</summary>
	public static JObject Parse(string json)
	{
	    // Blank input yields an empty object rather than an error.
	    if (string.IsNullOrWhiteSpace(json))
	        return new JObject();

	    try
	    {
	        return JObject.Parse(json);
	    }
	    catch (JsonReaderException)
	    {
	        // The raw text is passed along with the message so the unparsed reply stays visible to
	        // the caller.
	        throw new ConnectorException("The model's reply was not valid JSON.", json);
	    }
	}
}
