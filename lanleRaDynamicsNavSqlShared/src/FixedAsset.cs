/*
 * Describes the fixed-asset entity to the connector: its identity, the tables queried and the
 * fields exposed. GetTables names the Fixed Asset table as the base, aliased FixedAsset, and
 * left-joins seven entries over six tables onto it, each under its own alias. GetFields then
 * declares every field against one of those aliases, so an alias renamed in one method must be
 * renamed in the other. GetFields also reads the depreciation book's column set on each call and
 * adds two percent fields only where those columns are present.
 */
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;

namespace lanleRa.DynamicsNavSql.Shared.Entities
{
    /// <summary>
    /// The id "fixed-asset" is the same string returned by GetEntityMetadata; the two must stay
    /// equal.
    /// </summary>
    [EntityAttribute("fixed-asset", false, false)]
    public class FixedAsset : BaseEntity
    {
        /// <summary>
        /// Returns an already completed task because the metadata is constant and needs no I/O; the
        /// request is not read.
        /// </summary>
        public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
        {
            return Task.FromResult(new EntityMetadata("fixed-asset", "Fixed assets", true, false));
        }

        /// <summary>
        /// Builds the join plan. The first entry has no parent and is the base that every other
        /// entry joins to by its alias. Each key pair lists the joined table's column first and the
        /// FixedAsset column second, e.g. FA Depreciation Book.[FA No_] = FixedAsset.[No_].
        /// </summary>
        public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
        {
            List<TableMetadata> result = new List<TableMetadata>();

            // Table names keep the literal {Company} token rather than the company argument; this
            // method does not substitute it.
            result.Add(new TableMetadata("{Company}$Fixed Asset") { Alias = "FixedAsset" });

            // A left join keeps assets with no depreciation book row, with those fields empty; an
            // asset with several book rows comes out once per book row.
            result.Add(new TableMetadata("{Company}$FA Depreciation Book", "FixedAsset", JoinMethod.LeftJoin,
                new[] { "FA No_", "No_" }) { Alias = "FADepreciationBook" });

            // Vendor is joined twice, here on the asset's Vendor No_ and below on Maintenance
            // Vendor No_. The distinct aliases are what let GetFields tell the two sets of Name,
            // Phone No_, Contact and E-Mail columns apart.
            result.Add(new TableMetadata("{Company}$Vendor", "FixedAsset", JoinMethod.LeftJoin,
                new[] { "No_", "Vendor No_" }) { Alias = "Vendor" });

            // Same table as the entry above, matched on a different asset column; removing either
            // alias breaks the fields declared under it.
            result.Add(new TableMetadata("{Company}$Vendor", "FixedAsset", JoinMethod.LeftJoin,
                new[] { "No_", "Maintenance Vendor No_" }) { Alias = "MaintenanceVendor" });

            // Matches the asset's Responsible Employee value against Employee.No_, so an empty or
            // unknown code yields empty employee fields rather than dropping the asset.
            result.Add(new TableMetadata("{Company}$Employee", "FixedAsset", JoinMethod.LeftJoin,
                new[] { "No_", "Responsible Employee" }) { Alias = "Employee" });

            // Class, subclass and location all join on their Code column, and each supplies only a
            // Name field in GetFields.
            result.Add(new TableMetadata("{Company}$FA Class", "FixedAsset", JoinMethod.LeftJoin,
                new[] { "Code", "FA Class Code" }) { Alias = "FAClass" });

            result.Add(new TableMetadata("{Company}$FA Subclass", "FixedAsset", JoinMethod.LeftJoin,
                new[] { "Code", "FA Subclass Code" }) { Alias = "FASubclass" });

            result.Add(new TableMetadata("{Company}$FA Location", "FixedAsset", JoinMethod.LeftJoin,
                new[] { "Code", "FA Location Code" }) { Alias = "FALocation" });

            // The order is base first, then joins; every join names FixedAsset as its parent, so
            // none depends on another joined entry.
            return result;
        }

