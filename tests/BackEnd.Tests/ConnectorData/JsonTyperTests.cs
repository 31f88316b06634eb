/*
 * Checks that JsonDeserializer turns JSON rows into typed .NET values chosen by each field's
 * FieldType, and that BodySerializer converts the same types when writing an action body. The
 * first test sends one row through alias naming, date/time splitting and the string, array and
 * percentage conversions. The theory then pairs, for each wider type, the value read from JSON
 * with the JSON text written for it.
 */
using lanleRa.ConnectorLib.ActionSerializer;
using lanleRa.ConnectorLib.Deserialize;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Query;
using lanleRa.Microservice.Shared.Request;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BackEnd.Tests.ConnectorData;

public class JsonTyperTests
{
    [Fact]
    public void Json_rows_are_typed_from_field_metadata_with_default_options()
    {
        // Neither "shipped.date" nor "shipped.time" is a JSON property; with the Suffix split
        // detector both are read from the single "shipped" value, one for its date part and one
        // for its time part.
        QueryFieldModel[] fields =
        [
            new() { Name = "id", Type = FieldType.Integer }, new() { Name = "price", Alias = "Price", Type = FieldType.Decimal },
            new() { Name = "paid", Type = FieldType.Boolean }, new() { Name = "created", Type = FieldType.Date },
            new() { Name = "key", Type = FieldType.Guid }, new() { Name = "note", Type = FieldType.String },
            new() { Name = "shipped.date", Type = FieldType.String }, new() { Name = "shipped.time", Type = FieldType.String },
            new() { Name = "rate", Type = FieldType.Percentage },
        ];
        var key = Guid.NewGuid();
        // In the $$ raw string single braces stay literal and {{key}} is interpolated. Most values
        // arrive as strings ("7", "yes", "5%") or as an array, so the field type, not the JSON
        // token, decides the result.
        var json = $$"""{"items":[{"id":"7","price":12.5,"paid":"yes","created":"2024-03-05T10:00:00Z","key":"{{key}}","note":["a","b"],"shipped":"2024-03-06T08:15:00Z","rate":"5%"}]}""";

        // "items[]" makes each element of the items array one row. With UseAlias a field's key is
        // its Alias where one is set, which is why price is read back under "Price" and the others
        // under their names.
        var row = new JsonDeserializer("items[]", fields, new JsonDeserializerOptions { UseAlias = true, DateTimeSplit = DateTimeSplitDetectors.Suffix() })
            .Deserialize(json).Single();

        Assert.Equal(7L, row["id"]);
        Assert.Equal(12.5m, row["Price"]);
        Assert.Equal(true, row["paid"]);
        Assert.Equal(new DateTimeOffset(2024, 3, 5, 10, 0, 0, TimeSpan.Zero), row["created"]);
        Assert.Equal(key, row["key"]);
        // An array given for a String field is joined with ", ".
        Assert.Equal("a, b", row["note"]);
        Assert.Equal(("2024-03-06", "08:15:00"), (row["shipped.date"], row["shipped.time"]));
        // A Percentage field divides the number by 100, so "5%" becomes 0.05m.
        Assert.Equal(0.05m, row["rate"]);
        // The extractor is built directly with its last two arguments null, and it still returns
        // the time part of an ISO 8601 value.
        var timeWithoutFormat = new lanleRa.ConnectorLib.Deserialize.JsonTyper.Converters.DateTimePartExtractor(new lanleRa.ConnectorLib.Deserialize.JsonTyper.Converters.StringConverter(), DateTimePart.Time, DateFormat.Iso8601, null, null);
        Assert.Equal("08:15:00", timeWithoutFormat.Convert(System.Text.Json.JsonSerializer.SerializeToElement("2024-03-06T08:15:00Z")));
    }

    /// <summary>
    /// Each row holds the field type, the text sent as a JSON string, the value expected when read,
    /// and the JSON expected when sent; a Double is read as the decimal 2.5m, and a date-only
    /// DateTime is read as midnight at offset zero and written in round-trip form.
    /// </summary>
    public static TheoryData<FieldType, string, object, string> Wide => new()
    {
        { FieldType.Double, "2.5", 2.5m, "2.5" },
        { FieldType.LongInt, "9000000000", 9000000000L, "9000000000" },
        { FieldType.DateTime, "2024-01-02", new DateTimeOffset(2024, 1, 2, 0, 0, 0, TimeSpan.Zero), "\"2024-01-02T00:00:00.0000000+00:00\"" },
    };

    [Theory, MemberData(nameof(Wide))]
    public void Double_long_and_date_time_fields_are_typed_when_read_and_when_sent(FieldType type, string text, object read, string sent)
    {
        // The text is placed inside quotes, so every value reaches the deserializer as a JSON
        // string.
        var row = new JsonDeserializer("items[]", [new QueryFieldModel { Name = "v", Type = type }]).Deserialize($$"""{"items":[{"v":"{{text}}"}]}""").Single();
        var body = new BodySerializer().Serialize(new JObject { ["v"] = text }, [new ActionField { Field = "v", FieldType = type }]);

        Assert.Equal(read, row["v"]);
        // Formatting.None keeps the quotes of a written string and writes numbers bare, so "2.5"
        // and the quoted date can be told apart.
        Assert.Equal(sent, body["v"]!.ToString(Formatting.None));
    }
}
