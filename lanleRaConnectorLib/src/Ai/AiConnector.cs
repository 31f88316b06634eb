using lanleRa.ConnectorLib.Rest;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;
using Microsoft.Extensions.DependencyInjection;
using RestSharp;
using System.Net.Http;

namespace lanleRa.ConnectorLib.Ai;

/// <summary>
/// Base for AI connectors.
/// </summary>
public abstract class AiConnector : Routing.Connector
{
    protected AiConnector(IServiceProvider serviceProvider) : base(serviceProvider)
    {
    }

    /// <summary>Provider identity reported by GetConnectorMetadata.</summary>
    protected abstract string Name { get; }

    /// <summary>
    /// Where the client points.
    /// </summary>
    protected abstract string BaseUrl(BaseRequest request);

    /// <summary>Apply credentials. Throws ConnectorException when it cannot.</summary>
    protected abstract void Authenticate(SellarioRestClient client, BaseRequest request);

    /// <summary>
    /// Returning null means the response carries no provider error object.
    /// </summary>
    protected virtual ConnectorException? ExtractError(RestResponse response) =>
        AiErrors.FromErrorObject(response);

    /// <summary>
    /// Credential names that must be present in request.Credentials before Validate checks
    /// the connection.
    /// </summary>
    protected virtual IEnumerable<string> RequiredCredentials => ["ApiKey"];

    /// <summary>Settings required beside the credentials, checked the same way.</summary>
    protected virtual IEnumerable<string> RequiredSettings => [];

    /// <summary>
    /// A request that authenticates this connection; by default the model listing.
    /// </summary>
    protected virtual Task CheckCredentials(AiContext context) => ListModels(context);

    protected abstract Task<List<AiModelMetadata>> ListModels(AiContext context);

    protected abstract Task<AiReply> Complete(AiContext context, AiChat chat);

    /// <summary>Client options beyond the base URL and the error seam.</summary>
    protected virtual void ConfigureClient(SellarioRestClientOptions options, BaseRequest request) { }

    /// <summary>
    /// Create the request's authenticated client.
    /// </summary>
    protected AiContext CreateContext(BaseRequest request)
    {
        // The subclass base URL is set before ConfigureClient runs, so overrides see it and may
        // adjust other options.
        var options = new SellarioRestClientOptions
        {
            RestClientOptions = new RestClientOptions(BaseUrl(request))
        };

        ConfigureClient(options, request);

        // The error extractor is set after ConfigureClient, so an override cannot replace it.
        options.ErrorHandlingOptions.CustomErrorExtractor = response =>
        {
            var error = ExtractError(response);
            return error is null ? null : new AiProviderException(error);
        };

        // An optional registered transport supplies the HTTP handler; without one the default
        // handler is used.
        var transport = ServiceProvider.GetService<IAiTransport>();
        if (transport is not null)
            options.RestClientOptions.ConfigureMessageHandler = _ => transport.CreateHandler();

        var client = new SellarioRestClient(options);

        // If authentication throws, the client is disposed before rethrowing, so a failed context
        // leaks no connection.
        try
        {
            Authenticate(client, request);
        }
        catch
        {
            client.Dispose();
            throw;
        }

        return new AiContext(request, client);
    }

    /// <summary>The connector-owned HttpClient escape hatch, for streaming and file I/O.</summary>
    protected HttpClient CreateHttpClient()
    {
        // Uses the same optional transport as CreateContext, so both HTTP paths share one handler
        // source.
        var transport = ServiceProvider.GetService<IAiTransport>();
        return transport is not null ? new HttpClient(transport.CreateHandler()) : new HttpClient();
    }

    protected sealed override Task<ConnectorMetadataResponse> GetConnectorMetadata(MetadataRequest request) =>
        Task.FromResult(new ConnectorMetadataResponse { Name = Name });

    protected sealed override async Task<AiModelMetadataResponse> GetAiModelMetadata(MetadataRequest request)
    {
        using var context = CreateContext(request);
        return new AiModelMetadataResponse { Models = await ListModels(context) };
    }

