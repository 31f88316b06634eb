/*
 * Supplies the default implementation of IConnector that concrete connectors extend, and it holds
 * no state of its own. Validate and Query are abstract, so every subclass must supply them; every
 * other operation is virtual and can be overridden one at a time. Metadata routes a
 * MetadataRequest by its Type to one protected getter and returns that getter's typed response
 * boxed as object. Each default either returns a new empty response or throws
 * NotImplementedException, so a connector behaves as supporting only what it overrides plus those
 * few empty-response defaults.
 */
using lanleRa.Microservice.Shared;
using lanleRa.Microservice.Shared.CustomRest;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.ConnectorLib;

/// <summary>
/// Declares no fields or constructor, so derived connectors share nothing through this base and
/// need no base setup before use.
/// </summary>
public abstract class ConnectorBase : IConnector
{
    /// <summary>
    /// Has no default, so each connector must implement it to compile.
    /// </summary>
    public abstract Task<ValidateResponse> Validate(ValidateRequest request);
    
    /// <summary>
    /// Overriding Query does not make Count or Script work, though they take the same QueryRequest;
    /// their defaults still throw.
    /// </summary>
    public abstract Task<QueryResponse> Query(QueryRequest request);
    
    /// <summary>
    /// Virtual, so a connector may override individual getters and keep this routing, or replace
    /// the routing entirely for custom handling.
    /// </summary>
    public virtual async Task<object> Metadata(MetadataRequest request)
    {
        // Each arm awaits its getter, so an exception from a getter surfaces when the returned
        // task is awaited. For example, Type Entity on a connector that overrides nothing yields
        // an empty EntityMetadataResponse boxed as object, while Type Field faults with
        // NotImplementedException. An enum value with no arm reaches the discard arm, whose
        // message names that value.
        return request.Type switch
        {
            MetadataType.Connector => await GetConnectorMetadata(request),
            MetadataType.Entity => await GetEntityMetadata(request),
            MetadataType.Field => await GetFieldMetadata(request),
            MetadataType.Relationship => await GetRelationshipMetadata(request),
            MetadataType.Action => await GetActionMetadata(request),
            MetadataType.Favorite => await GetFavoriteMetadata(request),
            MetadataType.Company => await GetCompanyMetadata(request),
            MetadataType.Table => await GetTableMetadata(request),
            MetadataType.View => await GetViewMetadata(request),
            MetadataType.Environment => await GetEnvironmentMetadata(request),
            MetadataType.EnvironmentParameter => await GetEnvironmentParameterMetadata(request),
            MetadataType.Form => await GetFormMetadata(request),
            MetadataType.DefaultAction => await GetDefaultActionMetadata(request),
            MetadataType.Widget => await GetWidgetMetadata(request),
            MetadataType.Script => await GetScriptMetadata(request),
            MetadataType.EntityVariable => await GetEntityVariableMetadata(request),
            MetadataType.Page => await GetPageMetadata(request),
            MetadataType.Dependency => await GetDependencyMetadata(request),
            MetadataType.SetupParameter => await GetSetupParameterMetadata(request),
            MetadataType.User => await GetUserMetadata(request),
            MetadataType.Dimension => await GetDimensionMetadata(request),
            MetadataType.FiscalPeriod => await GetFiscalPeriodMetadata(request),
            MetadataType.UploadAction => await GetUploadActionMetadata(request),
            MetadataType.QueryBuilderDependency => await GetQueryBuilderDependencyMetadata(request),
            MetadataType.ActionReturnField => await GetActionReturnFieldMetadata(request),
            MetadataType.AiModel => await GetAiModelMetadata(request),
            MetadataType.AiModelInputField => await GetAiModelInputFieldMetadata(request),
            MetadataType.AiModelOutputField => await GetAiModelOutputFieldMetadata(request),
            MetadataType.Webhook => await GetWebhookMetadata(request),
            MetadataType.Integration => await GetIntegrationMetadata(request),
            MetadataType.IntegrationField => await GetIntegrationFieldMetadata(request),
            MetadataType.MessagingTemplate => await GetMessagingTemplateMetadata(request),
            MetadataType.MessagingTemplateField => await GetMessagingTemplateFieldMetadata(request),
            MetadataType.AiDataSource => await GetAiDataSourceMetadata(request),
            MetadataType.Cache => await GetCacheMetadata(request),
            _ => throw new NotImplementedException($"Metadata type {request.Type} not implemented")
        };
    }
    
