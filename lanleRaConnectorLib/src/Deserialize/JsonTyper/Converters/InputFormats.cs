namespace lanleRa.ConnectorLib.Deserialize.JsonTyper.Converters;

/// <summary>
/// How a currency amount arrives: as a decimal amount or in cents.
/// </summary>
public enum CurrencyInputFormat
{
    Decimal,
    Cents,
}

/// <summary>
/// How a percentage arrives: as a fraction (0.25) or a whole number (25).
/// </summary>
public enum PercentageInputFormat
{
    Fraction,
    WholeNumber,
}
