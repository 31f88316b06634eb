/*
 * LoginAsync and SwitchAccountAsync both lead into AuthorizeAsync, and SwitchAccountAsync first
 * trades the current access token for a switch token. AuthorizeAsync gets the authorize and token
 * endpoints from the discovery document, opens a loopback HttpListener on a free port and starts
 * the browser. It then waits up to five minutes for the redirect, checks the state and swaps the
 * code for tokens through PostToken. RefreshAsync calls PostToken directly with a refresh grant.
 * Every call shares one static HttpClient and one cached pair of endpoints.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;

namespace Sellario.DataLakeExporter.Helpers
{
    // Browser login: authorization code + PKCE. The system browser handles the
    // login and the loopback listener catches the redirect, so the exporter never
    // sees the user's password.
    public static class SellarioLogin
    {
        // Each host can be pointed elsewhere through an environment variable, e.g. at a stand-in
        // on this machine; the regional host template holds "{region}".
        public static string Authority => Environment.GetEnvironmentVariable("DATAHUB_AUTHORITY") ?? "https://login.datahub.example";
        /// <summary>
        /// Sent with the switch-init, authorize, token and refresh requests.
        /// </summary>
        public const string ClientId = "YOUR_CLIENT_ID";
        /// <summary>
        /// The space-separated scope list, escaped into the authorize URL as a single parameter.
        /// </summary>
        public const string Scopes = "openid user consume author";
        /// <summary>
        /// The only path WaitForCallback accepts. It also forms part of redirect_uri, which the
        /// authorize and token requests send with the same value.
        /// </summary>
        private const string RedirectPath = "/auth/callback";
        private static string DefaultApi => Environment.GetEnvironmentVariable("DATAHUB_API") ?? "https://api.datahub.example";
        private static string RegionApi => Environment.GetEnvironmentVariable("DATAHUB_REGION_API") ?? "https://api-{region}.datahub.example";

        private static readonly HttpClient http = new HttpClient();
        /// <summary>
        /// Stays null until the first GetEndpoints call succeeds and is then reused for the rest of
        /// the process. It is not keyed by Authority, so changing DATAHUB_AUTHORITY later does not
        /// fetch the endpoints again.
        /// </summary>
        private static (string Authorize, string Token)? endpoints;

        /// <summary>
        /// The result of a code exchange or a refresh. Api names the API host chosen from the
        /// id_token region claim.
        /// </summary>
        public class TokenSet
        {
            public string AccessToken { get; set; }
            public string RefreshToken { get; set; }
            /// <summary>
            /// A UTC time computed locally when the token response arrives.
            /// </summary>
            public DateTime ExpiresAt { get; set; }
            public string Api { get; set; }

            public SellarioSettings ToSettings()
            {
                return new SellarioSettings
                {
                    Api = this.Api,
                    Token = this.AccessToken,
                    RefreshToken = this.RefreshToken,
                    TokenExpiresAt = this.ExpiresAt
                };
            }
        }

        public static Task<TokenSet> LoginAsync(System.Threading.CancellationToken cancellationToken)
        {
            return AuthorizeAsync(null, cancellationToken);
        }

        /// <summary>
        /// Posts the account id to switch-init with the current bearer token, then runs a full
        /// browser authorization that carries the returned switch_token.
        /// </summary>
        public static async Task<TokenSet> SwitchAccountAsync(string accessToken, Guid accountId, System.Threading.CancellationToken cancellationToken)
        {
            using (var request = new HttpRequestMessage(HttpMethod.Post, Authority + "/api/switch-init"))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
                var body = new JObject { ["accountId"] = accountId.ToString(), ["clientId"] = ClientId };
                request.Content = new StringContent(body.ToString(), Encoding.UTF8, "application/json");

                using (var response = await http.SendAsync(request, cancellationToken))
                {
                    var raw = await response.Content.ReadAsStringAsync(cancellationToken);
                    string switchToken = null;
                    string error = null;
                    try
                    {
                        var json = JObject.Parse(raw);
                        switchToken = json["switch_token"]?.ToString();
                        error = json["error_description"]?.ToString() ?? json["error"]?.ToString();
                    }
                    catch { }

                    // A success status without a switch_token is also treated as a failure.
                    if (!response.IsSuccessStatusCode || string.IsNullOrEmpty(switchToken))
                    {
                        throw new Exception("Account switch failed (" + (int)response.StatusCode + "): " + (error ?? "unknown error"));
                    }

                    return await AuthorizeAsync(switchToken, cancellationToken);
                }
            }
        }

        private static async Task<TokenSet> AuthorizeAsync(string switchToken, System.Threading.CancellationToken cancellationToken)
        {
            // 32 random bytes make 44 base64 characters with one padding '='. Base64Url trims that
            // character, leaving a 43-character verifier.
            var verifier = Base64Url(RandomNumberGenerator.GetBytes(32));
            // The S256 challenge is the base64url SHA-256 of the verifier's ASCII bytes. The
            // verifier itself is sent only later, in the token request.
            var challenge = Base64Url(SHA256.HashData(Encoding.ASCII.GetBytes(verifier)));
            // A random value echoed back on the redirect and compared below, which ties the
            // callback to this request.
            var state = Base64Url(RandomNumberGenerator.GetBytes(32));

            // Fetched before the listener opens, so a discovery failure leaves no listener to
            // close.
            var (authorizeEndpoint, tokenEndpoint) = await GetEndpoints(cancellationToken);

            string redirectUri;
            var listener = StartListener(out redirectUri);
            try
            {
                var launchUrl = authorizeEndpoint
                    + "?response_type=code"
                    + "&client_id=" + Uri.EscapeDataString(ClientId)
                    + "&redirect_uri=" + Uri.EscapeDataString(redirectUri)
                    + "&scope=" + Uri.EscapeDataString(Scopes)
                    + "&code_challenge=" + Uri.EscapeDataString(challenge)
                    + "&code_challenge_method=S256"
                    + "&state=" + Uri.EscapeDataString(state)
                    + (switchToken == null ? "" : "&switch_token=" + Uri.EscapeDataString(switchToken));

                // UseShellExecute lets the OS open the URL in the default browser. Without it,
                // .NET would try to run the URL as an executable.
                Process.Start(new ProcessStartInfo(launchUrl) { UseShellExecute = true });

                string callback;
                // The five-minute timeout is linked with the caller's token. The catch filter
                // turns the cancellation into a timeout message only when the timeout fired, so a
                // caller's cancellation still comes out as OperationCanceledException.
                using (var timeout = new System.Threading.CancellationTokenSource(TimeSpan.FromMinutes(5)))
                using (var linked = System.Threading.CancellationTokenSource.CreateLinkedTokenSource(timeout.Token, cancellationToken))
                {
                    try
                    {
                        callback = await WaitForCallback(listener, linked.Token);
                    }
                    catch (OperationCanceledException) when (timeout.IsCancellationRequested)
                    {
                        throw new Exception("Timed out waiting for the browser to finish logging in.");
                    }
                }

                // The callback is the raw query with its leading '?'. ParseQueryString also
                // URL-decodes each value.
                var query = HttpUtility.ParseQueryString(callback.TrimStart('?'));
                // Checked before state so that an error reported by the server reaches the user as
                // its own message.
                if (!string.IsNullOrEmpty(query["error"]))
                {
                    throw new Exception("Login was rejected: " + query["error"] + (query["error_description"] != null ? " - " + query["error_description"] : ""));
                }
                if (query["state"] != state)
                {
                    throw new Exception("Login response did not match the request (state mismatch).");
                }
                var code = query["code"];
                if (string.IsNullOrEmpty(code))
                {
                    throw new Exception("No authorization code was returned.");
                }

                // The token request must repeat the exact redirect_uri and send the verifier that
                // matches the earlier challenge.
                return await PostToken(tokenEndpoint, new Dictionary<string, string>
                {
                    ["grant_type"] = "authorization_code",
                    ["code"] = code,
                    ["code_verifier"] = verifier,
                    ["redirect_uri"] = redirectUri,
                    ["client_id"] = ClientId
                }, cancellationToken);
            }
            finally
            {
                // Runs on every path, including timeouts and rejections, so the port is released.
                listener.Close();
            }
        }

        /// <summary>
        /// Uses only the token endpoint and needs no browser. If the refresh response has no
        /// id_token, GetApi gets null and Api falls back to DefaultApi.
        /// </summary>
        public static async Task<TokenSet> RefreshAsync(string refreshToken, System.Threading.CancellationToken cancellationToken)
        {
            var (_, tokenEndpoint) = await GetEndpoints(cancellationToken);
            return await PostToken(tokenEndpoint, new Dictionary<string, string>
            {
                ["grant_type"] = "refresh_token",
                ["refresh_token"] = refreshToken,
                ["client_id"] = ClientId
            }, cancellationToken);
        }

        // Read endpoints from the discovery document; they must share the
        // authority's origin.
        private static async Task<(string Authorize, string Token)> GetEndpoints(System.Threading.CancellationToken cancellationToken)
        {
            if (endpoints.HasValue)
            {
                return endpoints.Value;
            }

            // GetStringAsync throws on a status outside the success range, so nothing is cached
            // after a failed fetch.
            var raw = await http.GetStringAsync(Authority + "/.well-known/openid-configuration", cancellationToken);
            var json = JObject.Parse(raw);
            var authorize = json["authorization_endpoint"]?.ToString();
            var token = json["token_endpoint"]?.ToString();

            // A missing endpoint fails Uri.TryCreate inside IsSameOrigin, so a missing value
            // raises the same error as a foreign host.
            if (!IsSameOrigin(authorize) || !IsSameOrigin(token))
            {
                throw new Exception("The login server returned endpoints outside " + Authority + ".");
            }

            endpoints = (authorize, token);
            return endpoints.Value;
        }

        private static bool IsSameOrigin(string endpoint)
        {
            Uri uri;
            return Uri.TryCreate(endpoint, UriKind.Absolute, out uri)
                && uri.GetLeftPart(UriPartial.Authority) == new Uri(Authority).GetLeftPart(UriPartial.Authority);
        }

        private static async Task<TokenSet> PostToken(string tokenEndpoint, Dictionary<string, string> form, System.Threading.CancellationToken cancellationToken)
        {
            using (var response = await http.PostAsync(tokenEndpoint, new FormUrlEncodedContent(form), cancellationToken))
            {
                var body = await response.Content.ReadAsStringAsync(cancellationToken);
                if (!response.IsSuccessStatusCode)
                {
                    string error = null;
                    try
                    {
                        // Prefers error_description to error. A body that is not JSON leaves error
                        // null, which gives "unknown error".
                        error = JObject.Parse(body)["error_description"]?.ToString() ?? JObject.Parse(body)["error"]?.ToString();
                    }
                    catch { }
                    throw new Exception("Login failed (" + (int)response.StatusCode + "): " + (error ?? "unknown error"));
                }

                // A success body must be JSON. A parse failure here is not caught and goes to the
                // caller.
                var json = JObject.Parse(body);
                var access = json["access_token"]?.ToString();
                if (string.IsNullOrEmpty(access))
                {
                    throw new Exception("The login server did not return an access token.");
                }

                // A missing expires_in is treated as 3600 seconds, one hour.
                var lifetime = json["expires_in"]?.Value<int?>() ?? 3600;
                return new TokenSet
                {
                    AccessToken = access,
                    RefreshToken = json["refresh_token"]?.ToString(),
                    ExpiresAt = DateTime.UtcNow.AddSeconds(lifetime),
                    Api = GetApi(json["id_token"]?.ToString())
                };
            }
        }

        /// <summary>
        /// Accepts a region of 1 to 32 letters, digits or hyphens and lowercases it into the
        /// template, so "EU-West" becomes "api-eu-west" in the default host. Any other value, or no
        /// claim, selects DefaultApi.
        /// </summary>
        private static string GetApi(string idToken)
        {
            var region = ReadClaim(idToken, "region");
            if (region == null || !Regex.IsMatch(region, "^[a-zA-Z0-9-]{1,32}$"))
            {
                return DefaultApi;
            }
            return RegionApi.Replace("{region}", region.ToLowerInvariant());
        }

        /// <summary>
        /// Reads only the second dot-separated segment of the token, decoded from base64url into
        /// JSON.
        /// </summary>
        private static string ReadClaim(string jwt, string claim)
        {
            var parts = jwt?.Split('.');
            if (parts == null || parts.Length < 2)
            {
                return null;
            }

            try
            {
                var payload = parts[1].Replace('-', '+').Replace('_', '/');
                // Pads to a multiple of four for Convert.FromBase64String. A length of 22 gets (4
                // - 2) % 4 = 2 '=' characters, while a length of 24 gets (4 - 0) % 4 = 0.
                payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');
                var json = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(payload)));
                return json[claim]?.ToString();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Binding a TcpListener to port 0 makes the OS pick a free loopback port. The listener is
        /// released and the same port is then registered for HttpListener on localhost. Another
        /// process can take the port in between, so a failed start is retried.
        /// </summary>
        private static HttpListener StartListener(out string redirectUri)
        {
            for (var attempt = 1; ; attempt++)
            {
                var portProber = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
                portProber.Start();
                var port = ((IPEndPoint)portProber.LocalEndpoint).Port;
                portProber.Stop();

                var listener = new HttpListener();
                listener.Prefixes.Add("http://localhost:" + port + "/");
                try
                {
                    listener.Start();
                    redirectUri = "http://localhost:" + port + RedirectPath;
                    return listener;
                }
                catch (HttpListenerException) when (attempt < 5)
                {
                    listener.Close();
                }
            }
        }

        private static async Task<string> WaitForCallback(HttpListener listener, System.Threading.CancellationToken cancellationToken)
        {
            // On cancellation the registration stops the listener, which makes the pending
            // GetContextAsync throw. The filter below turns that into OperationCanceledException,
            // and failures without cancellation pass through unchanged.
            using (cancellationToken.Register(() => listener.Stop()))
            {
                HttpListenerContext context;
                while (true)
                {
                    try
                    {
                        context = await listener.GetContextAsync();
                    }
                    catch (Exception) when (cancellationToken.IsCancellationRequested)
                    {
                        throw new OperationCanceledException(cancellationToken);
                    }

                    // Requests to any other path get a 404 and the loop keeps waiting.
                    if (string.Equals(context.Request.Url?.AbsolutePath, RedirectPath, StringComparison.OrdinalIgnoreCase))
                    {
                        break;
                    }

                    context.Response.StatusCode = (int)HttpStatusCode.NotFound;
                    context.Response.Close();
                }

                // The browser gets the completion page before the query is returned, so the tab
                // does not hang.
                var page = Encoding.UTF8.GetBytes(CompletePage);
                context.Response.ContentType = "text/html; charset=utf-8";
                context.Response.ContentLength64 = page.Length;
                await context.Response.OutputStream.WriteAsync(page, cancellationToken);
                context.Response.Close();

                // The query keeps its leading '?', and a missing URL gives an empty string.
                return context.Request.Url?.Query ?? "";
            }
        }

        private const string CompletePage = "<!DOCTYPE html>\r\n" +
            "<html><head><meta charset=\"utf-8\"><title>Login complete</title></head>\r\n" +
            "<body style=\"font-family:'Segoe UI',sans-serif;display:flex;align-items:center;justify-content:center;height:100vh;margin:0;background:#F7F8F9;color:#1F2225\">\r\n" +
            "<div style=\"text-align:center\"><h1 style=\"font-weight:600\">Login complete</h1>\r\n" +
            "<p>You're signed in to Sellario. You can close this tab and return to the Data Lake Exporter.</p></div>\r\n" +
            "</body></html>";

        /// <summary>
        /// Standard base64 with the '=' padding removed, '+' changed to '-' and '/' changed to '_'.
        /// </summary>
        private static string Base64Url(byte[] bytes)
        {
            return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }
}
