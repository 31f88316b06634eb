/*
 * Adds a stored API key to each outgoing request, either as a header or as a query-string
 * parameter, depending on the request's "Type" credential.
 */
using lanleRa.Microservice.Shared.Request;
using RestSharp;

namespace lanleRa.ConnectorLib.Rest.Authentication;

public class ApiKeyAuthenticationHandler : IAuthenticationHandler
{
    private readonly BaseRequest _request;

    public ApiKeyAuthenticationHandler(BaseRequest request)
    {
        _request = request;
    }

    public ValueTask BeforeRequest(RestRequest request, CancellationToken cancellationToken)
    {
        var type = _request.Credentials["Type"];
        var key = _request.Credentials["Key"];
        var value = _request.Credentials["Value"];

        // The comparison is exact and case-sensitive; any type other than "Header" or "Query"
        // leaves the request unchanged.
        if (type.Equals("Header"))
        {
            request.AddOrUpdateHeader(key, value);
        }
        else if (type.Equals("Query"))
        {
            request.AddOrUpdateParameter(key, value, ParameterType.QueryString);
        }
        return ValueTask.CompletedTask;
    }
}
