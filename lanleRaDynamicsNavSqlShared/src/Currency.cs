/*
 * Describes the currency entity to the connector: a fixed descriptor, a single table and its
 * selectable fields. GetTables returns only the company's Currency table, aliased "Currency", with
 * no joins. GetFields reads the live column set of that table, then builds a fixed list of fields.
 * It appends two more fields only when their columns exist in the database.
 */
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;
using Microsoft.Data.SqlClient;

namespace lanleRa.DynamicsNavSql.Shared.Entities;

/// <summary>
/// Represents a currency code with its rounding settings and gain/loss accounts.
/// </summary>
[Entity("currency", false, false)]
public class Currency : BaseEntity
{
    /// <summary>
    /// Returns the same descriptor on every call, with key "currency" matching the Entity
    /// attribute, as a completed task.
    /// </summary>
    public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
    {
        var entityInfo = new EntityMetadata("currency", "Currencies", true, false);
        return Task.FromResult(entityInfo);
    }

    public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
    {
        // A single table with no join entries, so every field below must name the alias "Currency"
        // as its table.
        var tables = new List<TableMetadata>
        {
            new TableMetadata("{Company}$Currency")
            {
                Alias = "Currency"
            }
        };

        return tables;
    }

    public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
    {
        var company = request.Company;
        var service = request.Service;
        var credentials = request.Credentials;
        // Column names of this company's Currency table, used only for the two optional checks at
        // the end.
        var columns = BaseEntity.GetColumnSet(company, "Currency", service, credentials);

        // Both rounding-type lists map 0 to Nearest, 1 to Up and 2 to Down. A change to one leaves
        // the other as it is. Column names keep the SQL spelling: "Acc_" stands for "Acc." and
        // "G_L" for "G/L". The decimal-places fields are typed as String rather than as numbers,
        // so callers receive them as text.
        var fieldInfo = new List<FieldMetadata>
        {
            new FieldMetadata("Currency", "Code", "Code", FieldType.String, true) { },
            new FieldMetadata("Currency", "Description", "Description", FieldType.String, true) { },
            new FieldMetadata("Currency", "Last Date Adjusted", "Last adjusted date", FieldType.Date, false) { },
            new FieldMetadata("Currency", "Last Date Modified", "Last modified date", FieldType.Date, false) { },
            new FieldMetadata("Currency", "Unrealized Gains Acc_", "Unrealized gains account", FieldType.String, false) { },
            new FieldMetadata("Currency", "Unrealized Losses Acc_", "Unrealized losses account", FieldType.String, false) { },
            new FieldMetadata("Currency", "Realized Gains Acc_", "Realized gains account", FieldType.String, false) { },
            new FieldMetadata("Currency", "Realized Losses Acc_", "Realized losses account", FieldType.String, false) { },
            new FieldMetadata("Currency", "Invoice Rounding Precision", "Invoice rounding precision", FieldType.Decimal, false) { },
            new FieldMetadata("Currency", "Invoice Rounding Type", "Invoice rounding type", FieldType.List, false) { ListItems = [
                new FieldListItemMetadata(0, "Nearest"),
                new FieldListItemMetadata(1, "Up"),
                new FieldListItemMetadata(2, "Down")
            ] },
            new FieldMetadata("Currency", "Amount Rounding Precision", "Amount rounding precision", FieldType.Decimal, false) { },
            new FieldMetadata("Currency", "Unit-Amount Rounding Precision", "Unit-amount rounding precision", FieldType.Decimal, false) { },
            new FieldMetadata("Currency", "Amount Decimal Places", "Amount decimal places", FieldType.String, false) { },
            new FieldMetadata("Currency", "Unit-Amount Decimal Places", "Unit-Amount decimal places", FieldType.String, false) { },
            new FieldMetadata("Currency", "Currency Factor", "Currency factor", FieldType.Number, false) { },
            new FieldMetadata("Currency", "Realized G_L Gains Account", "Realized G/L gains account", FieldType.String, false) { },
            new FieldMetadata("Currency", "Realized G_L Losses Account", "Realized G/L losses account", FieldType.String, false) { },
            new FieldMetadata("Currency", "Residual Gains Account", "Residual gains account", FieldType.String, false) { },
            new FieldMetadata("Currency", "Residual Losses Account", "Residual losses account", FieldType.String, false) { },
            new FieldMetadata("Currency", "Conv_ LCY Rndg_ Credit Acc_", "Conv. LCY rounding credit account", FieldType.String, false) { },
            new FieldMetadata("Currency", "Conv_ LCY Rndg_ Debit Acc_", "Conv. LCY rounding debit account", FieldType.String, false) { },
            new FieldMetadata("Currency", "Max_ VAT Difference Allowed", "Maximum VAT difference allowed", FieldType.Decimal, false) { },
            new FieldMetadata("Currency", "VAT Rounding Type", "VAT rounding type", FieldType.List, false) { ListItems = [
                new FieldListItemMetadata(0, "Nearest"),
                new FieldListItemMetadata(1, "Up"),
                new FieldListItemMetadata(2, "Down")
            ] },
            new FieldMetadata("Currency", "Max_ Payment Tolerance Amount", "Maximum payment tolerance amount", FieldType.Decimal, false) { }
        };

        // The trailing "_" is where the label reads percentage, and the field is typed Percent.
        // Like Symbol, it is appended only when the column exists, so the list names only columns
        // this table has.
        if (columns.Contains("Payment Tolerance _"))
        {
            fieldInfo.Add(new FieldMetadata("Currency", "Payment Tolerance _", "Payment tolerance percentage", FieldType.Percent, false) {  });
        }
        if (columns.Contains("Symbol"))
        {
            fieldInfo.Add(new FieldMetadata("Currency", "Symbol", "Symbol", FieldType.String, false) {  });
        }

        // Returned as an already completed task, since building the list involves no awaited work.
        return Task.FromResult(fieldInfo);
    }
}
