/*
 * Describes issued finance charge memo headers, with their currency and dimension data, as an
 * entity for the connector. GetEntityMetadata is fixed, and GetTables declares the header table, a
 * left-joined Currency table and the tables added by AddDimensionTables. GetFields reads the
 * column sets of the header and Currency tables first, then adds country/region, dimension set and
 * currency symbol fields only where those columns exist. The aliases "IssuedFinChargeMemoHeader"
 * and "Currency" link the table list to the field list.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using lanleRa.ConnectorLib.Routing;
using lanleRa.DynamicsNavSql.Shared.Entities;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNavSql.Shared.Entities
{
    /// <summary>
    /// Entity class for Issued finance charges
    /// </summary>
    [Entity("issued-finance-charge")]
    public class IssuedFinanceCharge : BaseEntity
    { 
        /// <summary>
        /// Uses predefined metadata.
        /// </summary>
        /// <param name="request">The action's request</param>
        /// <returns>The entity's metadata</returns>
        public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
        {
            // The request is not read and no table check is made, so the entity is listed for
            // every connection, unlike the attachment entity, which returns null when its table is
            // absent.
            return Task.FromResult(new EntityMetadata(
                    name: "issued-finance-charge",
                    displayName: "Issued finance charges"));
        }

        /// <summary>
        /// Gets the required tables.
        /// </summary>
        /// <param name="company">The company database name</param>
        /// <param name="service">The service's data</param>
        /// <param name="credentials">The service's credentials</param>
        /// <returns>The tables metadata</returns>
        public override List<TableMetadata> GetTables(string company,
                Dictionary<string, string>? service, Dictionary<string, string>? credentials)
        {
            // The header table is added first, under the alias that both the Currency join and
            // AddDimensionTables name as their parent.
            var tables = new List<TableMetadata>();

            tables.Add(new TableMetadata("{Company}$Issued Fin_ Charge Memo Header") { Alias = "IssuedFinChargeMemoHeader" });
            // The left join keeps memos whose Currency Code is blank or absent from the Currency
            // table; their currency description and symbol come back null.
            tables.Add(new TableMetadata("{Company}$Currency", "IssuedFinChargeMemoHeader") { Alias = "Currency",
                    JoinMethod = JoinMethod.LeftJoin,
                    JoinColumns = ["Code", "Currency Code"]
            });

            // The helper receives the parent alias, the plain table name without the "{Company}$"
            // prefix, and the company and connection details. These are the same table name and
            // details that GetFields passes to GetColumnSet and AddDimensionFields.
            AddDimensionTables(tables, "IssuedFinChargeMemoHeader", company, service, credentials, "Issued Fin_ Charge Memo Header");

            return tables;
        }

        /// <summary>
        /// Gets the required fields.
        /// </summary>
        /// <param name="request">The action's request</param>
        /// <returns>The fields' metadata</returns>
        public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
        {
            var company = request.Company;
            var service = request.Service;
            var credentials = request.Credentials;

            // Both column sets are read once, before the field list is built, and reused by each
            // optional check below and by AddDimensionFields.
            var invFinChargeColumnSet = GetColumnSet(company, "Issued Fin_ Charge Memo Header", service, credentials);
            var currencyColumnSet = GetColumnSet(company, "Currency", service, credentials);

            var fields = new List<FieldMetadata>();

            // Fields added without a condition appear on every schema; only the three checks
            // further down consult the column sets.
            fields.Add(new FieldMetadata("IssuedFinChargeMemoHeader", "No_", "Number", FieldType.String, true));
            fields.Add(new FieldMetadata("IssuedFinChargeMemoHeader", "Customer No_", "Customer number", FieldType.String, true));
            fields.Add(new FieldMetadata("IssuedFinChargeMemoHeader", "Name", "Name", FieldType.String, true));
            fields.Add(new FieldMetadata("IssuedFinChargeMemoHeader", "Name 2", "Name 2"));
            fields.Add(new FieldMetadata("IssuedFinChargeMemoHeader", "Address", "Address"));
            fields.Add(new FieldMetadata("IssuedFinChargeMemoHeader", "Address 2", "Address 2"));
            fields.Add(new FieldMetadata("IssuedFinChargeMemoHeader", "Post Code", "Post code"));
            fields.Add(new FieldMetadata("IssuedFinChargeMemoHeader", "City", "City"));
            fields.Add(new FieldMetadata("IssuedFinChargeMemoHeader", "County", "County"));
            fields.Add(new FieldMetadata("IssuedFinChargeMemoHeader", "Language Code", "Language code"));
            fields.Add(new FieldMetadata("IssuedFinChargeMemoHeader", "Currency Code", "Currency code"));
            fields.Add(new FieldMetadata("IssuedFinChargeMemoHeader", "Contact", "Contact"));
            fields.Add(new FieldMetadata("IssuedFinChargeMemoHeader", "Your Reference", "Your reference"));
            // Only shortcut dimensions 1 and 2 are read straight from the header; further
            // dimension fields are left to AddDimensionFields.
            fields.Add(new FieldMetadata("IssuedFinChargeMemoHeader", "Shortcut Dimension 1 Code", "Shortcut dimension 1 code"));
            fields.Add(new FieldMetadata("IssuedFinChargeMemoHeader", "Shortcut Dimension 2 Code", "Shortcut dimension 2 code"));
            fields.Add(new FieldMetadata("IssuedFinChargeMemoHeader", "Customer Posting Group", "Customer posting group"));
            fields.Add(new FieldMetadata("IssuedFinChargeMemoHeader", "Gen_ Bus_ Posting Group", "General business posting group"));
            fields.Add(new FieldMetadata("IssuedFinChargeMemoHeader", "VAT Registration No_", "VAT registration number"));
            fields.Add(new FieldMetadata("IssuedFinChargeMemoHeader", "Reason Code", "Reason code"));
            fields.Add(new FieldMetadata("IssuedFinChargeMemoHeader", "Posting Date", "Posting date", FieldType.DateTime));
            fields.Add(new FieldMetadata("IssuedFinChargeMemoHeader", "Document Date", "Document date", FieldType.DateTime, true));
            fields.Add(new FieldMetadata("IssuedFinChargeMemoHeader", "Due Date", "Due date", FieldType.DateTime, true));
            fields.Add(new FieldMetadata("IssuedFinChargeMemoHeader", "Fin_ Charge Terms Code", "Finance charge terms code"));
            fields.Add(new FieldMetadata("IssuedFinChargeMemoHeader", "Interest Posted", "Interest posted", FieldType.Boolean));
            fields.Add(new FieldMetadata("IssuedFinChargeMemoHeader", "Additional Fee Posted", "Additional fee posted", FieldType.Boolean));
            fields.Add(new FieldMetadata("IssuedFinChargeMemoHeader", "Posting Description", "Posting description"));
            fields.Add(new FieldMetadata("IssuedFinChargeMemoHeader", "No_ Printed", "Number printed", FieldType.Int));
            fields.Add(new FieldMetadata("IssuedFinChargeMemoHeader", "User ID", "User ID"));
            fields.Add(new FieldMetadata("IssuedFinChargeMemoHeader", "Pre-Assigned No_", "Pre-assigned number"));
            fields.Add(new FieldMetadata("IssuedFinChargeMemoHeader", "Source Code", "Source code"));
            fields.Add(new FieldMetadata("IssuedFinChargeMemoHeader", "Tax Area Code", "Tax area code"));
            fields.Add(new FieldMetadata("IssuedFinChargeMemoHeader", "Tax Liable", "Tax liable", FieldType.Boolean));
            fields.Add(new FieldMetadata("IssuedFinChargeMemoHeader", "VAT Bus_ Posting Group", "VAT business posting group"));
            // Description is read through the Currency alias, so it is null for any memo the left
            // join leaves without a currency.
            fields.Add(new FieldMetadata("Currency", "Description", "Currency description"));

            // The column is looked up under the name "Country_Region Code" and shown as
            // "Country/region code". A schema without it simply gets no country field.
            if (invFinChargeColumnSet.Contains("Country_Region Code"))
            {
                fields.Add(new FieldMetadata("IssuedFinChargeMemoHeader", "Country_Region Code", "Country/region code"));
            }

            // Dimension Set ID is offered as an integer field only where the header table has that
            // column.
            if (invFinChargeColumnSet.Contains("Dimension Set ID"))
            {
                fields.Add(new FieldMetadata("IssuedFinChargeMemoHeader", "Dimension Set ID", "Dimension set ID", FieldType.Int));
            }

            // Symbol is checked against the Currency column set, not the header's, because the
            // field reads from the Currency alias.
            if (currencyColumnSet.Contains("Symbol"))
            {
                fields.Add(new FieldMetadata("Currency", "Symbol", "Currency symbol"));
            }

            // The helper receives the header column set read above rather than reading it again.
            // As the last step, whatever it appends comes after all fixed and optional fields.
            AddDimensionFields(fields, company, service, credentials, invFinChargeColumnSet);

            return Task.FromResult(fields);
        }
    }
}
