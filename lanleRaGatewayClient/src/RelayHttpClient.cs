/*
 * Sends database commands, pings, transaction control and bulk-copy requests to a gateway as HTTP
 * POSTs with MessagePack bodies, and decodes the replies. Each request links the caller's token
 * with a local deadline derived from the command timeout through GatewayTimeouts, and SetAuth
 * attaches the shared Basic credential and signing key. Failures come out as
 * OperationCanceledException when the caller's token was cancelled and as GatewayDbException
 * otherwise. Non-query, scalar and ping buffer the whole body through PostAndReadAsync, while the
 * reader path streams frames and hands the open response to ExecuteReaderResponse. Bulk copy runs
 * as begin, then chunks, then end, tied together by the session id that begin returns.
 */
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Buffers;
using MessagePack;
using lanleRa.Gateway.Client;
using System.Data;
using lanleRa.Gateway.Shared.Models;
using lanleRa.Gateway.Shared;


namespace lanleRa.Gateway.Client;

/// <summary>
/// Sends HTTP requests to the Gateway with Basic Auth and handles binary response decoding.
/// </summary>
internal sealed class RelayHttpClient : IDisposable
{
    /// <summary>
    /// Injected client used for every request; Dispose disposes it, so the instance must not be
    /// shared with code that outlives this object.
    /// </summary>
    private readonly HttpClient _http;
    /// <summary>
    /// Decoded from the enrollment token and sent unchanged as the X-Command-Signing-Key header on
    /// each request by SetAuth.
    /// </summary>
    private readonly string _commandSigningKey;
    /// <summary>
    /// Built once in the constructor and assigned to every request, so credentials are encoded a
    /// single time.
    /// </summary>
    private readonly AuthenticationHeaderValue _authHeader;
    /// <summary>
    /// Passed to GatewayTimeouts.ResolveCommandTimeoutSeconds as the default alongside the caller's
    /// value and the effective ceiling.
    /// </summary>
    private readonly int _defaultCommandTimeoutSeconds;

    internal RelayHttpClient(string serverUrl, string enrollmentToken, HttpClient http, int defaultCommandTimeoutSeconds = 30)
    {
        var token = EnrollmentTokenDecoder.Decode(enrollmentToken);
        ServerUrl                 = serverUrl.TrimEnd('/');
        _commandSigningKey        = token.CommandSigningKey;
        _http                     = http;
        _defaultCommandTimeoutSeconds = defaultCommandTimeoutSeconds;
        // Standard Basic scheme: base64 of the UTF-8 text "clientId:clientSecret".
        _authHeader               = new AuthenticationHeaderValue(
            "Basic",
            Convert.ToBase64String(Encoding.UTF8.GetBytes($"{token.ClientId}:{token.ClientSecret}")));
    }

    /// <summary>
    /// Never ends in a slash, because the constructor trims them.
    /// </summary>
    internal string ServerUrl { get; }

    /// <summary>
    /// Agent-selected ceiling (seconds) from MaxCommandTimeoutSeconds. Zero or negative ⇒ 3600.
    /// </summary>
    internal int AgentMaxCommandTimeoutSeconds { get; set; }

    /// <summary>
    /// A ceiling of 120 stays 120, while 0 or -5 falls back to
    /// GatewayTimeouts.DefaultMaxCommandTimeoutSeconds.
    /// </summary>
    private int EffectiveMaxSeconds =>
        AgentMaxCommandTimeoutSeconds <= 0 ? GatewayTimeouts.DefaultMaxCommandTimeoutSeconds : AgentMaxCommandTimeoutSeconds;

    /// <summary>Clamp per-call SQL command budget before setting X-Command-Timeout header.</summary>
    private int EffectiveCommandSeconds(int requested) =>
        GatewayTimeouts.ResolveCommandTimeoutSeconds(requested, _defaultCommandTimeoutSeconds, EffectiveMaxSeconds);

    /// <summary>
    /// Local Stage-1 deadline: command budget plus ack grace and HTTP response buffer
    /// (see <see cref="GatewayTimeouts.ClientHttpDeadlineSeconds"/>).
    /// </summary>
    private TimeSpan HttpDeadline(int requestedCommandTimeoutSeconds) =>
        TimeSpan.FromSeconds(GatewayTimeouts.ClientHttpDeadlineSeconds(EffectiveCommandSeconds(requestedCommandTimeoutSeconds)));

