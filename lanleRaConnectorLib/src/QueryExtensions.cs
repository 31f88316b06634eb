using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Query;

namespace lanleRa.ConnectorLib;

/// <summary>
/// Reads simple constant filter values from a query's restrictions, matching field names by exact,
/// case-sensitive comparison.
/// </summary>
public static class QueryExtensions
{
    /// <summary>
    /// Tries to find an Equals filter for the specified field name.
    /// </summary>
    /// <param name="query">The query containing the restriction</param>
    /// <param name="fieldName">The field name to search for</param>
    /// <param name="value">The constant value of the restriction, if found</param>
    /// <returns>True if an Equals restriction was found, false otherwise</returns>
    public static bool TryGetEqualsRestrictionValue(this QueryModel query, string fieldName, out string? value)
    {
        if (query.Restrictions == null)
        {
            value = null;
            return false;
        }

        // Only the first restriction for the field that matches is used; later duplicates are
        // ignored.
        var restriction = query.Restrictions.FirstOrDefault(r =>
            r.Field?.Name == fieldName &&
            r.Type == RestrictionType.Equals &&
            r.Value?.Type == RestrictionValueType.Constant);

        if (restriction != null)
        {
            value = restriction.Value.ConstantValue;
            return true;
        }

        // Also check for OneOf with single value
        var oneOfRestriction = query.Restrictions.FirstOrDefault(r =>
            r.Field?.Name == fieldName &&
            r.Type == RestrictionType.OneOf);

        if (oneOfRestriction?.Values?.Count == 1 &&
            oneOfRestriction.Values[0].Type == RestrictionValueType.Constant)
        {
            value = oneOfRestriction.Values![0].ConstantValue;
            return true;
        }

        value = null;
        return false;
    }

    /// <summary>
    /// Checks if a restriction is an Equals restriction with a constant value.
    /// </summary>
    /// <param name="restriction">The restriction to check</param>
    /// <param name="value">The constant value of the restriction, if found</param>
    /// <returns>True if the restriction is an Equals restriction with a constant value, false otherwise</returns>
    public static bool TryGetEqualsConstantValue(this QueryRestrictionModel? restriction, out string? value)
    {
        if (restriction == null)
        {
            value = null;
            return false;
        }

        // Matches only when Value is non-null, because the property pattern fails on a null Value.
        if (restriction is
            {
                Type: RestrictionType.Equals, Value.Type: RestrictionValueType.Constant
            })
        {
            value = restriction.Value.ConstantValue;
            return true;
        }

        value = null;
        return false;
    }

    /// <summary>
    /// Tries to find a OneOf/Equals filter for the specified field name and returns all values.
    /// </summary>
    /// <param name="query">The query containing the restriction</param>
    /// <param name="fieldName">The field name to search for</param>
    /// <param name="values">The list of constant values from the restriction</param>
    /// <returns>True if a OneOf or Equals restriction was found, false otherwise</returns>
    public static bool TryGetOneOfRestrictionValues(this QueryModel query, string fieldName,
        out List<string> values)
    {
        if (query.Restrictions == null)
        {
            values = [];
            return false;
        }

        // First try to find a OneOf restriction and use it if all its values are Constant
        var oneOfRestriction = query.Restrictions.FirstOrDefault(r =>
            r.Field?.Name == fieldName &&
            r.Type == RestrictionType.OneOf);

        // An empty OneOf value list passes All, so this returns true with an empty list.
        if (oneOfRestriction?.Values != null &&
            oneOfRestriction.Values.All(v => v.Type == RestrictionValueType.Constant))
        {
            // Values keep the restriction's order and may contain duplicates or null constants.
            values = oneOfRestriction.Values.Select(v => v.ConstantValue).ToList();
            return true;
        }

        // Then try to find an Equals restriction with a Constant value
        var equalsRestriction = query.Restrictions.FirstOrDefault(r =>
            r.Field?.Name == fieldName &&
            r.Type == RestrictionType.Equals &&
            r.Value?.Type == RestrictionValueType.Constant);

        if (equalsRestriction != null)
        {
            values = [equalsRestriction.Value.ConstantValue];
            return true;
        }

        values = [];
        return false;
    }
}
