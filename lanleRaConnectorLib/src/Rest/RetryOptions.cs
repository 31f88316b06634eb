using System.Net;
using RestSharp;

namespace lanleRa.ConnectorLib.Rest;

/// <summary>
/// Configures automatic retry behavior for REST client requests.
/// </summary>
public class RetryOptions
{
    /// <summary>
    /// Default maximum total delay for retry execution.
    /// </summary>
    public static readonly TimeSpan DefaultMaxDelay = TimeSpan.FromMinutes(4);

    /// <summary>
    /// Default initial exponential backoff delay.
    /// </summary>
    public static readonly TimeSpan DefaultInitialDelay = TimeSpan.FromMilliseconds(200);

    /// <summary>
    /// Default maximum random delay added to each retry delay.
    /// </summary>
    public static readonly TimeSpan DefaultMaxJitter = TimeSpan.FromSeconds(1);

    /// <summary>
    /// Default cap for exponential backoff delays.
    /// </summary>
    public static readonly TimeSpan DefaultMaxRetryDelay = TimeSpan.FromMinutes(2);

    /// <summary>
    /// Default maximum number of retries for server errors not explicitly listed in <see cref="AlwaysRetryCodes"/> or <see cref="RetryCodes"/>.
    /// </summary>
    public const int DefaultMaxServerErrorRetries = 3;

    /// <summary>
    /// Enables or disables retries. When disabled, requests are executed exactly once even when a retry condition is met.
    /// </summary>
    public bool Enabled { get; set; } = true;

    /// <summary>
    /// Status codes that are retried for every HTTP method. The default is <see cref="HttpStatusCode.TooManyRequests"/>.
    /// </summary>
    public HashSet<HttpStatusCode> AlwaysRetryCodes { get; set; } =
        new()
        {
            HttpStatusCode.TooManyRequests,
        };

    /// <summary>
    /// Status codes retried only for safe HTTP methods such as GET, HEAD, or OPTIONS.
    /// The default is <see cref="HttpStatusCode.ServiceUnavailable"/> and <see cref="HttpStatusCode.GatewayTimeout"/>.
    /// </summary>
    public HashSet<HttpStatusCode> RetryCodes { get; set; } =
        new()
        {
            HttpStatusCode.ServiceUnavailable,
            HttpStatusCode.GatewayTimeout,
        };

    /// <summary>
    /// Maximum total delay for one request execution, including retries and retry delays.
    /// </summary>
    public TimeSpan MaxDelay { get; set; } = DefaultMaxDelay;

    /// <summary>
    /// Custom predicate to stop retrying when a response is returned.
    /// </summary>
    public Func<RestResponseBase, bool>? AbortRetry { get; set; }

    /// <summary>
    /// Initial exponential backoff delay before any response-derived delay is considered.
    /// </summary>
    public TimeSpan InitialDelay { get; set; } = DefaultInitialDelay;

    /// <summary>
    /// Maximum random delay added to each retry delay.
    /// </summary>
    public TimeSpan MaxJitter { get; set; } = DefaultMaxJitter;

    /// <summary>
    /// Maximum delay used when exponential backoff increases the next retry delay.
    /// A custom <see cref="RetryDelayExtractor"/> can return a larger response-derived delay.
    /// </summary>
    public TimeSpan MaxRetryDelay { get; set; } = DefaultMaxRetryDelay;

    /// <summary>
    /// Optional custom delay extractor for response-specific logic, such as a vendor-specific retry header.
    /// When no response-derived delay is available, retries use exponential backoff plus <see cref="MaxJitter"/>.
    /// </summary>
    public Func<RestResponseBase, TimeSpan?>? RetryDelayExtractor { get; set; }

    /// <summary>
    /// Maximum consecutive current-try attempts for server errors not explicitly listed in <see cref="AlwaysRetryCodes"/> or <see cref="RetryCodes"/>.
    /// </summary>
    public int MaxServerErrorRetries { get; set; } = DefaultMaxServerErrorRetries;
}
