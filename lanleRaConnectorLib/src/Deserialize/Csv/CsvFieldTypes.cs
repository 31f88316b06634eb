namespace lanleRa.ConnectorLib.Deserialize.Csv;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using lanleRa.Microservice.Shared.Enums;

/// <summary>
/// Infers column types from raw CSV text.
/// </summary>
/// <remarks>
/// A CSV source arrives with every value a string and no schema, so field types have to be
/// guessed. A parseable number is an integer or a decimal, "true"/"false" is a bool, and anything
/// <see cref="DateTime"/> accepts is a date. A column that mixes kinds, or holds a value none of
/// those readings reach, falls back to text — which loses nothing, since every CSV value is a
/// string anyway.
/// </remarks>
public static class CsvFieldTypes
    {
    public static Dictionary<string, FieldType> Infer(IReadOnlyList<string> header, IEnumerable<Dictionary<string, string?>> rows)
    {
        // Duplicate header names are inferred once, since rows are keyed by name.
        var names = header.Distinct(StringComparer.Ordinal).ToList();
        var candidates = names.ToDictionary(name => name, _ => new HashSet<FieldType>(), StringComparer.Ordinal);
        var mixed = new HashSet<string>(StringComparer.Ordinal);

        foreach (var row in rows)
            {
            foreach (var name in names)
                {
                // Blank or missing cells carry no type evidence, so an all-blank column has no
                // candidates and resolves to String.
                if (!row.TryGetValue(name, out var raw) || string.IsNullOrWhiteSpace(raw))
                    continue;

                var kind = Read(Unquote(raw));

                if (kind is null)
                    mixed.Add(name);
                else
                    candidates[name].Add(kind.Value);
                }
            }

        var types = new Dictionary<string, FieldType>(names.Count, StringComparer.Ordinal);

        foreach (var name in names)
            types[name] = Resolve(candidates[name], mixed.Contains(name));

        return types;
    }

    // Numbers are tried first, so "2024" reads as an integer rather than a date.
    private static FieldType? Read(string value)
    {
        if (decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out _))
            return value.Contains('.') ? FieldType.Double : FieldType.Int;

        // bool.TryParse ignores case and surrounding whitespace, so "TRUE" reads as Bool.
        if (bool.TryParse(value, out _))
            return FieldType.Bool;

        if (DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
            return FieldType.DateTime;

        return null;
        }

    // Integers and decimals together read as decimals; any other mix is text.
    private static FieldType Resolve(HashSet<FieldType> candidates, bool hasUnreadable)
    {
        if (hasUnreadable)
            return FieldType.String;

        // An empty candidate set falls through to String.
        if (candidates.Count == 1)
            return candidates.First();

        // For example, a column holding "3" and "3.5" resolves to Double.
        if (candidates.Count == 2 && candidates.Contains(FieldType.Double) && candidates.Contains(FieldType.Int))
            return FieldType.Double;

        return FieldType.String;
    }

    // Strips one pair of surrounding double quotes.
    private static string Unquote(string value) =>
        value.Length >= 2 && value[0] == '"' && value[^1] == '"'
            ? value[1..^1]
            : value;
    }
