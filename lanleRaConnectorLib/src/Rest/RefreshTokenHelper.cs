using RestSharp;
using Newtonsoft.Json;
using lanleRa.Microservice.Shared.Request;

namespace lanleRa.ConnectorLib.Rest;

/// <summary>
/// Helper class for managing OAuth token refresh operations during API calls.
/// Coordinates between RefreshToken API service and Rest connectors library.
/// </summary>
public static class RefreshTokenHelper
{
    /// <summary>
    /// Checks if the service request has the necessary information to refresh tokens.
    /// </summary>
    /// <param name="serviceRequest">The service request containing token information.</param>
    /// <returns>True if refresh is possible, false otherwise.</returns>
    public static bool CanRefresh(BaseRequest serviceRequest)
    {
        // Without a refresh URL there is nowhere to ask for new tokens, so refresh is never
        // possible.
        if (string.IsNullOrEmpty(serviceRequest.RefreshTokenUrl))
            return false;

        // A connector id routes refresh through the connector and user lookup, so it needs a user
        // id; otherwise refresh goes by the auth id.
        if (serviceRequest.ConnectorId.HasValue)
            return serviceRequest.UserId.HasValue;

        return serviceRequest.ConnectorAuthId.HasValue;
    }

    /// <summary>
    /// Refreshes the tokens in the service request by calling the RefreshToken API.
    /// Updates the service request Service and Credentials with new values.
    /// </summary>
    /// <param name="serviceRequest">The service request containing token information.</param>
    public static async Task RefreshToken(BaseRequest serviceRequest)
    {
        if (string.IsNullOrEmpty(serviceRequest.RefreshTokenUrl))
            throw new ConnectorException("Unauthorized", "Token expired and no refresh token url was provided to refresh it. Please reconnect.");

        // The two branches here mirror CanRefresh: no connector id means posting the current
        // tokens under the auth id.
        if (!serviceRequest.ConnectorId.HasValue)
        {
            if (!serviceRequest.ConnectorAuthId.HasValue)
                throw new ConnectorException("Unauthorized", "Token expired and no credentials are available to refresh it. Please reconnect.");

            var newToken = await GetNewToken(serviceRequest.RefreshTokenUrl, serviceRequest.ConnectorAuthId.Value, serviceRequest.Service, serviceRequest.Credentials);
            // A failed or non-ok refresh leaves the old Service and Credentials in place rather
            // than clearing them, so the caller keeps the expired values.
            if (newToken != null)
            {
                serviceRequest.Service = newToken.Value.Service;
                serviceRequest.Credentials = newToken.Value.Credentials;
            }
            return;
        }

        if (!serviceRequest.UserId.HasValue)
            throw new ConnectorException("Unauthorized", "Token expired and no UserId was provided to refresh it. Please reconnect.");

        var newConnectorToken = await GetNewToken(serviceRequest.RefreshTokenUrl, serviceRequest.ConnectorId.Value, serviceRequest.UserId.Value);
        if (newConnectorToken != null)
        {
            serviceRequest.Service = newConnectorToken.Value.Service;
            serviceRequest.Credentials = newConnectorToken.Value.Credentials;
        }
    }

    /// <summary>
    /// Persists refreshed tokens back to storage via the RefreshToken API Save endpoint.
    /// Posts the current token dictionaries to the API so they are saved for future connector calls.
    /// </summary>
    /// <param name="serviceRequest">The service request containing updated token information.</param>
    public static async Task<(Dictionary<string, string>? Service, Dictionary<string, string>? Credentials)?> SaveToken(BaseRequest serviceRequest)
    {
        // A URL ending in "/Refresh" becomes its "/Save" sibling, e.g. ".../Token/Refresh" gives
        // ".../Token/Save"; any other URL is posted to as is.
        var saveUrl = serviceRequest.RefreshTokenUrl.EndsWith("/Refresh")
            ? serviceRequest.RefreshTokenUrl[..^"/Refresh".Length] + "/Save"
            : serviceRequest.RefreshTokenUrl;

        var client = new RestClient(saveUrl);
        // The auth id is the resource path; a null id formats as an empty string, so the post then
        // goes to the base URL itself.
        var request = new RestRequest($"{serviceRequest.ConnectorAuthId}", Method.Post);
        request.AddJsonBody(new
        {
            Service = serviceRequest.Service,
            Credentials = serviceRequest.Credentials
        });

        var response = await client.ExecuteAsync(request);

        if (!response.IsSuccessful || response.Content == null)
            return null;

        var refreshResponse = JsonConvert.DeserializeObject<RefreshResponse>(response.Content);
        if (refreshResponse == null || refreshResponse.Status != "ok")
            return null;

        return (refreshResponse.Service, refreshResponse.Credentials);
    }

    private static async Task<(Dictionary<string, string>? Service, Dictionary<string, string>? Credentials)?> GetNewToken(string refreshTokenUrl, Guid connectorId, Guid userId)
    {
        var client = new RestClient();
        var request = new RestRequest(refreshTokenUrl, Method.Get);
        request.AddQueryParameter("connectorId", connectorId.ToString());
        request.AddQueryParameter("userId", userId.ToString());

        var response = await client.ExecuteAsync(request);

        if (!response.IsSuccessful || response.Content == null)
            return null;

        // Unlike the POST variants, an empty body counts as failure here before it reaches the
        // deserializer.
        if (string.IsNullOrEmpty(response.Content))
            return null;

        var refreshResponse = JsonConvert.DeserializeObject<RefreshResponse>(response.Content);
        // A missing status is treated as success here, while the POST variants require an explicit
        // "ok".
        if (refreshResponse == null || (refreshResponse.Status != null && refreshResponse.Status != "ok"))
            return null;

        return (refreshResponse.Service, refreshResponse.Credentials);
    }

    private static async Task<(Dictionary<string, string>? Service, Dictionary<string, string>? Credentials)?> GetNewToken(string refreshTokenUrl, Guid connectorAuthId, Dictionary<string, string>? service, Dictionary<string, string>? credentials)
    {
        var client = new RestClient(refreshTokenUrl);
        var request = new RestRequest($"{connectorAuthId}", Method.Post);
        request.AddJsonBody(new
        {
            Service = service,
            Credentials = credentials
        });

        var response = await client.ExecuteAsync(request);

        if (!response.IsSuccessful || response.Content == null)
            return null;

        var refreshResponse = JsonConvert.DeserializeObject<RefreshResponse>(response.Content);
        if (refreshResponse == null || refreshResponse.Status != "ok")
            return null;

        return (refreshResponse.Service, refreshResponse.Credentials);
    }

    private class RefreshResponse
    {
        /// <summary>
        /// Defaults to "ok" so a reply that omits Status deserializes as success; only an explicit
        /// other value, or an explicit null in the POST paths, is rejected.
        /// </summary>
        public string? Status { get; set; } = "ok";
        public string? ErrorDescription { get; set; }
        public Dictionary<string, string>? Service { get; set; }
        public Dictionary<string, string>? Credentials { get; set; }
    }
}
