/*
 * Serves a connector's metadata, query, search, action, messaging and script requests by
 * dispatching each one to handler classes found by reflection in the connector's assembly. Every
 * request looks up its handler again through the locators, passing the same service provider so
 * that handlers receive their dependencies from it. Action names resolve first through
 * EntityActionLocator, which can return an entity or an action, and then through ActionLocator's
 * exact, pattern and catch-all matching. Query and Search filter rows by restrictions, may cap
 * their count, and return compressed JSON.
 */
using Bugsnag;
using lanleRa.Microservice.Shared;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json.Linq;

namespace lanleRa.ConnectorLib.Routing;

/// <summary>
/// The primary-constructor provider is kept for the locators, which build every handler from it.
/// </summary>
public abstract class Connector(IServiceProvider serviceProvider) : ConnectorBase
{
    protected IServiceProvider ServiceProvider { get; } = serviceProvider;

    /// <summary>
    /// This defaults to the concrete subclass's assembly, so handlers must live beside it unless a
    /// subclass overrides this.
    /// </summary>
    protected virtual System.Reflection.Assembly Assembly => GetType().Assembly;

    public override Task<SendMessageResponse> SendMessage(IReadOnlyList<ConnectorFile?> attachments, SendMessageRequest request)
    {
        // When no messaging handler exists, the call falls through to the ConnectorBase
        // implementation, as in the next three methods.
        var messaging = MessagingLocator.Get(Assembly, ServiceProvider);
        return messaging is not null ? messaging.SendMessage(attachments, request) : base.SendMessage(attachments, request);
    }

    public override Task<GetMessageRecipientResponse> GetMessageRecipients(GetMessageRecipientRequest request)
    {
        var messaging = MessagingLocator.Get(Assembly, ServiceProvider);
        return messaging is not null ? messaging.GetMessageRecipients(request) : base.GetMessageRecipients(request);
    }

    protected override Task<MessagingTemplateMetadataResponse> GetMessagingTemplateMetadata(MetadataRequest request)
    {
        var messaging = MessagingLocator.Get(Assembly, ServiceProvider);
        return messaging is not null ? messaging.GetTemplates(request) : base.GetMessagingTemplateMetadata(request);
    }

    protected override Task<MessagingTemplateFieldMetadataResponse> GetMessagingTemplateFieldMetadata(MetadataRequest request)
    {
        var messaging = MessagingLocator.Get(Assembly, ServiceProvider);
        return messaging is not null ? messaging.GetTemplateFields(request) : base.GetMessagingTemplateFieldMetadata(request);
    }

    protected override async Task<EntityMetadataResponse> GetEntityMetadata(MetadataRequest request)
    {
        var entities = new List<EntityMetadata>();
        // A null or empty Entity describes all entities, while a named Entity describes only that
        // one.
        if (string.IsNullOrEmpty(request.Entity))
        {
            foreach (var entity in EntityLocator.GetAll(Assembly, ServiceProvider))
            {
                // Entities that return null metadata are left out.
                var meta = await entity.GetEntityMetadata(request);
                if (meta is not null) entities.Add(meta);
            }

            var failures = new List<Exception>();
            // A dynamic entity can contribute several entries, and a failure in one is collected
            // so that the others still contribute.
            foreach (var entity in EntityLocator.GetAllDynamic(Assembly, ServiceProvider))
            {
                try { entities.AddRange(await entity.GetEntitiesMetadata(request)); }
                catch (Exception ex) { failures.Add(ex); }
            }

            if (failures.Count > 0)
            {
                var bugsnag = ServiceProvider.GetService<IClient>();
                // If nothing succeeded, the first failure is rethrown below and skipped here so it
                // is not reported twice. With 3 failures and 0 entities, failures 2 and 3 go to
                // Bugsnag and failure 1 is thrown. When any entity was found, all failures are
                // reported and the partial list is returned. With no IClient registered, nothing
                // is reported.
                foreach (var ex in failures.Skip(entities.Count == 0 ? 1 : 0))
                    bugsnag?.Notify(ex);

                // ExceptionDispatchInfo rethrows with the original stack trace kept.
                if (entities.Count == 0)
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(failures[0]).Throw();
            }
        }
        else
        {
            var entity = EntityLocator.Get(Assembly, ServiceProvider, request.Entity);
            if (entity is not null)
            {
                // A handler without single-entity metadata is asked for its list, and the entry
                // whose Entity equals the request's is taken. If neither path yields an entry, the
                // list stays empty.
                var meta = await entity.GetEntityMetadata(request)
                    ?? (await entity.GetEntitiesMetadata(request)).FirstOrDefault(e => e.Entity == request.Entity);
                if (meta is not null) entities.Add(meta);
            }
        }

        return new EntityMetadataResponse { Entities = entities };
    }

