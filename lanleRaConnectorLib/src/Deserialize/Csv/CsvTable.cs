namespace lanleRa.ConnectorLib.Deserialize.Csv;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

/// <summary>
/// A header-keyed view over a CSV source. The header is parsed on creation, before any data
/// rows are consumed.
///
/// Rows are produced on demand: <see cref="Rows"/> streams the source through
/// <see cref="CsvRowReader"/>, so a pass over a large table holds one row rather than the whole
/// table. The flip side is that the source can only be read once — materialize what you need
/// while the source is open.
/// </summary>
public sealed class CsvTable
    {
    public IReadOnlyList<string> Header { get; }

    /// <summary>
    /// Single-pass: enumerating Rows a second time yields nothing, since the shared enumerator is
    /// already spent.
    /// </summary>
    public IEnumerable<Dictionary<string, string?>> Rows { get; }

    public static CsvTable Read(string csv, CsvReaderOptions? options = null) =>
        new(CsvRowReader.Read(csv, options).GetEnumerator());

    public static CsvTable Read(TextReader reader, CsvReaderOptions? options = null) =>
        new(CsvRowReader.Read(reader, options).GetEnumerator());

    private CsvTable(IEnumerator<IReadOnlyList<string?>> rows)
        {
        // The first row is read eagerly here, so creating a table consumes the header from the
        // source immediately.
        if (!rows.MoveNext())
            {
            // With no header nothing else will enumerate, so the reader is released here.
            rows.Dispose();
            Header = [];
            Rows = [];

            return;
            }

        (Header, var columns) = MapHeader(rows.Current);
        Rows = Enumerate(rows, columns);
        }

    // The first occurrence of a duplicated cell wins, matching CsvDeserializer.MapHeader.
    private static (List<string> Header, Dictionary<string, int> Columns) MapHeader(IReadOnlyList<string?> cells)
    {
        var header = new List<string>(cells.Count);
        // Header matching here is always ordinal, unlike CsvDeserializer, whose comparer is
        // configurable.
        var columns = new Dictionary<string, int>(cells.Count, StringComparer.Ordinal);

        for (var i = 0; i < cells.Count; i++)
            if (columns.TryAdd(cells[i]!.Trim(), i))
                header.Add(cells[i]!.Trim());

        return (header, columns);
        }

    private static IEnumerable<Dictionary<string, string?>> Enumerate(
        IEnumerator<IReadOnlyList<string?>> rows, Dictionary<string, int> columns)
    {
        // Disposes the enumerator when a pass ends or is abandoned, closing the underlying
        // reader's iteration.
        using var stream = rows;

        while (stream.MoveNext())
            {
            var cells = stream.Current;
            var row = new Dictionary<string, string?>(columns.Count, StringComparer.Ordinal);

            foreach (var (name, index) in columns)
                row[name] = index < cells.Count ? cells[index] : null;

            yield return row;
            }
        }
    }
