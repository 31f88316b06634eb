/*
 * Turns gateway failures (SQL error payloads, HTTP statuses, transport errors, timeouts, protocol
 * errors and user aborts) into one DbException subtype. Each static factory builds a
 * GatewayErrorInfo and hands it to the private constructor. The constructor copies the kind,
 * optional HTTP status, SQL error list and transient flag. The SQL-style properties read only the
 * first entry of Errors and fall back to 0 or "" when the list is empty. Retry decisions rest on
 * IsTransient, which each factory sets when it builds the error.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Net;
using System.Net.Http;
using lanleRa.Gateway.Shared.Models;

namespace lanleRa.Gateway.Client;

public sealed class GatewayDbException : DbException
{
    public GatewayErrorKind Kind { get; }
    public HttpStatusCode? HttpStatusCode { get; }
    public IReadOnlyList<GatewaySqlErrorInfo> Errors { get; }

    /// <summary>
    /// First SQL error number, or 0 when the failure was not a SQL error.
    /// </summary>
    public new int Number => Errors.Count > 0 ? Errors[0].Number : 0;

    /// <summary>
    /// Like Number, these properties read only Errors[0], so the details of any later SQL errors
    /// are reached only through Errors.
    /// </summary>
    public new byte State => Errors.Count > 0 ? Errors[0].State : (byte)0;
    public new byte Class => Errors.Count > 0 ? Errors[0].Class : (byte)0;
    public new int LineNumber => Errors.Count > 0 ? Errors[0].LineNumber : 0;
    public new string Server => Errors.Count > 0 ? Errors[0].Server : "";
    public new string Procedure => Errors.Count > 0 ? Errors[0].Procedure : "";
    /// <summary>
    /// Read-only and set once in the constructor, so the transient classification cannot change
    /// after the exception is built.
    /// </summary>
    public override bool IsTransient { get; }

    /// <summary>
    /// True when the owning connection can prove the request never reached the server (for example a refused TCP
    /// connect or a failed TLS handshake).
    /// </summary>
    internal bool IsKnownUndelivered { get; set; }

    private GatewayDbException(GatewayErrorInfo error, Exception? innerException = null) : base(error.Message, innerException)
    {
        Kind = error.Kind;
        // The int is cast straight to the enum, so a status with no named member still keeps its
        // numeric value; a missing status stays null.
        HttpStatusCode = error.HttpStatusCode.HasValue ? (HttpStatusCode)error.HttpStatusCode.Value : default(HttpStatusCode?);
        // A null list becomes an empty array, so the first-error properties can test Count without
        // a null check.
        Errors = error.Errors ?? Array.Empty<GatewaySqlErrorInfo>();
        IsTransient = error.IsTransient;
        // An HResult of 0 in the error info leaves the base exception's default in place; only
        // non-zero codes override it.
        if (error.HResult != 0)
        {
            HResult = error.HResult;
        }
    }

    internal static GatewayDbException FromGatewayError(GatewayErrorInfo error, Exception? innerException = null)
        => new GatewayDbException(error, innerException);

    /// <summary>
    /// A blank message is replaced by generated text; for example, 503 gives "Gateway HTTP request
    /// failed with status 503 (ServiceUnavailable).", and IsTransientHttpStatus marks it transient.
    /// </summary>
    internal static GatewayDbException FromHttpStatus(HttpStatusCode statusCode, string message, Exception? innerException = null)
        => new GatewayDbException(GatewayErrorInfo.Create(
            GatewayErrorKind.Http,
            string.IsNullOrWhiteSpace(message)
                ? $"Gateway HTTP request failed with status {(int)statusCode} ({statusCode})."
                : message,
            IsTransientHttpStatus(statusCode),
            (int)statusCode,
            innerException?.HResult ?? 0), innerException);

    internal static GatewayDbException FromHttpRequestException(HttpRequestException ex)
    {
        // With a status code, the exception follows the normal status path. Without one, it is
        // classed as a transient Http error that keeps the exception's own HResult.
        if (ex.StatusCode.HasValue)
        {
            return FromHttpStatus(ex.StatusCode.Value, ex.Message, ex);
        }

        return new GatewayDbException(GatewayErrorInfo.Create(
            GatewayErrorKind.Http,
            ex.Message,
            isTransient: true,
            hResult: ex.HResult), ex);
    }

    /// <summary>
    /// Protocol errors are always non-transient, so callers that check IsTransient will not repeat
    /// them.
    /// </summary>
    internal static GatewayDbException FromProtocol(string message, Exception? innerException = null)
        => new GatewayDbException(GatewayErrorInfo.Create(
            GatewayErrorKind.Protocol,
            message,
            isTransient: false,
            hResult: innerException?.HResult ?? 0), innerException);

    internal static GatewayDbException FromHttpClientTimeout(Exception innerException)
        => new GatewayDbException(GatewayErrorInfo.Create(
            GatewayErrorKind.Http,
            "Gateway HTTP request timed out (HttpClient.Timeout elapsed).",
            isTransient: true,
            hResult: innerException.HResult), innerException);

    /// <summary>
    /// No inner exception is attached. The idle time is shown with at most one decimal place, so 30
    /// seconds prints "30s" and 1.5 seconds prints "1.5s".
    /// </summary>
    internal static GatewayDbException FromReadTimeout(TimeSpan idle)
        => new GatewayDbException(GatewayErrorInfo.Create(
            GatewayErrorKind.Http,
            $"Gateway stopped responding mid-result-set (no data for {idle.TotalSeconds:0.#}s).",
            isTransient: true));

    /// <summary>
    /// The operation text goes between "failed " and ": ", so "while reading" gives "Gateway
    /// connection failed while reading: " followed by the inner message.
    /// </summary>
    internal static GatewayDbException FromTransport(string operation, Exception innerException)
        => new GatewayDbException(GatewayErrorInfo.Create(
            GatewayErrorKind.Http,
            "Gateway connection failed " + operation + ": " + innerException.Message,
            isTransient: true,
            hResult: innerException.HResult), innerException);

    /// <summary>
    /// Only the kind and message are given; transience and HResult come from
    /// GatewayErrorInfo.Create's defaults.
    /// </summary>
    internal static GatewayDbException FromBulkAbort()
        => new GatewayDbException(GatewayErrorInfo.Create(GatewayErrorKind.User, "Operation cancelled by user."));

    /// <summary>
    /// Only 408, 429, 502, 503 and 504 count as transient; any other status, such as 500, does not.
    /// </summary>
    internal static bool IsTransientHttpStatus(HttpStatusCode statusCode)
        => statusCode is
            System.Net.HttpStatusCode.RequestTimeout or
            System.Net.HttpStatusCode.TooManyRequests or
            System.Net.HttpStatusCode.BadGateway or
            System.Net.HttpStatusCode.ServiceUnavailable or
            System.Net.HttpStatusCode.GatewayTimeout;
}
