/*
 * Builds JSON Schemas for the reply a chat request expects, along with derived forms of them. For
 * maps the declared response properties to an object schema. For array replies it puts that object
 * schema as the items of a `data` array, which is the wrapper AiReplyParser.Array unwraps. Strict
 * returns a closed copy in which every property is required, and Example builds a sample value of
 * a schema's shape. Declared is the filter used both here and by the reply parser, so the schema
 * and the parsed rows cover the same fields.
 */
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using Newtonsoft.Json.Linq;

namespace lanleRa.ConnectorLib.Ai
{
    // JSON schemas for the reply shape a request declares.
    public static class AiSchema
    {
        // The declared fields as an object schema, or wrapped in a `data` array;
        // null for any other response format.
        public static JObject For(ChatCompletionRequest request)
        {
            return request.ResponseFormat switch
            {
                AiChatResponseFormat.Object => Object(request.ResponseProperties),
                AiChatResponseFormat.Array => new JObject
                {
                    ["type"] = "object",
                    ["properties"] = new JObject
                    {
                        ["data"] = new JObject
                        {
                            ["type"] = "array",
                            ["items"] = Object(request.ResponseProperties)
                        }
                    }
                },
                _ => null
            };
        }

        // A strict-mode copy of the schema: closed objects, every declared
        // property required.
        public static JObject Strict(JObject schema)
        {
            // The deep clone leaves the caller's schema open and keeps its own required list,
            // because MakeStrict changes the copy in place.
            JObject strict = (JObject)schema.DeepClone();
            MakeStrict(strict);
            return strict;
        }

        // One placeholder value for the schema shape.
        public static JToken Example(JObject schema)
        {
            // Example: {type: object, properties: {n: {type: integer}, tags: {type: array, items:
            // {type: string}}}} gives {"n": 1, "tags": ["string", "string"]}.
            string type = schema.Value<string>("type");
            if (type == "object")
            {
                JObject example = new();
                if (schema["properties"] is JObject properties)
                {
                    foreach (JProperty property in properties.Properties())
                    {
                        // A property whose schema is not an object becomes null in the example.
                        example[property.Name] = property.Value is JObject child
                            ? Example(child)
                            : JValue.CreateNull();
                    }
                }

                return example;
            }

            if (type == "array")
            {
                // Two elements, so the reply is recognisably a list.
                JObject items = schema["items"] as JObject ?? new JObject();
                // With no `items` object, each element comes from an empty schema, which falls
                // through to the "string" value below.
                return new JArray(Example(items), Example(items));
            }

            if (type == "integer")
            {
                return 1;
            }

            if (type == "number")
            {
                return 1.0;
            }

            if (type == "boolean")
            {
                return true;
            }

            // Strings and any unknown or missing type land here. The result is the first enum
            // choice if there is one, else the literal "string".
            return schema["enum"] is JArray choices && choices.Count > 0 ? choices[0].DeepClone() : "string";
        }

        // A declared field needs a name to map the reply onto — an empty row is noise.
        internal static IEnumerable<ChatCompletionResponseProperty> Declared(List<ChatCompletionResponseProperty> properties)
        {
            // A null list counts as empty. DistinctBy compares names case-sensitively and keeps
            // the first property of each name, so later duplicates are ignored.
            return (properties ?? new List<ChatCompletionResponseProperty>())
                .Where(p => !string.IsNullOrWhiteSpace(p.Name))
                .DistinctBy(p => p.Name);
        }

        private static JObject Object(List<ChatCompletionResponseProperty> properties)
        {
            List<ChatCompletionResponseProperty> declared = Declared(properties).ToList();
            JObject fields = new();
            foreach (ChatCompletionResponseProperty property in declared)
            {
                fields[property.Name] = Property(property);
            }

            // `required` lists only properties whose Required is exactly true; null or false leave
            // the field optional. Strict replaces this list with every property.
            return new JObject
            {
                ["type"] = "object",
                ["properties"] = fields,
                ["required"] = new JArray(declared.Where(p => p.Required == true).Select(p => p.Name))
            };
        }

        private static JObject Property(ChatCompletionResponseProperty property)
        {
            switch (property.Type)
            {
                case FieldType.Integer:
                    return new JObject { ["type"] = "integer" };
                case FieldType.Decimal:
                    return new JObject { ["type"] = "number" };
                case FieldType.Bool:
                    return new JObject { ["type"] = "boolean" };
                // A List with no enum values falls to default and becomes a free string, and so
                // does every FieldType not listed here.
                case FieldType.List when property.EnumValues is { Count: > 0 }:
                    return new JObject { ["type"] = "string", ["enum"] = new JArray(property.EnumValues) };
                default:
                    return new JObject { ["type"] = "string" };
            }
        }

        // Every object closed and every property required, down through nested
        // objects and array items.
        private static void MakeStrict(JObject schema)
        {
            // Only object schemas with a `properties` object are closed. Every listed property
            // becomes required whatever its Required flag, so properties a and b give required [a,
            // b].
            if (schema.Value<string>("type") == "object" && schema["properties"] is JObject properties)
            {
                schema["additionalProperties"] = false;
                schema["required"] = new JArray(properties.Properties().Select(p => p.Name));
                foreach (JProperty field in properties.Properties())
                {
                    if (field.Value is JObject nested)
                    {
                        MakeStrict(nested);
                    }
                }
            }

            // Items are recursed into whatever this schema's own type is, which is how the row
            // object inside For's `data` array gets closed too.
            if (schema["items"] is JObject items)
            {
                MakeStrict(items);
            }
        }
    }
}
