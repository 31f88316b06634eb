/*
 * Turns query restrictions into query parameters on a request. Restrictions on fields named
 * "custom_field.<id>" are handled here: each becomes one parameter, named by the supplied builder
 * from the id and an operator token. All other restrictions go to a wrapped QueryParameterFilter
 * built from the mappings. Apply reports whether everything could be expressed. It returns false
 * if the inner filter says so or if any custom restriction is skipped.
 */
namespace lanleRa.ConnectorLib.Filters;

using RestSharp;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Query;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Text.Json;

public class CustomFieldFilter : IRestrictionsFilter
{
    private Func<string, string, string> _buildParam;
    readonly QueryParameterFilter _inner;

    public CustomFieldFilter(List<QueryParameterMapping> mappings, Func<string, string, string> buildParam)
    {
        _buildParam = buildParam;
        _inner = new QueryParameterFilter(mappings);
    }

    public bool Apply(RestSharp.RestRequest request, List<QueryRestrictionModel> restrictions)
    {
        if (restrictions == null || restrictions.Count == 0) return true;
        // Any OR grouping rejects the whole list before the request is touched.
        if (OrRestrictions.HasOr(restrictions)) return false;

        var customRestrictions = restrictions.Where(IsCustomField).ToList();
        var others = restrictions.Where(r => !IsCustomField(r)).ToList();
        bool handled = _inner.Apply(request, others.ToList());

        foreach (var r in customRestrictions)
        {
            // An unsupported operator, a missing value or a non-constant value skips only this
            // restriction; the others are still added, but the result becomes false.
            var mappedOp = MapOp(r.Type);
            if (mappedOp == null || r.Value == null || OrRestrictions.HasNonConstantValue(r))
            {
                handled = false;
                continue;
            }

            // Strips the prefix, so "custom_field.42" yields the id "42".
            var fieldId = r.Field.Name["custom_field.".Length..];
            var paramName = _buildParam(fieldId, mappedOp);
            request.AddQueryParameter(paramName, r.Value.ConstantValue);
        }

        return handled;
    }

    static bool IsCustomField(QueryRestrictionModel r) =>
        r.Field?.Name?.StartsWith("custom_field.") ?? false;

    /// <summary>
    /// Operator types not listed map to null, which makes Apply return false for that restriction.
    /// </summary>
    static string? MapOp(RestrictionType type) => type switch
    {
        RestrictionType.EqualsTo => "eq",
        RestrictionType.NotEqualTo => "not",
        RestrictionType.Contains => "like",
        RestrictionType.DoesNotContain => "not-like",
        RestrictionType.GreaterThan => "gt",
        RestrictionType.LessThan => "lt",
        _ => null
    };
}
