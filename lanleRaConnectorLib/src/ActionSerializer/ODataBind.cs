using System.Globalization;

namespace lanleRa.ConnectorLib.ActionSerializer;

/// <summary>
/// Helpers that build <c>@odata.bind</c> property names and binding URIs.
/// </summary>
public static class ODataBind
{
    /// <summary>
    /// The <c>@odata.bind</c> annotation suffix.
    /// </summary>
    public const string Annotation = "@odata.bind";

    /// <summary>
    /// The annotated property name of a navigation property.
    /// </summary>
    /// <param name="navigationProperty">The navigation property.</param>
    public static string PropertyName(string navigationProperty) => navigationProperty + Annotation;

    /// <summary>
    /// A binding URI of an entity, like <c>/accounts({guid})</c>; <c>null</c> when either part is
    /// missing.
    /// </summary>
    /// <param name="entitySet">The entity set, like <c>accounts</c>.</param>
    /// <param name="key">The key of the entity.</param>
    public static string? Uri(string entitySet, string key)
    {
        // Blank parts yield null instead of a malformed URI like "/accounts()".
        if (string.IsNullOrWhiteSpace(entitySet) || string.IsNullOrWhiteSpace(key)) { return null; }

        // Surrounding slashes are trimmed, so "/accounts/" and "accounts" both give
        // /accounts(...).
        return $"/{entitySet.Trim().Trim('/')}({FormatKey(key.Trim())})";
    }

    /// <summary>
    /// A GUID stays bare, a number too; any other key becomes a quoted string.
    /// </summary>
    /// <param name="key">The key.</param>
    private static string FormatKey(string key)
    {
        // A GUID is written in the standard lowercase hyphenated form, whatever form it came in.
        if (Guid.TryParse(key, out var guid)) { return guid.ToString(); }

        // Numbers are normalized, so "007" binds as 7; a number outside the long range falls
        // through to a quoted string.
        if (long.TryParse(key, NumberStyles.Integer, CultureInfo.InvariantCulture, out var number))
        {
            return number.ToString(CultureInfo.InvariantCulture);
        }

        // Single quotes are doubled, so O'Neil becomes 'O''Neil'.
        return "'" + key.Replace("'", "''") + "'";
    }
}
