/*
 * Base type for a routed connector action. The metadata methods default to null or empty lists, so
 * a subclass overrides only what it exposes. Run is the one member every action must implement.
 */
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.ConnectorLib.Routing;

public abstract class ConnectorAction
{
    public string? ActionName { get; set; }

    public virtual Task<ActionMetadata?> GetActionMetadata(MetadataRequest request)
    {
        return Task.FromResult<ActionMetadata?>(null);
    }

    public virtual Task<List<ActionMetadata>> GetActions(MetadataRequest request)
    {
        return Task.FromResult(new List<ActionMetadata>());
    }

    public virtual Task<List<FieldMetadata>> GetFields(MetadataRequest request)
    {
        return Task.FromResult(new List<FieldMetadata>());
    }

    public virtual Task<List<FieldMetadata>> GetReturnFields(MetadataRequest request)
    {
        return Task.FromResult(new List<FieldMetadata>());
    }

    public abstract Task<ActionResponse> Run(ActionRequest request);
}
