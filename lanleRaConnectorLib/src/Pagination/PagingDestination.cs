/*
 * Describes where a paging value is read from in a response (PagingSource: a JSON body path, a
 * header, or a Link header rel) and where it is written on the next request (PagingDestination).
 * PagingExtractor does the reading. Plain strings convert implicitly: to a query parameter name
 * for destinations and to a JSON body path for sources. The Extract methods dispatch on the source
 * type and return null when that kind is not supported for the requested value, when no document
 * was parsed, or when the value is absent or cannot be converted. TryParse produces the document
 * they take.
 */
namespace lanleRa.ConnectorLib.Pagination;

public record PagingDestination(PagingDestinationType Type, string Value)
{
    /// <summary>
    /// Sentinel for "write nothing", identified by its None type.
    /// </summary>
    public static readonly PagingDestination None = new(PagingDestinationType.None, "");

    public static PagingDestination QueryParam(string name) => new(PagingDestinationType.QueryParam, name);
    public static PagingDestination Header(string name) => new(PagingDestinationType.Header, name);
    public static PagingDestination JsonBodyString(string path) => new(PagingDestinationType.JsonBodyString, path);
    public static PagingDestination JsonBodyInt(string path) => new(PagingDestinationType.JsonBodyInt, path);

    /// <summary>
    /// Lets callers write PagingDestination d = "page" to get QueryParam("page").
    /// </summary>
    public static implicit operator PagingDestination(string paramName) => QueryParam(paramName);
}

public static class PagingExtractor
{
    /// <summary>
    /// Only string extraction supports Link headers; ExtractBool and ExtractInt return null for
    /// that source type.
    /// </summary>
    public static string? ExtractString(PagingSource source, RestSharp.RestResponse response, System.Text.Json.JsonDocument? doc)
    {
        return source.Type switch
        {
            PagingSourceType.JsonBody when doc != null => GetJsonString(doc.RootElement, source.Value),
            PagingSourceType.Header => GetHeader(response, source.Value),
            PagingSourceType.LinkHeader => GetLinkHeader(response, source.Value),
            _ => null
        };
    }

    /// <summary>
    /// Header text is converted by ParseBool, so "1" or "True" both give true.
    /// </summary>
    public static bool? ExtractBool(PagingSource source, RestSharp.RestResponse response, System.Text.Json.JsonDocument? doc)
    {
        return source.Type switch
        {
            PagingSourceType.JsonBody when doc != null => GetJsonBool(doc.RootElement, source.Value),
            PagingSourceType.Header => ParseBool(GetHeader(response, source.Value)),
            _ => null
        };
    }

    /// <summary>
    /// Header text is converted by ParseInt, which also accepts decimal forms and truncates them.
    /// </summary>
    public static int? ExtractInt(PagingSource source, RestSharp.RestResponse response, System.Text.Json.JsonDocument? doc)
    {
        return source.Type switch
        {
            PagingSourceType.JsonBody when doc != null => GetJsonInt(doc.RootElement, source.Value),
            PagingSourceType.Header => ParseInt(GetHeader(response, source.Value)),
            _ => null
        };
    }

    /// <summary>
    /// Header names match case-insensitively and the first match wins; a header present with no
    /// value gives null.
    /// </summary>
    static string? GetHeader(RestSharp.RestResponse response, string name)
    {
        var headers = response.Headers;
        if (headers == null)
            return null;

        var header = headers.FirstOrDefault(h =>
            string.Equals(h.Name, name, StringComparison.OrdinalIgnoreCase));
        return header?.Value?.ToString();
    }

    /// <summary>
    /// Every non-empty Link header is joined with commas before parsing, so a rel in any of them is
    /// found, and the first matching entry in header order wins.
    /// </summary>
    static string? GetLinkHeader(RestSharp.RestResponse response, string rel)
    {
        var headers = response.Headers;
        if (headers == null)
            return null;

        var linkHeader = headers.Where(h =>
                string.Equals(h.Name, "Link", StringComparison.OrdinalIgnoreCase))
            .Select(h => h.Value?.ToString())
            .Where(v => !string.IsNullOrEmpty(v))
            .ToList();

        return linkHeader.Count > 0
            ? GetLinkByRel(string.Join(",", linkHeader), rel)
            : null;
    }

