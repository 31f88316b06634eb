using System.Collections.Generic;
using System.Linq;
using lanleRa.Microservice.Shared.Query;
using RestSharp;

namespace lanleRa.ConnectorLib.Filters;

/// <summary>
/// Builds and applies OData-style <c>$select</c> / <c>select</c> projections.
/// </summary>
public static class SelectHelper
{
    /// <summary>
    /// Appends a <c>select</c> query parameter to the request.
    /// </summary>
    /// <param name="request">The request to modify.</param>
    /// <param name="fieldNames">The field names to include; duplicates are removed.</param>
    /// <param name="parameterName">The query parameter name. Defaults to <c>select</c>.</param>
    public static void Apply(RestRequest request, IEnumerable<string> fieldNames, string parameterName = "select")
    {
        // Whitespace-only names are dropped and repeats removed, so an empty or blank list
        // produces no parameter at all.
        var value = BuildValue(fieldNames);
        // Skipping the empty case keeps the request from sending a bare "select=" that could
        // select nothing.
        if (value.Length > 0)
            request.AddQueryParameter(parameterName, value, encode: true);
    }

    /// <summary>
    /// Appends a <c>select</c> query parameter from a collection of <see cref="QueryFieldModel"/>.
    /// </summary>
    /// <param name="request">The request to modify.</param>
    /// <param name="fields">The fields to include.</param>
    /// <param name="parameterName">The query parameter name. Defaults to <c>select</c>.</param>
    public static void Apply(RestRequest request, IEnumerable<QueryFieldModel> fields, string parameterName = "select")
        => Apply(request, fields.Select(f => f.Name), parameterName);

    /// <summary>
    /// Builds a <c>select=…</c> query string (without a leading <c>?</c> or <c>&amp;</c>).
    /// </summary>
    /// <param name="fieldNames">The field names to include; duplicates are removed.</param>
    /// <param name="parameterName">The query parameter name. Defaults to <c>select</c>.</param>
    public static string BuildQuery(IEnumerable<string> fieldNames, string parameterName = "select")
    {
        // Unlike Apply, this value is not URL-encoded, so callers must encode it if names can hold
        // reserved characters.
        var value = BuildValue(fieldNames);
        // An empty result lets callers append it without checking, as no "select=" fragment is
        // produced.
        return value.Length == 0 ? string.Empty : $"{parameterName}={value}";
    }

    /// <summary>
    /// Joins the distinct, non-whitespace field names with a comma, preserving first-occurrence order.
    /// </summary>
    public static string BuildValue(IEnumerable<string> fieldNames)
        => string.Join(',', fieldNames.Where(n => !string.IsNullOrWhiteSpace(n)).Distinct());
}
