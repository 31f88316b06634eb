using System.Text.Json;
using lanleRa.ConnectorLib.Deserialize.JsonFlattener.Compilation;

namespace lanleRa.ConnectorLib.Deserialize.JsonFlattener;

/// <summary>
/// Flattens nested JSON into tabular rows.
/// </summary>
/// <remarks>
/// Follow the flattening pipeline: first <see cref="Compile"/> to build a cached compiled artifact,
/// then <see cref="Flatten(JsonDocument, Compilation.JsonFlattenerCompiledTable)"/> to execute it.
/// </remarks>
public class JsonFlattener
{
    /// <summary>
    /// Compiles a pure schema definition into an immutable execution plan.
    /// </summary>
    /// <param name="definition">Table definition with source array and field paths.</param>
    /// <returns>Compiled table ready for repeated execution.</returns>
    /// <remarks>Validate the definition first with <see cref="Validation.TableDefinitionValidator"/>.</remarks>
    public static JsonFlattenerCompiledTable Compile(TableDefinition definition)
    {
        // No validation runs here; an invalid definition throws, from PathParser,
        // ArgumentException or JsonPath.Parse, instead of returning errors.
        return JsonFlattenerCompiler.Compile(definition);
    }

    /// <summary>
    /// Executes a compiled table against JSON data to produce flattened rows.
    /// </summary>
    /// <param name="doc">JSON document to flatten.</param>
    /// <param name="compiled">Compiled table from <see cref="Compile"/>.</param>
    /// <returns>Flattened rows, one per selected source element.</returns>
    public static List<FlattenedRow> Flatten(
        JsonDocument doc,
        JsonFlattenerCompiledTable compiled)
    {
        // Rows may hold JsonElements tied to doc, so the document must stay undisposed while the
        // rows are in use.
        if (compiled.SourcePath == null)
            compiled = new JsonFlattenerCompiledTable { SourcePath = SourceArrayInferrer.Infer(doc.RootElement, compiled.Fields), Fields = compiled.Fields };
        return JsonFlattenerExecutor.Execute(doc.RootElement, compiled);
    }

    /// <summary>
    /// Convenience overload that compiles and executes in one step.
    /// </summary>
    /// <param name="doc">JSON document to flatten.</param>
    /// <param name="definition">Table definition to compile and execute.</param>
    /// <returns>Flattened rows.</returns>
    public static List<FlattenedRow> Flatten(
        JsonDocument doc,
        TableDefinition definition)
    {
        // This overload recompiles on every call; keep a compiled table when flattening many
        // documents with one definition.
        var compiled = Compile(definition);
        return Flatten(doc, compiled);
    }
}
