/*
 * Describes the payment method entity from one table with no joins, listing the code, the
 * description, and the balancing account number and type.
 */
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNavSql.Shared.Entities
{
    [Entity("payment-method")]
    public class PaymentMethod : BaseEntity
    {
        /// <summary>
        /// The name passed here equals the Entity attribute string.
        /// </summary>
        public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
        {
            return Task.FromResult(new EntityMetadata(
                "payment-method",
                "Payment methods",
                true,
                false));
        }

        public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
        {
            var tables = new List<TableMetadata>();

            // This is the single root table, under the alias PaymentMethod that every field below
            // refers to, and the doubled braces keep {Company} as literal text.
            tables.Add(new TableMetadata($"{{Company}}$Payment Method")
            {
                Alias = "PaymentMethod"
            });

            return tables;
        }

        public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
        {
            var fields = new List<FieldMetadata>();

            // Code and description pass true as the fifth argument, and the balance account fields
            // pass false.
            fields.Add(new FieldMetadata("PaymentMethod", "Code", "Code", FieldType.String, true));
            fields.Add(new FieldMetadata("PaymentMethod", "Description", "Description", FieldType.String, true));
            fields.Add(new FieldMetadata("PaymentMethod", "Bal_ Account No_", "Balance account number", FieldType.String, false));
            // The option list maps a stored 0 to G/L account and a stored 1 to Bank account, and
            // any other stored value has no label here.
            fields.Add(new FieldMetadata("PaymentMethod", "Bal_ Account Type", "Balance account type", FieldType.Option, false)
            {
                ListItems = new List<FieldListItemMetadata>
                {
                    new FieldListItemMetadata(0, "G/L account"),
                    new FieldListItemMetadata(1, "Bank account")
                }
            });

            return Task.FromResult(fields);
        }
    }
}
