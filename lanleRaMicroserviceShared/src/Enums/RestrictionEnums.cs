namespace lanleRa.Microservice.Shared.Enums;

/// <summary>
/// How a restriction joins the ones before it. First marks the first restriction of a query.
/// </summary>
public enum RestrictionConjunctive
{
    None,
    And,
    Or,
    First,
}

/// <summary>
/// What a restriction value holds: a constant, another field (Metadata is an alias), or a relative
/// date.
/// </summary>
public enum RestrictionValueType
{
    Constant,
    Field,
    Date,

    Metadata = Field,
}

public enum SortDirection
{
    Ascending,
    Descending,
}

/// <summary>
/// A date relative to today.
/// </summary>
public enum DateValue
{
    Today,
    Tomorrow,
    Yesterday,
    StartOfWeek,
    EndOfWeek,
    StartOfMonth,
    EndOfMonth,
    StartOfQuarter,
    EndOfQuarter,
    StartOfYear,
    EndOfYear,
    StartOfLastWeek,
    EndOfLastWeek,
    StartOfLastMonth,
    EndOfLastMonth,
    StartOfLastQuarter,
    EndOfLastQuarter,
    StartOfLastYear,
    EndOfLastYear,
    StartOfNextWeek,
    EndOfNextWeek,
    StartOfNextMonth,
    EndOfNextMonth,
    StartOfNextQuarter,
    EndOfNextQuarter,
    StartOfNextYear,
    EndOfNextYear,
}
