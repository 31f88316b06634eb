/*
 * Turns sort requests into query parameters on a RestSharp request. Ordinary fields go through a
 * QueryParameterSort built with the same parameter names and direction values. Fields prefixed
 * "custom_field." are written directly as a fixed sort value plus an id parameter.
 */
using lanleRa.Microservice.Shared.Query;
using RestSharp;

namespace lanleRa.ConnectorLib.Filters;

public class CustomFieldSort
{
    private readonly QueryParameterSort _inner;
    private readonly string _customFieldValue;
    private readonly string _idParam;
    private readonly string _sortParam;
    private readonly string _directionParam;
    private readonly string _ascValue;
    private readonly string _descValue;

    public CustomFieldSort(List<SortMapping> mappings, string customFieldValue, string idParam, string sortParam = "orderBy", string directionParam = "orderMode", string ascValue = "asc", string descValue = "desc")
    {
        _customFieldValue = customFieldValue;
        _idParam = idParam;
        _sortParam = sortParam;
        _directionParam = directionParam;
        _ascValue = ascValue;
        _descValue = descValue;
        _inner = new QueryParameterSort(mappings, sortParam, directionParam, ascValue, descValue);
    }

    /// <summary>
    /// Only the inner sort's result is returned, so custom-field sorts never change it, and a sort
    /// with a null field or name counts as ordinary. Example: "custom_field.42" descending adds
    /// orderBy=&lt;custom value&gt;, id=42 and orderMode=desc, and each further custom sort repeats
    /// these three parameters.
    /// </summary>
    public bool Apply(RestRequest request, List<QuerySortModel> sorts)
    {
        bool applied = _inner.Apply(request, sorts.Where(s => !(s.Field?.Name?.StartsWith("custom_field.") ?? false)).ToList());

        foreach (var customSort in sorts.Where(s => s.Field?.Name?.StartsWith("custom_field.") ?? false))
        {
            string fieldName = customSort.Field!.Name!.Substring("custom_field.".Length);
            request.AddQueryParameter(_sortParam, _customFieldValue);
            request.AddQueryParameter(_idParam, fieldName);
            request.AddQueryParameter(_directionParam,
                customSort.Direction == lanleRa.Microservice.Shared.Enums.SortDirection.Descending ? _descValue : _ascValue);
        }

        return applied;
    }
}
