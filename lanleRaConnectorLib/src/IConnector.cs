using lanleRa.Microservice.Shared.CustomRest;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.ConnectorLib;

/// <summary>
/// The operations a connector exposes. ConnectorBase gives every one a default.
/// </summary>
public interface IConnector
{
    Task<ValidateResponse> Validate(ValidateRequest request);
    Task<object> Metadata(MetadataRequest request);
    Task<QueryResponse> Query(QueryRequest request);
    Task<QueryResponse> Search(SearchRequest request);
    Task<ActionResponse> Action(ActionRequest request);
    Task<EntityMetadataResponse> ValidateAdditionalList(BaseRequest request);
    Task<QueryResponse> RestQuery(RestQuery request);
    Task<ActionResponse> RestAction(RestActionRequest request);
    Task<FileContentResponse> Download(DownloadFileRequest request);
    Task<QueryBuilderResponse> QueryBuilder(QueryBuilderRequest request);
    Task<ValidateResponse> ValidateCalculation(ValidateCalculationRequest request);
    Task<ValidateResponse> ValidateScript(ValidateScriptRequest request);
    Task<ErrorResponse> CreateExternalDataSource(CreateDataSourceRequest request);
    Task<CountResponse> Count(QueryRequest request);
    Task<SplitQueryResponse> SplitQuery(SplitQueryRequest request);
    Task<string?> Script(QueryRequest request);
    Task<DirectoryResponse> GetDirectoryEntries(DirectoryEntriesRequest request);
    Task<ConnectorUploadSessionResponse> CreateUploadSession(string fileName, int fileSize, ConnectorUploadRequest baseRequest);
    Task<BaseResponse> Upload(ConnectorFile file, ConnectorUploadRequest baseRequest);
    Task<ChatUploadResponse?> ChatUpload(ChatUploadRequest uploadRequest);
    Task<ChatCleanupResponse?> CleanChat(ChatCleanupRequest cleanupRequest);
    Task<ChatCompletionResponse> RunChatCompletion(ChatCompletionRequest request);
    Task<RunIntegrationResponse> RunIntegration(RunIntegrationRequest request);
    Task<SendMessageResponse?> SendMessage(IReadOnlyList<ConnectorFile> attachments, SendMessageRequest request);
    Task<GetMessageRecipientResponse> GetMessageRecipients(GetMessageRecipientRequest request);
    Task<ExportTelemetryResponse> ExportTelemetry(ExportTelemetryRequest request);
    Task<TrackingResponse?> Tracking(TrackingRequest request);
}
