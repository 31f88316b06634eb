/*
 * Serves as the base for entity handlers. Each operation is a virtual method that a concrete
 * handler overrides. The list-style metadata lookups return empty lists by default, and
 * GetEntityMetadata returns null. Fields, data, search, action runs and script validation throw
 * unless a subclass overrides them.
 */
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;

namespace lanleRa.ConnectorLib.Routing;

public abstract class ConnectorEntity
{
  public string EntityName { get; set; }
  /// <summary>
  /// EntityActionLocator assigns this after creating the handler. It holds the requested name when
  /// resolved by action, or the placeholder-substituted concrete action when resolved by entity.
  /// </summary>
  public string ActionName { get; set; }

  public virtual Task<List<EntityMetadata>> GetEntitiesMetadata(MetadataRequest request)
    => Task.FromResult(new List<EntityMetadata>());

  public virtual Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
    => Task.FromResult<EntityMetadata>(null);

  /// <summary>
  /// No default exists here. A handler asked for fields must override this, or the call throws
  /// instead of returning an empty list.
  /// </summary>
  public virtual Task<List<FieldMetadata>> GetFields(MetadataRequest request)
    => throw new System.NotImplementedException();

  public virtual Task<List<RelationshipMetadata>> GetRelationships(MetadataRequest request)
    => Task.FromResult(new List<RelationshipMetadata>());

  public virtual Task<List<ActionMetadata>> GetActions(MetadataRequest request)
    => Task.FromResult(new List<ActionMetadata>());

  public virtual Task<List<FavoriteMetadata>> GetFavorites(MetadataRequest request)
    => Task.FromResult(new List<FavoriteMetadata>());

  public virtual Task<List<FieldMetadata>> GetActionFields(MetadataRequest request)
    => throw new System.NotImplementedException();

  public virtual Task<List<FieldMetadata>> GetActionReturnFields(MetadataRequest request)
    => throw new System.NotImplementedException();

  /// <summary>
  /// The method is not an iterator, so the default throws as soon as it is called rather than on
  /// first enumeration.
  /// </summary>
  public virtual IAsyncEnumerable<Dictionary<string, object>> GetData(QueryRequest query)
    => throw new System.NotImplementedException();

  public virtual IAsyncEnumerable<Dictionary<string, object>> Search(SearchRequest request)
    => throw new System.NotImplementedException();

  public virtual Task<ActionResponse> RunAction(ActionRequest request)
    => throw new System.NotImplementedException();

  public virtual Task<ValidateResponse> ValidateScript(ValidateScriptRequest request)
    => throw new System.NotImplementedException();
}
