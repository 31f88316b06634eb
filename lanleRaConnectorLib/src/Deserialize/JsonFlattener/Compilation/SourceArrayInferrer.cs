/*
 * Works out the chain of segments that the executor descends, by walking the document alongside
 * the fields' nested property paths. At each object it follows the first property, in document
 * order, that starts some path of two or more segments and holds an object or an array, then
 * strips that name from the paths and recurses. Only one chain is built, so sibling branches after
 * the chosen property are never examined.
 */
using System.Text.Json;
using lanleRa.ConnectorLib.Deserialize.JsonFlattener.Compilation;

namespace lanleRa.ConnectorLib.Deserialize.JsonFlattener.Compilation;

public static class SourceArrayInferrer
{
    /// <summary>
    /// Single-segment paths are leaf properties and never add a segment, so only deeper paths are
    /// kept.
    /// </summary>
    public static SourcePathSegment[] Infer(JsonElement root, CompiledField[] fields)
    {
        var pathsList = fields
            .Where(f => f.PathSegments != null && f.PathSegments.Length > 1)
            .Select(f => f.PathSegments!)
            .ToList();
        var result = new List<SourcePathSegment>();
        InferRecursive(root, pathsList, result);
        return result.ToArray();
    }

    /// <summary>
    /// A non-object element ends the chain, so a document whose root is an array infers no segments
    /// here.
    /// </summary>
    private static void InferRecursive(JsonElement element, List<string[]> currentPaths, List<SourcePathSegment> result)
    {
        if (element.ValueKind != JsonValueKind.Object)
        {
            return;
        }

        foreach (var property in element.EnumerateObject())
        {
            var name = property.Name;
            // Paths of length one are only leaf reads at this level, so they cannot start a deeper
            // segment.
            var pathsWithName = currentPaths.Where(p => p.Length > 1 && p[0] == name).ToList();
            if (pathsWithName.Count == 0)
            {
                continue;
            }

            var strippedPaths = pathsWithName.Select(p => p.AsSpan(1).ToArray()).ToList();

            // Example: for paths ["orders","id"] and ["orders","lines","sku"], an "orders" array
            // adds orders as an array segment. The first order whose "lines" is a non-empty array
            // or an object is descended into, which adds lines as well.
            if (property.Value.ValueKind == JsonValueKind.Array)
            {
                result.Add(new SourcePathSegment(name, IsArray: true));
                foreach (var child in property.Value.EnumerateArray())
                {
                    if (CanDescendDeeper(child, strippedPaths))
                    {
                        InferRecursive(child, strippedPaths, result);
                        return;
                    }
                }
                // The array segment is kept even when no element allows a deeper descent.
                return;
            }

            // A matching property with a scalar value is skipped, and the loop moves on to later
            // properties.
            if (property.Value.ValueKind == JsonValueKind.Object)
            {
                result.Add(new SourcePathSegment(name, IsArray: false));
                InferRecursive(property.Value, strippedPaths, result);
                return;
            }
        }
    }

    /// <summary>
    /// True only when the element is an object with a property, named by a path still two or more
    /// segments long, whose value is an object or a non-empty array.
    /// </summary>
    private static bool CanDescendDeeper(JsonElement element, List<string[]> paths)
    {
        if (element.ValueKind != JsonValueKind.Object)
        {
            return false;
        }

        var pathsWithDepth = paths.Where(p => p.Length > 1).ToList();
        if (pathsWithDepth.Count == 0)
        {
            return false;
        }

        foreach (var property in element.EnumerateObject())
        {
            if (!pathsWithDepth.Any(p => p[0] == property.Name))
            {
                continue;
            }

            if (property.Value.ValueKind == JsonValueKind.Object)
            {
                return true;
            }

            if (property.Value.ValueKind == JsonValueKind.Array && property.Value.GetArrayLength() > 0)
            {
                return true;
            }
        }

        return false;
    }
}
