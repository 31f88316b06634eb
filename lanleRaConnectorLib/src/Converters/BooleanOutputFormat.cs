using lanleRa.ConnectorLib.ActionSerializer;

namespace lanleRa.ConnectorLib.Converters;

/// <summary>
/// How a boolean value is serialized.
/// </summary>
public enum BooleanOutputFormat
{
    /// <summary>
    /// The default <c>true</c> or <c>false</c>.
    /// </summary>
    TrueFalse,

    /// <summary>
    /// <c>yes</c> or <c>no</c>.
    /// </summary>
    YesNo,

    /// <summary>
    /// <c>1</c> or <c>0</c>.
    /// </summary>
    OneZero
}
