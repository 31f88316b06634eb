using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace lanleRa.ConnectorLib.Routing;

public static class EntityActionLocator
{
  /// <summary>
  /// Debug-only handlers are visible only when an IHostEnvironment is registered and reports
  /// Development; with no environment they are hidden.
  /// </summary>
  private static bool IncludeDebug(IServiceProvider serviceProvider)
  {
    IHostEnvironment environment = serviceProvider.GetService<IHostEnvironment>();
    return environment?.IsDevelopment() == true;
  }

  /// <summary>Resolves the best-matching handler for a given action name across all entity and action handlers decorated with [EntityAction].</summary>
  public static object Get(Assembly assembly, IServiceProvider serviceProvider, string actionName)
  {
    bool includeDebug = IncludeDebug(serviceProvider);

    var allEntityCandidates = assembly.GetTypes()
      .Where(t => !t.IsAbstract && typeof(ConnectorEntity).IsAssignableFrom(t))
      .SelectMany(t => t.GetCustomAttributes<EntityActionAttribute>().Where(attr => includeDebug || !attr.DebugOnly).Select(attr => (type: t, attr, isEntity: true)));
    var allActionCandidates = assembly.GetTypes()
      .Where(t => !t.IsAbstract && typeof(ConnectorAction).IsAssignableFrom(t))
      .SelectMany(t => t.GetCustomAttributes<EntityActionAttribute>().Where(attr => includeDebug || !attr.DebugOnly).Select(attr => (type: t, attr, isEntity: false)));

    // Entity handlers come before action handlers, so with FirstOrDefault an entity handler wins
    // any tie.
    var candidates = allEntityCandidates.Concat(allActionCandidates).ToList();

    /*
     * This is split into 2 phases because the 'Literal fallback: Has an entity wildcard and a true action exact match' case
     * can't be sorted to the top by the same logic as the action matches
     */

    //Phase 1 ­ exact action name match
    var exactMatch = candidates.FirstOrDefault(x => x.attr.IsActionExact && x.attr.Action == actionName);
    // A default tuple has a null type, which is how an absent match is detected.
    if (exactMatch.type != null)
    {
      object exactInstance = ActivatorUtilities.CreateInstance(serviceProvider, exactMatch.type);
      SetActionName(exactInstance, exactMatch.isEntity, actionName);
      return exactInstance;
    }

    //OrderByDescending gives the most specific action: most literal groups, then fewest captures, then longest literal length
    foreach ((Type type, EntityActionAttribute attr, bool isEntity) in candidates
      .Where(x => !x.attr.IsActionExact && !x.attr.IsActionCatchAll)
      .OrderByDescending(x => x.attr.ActionLiteralGroupCount)
      .ThenBy(x => x.attr.ActionCaptureNames.Count)
      .ThenByDescending(x => x.attr.ActionLiteralLength)
      .ToList())
    {
      if (attr.TryMatchAction(actionName, out Dictionary<string, string> actionCaptures))
      {
        object instance = ActivatorUtilities.CreateInstance(serviceProvider, type);
        SetActionName(instance, isEntity, actionName);
        SetCapturedProperties(instance, type, actionCaptures);
        return instance;
      }
    }

    //Phase 2 ­ Catch-all location (this yields a non-exact)
    foreach (var catchall in candidates.Where(x => x.attr.IsActionCatchAll))
      if(catchall.attr.TryMatchAction(actionName, out Dictionary<string, string> actionCaptures))
      {
        object instance = ActivatorUtilities.CreateInstance(serviceProvider, catchall.type);
        SetActionName(instance, catchall.isEntity, actionName);
        SetCapturedProperties(instance, catchall.type, actionCaptures);
        return instance;
      }

    //No exact match
    return null;
  }