    /// <summary>
    /// For the header "&lt;p2&gt;; rel=\"next\", &lt;p9&gt;; rel=\"last\"" and rel "next", the
    /// first entry matches and "p2" is returned; a rel that appears nowhere gives null.
    /// </summary>
    public static string? GetLinkByRel(string linkHeader, string rel)
    {
        // Entries are split only at a comma that starts a new <url>, so commas inside a URL stay.
        foreach (var part in System.Text.RegularExpressions.Regex.Split(linkHeader, ",(?=\\s*<)"))
        {
            // An entry without any ';' parameters has no rel and is skipped.
            var segments = part.Split(';');
            if (segments.Length < 2)
                continue;

            var relSegment = segments.FirstOrDefault(p => p.Trim().StartsWith("rel=", StringComparison.OrdinalIgnoreCase));
            if (relSegment == null)
                continue;

            // Drops "rel=", whitespace and quotes, then splits on spaces, so rel="next last"
            // matches both "next" and "last", case-insensitively.
            var values = relSegment.Trim()[4..].Trim().Trim('"').Split(' ',
                StringSplitOptions.RemoveEmptyEntries);
            if (!values.Contains(rel, StringComparer.OrdinalIgnoreCase))
                continue;

            // The URL is the first segment with its angle brackets removed.
            return segments[0].Trim().Trim('<', '>');
        }

        return null;
    }

    /// <summary>
    /// First tries a property literally named by the whole path, so a key such as "meta.next" wins.
    /// Failing that, it descends one dotted part at a time through nested objects, so
    /// {"meta":{"next":"abc"}} with "meta.next" gives "abc". Arrays cannot be indexed, and a
    /// non-object root gives null.
    /// </summary>
    static System.Text.Json.JsonElement? Navigate(System.Text.Json.JsonElement root, string path)
    {
        if (root.ValueKind != System.Text.Json.JsonValueKind.Object)
            return null;

        if (root.TryGetProperty(path, out var direct))
            return direct;

        var current = root;
        foreach (var part in path.Split('.'))
        {
            if (current.ValueKind != System.Text.Json.JsonValueKind.Object || !current.TryGetProperty(part, out current))
                return null;
        }
        return current;
    }

    /// <summary>
    /// JSON null gives null. A number gives its raw text (5 gives "5"), and objects or arrays give
    /// their JSON text.
    /// </summary>
    public static string? GetJsonString(System.Text.Json.JsonElement root, string path)
    {
        if (Navigate(root, path) is not { } element) return null;
        return element.ValueKind switch
        {
            System.Text.Json.JsonValueKind.String => element.GetString(),
            System.Text.Json.JsonValueKind.Number => element.ToString(),
            System.Text.Json.JsonValueKind.True => "true",
            System.Text.Json.JsonValueKind.False => "false",
            System.Text.Json.JsonValueKind.Null => null,
            _ => element.ToString()
        };
    }

    /// <summary>
    /// Integer numbers map to true when non-zero. A fractional number such as 1.5 fails TryGetInt64
    /// and gives null. Strings go through ParseBool.
    /// </summary>
    public static bool? GetJsonBool(System.Text.Json.JsonElement root, string path)
    {
        if (Navigate(root, path) is not { } element) return null;
        return element.ValueKind switch
        {
            System.Text.Json.JsonValueKind.True => true,
            System.Text.Json.JsonValueKind.False => false,
            System.Text.Json.JsonValueKind.String => ParseBool(element.GetString() ?? ""),
            System.Text.Json.JsonValueKind.Number => element.TryGetInt64(out var l) ? l != 0 : null,
            _ => null
        };
    }

