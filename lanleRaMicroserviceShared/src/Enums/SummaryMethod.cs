namespace lanleRa.Microservice.Shared.Enums;

/// <summary>
/// How a field is summarised. The other spellings the connectors use are aliases.
/// </summary>
public enum SummaryMethod
{
    None,
    Sum,
    Avg,
    Min,
    Max,
    Count,
    Group,

    NoSummary = None,
    SUM = Sum,
    Average = Avg, AVG = Avg,
}
