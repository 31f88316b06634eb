/*
 * Checks each output converter on one sample input, paired in order with its expected value, and
 * that every converter turns null into null.
 */
using lanleRa.ConnectorLib.Converters;

namespace BackEnd.Tests.ConnectorData;

public class OutputConverterTests
{
    [Fact]
    public void Output_converters_format_values_and_keep_null_as_null()
    {
        var at = new DateTime(2024, 5, 1, 14, 30, 0, DateTimeKind.Utc);
        var guid = Guid.NewGuid();
        IOutputConverter[] converters =
        [
            new DateOutputConverter(), new DateOutputConverter(DateOutputFormat.EpochSeconds), new DateOutputConverter(DateOutputFormat.Custom, "dd/MM/yyyy"),
            new BooleanOutputConverter(BooleanOutputFormat.YesNo), new BooleanOutputConverter(BooleanOutputFormat.OneZero),
            new IntegerOutputConverter(), new DecimalOutputConverter(), new MinorUnitOutputConverter(), new GuidOutputConverter(), new StringOutputConverter(),
        ];
        object[] inputs = ["2024-05-01 14:30", at, at, " y ", "false", "12.9", "2.345", 12.345m, guid.ToString("B").ToUpperInvariant(), true];
        // The decimal converter turns 2.345 into 2.34, the minor unit converter turns 12.345 into
        // 1235, and the integer converter turns 12.9 into 12, not 13.
        object[] expected = ["2024-05-01T14:30:00.0000000+00:00", 1714573800L, "01/05/2024", "Yes", 0, 12L, 2.34m, 1235L, guid.ToString(), "True"];

        Assert.Equal(expected, converters.Zip(inputs, (c, i) => c.Convert(i)!));
        Assert.All(converters, c => Assert.Null(c.Convert(null)));
        Assert.False(new BooleanOutputConverter().CanConvert("maybe"));
    }
}
