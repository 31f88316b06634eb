using System.Globalization;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using lanleRa.ConnectorLib.Converters;
using lanleRa.Microservice.Shared.Request;

namespace lanleRa.ConnectorLib.ActionSerializer;

/// <summary>
/// Builds URL-encoded form entries from the action's input values, using the same conversion
/// as the JSON body.
/// </summary>
public class FormSerializer
{
    private readonly FormSerializerOptions _options;

    /// <summary>
    /// Instantiates the form serializer.
    /// </summary>
    /// <param name="options">The serializer options; defaults are used when null.</param>
    public FormSerializer(FormSerializerOptions? options = null)
    {
        _options = options ?? new FormSerializerOptions();
    }

    /// <summary>
    /// Builds the form entries from the action's input values.
    /// </summary>
    /// <param name="input">The action's input values.</param>
    /// <param name="fields">The action's declared fields.</param>
    public List<KeyValuePair<string, string>> Serialize(JObject input, IEnumerable<ActionField> fields)
    {
        var form = new List<KeyValuePair<string, string>> { };

        foreach (var (path, value) in ActionValues.Convert(input, fields, _options))
        {
            // Each list item gets its index as an extra path segment, e.g. tags.0 becomes tags[0].
            if (value is List<object> list)
            {
                for (var i = 0; i < list.Count; i++)
                {
                    form.Add(new KeyValuePair<string, string>(GetKey($"{path}.{i}"), Format(list[i])));
                }
            }
            else
            {
                // Null only gets here with IncludeNull and is sent as an empty entry, not left
                // out.
                form.Add(new KeyValuePair<string, string>(GetKey(path), value is null ? "" : Format(value)));
            }
        }

        return form;
    }

    /// <summary>
    /// Resolves the form entry key of a field path, under the container when defined.
    /// </summary>
    /// <param name="field">The field path.</param>
    public string GetKey(string field)
    {
        // Digit-only segments in the field path itself are treated as list indices as well.
        var segments = Regex.Split(field, @"(?<!@odata)\.").ToList();

        // The container becomes the leading key, so field segments all go into brackets: with
        // container "data", "a.b" gives data[a][b].
        if (_options.Container is not null) { segments.Insert(0, _options.Container); }

        if (_options.ListIndexPosition == ListIndexPosition.Last)
        {
            // The first segment stays in front even when it is digits; later indices keep their
            // relative order, e.g. items.0.name gives items[name][0].
            var indices = segments.Skip(1).Where(IsIndex).ToList();
            var moved = new List<string> { segments[0] };
            moved.AddRange(segments.Skip(1).Where(s => !IsIndex(s)));
            moved.AddRange(indices);
            segments = moved;
        }

        return segments[0] + string.Concat(segments.Skip(1).Select(s => $"[{s}]"));
    }

    /// <summary>
    /// Whether a path segment is a list index.
    /// </summary>
    /// <param name="segment">The segment.</param>
    private static bool IsIndex(string segment) => segment.Length > 0 && segment.All(char.IsAsciiDigit);

    /// <summary>
    /// Formats a value as text.
    /// </summary>
    /// <param name="value">The value.</param>
    private static string Format(object value)
    {
        return value switch
        {
            bool boolean => boolean ? "true" : "false",
            IFormattable formattable => formattable.ToString(null, CultureInfo.InvariantCulture),
            _ => value.ToString() ?? ""
        };
    }
}
