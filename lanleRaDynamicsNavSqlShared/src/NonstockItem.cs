/*
 * Describes the nonstock item entity to the connector. It supplies the entity's route name and
 * label, the SQL tables read for it, and the fields callers may pick. GetTables declares a root
 * table with the alias NonstockItem and three lookup tables attached to it. GetFields refers to
 * those same aliases, so each field's first argument must match an alias declared in GetTables.
 */
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNavSql.Shared.Entities
{
    [Entity("nonstock-item")]
    public class NonstockItem : BaseEntity
    {
        /// <summary>
        /// Returns an already completed task because the metadata is fixed, and the name passed
        /// here repeats the Entity attribute's route string.
        /// </summary>
        public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
        {
            return Task.FromResult(new EntityMetadata(
                "nonstock-item",
                "Nonstock items",
                true,
                false));
        }

        public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
        {
            var tables = new List<TableMetadata>();

            // The interpolated string has no holes, so the doubled braces leave the literal text
            // {Company} in the table name, as in "{Company}$Nonstock Item". This root table has no
            // parent alias, and the other three tables attach to it.
            tables.Add(new TableMetadata($"{{Company}}$Nonstock Item")
            {
                Alias = "NonstockItem"
            });

            // Each lookup gives its parent alias, a join method and a column pair: here the unit
            // of measure table's Code column is paired with the nonstock row's Unit of Measure
            // column.
            tables.Add(new TableMetadata($"{{Company}}$Unit of Measure", "NonstockItem", JoinMethod.OuterApply,
                "Code", "Unit of Measure")
            { Alias = "UnitOfMeasure" });

            tables.Add(new TableMetadata($"{{Company}}$Vendor", "NonstockItem", JoinMethod.OuterApply,
                "No_", "Vendor No_")
            { Alias = "Vendor" });

            tables.Add(new TableMetadata($"{{Company}}$Item", "NonstockItem", JoinMethod.OuterApply,
                "No_", "Item No_")
            { Alias = "Item" });

            return tables;
        }

        public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
        {
            var fields = new List<FieldMetadata>();

            // The fifth argument is true for the entry number, the description, both costs and the
            // unit price, and false for every other field in this list.
            fields.Add(new FieldMetadata("NonstockItem", "Entry No_", "Entry number", FieldType.Integer, true));
            fields.Add(new FieldMetadata("NonstockItem", "Description", "Description", FieldType.String, true));
            fields.Add(new FieldMetadata("NonstockItem", "Published Cost", "Published cost", FieldType.Decimal, true));
            fields.Add(new FieldMetadata("NonstockItem", "Negotiated Cost", "Negotiated cost", FieldType.Decimal, true));
            fields.Add(new FieldMetadata("NonstockItem", "Unit Price", "Unit price", FieldType.Decimal, true));
            fields.Add(new FieldMetadata("NonstockItem", "Item No_", "Item number", FieldType.String, false));
            fields.Add(new FieldMetadata("NonstockItem", "Vendor No_", "Vendor number", FieldType.String, false));
            fields.Add(new FieldMetadata("NonstockItem", "Vendor Item No_", "Vendor item number", FieldType.String, false));
            fields.Add(new FieldMetadata("NonstockItem", "Unit of Measure", "Unit of measure code", FieldType.String, false));
            fields.Add(new FieldMetadata("NonstockItem", "Last Date Modified", "Last date modified", FieldType.DateTime, false));
            fields.Add(new FieldMetadata("NonstockItem", "Gross Weight", "Gross weight", FieldType.Weight, false));
            fields.Add(new FieldMetadata("NonstockItem", "Net Weight", "Net weight", FieldType.Weight, false));
            fields.Add(new FieldMetadata("NonstockItem", "Bar Code", "Bar code", FieldType.String, false));
            // Fields from the joined tables use the aliases set in GetTables, so renaming an alias
            // there without changing it here breaks the pairing.
            fields.Add(new FieldMetadata("UnitOfMeasure", "Description", "Unit of measure description", FieldType.String, false));
            fields.Add(new FieldMetadata("Vendor", "Name", "Vendor name", FieldType.String, false));
            fields.Add(new FieldMetadata("Item", "Description", "Item description", FieldType.String, false));

            return Task.FromResult(fields);
        }
    }
}
