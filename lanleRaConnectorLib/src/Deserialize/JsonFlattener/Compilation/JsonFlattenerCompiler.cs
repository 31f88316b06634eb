using System.Text.Json;
using lanleRa.ConnectorLib.Deserialize.JsonFlattener.Parsing;
using Json.Path;

namespace lanleRa.ConnectorLib.Deserialize.JsonFlattener.Compilation;

/// <summary>
/// Compiles a TableDefinition into an immutable execution plan.
/// Pre-parses all paths before execution.
/// 
/// Note: SourceArray must be defined (unless inferred), field names must not collide
/// </summary>
public static class JsonFlattenerCompiler
{
    /// <summary>
    /// Pre-validates and compiles a pure schema definition into an immutable execution plan.
    /// </summary>
    public static JsonFlattenerCompiledTable Compile(TableDefinition definition)
    {
        SourcePathSegment[]? sourcePath;
        // An inferred source array leaves SourcePath null, so the executor derives it; an explicit
        // SourceArray wins even when inference is on.
        if (definition.InferSourceArray && definition.SourceArray == null)
        {
            sourcePath = null;
        }
        else
        {
            // With inference off and SourceArray null, ParseSourceArray throws PathParseException;
            // run the validator first.
            var sourceArraySegments = PathParser.ParseSourceArray(definition.SourceArray!);
            sourcePath = BuildSourcePath(sourceArraySegments);
        }

        var compiledFields = definition.Fields
            .Select(f => CompileField(f))
            .ToArray();

        return new JsonFlattenerCompiledTable
        {
            SourcePath = sourcePath,
            Fields = compiledFields
        };
    }

    /// <summary>
    /// Converts SourceArray segments to SourcePathSegment[] for fast execution.
    /// Extracts property names and marks array descents.
    /// </summary>
    private static SourcePathSegment[] BuildSourcePath(SourceArraySegment[] segments)
    {
        var result = new List<SourcePathSegment>();
        // A property name waits here until the next segment shows whether it is an object step or
        // an array descent.
        string? pendingName = null;

        foreach (var segment in segments)
        {
            if (segment is PropertySegment ps)
            {
                if (pendingName != null)
                {
                    // Previous property wasn't followed by [] - navigate into it as an object
                    result.Add(new SourcePathSegment(pendingName, IsArray: false));
                }

                pendingName = ps.Name;
            }
            else if (segment is ArraySegment)
            {
                if (pendingName != null)
                {
                    // It's a property followed by [], which means navigating INTO an array property
                    result.Add(new SourcePathSegment(pendingName, IsArray: true));
                }
                else
                {
                    // [] at the start means root is the array
                    result.Add(SourcePathSegment.CreateRootArray());
                }

                pendingName = null;
            }
        }

        if (pendingName != null)
        {
            // The validator's EndsWith check catches this first; it is reached only when Compile
            // runs on an unvalidated definition.
            throw new ArgumentException(
                $"Invalid sourceArray: trailing property '{pendingName}'. " +
                $"sourceArray must be \"\" or end with [].");
        }

        return result.ToArray();
    }

    /// <summary>
    /// Compiles a single field definition.
    /// </summary>
    private static CompiledField CompileField(FieldDefinition field)
    {
        // The check ignores whitespace-only JsonPath, so such a field falls through to Path, and
        // null Path then throws.
        if (!string.IsNullOrWhiteSpace(field.JsonPath))
        {
            return new CompiledField
            {
                Name = field.Name,
                JsonPath = Json.Path.JsonPath.Parse(field.JsonPath)
            };
        }

        return new CompiledField
        {
            Name = field.Name,
            PathSegments = PathParser.ParseFieldPath(field.Path!)
        };
    }
}
