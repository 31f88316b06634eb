/*
 * Builds one JSON-RPC call from a service path, method, params and optional pagination and id. It
 * renders the call as a JSON body and as a POST RestRequest. Params is deep-cloned on entry and on
 * output, so callers never share nodes with it.
 */
using System.Text.Json.Nodes;
using RestSharp;

namespace lanleRa.ConnectorLib.Rpc;

public sealed class GenericJsonRpcRequest(string servicePath, string method, JsonObject? @params = null)
{
    public string ServicePath { get; set; } = servicePath;

    public string Method { get; set; } = method;

    /// <summary>
    /// A JsonNode can have only one parent, so the argument is cloned; later edits by the caller do
    /// not reach this request.
    /// </summary>
    public JsonObject Params { get; } = @params is null ? [] : @params.DeepClone().AsObject();

    public JsonObject? Pagination { get; set; }

    public bool IncludeId { get; set; }

    public int Id { get; set; }

    public GenericJsonRpcRequest Set(string key, JsonNode? value)
    {
        // A node already attached elsewhere is cloned, because attaching it again would throw; a
        // detached node is adopted as-is.
        Params[key] = value?.Parent != null ? value.DeepClone() : value;

        return this;
    }

    public GenericJsonRpcRequest Merge(JsonObject? extra)
    {
        if (extra is null) return this;

        foreach (var (k, v) in extra)
            Params[k] = v?.DeepClone();

        return this;
    }

    public JsonObject ToBody()
    {
        var body = new JsonObject
        {
            ["method"] = Method,
            ["params"] = Params.DeepClone()
        };

        if (IncludeId) body["id"] = Id;
        if (Pagination is not null) body["pagination"] = Pagination.DeepClone();

        return body;
    }

    public RestRequest ToRestRequest()
    {
        var request = new RestRequest(ServicePath, RestSharp.Method.Post);

        request.AddStringBody(ToBody().ToJsonString(), ContentType.Json);

        return request;
    }

    /// <summary>
    /// The constructor deep-clones Params, so the copy and the original can be changed
    /// independently.
    /// </summary>
    public GenericJsonRpcRequest Clone()
    {
        return new GenericJsonRpcRequest(ServicePath, Method, Params)
        {
            Pagination = Pagination?.DeepClone().AsObject(),
            IncludeId = IncludeId,
            Id = Id
        };
    }
}
