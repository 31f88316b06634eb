/*
 * Holds the settings an OData filter builder reads: field and restriction-type sets, name and
 * template maps, and delegates and affixes for formatting string, date, decimal, boolean, GUID and
 * enum values.
 */
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Query;

namespace lanleRa.ConnectorLib.Filters;

/// <summary>
/// Configures how <see cref="ODataFilterBuilder"/> renders its expression tree
/// into an OData <c>$filter</c> clause.
/// </summary>
public class ODataFilterOptions
{
    /// <summary>Query-string parameter name. Default <c>"$filter"</c>.</summary>
    public string FilterParameterName { get; set; } = "$filter";

    public bool UseODataV4Syntax { get; set; } = true;

    public bool EnableNots { get; set; } = true;

    /// <summary>
    /// These collections, like the other sets and maps here, start empty rather than null, so
    /// callers can add entries without creating them first.
    /// </summary>
    public HashSet<RestrictionType> UnsupportedRestrictionTypes { get; set; } = new();

    /// <summary>
    /// Defaults to false, whereas EnableNots defaults to true.
    /// </summary>
    public bool EnableOrs { get; set; }

    public HashSet<string> ExcludedFields { get; set; } = new();

    public Dictionary<string, string> FieldNameOverrides { get; set; } = new();

    public Dictionary<RestrictionType, string> TemplateOverrides { get; set; } = new();

    /// <summary>
    /// OneOfTemplate, NotOneOfTemplate, StringTransform, LikeEscape and EnumTransform stay null
    /// unless a caller sets them.
    /// </summary>
    public string OneOfTemplate { get; set; }

    public string NotOneOfTemplate { get; set; }

    public Func<string, string> StringTransform { get; set; }

    public string DatePrefix { get; set; } = "";
    public string DateSuffix { get; set; } = "";

    /// <summary>
    /// The default comes from ValueTransforms.Date with YYYY_MM_DD and the "yyyy-MM-dd" format, and
    /// DatePrefix and DateSuffix default to empty strings.
    /// </summary>
    public Func<string, string> DateTransform { get; set; } = ValueTransforms.Date(DateFormat.YYYY_MM_DD, "yyyy-MM-dd");

    public string DecimalSuffix { get; set; } = "";

    /// <summary>Boolean formatter — emits <c>true</c>/<c>false</c> lowercase.</summary>
    public Func<string, string> BooleanTransform { get; set; } = ValueTransforms.Boolean("true", "false");

    public Func<string, string> StringEscape { get; set; } = ODataEscaping.Default;

    public bool GuidQuoted { get; set; }

    /// <summary>
    /// When not set, this takes the enum's default value, and the two delegates below start as
    /// null.
    /// </summary>
    public DateRangeExpansionMode DateRangeExpansion { get; set; }

    public Func<DateTime, string> DateTimeLiteralFormat { get; set; } = null;

    public Func<QueryFieldModel, bool> WholeDayField { get; set; } = null;

    public Func<string, string> LikeEscape { get; set; }

    public Func<string, QueryFieldModel, string> EnumTransform { get; set; }
}
