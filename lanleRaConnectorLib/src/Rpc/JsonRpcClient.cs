/*
 * Abstract JSON-RPC client built on the REST base that attaches a cached session to every call.
 * Invoke gets or creates a session through EnsureAuthenticated, then Send clones the request,
 * injects the session and posts it. If the subclass judges the error to be an expired session, the
 * cached entry is dropped and the call is authenticated and sent once more. Subclasses decide how
 * sessions are keyed, requested, parsed, injected and recognised as expired, and how error
 * envelopes become exceptions.
 */
using System.Collections.Concurrent;
using System.Text.Json.Nodes;
using lanleRa.ConnectorLib.Rest;
using lanleRa.Microservice.Shared.Request;
using RestSharp;

namespace lanleRa.ConnectorLib.Rpc;

public abstract class JsonRpcClient<TSession> : SellarioRestClient where TSession : class
{
    /// <summary>
    /// Static in a generic class, so one cache exists per closed TSession type and is shared by
    /// every instance and subclass using it; SessionKey must tell sessions apart.
    /// </summary>
    private static readonly ConcurrentDictionary<string, TSession> _sessions = new();
    protected abstract string ConnectorName { get; }

    protected JsonRpcClient(SellarioRestClientOptions options, BaseRequest request) : base(options)
    {
        Request = request;
    }

    protected BaseRequest Request { get; }

    protected virtual string ResultKey => "result";

    protected abstract string SessionKey(GenericJsonRpcRequest request);
    protected abstract GenericJsonRpcRequest BuildAuthRequest(GenericJsonRpcRequest forRequest);
    protected abstract TSession ParseSession(JsonObject authResult);
    protected abstract void InjectSession(GenericJsonRpcRequest request, TSession session);
    protected abstract bool IsSessionExpired(ConnectorException error);
    protected abstract ConnectorException BuildError(JsonObject envelope);

    protected virtual void OnAuthenticated(TSession session)
    {
    }

    public async Task<string> Invoke(GenericJsonRpcRequest request, CancellationToken ct = default)
    {
        var session = await EnsureAuthenticated(request, ct);

        try
        {
            return await Send(request, session, ct);
        }
        catch (ConnectorException ex) when (IsSessionExpired(ex))
        {
            InvalidateSession(request);
            session = await EnsureAuthenticated(request, ct);

            return await Send(request, session, ct);
        }
    }

    protected Task<TSession> GetSessionAsync(GenericJsonRpcRequest request, CancellationToken ct = default)
    {
        return EnsureAuthenticated(request, ct);
    }

    private async Task<string> Send(GenericJsonRpcRequest request, TSession session, CancellationToken ct)
    {
        // Injecting into a copy leaves the caller's request untouched, so the retry starts from
        // clean params.
        var outbound = request.Clone();
        InjectSession(outbound, session);

        var result = await Query(outbound.ToRestRequest(), cancellationToken: ct);

        var content = result.Content ?? throw new ConnectorException(ConnectorName, $"Empty response for method '{request.Method}'.");
        // An error envelope in a 200 reply is raised, so Invoke can see an expired session.
        return JsonNode.Parse(content) is JsonObject root && root["error"] is JsonObject ? throw BuildError(root) : content;
    }

    private async Task<TSession> EnsureAuthenticated(GenericJsonRpcRequest request, CancellationToken ct)
    {
        var key = SessionKey(request);

        // Two calls that miss the cache at once each authenticate; the later store replaces the
        // earlier one.
        if (_sessions.TryGetValue(key, out var cached))
            return cached;

        var authRequest = BuildAuthRequest(request);
        var response = await Query(authRequest.ToRestRequest(), cancellationToken: ct);
        var result = ParseResult(response.Content, authRequest.Method);
        var session = ParseSession(result);

        _sessions[key] = session;
        // The session is stored before the hook runs, so the hook can already rely on the cache.
        OnAuthenticated(session);

        return session;
    }

    private void InvalidateSession(GenericJsonRpcRequest request)
    {
        _sessions.TryRemove(SessionKey(request), out _);
    }

    protected JsonObject ParseResult(string? content, string method)
    {
        if (string.IsNullOrEmpty(content))
            throw new ConnectorException(ConnectorName, $"Empty response from '{method}'.");

        JsonObject root;
        // Every parse failure, including a null or non-object root, is turned into a
        // ConnectorException by the bare catch.
        try
        {
            root = JsonNode.Parse(content)?.AsObject() ??
                   throw new FormatException("The response is not a JSON object.");
        }
        catch
        {
            throw new ConnectorException(ConnectorName, $"Unparseable response from '{method}'.");
        }

        // The error member is checked first, so an envelope carrying both error and result is
        // treated as a failure.
        if (root["error"] is JsonObject)
            throw BuildError(root);

        // The result must be a JSON object; an array, scalar or missing value throws. ResultKey
        // can be overridden per protocol.
        return root[ResultKey] as JsonObject
               ?? throw new ConnectorException(ConnectorName, $"'{method}' response missing object '{ResultKey}'.");
    }
}
