using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using lanleRa.ConnectorLib.Converters;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;

namespace lanleRa.ConnectorLib.ActionSerializer;

/// <summary>
/// Builds a JSON body from the action's input values, using the <see cref="ActionValues"/>
/// conversion.
/// </summary>
public class BodySerializer
{
    private readonly BodySerializerOptions _options;

    /// <summary>
    /// Instantiates the body serializer.
    /// </summary>
    /// <param name="options">The serializer options; defaults are used when null.</param>
    public BodySerializer(BodySerializerOptions? options = null)
    {
        _options = options ?? new BodySerializerOptions();
    }

    /// <summary>
    /// Builds the body from the action's input values.
    /// </summary>
    /// <param name="input">The action's input values.</param>
    /// <param name="fields">The action's declared fields, for type inference.</param>
    public JObject Serialize(JObject input, IEnumerable<ActionField> fields)
    {
        var body = new JObject { };

        foreach (var (path, value) in ActionValues.Convert(input, fields, _options))
        {
            // Lists become arrays of their items; every other value goes through
            // JToken.FromObject.
            var token = value switch
            {
                null => JValue.CreateNull(),
                List<object> list => new JArray(list.Select(JToken.FromObject)),
                _ => JToken.FromObject(value)
            };
            // Paths with dots nest, so "a.b" and "a.c" share one "a" object.
            SetPath(body, path, token);
        }

        // The container wraps the finished body, so paths never include it.
        return _options.Container is null
            ? body
            : new JObject { [_options.Container] = body };
    }

    /// <summary>
    /// Resolves the value converter of a field type.
    /// </summary>
    /// <param name="fieldType">The field type.</param>
    public IOutputConverter GetConverter(FieldType fieldType)
    {
        return ActionValues.GetConverter(fieldType, _options.TypeDefaults);
    }

    /// <summary>
    /// Sets a value in an object, creating the intermediate objects of a dotted path.
    /// </summary>
    /// <param name="root">The object.</param>
    /// <param name="path">The path, dot-separated per nested level; the dot of an <c>@odata</c>
    /// annotation such as <c>@odata.bind</c> stays part of its name.</param>
    /// <param name="value">The value.</param>
    public static void SetPath(JObject root, string path, JToken value)
    {
        var segments = Regex.Split(path, @"(?<!@odata)\.");
        var current = root;

        for (var i = 0; i < segments.Length - 1; i++)
        {
            // A non-object value already at a segment is replaced by a new object, losing that
            // value; a later shorter path can likewise overwrite a nested object.
            if (current[segments[i]] is not JObject child)
            {
                child = new JObject { };
                current[segments[i]] = child;
            }

            current = child;
        }

        current[segments[^1]] = value;
    }
}
