/*
 * Exception type that carries a connector error number, an optional description and, for REST
 * failures, the response and client involved, plus a flag saying whether the failure should be
 * logged.
 */
using lanleRa.Microservice.Shared;
using RestSharp;

namespace lanleRa.ConnectorLib;

public class ConnectorException : Exception
{
    public ConnectorException(Exception ex) : base(ex.Message, ex)
    {
    }

    public ConnectorException(string error, string? description = null, int errorNumber = 0) : base(error)
    {
        ErrorNumber = errorNumber;
        ErrorDescription = description;
    }

    /// <summary>
    /// The response's ErrorException, if any, becomes the inner exception; a null response leaves
    /// it null.
    /// </summary>
    public ConnectorException(string error, RestResponse response, IRestClient client, int errorNumber = 0,
        string? description = null) : base(error, response?.ErrorException)
    {
        ErrorNumber = errorNumber;
        ErrorDescription = description;
        Response = response;
        Client = client;
    }

    public IRestClient Client { get; set; }

    public RestResponse Response { get; set; }


    public readonly string ErrorDescription;
    public readonly int ErrorNumber;
    public bool ShouldLog { get; set; } = true;
}