    /// <summary>
    /// Returns true when the frame is an info frame, whether or not a dispatcher exists, so callers
    /// can skip it and read the next frame; any other frame returns false and is left for the
    /// caller to parse.
    /// </summary>
    internal static bool TryDispatchInfoFrame(System.Buffers.ReadOnlySequence<byte> msg, Action<GatewayInfoMessageEventArgs>? dispatcher)
    {
        // The sequence is a struct copied into this reader, so the caller's msg is not advanced
        // and can still be parsed as a schema, error or result after a false return.
        var reader = new MessagePackReader(msg);
        if (!MsgPack.TryReadInfoFrame(ref reader, out int messageNumber, out byte state, out byte classByte,
                out int lineNumber, out string procedure, out string server, out string message))
            return false;
        // With no dispatcher the frame still counts as consumed and its message is dropped.
        if (dispatcher != null)
        {
            // Each frame is wrapped in a one-element array, so every info frame produces its own
            // event.
            var args = InfoMessageHelper.Build(new[] { new InfoMessageHelper.InfoFrameData(messageNumber, state, classByte, lineNumber, procedure, server, message) });
            dispatcher(args);
        }
        return true;
    }

    /// <summary>
    /// Executes a SQL reader request and returns schema plus a streaming row enumerator.
    /// The returned response holds the HTTP connection until enumeration completes or the response is disposed.
    /// </summary>
    internal async Task<ExecuteReaderResponse> ExecuteReaderAsync(
        string sql,
        string database,
        DbParamDef[]? parameters = null,
        CommandType commandType = CommandType.Text,
        string? transactionId = null,
        int commandTimeoutSeconds = 0,
        int behaviorFlags = (int)CommandBehavior.Default,
        bool fireInfoMessageEventOnUserErrors = false,
        Action<GatewayInfoMessageEventArgs>? infoMessageDispatcher = null,
        CancellationToken commandToken = default,
        CancellationToken ct = default)
    {
        // Clamped once and used both for the header and for the budget handed to
        // ExecuteReaderResponse; the request body below still carries the unclamped
        // commandTimeoutSeconds.
        var effectiveCommandSeconds = EffectiveCommandSeconds(commandTimeoutSeconds);
        // This deadline covers only the setup phase up to the first record: both sources are
        // disposed in finally when the method returns, so later row enumeration relies on
        // commandToken and the TimeSpan given to ExecuteReaderResponse.
        var timeoutCts = new CancellationTokenSource(HttpDeadline(commandTimeoutSeconds));
        var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(ct, timeoutCts.Token);
        var effectiveCt = linkedCts.Token;
        // Declared outside try so that finally can dispose it on every path except a successful
        // handoff.
        HttpResponseMessage? response = null;

        try
        {
            var body = MsgPack.SerializeRequest(sql, database, parameters ?? [], (int)commandType, commandTimeoutSeconds, behaviorFlags, fireInfoMessageEventOnUserErrors);
            using var req = new HttpRequestMessage(HttpMethod.Post, $"{ServerUrl}/api/db-execute");
            req.Content = new ByteArrayContent(body);
            req.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            SetAuth(req);
            req.Headers.Add(CommandTimeoutHeader, effectiveCommandSeconds.ToString(System.Globalization.CultureInfo.InvariantCulture));
            if (transactionId != null)
                req.Headers.Add("X-Transaction-Id", transactionId);

            // ResponseHeadersRead returns as soon as headers arrive, so the body can be read frame
            // by frame instead of being buffered whole.
            response = await _http.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, effectiveCt)
                .ConfigureAwait(false);
            // CreateDbExceptionAsync reads the error body; the GatewayDbException it returns
            // passes the first catch unchanged.
            if (!response.IsSuccessStatusCode)
                throw await CreateDbExceptionAsync(response, effectiveCt).ConfigureAwait(false);

            var stream = await response.Content.ReadAsStreamAsync(effectiveCt).ConfigureAwait(false);
            var msgReader = new MessagePackStreamReader(stream);

            // Info frames may come ahead of the schema, so this first frame is not assumed to be
            // the schema.
            var schemaMsg = await msgReader.ReadAsync(effectiveCt).ConfigureAwait(false);
            if (!schemaMsg.HasValue)
                throw GatewayDbException.FromProtocol("Gateway returned an empty response.", innerException: null);

            var firstMsg = schemaMsg.Value;
            // Skips and dispatches info frames until a non-info frame arrives; running out of
            // frames first is a protocol error.
            while (TryDispatchInfoFrame(firstMsg, infoMessageDispatcher))
            {
                var nextMsg = await msgReader.ReadAsync(effectiveCt).ConfigureAwait(false);
                if (!nextMsg.HasValue)
                    throw GatewayDbException.FromProtocol("Gateway response ended before schema.", innerException: null);
                firstMsg = nextMsg.Value;
            }

            // The gateway can send an error frame in place of the schema.
            if (MsgPack.TryReadGatewayError(firstMsg, out var schemaError))
                throw GatewayDbException.FromGatewayError(schemaError!, innerException: null);

            var schema = MsgPack.ReadSchema(firstMsg);

            // Async path must prime the first record so Read/NextResult match SqlDataReader.
            var firstRecordMsg = await msgReader.ReadAsync(effectiveCt).ConfigureAwait(false);
            // Info frames between the schema and the first row are dispatched here; if the stream
            // ends, firstRecordMsg stays null and is passed on as a reader with no rows.
            while (firstRecordMsg.HasValue && TryDispatchInfoFrame(firstRecordMsg.Value, infoMessageDispatcher))
                firstRecordMsg = await msgReader.ReadAsync(effectiveCt).ConfigureAwait(false);
            // An error sent before any row is raised now rather than on the first Read.
            if (firstRecordMsg.HasValue && MsgPack.TryReadGatewayError(firstRecordMsg.Value, out var firstRecordError))
                throw GatewayDbException.FromGatewayError(firstRecordError!, innerException: null);

            var ownedResponse = response;
            response = null; // Transfer ownership to ExecuteReaderResponse.
            // The reader gets commandToken rather than ct, together with the clamped seconds as
            // its own time budget.
            return new ExecuteReaderResponse(
                schema, msgReader, ownedResponse,
                firstRecordMsg,
                commandToken,
                infoMessageDispatcher,
                TimeSpan.FromSeconds(effectiveCommandSeconds));
        }
        catch (GatewayDbException)
        {
            throw;
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            // The caller cancelled, so the cancellation surfaces unchanged with the caller's
            // token.
            throw;
        }
        catch (Exception) when (ct.IsCancellationRequested)
        {
            // Any other failure while the caller's token is cancelled, such as an I/O error from
            // an aborted stream, is reported as cancellation rather than as a gateway fault.
            throw new OperationCanceledException(ct);
        }
        catch (OperationCanceledException ex)
        {
            // Reached only when ct is not cancelled, so the cancellation came from the local
            // deadline or from HttpClient itself and is reported as a timeout.
            throw GatewayDbException.FromHttpClientTimeout(ex);
        }
        catch (HttpRequestException ex)
        {
            // Transport failures such as refused connections or DNS errors become gateway
            // exceptions.
            throw GatewayDbException.FromHttpRequestException(ex);
        }
        catch (NotSupportedException)
        {
            // NotSupportedException and InvalidOperationException are rethrown unwrapped; they
            // must stay ahead of the catch-all, which would otherwise wrap them as protocol
            // errors.
            throw;
        }
        catch (InvalidOperationException)
        {
            throw;
        }
        catch (Exception ex)
        {
            // Anything left, for example a MessagePack decoding failure, is wrapped as a protocol
            // error that keeps the original message.
            throw GatewayDbException.FromProtocol("Gateway reader response failed: " + ex.Message, ex);
        }
        finally
        {
            // Ownership is released only when ExecuteReaderResponse is created. Any other
            // path (exception, failed status) must not leak the HttpResponseMessage.
            response?.Dispose();
            // Linked source is disposed before the timeout source it listens to.
            linkedCts.Dispose();
            timeoutCts.Dispose();
        }
    }

    /// <summary>Executes a SQL non-query and returns records affected and any parameter values.</summary>
    internal async Task<int> ExecuteNonQueryAsync(
        string sql,
        string database,
        DbParamDef[]? parameters = null,
        CommandType commandType = CommandType.Text,
        string? transactionId = null,
        int commandTimeoutSeconds = 0,
        bool fireInfoMessageEventOnUserErrors = false,
        Action<GatewayInfoMessageEventArgs>? infoMessageDispatcher = null,
        CancellationToken ct = default)
    {
        // The whole body is buffered by PostAndReadAsync, which already applies the deadline and
        // maps HTTP and transport errors, so this method only parses frames.
        try
        {
            // Behavior flags are fixed at 0 because no reader behavior applies to a non-query.
            var body = MsgPack.SerializeRequest(sql, database, parameters ?? [], (int)commandType, commandTimeoutSeconds, 0, fireInfoMessageEventOnUserErrors);
            // The default of 0 still sends X-Command-Timeout, since PostAndReadAsync omits that
            // header only for negative values.
            var resBytes = await PostAndReadAsync(
                "/api/db-execute-nonquery", body, transactionId, ct, commandTimeoutSeconds).ConfigureAwait(false);
            using var ms = new MemoryStream(resBytes);
            var reader = new MessagePackStreamReader(ms);
            System.Buffers.ReadOnlySequence<byte>? resMsg;
            // Reads frames until the first non-info frame or the end; for [info, info, result] the
            // dispatcher runs twice and resMsg holds the result frame.
            do { resMsg = await reader.ReadAsync(ct).ConfigureAwait(false); } while (resMsg.HasValue && TryDispatchInfoFrame(resMsg.Value, infoMessageDispatcher));
            if (!resMsg.HasValue)
                throw GatewayDbException.FromProtocol("Gateway returned an empty non-query response.", innerException: null);

            if (MsgPack.TryReadGatewayError(resMsg.Value, out var execError))
                throw GatewayDbException.FromGatewayError(execError!, innerException: null);

            return MsgPack.ReadNonQueryResponse(resMsg.Value, parameters);
        }
        catch (GatewayDbException)
        {
            // GatewayDbException and OperationCanceledException raised by PostAndReadAsync pass
            // these first catches without being wrapped again.
            throw;
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            throw;
        }
        catch (NotSupportedException)
        {
            throw;
        }
        catch (InvalidOperationException)
        {
            throw;
        }
        catch (Exception ex)
        {
            // Decoding failures in the buffered frames end up here as protocol errors.
            throw GatewayDbException.FromProtocol("Gateway non-query response failed: " + ex.Message, ex);
        }
    }

    /// <summary>Executes a SQL scalar query and returns the first column of the first row, or null if DBNull.</summary>
    /// <param name="scalarDecoder">Optional type-specific decoder; if null, uses the runtime-typed decoder.</param>
    internal async Task<object?> ExecuteScalarAsync(
        string sql,
        string database,
        DbParamDef[]? parameters = null,
        CommandType commandType = CommandType.Text,
        string? transactionId = null,
        int commandTimeoutSeconds = 0,
        bool fireInfoMessageEventOnUserErrors = false,
        Action<GatewayInfoMessageEventArgs>? infoMessageDispatcher = null,
        CancellationToken ct = default,
        MsgPack.ValueDecoder? scalarDecoder = null)
    {
        try
        {
            // Same framing as the non-query path: behavior flags 0, the whole body buffered, and
            // info frames skipped before the result frame.
            var body = MsgPack.SerializeRequest(sql, database, parameters ?? [], (int)commandType, commandTimeoutSeconds, 0, fireInfoMessageEventOnUserErrors);
            var resBytes = await PostAndReadAsync(
                "/api/db-execute-scalar", body, transactionId, ct, commandTimeoutSeconds).ConfigureAwait(false);
            using var ms = new MemoryStream(resBytes);
            var reader = new MessagePackStreamReader(ms);
            System.Buffers.ReadOnlySequence<byte>? resMsg;
            // For [info, result] the dispatcher runs once and resMsg holds the result; an empty
            // body leaves resMsg null.
            do { resMsg = await reader.ReadAsync(ct).ConfigureAwait(false); } while (resMsg.HasValue && TryDispatchInfoFrame(resMsg.Value, infoMessageDispatcher));
            if (!resMsg.HasValue)
                throw GatewayDbException.FromProtocol("Gateway returned an empty scalar response.", innerException: null);

            // An error frame in the result position is raised as the gateway's own error.
            if (MsgPack.TryReadGatewayError(resMsg.Value, out var scalarError))
                throw GatewayDbException.FromGatewayError(scalarError!, innerException: null);

            // The caller's parameters and optional decoder go to the result decoder together with
            // the frame.
            return MsgPack.ReadScalarResponse(resMsg.Value, parameters, scalarDecoder);
        }
        catch (GatewayDbException)
        {
            // Errors already shaped by PostAndReadAsync are rethrown here unchanged.
            throw;
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            throw;
        }
        catch (NotSupportedException)
        {
            throw;
        }
        catch (InvalidOperationException)
        {
            throw;
        }
        catch (Exception ex)
        {
            // Decoding failures in the buffered frames are wrapped as protocol errors that keep
            // the original message.
            throw GatewayDbException.FromProtocol("Gateway scalar response failed: " + ex.Message, ex);
        }
    }

    /// <summary>Sends a ping command and returns the Ready response with SQL Server version and database name.</summary>
    internal async Task<MsgPack.PingResponse> PingAsync(string database, CancellationToken ct, int connectTimeoutSeconds = -1)
    {
        // Connect timeout semantics:
        //   <0 → caller did not specify a connect timeout; use the default HTTP deadline
        //    0 → disable connection timeout (Timeout.InfiniteTimeSpan)
        //   >0 → enforce that exact number of seconds as the HTTP ping deadline
        var pingDeadline = connectTimeoutSeconds < 0
            ? (TimeSpan?)null          // PostAndReadAsync falls back to HttpDeadline
            : connectTimeoutSeconds == 0
                ? Timeout.InfiniteTimeSpan
                : TimeSpan.FromSeconds(connectTimeoutSeconds);
        // No command timeout is passed, so PostAndReadAsync uses -1 and sends no X-Command-Timeout
        // header.
        try
        {
            var rawBytes = await PostAndReadAsync(
                "/api/ping", MsgPack.SerializePingRequest(database), null, ct,
                deadlineOverride: pingDeadline).ConfigureAwait(false);
            // The body is decoded as a single ping reply, with no info-frame skipping and no
            // error-frame check.
            return MsgPack.DeserializePingResponse(new System.Buffers.ReadOnlySequence<byte>(rawBytes));
        }
        catch (GatewayDbException)
        {
            throw;
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            throw;
        }
        catch (Exception ex)
        {
            // Unlike the other command paths, this catch-all also wraps NotSupportedException and
            // InvalidOperationException.
            throw GatewayDbException.FromProtocol("Gateway ping failed: " + ex.Message, ex);
        }
    }

    // ── Shared HTTP post/read helper ──────────────────────────────────────────

    /// <summary>
    /// Sends a POST request with timeout and cancellation support, returns buffered response body.
    /// Timeout is configurable: caller provides deadlineOverride
    /// or null to use a safe default (GatewayTimeouts.ClientHttpDeadlineSeconds).
    /// </summary>
    internal async Task<byte[]> PostAndReadAsync(
        string path,
        byte[] body,
        string? transactionId,
        CancellationToken ct,
        int commandTimeoutSeconds = -1,
        TimeSpan? deadlineOverride = null)
    {
        // A non-null override wins over HttpDeadline; Timeout.InfiniteTimeSpan gives a source that
        // never fires. With no override and commandTimeoutSeconds 30, the deadline is
        // HttpDeadline(30).
        var timeoutCts = new CancellationTokenSource(deadlineOverride ?? HttpDeadline(commandTimeoutSeconds));
        var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(ct, timeoutCts.Token);
        var effectiveCt = linkedCts.Token;

        try
        {
            using var req = new HttpRequestMessage(HttpMethod.Post, ServerUrl + path);
            req.Content = new ByteArrayContent(body);
            req.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            SetAuth(req);
            // Negative values omit the header; zero or more are clamped through
            // EffectiveCommandSeconds before sending.
            if (commandTimeoutSeconds >= 0)
                req.Headers.Add(CommandTimeoutHeader, EffectiveCommandSeconds(commandTimeoutSeconds).ToString(System.Globalization.CultureInfo.InvariantCulture));
            if (transactionId != null)
                req.Headers.Add("X-Transaction-Id", transactionId);

            // The response is disposed when the method exits, which is fine because the body is
            // copied into an array first.
            using var response = await _http.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, effectiveCt)
                .ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
                throw await CreateDbExceptionAsync(response, effectiveCt).ConfigureAwait(false);

            return await response.Content.ReadAsByteArrayAsync(effectiveCt).ConfigureAwait(false);
        }
        catch (GatewayDbException)
        {
            throw;
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            throw;
        }
        catch (Exception) when (ct.IsCancellationRequested)
        {
            // A failure while the caller's token is cancelled is reported as cancellation using
            // that token.
            throw new OperationCanceledException(ct);
        }
        catch (OperationCanceledException ex)
        {
            // A cancellation here came from the local deadline or from HttpClient, so it is
            // reported as a timeout.
            throw GatewayDbException.FromHttpClientTimeout(ex);
        }
        catch (HttpRequestException ex)
        {
            throw GatewayDbException.FromHttpRequestException(ex);
        }
        catch (Exception ex)
        {
            // Unexpected failures become protocol errors that keep the original message.
            throw GatewayDbException.FromProtocol("Gateway HTTP response failed: " + ex.Message, ex);
        }
        finally
        {
            linkedCts.Dispose();
            timeoutCts.Dispose();
        }
    }

    /// <summary>
    /// Sends a body-less POST carrying only auth and the transaction id; a success status is all
    /// that is checked and the body is ignored.
    /// </summary>
    internal async Task PostTransactionControlAsync(string path, string transactionId, CancellationToken ct)
    {
        // -1 is handed through EffectiveCommandSeconds into the deadline calculation, and no
        // timeout header is sent.
        var timeoutCts = new CancellationTokenSource(HttpDeadline(-1));
        var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(ct, timeoutCts.Token);
        var effectiveCt = linkedCts.Token;

        try
        {
            using var req = new HttpRequestMessage(HttpMethod.Post, ServerUrl + path);
            SetAuth(req);
            req.Headers.Add("X-Transaction-Id", transactionId);

            // Without a completion option, SendAsync buffers the full response content before
            // returning.
            using var response = await _http.SendAsync(req, effectiveCt).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
                throw await CreateDbExceptionAsync(response, effectiveCt).ConfigureAwait(false);
        }
        catch (GatewayDbException)
        {
            throw;
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            throw;
        }
        catch (Exception) when (ct.IsCancellationRequested)
        {
            throw new OperationCanceledException(ct);
        }
        catch (OperationCanceledException ex)
        {
            throw GatewayDbException.FromHttpClientTimeout(ex);
        }
        catch (HttpRequestException ex)
        {
            throw GatewayDbException.FromHttpRequestException(ex);
        }
        catch (Exception ex)
        {
            // Unexpected failures become protocol errors that keep the original message.
            throw GatewayDbException.FromProtocol("Gateway transaction request failed: " + ex.Message, ex);
        }
        finally
        {
            linkedCts.Dispose();
            timeoutCts.Dispose();
        }
    }

    // ── Bulk copy helpers ─────────────────────────────────────────────────────

    /// <summary>Opens a server-side bulk copy session and returns the session id.</summary>
    internal async Task<string> BulkBeginAsync(byte[] body, string? transactionId, CancellationToken ct, int bulkCopyTimeoutSeconds = -1)
    {
        // The bulk-copy timeout drives both the local deadline and the header, using the same
        // clamping as SQL commands.
        var timeoutCts = new CancellationTokenSource(HttpDeadline(bulkCopyTimeoutSeconds));
        var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(ct, timeoutCts.Token);
        var effectiveCt = linkedCts.Token;

        try
        {
            using var req = new HttpRequestMessage(HttpMethod.Post, ServerUrl + "/api/sql-bulk-begin");
            req.Content = new ByteArrayContent(body);
            req.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            SetAuth(req);
            if (bulkCopyTimeoutSeconds >= 0)
                req.Headers.Add(CommandTimeoutHeader, EffectiveCommandSeconds(bulkCopyTimeoutSeconds).ToString(System.Globalization.CultureInfo.InvariantCulture));
            // The transaction id is sent only at begin; the chunk and end calls identify the work
            // by session id alone.
            if (transactionId != null)
                req.Headers.Add("X-Transaction-Id", transactionId);
            using var response = await _http.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, effectiveCt)
                .ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
                throw await CreateDbExceptionAsync(response, effectiveCt).ConfigureAwait(false);

            var resBytes = await response.Content.ReadAsByteArrayAsync(effectiveCt).ConfigureAwait(false);
            // The returned session id must be passed to BulkChunkAsync and BulkEndAsync, which
            // send it as X-Bulk-Session-Id.
            return MsgPack.DeserializeBulkBeginResponse(new System.Buffers.ReadOnlySequence<byte>(resBytes));
        }
        catch (GatewayDbException) { throw; }
        catch (OperationCanceledException) when (ct.IsCancellationRequested) { throw; }
        catch (Exception) when (ct.IsCancellationRequested) { throw new OperationCanceledException(ct); }
        catch (OperationCanceledException ex) { throw GatewayDbException.FromHttpClientTimeout(ex); }
        catch (HttpRequestException ex) { throw GatewayDbException.FromHttpRequestException(ex); }
        catch (Exception ex) { throw GatewayDbException.FromProtocol("Gateway bulk-begin failed: " + ex.Message, ex); }
        finally
        {
            linkedCts.Dispose();
            timeoutCts.Dispose();
        }
    }

    /// <summary>Sends an all-string row chunk to the server session. Returns cumulative rows processed.</summary>
    internal async Task<long> BulkChunkAsync(string sessionId, byte[] body, CancellationToken ct, int bulkCopyTimeoutSeconds = -1)
    {
        // Each chunk gets its own deadline, so a slow sequence of chunks is not bounded by one
        // overall timer.
        var timeoutCts = new CancellationTokenSource(HttpDeadline(bulkCopyTimeoutSeconds));
        var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(ct, timeoutCts.Token);
        var effectiveCt = linkedCts.Token;

        try
        {
            using var req = new HttpRequestMessage(HttpMethod.Post, ServerUrl + "/api/sql-bulk-chunk");
            req.Content = new ByteArrayContent(body);
            req.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            SetAuth(req);
            if (bulkCopyTimeoutSeconds >= 0)
                req.Headers.Add(CommandTimeoutHeader, EffectiveCommandSeconds(bulkCopyTimeoutSeconds).ToString(System.Globalization.CultureInfo.InvariantCulture));
            // Ties this chunk to the session opened by BulkBeginAsync.
            req.Headers.Add("X-Bulk-Session-Id", sessionId);
            using var response = await _http.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, effectiveCt)
                .ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
                throw await CreateDbExceptionAsync(response, effectiveCt).ConfigureAwait(false);
            var resBytes = await response.Content.ReadAsByteArrayAsync(effectiveCt).ConfigureAwait(false);
            // The decoded count is cumulative for the session, not the number of rows in this
            // chunk.
            return MsgPack.DeserializeBulkChunkResponse(new System.Buffers.ReadOnlySequence<byte>(resBytes));
        }
        catch (GatewayDbException) { throw; }
        catch (OperationCanceledException) when (ct.IsCancellationRequested) { throw; }
        catch (Exception) when (ct.IsCancellationRequested) { throw new OperationCanceledException(ct); }
        catch (OperationCanceledException ex) { throw GatewayDbException.FromHttpClientTimeout(ex); }
        catch (HttpRequestException ex) { throw GatewayDbException.FromHttpRequestException(ex); }
        catch (Exception ex) { throw GatewayDbException.FromProtocol("Gateway bulk-chunk failed: " + ex.Message, ex); }
        finally
        {
            linkedCts.Dispose();
            timeoutCts.Dispose();
        }
    }

    /// <summary>Commits or aborts the server-side bulk copy session. Returns total rows processed.</summary>
    internal async Task<long> BulkEndAsync(string sessionId, bool success, CancellationToken ct, int bulkCopyTimeoutSeconds = -1)
    {
        // The end call gets its own deadline built from the same bulk-copy timeout.
        var timeoutCts = new CancellationTokenSource(HttpDeadline(bulkCopyTimeoutSeconds));
        var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(ct, timeoutCts.Token);
        var effectiveCt = linkedCts.Token;

        try
        {
            // The success flag is the only content of the body.
            var body = MsgPack.SerializeBulkEndRequest(success);
            using var req = new HttpRequestMessage(HttpMethod.Post, ServerUrl + "/api/sql-bulk-end");
            req.Content = new ByteArrayContent(body);
            req.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            SetAuth(req);
            if (bulkCopyTimeoutSeconds >= 0)
                req.Headers.Add(CommandTimeoutHeader, EffectiveCommandSeconds(bulkCopyTimeoutSeconds).ToString(System.Globalization.CultureInfo.InvariantCulture));
            // Identifies the session to finish; the body alone does not name it.
            req.Headers.Add("X-Bulk-Session-Id", sessionId);
            using var response = await _http.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, effectiveCt)
                .ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
                throw await CreateDbExceptionAsync(response, effectiveCt).ConfigureAwait(false);
            var resBytes = await response.Content.ReadAsByteArrayAsync(effectiveCt).ConfigureAwait(false);
            // Decodes the session's total row count from the buffered body.
            return MsgPack.DeserializeBulkEndResponse(new System.Buffers.ReadOnlySequence<byte>(resBytes));
        }
        catch (GatewayDbException) { throw; }
        catch (OperationCanceledException) when (ct.IsCancellationRequested) { throw; }
        catch (Exception) when (ct.IsCancellationRequested) { throw new OperationCanceledException(ct); }
        catch (OperationCanceledException ex) { throw GatewayDbException.FromHttpClientTimeout(ex); }
        catch (HttpRequestException ex) { throw GatewayDbException.FromHttpRequestException(ex); }
        catch (Exception ex) { throw GatewayDbException.FromProtocol("Gateway bulk-end failed: " + ex.Message, ex); }
        finally
        {
            linkedCts.Dispose();
            timeoutCts.Dispose();
        }
    }

    /// <summary>
    /// Prefers a typed JSON error with a known kind; otherwise it builds an error from the HTTP
    /// status and the legacy message text.
    /// </summary>
    private static async Task<GatewayDbException> CreateDbExceptionAsync(
        HttpResponseMessage response,
        CancellationToken ct)
    {
        var body = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
        GatewayDbException ex;
        // A typed envelope whose Kind is Unknown falls through to the status-based path.
        if (TryReadGatewayError(body, out var error) && error!.Kind != GatewayErrorKind.Unknown)
            ex = GatewayDbException.FromGatewayError(error, innerException: null);
        else
            ex = GatewayDbException.FromHttpStatus(response.StatusCode, ReadLegacyError(body), innerException: null);

        // True only for a 503 carrying an X-Command-Undelivered header with a single value equal
        // to "true", case-insensitively; "TRUE" qualifies, while a missing header or two values do
        // not.
        ex.IsKnownUndelivered = response.StatusCode == System.Net.HttpStatusCode.ServiceUnavailable
            && response.Headers.TryGetValues("X-Command-Undelivered", out var values)
            && values.SequenceEqual(new[] { "true" }, StringComparer.OrdinalIgnoreCase);
        return ex;
    }

    /// <summary>
    /// Static so the options are built once and reused for every error body.
    /// </summary>
    private static readonly JsonSerializerOptions _caseInsensitiveOptions = new() { PropertyNameCaseInsensitive = true };

    /// <summary>
    /// Returns false for a blank body, invalid JSON or a JSON null; any exception from
    /// deserialization is swallowed.
    /// </summary>
    private static bool TryReadGatewayError(string body, out GatewayErrorInfo? error)
    {
        error = null;
        if (string.IsNullOrWhiteSpace(body))
            return false;

        try
        {
            error = JsonSerializer.Deserialize<GatewayErrorInfo>(body, _caseInsensitiveOptions);
            return error is not null;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// {"error":"boom"} yields "boom"; a blank body yields the fixed message; plain text or any
    /// other JSON shape is returned as-is.
    /// </summary>
    private static string ReadLegacyError(string body)
    {
        if (string.IsNullOrWhiteSpace(body))
            return "Gateway HTTP request failed.";

        try
        {
            using var doc = JsonDocument.Parse(body);
            if (doc.RootElement.ValueKind == JsonValueKind.Object &&
                doc.RootElement.TryGetProperty("error", out var error) &&
                error.ValueKind == JsonValueKind.String)
                return error.GetString() ?? "Gateway HTTP request failed.";
        }
        catch
        {
            // Keep raw body if the response was not a typed error envelope.
        }

        return body;
    }

    /// <summary>
    /// Shared header name used by every method that sends a command budget.
    /// </summary>
    internal const string CommandTimeoutHeader = "X-Command-Timeout";

    /// <summary>
    /// Adds the signing key with Headers.Add, so each request must pass through this method only
    /// once or the header is duplicated.
    /// </summary>
    private void SetAuth(HttpRequestMessage req)
    {
        req.Headers.Authorization = _authHeader;
        req.Headers.Add("X-Command-Signing-Key", _commandSigningKey);
    }

    /// <summary>
    /// Disposes the injected HttpClient, so no request or open reader response should still be
    /// using it afterwards.
    /// </summary>
    public void Dispose() => _http.Dispose();
}
