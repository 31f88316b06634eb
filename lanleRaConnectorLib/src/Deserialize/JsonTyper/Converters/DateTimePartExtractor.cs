using lanleRa.ConnectorLib.ActionSerializer;
using System.Text.Json;

using lanleRa.Microservice.Shared.Enums;

namespace lanleRa.ConnectorLib.Deserialize.JsonTyper.Converters;

public class DateTimePartExtractor : ITypeConverter
{
    private readonly ITypeConverter innerConverter;
    private readonly DateTimePart  part;
    private readonly string?       outputFormat;
    private readonly DateConverter _parser;

    public DateTimePartExtractor(
        ITypeConverter inner,
        DateTimePart part,
        DateFormat inputFormat,
        string? inputPattern,
        string? outputFormat)
    {
        this.innerConverter = inner;
        this.part = part;
        this.outputFormat = outputFormat;
        // The parser is built with no exclusion predicate, so a split never nulls a date that the
        // plain converter would drop.
        _parser = new DateConverter(inputFormat, inputPattern, null);
    }

    public object? Convert(JsonElement value)
    {
        var parsed = _parser.Convert(value);
        if (parsed is not DateTimeOffset dto)
            return innerConverter.Convert(value);

        // The extracted part is passed to the inner converter as a JSON string, so that converter
        // must accept string input. Without an output format, the part's own ISO form is used.
        var extractedText = dto.ToString(outputFormat ?? (part == DateTimePart.Date ? "yyyy-MM-dd" : "HH:mm:ss"));
        var innerElement = JsonSerializer.SerializeToElement(extractedText);
        return innerConverter.Convert(innerElement);
    }
}
