/*
 * Fetches related entities from an API and merges them into flat result rows. Apply adds an
 * include parameter for each mapped relation the caller requested fields of. Once the page
 * arrives, JoinIncluded reads its included section and turns each related entity into a row. Join
 * then copies that row's fields onto every row whose foreign key matches.
 */
using lanleRa.ConnectorLib.Deserialize;
using lanleRa.Microservice.Shared.Query;
using Newtonsoft.Json.Linq;
using RestSharp;

namespace lanleRa.ConnectorLib.Filters;

public static class IncludeHelper
{
    public static void Apply(RestRequest request, List<QueryFieldModel> fields, params (string Field, string Param)[] mappings)
    {
        var fieldNames = fields.Select(f => f.Name).ToHashSet();

        foreach (var (field, param) in mappings)
        {
            // The dot suffix makes "author" match "author.name" but not "authorId". A param listed
            // under several matching mappings is added more than once.
            if (fieldNames.Any(f => f == field || f.StartsWith(field + ".")))
            {
                request.AddQueryParameter("include", param);
            }
        }
    }

    public static void JoinIncluded(List<Dictionary<string, object>> rows, string pageJson, List<QueryFieldModel> fields, (string Entity, string Path)[] mappings)
    {
        if (rows.Count == 0)
        {
            return;
        }

        JObject? root = null;

        foreach (var (entity, path) in mappings)
        {
            string prefix = entity + ".";
            var relatedFields = fields.Where(f => f.Name.StartsWith(prefix)).ToList();
            if (relatedFields.Count == 0)
            {
                continue;
            }

            // The page JSON is parsed at most once, and only when some mapping has requested
            // fields.
            root ??= JObject.Parse(pageJson);
            if (root["included"]?[path] is not JObject entities)
            {
                continue;
            }

            string schema = "[]";
            var deserializer = new JsonDeserializer(schema, relatedFields, new JsonDeserializerOptions
            {
                AdditionalFields = new List<AdditionalFieldDefinition>
                {
                    new AdditionalFieldDefinition { Name = "_id", Path = "_id" }
                },
                PathTransform = n => n.StartsWith(prefix) ? n.Substring(prefix.Length) : n
            });

            // included[path] is an object keyed by id, and each value is cloned and given its key
            // as _id. For example {"7":{"name":"x"}} becomes [{"name":"x","_id":"7"}], which Join
            // matches against each row's entity+"Id" value.
            var keyed = new JArray(entities.Properties().Select(p =>
            {
                var item = (JObject)p.Value.DeepClone();
                item["_id"] = p.Name;
                return item;
            }));

            var included = deserializer.Deserialize(keyed).ToList();
            Join(rows, included, entity + "Id", "_id");
        }
    }

    public static void Join(List<Dictionary<string, object>> rows, IEnumerable<Dictionary<string, object>> included, string rowKey, string includedKey)
    {
        // Duplicate included keys make ToDictionary throw. A matched row takes every related value
        // except the key, overwriting entries with the same name.
        var lookup = included.ToDictionary(r => r[includedKey]?.ToString() ?? "");

        foreach (var row in rows)
        {
            string? key = row.GetValueOrDefault(rowKey)?.ToString();
            if (!string.IsNullOrEmpty(key) && lookup.TryGetValue(key, out var related))
            {
                foreach (var (k, v) in related.Where(kvp => kvp.Key != includedKey))
                {
                    row[k] = v;
                }
            }
        }
    }
}
