/*
 * Describes the payment terms entity from one table. Unlike fixed field lists, it checks the live
 * column set before it offers the discount percentage field. GetFields therefore calls
 * GetColumnSet on each call, using the request's company, service and credentials.
 */
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNavSql.Shared.Entities
{
    [Entity("payment-term")]
    public class PaymentTerm : BaseEntity
    {
        public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
        {
            return Task.FromResult(new EntityMetadata(
                "payment-term",
                "Payment terms",
                true,
                false));
        }

        public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
        {
            var tables = new List<TableMetadata>();

            // PaymentTerms is the alias the fields below use, and {Company} stays literal because
            // of the escaped braces.
            tables.Add(new TableMetadata($"{{Company}}$Payment Terms")
            {
                Alias = "PaymentTerms"
            });

            return tables;
        }

        public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
        {
            var company = request.Company;
            var service = request.Service;
            var credentials = request.Credentials;

            // The table is named here without the {Company} prefix, and the company is passed as a
            // separate argument.
            var availableColumns = GetColumnSet(company, "Payment Terms", service, credentials);
            var fields = new List<FieldMetadata>();

            fields.Add(new FieldMetadata("PaymentTerms", "Code", "Code", FieldType.String, true));
            fields.Add(new FieldMetadata("PaymentTerms", "Description", "Description", FieldType.String, true));
            fields.Add(new FieldMetadata("PaymentTerms", "Calc_ Pmt_ Disc_ on Cr_ Memos", "Calculate payment discount on credit memos", FieldType.Boolean, false));

            // Only databases whose Payment Terms table has a Discount _ column get this field;
            // elsewhere the list ends with the three fixed fields.
            if (availableColumns.Contains("Discount _"))
            {
                fields.Add(new FieldMetadata("PaymentTerms", "Discount _", "Discount percent", FieldType.Percentage, false));
            }

            return Task.FromResult(fields);
        }
    }
}