	/// <summary>
	/// Required names are checked in order and the first missing or blank one is reported before
	/// any network call.
	/// </summary>
	public sealed override async Task<ValidateResponse> Validate(ValidateRequest request)
	{
	    foreach (var name in RequiredCredentials)
	    {
	        if (request.Credentials is null
	            || !request.Credentials.TryGetValue(name, out var value)
	            || string.IsNullOrWhiteSpace(value))
	        {
	            return new ValidateResponse(false, $"{name} is missing");
	        }
	    }

	    foreach (var name in RequiredSettings)
	    {
	        if (request.Service is null
	            || !request.Service.TryGetValue(name, out var value)
	            || string.IsNullOrWhiteSpace(value))
	        {
	            return new ValidateResponse(false, $"{name} is missing");
	        }
	    }

	    // The context is disposed before the result is returned, whether the check succeeds or
	    // fails.
	    try
	    {
	        using var context = CreateContext(request);
	        await CheckCredentials(context);
	        return new ValidateResponse(true, null);
	    }
	    catch (ConnectorException ex)
	    {
	        // Return the provider's message verbatim rather than letting it escape.
	        return new ValidateResponse(false, ex is AiProviderException ? ex.ErrorDescription ?? ex.Message : ex.Message);
	    }
	    catch (Exception ex) when (ex is KeyNotFoundException or UriFormatException or Newtonsoft.Json.JsonException)
	    {
	        // Other exception types are not caught here and propagate to the caller.
	        return new ValidateResponse(false, ex.Message);
	    }
	}

    public sealed override async Task<ChatCompletionResponse> RunChatCompletion(ChatCompletionRequest request)
    {
        var chat = AiChat.From(request);

        AiReply reply;
        // The client is released as soon as the reply arrives, before parsing, which needs no
        // connection.
        using (var context = CreateContext(request))
        {
            reply = await Complete(context, chat);
        }

        // A truncated reply is rejected rather than parsed, since partial JSON or text would be
        // incomplete.
        if (reply.Truncated)
            throw new ConnectorException("Not enough output tokens. You need to increase the output tokens in the tone modifier to complete this request.");

        // Tool use takes precedence over the requested output format; object and array parsing is
        // skipped.
        if (reply.ToolUse is { Count: > 0 })
        {
            return new ChatCompletionResponse
            {
                ToolUse     = reply.ToolUse,
                ChatResponse = reply.Text,
                Citations    = reply.Citations,
            };
        }

        // Object and Array replies are parsed against the requested properties, and any other
        // format returns the text as is.
        return chat.Output.Format switch
        {
            AiChatResponseFormat.Object =>
                new ChatCompletionResponse
                {
                    ObjectData = AiReplyParser.Object(reply.Text, request.ResponseProperties),
                    Citations  = reply.Citations,
                },

            AiChatResponseFormat.Array =>
                new ChatCompletionResponse
                {
                    ArrayData = AiReplyParser.Array(reply.Text, request.ResponseProperties),
                    Citations = reply.Citations,
                },

            _ => new ChatCompletionResponse
            {
                ChatResponse = reply.Text,
                Citations    = reply.Citations,
            },
        };
    }

    /// <summary>File storage is an extra capability, not part of the core AI surface.</summary>
    private IAiFiles Files =>
        this as IAiFiles ?? throw new NotImplementedException("This AI connector does not store files.");

    /// <summary>
    /// Upload the file a request carries. The request holds the content compressed (see
    /// CompressionHelper), not a path on the caller's filesystem.
    /// </summary>
    public sealed override async Task<ChatUploadResponse> ChatUpload(ChatUploadRequest request)
    {
        // Reading Files first throws NotImplementedException before any client is created when the
        // connector cannot store files.
        var files = Files;
        using var context = CreateContext(request);

        // Json.Net rejects a document beginning with U+FEFF instead of skipping it, so the
        // mark is stripped before upload.
        var json = Microservice.Shared.CompressionHelper.Decompress(request.Data).TrimStart('\uFEFF');

        // A null id becomes an error response rather than an exception.
        var fileId = await files.UploadFile(context, json, request.Model);

        return fileId is not null
            ? new ChatUploadResponse { FileId = fileId }
            : new ChatUploadResponse { Status = "error", Error = "The file could not be uploaded" };
    }

    /// <inheritdoc/>
    public sealed override async Task<ChatCleanupResponse> CleanChat(ChatCleanupRequest request)
    {
        // Resolved before the context, so an unsupported connector fails without building a
        // client.
        var files = Files;
        using var context = CreateContext(request);

        var failed = new List<string>();
        // A null list is treated as empty and returns ok.
        foreach (var fileId in request.FileIds ?? [])
        {
            // Each deletion is attempted separately, so one failure does not stop the rest. The
            // status is error if any id failed.
            try
            {
                await files.DeleteFile(context, fileId);
            }
            catch (Exception)
            {
                failed.Add(fileId);
            }
        }

        return new ChatCleanupResponse
        {
            Status              = failed.Count == 0 ? "ok" : "error",
            FailedDeleteFileIds = failed,
        };
    }
}