    protected override async Task<FieldMetadataResponse> GetFieldMetadata(MetadataRequest request)
    {
        // A script takes precedence over Action and Entity, but only when a script entity exists.
        if (!string.IsNullOrEmpty(request.Script))
        {
            var scriptEntity = ScriptEntityLocator.Get(Assembly, ServiceProvider);
            if (scriptEntity is not null)
            {
                var fields = await scriptEntity.GetFields(request);
                return new FieldMetadataResponse { Fields = fields };
            }
        }

        // Action takes precedence over Entity when both are set.
        if (!string.IsNullOrEmpty(request.Action))
            return await GetActionFieldMetadata(request);

        var entity = EntityLocator.Get(Assembly, ServiceProvider, request.Entity);
        // An unknown entity gives an empty field list, not an error.
        if (entity is null)
            return new FieldMetadataResponse { Fields = new List<FieldMetadata>() };

        var result = await entity.GetFields(request);
        return new FieldMetadataResponse { Fields = result };
    }

    protected override async Task<RelationshipMetadataResponse> GetRelationshipMetadata(MetadataRequest request)
    {
        var entity = EntityLocator.Get(Assembly, ServiceProvider, request.Entity);
        if (entity is null)
            return new RelationshipMetadataResponse { Relationships = new List<RelationshipMetadata>() };

        var result = await entity.GetRelationships(request);
        return new RelationshipMetadataResponse { Relationships = result };
    }

    protected override async Task<ActionMetadataResponse> GetActionMetadata(MetadataRequest request)
    {
        var actions = new List<ActionMetadata>();

        // Only a null Entity counts as unfiltered here, and an empty string is passed on to
        // EntityActionLocator.
        if (request.Entity is null)
        {
            // No entity filter: discover all exact actions.
            foreach (var action in ActionLocator.GetAll(Assembly, ServiceProvider))
            {
                // An action with its own metadata entry contributes that entry; otherwise it may
                // list several entries through GetActions.
                var actionMeta = await action.GetActionMetadata(request);
                if (actionMeta is not null) actions.Add(actionMeta);
                else actions.AddRange(await action.GetActions(request));
            }
        }
        else
        {
            // Entity filter present: collect the actions of every handler registered for the entity.
            foreach (var actionObj in EntityActionLocator.GetByEntity(Assembly, ServiceProvider, request.Entity))
            {
                // Handlers of any other type contribute nothing.
                if (actionObj is ConnectorEntity entity)
                {
                    actions.AddRange(await entity.GetActions(request));
                }
                else if (actionObj is ConnectorAction action)
                {
                    var actionMeta = await action.GetActionMetadata(request);
                    if (actionMeta is not null) actions.Add(actionMeta);
                    else actions.AddRange(await action.GetActions(request));
                }
            }
        }

        return new ActionMetadataResponse { Actions = actions };
    }

    protected override async Task<FavoriteMetadataResponse> GetFavoriteMetadata(MetadataRequest request)
    {
        var favorites = new List<FavoriteMetadata>();

        // Favorites come from both exact and dynamic entities, but unlike GetEntityMetadata, a
        // failure in any one of them propagates.
        if (string.IsNullOrEmpty(request.Entity))
        {
            foreach (var entity in EntityLocator.GetAll(Assembly, ServiceProvider))
                favorites.AddRange(await entity.GetFavorites(request));
            foreach (var entity in EntityLocator.GetAllDynamic(Assembly, ServiceProvider))
                favorites.AddRange(await entity.GetFavorites(request));
        }
        else
        {
            var entity = EntityLocator.Get(Assembly, ServiceProvider, request.Entity);
            if (entity is not null)
                favorites.AddRange(await entity.GetFavorites(request));
        }

        return new FavoriteMetadataResponse { Favorites = favorites };
    }

    // ── Action overrides ───────────────────────────────────────────────────────

    protected async Task<FieldMetadataResponse> GetActionFieldMetadata(MetadataRequest request)
    {
        // GetFieldMetadata calls this only with a non-empty Action. Entity-registered handlers are
        // checked before standalone actions with the same name.
        var handler = EntityActionLocator.Get(Assembly, ServiceProvider, request.Action!);
        if (handler is not null)
        {
            // A handler of any other type yields no fields.
            var fields = handler switch
            {
                ConnectorEntity entity => await entity.GetActionFields(request),
                ConnectorAction action => await action.GetFields(request),
                _ => new List<FieldMetadata>()
            };
            return new FieldMetadataResponse { Fields = fields };
        }
        var simpleAction = ActionLocator.Get(Assembly, ServiceProvider, request.Action!);
        if (simpleAction is not null)
        {
            var fields = await simpleAction.GetFields(request);
            return new FieldMetadataResponse { Fields = fields };
        }
        return new FieldMetadataResponse { Fields = new List<FieldMetadata>() };
    }

