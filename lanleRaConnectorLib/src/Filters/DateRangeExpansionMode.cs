namespace lanleRa.ConnectorLib.Filters;

/// <summary>
/// Which date restrictions an OData filter widens to cover the whole day.
/// </summary>
public enum DateRangeExpansionMode
{
    None,
    EqualityOnly,
    WholeDay,
}
