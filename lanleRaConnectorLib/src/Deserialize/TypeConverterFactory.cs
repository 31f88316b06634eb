/*
 * Chooses the default converter for a query field from its declared FieldType, passing culture,
 * format and unit settings from the supplied defaults. JsonDeserializer calls it only when a field
 * has neither a calculated column nor a converter override.
 */
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Query;
using lanleRa.ConnectorLib.Deserialize.JsonTyper;
using lanleRa.ConnectorLib.Deserialize.JsonTyper.Converters;

namespace lanleRa.ConnectorLib.Deserialize;

/// <summary>
/// Default type-conversion factory used by JsonDeserializer.
/// Picks a converter for a field's type, configured from the supplied
/// JsonDeserializerTypeDefaults (numeric cultures, date/time formats, etc).
/// </summary>
internal static class TypeConverterFactory
{
    public static ITypeConverter DefaultConverterFor(QueryFieldModel field, JsonDeserializerTypeDefaults defaults)
    {
        // Related types share one converter. Integer and LongInt both yield long values, Decimal
        // and Double both yield decimal, and Date and DateTime share DateConverter. TimeSpan
        // prefers the field's own BaseUnit over the default unit. Any type not listed falls back
        // to the string converter.
        return field.Type switch
        {
            FieldType.String                                        => new StringConverter(defaults.ArrayToString),
            FieldType.Integer or FieldType.LongInt                  => new IntegerConverter(defaults.NumericCulture),
            FieldType.Decimal or FieldType.Double                   => new DecimalConverter(defaults.NumericCulture),
            FieldType.Boolean                                       => new BooleanConverter(),
            FieldType.Date or FieldType.DateTime                    => new DateConverter(defaults.DateFormat, defaults.DatePattern, defaults.NullDateWhen),
            FieldType.Time                                          => new TimeConverter(),
            FieldType.TimeSpan                                      => new TimeSpanConverter(field.BaseUnit ?? defaults.TimeSpanUnit),
            FieldType.Currency                                      => new CurrencyConverter(defaults.CurrencyFormat, defaults.CurrencyCulture),
            FieldType.Percentage                                    => new PercentageConverter(defaults.PercentageFormat, defaults.PercentageCulture),
            FieldType.Guid                                          => new GuidConverter(),
            _                                                       => new StringConverter(defaults.ArrayToString),
        };
    }
}