    protected override async Task<FieldMetadataResponse> GetActionReturnFieldMetadata(MetadataRequest request)
    {
        // This follows the same lookup order as GetActionFieldMetadata but asks for the fields an
        // action returns.
        var handler = EntityActionLocator.Get(Assembly, ServiceProvider, request.Action!);
        if (handler is not null)
        {
            var fields = handler switch
            {
                ConnectorEntity entity => await entity.GetActionReturnFields(request),
                ConnectorAction action => await action.GetReturnFields(request),
                _ => new List<FieldMetadata>()
            };
            return new FieldMetadataResponse { Fields = fields };
        }
        var simpleAction = ActionLocator.Get(Assembly, ServiceProvider, request.Action!);
        if (simpleAction is not null)
        {
            var fields = await simpleAction.GetReturnFields(request);
            return new FieldMetadataResponse { Fields = fields };
        }
        return new FieldMetadataResponse { Fields = new List<FieldMetadata>() };
    }

    public override async Task<QueryResponse> Query(QueryRequest query)
    {
        // Rows from the script entity skip the restriction filter and the MaxRecords cap.
        if (!string.IsNullOrEmpty(query.Query.QueryText))
        {
            var scriptEntity = ScriptEntityLocator.Get(Assembly, ServiceProvider);
            if (scriptEntity is not null)
            {
                var enumerable = scriptEntity.GetData(query);
                return new QueryResponse
                {
                    Status = "ok",
                    IsCompressed = true,
                    CompressedData = await CompressionHelper.CompressJsonArray(enumerable)
                };
            }
        }

        // Unlike the metadata calls, an unknown entity is an error here.
        var entity = EntityLocator.Get(Assembly, ServiceProvider, query.Entity)
            ?? throw new ConnectorException($"Entity '{query.Entity}' not found.");

        // Restrictions are checked on each row after the entity produces it. The cap below applies
        // only when MaxRecords is positive and there is no sorting, so MaxRecords 50 keeps the
        // first 50 matching rows, and null, zero or negative impose no limit.
        var enriched = entity.GetData(query)
            .Where(row => RowFilterHelper.FilterRow(row, query.Query.Restrictions));

        // Apply MaxRecords only when no sorting is requested.
        if ((query.Query.Sorting == null || query.Query.Sorting.Count == 0) &&
            query.Query.MaxRecords is > 0)
            enriched = enriched.Take(query.Query.MaxRecords.Value);

        return new QueryResponse
        {
            Status = "ok",
            IsCompressed = true,
            CompressedData = await CompressionHelper.CompressJsonArray(enriched)
        };
    }

    public override async Task<QueryResponse> Search(SearchRequest request)
    {
        var entity = EntityLocator.Get(Assembly, ServiceProvider, request.Entity)
            ?? throw new ConnectorException($"Entity '{request.Entity}' not found.");

        // Sorting is only read here to decide whether to cap the results; no ordering is applied
        // in this method.
        var results = entity.Search(request);
        // Restrictions always apply; as in Query, MaxRecords is skipped when sorting is present.
        results = results.Where(row => RowFilterHelper.FilterRow(row, request.Restrictions));
        if (request.Sorting == null || request.Sorting.Count == 0)
        {
            // A null MaxRecords compares false with 0, so Value is read only for a positive count.
            if (request.MaxRecords > 0) results = results.Take(request.MaxRecords.Value);
        }

        // If the environment variable disable-compression equals "true" ignoring case, rows are
        // returned as uncompressed JObjects, a switch that Query does not have.
        var envVar = Environment.GetEnvironmentVariable("disable-compression");
        if (envVar?.ToLower() == "true")
        {
            var jObjects = new List<JObject>();
            // Every row is buffered in memory before the response is built.
            await foreach (var row in results)
                jObjects.Add(JObject.FromObject(row));
            return new QueryResponse { Status = "ok", IsCompressed = false, Data = jObjects };
        }

        return new QueryResponse
        {
            Status = "ok",
            IsCompressed = true,
            CompressedData = await CompressionHelper.CompressJsonArray(results)
        };
    }

    public override async Task<ActionResponse> Action(ActionRequest request)
    {
        // Entity-registered handlers are tried first, so they shadow any standalone action of the
        // same name.
        var handler = EntityActionLocator.Get(Assembly, ServiceProvider, request.Action);
        if (handler is not null)
            return handler switch
            {
                ConnectorEntity entity => await entity.RunAction(request),
                ConnectorAction action => await action.Run(request),
                _ => throw new ConnectorException($"Invalid handler type for action '{request.Action}'.")
            };

        // A name that neither locator resolves raises ConnectorException.
        var simpleAction = ActionLocator.Get(Assembly, ServiceProvider, request.Action)
            ?? throw new ConnectorException($"Action '{request.Action}' not found.");

        return await simpleAction.Run(request);
    }

    public override async Task<ValidateResponse> ValidateScript(ValidateScriptRequest request)
    {
        // Without a script entity, validation throws NotImplementedException instead of returning
        // a response.
        var scriptEntity = ScriptEntityLocator.Get(Assembly, ServiceProvider);
        if (scriptEntity is not null)
        {
            return await scriptEntity.ValidateScript(request);
        }
        throw new NotImplementedException("Script validation not supported");
    }
}
