/*
 * Describes issued finance charge memo lines as a queryable entity: its identity, the tables it
 * reads and the fields it exposes. GetTables builds the join chain from line to header to
 * currency, then adds the dimension tables, and names each table with an alias. GetFields uses
 * those same aliases to say which table each field comes from, so the two methods must agree on
 * alias spelling. Some fields are fixed, while others are added only when the company's schema
 * actually has the column, using the column sets fetched through the shared base helpers.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNavSql.Shared.Entities
{
    /// <summary>
    /// The route name repeats the identifier that GetEntityMetadata returns, so the routed entity
    /// and its reported metadata carry the same key.
    /// </summary>
    [ConnectorLib.Routing.Entity("issued-finance-charge-line")]
    public class IssuedFinanceChargeLine : BaseEntity
    {
        /// <summary>
        /// Builds the result synchronously and wraps it in a completed task; the request is not
        /// read, so every company gets the same metadata.
        /// </summary>
        public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
        {
            return Task.FromResult(new EntityMetadata(
                "issued-finance-charge-line",
                "Issued finance charge lines",
                true));
        }

        /// <summary>
        /// The list is ordered so that each joined table follows the alias it joins to: first the
        /// line table, then the header, then the currency. The dimension tables are appended last.
        /// </summary>
        public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
        {
            var tables = new List<TableMetadata>();

            // The first table has no join arguments and acts as the base of the query. The name
            // keeps the literal {Company} token instead of the company argument, and its alias is
            // what later joins and the fields refer to.
            tables.Add(new TableMetadata("{Company}$Issued Fin_ Charge Memo Line") { Alias = "IssuedFinChargeMemoLine" });
            // Joins the header onto the line alias by pairing No_ with Finance Charge Memo No_. As
            // a left join, it keeps a line even when no matching header row exists, and the header
            // columns then come back empty.
            tables.Add(new TableMetadata("{Company}$Issued Fin_ Charge Memo Header", "IssuedFinChargeMemoLine", Microservice.Shared.Enums.JoinMethod.LEFT_JOIN, "No_", "Finance Charge Memo No_")
            {
                Alias = "IssuedFinChargeMemoHeader"
            });
            // Currency hangs off the header alias rather than the line alias, so the header entry
            // must come first. A header with a blank or unmatched Currency Code still yields its
            // line, with empty currency columns.
            tables.Add(new TableMetadata("{Company}$Currency", "IssuedFinChargeMemoHeader", Microservice.Shared.Enums.JoinMethod.LEFT_JOIN, "Code", "Currency Code")
            {
                Alias = "Currency"
            });

            // Dimension tables attach to the header alias. The last argument names the physical
            // header table, which the helper receives along with the company, service and
            // credentials, so the resulting joins may vary per database.
            AddDimensionTables(tables, "IssuedFinChargeMemoHeader", company, service, credentials, "Issued Fin_ Charge Memo Header");

            return tables;
        }

        /// <summary>
        /// Starts from a fixed field list and then appends optional fields whose columns are found
        /// in the live schema. Every field names its source by alias, so the aliases must exist in
        /// GetTables.
        /// </summary>
        public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
        {
            var company = request.Company;
            var service = request.Service;
            var credentials = request.Credentials;

            // Each column set is read from the company's actual table, and the checks below use
            // these sets to decide which optional fields are included.
            var lineColumns = GetColumnSet(company, "Issued Fin_ Charge Memo Line", service, credentials);
            var headerColumns = GetColumnSet(company, "Issued Fin_ Charge Memo Header", service, credentials);
            var currencyColumns = GetColumnSet(company, "Currency", service, credentials);

            // These fields are always returned, whatever the schema holds. A fixed field whose
            // column is missing from a database is still listed.
            var fields = new List<FieldMetadata>
            {
                new FieldMetadata("IssuedFinChargeMemoLine", "Finance Charge Memo No_", "Finance charge memo number", Microservice.Shared.Enums.FieldType.Text, true),
                new FieldMetadata("IssuedFinChargeMemoLine", "Line No_", "Line number", Microservice.Shared.Enums.FieldType.Integer),
                new FieldMetadata("IssuedFinChargeMemoLine", "Attached to Line No_", "Attached to line number", Microservice.Shared.Enums.FieldType.Integer),
                new FieldMetadata("IssuedFinChargeMemoLine", "Type", "Type", Microservice.Shared.Enums.FieldType.List)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(0, " "),
                        new FieldListItemMetadata(1, "G/L account"),
                        new FieldListItemMetadata(2, "Customer ledger entry"),
                    }
                },
                new FieldMetadata("IssuedFinChargeMemoLine", "Entry No_", "Entry number", Microservice.Shared.Enums.FieldType.Integer),
                new FieldMetadata("IssuedFinChargeMemoLine", "Posting Date", "Posting date", Microservice.Shared.Enums.FieldType.Date),
                new FieldMetadata("IssuedFinChargeMemoLine", "Document Date", "Document date", Microservice.Shared.Enums.FieldType.Date),
                new FieldMetadata("IssuedFinChargeMemoLine", "Due Date", "Due date", Microservice.Shared.Enums.FieldType.Date),
                new FieldMetadata("IssuedFinChargeMemoLine", "Document Type", "Document type", Microservice.Shared.Enums.FieldType.List, true)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(0, " "),
                        new FieldListItemMetadata(1, "Payment"),
                        new FieldListItemMetadata(2, "Invoice"),
                        new FieldListItemMetadata(3, "Credit memo"),
                        new FieldListItemMetadata(4, "Finance charge memo"),
                        new FieldListItemMetadata(5, "Reminder"),
                        new FieldListItemMetadata(6, "Refund"),
                    }
                },
                new FieldMetadata("IssuedFinChargeMemoLine", "Document No_", "Document number", Microservice.Shared.Enums.FieldType.Text, true),
                new FieldMetadata("IssuedFinChargeMemoLine", "Description", "Description", Microservice.Shared.Enums.FieldType.Text, true),
                new FieldMetadata("IssuedFinChargeMemoLine", "Original Amount", "Original amount", Microservice.Shared.Enums.FieldType.Decimal, true),
                new FieldMetadata("IssuedFinChargeMemoLine", "Remaining Amount", "Remaining amount", Microservice.Shared.Enums.FieldType.Decimal, true),
                new FieldMetadata("IssuedFinChargeMemoLine", "No_", "Number", Microservice.Shared.Enums.FieldType.Text),
                new FieldMetadata("IssuedFinChargeMemoLine", "Amount", "Amount", Microservice.Shared.Enums.FieldType.Decimal),
                new FieldMetadata("IssuedFinChargeMemoLine", "Interest Rate", "Interest rate", Microservice.Shared.Enums.FieldType.TextDecimal),
                new FieldMetadata("IssuedFinChargeMemoLine", "Gen_ Prod_ Posting Group", "General product posting group", Microservice.Shared.Enums.FieldType.Text),
                new FieldMetadata("IssuedFinChargeMemoLine", "VAT Calculation Type", "VAT calculation type", Microservice.Shared.Enums.FieldType.Integer),
                new FieldMetadata("IssuedFinChargeMemoLine", "VAT Amount", "VAT amount", Microservice.Shared.Enums.FieldType.Decimal),
                new FieldMetadata("IssuedFinChargeMemoLine", "Tax Group Code", "Tax group code", Microservice.Shared.Enums.FieldType.Text),
                new FieldMetadata("IssuedFinChargeMemoLine", "VAT Prod_ Posting Group", "VAT product posting group", Microservice.Shared.Enums.FieldType.Text),
                new FieldMetadata("IssuedFinChargeMemoLine", "VAT Identifier", "VAT identifier", Microservice.Shared.Enums.FieldType.Text),
                new FieldMetadata("IssuedFinChargeMemoHeader", "Customer No_", "Header customer number", Microservice.Shared.Enums.FieldType.Text),
                new FieldMetadata("IssuedFinChargeMemoHeader", "Name", "Header name", Microservice.Shared.Enums.FieldType.Text),
                new FieldMetadata("IssuedFinChargeMemoHeader", "Name 2", "Header name 2", Microservice.Shared.Enums.FieldType.Text),
                new FieldMetadata("IssuedFinChargeMemoHeader", "Address", "Header address", Microservice.Shared.Enums.FieldType.Text),
                new FieldMetadata("IssuedFinChargeMemoHeader", "Address 2", "Header address 2", Microservice.Shared.Enums.FieldType.Text),
                new FieldMetadata("IssuedFinChargeMemoHeader", "Post Code", "Header post code", Microservice.Shared.Enums.FieldType.Text),
                new FieldMetadata("IssuedFinChargeMemoHeader", "City", "Header city", Microservice.Shared.Enums.FieldType.Text),
                new FieldMetadata("IssuedFinChargeMemoHeader", "County", "Header county", Microservice.Shared.Enums.FieldType.Text),
                new FieldMetadata("IssuedFinChargeMemoHeader", "Language Code", "Header language code", Microservice.Shared.Enums.FieldType.Text),
                new FieldMetadata("IssuedFinChargeMemoHeader", "Currency Code", "Header currency code", Microservice.Shared.Enums.FieldType.Text),
                new FieldMetadata("IssuedFinChargeMemoHeader", "Contact", "Header contact", Microservice.Shared.Enums.FieldType.Text),
                new FieldMetadata("IssuedFinChargeMemoHeader", "Your Reference", "Header your reference", Microservice.Shared.Enums.FieldType.Text),
                new FieldMetadata("IssuedFinChargeMemoHeader", "Shortcut Dimension 1 Code", "Header shortcut dimension 1 code", Microservice.Shared.Enums.FieldType.Text),
                new FieldMetadata("IssuedFinChargeMemoHeader", "Shortcut Dimension 2 Code", "Header shortcut dimension 2 code", Microservice.Shared.Enums.FieldType.Text),
                new FieldMetadata("Currency", "Description", "Currency description", Microservice.Shared.Enums.FieldType.Text),
            };

            // System-Created Entry is appended only when the line table has that column, so
            // schemas without it do not expose the field.
            if (lineColumns.Contains("System-Created Entry"))
                fields.Add(new FieldMetadata("IssuedFinChargeMemoLine", "System-Created Entry", "System-created entry", Microservice.Shared.Enums.FieldType.Boolean));
            // VAT _ is the column name exactly as the table holds it. It uses TextDecimal, the
            // same type as Interest Rate, and the description gives it a readable label.
            if (lineColumns.Contains("VAT _"))
                fields.Add(new FieldMetadata("IssuedFinChargeMemoLine", "VAT _", "VAT percent", Microservice.Shared.Enums.FieldType.TextDecimal));

            // The header-side optional columns are checked against headerColumns, not lineColumns,
            // because they live on the header table.
            if (headerColumns.Contains("Country_Region Code"))
                fields.Add(new FieldMetadata("IssuedFinChargeMemoHeader", "Country_Region Code", "Header country/region code", Microservice.Shared.Enums.FieldType.Text));
            // Dimension Set ID is added only when the header table has it. The same headerColumns
            // set is passed to AddDimensionFields below, so both draw on the same header schema
            // snapshot.
            if (headerColumns.Contains("Dimension Set ID"))
                fields.Add(new FieldMetadata("IssuedFinChargeMemoHeader", "Dimension Set ID", "Header dimension set ID", Microservice.Shared.Enums.FieldType.Integer));

            // Currency Symbol depends on the currency table's own columns. When the column is
            // absent, no currency field other than Description is exposed.
            if (currencyColumns.Contains("Symbol"))
                fields.Add(new FieldMetadata("Currency", "Symbol", "Currency symbol", Microservice.Shared.Enums.FieldType.Text));

            // Dimension fields are appended last and depend on the header's column set. Their
            // table references must line up with the dimension tables that GetTables added for the
            // same header.
            AddDimensionFields(fields, company, service, credentials, headerColumns);

            // Wraps the finished list in a completed task; all schema lookups above have already
            // run synchronously.
            return Task.FromResult(fields);
        }
    }
}
