using RestSharp;

namespace lanleRa.ConnectorLib.Rest;

/// <summary>
/// Checks and reads a response body of one content type.
/// </summary>
public interface IResponseHandler
{
    T? Deserialize<T>(RestResponse response);

    /// <summary>
    /// Throws ConnectorException when the body is not of the handled type.
    /// </summary>
    void ValidateContent(RestClient client, RestResponse response);
}
