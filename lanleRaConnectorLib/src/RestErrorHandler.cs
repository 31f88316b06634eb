/*
 * Turns failed RestSharp responses into ConnectorException instances according to per-connector
 * options. ValidateResponse decides whether a response is an error and, if so, throws the
 * exception built by HandleError. HandleError tries sources in a fixed order: transport failures
 * first, then a caller-supplied extractor, then JSON-path extraction from the body, and finally a
 * default built from the status line and body. An extractor that throws or returns null passes
 * control to the next stage.
 */
using lanleRa.ConnectorLib;
using Newtonsoft.Json.Linq;
using RestSharp;
using System.Net;

namespace lanleRa.ConnectorLib;

/// <summary>
/// Holds JSON paths, evaluated with Newtonsoft SelectToken against the parsed response body, for
/// the error message and its description.
/// </summary>
public class JsonPathErrorExtractor
{
    /// <summary>
    /// JSON path to the error property (e.g., "errors[0].message")
    /// </summary>
    public string? ErrorPath { get; set; }

    /// <summary>
    /// JSON path to the description property
    /// </summary>
    public string? DescriptionPath { get; set; }
}

/// <summary>
/// Settings read by RestErrorHandler; the defaults enable handling, detect errors by status code
/// and suppress logging for 401 and 429.
/// </summary>
public class ErrorHandlingOptions
{
    /// <summary>
    /// Enable or disable automatic error handling
    /// </summary>
    public bool Enabled { get; set; } = true;

    /// <summary>
    /// Custom error detection function
    /// </summary>
    public Func<RestResponse, bool>? IsError { get; set; }

    /// <summary>
    /// Status codes that should not be logged (e.g., expected errors)
    /// </summary>
    public HashSet<HttpStatusCode> NonLoggingStatusCodes { get; set; } =
    [
        HttpStatusCode.Unauthorized,
        HttpStatusCode.TooManyRequests
    ];

    /// <summary>
    /// Custom error extractor for API-specific error formats
    /// </summary>
    public Func<RestResponse, ConnectorException>? CustomErrorExtractor { get; set; }

    /// <summary>
    /// JSON path settings for extracting error information (alternative to CustomErrorExtractor)
    /// </summary>
    public JsonPathErrorExtractor? JsonPathErrorExtractor { get; set; }
}

public static class RestErrorHandler
{
    public static void ValidateResponse(RestResponse response, RestClient client, ErrorHandlingOptions options)
    {
        if (!options.Enabled)
            return;

        // IsError, when set, fully replaces the status-code test, so a 200 response can count as
        // an error or a 500 can be let through.
        var hasError = options.IsError?.Invoke(response) ?? !response.IsSuccessStatusCode;

        if (!hasError)
            return;

        // The built exception is thrown, so control returns to the caller only for responses
        // judged successful or when handling is disabled.
        throw HandleError(client, response, options);
    }

    private static ConnectorException HandleError(RestClient client, RestResponse response, ErrorHandlingOptions options)
    {
        // Handle connection errors (statusCode = 0)
        if (response.StatusCode == 0 || !string.IsNullOrEmpty(response.ErrorMessage))
        {
            // A status code of 0 or any transport error message wins over all extractors; such
            // exceptions keep ErrorNumber 0 and ShouldLog true.
            return new ConnectorException(
                !string.IsNullOrEmpty(response.ErrorMessage)
                    ? response.ErrorMessage
                    : "Unable to connect to the service",
                response,
                client
            );
        }

        // Try custom error extractor first
        if (options.CustomErrorExtractor != null)
        {
            try
            {
                var customError = options.CustomErrorExtractor(response);

                if (customError != null)
                {
                    // The extractor sees only the response, so client and response are attached
                    // here; an exception thrown by the extractor is swallowed like a null result.
                    customError.Client = client;
                    customError.Response = response;

                    return customError;
                }
            }
            catch
            {
                // Fall through to next extraction method
            }
        }

        // Try JSON path extraction
        if (options.JsonPathErrorExtractor != null)
        {
            try
            {
                // Unlike the default path, this and the custom stage never consult
                // NonLoggingStatusCodes, so their exceptions keep ShouldLog true.
                var jsonError = ExtractJsonPathError(response, options.JsonPathErrorExtractor);
                if (jsonError != null)
                {
                    jsonError.Client = client;
                    jsonError.Response = response;
                    return jsonError;
                }
            }
            catch
            {
                // Fall through to next extraction method
            }
        }

        // Default error extraction
        return ExtractDefaultError(client, response, options);
    }

    private static ConnectorException ExtractDefaultError(RestClient client, RestResponse response,
        ErrorHandlingOptions options)
    {
        var errorNumber = (int)response.StatusCode;

        var errorMessage =
            !string.IsNullOrWhiteSpace(response.StatusDescription) ? response.StatusDescription :
            !string.IsNullOrWhiteSpace(response.ErrorMessage) ? response.ErrorMessage :
            "An unexpected error occurred while processing the response";

        // Extract description from response content
        var description = GetErrorDescription(response);

        // Determine if this error should be logged
        var shouldLog = !options.NonLoggingStatusCodes.Contains(response.StatusCode);

        // ShouldLog is false only for status codes listed in NonLoggingStatusCodes, by default 401
        // and 429; ErrorNumber is the numeric status, e.g. 404.
        return new ConnectorException(errorMessage, response, client, errorNumber, description)
        {
            ShouldLog = shouldLog
        };
    }

    private static string GetErrorDescription(RestResponse response)
    {
        if (!string.IsNullOrEmpty(response.ErrorMessage))
        {
            return Truncate(response.ErrorMessage, 2000);
        }

        if (string.IsNullOrEmpty(response.Content))
        {
            return "Server returned an empty error response";
        }

        return Truncate(response.Content, 2000);
    }

    private static string Truncate(string content, int maxLength)
    {
        // For a 2500-character body this yields the first 2000 characters followed by "...
        // (truncated)"; shorter bodies are returned as is.
        return content.Length > maxLength
            ? $"{content.AsSpan(0, maxLength)}... (truncated)"
            : content;
    }

    private static ConnectorException? ExtractJsonPathError(RestResponse response,
        JsonPathErrorExtractor extractor)
    {
        if (string.IsNullOrEmpty(response.Content))
            return null;

        try
        {
            // A body that is not valid JSON throws here and is caught below, returning null so
            // HandleError falls back to the default error.
            var json = JToken.Parse(response.Content);

            string? errorPath = null;
            string? descriptionPath = null;

            if (!string.IsNullOrEmpty(extractor.ErrorPath))
                errorPath = json.SelectToken(extractor.ErrorPath)?.ToString();

            if (!string.IsNullOrEmpty(extractor.DescriptionPath))
                descriptionPath = json.SelectToken(extractor.DescriptionPath)?.ToString();

            if (string.IsNullOrEmpty(errorPath) && string.IsNullOrEmpty(descriptionPath))
                return null;

            // If only the description path matched and the error token was absent, the message
            // falls back to "Error".
            return new ConnectorException(
                errorPath ?? "Error",
                description: descriptionPath
            );
        }
        catch
        {
            return null;
        }
    }
}
