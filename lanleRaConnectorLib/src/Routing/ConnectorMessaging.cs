using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.ConnectorLib.Routing
{
  /// <summary>
  /// Base class for connector messaging handlers.
  /// Derive from this class to indicate that the connector supports messaging operations.
  /// Override any method to provide a custom implementation; unoverridden methods
  /// return empty defaults, except SendMessage, which throws.
  /// </summary>
  public abstract class ConnectorMessaging
  {
    /// <summary>
    /// Throws rather than returning an empty default, so an unsupported send cannot look like a
    /// success.
    /// </summary>
    public virtual Task<SendMessageResponse> SendMessage(IReadOnlyList<ConnectorFile>? attachments, SendMessageRequest request)
      => throw new NotImplementedException("Message sending is not supported.");

    /// <summary>
    /// Default returns an empty recipient list.
    /// </summary>
    public virtual Task<GetMessageRecipientResponse> GetMessageRecipients(GetMessageRecipientRequest request) => Task.FromResult(new GetMessageRecipientResponse
    {
      Recipients = []
    });

    /// <summary>
    /// Returns the messaging templates available to the caller.
    /// </summary>
    public virtual Task<MessagingTemplateMetadataResponse> GetTemplates(MetadataRequest request) => Task.FromResult(new MessagingTemplateMetadataResponse
    {
      Templates = []
    });

    /// <summary>
    /// Returns the metadata fields exposed by the caller's MessagingTemplate.
    /// </summary>
    public virtual Task<MessagingTemplateFieldMetadataResponse> GetTemplateFields(MetadataRequest request) => Task.FromResult(new MessagingTemplateFieldMetadataResponse
    {
      Fields = []
    });
  }
}
