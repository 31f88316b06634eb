/*
 * Checks that a table definition turns a JSON document into flat rows. The source array path picks
 * the rows, and each field reads from the current element or from an enclosing object. Definitions
 * are validated, then compiled before flattening, though Flatten also accepts an uncompiled
 * definition.
 */
using System.Text.Json;
using lanleRa.ConnectorLib.Deserialize.JsonFlattener;
using lanleRa.ConnectorLib.Deserialize.JsonFlattener.Validation;

namespace BackEnd.Tests.ConnectorData;

public class JsonFlattenerTests
{
    private static string Cells(FlattenedRow row, params string[] names) => string.Join("|", names.Select(n => row.Fields[n]?.ToString()));

    [Fact]
    public void Nested_arrays_flatten_to_one_row_per_line_with_outer_values()
    {
        using var doc = JsonDocument.Parse("""{"page":3,"orders":[{"id":1,"lines":[{"sku":"a","qty":2},{"sku":"b","qty":1}]},{"id":2,"lines":[{"sku":"c","qty":5}]}]}""");
        // orders[].lines[] yields one row per line. page is read from the root, orders.id from the
        // enclosing order, and qty through a JSON path rooted at the line.
        var definition = new TableDefinition
        {
            SourceArray = "orders[].lines[]",
            Fields = [new() { Name = "page", Path = "page" }, new() { Name = "order", Path = "orders.id" },
                new() { Name = "sku", Path = "sku" }, new() { Name = "qty", JsonPath = "$.qty" }],
        };

        Assert.True(TableDefinitionValidator.Validate(definition).IsValid);
        var rows = JsonFlattener.Flatten(doc, JsonFlattener.Compile(definition));

        Assert.Equal(["3|1|a|2", "3|1|b|1", "3|2|c|5"], rows.Select(r => Cells(r, "page", "order", "sku", "qty")));

        // A null order yields no rows, and the orders after it still flatten.
        using var withNull = JsonDocument.Parse("""{"orders":[null,{"id":4,"lines":[{"sku":"d","qty":1}]}]}""");
        // The document has no page, so the first cell is empty and the row starts with a
        // separator.
        Assert.Equal(["|4|d|1"], JsonFlattener.Flatten(withNull, JsonFlattener.Compile(definition)).Select(r => Cells(r, "page", "order", "sku", "qty")));
    }

    [Fact]
    public void Empty_source_array_iterates_a_root_array_and_inference_finds_the_array()
    {
        using var list = JsonDocument.Parse("""[{"a":1},{"a":2}]""");
        // An empty source array makes the root array itself the source of rows.
        var rows = JsonFlattener.Flatten(list, new TableDefinition { SourceArray = "", Fields = [new() { Name = "a", Path = "a" }] });
        Assert.Equal(["1", "2"], rows.Select(r => Cells(r, "a")));

        using var doc = JsonDocument.Parse("""{"total":2,"businesses":[{"name":"x"},{"name":"y"}]}""");
        // No source array is given, so inference picks businesses from the field paths, and total
        // repeats on every row.
        var inferred = new TableDefinition
        {
            InferSourceArray = true,
            Fields = [new() { Name = "name", Path = "businesses.name" }, new() { Name = "total", Path = "total" }],
        };
        Assert.True(TableDefinitionValidator.Validate(inferred).IsValid);
        Assert.Equal(["x|2", "y|2"], JsonFlattener.Flatten(doc, inferred).Select(r => Cells(r, "name", "total")));
    }
}
