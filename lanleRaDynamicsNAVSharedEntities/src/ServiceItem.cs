/*
 * Describes service items for reporting as one source table and a fixed list of selectable fields.
 * GetTables names the table and gives it an alias, and GetFields attaches every field to that
 * alias, so the two methods only work as a pair. Neither method reads the company, service or
 * credentials it receives, so the result is the same for every company. List fields map stored
 * integer options to labels. Status starts at 1 while Priority and Shipment Type start at 0, so a
 * stored value is a code, not a position in the list. The percentage fields and the response time
 * field set Average as their summary method.
 */
using lanleRa.Microservice.Shared.Response;
using System.Collections.Generic;
using System;
using lanleRa.Microservice.Shared.Enums;

namespace lanleRa.DynamicsNAV.Shared.Entities
{
    /// <summary>
    /// Service Module, Service Item Entity
    /// </summary>
    public class ServiceItem : BaseEntity
    {
        /// <summary>
        /// Describes the single table behind this entity. The name keeps the "{Company}$"
        /// placeholder as literal text rather than filling it from the company argument, which is
        /// not read here, so any substitution must happen wherever the name is resolved.
        /// </summary>
        public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
        {
            // The list holds exactly one table and no joins, so every field in GetFields must use
            // this table's alias. Unlike VendorLedgerEntry, no dimension tables are joined here,
            // so service item reports offer no dimension code or name fields. A new list is built
            // on each call, so a caller that changes it does not affect later calls.
            return new List<TableMetadata>()
            {
                new TableMetadata("{Company}$Service Item")
                {
                    // Every field in GetFields refers to the table by this alias, so changing it
                    // means changing all of them too.
                    Alias = "ServiceItems"
                }
            };
        }

