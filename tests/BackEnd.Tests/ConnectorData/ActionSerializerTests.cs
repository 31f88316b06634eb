/*
 * Checks that typed action fields turn one input object into a nested JSON body and into flat form
 * pairs, with each value coerced to its field's type. Fields and Input are shared and read-only,
 * so the test copies Input before adding the OData bind entry.
 */
using lanleRa.ConnectorLib;
using lanleRa.ConnectorLib.ActionSerializer;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BackEnd.Tests.ConnectorData;

public class ActionSerializerTests
{
    /// <summary>
    /// The form case takes only the first six fields, so note, due.date and due.time are serialized
    /// only into the body.
    /// </summary>
    private static readonly ActionField[] Fields =
    [
        new() { Field = "name", FieldType = FieldType.String }, new() { Field = "qty", FieldType = FieldType.Number },
        new() { Field = "price", FieldType = FieldType.Decimal }, new() { Field = "active", FieldType = FieldType.Boolean },
        new() { Field = "tags", FieldType = FieldType.String }, new() { Field = ODataBind.PropertyName("parentaccountid"), FieldType = FieldType.String },
        new() { Field = "note", FieldType = FieldType.String }, new() { Field = "due.date", FieldType = FieldType.Date }, new() { Field = "due.time", FieldType = FieldType.String },
    ];

    private static readonly JObject Input = JObject.Parse("""{"name":"Ann","qty":"12","price":"3.456","active":"yes","tags":["a","","b"],"note":null,"due.date":"2024-05-01","due.time":"14:30"}""");

    [Fact]
    public void Action_values_become_a_json_body_or_a_form()
    {
        var input = new JObject(Input) { [ODataBind.PropertyName("parentaccountid")] = ODataBind.Uri("/accounts/", "O'Neil") };
        // The Suffix detector merges due.date and due.time into one due value at offset zero. The
        // null note is left out, the empty tag is dropped, and the price 3.456 is written as 3.46.
        var body = new BodySerializer(new BodySerializerOptions { DateTimeMerge = DateTimeMergeDetectors.Suffix(), Container = "data" }).Serialize(input, Fields);

        Assert.Equal("""{"data":{"name":"Ann","qty":12,"price":3.46,"active":true,"tags":["a","b"],"parentaccountid@odata.bind":"/accounts('O''Neil')","due":"2024-05-01T14:30:00.0000000+00:00"}}""",
            body.ToString(Formatting.None));

        // Form keys nest under the container in brackets, and array items get indexed keys such as
        // data[tags][1].
        var form = new FormSerializer(new FormSerializerOptions { Container = "data" }).Serialize(input, Fields[..6]);
        Assert.Equal(["data[name]=Ann", "data[qty]=12", "data[price]=3.46", "data[active]=true", "data[tags][0]=a", "data[tags][1]=b", "data[parentaccountid@odata.bind]=/accounts('O''Neil')"],
            form.Select(p => $"{p.Key}={p.Value}"));

        // Number text that cannot be parsed throws ConnectorException instead of being skipped.
        Assert.Throws<ConnectorException>(() => new FormSerializer().Serialize(new JObject { ["qty"] = "many" }, Fields));
    }
}
