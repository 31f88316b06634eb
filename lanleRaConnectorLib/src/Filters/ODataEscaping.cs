namespace lanleRa.ConnectorLib.Filters;

/// <summary>Escaping helpers for OData restriction value encoders.</summary>
public static class ODataEscaping
{
    /// <summary>
    /// Default <c>EscapeEncoder</c> for OData encoders: escapes <c>%</c> (first), <c>+</c>, <c>/</c>, <c>?</c>,
    /// <c>#</c>, <c>&amp;</c>, then doubles single quotes per OData string-literal rules so the result can be
    /// embedded inside a <c>'...'</c> literal.
    /// </summary>
    public static string? Default(string? value)
        => value?.Replace("%", "%25")
                 .Replace("+", "%2B")
                 .Replace("/", "%2F")
                 .Replace("?", "%3F")
                 .Replace("#", "%23")
                 .Replace("&", "%26")
                 .Replace("'", "''");
}