        /// <summary>
        /// Returns a fresh list on each call with the same fields whatever company, service or
        /// credentials are passed, since none of them is read here. Fields without a SummaryMethod
        /// are left to whatever default FieldMetadata applies.
        /// </summary>
        public override List<FieldMetadata> GetFields(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
        {
            // The first argument of every field must match the "ServiceItems" alias from
            // GetTables, and the second is the column name as stored, so "%" and "." in the labels
            // appear as "_" (for example "Warranty _ (Parts)"). Renaming either side without the
            // other leaves the fields pointing at no table or no column.
            return new List<FieldMetadata>()
            {
                new FieldMetadata("ServiceItems", "No_", "Service item number", global::lanleRa.Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("ServiceItems", "Serial No_", "Serial number", global::lanleRa.Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("ServiceItems", "Service Item Group Code", "Service item group code", global::lanleRa.Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("ServiceItems", "Description", "Description", global::lanleRa.Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("ServiceItems", "Description 2", "Description 2", global::lanleRa.Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("ServiceItems", "Status", "Status", global::lanleRa.Microservice.Shared.Enums.FieldType.List, false)
                {
                    ListItems = new List<FieldListItemMetadata>()
                    {
                        new FieldListItemMetadata(1, "Own service item"),
                        new FieldListItemMetadata(2, "Installed"),
                        new FieldListItemMetadata(3, "Temporarily installed"),
                        new FieldListItemMetadata(4, "Defective")
                    }
                },
                new FieldMetadata("ServiceItems", "Priority", "Priority", global::lanleRa.Microservice.Shared.Enums.FieldType.List, false)
                {
                    ListItems = new List<FieldListItemMetadata>()
                    {
                        new FieldListItemMetadata(0, "Low"),
                        new FieldListItemMetadata(1, "Medium"),
                        new FieldListItemMetadata(2, "High")
                    }
                },
                new FieldMetadata("ServiceItems", "Customer No_", "Customer number", global::lanleRa.Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("ServiceItems", "Ship-to Code", "Ship to code", global::lanleRa.Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("ServiceItems", "Item No_", "Item number", global::lanleRa.Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("ServiceItems", "Unit of Measure Code", "Unit of measure code", global::lanleRa.Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("ServiceItems", "Location of Service Item", "Location of service item", global::lanleRa.Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("ServiceItems", "Sales Unit Price", "Sales unit price", global::lanleRa.Microservice.Shared.Enums.FieldType.Decimal, false),
                new FieldMetadata("ServiceItems", "Sales Unit Cost", "Sales unit cost", global::lanleRa.Microservice.Shared.Enums.FieldType.Decimal, false),
                new FieldMetadata("ServiceItems", "Warranty Starting Date (Labor)", "Warranty starting date (labor)", global::lanleRa.Microservice.Shared.Enums.FieldType.Date, false),
                new FieldMetadata("ServiceItems", "Warranty Ending Date (Labor)", "Warranty ending date (labor)", global::lanleRa.Microservice.Shared.Enums.FieldType.Date, false),
                new FieldMetadata("ServiceItems", "Warranty Starting Date (Parts)", "Warranty starting date (parts)", global::lanleRa.Microservice.Shared.Enums.FieldType.Date, false),
                new FieldMetadata("ServiceItems", "Warranty Ending Date (Parts)", "Warranty ending date (parts)", global::lanleRa.Microservice.Shared.Enums.FieldType.Date, false),
                new FieldMetadata("ServiceItems", "Warranty _ (Parts)", "Warranty % (parts)", global::lanleRa.Microservice.Shared.Enums.FieldType.Percentage, false)
                {
                    SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.Average)
                },
                new FieldMetadata("ServiceItems", "Warranty _ (Labor)", "Warranty % (labor)", global::lanleRa.Microservice.Shared.Enums.FieldType.Percentage, false)
                {
                    SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.Average)
                },
                new FieldMetadata("ServiceItems", "Response Time (Hours)", "Response time (hours)", global::lanleRa.Microservice.Shared.Enums.FieldType.Number, false)
                {
                    SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.Average)
                },
                new FieldMetadata("ServiceItems", "Installation Date", "Installation date", global::lanleRa.Microservice.Shared.Enums.FieldType.Date, false),
                new FieldMetadata("ServiceItems", "Sales Date", "Sales date", global::lanleRa.Microservice.Shared.Enums.FieldType.Date, false),
                new FieldMetadata("ServiceItems", "Last Service Date", "Last service date", global::lanleRa.Microservice.Shared.Enums.FieldType.Date, false),
                new FieldMetadata("ServiceItems", "Default Contract Value", "Default contract value", global::lanleRa.Microservice.Shared.Enums.FieldType.Decimal, false),
                new FieldMetadata("ServiceItems", "Default Contract Discount _", "Default contract discount percentage", global::lanleRa.Microservice.Shared.Enums.FieldType.Percentage, false)
                {
                    SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.Average)
                },
                new FieldMetadata("ServiceItems", "Vendor No_", "Vendor number", global::lanleRa.Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("ServiceItems", "Vendor Item No_", "Vendor item number", global::lanleRa.Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("ServiceItems", "Vendor Item Name", "Vendor item name", global::lanleRa.Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("ServiceItems", "Preferred Resource", "Preferred resource", global::lanleRa.Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("ServiceItems", "Variant Code", "Variant code", global::lanleRa.Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("ServiceItems", "Service Price Group Code", "Service price group code", global::lanleRa.Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("ServiceItems", "Default Contract Cost", "Default contract cost", global::lanleRa.Microservice.Shared.Enums.FieldType.Decimal, false),
                new FieldMetadata("ServiceItems", "Sales_Serv_ Shpt_ Document No_", "Sales/service shipment document number", global::lanleRa.Microservice.Shared.Enums.FieldType.Text, false),
                new FieldMetadata("ServiceItems", "Sales_Serv_ Shpt_ Line No_", "Sales/service shipment line number", global::lanleRa.Microservice.Shared.Enums.FieldType.Int, false)
                {
                    SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.Average)
                },
                new FieldMetadata("ServiceItems", "Shipment Type", "Shipment type", global::lanleRa.Microservice.Shared.Enums.FieldType.List, false)
                {
                    ListItems = new List<FieldListItemMetadata>()
                    {
                        new FieldListItemMetadata(0, "Sales"),
                        new FieldListItemMetadata(1, "Service")
                    }
                },
            };
        }
    }
}
