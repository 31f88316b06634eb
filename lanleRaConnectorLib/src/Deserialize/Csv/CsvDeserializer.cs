namespace lanleRa.ConnectorLib.Deserialize.Csv;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using lanleRa.ConnectorLib.Deserialize.JsonTyper;
using lanleRa.ConnectorLib.Deserialize.JsonTyper.Converters;
using lanleRa.Microservice.Shared.Query;

/// <summary>
/// Turns CSV text into dictionaries keyed by each field's output name.
/// </summary>
/// <remarks>
/// Every column is converted through the field's <see cref="ITypeConverter"/>: an override when
/// one is given, otherwise the one <see cref="TypeConverterFactory.DefaultConverterFor"/> returns.
/// Calculated fields are the exception: a CSV cell has no place to hold one. They are rejected at
/// construction rather than emitting null under a column the caller asked for.
///
/// Columns are matched to fields by header name and read in whatever order they arrive in. A
/// column missing from the header, or a row short of it, yields null for that field.
///
/// The converter is resolved per field at construction and held for the lifetime of the
/// deserializer.
/// </remarks>
public sealed class CsvDeserializer
    {
    private readonly List<Column> _columns;
    private readonly CsvDeserializerOptions _options;

    /// <summary>
    /// Fields are resolved in order; an unknown or duplicate output name is not checked, so a later
    /// field with the same output name overwrites the earlier one in each row.
    /// </summary>
    public CsvDeserializer(IEnumerable<QueryFieldModel> fields, CsvDeserializerOptions? options = null)
        {
        _options = options ?? new CsvDeserializerOptions();

        var typeDefaults = _options.TypeDefaults ?? new JsonDeserializerTypeDefaults();
        var fieldOverrides = _options.FieldOverrides ?? new Dictionary<string, ITypeConverter>();
        var columnOverrides = _options.ColumnOverrides ?? new Dictionary<string, string>();

        _columns = [];

        foreach (var field in fields)
            {
            var outputName = _options.UseAlias && field.Alias != null ? field.Alias : field.Name;
            // Overrides are keyed by output name, so with UseAlias on they must use the alias, not
            // the field name.
            var converter = fieldOverrides.TryGetValue(outputName, out var overridden)
                ? overridden
                : TypeConverterFactory.DefaultConverterFor(field, typeDefaults);

            // This check also applies to an override, so a CalculatedConverter passed in
            // FieldOverrides is rejected too.
            if (converter is CalculatedConverter)
                {
                throw new ArgumentException(
                    $"Field '{outputName}' uses CalculatedConverter, which has no single-cell meaning in CSV.");
                }

            // Column overrides are keyed by the field's name, never its alias, unlike
            // FieldOverrides.
            var header = columnOverrides.TryGetValue(field.Name, out var named) ? named : field.Name;
            _columns.Add(new Column(outputName, header, converter));
            }
        }

    public IEnumerable<Dictionary<string, object?>> Deserialize(string csv)
        {
        using var reader = new StringReader(csv);

        foreach (var row in Deserialize(reader))
            yield return row;
        }

    public IEnumerable<Dictionary<string, object?>> Deserialize(TextReader reader)
        {
        var readerOptions = new CsvReaderOptions { Delimiter = _options.Delimiter, SkipBlankRows = true };
        using var rows = CsvRowReader.Read(reader, readerOptions).GetEnumerator();

        // An empty source, or one holding only blank rows, yields no rows at all, not even an
        // error.
        if (!rows.MoveNext())
            yield break;

        // The first non-blank row is always taken as the header; it never becomes a data row.
        var indexes = MapHeader(rows.Current);

        while (rows.MoveNext())
            {
            var cells = rows.Current;
            var row = new Dictionary<string, object?>(_columns.Count);

            foreach (var column in _columns)
                row[column.OutputName] = Value(cells, indexes, column);

            yield return row;
            }
        }

    private Dictionary<string, int> MapHeader(IReadOnlyList<string> header)
    {
        var indexes = new Dictionary<string, int>(_options.HeaderComparer);

        // Header cells are trimmed but data cells are not; a duplicated header name keeps its
        // first index.
        for (var i = 0; i < header.Count; i++)
            indexes.TryAdd(header[i].Trim(), i);

        return indexes;
    }

    private object? Value(IReadOnlyList<string> cells, Dictionary<string, int> indexes, Column column)
        {
        // A field whose header is absent, or a row shorter than that column's index, gives null
        // rather than throwing.
        if (!indexes.TryGetValue(column.Header, out var index) || index >= cells.Count)
            return null;

        var text = cells[index];

        // Only a zero-length cell counts as empty; whitespace still goes to the converter.
        return text.Length == 0 && _options.EmptyCellAsNull ? null : column.Converter.Convert(text);
        }

    private sealed record Column(string OutputName, string Header, ITypeConverter Converter);
    }