    /// <summary>
    /// An async method with no await stores the thrown exception in the returned task, so callers
    /// see it on await rather than at the call itself.
    /// </summary>
    protected virtual async Task<ConnectorMetadataResponse> GetConnectorMetadata(MetadataRequest request)
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// Returns a new empty response instead of throwing, so Entity requests succeed on a connector
    /// that never overrides this; the same default is used for Relationship, Action, Favorite,
    /// DefaultAction and AiModel.
    /// </summary>
    protected virtual async Task<EntityMetadataResponse> GetEntityMetadata(MetadataRequest request)
    {
        return new EntityMetadataResponse();
    }

    protected virtual async Task<FieldMetadataResponse> GetFieldMetadata(MetadataRequest request)
    {
        throw new NotImplementedException();
    }
    
    protected virtual async Task<RelationshipMetadataResponse> GetRelationshipMetadata(MetadataRequest request)
    {
        return new RelationshipMetadataResponse();
    }
    
    protected virtual async Task<ActionMetadataResponse> GetActionMetadata(MetadataRequest request)
    {
        return new ActionMetadataResponse();
    }
    
    protected virtual async Task<FavoriteMetadataResponse> GetFavoriteMetadata(MetadataRequest request)
    {
        return new FavoriteMetadataResponse();
    }
    
    protected virtual async Task<CompanyMetadataResponse> GetCompanyMetadata(MetadataRequest request)
    {
        throw new NotImplementedException();
    }
    
    protected virtual async Task<TableMetadataResponse> GetTableMetadata(MetadataRequest request)
    {
        throw new NotImplementedException();
    }
    
    protected virtual async Task<ViewMetadataResponse> GetViewMetadata(MetadataRequest request)
    {
        throw new NotImplementedException();
    }
    
    protected virtual async Task<ConnectorAppEnvironmentMetadataResponse> GetEnvironmentMetadata(MetadataRequest request)
    {
        throw new NotImplementedException();
    }
    
    protected virtual async Task<ConnectorAppEnvironmentParameterMetadataResponse> GetEnvironmentParameterMetadata(MetadataRequest request)
    {
        throw new NotImplementedException();
    }
    
    protected virtual async Task<FormMetadataResponse> GetFormMetadata(MetadataRequest request)
    {
        throw new NotImplementedException();
    }
    
    protected virtual async Task<DefaultActionMetadataResponse> GetDefaultActionMetadata(MetadataRequest request)
    {
        return new DefaultActionMetadataResponse();
    }
    
    /// <summary>
    /// Typed as object, like EntityVariable, UploadAction and Cache, so an override may return any
    /// response shape; the dispatcher boxes every result to object anyway.
    /// </summary>
    protected virtual async Task<object> GetWidgetMetadata(MetadataRequest request)
    {
        throw new NotImplementedException();
    }
    
    protected virtual async Task<ScriptMetadataResponse> GetScriptMetadata(MetadataRequest request)
    {
        throw new NotImplementedException();
    }
    
    protected virtual async Task<object> GetEntityVariableMetadata(MetadataRequest request)
    {
        throw new NotImplementedException();
    }
    
    /// <summary>
    /// Declared with TableMetadataResponse, the same type as GetTableMetadata, so a Page override
    /// must build that type.
    /// </summary>
    protected virtual async Task<TableMetadataResponse> GetPageMetadata(MetadataRequest request)
    {
        throw new NotImplementedException();
    }
    
    /// <summary>
    /// GetQueryBuilderDependencyMetadata returns this same DependencyMetadataResponse type.
    /// </summary>
    protected virtual async Task<DependencyMetadataResponse> GetDependencyMetadata(MetadataRequest request)
    {
        throw new NotImplementedException();
    }
    
    protected virtual async Task<SettingMetadataResponse> GetSetupParameterMetadata(MetadataRequest request)
    {
        throw new NotImplementedException();
    }
    
