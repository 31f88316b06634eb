using System.Text.Json;

using lanleRa.ConnectorLib.Deserialize.JsonFlattener;

namespace lanleRa.ConnectorLib.Deserialize.JsonTyper;

public static class JsonTyper
{
    public static IEnumerable<Dictionary<string, object?>> TypeRows(
        IEnumerable<FlattenedRow> rows,
        Dictionary<string, ITypeConverter> columns)
    {
        foreach (var row in rows)
        {
            var typed = new Dictionary<string, object?>(columns.Count);
            // Every column appears in every row: a missing or JSON-null value gives null, and the
            // converter is not called.
            foreach (var (name, converter) in columns)
            {
                if (converter is Converters.CalculatedConverter calculated)
                {
                    // A calculated column receives the whole row context rather than a projected
                    // field, and gives null when the row has no context.
                    typed[name] = row.Context.HasValue ? Detach(calculated.Convert(row.Context.Value)) : null;
                    continue;
                }

                row.Fields.TryGetValue(name, out var element);
                // The element is not null here because TryGetValue found it and the pattern
                // checked it; an Undefined element from a missed lookup has a kind other than
                // Null.
                typed[name] = element is { ValueKind: not JsonValueKind.Null }
                    ? Detach(converter.Convert(element!.Value)) : null;
            }
            yield return typed;
        }
    }

    /// A JsonElement value is a window into its document, and the owning
    /// JsonDocument is disposed once a deserialization completes. Clone
    /// detaches the element so it owns its bytes; everything else is already
    /// detached and passes through untouched.
    private static object? Detach(object? converted) => converted is JsonElement element
        ? element.Clone()
        : converted;
}
