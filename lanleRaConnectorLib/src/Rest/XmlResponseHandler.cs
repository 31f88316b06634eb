using RestSharp;
using System.Xml.Serialization;

namespace lanleRa.ConnectorLib.Rest;

/// <summary>
/// Response handler for XML responses. Deserializes XML content to the expected object type.
/// </summary>
public class XmlResponseHandler : IResponseHandler
{
    /// <summary>
    /// Deserializes the XML response content to the specified type.
    /// </summary>
    /// <typeparam name="T">The type to deserialize the XML to.</typeparam>
    /// <param name="response">The REST response.</param>
    /// <returns>The deserialized object or null if content is empty.</returns>
    public T? Deserialize<T>(RestResponse response)
    {
        // Empty content returns default instead of letting XmlSerializer throw on an empty
        // document.
        if (string.IsNullOrEmpty(response.Content))
            return default;

        var serializer = new XmlSerializer(typeof(T));
        using var reader = new StringReader(response.Content);
        return (T?)serializer.Deserialize(reader);
    }

    /// <summary>
    /// Validates that the response content starts with XML.
    /// </summary>
    public void ValidateContent(RestClient client, RestResponse response)
    {
        if (string.IsNullOrEmpty(response.Content))
            return;

        // Only the first non-whitespace character is checked, so this is a cheap sniff, not full
        // XML validation.
        if (!response.Content.TrimStart().StartsWith('<'))
        {
            throw new ConnectorException("Invalid XML response", "Expected XML but received non-XML content")
            {
                Client = client,
                Response = response
            };
        }
    }
}