        /// <summary>
        /// Combines a fixed field list with two optional percent fields, decided by the
        /// depreciation-book columns found at request time.
        /// </summary>
        public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
        {
            // Only these three request values are used, and only to look up the column set.
            string company = request.Company;
            Dictionary<string, string> service = request.Service;
            Dictionary<string, string> credentials = request.Credentials;

            // Runs before the list is built on every call. The table name is passed without the
            // {Company} token used in GetTables, with the company given separately.
            HashSet<string> faBookColumns = GetColumnSet(company, "FA Depreciation Book", service, credentials);

            // The first argument of each field must equal an alias from GetTables; fields are
            // grouped by alias, base table first. In the list fields each item pairs a stored
            // integer with a label. Main asset/component starts at 1, so a stored 0 has no label,
            // while Depreciation method covers 0 to 6.
            List<FieldMetadata> result = new List<FieldMetadata>
            {
                new FieldMetadata("FixedAsset", "No_", "Number", FieldType.Text, true),
                new FieldMetadata("FixedAsset", "Description", "Description", FieldType.Text, true),
                new FieldMetadata("FixedAsset", "Description 2", "Description 2", FieldType.Text, false),
                new FieldMetadata("FixedAsset", "FA Class Code", "FA class code", FieldType.Text, false),
                new FieldMetadata("FixedAsset", "FA Subclass Code", "FA subclass code", FieldType.Text, false),
                new FieldMetadata("FixedAsset", "FA Location Code", "FA location code", FieldType.Text, false),
                new FieldMetadata("FixedAsset", "Budgeted Asset", "Budgeted asset", FieldType.Boolean, false),
                new FieldMetadata("FixedAsset", "Serial No_", "Serial number", FieldType.Text, true),
                new FieldMetadata("FixedAsset", "Main Asset_Component", "Main asset/component", FieldType.List, false)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(1, "Main asset"),
                        new FieldListItemMetadata(2, "Component")
                    }
                },
                new FieldMetadata("FixedAsset", "Component of Main Asset", "Component of main asset", FieldType.Text, false),
                new FieldMetadata("FixedAsset", "Responsible Employee", "Responsible employee", FieldType.Text, false),
                new FieldMetadata("FixedAsset", "Inactive", "Inactive", FieldType.Boolean, false),
                new FieldMetadata("FixedAsset", "Blocked", "Blocked", FieldType.Boolean, false),
                new FieldMetadata("FixedAsset", "Last Date Modified", "Last date modified", FieldType.DateTime, false),
                new FieldMetadata("FixedAsset", "FA Posting Group", "FA posting group", FieldType.Text, false),
                new FieldMetadata("FixedAsset", "Vendor No_", "Vendor number", FieldType.Text, false),
                new FieldMetadata("FixedAsset", "Maintenance Vendor No_", "Maintenance vendor number", FieldType.Text, false),
                new FieldMetadata("FixedAsset", "Under Maintenance", "Under maintenance", FieldType.Boolean, false),
                new FieldMetadata("FixedAsset", "Next Service Date", "Next service date", FieldType.DateTime, false),
                new FieldMetadata("FixedAsset", "Warranty Date", "Warranty date", FieldType.DateTime, false),
                new FieldMetadata("FixedAsset", "Global Dimension 1 Code", "Global dimension 1 code", FieldType.Text, false),
                new FieldMetadata("FixedAsset", "Global Dimension 2 Code", "Global dimension 2 code", FieldType.Text, false),

