using System.Text.Json;
using System.Text.Json.Nodes;
using RestSharp;

namespace lanleRa.ConnectorLib.Pagination;

/// <summary>
/// Adds a paging value to an outgoing request. Used by pagination objects
/// (<see cref="PageNumberPaginator"/>) that own the request.
/// </summary>
public static class PagingApplicator
{
    /// <summary>
    /// Applies a paging value to the request. For query parameters, headers,
    /// and JSON strings the value is passed as-is as a string; for JsonBodyInt
    /// the value is parsed to a number (non-numeric values are ignored).
    /// </summary>
    public static void Apply(PagingDestination destination, RestRequest request, string value)
    {
        switch (destination.Type)
        {
            case PagingDestinationType.QueryParam:
                // Add-or-update replaces the previous page's value instead of appending a second
                // parameter with the same name.
                request.AddOrUpdateParameter(destination.Value, value, ParameterType.QueryString);
                break;

            case PagingDestinationType.Header:
                request.AddOrUpdateParameter(destination.Value, value, ParameterType.HttpHeader);
                break;

            case PagingDestinationType.JsonBodyString:
                ApplyJsonBody(request, destination.Value, JsonValue.Create(value));
                break;

            case PagingDestinationType.JsonBodyInt:
                // A value that is not a whole number leaves the body untouched rather than
                // failing.
                if (long.TryParse(value, out var number))
                {
                    ApplyJsonBody(request, destination.Value, JsonValue.Create(number));
                }
                break;
        }
    }

    public static void Apply(PagingDestination destination, RestRequest request, int value) =>
        Apply(destination, request, value.ToString());

    public static void Apply(PagingDestination destination, RestRequest request, long value) =>
        Apply(destination, request, value.ToString());

    /// <summary>
    /// Mutates the request's existing JSON body: parses it, sets the value at
    /// the (dot-delimited, possibly nested) path, and adds it back. Throws
    /// InvalidOperationException if the request has no JSON body to modify.
    /// </summary>
    private static void ApplyJsonBody(RestRequest request, string path, JsonNode? value)
    {
        // Only a body whose content type is exactly "application/json" is found; other body
        // parameters are left alone.
        var bodyParameter = request.Parameters.FirstOrDefault(p => p.Type == ParameterType.RequestBody && (string?)p.ContentType == "application/json");
        JsonObject body;
        // A body added as an object is serialized the way the client sends it.
        var jsonString = bodyParameter?.Value as string ?? (bodyParameter?.Value is { } obj ? JsonSerializer.Serialize(obj, BodyJson) : null);
        if (!string.IsNullOrEmpty(jsonString))
        {
            // A JSON literal null becomes an empty object, while an array or scalar body throws
            // from AsObject.
            body = JsonNode.Parse(jsonString)?.AsObject() ?? new JsonObject();
            // The old body is removed before the rewritten one is added, so the request never
            // carries two JSON bodies.
            request.RemoveParameter(bodyParameter);
        }
        else
        {
            throw new InvalidOperationException("Request does not contain a JSON body to apply the paging value to.");
        }

        SetJsonValue(body, path, value);
        request.AddJsonBody(body.ToJsonString());
    }

    private static readonly JsonSerializerOptions BodyJson = new(JsonSerializerDefaults.Web) { Converters = { new Rest.NewtonsoftTokenJsonConverter() } };

    private static void SetJsonValue(JsonObject root, string path, JsonNode? value)
    {
        // A path with no dots is a single top-level key, for example "page" sets root["page"].
        var segments = path.Split('.');
        var current = root;

        for (var i = 0; i < segments.Length - 1; i++)
        {
            var segment = segments[i];
            // A missing or non-object segment is replaced with an empty object, so "paging.page"
            // overwrites a scalar "paging" value.
            if (!current.ContainsKey(segment) || current[segment] is not JsonObject)
            {
                current[segment] = new JsonObject();
            }
            current = current[segment]!.AsObject();
        }

        current[segments[^1]] = value;
    }
}