  /// <summary>Returns handlers expressible ON the given entity. Melding is at the handler boundary:
  /// instances are created per entity carrying concrete action names, so stacked handlers produce
  /// multiple instances with concrete actions (Test/Other/{action}). For bare placeholders the action comes after the entity has been located.
  /// Catch-all action handlers excluded.</summary>
  public static List<object> GetByEntity(Assembly assembly, IServiceProvider serviceProvider, string entityName)
  {
    bool includeDebug = IncludeDebug(serviceProvider);

    List<object> instances = [];

    var entityCandidates = assembly.GetTypes()
      .Where(t => !t.IsAbstract && typeof(ConnectorEntity).IsAssignableFrom(t))
      .SelectMany(t => t.GetCustomAttributes<EntityActionAttribute>().Where(attr => includeDebug || !attr.DebugOnly).Select(attr => (type: t, attr, isEntity: true)));
    var actionCandidates = assembly.GetTypes()
      .Where(t => !t.IsAbstract && typeof(ConnectorAction).IsAssignableFrom(t))
      .SelectMany(t => t.GetCustomAttributes<EntityActionAttribute>().Where(attr => includeDebug || !attr.DebugOnly).Select(attr => (type: t, attr, isEntity: false)));

    var allCandidates = entityCandidates.Concat(actionCandidates).ToList();
    var expressible = new List<(Type type, EntityActionAttribute attr, bool isEntity, string concreteAction, Dictionary<string, string> entityCaptures)>();
    foreach ((Type type, EntityActionAttribute attr, bool isEntity) in allCandidates)
    {
      // The entity pattern alone decides inclusion; the action pattern is not matched against
      // anything here.
      if (!attr.TryMatchEntity(entityName, out Dictionary<string, string> entityCaptures))
        continue;

      // Catch-all action handlers still reach this point, and GetConcreteAction drops them when
      // their placeholders are not covered by entity captures.
      string concreteAction = attr.GetConcreteAction(entityCaptures);   //A pattern with bare placeholders and no covering entity pattern comes here too
      if (concreteAction is not null)
        expressible.Add((type, attr, isEntity, concreteAction, entityCaptures));
    }

    // At most one class per handler type AND per concrete action name can express this entity
    // (a type can be registered twice under different patterns; an activated action can only run one action name)
    Dictionary<string, int> bestByAction = new(StringComparer.Ordinal);
    for (int ix = 0; ix < expressible.Count; ix++)
    {
      // Comparison is lexicographic over the Specificity tuple; on a tie the earlier candidate is
      // kept, so discovery order breaks ties.
      if (bestByAction.TryGetValue(expressible[ix].concreteAction, out int bestIx)
        && Specificity(expressible[ix].attr).CompareTo(Specificity(expressible[bestIx].attr)) <= 0)
        continue;

      bestByAction[expressible[ix].concreteAction] = ix;
    }

    HashSet<int> winners = new(bestByAction.Values);
    // Iterating by index rather than by dictionary keeps the output in discovery order.
    for (int ix = 0; ix < expressible.Count; ix++)
    {
      if (!winners.Contains(ix))
        continue;

      (Type type, EntityActionAttribute _, bool isEntity, string concreteAction, Dictionary<string, string> entityCaptures) = expressible[ix];
      object instance = ActivatorUtilities.CreateInstance(serviceProvider, type);
      SetActionName(instance, isEntity, concreteAction);
      SetCapturedProperties(instance, type, entityCaptures);
      instances.Add(instance);
    }

    return instances;
  }

  /// <summary>
  /// Ranks exact entity first, then patterned, then catch-all; then more literal groups, fewer
  /// captures, longer literals, and finally an exact action.
  /// </summary>
  private static (int entityKind, int entityLiteralGroups, int negativeCaptureCount, int entityLiteralLength, int actionExact) Specificity(EntityActionAttribute attr)
    => (attr.IsEntityExact ? 2 : (attr.IsEntityCatchAll ? 0 : 1),
        attr.EntityLiteralGroupCount,
        -attr.EntityCaptureNames.Count,
        attr.EntityLiteralLength,
        attr.IsActionExact ? 1 : 0);

  /// <summary>Sets the action name on the handler instance.</summary>
  private static void SetActionName(object handler, bool isEntity, string actionName)
  {
    // The cast throws if isEntity does not match the handler's real base type.
    if (isEntity)
      ((ConnectorEntity)handler).ActionName = actionName;
    else
      ((ConnectorAction)handler).ActionName = actionName;
  }

  /// <summary>Matches captured names to public instance properties (case-insensitive) and sets
  /// the captured string value on each one found.</summary>
  private static void SetCapturedProperties(object instance, Type type, Dictionary<string, string> captures)
  {
    foreach ((string name, string value) in captures)
    {
      var property = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
      // Captures with no matching property are ignored, and a non-string property type makes
      // SetValue throw.
      property?.SetValue(instance, value);
    }
  }
}