    protected virtual async Task<UserMetadataResponse> GetUserMetadata(MetadataRequest request)
    {
        throw new NotImplementedException();
    }
    
    protected virtual async Task<DimensionMetadataResponse> GetDimensionMetadata(MetadataRequest request)
    {
        throw new NotImplementedException();
    }
    
    /// <summary>
    /// The FiscalPeriod request type maps to FiscalYearMetadataResponse, so an override must
    /// produce that type.
    /// </summary>
    protected virtual async Task<FiscalYearMetadataResponse> GetFiscalPeriodMetadata(MetadataRequest request)
    {
        throw new NotImplementedException();
    }
    
    protected virtual async Task<object> GetUploadActionMetadata(MetadataRequest request)
    {
        throw new NotImplementedException();
    }
    
    protected virtual async Task<DependencyMetadataResponse> GetQueryBuilderDependencyMetadata(MetadataRequest request)
    {
        throw new NotImplementedException();
    }
    
    /// <summary>
    /// Shares FieldMetadataResponse with GetFieldMetadata and GetAiModelInputFieldMetadata.
    /// </summary>
    protected virtual async Task<FieldMetadataResponse> GetActionReturnFieldMetadata(MetadataRequest request)
    {
        throw new NotImplementedException();
    }
    
    protected virtual async Task<AiModelMetadataResponse> GetAiModelMetadata(MetadataRequest request)
    {
        return new AiModelMetadataResponse();
    }
    
    protected virtual async Task<FieldMetadataResponse> GetAiModelInputFieldMetadata(MetadataRequest request)
    {
        throw new NotImplementedException();
    }
    
    /// <summary>
    /// Unlike the input-field getter, this one has its own response type.
    /// </summary>
    protected virtual async Task<AiModelOutputFieldMetadataResponse> GetAiModelOutputFieldMetadata(MetadataRequest request)
    {
        throw new NotImplementedException();
    }
    
    protected virtual async Task<WebhookMetadataResponse> GetWebhookMetadata(MetadataRequest request)
    {
        throw new NotImplementedException();
    }
    
    protected virtual async Task<IntegrationMetadataResponse> GetIntegrationMetadata(MetadataRequest request)
    {
        throw new NotImplementedException();
    }
    
    protected virtual async Task<IntegrationFieldMetadataResponse> GetIntegrationFieldMetadata(MetadataRequest request)
    {
        throw new NotImplementedException();
    }
    
    protected virtual async Task<MessagingTemplateMetadataResponse> GetMessagingTemplateMetadata(MetadataRequest request)
    {
        throw new NotImplementedException();
    }
    
    protected virtual async Task<MessagingTemplateFieldMetadataResponse> GetMessagingTemplateFieldMetadata(MetadataRequest request)
    {
        throw new NotImplementedException();
    }
    
    protected virtual async Task<AiDataSourceMetadataResponse> GetAiDataSourceMetadata(MetadataRequest request)
    {
        throw new NotImplementedException();
    }
    
    protected virtual async Task<object> GetCacheMetadata(MetadataRequest request)
    {
        throw new NotImplementedException();
    }
    
    /// <summary>
    /// Not async, so the exception is thrown synchronously at the call before any task exists; a
    /// caller wrapping only the await in try/catch will not catch it. The same holds for Action,
    /// RestQuery, RestAction, Download, QueryBuilder, ValidateCalculation, ValidateScript,
    /// CreateExternalDataSource and SplitQuery.
    /// </summary>
    public virtual Task<QueryResponse> Search(SearchRequest request)
    {
        throw new NotImplementedException();
    }

    public virtual Task<ActionResponse> Action(ActionRequest request)
    {
        throw new NotImplementedException();
    }
    
    /// <summary>
    /// Async, so its exception arrives through the returned task rather than at the call.
    /// </summary>
    public virtual async Task<EntityMetadataResponse> ValidateAdditionalList(BaseRequest request)
    {
        throw new NotImplementedException();
    }
    
    /// <summary>
    /// The RestQuery type from the CustomRest namespace is the parameter here, separate from the
    /// QueryRequest that Query takes.
    /// </summary>
    public virtual Task<QueryResponse> RestQuery(RestQuery request)
    {
        throw new NotImplementedException();
    }
    
