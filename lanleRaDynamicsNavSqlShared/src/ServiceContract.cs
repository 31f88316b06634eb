/*
 * Describes the service contract header entity to the connector through its table list and its
 * field list. GetTables starts with the company-prefixed header table under the alias Contracts
 * and lets AddDimensionTables append to that same list. GetFields reads the header table's column
 * set through GetColumnSet and builds a fixed list of fields, each bound to the Contracts alias.
 * It then adds two optional fields only when the column set contains their columns, and finally
 * passes the list and the same column set to AddDimensionFields. The Contracts string is what ties
 * every field to the table entry, so it must stay identical in all of these places.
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
/// Service contract header entity with dimension support.
/// </summary>
[Entity("service-contract")]
public class ServiceContract : BaseEntity
{
    /// <inheritdoc />
    public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request) => Task.FromResult(
        new EntityMetadata("service-contract", "Service contracts", true, false));

    /// <inheritdoc />
    public override List<TableMetadata> GetTables(
        string? company,
        Dictionary<string, string> service,
        Dictionary<string, string> credentials)
    {
        // The header table is created first, so it stays the list's first entry after dimension
        // tables are appended. Its name keeps the {Company} token as written, and GetTables does
        // not substitute it.
        var tables = new List<TableMetadata>
        {
            new("{Company}$Service Contract Header") { Alias = "Contracts" }
        };
        // The alias passed here must match the Alias set above, and the table name is given
        // without the company prefix. This call mutates the list in place rather than returning a
        // new one.
        AddDimensionTables(tables, "Contracts", company, service, credentials, "Service Contract Header");
        // Because the dimension tables were appended to the same list, the caller receives the
        // header table together with whatever AddDimensionTables added.
        return tables;
    }

    /// <inheritdoc />
    public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
    {
        var company = request.Company;
        var service = request.Service;
        var credentials = request.Credentials;
        // The column set is read once and reused for both optional-column checks and for
        // AddDimensionFields. This keeps all three decisions based on the same snapshot of the
        // header table's columns.
        var columns = GetColumnSet(company, "Service Contract Header", service, credentials);

        // There are 59 fixed entries, and the first argument of each is the table alias
        // "Contracts" rather than a table name. For Option fields the integer in each list item is
        // the stored value and the string is its label; for example, a stored Invoice Period of 3
        // is shown as Half Year.
        var fields = new List<FieldMetadata>
        {
            new("Contracts", "Contract Type", "Contract type", FieldType.Option)
            {
                // Contract Type codes 0 to 2 here match the codes the line entity lists for its
                // own Contract Type field.
                ListItems = new List<FieldListItemMetadata>
                {
                    new(0, "Quote"), new(1, "Contract"), new(2, "Template")
                }
            },
            new("Contracts", "Contract No_", "Contract number", FieldType.Text, true),
            new("Contracts", "Description", "Description", FieldType.Text, true),
            new("Contracts", "Description 2", "Description 2", FieldType.Text),
            new("Contracts", "Status", "Status", FieldType.Option, true)
            {
                ListItems = new List<FieldListItemMetadata> { new(1, "Signed"), new(2, "Canceled") }
            },
            new("Contracts", "Change Status", "Change status", FieldType.Option)
            {
                ListItems = new List<FieldListItemMetadata> { new(0, "Open"), new(1, "Locked") }
            },
            new("Contracts", "Customer No_", "Customer number", FieldType.Text, true),
            new("Contracts", "Contact Name", "Contact name", FieldType.Text),
            new("Contracts", "Your Reference", "Your reference", FieldType.Text),
            new("Contracts", "Salesperson Code", "Salesperson code", FieldType.Text),
            new("Contracts", "Bill-to Customer No_", "Bill to customer number", FieldType.Text),
            new("Contracts", "Ship-to Code", "Ship to code", FieldType.Text),
            new("Contracts", "Serv_ Contract Acc_ Gr_ Code", "Service contract account group code",
                FieldType.Text),
            new("Contracts", "Invoice Period", "Invoice period", FieldType.Option)
            {
                ListItems = new List<FieldListItemMetadata>
                {
                    new(0, "Month"), new(1, "Two Months"), new(2, "Quarter"),
                    new(3, "Half Year"), new(4, "Year"), new(5, "None")
                }
            },
            new("Contracts", "Last Invoice Date", "Last invoice date", FieldType.Date),
            new("Contracts", "Next Invoice Date", "Next invoice date", FieldType.Date),
            new("Contracts", "Starting Date", "Starting date", FieldType.Date, true),
            new("Contracts", "Expiration Date", "Expiration date", FieldType.Date, true),
            new("Contracts", "First Service Date", "First service date", FieldType.Date),
            new("Contracts", "Max_ Labor Unit Price", "Maximum labor unit price", FieldType.Decimal),
            new("Contracts", "Annual Amount", "Annual amount", FieldType.Decimal, true),
            new("Contracts", "Amount per Period", "Amount per period", FieldType.Decimal),
            new("Contracts", "Combine Invoices", "Combine invoices", FieldType.Boolean),
            new("Contracts", "Prepaid", "Prepaid", FieldType.Boolean),
            new("Contracts", "Next Invoice Period", "Next invoice period", FieldType.Text),
            new("Contracts", "Service Zone Code", "Service zone code", FieldType.Text),
            new("Contracts", "Language Code", "Language code", FieldType.Text),
            new("Contracts", "Cancel Reason Code", "Cancel reason code", FieldType.Text),
            new("Contracts", "Last Price Update Date", "Last price update date", FieldType.Date),
            new("Contracts", "Next Price Update Date", "Next price update date", FieldType.Date),
            new("Contracts", "Response Time (Hours)", "Response time (hours)", FieldType.Duration)
            {
                SummaryMethod = nameof(SummaryMethod.None)
            },
            new("Contracts", "Contract Lines on Invoice", "Contract lines on invoice", FieldType.Boolean),
            new("Contracts", "Service Period", "Service period", FieldType.Text),
            new("Contracts", "Payment Terms Code", "Payment terms code", FieldType.Text),
            new("Contracts", "Invoice after Service", "Invoice after service", FieldType.Boolean),
            new("Contracts", "Quote Type", "Quote type", FieldType.Option)
            {
                ListItems = new List<FieldListItemMetadata>
                {
                    new(0, "Quote 1"), new(1, "Quote 2"), new(2, "Quote 3"), new(3, "Quote 4"),
                    new(4, "Quote 5"), new(5, "Quote 6"), new(6, "Quote 7"), new(7, "Quote 8")
                }
            },
            new("Contracts", "Allow Unbalanced Amounts", "Allow unbalanced amounts", FieldType.Boolean),
            new("Contracts", "Contract Group Code", "Contract group code", FieldType.Text),
            new("Contracts", "Service Order Type", "Service order type", FieldType.Text),
            new("Contracts", "Shortcut Dimension 1 Code", "Shortcut dimension code 1", FieldType.Text),
            new("Contracts", "Shortcut Dimension 2 Code", "Shortcut dimension code 2", FieldType.Text),
            new("Contracts", "Accept Before", "Accept before", FieldType.Date),
            new("Contracts", "Automatic Credit Memos", "Automatic credit memos", FieldType.Boolean),
            new("Contracts", "Template No_", "Template number", FieldType.Text),
            new("Contracts", "Price Update Period", "Price update period", FieldType.Text),
            new("Contracts", "Price Inv_ Increase Code", "Price increase code", FieldType.Text),
            new("Contracts", "Print Increase Text", "Price increase text", FieldType.Text),
            new("Contracts", "Currency Code", "Currency code", FieldType.Text),
            new("Contracts", "Probability", "Probability", FieldType.Percent)
            {
                SummaryMethod = nameof(SummaryMethod.None)
            },
            new("Contracts", "Responsibility Center", "Responsibility center", FieldType.Text),
            new("Contracts", "Phone No_", "Phone number", FieldType.Phone),
            new("Contracts", "Fax No_", "Fax number", FieldType.Text),
            new("Contracts", "E-Mail", "Email", FieldType.Email),
            new("Contracts", "Next Invoice Period Start", "Next invoice period start", FieldType.Date),
            new("Contracts", "Next Invoice Period End", "Next invoice period End", FieldType.Date),
            new("Contracts", "Contact No_", "Contact number", FieldType.Text),
            new("Contracts", "Bill-to Contact No_", "Bill to contact number", FieldType.Text),
            new("Contracts", "Bill-to Contact", "Bill to contact", FieldType.Text),
            new("Contracts", "Last Invoice Period End", "Last invoice period end", FieldType.Date),
        };

        // Fields for columns that a given database may lack are added only when the column set
        // reports them. This way no field is declared for a column the table does not have.
        if (columns.Contains("Last Price Update _"))
        {
            // The trailing underscore is part of the column name as it stands, so the Contains
            // check and the field must use the same string. The summary method is set to None, as
            // on the other percentage and ID fields.
            fields.Add(new FieldMetadata("Contracts", "Last Price Update _", "Last price update percentage",
                FieldType.Percent) { SummaryMethod = nameof(SummaryMethod.None) });
        }

        // This field is optional for the same reason as the one above; when the column is missing,
        // the list simply has one entry fewer. For example, with both columns present there are 61
        // fields before the dimension fields are added, and with neither there are 59.
        if (columns.Contains("Dimension Set ID"))
        {
            fields.Add(new FieldMetadata("Contracts", "Dimension Set ID", "Dimension set ID", FieldType.Integer)
            {
                SummaryMethod = nameof(SummaryMethod.None)
            });
        }

        // This runs after the optional fields, so any fields it adds come after all header fields
        // in the returned order. It also receives the column set read above.
        AddDimensionFields(fields, company, service, credentials, columns);

        // Nothing here awaits, so the finished list is returned as a completed task.
        return Task.FromResult(fields);
    }
}
