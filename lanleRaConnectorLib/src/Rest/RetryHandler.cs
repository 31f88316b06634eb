/*
 * Runs a request through a callback and repeats it while the status code falls in a retry set.
 * AlwaysRetryCodes retry for any method. RetryCodes retry only when the caller marks the method
 * safe, and they count toward MaxServerErrorRetries. Each wait comes from the custom extractor,
 * then the Retry-After header, then a doubling backoff, with random jitter added. Retrying stops
 * once a wait would push total time to MaxDelay.
 */
using System.Diagnostics;
using System.Globalization;
using RestSharp;

namespace lanleRa.ConnectorLib.Rest;

/// <summary>
/// Provides retry execution for RestSharp response operations.
/// </summary>
public static class RetryHandler
{
    /// <summary>
    /// Executes a request and retries it when the response matches configured retry codes.
    /// </summary>
    /// <typeparam name="TResponse">Concrete RestSharp response type.</typeparam>
    /// <param name="executeRequest">Request execution callback.</param>
    /// <param name="options">Retry options to use.</param>
    /// <param name="safeToRetry">Whether the HTTP method is eligible for safe-method retry codes.</param>
    /// <param name="cancellationToken">Cancellation token checked before and after each try.</param>
    /// <returns>Final response from the first non-retryable try or after retry limits are reached.</returns>
    public static async Task<TResponse> ExecuteAsyncWithRetry<TResponse>(
        Func<Task<TResponse>> executeRequest,
        RetryOptions options,
        bool safeToRetry,
        CancellationToken cancellationToken
    )
        where TResponse : RestResponseBase
    {
        // When retries are disabled, cancellation is still checked on both sides of the single
        // try.
        if (!options.Enabled)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var directResponse = await executeRequest();
            cancellationToken.ThrowIfCancellationRequested();
            return directResponse;
        }

        var stopwatch = Stopwatch.StartNew();
        var exponentialDelay = options.InitialDelay;
        var serverErrorCount = 0;

        while (true)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var response = await executeRequest();
            cancellationToken.ThrowIfCancellationRequested();

            var alwaysRetry = options.AlwaysRetryCodes.Contains(response.StatusCode);
            var retryOnlySafeMethod = safeToRetry && options.RetryCodes.Contains(response.StatusCode);
            if (!alwaysRetry && !retryOnlySafeMethod)
            {
                return response;
            }

            // AbortRetry only sees responses that would otherwise be retried.
            if (options.AbortRetry?.Invoke(response) == true)
            {
                return response;
            }

            // With the default of 3, the first and second RetryCodes responses are retried and the
            // third is returned; the count is never reset during the loop.
            if (!alwaysRetry)
            {
                serverErrorCount++;
                if (serverErrorCount >= options.MaxServerErrorRetries)
                {
                    return response;
                }
            }

            // The backoff doubles after every retry, whatever the source of the delay: with 200 ms
            // initial, successive fallback values are 200, 400 and 800 ms, capped at
            // MaxRetryDelay.
            var selectedDelay = options.RetryDelayExtractor?.Invoke(response)
                ?? GetRetryAfterDelay(response)
                ?? Min(exponentialDelay, options.MaxRetryDelay);

            // Jitter runs from zero up to but excluding MaxJitter; the clamp keeps a negative
            // extractor value from reaching Task.Delay.
            var delay = Max(selectedDelay + Random.Shared.Next(options.MaxJitter), TimeSpan.Zero);
            // The budget counts time already spent plus this wait, so the latest response is
            // returned instead of sleeping past MaxDelay.
            if (stopwatch.Elapsed + delay >= options.MaxDelay)
            {
                return response;
            }

            await Task.Delay(delay, cancellationToken);
            exponentialDelay = Min(exponentialDelay * 2, options.MaxRetryDelay);
        }
    }

    private static TimeSpan? GetRetryAfterDelay(RestResponseBase response)
    {
        var value = response.Headers
            ?.FirstOrDefault(header => header.Name?.Equals("Retry-After", StringComparison.OrdinalIgnoreCase) == true)
            ?.Value;
        if (string.IsNullOrWhiteSpace(value))
        {
            return null;
        }

        // NumberStyles.None accepts only plain digits, so "120" means two minutes, while a signed
        // or padded value falls through to the date parse.
        if (int.TryParse(value, NumberStyles.None, CultureInfo.InvariantCulture, out var retryAfterSeconds) && retryAfterSeconds >= 0)
        {
            return TimeSpan.FromSeconds(retryAfterSeconds);
        }

        if (
            DateTimeOffset.TryParse(
                value,
                CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal,
                out var retryAfterDate
            )
        )
        {
            // An HTTP date already in the past yields zero delay rather than a negative one.
            return Max(retryAfterDate - DateTimeOffset.UtcNow, TimeSpan.Zero);
        }

        return null;
    }

    private static TimeSpan Next(this Random random, TimeSpan maxValue)
    {
        ArgumentNullException.ThrowIfNull(random);
        ArgumentOutOfRangeException.ThrowIfLessThan(maxValue, TimeSpan.Zero);

        // A negative MaxJitter throws; otherwise the result is a random tick count from zero up to
        // but excluding the maximum.
        return maxValue == TimeSpan.Zero ? TimeSpan.Zero : TimeSpan.FromTicks(random.NextInt64(maxValue.Ticks));
    }

    public static TimeSpan Min(TimeSpan left, TimeSpan right) => left <= right ? left : right;

    public static TimeSpan Max(TimeSpan left, TimeSpan right) => left >= right ? left : right;
}
