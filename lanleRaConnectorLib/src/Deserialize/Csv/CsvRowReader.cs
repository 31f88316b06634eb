namespace lanleRa.ConnectorLib.Deserialize.Csv;

using System.Collections.Generic;
using System.IO;
using System.Text;

public sealed class CsvReaderOptions
    {
    public char Delimiter { get; set; } = ',';

    /// <summary>Drops rows with no content, including the empty row left by a trailing line break.</summary>
    public bool SkipBlankRows { get; set; } = true;
    }

/// <summary>
/// Splits CSV text into rows of raw string cells.
/// </summary>
/// <remarks>
/// A cell wrapped in double quotes may contain the delimiter and line breaks, and a doubled
/// quote inside one is a literal quote. Everything else is delimiter-separated, and cells are
/// returned verbatim — no trimming, no type inference; converting a cell into a typed value is
/// the deserializer's job.
///
/// Rows are yielded as they are read, so a large source can be streamed through this reader:
/// each row is handed on as soon as its line break is reached.
/// </remarks>
public static class CsvRowReader
    {
    public static IEnumerable<IReadOnlyList<string?>> Read(string csv, CsvReaderOptions? options = null)
    {
        using var reader = new StringReader(csv);

        foreach (var row in Read(reader, options))
            yield return row;
        }

    public static IEnumerable<IReadOnlyList<string?>> Read(TextReader reader, CsvReaderOptions? options = null)
    {
        options ??= new CsvReaderOptions();

        var delimiter = options.Delimiter;
        var row = new List<string?>();
        var cell = new StringBuilder();

        // hasContent marks a row that has seen anything other than a line break.
        var inQuotes = false;
        var hasContent = false;
        // Set after a \r so a following \n does not end a second, blank row.
        var pendingCr = false;
        int value;

        while ((value = reader.Read()) >= 0)
            {
            var c = (char)value;

            // Swallow the \n of a \r\n; a lone \r already ended its row.
            if (pendingCr)
                {
                pendingCr = false;

                if (c == '\n')
                    continue;
                }

            if (inQuotes)
                {
                if (c != '"')
                    cell.Append(c);
                else if (reader.Peek() == '"')
                    {
                    cell.Append('"');
                    // Consumes the second quote of the pair so it is not read as a closing quote.
                    reader.Read();
                    }
                else
                    inQuotes = false;

                continue;
                }

            if (c == '"')
                {
                inQuotes = true;
                // A row holding only "" still counts as content, yielding one empty cell.
                hasContent = true;
                continue;
                }

            if (c == delimiter)
                {
                row.Add(cell.ToString());
                cell.Clear();
                // A row of only delimiters, such as ",,", is not blank; it yields three empty
                // cells.
                hasContent = true;
                continue;
                }

            if (c == '\n' || c == '\r')
                {
                if (c == '\r')
                    pendingCr = true;

                // The same List is never reused after yielding; a fresh one keeps earlier rows
                // intact for callers that keep them.
                if (hasContent || !options.SkipBlankRows)
                    {
                    row.Add(cell.ToString());
                    yield return row;
                    row = [];
                    }

                cell.Clear();
                hasContent = false;
                continue;
                }

            cell.Append(c);
            hasContent = true;
            }

        // "a,b" with no trailing newline still has a row; "a," still has a second cell.
        if (hasContent)
            {
            row.Add(cell.ToString());
            yield return row;
            }
        }
    }