    public virtual Task<ActionResponse> RestAction(RestActionRequest request)
    {
        throw new NotImplementedException();
    }
    
    public virtual Task<FileContentResponse> Download(DownloadFileRequest request)
    {
        throw new NotImplementedException();
    }
    
    public virtual Task<QueryBuilderResponse> QueryBuilder(QueryBuilderRequest request)
    {
        throw new NotImplementedException();
    }
    
    public virtual Task<ValidateResponse> ValidateCalculation(ValidateCalculationRequest request)
    {
        throw new NotImplementedException();
    }
    
    public virtual Task<ValidateResponse> ValidateScript(ValidateScriptRequest request)
    {
        throw new NotImplementedException();
    }
    
    public virtual Task<ErrorResponse> CreateExternalDataSource(CreateDataSourceRequest request)
    {
        throw new NotImplementedException();
    }
    
    /// <summary>
    /// Takes the same QueryRequest as Query; an override can reuse that request's contents to count
    /// matching rows instead of returning them.
    /// </summary>
    public virtual async Task<CountResponse> Count(QueryRequest request)
    {
        throw new NotImplementedException();
    }
    
    public virtual Task<SplitQueryResponse> SplitQuery(SplitQueryRequest request)
    {
        throw new NotImplementedException();
    }
    
    /// <summary>
    /// Returns a plain string built from a QueryRequest rather than a response object.
    /// </summary>
    public virtual async Task<string> Script(QueryRequest request)
    {
        throw new NotImplementedException();
    }
    
    public virtual async Task<DirectoryResponse> GetDirectoryEntries(DirectoryEntriesRequest request)
    {
        throw new NotImplementedException();
    }
    
    /// <summary>
    /// The size is an int, so an override receives at most int.MaxValue bytes through this
    /// parameter; the name and the upload request arrive separately.
    /// </summary>
    public virtual async Task<ConnectorUploadSessionResponse> CreateUploadSession(string fileName, int fileSize,
        ConnectorUploadRequest baseRequest)
    {
        throw new NotImplementedException();
    }
    
    /// <summary>
    /// Takes the file and the same ConnectorUploadRequest type as CreateUploadSession, so an
    /// override can match an upload to a session created earlier.
    /// </summary>
    public virtual async Task<BaseResponse> Upload(ConnectorFile file, ConnectorUploadRequest baseRequest)
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// The return type is nullable, so an override may return null and callers must handle it;
    /// CleanChat, SendMessage and Tracking declare nullable results too.
    /// </summary>
    public virtual async Task<ChatUploadResponse?> ChatUpload(ChatUploadRequest uploadRequest)
    {
        throw new NotImplementedException();
    }
    
    public virtual async Task<ChatCleanupResponse?> CleanChat(ChatCleanupRequest cleanupRequest)
    {
        throw new NotImplementedException();
    }
    
    /// <summary>
    /// Its result type is not nullable, unlike ChatUpload and CleanChat.
    /// </summary>
    public virtual async Task<ChatCompletionResponse> RunChatCompletion(ChatCompletionRequest request)
    {
        throw new NotImplementedException();
    }
    
    public virtual async Task<RunIntegrationResponse> RunIntegration(RunIntegrationRequest request)
    {
        throw new NotImplementedException();
    }
    
    /// <summary>
    /// Attachments come as a read-only list beside the request rather than inside it, so an
    /// override reads files from the first argument.
    /// </summary>
    public virtual async Task<SendMessageResponse?> SendMessage(IReadOnlyList<ConnectorFile> attachments, SendMessageRequest request)
    {
        throw new NotImplementedException();
    }

    public virtual async Task<GetMessageRecipientResponse> GetMessageRecipients(GetMessageRecipientRequest request)
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// Async, like every member from Count to the end, so the default exception faults the returned
    /// task.
    /// </summary>
    public virtual async Task<ExportTelemetryResponse> ExportTelemetry(ExportTelemetryRequest request)
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// The last operation; its default faults the task like the other async members.
    /// </summary>
    public virtual async Task<TrackingResponse?> Tracking(TrackingRequest request)
    {
        throw new NotImplementedException();
    }
}
