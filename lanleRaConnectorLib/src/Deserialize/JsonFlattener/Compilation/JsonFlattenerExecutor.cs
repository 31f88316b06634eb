/*
 * Reads a parsed JSON document and yields one flat row per element reached along a precomputed
 * chain of source segments, with named fields pulled out by property path or JSONPath. Execute
 * checks that the chain is set, then hands off to ExecuteRecursive, which descends one segment per
 * call and enumerates each array segment. At every level it reads the fields that are not under
 * that segment, then re-expresses the remaining property paths relative to the child before
 * descending. At the leaf each row is filled from the deepest element, and outer values are merged
 * in on the way back up.
 */
using System.Text.Json;
using lanleRa.ConnectorLib.Deserialize.JsonFlattener.Compilation;

namespace lanleRa.ConnectorLib.Deserialize.JsonFlattener.Compilation;

public static class JsonFlattenerExecutor
{
    /// <summary>
    /// Returns every row eagerly as a list, each holding a value (or null) for every field name
    /// plus the leaf element it was read from.
    /// </summary>
    public static List<FlattenedRow> Execute(JsonElement root, JsonFlattenerCompiledTable table)
    {
        // Without an inferred source path there is no chain to descend, so execution refuses to
        // start rather than guess.
        if (table.SourcePath == null)
        {
            throw new InvalidOperationException("SourcePath must be resolved before execution. Use JsonFlattener.Flatten to ensure inference is performed first.");
        }

        var fieldsWithPaths = table.Fields
            .Select(f => new FieldWithPath(f.Name, f.PathSegments, f.JsonPath))
            .ToList();

        return ExecuteRecursive(root, table.SourcePath, 0, fieldsWithPaths).ToList();
    }

    private static IEnumerable<FlattenedRow> ExecuteRecursive(
        JsonElement current,
        SourcePathSegment[] sourcePath,
        int pathIndex,
        List<FieldWithPath> fields)
    {
        // Past the last segment the current element is the row's context, and all remaining fields
        // are read relative to it.
        if (pathIndex >= sourcePath.Length)
        {
            var row = new Dictionary<string, JsonElement?>();
            ExtractFields(current, fields, row);
            yield return new FlattenedRow { Fields = row, Context = current };
            yield break;
        }

        var segment = sourcePath[pathIndex];

        // Fields that do not start with this segment's name are read here, at the outer level, and
        // also passed down as relative paths; the outer value fills a row only where the inner one
        // is null.
        var (scalarFields, navigatedFields) = PartitionFields(fields, segment);

        var scalars = new Dictionary<string, JsonElement?>();
        ExtractFields(current, scalarFields, scalars);

        JsonElement section;
        // A root-array segment stands for the current element itself, so no property is looked up
        // and every field is kept for the next level.
        if (segment.IsRootArray)
        {
            section = current;
        }
        else
        {
            // A missing property or a non-object parent ends this branch with no rows, so values
            // read into scalars at this level are dropped as well.
            if (current.ValueKind != JsonValueKind.Object || !current.TryGetProperty(segment.Name, out section))
            {
                yield break;
            }
        }

        // Example: with segment "orders", the path ["orders","id"] becomes ["id"] for each order
        // element.
        var strippedFields = StripPrefix(navigatedFields, segment.Name);

        if (segment.IsArray)
        {
            // A non-array value under an array segment, or an empty array, produces no rows for
            // this branch.
            if (section.ValueKind != JsonValueKind.Array)
            {
                yield break;
            }

            foreach (var element in section.EnumerateArray())
            {
                foreach (var row in ExecuteRecursive(element, sourcePath, pathIndex + 1, strippedFields))
                {
                    foreach (var (key, value) in scalars)
                    {
                        // Only a missing key or a C# null is replaced; a JSON null literal is a
                        // JsonElement with kind Null, so it is kept and hides the outer value.
                        if (!row.Fields.TryGetValue(key, out var existing) || existing == null)
                        {
                            row.Fields[key] = value;
                        }
                    }
                    yield return row;
                }
            }
        }
        else
        {
            foreach (var row in ExecuteRecursive(section, sourcePath, pathIndex + 1, strippedFields))
            {
                foreach (var (key, value) in scalars)
                {
                    if (!row.Fields.TryGetValue(key, out var existing) || existing == null)
                    {
                        row.Fields[key] = value;
                    }
                }
                yield return row;
            }
        }
    }

    /// <summary>
    /// Sorts fields for one level: JSONPath fields and all fields under a root-array segment go
    /// only down, as do paths that start with this segment's name; every other field goes both
    /// ways.
    /// </summary>
    private static (List<FieldWithPath> Scalars, List<FieldWithPath> NavigatedFields) PartitionFields(
        List<FieldWithPath> fields,
        SourcePathSegment segment)
    {
        var scalarFields = new List<FieldWithPath>();
        var navigatedFields = new List<FieldWithPath>();

        foreach (var field in fields)
        {
            // JSONPath expressions are evaluated only at the leaf context, never at intermediate
            // levels.
            if (field.JsonPath != null)
            {
                navigatedFields.Add(field);
                continue;
            }

            if (segment.IsRootArray)
            {
                navigatedFields.Add(field);
                continue;
            }

            if (field.PathSegments != null && field.PathSegments.Length > 0 && field.PathSegments[0] == segment.Name)
            {
                navigatedFields.Add(field);
            }
            else
            {
                scalarFields.Add(field);
                navigatedFields.Add(field);
            }
        }

        return (scalarFields, navigatedFields);
    }

