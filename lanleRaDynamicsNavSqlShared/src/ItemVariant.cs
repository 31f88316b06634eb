/*
 * Describes the item-variant entity: its name and label, the SQL tables to read and the columns to
 * expose. The variant table is the root under alias ItemVariant. The item table is left-joined to
 * it under alias Item, so each variant can carry its item's descriptions. The fields name these
 * same aliases, so GetTables and GetFields must be kept in step.
 */
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNavSql.Shared.Entities
{
    /// <summary>
    /// Entity: Item variants (per-item attribute combinations e.g. "red XL").
    /// Maps to <c>{Company}$Item Variant</c> joined to <c>{Company}$Item</c> for descriptions.
    /// </summary>
    [Entity("item-variant", false)]
    public class ItemVariant : BaseEntity
    {
        public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
        {
            return Task.FromResult(new EntityMetadata("item-variant", "Item variants", true, false));
        }

        /// <summary>
        /// Ignores the company, service and credentials arguments and always returns the same two
        /// tables. The left join on Item No_ keeps a variant even when its item number matches no
        /// item row; the Item columns are then empty.
        /// </summary>
        public override List<TableMetadata> GetTables(
            string company,
            Dictionary<string, string> service,
            Dictionary<string, string> credentials)
        {
            return new List<TableMetadata>
            {
                new("{Company}$Item Variant") { Alias = "ItemVariant" },
                new("{Company}$Item", "ItemVariant", JoinMethod.Left,
                    new[] { "No_", "Item No_" })
                {
                    Alias = "Item"
                }
            };
        }

        /// <summary>
        /// Returns a fixed list. The last two fields read from the joined Item alias rather than
        /// from the variant row, so they rely on the join built in GetTables.
        /// </summary>
        public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
        {
            return Task.FromResult<List<FieldMetadata>>(
            [
                new FieldMetadata("ItemVariant", "Code", "Code", FieldType.Text, true),
                new FieldMetadata("ItemVariant", "Item No_", "Item number", FieldType.Text, true),
                new FieldMetadata("ItemVariant", "Description", "Description", FieldType.Text, true),
                new FieldMetadata("ItemVariant", "Description 2", "Description 2"),

                new FieldMetadata("Item", "Description", "Item description", FieldType.Text, true),
                new FieldMetadata("Item", "Description 2", "Item description 2")
            ]);
        }
    }
}
