/*
 * Middleware that merges fixed Service and Credentials values into each request, letting the
 * configured values win over those the caller sent, then continues the chain.
 */
using lanleRa.Microservice.Shared.Request;

namespace lanleRa.ConnectorLib;

public sealed class CredentialBindingMiddleware : IConnectorMiddleware
{
    private readonly Dictionary<string, string> _service;
    private readonly Dictionary<string, string> _credentials;

    public CredentialBindingMiddleware(
        IReadOnlyDictionary<string, string>? service = null,
        IReadOnlyDictionary<string, string>? credentials = null)
    {
        // Copies the given dictionaries so the caller can't change them afterwards; a null
        // argument gives an empty dictionary that adds nothing.
        _service = service == null
            ? []
            : new Dictionary<string, string>(service);

        _credentials = credentials == null
            ? []
            : new Dictionary<string, string>(credentials);
    }

    public Task<TResponse> InvokeAsync<TResponse>(
        BaseRequest request,
        Func<Task<TResponse>> next)
    {
        // Both properties are replaced with new dictionaries, leaving the caller's original
        // dictionaries unchanged.
        request.Service = Merge(request.Service, _service);
        request.Credentials = Merge(request.Credentials, _credentials);

        return next();
    }

    private static Dictionary<string, string> Merge(
        Dictionary<string, string>? requestValues,
        Dictionary<string, string> configuredValues)
    {
        // The copy keeps the request's key comparer, so with a case-insensitive request dictionary
        // a configured "apiKey" overwrites the value under "ApiKey".
        var merged = requestValues == null
            ? []
            : new Dictionary<string, string>(requestValues, requestValues.Comparer);

        // Configured connector values override caller-supplied values.
        foreach (var value in configuredValues)
        {
            merged[value.Key] = value.Value;
        }

        return merged;
    }
}