                new FieldMetadata("FADepreciationBook", "Depreciation Method", "Depreciation method", FieldType.List, false)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(0, "Straight line"),
                        new FieldListItemMetadata(1, "Declining balance 1"),
                        new FieldListItemMetadata(2, "Declining balance 2"),
                        new FieldListItemMetadata(3, "DB1/SL"),
                        new FieldListItemMetadata(4, "DB2/SL"),
                        new FieldListItemMetadata(5, "User defined"),
                        new FieldListItemMetadata(6, "Manual")
                    }
                },
                new FieldMetadata("FADepreciationBook", "Depreciation Starting Date", "Depreciation starting date", FieldType.DateTime, false),
                new FieldMetadata("FADepreciationBook", "Depreciation Ending Date", "Depreciation ending date", FieldType.DateTime, false),
                new FieldMetadata("FADepreciationBook", "Last Depreciation Date", "Last depreciation date", FieldType.DateTime, false),
                new FieldMetadata("FADepreciationBook", "Depreciation Book Code", "Depreciation book code", FieldType.Text, false),
                new FieldMetadata("FADepreciationBook", "No_ of Depreciation Years", "Number of depreciation years", FieldType.Decimal, false),
                new FieldMetadata("FADepreciationBook", "No_ of Depreciation Months", "Number of depreciation months", FieldType.Decimal, false),
                new FieldMetadata("FADepreciationBook", "Fixed Depr_ Amount", "Fixed depreciation amount", FieldType.Currency, false),
                new FieldMetadata("FADepreciationBook", "Final Rounding Amount", "Final rounding amount", FieldType.Currency, false),
                new FieldMetadata("FADepreciationBook", "Ending Book Value", "Ending book value", FieldType.Currency, false),
                new FieldMetadata("FADepreciationBook", "Acquisition Date", "Acquisition date", FieldType.DateTime, false),
                new FieldMetadata("FADepreciationBook", "G_L Acquisition Date", "G/L acquisition date", FieldType.DateTime, false),
                new FieldMetadata("FADepreciationBook", "Disposal Date", "Disposal date", FieldType.DateTime, false),

                new FieldMetadata("Vendor", "Name", "Vendor name", FieldType.Text, false),
                new FieldMetadata("Vendor", "Phone No_", "Vendor phone", FieldType.Text, false),
                new FieldMetadata("Vendor", "E-Mail", "Vendor email", FieldType.Text, false),
                new FieldMetadata("Vendor", "Contact", "Vendor contact", FieldType.Text, false),

                new FieldMetadata("MaintenanceVendor", "Name", "Maintenance vendor name", FieldType.Text, false),
                new FieldMetadata("MaintenanceVendor", "Phone No_", "Maintenance vendor phone", FieldType.Text, false),
                new FieldMetadata("MaintenanceVendor", "Contact", "Maintenance vendor contact", FieldType.Text, false),
                new FieldMetadata("MaintenanceVendor", "E-Mail", "Maintenance vendor email", FieldType.Text, false),

                new FieldMetadata("Employee", "First Name", "Employee first name", FieldType.Text, false),
                new FieldMetadata("Employee", "Last Name", "Employee last name", FieldType.Text, false),
                new FieldMetadata("Employee", "E-Mail", "Employee email", FieldType.Text, false),
                new FieldMetadata("Employee", "Phone No_", "Employee phone", FieldType.Text, false),

                new FieldMetadata("FAClass", "Name", "FA class name", FieldType.Text, false),
                new FieldMetadata("FASubclass", "Name", "FA subclass name", FieldType.Text, false),
                new FieldMetadata("FALocation", "Name", "FA location name", FieldType.Text, false),
            };

            // The exact column name, including the trailing " _", must be in the set. When it is
            // absent the field is left out, so the list never names a column the set lacks.
            if (faBookColumns.Contains("Straight-Line _"))
            {
                result.Add(new FieldMetadata("FADepreciationBook", "Straight-Line _", "Straight-line percent", FieldType.Percent, false));
            }

            // Checked independently of the straight-line column, so either, both or neither
            // percent field may be added.
            if (faBookColumns.Contains("Declining-Balance _"))
            {
                result.Add(new FieldMetadata("FADepreciationBook", "Declining-Balance _", "Declining-balance percent", FieldType.Percent, false));
            }

            // When present, the optional percent fields always come after all fixed fields,
            // straight-line before declining-balance.
            return Task.FromResult(result);
        }
    }
}