    /// <summary>
    /// When we've navigated from root through segment (descended into it), strip that prefix from each
    /// field's path so that for segment at index N, paths are relative to the segment element.
    /// </summary>
    private static List<FieldWithPath> StripPrefix(List<FieldWithPath> fields, string prefix)
    {
        // An empty prefix matches nothing to strip, so the same list instance is returned.
        if (prefix == "")
        {
            return fields;
        }

        var result = new List<FieldWithPath>(fields.Count);
        foreach (var field in fields)
        {
            if (field.JsonPath != null)
            {
                result.Add(field);
                continue;
            }

            if (field.PathSegments != null && field.PathSegments.Length > 0)
            {
                // Only the first segment is removed, once per level, so ["a","b"] under prefix "a"
                // becomes ["b"] and paths with another first segment pass through unchanged.
                if (field.PathSegments[0] == prefix)
                {
                    result.Add(new FieldWithPath(
                        field.Name,
                        field.PathSegments.AsSpan(1).ToArray(),
                        null));
                }
                else
                {
                    result.Add(field);
                }
            }
            else
            {
                result.Add(field);
            }
        }
        return result;
    }

    /// <summary>
    /// Writes one entry per field, so the row always has every field name; if two fields share a
    /// name, the later one overwrites the earlier.
    /// </summary>
    private static void ExtractFields(
        JsonElement current,
        List<FieldWithPath> fields,
        Dictionary<string, JsonElement?> row)
    {
        foreach (var field in fields)
        {
            if (field.JsonPath != null)
            {
                row[field.Name] = EvaluateJsonPath(current, field.JsonPath);
            }
            else if (field.PathSegments != null)
            {
                row[field.Name] = NavigateRelative(current, field.PathSegments);
            }
            else
            {
                // A field with neither a JSONPath nor a property path is recorded as null instead
                // of being omitted.
                row[field.Name] = null;
            }
        }
    }

    /// <summary>
    /// An empty path returns the element itself; otherwise each segment must name a property of an
    /// object. For example, ["a","b"] on {"a":5} stops at 5, which is not an object, and returns
    /// null.
    /// </summary>
    private static JsonElement? NavigateRelative(JsonElement current, string[] pathSegments)
    {
        if (pathSegments.Length == 0)
        {
            return current;
        }

        var element = current;
        foreach (var segment in pathSegments)
        {
            if (element.ValueKind != JsonValueKind.Object || !element.TryGetProperty(segment, out var next))
            {
                return null;
            }

            element = next;
        }

        return element;
    }

    private static JsonElement? EvaluateJsonPath(JsonElement context, Json.Path.JsonPath jsonPath)
    {
        // Wraps the element as a JsonNode so the JSONPath library can evaluate it; a null or
        // undefined context cannot match anything and yields null.
        var node = context.ValueKind switch
        {
            JsonValueKind.Object => (System.Text.Json.Nodes.JsonNode?)System.Text.Json.Nodes.JsonObject.Create(context),
            JsonValueKind.Array => System.Text.Json.Nodes.JsonArray.Create(context),
            JsonValueKind.Undefined or JsonValueKind.Null => null,
            _ => System.Text.Json.Nodes.JsonValue.Create(context)
        };

        if (node == null)
        {
            return null;
        }

        try
        {
            var result = jsonPath.Evaluate(node);
            if (result.Matches == null || result.Matches.Count == 0)
            {
                return null;
            }
            // A single match is returned as that value, not wrapped in an array.
            if (result.Matches.Count == 1)
            {
                return JsonNodeToElement(result.Matches[0].Value);
            }
            var arr = new System.Text.Json.Nodes.JsonArray();
            foreach (var match in result.Matches)
            {
                // Each match is cloned because a JsonNode that already has a parent cannot be
                // added to a second array.
                arr.Add(match.Value?.DeepClone());
            }
            return JsonNodeToElement(arr);
        }
        catch
        {
            // Any exception during evaluation or conversion is reported as a null field value
            // instead of ending the whole flatten.
            return null;
        }
    }

    private static JsonElement? JsonNodeToElement(System.Text.Json.Nodes.JsonNode? node)
    {
        // A match whose value is JSON null comes back as a null node, so it is reported as C#
        // null, the same as no match.
        return node == null ? null : JsonSerializer.SerializeToElement(node);
    }

    /// <summary>
    /// Holds at most one locator per field in practice: either PathSegments or JsonPath, with
    /// JsonPath taking precedence wherever both are set.
    /// </summary>
    private record FieldWithPath(string Name, string[]? PathSegments, Json.Path.JsonPath? JsonPath);
}
