/*
 * Checks that CSV text becomes typed rows by matching header names to query fields, whatever the
 * column order. Quoted cells may hold commas, doubled quotes and line breaks, and a field with no
 * column comes back null.
 */
using lanleRa.ConnectorLib.Deserialize.Csv;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Query;

namespace BackEnd.Tests.ConnectorData;

public class CsvTests
{
    [Fact]
    public void Csv_is_read_into_typed_rows_by_header_name()
    {
        QueryFieldModel[] fields =
        [
            new() { Name = "name", Type = FieldType.String }, new() { Name = "qty", Type = FieldType.Integer },
            new() { Name = "day", Type = FieldType.Date }, new() { Name = "missing", Type = FieldType.String },
            new() { Name = "minutes", Type = FieldType.TimeSpan },
        ];
        // The line endings mix CRLF and LF. The second row has an empty qty and minutes, a compact
        // date and a quoted line break.
        const string csv = "day,qty,name,minutes\r\n2024-03-05,3,\"Smith, \"\"J\"\"\",90\n20240306,,\"two\nlines\",\n";

        var rows = new CsvDeserializer(fields).Deserialize(csv).ToList();

        Assert.Equal(["Smith, \"J\"", "two\nlines"], rows.Select(r => r["name"]));
        Assert.Equal([3L, null], rows.Select(r => r["qty"]));
        Assert.Equal([new DateTimeOffset(2024, 3, 5, 0, 0, 0, TimeSpan.Zero), new DateTimeOffset(2024, 3, 6, 0, 0, 0, TimeSpan.Zero)], rows.Select(r => r["day"]));
        Assert.All(rows, r => Assert.Null(r["missing"]));
        // A plain number is read in the default unit, minutes.
        Assert.Equal([TimeSpan.FromMinutes(90), null], rows.Select(r => r["minutes"]));
    }
}
