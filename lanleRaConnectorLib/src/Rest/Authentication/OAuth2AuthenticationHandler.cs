/*
 * Attaches a Bearer token to each request, first refreshing it through RefreshTokenHelper when its
 * stored expiry is near, and exposes that helper's refresh for retries.
 */
using lanleRa.Microservice.Shared.Request;
using RestSharp;

namespace lanleRa.ConnectorLib.Rest.Authentication;

public class OAuth2AuthenticationHandler : IAuthenticationHandler
{
    private BaseRequest _request;

    public OAuth2AuthenticationHandler(BaseRequest request)
    {
        _request = request;
    }

    public async ValueTask BeforeRequest(RestRequest restRequest, CancellationToken cancellationToken)
    {
        var token = await GetToken();

        if (!string.IsNullOrEmpty(token))
            restRequest.AddOrUpdateHeader("Authorization", "Bearer " + token);
    }

    private async Task<string> GetToken()
    {
        if (IsTokenExpiring())
            await RefreshTokenHelper.RefreshToken(_request);

        // The token is read after any refresh because RefreshToken replaces the request's
        // Credentials dictionary; an empty result makes BeforeRequest skip the header.
        return _request.Credentials.GetValueOrDefault("Token", string.Empty);
    }

    public bool CanRefresh => RefreshTokenHelper.CanRefresh(_request);

    public Task Refresh() => RefreshTokenHelper.RefreshToken(_request);

    private bool IsTokenExpiring()
    {
        if (!_request.Credentials.TryGetValue("TokenExpiresOn", out var expiresOnString))
            return false;

        if (!DateTimeOffset.TryParse(expiresOnString, out var expiresOn))
            return false;

        // The refresh window is 60 to 120 seconds, drawn anew on each call: a draw of 30 at
        // 11:58:45 gives 12:00:15, so a token expiring at 12:00:00 is refreshed.
        var random = Random.Shared.NextDouble() * 60;
        var secondsExpires = TimeSpan.FromSeconds(60 + random);

        var compareTime = DateTimeOffset.UtcNow.Add(secondsExpires);
        return expiresOn.ToUniversalTime() <= compareTime;
    }
}
