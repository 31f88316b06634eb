/*
 * Finds ConnectorAction subclasses in an assembly by their ActionAttribute and builds them through
 * the dependency-injection container, leaving out debug-only actions unless the host is in
 * Development. GetAll returns the exact-pattern actions, each named by its pattern; GetAllDynamic
 * returns the non-exact ones without a name. Get resolves one concrete name by trying exact
 * patterns, then ordered non-exact patterns, then a catch-all. Every call scans the assembly again
 * and creates new instances, and nothing is cached between calls.
 */
using System.Collections.Concurrent;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace lanleRa.ConnectorLib.Routing;

public static class ActionLocator
{
    /// <summary>
    /// With no IHostEnvironment registered, the comparison with true fails, so debug-only actions
    /// are excluded.
    /// </summary>
    private static bool IncludeDebug(IServiceProvider serviceProvider) =>
        serviceProvider.GetService<IHostEnvironment>()?.IsDevelopment() == true;

    /// <summary>
    /// ActivatorUtilities resolves constructor parameters from serviceProvider, so one action type
    /// whose constructor cannot be satisfied makes the whole call throw.
    /// </summary>
    public static List<ConnectorAction> GetAll(Assembly assembly, IServiceProvider serviceProvider)
    {
        var includeDebug = IncludeDebug(serviceProvider);
        return assembly.GetTypes()
            .Select(t => (Type: t, Attr: t.GetCustomAttribute<ActionAttribute>()))
            .Where(x => x.Attr is { IsExact: true } && !x.Type.IsAbstract && typeof(ConnectorAction).IsAssignableFrom(x.Type) && (!x.Attr.DebugOnly || includeDebug))
            .Select(x =>
            {
                var instance = (ConnectorAction)ActivatorUtilities.CreateInstance(serviceProvider, x.Type);
                // An exact action answers to exactly one name, so its pattern doubles as
                // ActionName.
                instance.ActionName = x.Attr.Pattern;
                return instance;
            })
            .ToList();
    }

    public static List<ConnectorAction> GetAllDynamic(Assembly assembly, IServiceProvider serviceProvider)
    {
        var includeDebug = IncludeDebug(serviceProvider);
        return assembly.GetTypes()
            .Select(t => (Type: t, Attr: t.GetCustomAttribute<ActionAttribute>()))
            .Where(x => x.Attr is { IsExact: false } && !x.Type.IsAbstract && typeof(ConnectorAction).IsAssignableFrom(x.Type) && (!x.Attr.DebugOnly || includeDebug))
            .Select(x => (ConnectorAction)ActivatorUtilities.CreateInstance(serviceProvider, x.Type))
            .ToList();
    }

    public static ConnectorAction? Get(Assembly assembly, IServiceProvider serviceProvider, string name)
    {
        var includeDebug = IncludeDebug(serviceProvider);
        // Types without an ActionAttribute drop out here, so no later step needs to check for
        // them.
        var candidates = assembly.GetTypes()
            .Where(t => !t.IsAbstract && typeof(ConnectorAction).IsAssignableFrom(t))
            .Select(t => (Type: t, Attr: t.GetCustomAttribute<ActionAttribute>()))
            .Where(x => x.Attr is not null && (!x.Attr.DebugOnly || includeDebug))
            .ToList();

        // The comparison is case-sensitive ordinal equality, and if two exact actions share a
        // pattern, the first in GetTypes order wins.
        var exact = candidates.FirstOrDefault(x => x.Attr.IsExact && x.Attr.Pattern == name);
        // The tuple is a value type, so a miss yields a default tuple whose Type is null rather
        // than a null result.
        if (exact.Type is not null)
        {
            var instance = (ConnectorAction)ActivatorUtilities.CreateInstance(serviceProvider, exact.Type);
            instance.ActionName = name;
            return instance;
        }

        // Sort regexes by Literal Count (Required first, e.g. "clio/sent-mail"), then Capture Count (fewest first).
        // This ensures "clio/sent-mail/:id" matches before "clio/:id" and "clio/:path" matches before "clio/:id/:field".
        var regexCandidates = candidates
            .Where(x => !x.Attr.IsExact && !x.Attr.IsCatchAll)
            .OrderByDescending(x => x.Attr.LiteralGroupCount)
            .ThenBy(x => x.Attr.CaptureNames.Count)
            .ThenByDescending(x => x.Attr.Pattern.Length - x.Attr.CaptureNames.Sum(n => n.Length + 1))
            .ToList();

        // The first candidate whose TryMatch succeeds wins. The last sort key scores the literal
        // text left after removing each capture name plus one character, e.g. "clio/sent-mail/:id"
        // scores 18 - 3 = 15.
        foreach (var c in regexCandidates)
        {
            if (c.Attr.TryMatch(name, out var captures))
            {
                var instance = (ConnectorAction)ActivatorUtilities.CreateInstance(serviceProvider, c.Type);
                instance.ActionName = name;
                // Captures are applied after ActionName, onto the freshly created instance.
                SetCapturedProperties(instance, c.Type, captures);
                return instance;
            }
        }

        // Only the first catch-all in GetTypes order is considered, and it still has to pass
        // TryMatch.
        var catchAll = candidates.FirstOrDefault(x => x.Attr.IsCatchAll);
        if (catchAll.Type is not null && catchAll.Attr.TryMatch(name, out var catchAllCaptures))
        {
            var instance = (ConnectorAction)ActivatorUtilities.CreateInstance(serviceProvider, catchAll.Type);
            instance.ActionName = name;
            SetCapturedProperties(instance, catchAll.Type, catchAllCaptures);
            return instance;
        }

        return null;
    }

    /// <summary>
    /// Each key is matched to a public instance property ignoring case, so a capture "id" fills a
    /// property Id. Keys without a property are skipped, and values go in as strings, so target
    /// properties must accept a string.
    /// </summary>
    private static void SetCapturedProperties(ConnectorAction action, Type type, Dictionary<string, string> captures)
    {
        foreach (var (key, value) in captures)
        {
            var prop = type.GetProperty(key, BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance);
            prop?.SetValue(action, value);
        }
    }
}
