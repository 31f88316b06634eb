/*
 * Picks one JSON string file for T from its attributes and answers label lookups from it, falling
 * back to the last key segment. A [Localization] key takes precedence: it reads
 * entities/<key>.json if [Entity] is also present, otherwise actions/<key>.json. Next comes an
 * [Entity] pattern, whose file must exist. Last come action-like types: an [Action] pattern, then
 * the first [EntityAction] action, then the type name, all read from actions/. A missing or
 * malformed action file only disables lookups. Names with braces are treated as dynamic and get no
 * file. Any other type throws at construction.
 */
using lanleRa.ConnectorLib.Routing;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Reflection;

namespace lanleRa.ConnectorLib.Localization;

public class JsonFileLocalizationService<T> : ILocalizationService<T>
{
    private readonly JObject? _strings;

    public string EntityName { get; }
    public bool IsEnabled { get; }

    public JsonFileLocalizationService(IHostEnvironment env)
    {
        var localizationAttr = typeof(T).GetCustomAttribute<LocalizationAttribute>();
        var entityAttr = typeof(T).GetCustomAttribute<EntityAttribute>();
        var entityActionAttr = typeof(T).GetCustomAttributes<EntityActionAttribute>().FirstOrDefault();
        var connectorActionAttr = typeof(T).GetCustomAttribute<ActionAttribute>();

        var basePath = Path.Combine(env.ContentRootPath, "Strings", "en-US");

        // Here a missing file leaves IsEnabled false with EntityName set, while malformed JSON
        // throws.
        if (localizationAttr != null)
        {
            EntityName = localizationAttr.Key;
            var subdir = entityAttr != null ? "entities" : "actions";
            var filePath = Path.Combine(basePath, subdir, $"{EntityName}.json");
            if (File.Exists(filePath))
            {
                try
                {
                    _strings = JObject.Parse(File.ReadAllText(filePath));
                    IsEnabled = true;
                }
                catch (JsonException ex)
                {
                    throw new InvalidOperationException($"Malformed JSON in localization file '{EntityName}'", ex);
                }
            }
        }
        else if (entityAttr != null)
        {
            EntityName = entityAttr.Pattern;
            // A pattern such as "orders/{id}" counts as dynamic, so lookups are disabled and no
            // file is read.
            IsEnabled = !IsDynamicEntity(EntityName);
            if (!IsEnabled)
            {
                _strings = null;
                return;
            }

            // For a static entity the file is required; a missing file becomes an
            // InvalidOperationException that names the expected path.
            try
            {
                var filePath = Path.Combine(basePath, "entities", $"{EntityName}.json");
                _strings = JObject.Parse(File.ReadAllText(filePath));
            }
            catch (FileNotFoundException ex)
            {
                throw new InvalidOperationException(
                    $"Localization file not found for entity '{EntityName}'. " +
                    $"Expected: Strings/en-US/entities/{EntityName}.json", ex);
            }
            catch (JsonException ex)
            {
                throw new InvalidOperationException($"Malformed JSON in localization file for entity '{EntityName}'", ex);
            }
        }
        else if (entityActionAttr != null || connectorActionAttr != null || typeof(ConnectorAction).IsAssignableFrom(typeof(T)))
        {
            if (connectorActionAttr != null)
            {
                EntityName = connectorActionAttr.Pattern;
                // Only the [Action] pattern is tested for braces; names from [EntityAction] or the
                // type name go straight to the file check.
                if (IsDynamicEntity(EntityName))
                {
                    _strings = null;
                    IsEnabled = false;
                    return;
                }
            }
            else if (entityActionAttr != null)
            {
                EntityName = entityActionAttr.Action;
            }
            else
            {
                EntityName = typeof(T).Name;
            }

            var filePath = Path.Combine(basePath, "actions", $"{EntityName}.json");
            if (File.Exists(filePath))
            {
                try
                {
                    _strings = JObject.Parse(File.ReadAllText(filePath));
                    IsEnabled = true;
                }
                catch (JsonException)
                {
                    _strings = null;
                    IsEnabled = false;
                }
            }
            else
            {
                _strings = null;
                IsEnabled = false;
            }
        }
        else
        {
            throw new InvalidOperationException($"Type {typeof(T).Name} must have [Entity], [Action], or [EntityAction] attribute");
        }
    }

    /// <summary>
    /// Both braces must appear somewhere in the name; neither their order nor their position is
    /// checked.
    /// </summary>
    static bool IsDynamicEntity(string name) => name.Contains('{') && name.Contains('}');

    /// <summary>
    /// Keys are joined with dots and then walked. With {"fields":{"name":"Name"}},
    /// GetLabel("fields","name") gives "Name"; if the entry is absent or lookups are disabled, it
    /// gives "name".
    /// </summary>
    public string GetLabel(params string[] keys)
    {
        var key = string.Join(".", keys);

        if (!IsEnabled || _strings == null)
            return GetFallbackLabel(key);

        return NavigatePath(_strings, key) ?? GetFallbackLabel(key);
    }

    /// <summary>
    /// Returns null for a missing step, a non-object in the middle of the path, or a non-string
    /// end, so the caller falls back.
    /// </summary>
    static string? NavigatePath(JObject obj, string key)
    {
        JToken? current = obj;
        foreach (var part in key.Split('.'))
        {
            if (current is not JObject o || !o.TryGetValue(part, out current))
                return null;
        }
        return current?.Type == JTokenType.String ? current.ToString() : null;
    }

    /// <summary>
    /// Returns the text after the last dot, so "fields.status" gives "status", and a key with no
    /// dot comes back unchanged.
    /// </summary>
    static string GetFallbackLabel(string key)
    {
        var parts = key.Split('.');
        return parts.Length > 0 ? parts[^1] : key;
    }
}