    /// <summary>
    /// A number outside Int32, or one with a fraction, falls back to a double that is truncated if
    /// it fits, so 3.7 gives 3 and 3e9 gives null.
    /// </summary>
    public static int? GetJsonInt(System.Text.Json.JsonElement root, string path)
    {
        if (Navigate(root, path) is not { } element) return null;
        return element.ValueKind switch
        {
            System.Text.Json.JsonValueKind.Number => element.TryGetInt32(out var i) ? i : (element.TryGetDouble(out var d) && d >= int.MinValue && d <= int.MaxValue ? (int)d : null),
            System.Text.Json.JsonValueKind.String => ParseInt(element.GetString() ?? ""),
            _ => null
        };
    }

    /// <summary>
    /// bool.TryParse ignores case, so "TRUE" works. Beyond that, only "1" and "0" are accepted;
    /// "yes" gives null.
    /// </summary>
    public static bool? ParseBool(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return null;

        value = value.Trim();

        if (bool.TryParse(value, out var b))
            return b;

        if (value == "1")
            return true;
        if (value == "0")
            return false;

        return null;
    }

    /// <summary>
    /// Uses invariant culture. "12" gives 12; "12.9" and "1e3" fall through to double and give 12
    /// and 1000; "5000000000" is out of range and gives null.
    /// </summary>
    public static int? ParseInt(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return null;

        if (int.TryParse(value.Trim(),
            System.Globalization.NumberStyles.Integer,
            System.Globalization.CultureInfo.InvariantCulture,
            out var i))
            return i;

        if (double.TryParse(value.Trim(),
                System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture,
                out var d)
            && d >= int.MinValue && d <= int.MaxValue)
            return (int)d;

        return null;
    }

    /// <summary>
    /// Only JSON body sources are supported, and a value that exists but is not an array gives
    /// null.
    /// </summary>
    public static System.Text.Json.JsonElement? ExtractArray(PagingSource source, RestSharp.RestResponse response, System.Text.Json.JsonDocument? doc)
    {
        if (source.Type != PagingSourceType.JsonBody || doc == null)
            return null;

        if (Navigate(doc.RootElement, source.Value) is not { } element)
            return null;

        return element.ValueKind == System.Text.Json.JsonValueKind.Array ? element : null;
    }

    /// <summary>
    /// Only top-level values are checked. [] is empty. {"items":[],"total":0} is empty because
    /// every array property is empty. {"total":0} is not empty because it has no array property,
    /// and a scalar root is never empty.
    /// </summary>
    public static bool IsEmptyResponse(System.Text.Json.JsonDocument doc)
    {
        var root = doc.RootElement;

        if (root.ValueKind == System.Text.Json.JsonValueKind.Array)
            return root.GetArrayLength() == 0;

        if (root.ValueKind == System.Text.Json.JsonValueKind.Object)
        {
            var hadArrayProp = false;
            foreach (var prop in root.EnumerateObject())
            {
                if (prop.Value.ValueKind == System.Text.Json.JsonValueKind.Array)
                {
                    hadArrayProp = true;
                    if (prop.Value.GetArrayLength() > 0)
                        return false;
                }
            }
            return hadArrayProp;
        }

        return false;
    }

    /// <summary>
    /// Empty or invalid content gives null instead of throwing. The returned JsonDocument is
    /// disposable, and its owner should dispose it.
    /// </summary>
    public static System.Text.Json.JsonDocument? TryParse(string? content)
    {
        if (string.IsNullOrEmpty(content)) return null;
        try { return System.Text.Json.JsonDocument.Parse(content); }
        catch (System.Text.Json.JsonException) { return null; }
    }
}

/// <summary>
/// A plain string converts to a JSON body path, and LinkHeader defaults to the "next" rel.
/// </summary>
public record PagingSource(PagingSourceType Type, string Value)
{
    public static PagingSource JsonBody(string path) => new(PagingSourceType.JsonBody, path);
    public static PagingSource Header(string name) => new(PagingSourceType.Header, name);
    public static PagingSource LinkHeader(string rel = "next") => new(PagingSourceType.LinkHeader, rel);

    public static implicit operator PagingSource(string bodyPath) => JsonBody(bodyPath);
}
