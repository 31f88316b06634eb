/*
 * Describes service contract lines, reading the line table and left-joining the contract header to
 * it. GetTables declares the line table under the alias Lines and the header table under the alias
 * Header, joined on contract type and contract number. GetFields reads the line table's column set
 * and returns line fields bound to Lines plus a few contract-level fields bound to Header. It adds
 * a line discount percentage field only when that column exists. Unlike the header entity, no
 * dimension tables or fields are added.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNavSql.Shared.Entities;

/// <summary>
/// Service contract line entity.
/// </summary>
[Entity("service-contract-line")]
public class ServiceContractLine : BaseEntity
{
    /// <inheritdoc />
    public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request) => Task.FromResult(
        new EntityMetadata("service-contract-line", "Service contract lines", true, false));

    /// <inheritdoc />
    public override List<TableMetadata> GetTables(
        string? company,
        Dictionary<string, string> service,
        Dictionary<string, string> credentials) => new()
    {
        new TableMetadata("{Company}$Service Contract Line") { Alias = "Lines" },
        new TableMetadata("{Company}$Service Contract Header", "Lines", JoinMethod.Left,
            new[] { "Contract Type", "Contract Type", "Contract No_", "Contract No_" })
        {
            // Every field whose first argument is "Header" refers to this alias. Because the join
            // is left, lines without a matching header still appear, with those Header fields left
            // empty.
            Alias = "Header"
        }
    };

    /// <inheritdoc />
    public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
    {
        var company = request.Company;
        var service = request.Service;
        var credentials = request.Credentials;
        // Only the line table's column set is read. The header fields below are declared without
        // checking any header columns.
        var columns = GetColumnSet(company, "Service Contract Line", service, credentials);

        // There are 36 fixed entries: 30 from Lines and 6 from Header. Header Description is
        // labelled Contract description so it stays distinct from the line's own Description
        // field.
        var fields = new List<FieldMetadata>
        {
            new("Lines", "Contract Type", "Contract type", FieldType.Option)
            {
                // Codes 0 to 2 mirror the header entity's Contract Type list, and Contract Type is
                // one of the columns the join matches on.
                ListItems = new List<FieldListItemMetadata>
                {
                    new(0, "Quote"), new(1, "Contract"), new(2, "Template")
                }
            },
            new("Lines", "Contract No_", "Contract number", FieldType.Text, true),
            new("Lines", "Line No_", "Line number", FieldType.Integer, true)
            { SummaryMethod = nameof(SummaryMethod.None) },
            new("Lines", "Contract Status", "Contract status", FieldType.Option)
            {
                ListItems = new List<FieldListItemMetadata> { new(1, "Signed"), new(2, "Canceled") }
            },
            new("Lines", "Service Item No_", "Service item number", FieldType.Text, true),
            new("Lines", "Description", "Description", FieldType.Text, true),
            new("Lines", "Serial No_", "Serial number", FieldType.Text),
            new("Lines", "Service Item Group Code", "Service item group code", FieldType.Text),
            new("Lines", "Customer No_", "Customer number", FieldType.Text),
            new("Lines", "Ship-to Code", "Ship to code", FieldType.Text),
            new("Lines", "Item No_", "Item number", FieldType.Text),
            new("Lines", "Unit of Measure Code", "Unit of measure code", FieldType.Text),
            new("Lines", "Response Time (Hours)", "Response time (hours)", FieldType.Duration),
            new("Lines", "Last Planned Service Date", "Last planned service date", FieldType.Date),
            new("Lines", "Next Planned Service Date", "Next planned service date", FieldType.Date),
            new("Lines", "Last Service Date", "Last service date", FieldType.Date),
            new("Lines", "Last Preventive Maint_ Date", "Last preventative maintenance date", FieldType.Date),
            new("Lines", "Invoiced to Date", "Invoiced to date", FieldType.Date),
            new("Lines", "Credit Memo Date", "Credit memo date", FieldType.Date),
            new("Lines", "Contract Expiration Date", "Contract expiration date", FieldType.Date),
            new("Lines", "Service Period", "Service period", FieldType.Text),
            new("Lines", "Line Value", "Line value", FieldType.Decimal, true),
            new("Lines", "Line Amount", "Line amount", FieldType.Decimal),
            new("Lines", "Variant Code", "Variant code", FieldType.Text),
            new("Lines", "Starting Date", "Starting date", FieldType.Date),
            new("Lines", "New Line", "New line", FieldType.Boolean),
            new("Lines", "Credited", "Credited", FieldType.Boolean),
            new("Lines", "Line Cost", "Line cost", FieldType.Decimal),
            new("Lines", "Line Discount Amount", "Line discount amount", FieldType.Decimal),
            new("Lines", "Profit", "Profit", FieldType.Decimal),
            new("Header", "Description", "Contract description", FieldType.Text),
            new("Header", "Customer No_", "Customer number", FieldType.Text),
            new("Header", "Contact Name", "Contact name", FieldType.Text),
            new("Header", "Your Reference", "Your reference", FieldType.Text),
            new("Header", "Salesperson Code", "Salesperson code", FieldType.Text),
            new("Header", "Bill-to Customer No_", "Bill to customer number", FieldType.Text),
        };

        // The discount percentage field is added only when the line table has this column. This
        // gives 37 fields when the column is present and 36 when it is not.
        if (columns.Contains("Line Discount _"))
        {
            // The column name ends in an underscore while its label uses %. The summary method is
            // set to None, as on Line No_.
            fields.Add(new FieldMetadata("Lines", "Line Discount _", "Line discount %", FieldType.Percent)
                { SummaryMethod = nameof(SummaryMethod.None) });
        }

        // The list is built synchronously and handed back as an already completed task.
        return Task.FromResult(fields);
    }
}
