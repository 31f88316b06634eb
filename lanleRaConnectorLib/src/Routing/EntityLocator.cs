/*
 * Finds ConnectorEntity types in an assembly by their EntityAttribute and creates them through
 * dependency injection. Debug-only entities are kept only in a Development host environment.
 * GetAll returns every exact-pattern entity named by its pattern, and GetAllDynamic every
 * non-exact one. Get resolves one name in three passes (exact, specific patterns, catch-all) and
 * copies pattern captures onto same-named properties.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace lanleRa.ConnectorLib.Routing
{
  public static class EntityLocator
  {
    private static bool IncludeDebug(IServiceProvider serviceProvider)
    {
      IHostEnvironment? env = serviceProvider.GetService<IHostEnvironment>();
      // Without a registered IHostEnvironment, debug entities are excluded.
      return env != null && env.IsDevelopment();
    }

    public static List<ConnectorEntity> GetAll(Assembly assembly, IServiceProvider serviceProvider)
    {
      bool includeDebug = IncludeDebug(serviceProvider);

      return assembly
        .GetTypes()
        .Select(t => (Type: t, Attribute: t.GetCustomAttribute<EntityAttribute>()))
        .Where(x => x.Attribute?.IsExact == true && !x.Type.IsAbstract && typeof(ConnectorEntity).IsAssignableFrom(x.Type) && (!x.Attribute.DebugOnly || includeDebug))
        .Select(x =>
        {
          ConnectorEntity instance = (ConnectorEntity)ActivatorUtilities.CreateInstance(serviceProvider, x.Type);
          // For exact entities the pattern itself is the entity name.
          instance.EntityName = x.Attribute.Pattern;
          return instance;
        })
        .ToList();
    }

    /// <summary>
    /// Unlike GetAll, this does not assign EntityName.
    /// </summary>
    public static List<ConnectorEntity> GetAllDynamic(Assembly assembly, IServiceProvider serviceProvider)
    {
      bool includeDebug = IncludeDebug(serviceProvider);

      return assembly
        .GetTypes()
        .Select(t => (Type: t, Attribute: t.GetCustomAttribute<EntityAttribute>()))
        .Where(x => x.Attribute?.IsExact == false && !x.Type.IsAbstract && typeof(ConnectorEntity).IsAssignableFrom(x.Type) && (!x.Attribute.DebugOnly || includeDebug))
        .Select(x => (ConnectorEntity)ActivatorUtilities.CreateInstance(serviceProvider, x.Type))
        .ToList();
    }

    public static ConnectorEntity? Get(Assembly assembly, IServiceProvider serviceProvider, string name)
    {
      bool includeDebug = IncludeDebug(serviceProvider);

      var candidates = assembly
        .GetTypes()
        .Where(t => !t.IsAbstract && typeof(ConnectorEntity).IsAssignableFrom(t))
        .Select(t => (Type: t, Attribute: t.GetCustomAttribute<EntityAttribute>()))
        .Where(x => x.Attribute != null && (!x.Attribute.DebugOnly || includeDebug))
        .ToList();

      // Pass 1 — exact matches
      var exact = candidates.FirstOrDefault(x => x.Attribute!.IsExact && x.Attribute.Pattern == name);
      // A default tuple has a null Type, which is how "no match" shows here.
      if (exact.Type != null)
      {
        ConnectorEntity instance = (ConnectorEntity)ActivatorUtilities.CreateInstance(serviceProvider, exact.Type);
        instance.EntityName = name;
        return instance;
      }

      // Pass 2 — specific (literal) patterns, most literal groups first, then fewest captures, then longest literal
      foreach (var candidate in candidates
        .Where(x => !x.Attribute!.IsExact && !x.Attribute.IsCatchAll)
        .OrderByDescending(x => x.Attribute!.LiteralGroupCount)
        .ThenBy(x => x.Attribute!.CaptureNames.Count)
        .ThenByDescending(x => x.Attribute!.LiteralLength)
        .ToList())
      {
        // Because of the ordering, a pattern with two literal groups is tried before one with a
        // single group. Among equal counts, fewer captures wins, then longer literal text. The
        // first successful TryMatch is used.
        if (candidate.Attribute!.TryMatch(name, out var captures))
        {
          ConnectorEntity instance = (ConnectorEntity)ActivatorUtilities.CreateInstance(serviceProvider, candidate.Type);
          instance.EntityName = name;
          SetCapturedProperties(instance, candidate.Type, captures);
          return instance;
        }
      }

      // Pass 3 — catch-all fallback
      var catchAll = candidates.FirstOrDefault(x => x.Attribute!.IsCatchAll);
      // Only the first catch-all found is tried. It must still match, otherwise null is returned.
      if (catchAll.Type != null && catchAll.Attribute!.TryMatch(name, out var catchAllCaptures))
      {
        ConnectorEntity instance = (ConnectorEntity)ActivatorUtilities.CreateInstance(serviceProvider, catchAll.Type);
        instance.EntityName = name;
        SetCapturedProperties(instance, catchAll.Type, catchAllCaptures);
        return instance;
      }

      return null;
    }

    private static void SetCapturedProperties(ConnectorEntity entity, Type type, Dictionary<string, string> captures)
    {
      foreach (var (key, value) in captures)
      {
        // Capture names match public instance properties ignoring case. Captures with no such
        // property are skipped, and values are set as strings.
        PropertyInfo? prop = type.GetProperty(key, BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance);
        prop?.SetValue(entity, value);
      }
    }
  }
}
