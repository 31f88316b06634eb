/*
 * Decorates an IConnector so that each of its operations except Tracking passes through an ordered
 * list of middleware before reaching the wrapped connector. Every public method hands its request
 * and a deferred call to the inner connector to InvokeAsync, which nests the middleware around
 * that call afresh on each invocation. The first middleware given is the outermost: it runs first
 * and decides whether and when the rest of the chain, and finally the inner connector, runs.
 * Middleware and the inner call share the same request object, so changes a middleware makes to it
 * are seen by everything after it.
 */
using lanleRa.Microservice.Shared;
using lanleRa.Microservice.Shared.CustomRest;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.ConnectorLib;

public sealed class ConnectorPipeline : IConnector
{
    /// <summary>
    /// The connector that does the actual work; a wrapped call reaches it only if every middleware
    /// calls its successor.
    /// </summary>
    private readonly IConnector _inner;
    private readonly IConnectorMiddleware[] _middleware;

    public ConnectorPipeline(IConnector inner, params IConnectorMiddleware[] middleware)
    {
        ArgumentNullException.ThrowIfNull(inner);
        ArgumentNullException.ThrowIfNull(middleware);

        _inner = inner;
        // ToArray gives the pipeline its own copy, so later edits to the array the caller passed
        // do not change the chain.
        _middleware = middleware.ToArray();
    }

    public Task<ValidateResponse> Validate(ValidateRequest request)
    {
        // The lambda defers the inner call so it runs only when the last middleware invokes its
        // successor.
        return InvokeAsync(request, () => _inner.Validate(request));
    }

    public Task<object> Metadata(MetadataRequest request)
    {
        return InvokeAsync(request, () => _inner.Metadata(request));
    }

    public Task<QueryResponse> Query(QueryRequest request)
    {
        return InvokeAsync(request, () => _inner.Query(request));
    }

    public Task<QueryResponse> Search(SearchRequest request)
    {
        return InvokeAsync(request, () => _inner.Search(request));
    }

    public Task<ActionResponse> Action(ActionRequest request)
    {
        return InvokeAsync(request, () => _inner.Action(request));
    }

    public Task<EntityMetadataResponse> ValidateAdditionalList(BaseRequest request)
    {
        return InvokeAsync(request, () => _inner.ValidateAdditionalList(request));
    }

    public Task<QueryResponse> RestQuery(RestQuery request)
    {
        return InvokeAsync(request, () => _inner.RestQuery(request));
    }

    public Task<ActionResponse> RestAction(RestActionRequest request)
    {
        return InvokeAsync(request, () => _inner.RestAction(request));
    }

    public Task<FileContentResponse> Download(DownloadFileRequest request)
    {
        return InvokeAsync(request, () => _inner.Download(request));
    }

    public Task<QueryBuilderResponse> QueryBuilder(QueryBuilderRequest request)
    {
        return InvokeAsync(request, () => _inner.QueryBuilder(request));
    }

    public Task<ValidateResponse> ValidateCalculation(ValidateCalculationRequest request)
    {
        return InvokeAsync(request, () => _inner.ValidateCalculation(request));
    }

    public Task<ValidateResponse> ValidateScript(ValidateScriptRequest request)
    {
        return InvokeAsync(request, () => _inner.ValidateScript(request));
    }

    public Task<ErrorResponse> CreateExternalDataSource(CreateDataSourceRequest request)
    {
        return InvokeAsync(request, () => _inner.CreateExternalDataSource(request));
    }

    public Task<CountResponse> Count(QueryRequest request)
    {
        return InvokeAsync(request, () => _inner.Count(request));
    }

    public Task<SplitQueryResponse> SplitQuery(SplitQueryRequest request)
    {
        return InvokeAsync(request, () => _inner.SplitQuery(request));
    }

    public Task<string?> Script(QueryRequest request)
    {
        return InvokeAsync(request, () => _inner.Script(request));
    }

    public Task<DirectoryResponse> GetDirectoryEntries(DirectoryEntriesRequest request)
    {
        return InvokeAsync(request, () => _inner.GetDirectoryEntries(request));
    }

    public Task<ConnectorUploadSessionResponse> CreateUploadSession(string fileName, int fileSize,
        ConnectorUploadRequest baseRequest)
    {
        // Only baseRequest reaches the middleware; fileName and fileSize travel in the closure and
        // are invisible to it.
        return InvokeAsync(baseRequest, () => _inner.CreateUploadSession(fileName, fileSize, baseRequest));
    }

    public Task<BaseResponse> Upload(ConnectorFile file, ConnectorUploadRequest baseRequest)
    {
        return InvokeAsync(baseRequest, () => _inner.Upload(file, baseRequest));
    }

    public Task<ChatUploadResponse> ChatUpload(ChatUploadRequest uploadRequest)
    {
        return InvokeAsync(uploadRequest, () => _inner.ChatUpload(uploadRequest));
    }

    public Task<ChatCleanupResponse> CleanChat(ChatCleanupRequest cleanupRequest)
    {
        return InvokeAsync(cleanupRequest, () => _inner.CleanChat(cleanupRequest));
    }

    public Task<ChatCompletionResponse> RunChatCompletion(ChatCompletionRequest request)
    {
        return InvokeAsync(request, () => _inner.RunChatCompletion(request));
    }

    public Task<RunIntegrationResponse> RunIntegration(RunIntegrationRequest request)
    {
        return InvokeAsync(request, () => _inner.RunIntegration(request));
    }

    public Task<SendMessageResponse> SendMessage(IReadOnlyList<ConnectorFile> attachments, SendMessageRequest request)
    {
        // Attachments travel only in the closure; middleware sees just the request.
        return InvokeAsync(request, () => _inner.SendMessage(attachments, request));
    }

    public Task<GetMessageRecipientResponse> GetMessageRecipients(GetMessageRecipientRequest request)
    {
        return InvokeAsync(request, () => _inner.GetMessageRecipients(request));
    }

    public Task<ExportTelemetryResponse> ExportTelemetry(ExportTelemetryRequest request)
    {
        return InvokeAsync(request, () => _inner.ExportTelemetry(request));
    }

    public Task<TrackingResponse> Tracking(TrackingRequest request)
    {
        // Tracking goes straight to the inner connector, skipping both the middleware and the
        // request null check.
        return _inner.Tracking(request);
    }

    private Task<TResponse> InvokeAsync<TResponse>(
        BaseRequest request,
        Func<Task<TResponse>> next)
    {
        // Checked before the chain is built, so a null request throws here instead of reaching any
        // middleware.
        ArgumentNullException.ThrowIfNull(request);

        // Build the handler chain from the innermost callable outward.
        for (var i = _middleware.Length - 1; i >= 0; i--)
        {
            var middleware = _middleware[i];
            // Copying the current handler into a fresh local is required: otherwise the lambda
            // would capture next itself, which is reassigned, and each handler would end up
            // calling itself.
            var following = next;
            // With middleware [A, B], the loop first wraps B around the inner call, then A around
            // that, giving A(request, () => B(request, inner)).
            next = () => middleware.InvokeAsync(request, following);
        }

        // With no middleware, next is still the original inner call.
        return next();
    }
}
