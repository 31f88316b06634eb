/*
 * Describes the "vendor-item" entity, which pairs vendor rows with item rows through the Item
 * Vendor table. GetTables makes that table the base "ItemVendor" alias and inner-joins Vendor and
 * Item to it. GetFields lists columns from all three aliases. The only schema-dependent field is
 * the vendor's country/region code, added when GetColumnSet reports that column on the Vendor
 * table.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;
using FieldMetadata = lanleRa.Microservice.Shared.Response.FieldMetadata;

namespace lanleRa.DynamicsNavSql.Shared.Entities
{
    using static lanleRa.Microservice.Shared.Enums.FieldType;
    [EntityAttribute("vendor-item")]
    public class VendorItem : BaseEntity
    {
        public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
        {
            EntityMetadata result = new EntityMetadata(
                id: "vendor-item",
                label: "Vendor items",
                startable: true,
                defaultEntity: false);
            return Task.FromResult(result);
        }

        /// <summary>
        /// Both joins are inner, unlike the left joins in Vendor, so an Item Vendor row is returned
        /// only when both its Vendor No_ and its Item No_ match existing rows. The company, service
        /// and credentials arguments go unused; the table names carry the "{Company}" placeholder.
        /// </summary>
        public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
        {
            List<TableMetadata> result = new List<TableMetadata>();
            TableMetadata itemVendor = new TableMetadata("{Company}$Item Vendor")
                {
                    Alias = "ItemVendor"
                };
            result.Add(itemVendor);
            // Matches the vendor's No_ against Vendor No_ on the base row.
            TableMetadata vendor = new TableMetadata("{Company}$Vendor", "ItemVendor", JoinMethod.Inner, "No_", "Vendor No_")
                {
                    Alias = "Vendor"
                };
            result.Add(vendor);
            // Matches the item's No_ against Item No_ on the base row.
            TableMetadata item = new TableMetadata("{Company}$Item", "ItemVendor", JoinMethod.Inner, "No_", "Item No_")
                {
                    Alias = "Item"
                };
            result.Add(item);
            return result;
        }

        public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
        {
            string company = request.Company;
            var service = request.Service;
            var credentials = request.Credentials;
            // Only the Vendor column set is read, and only for the single optional field at the
            // end.
            var vendorColumns = GetColumnSet(company, "Vendor", service, credentials);
            // Five fields pass true as the fifth argument: Vendor Item No_, Item No_ and Vendor
            // No_ from ItemVendor, the vendor Name and the item Description. All others pass
            // false. Vendor phone, email and home page are typed String here, whereas the Vendor
            // entity types them Phone, Email and Link.
            List<FieldMetadata> result = new List<FieldMetadata>
                {
                    new FieldMetadata("ItemVendor", "Vendor Item No_", "Vendor item number", String, true),
                    new FieldMetadata("ItemVendor", "Item No_", "Item number", String, true),
                    new FieldMetadata("ItemVendor", "Vendor No_", "Vendor number", String, true),
                    new FieldMetadata("ItemVendor", "Variant Code", "Variant code", String, false),
                    new FieldMetadata("ItemVendor", "Lead Time Calculation", "Lead time calculation", String, false),
                    new FieldMetadata("Vendor", "Name", "Vendor name", String, true),
                    new FieldMetadata("Vendor", "Phone No_", "Vendor phone number", String, false),
                    new FieldMetadata("Vendor", "E-Mail", "Vendor email", String, false),
                    new FieldMetadata("Vendor", "Address", "Vendor address", String, false),
                    new FieldMetadata("Vendor", "Address 2", "Vendor address 2", String, false),
                    new FieldMetadata("Vendor", "City", "Vendor city", String, false),
                    new FieldMetadata("Vendor", "County", "Vendor county", String, false),
                    new FieldMetadata("Vendor", "Post Code", "Vendor post code", String, false),
                    new FieldMetadata("Vendor", "Primary Contact No_", "Vendor primary contact number", String, false),
                    new FieldMetadata("Vendor", "Contact", "Vendor contact", String, false),
                    new FieldMetadata("Vendor", "Fax No_", "Vendor fax number", String, false),
                    new FieldMetadata("Vendor", "Home Page", "Vendor home page", String, false),
                    new FieldMetadata("Item", "Description", "Item description", String, true)
                };
            // The fixed list holds 18 fields, so the result has 18 fields without this column and
            // 19 with it.
            if (vendorColumns.Contains("Country_Region Code"))
            {
                result.Add(new FieldMetadata("Vendor", "Country_Region Code", "Vendor country/region code", String, false));
            }
            return Task.FromResult(result);
        }
    }
}
