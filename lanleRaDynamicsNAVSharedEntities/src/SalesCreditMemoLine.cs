/*
 * Describes how posted sales credit memo lines are queried and shown. GetTables returns the line
 * table, aliased "Lines", plus one left-joined table for each dimension. GetFields returns a fixed
 * set of columns read from "Lines", plus a Code and a Name column for each dimension. Each method
 * calls GetDimensions separately with the same arguments. The dimension keys act as join aliases
 * in GetTables and as the owning table of the extra fields in GetFields, so both methods must see
 * the same dimension keys for those fields to resolve.
 */
#region

using System.Collections.Generic;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Response;

#endregion

namespace lanleRa.DynamicsNAV.Shared.Entities
{
	/// <summary>
	/// Entity metadata for credit memo lines, built on BaseEntity's GetDimensions and
	/// GetDimensionSql helpers, which this class calls but does not override.
	/// </summary>
	public class SalesCreditMemoLine : BaseEntity
	{
		/// <summary>
		/// Builds the table list in a fixed order: the line table first, then one table per
		/// dimension in the order GetDimensions yields them. With two dimensions, for example, the
		/// list holds three entries.
		/// </summary>
		public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service,
			Dictionary<string, string> credentials)
		{
			// The table name is a plain string, not an interpolated one, so the {Company} token
			// reaches TableMetadata unchanged. The company argument is used here only to look up
			// dimensions.
			List<TableMetadata> ret = new()
			{
				new TableMetadata("{Company}$Sales Cr_Memo Line")
				{
					// Every dimension join below and every fixed field in GetFields refers to this
					// alias, so renaming it means changing all of those strings too.
					Alias = "Lines"
				}
			};

			// The dictionary key is used as the join alias and is passed to GetDimensionSql. The
			// value is not used in this method; GetFields uses it for display labels.
			Dictionary<string, string> dimensions = GetDimensions(company, service, credentials);
			// When no dimensions are returned, the result holds only the line table, and GetFields
			// adds no dimension columns.
			if (dimensions.Count > 0)
			{
				foreach (KeyValuePair<string, string> dimension in dimensions)
				{
					// Each dimension table is left-joined to "Lines" with "Dimension Set ID" named
					// on both sides. A left join keeps credit memo lines that have no row for that
					// dimension; an inner join would drop them from every query that includes the
					// dimension.
					ret.Add(new TableMetadata(GetDimensionSql(dimension.Key), dimension.Key, "Lines", JoinMethod.Left,
						new[] { "Dimension Set ID", "Dimension Set ID" }));
				}
			}

			return ret;
		}

		/// <summary>
		/// Returns the field catalogue: fixed line columns in declaration order, followed by a
		/// Code/Name pair per dimension. Each field's table name must match an alias produced by
		/// GetTables for the same company, service and credentials.
		/// </summary>
		public override List<FieldMetadata> GetFields(string company, Dictionary<string, string> service,
			Dictionary<string, string> credentials)
		{
			// Every fixed field names the "Lines" alias and the stored column name, using
			// underscores where the database column has them. The List fields map the stored
			// integer option to a label. For example, a Type value of 2 shows as "Item", and IC
			// Partner Ref_ Type skips 3 and 4 because only the listed integers have labels. Line
			// numbers, entry numbers, the dimension set ID, percentages and per-unit figures set
			// SummaryMethod to AVG. Every other field keeps FieldMetadata's default.
			List<FieldMetadata> ret = new()
			{
				 new FieldMetadata("Lines", "Document No_", "Credit memo number", FieldType.Text, false),

				new FieldMetadata("Lines", "Line No_", "Line", FieldType.Number, false)
				{
					SummaryMethod = nameof(SummaryMethod.AVG)
				},

				new FieldMetadata("Lines", "Sell-to Customer No_", "Sell to customer number", FieldType.Text, false),

				new FieldMetadata("Lines", "Type", "Type", FieldType.List, false)
				{
					ListItems = new List<FieldListItemMetadata>
					{
						new(1, "G/L account"),
						new(2, "Item"),
						new(3, "Resource"),
						new(4, "Fixed asset"),
						new(5, "Charge (Item)")
					}
				},

				new FieldMetadata("Lines", "No_", "Number", FieldType.Text, false),

				new FieldMetadata("Lines", "Location Code", "Location code", FieldType.Text, false),

				new FieldMetadata("Lines", "Posting Group", "Posting group", FieldType.Text, false),
				new FieldMetadata("Lines", "Shipment Date", "Shipment date", FieldType.Date, false),
				new FieldMetadata("Lines", "Description", "Description", FieldType.Text, false),
				new FieldMetadata("Lines", "Description 2", "Description 2", FieldType.Text, false),
				new FieldMetadata("Lines", "Unit of Measure", "Unit of measure", FieldType.Text, false),

				new FieldMetadata("Lines", "Quantity", "Quantity", FieldType.Decimal, false),

				new FieldMetadata("Lines", "Unit Price", "Unit price", FieldType.Currency, false),

				new FieldMetadata("Lines", "Unit Cost (LCY)", "Unit cost", FieldType.Currency, false),

				new FieldMetadata("Lines", "VAT _", "Tax %", FieldType.Percent, false)
				{
					SummaryMethod = nameof(SummaryMethod.AVG)
				},

				new FieldMetadata("Lines", "Line Discount _", "Line discount %", FieldType.Percent, false)
				{
					SummaryMethod = nameof(SummaryMethod.AVG)
				},

				new FieldMetadata("Lines", "Line Discount Amount", "Line discount amount", FieldType.Currency, false),
				new FieldMetadata("Lines", "Amount", "Amount", FieldType.Currency, false),

				new FieldMetadata("Lines", "Amount Including VAT", "Amount including tax", FieldType.Currency, false),

				new FieldMetadata("Lines", "Allow Invoice Disc_", "Allow invoice discounts", FieldType.Boolean, false),

				new FieldMetadata("Lines", "Gross Weight", "Gross weight", FieldType.Decimal, false),
				new FieldMetadata("Lines", "Net Weight", "Net weight", FieldType.Decimal, false),

				new FieldMetadata("Lines", "Units per Parcel", "Units per parcel", FieldType.Decimal, false)
				{
					SummaryMethod = nameof(SummaryMethod.AVG)
				},

				new FieldMetadata("Lines", "Unit Volume", "Unit volume", FieldType.Decimal, false),

				new FieldMetadata("Lines", "Appl_-to Item Entry", "Applied to item entry", FieldType.Number, false)
				{
					SummaryMethod = nameof(SummaryMethod.AVG)
				},

				new FieldMetadata("Lines", "Shortcut Dimension 1 Code", "Shortcut dimension code 1", FieldType.Text,
					false),

				new FieldMetadata("Lines", "Shortcut Dimension 2 Code", "Shortcut dimension code 2", FieldType.Text,
					false),

				new FieldMetadata("Lines", "Customer Price Group", "Customer price group", FieldType.Text, false),
				new FieldMetadata("Lines", "Job No_", "Job number", FieldType.Text, false),
				new FieldMetadata("Lines", "Work Type Code", "Work type code", FieldType.Text, false),
				new FieldMetadata("Lines", "Bill-to Customer No_", "Bill to customer number", FieldType.Text, false),
				new FieldMetadata("Lines", "Inv_ Discount Amount", "Invoice discount amount", FieldType.Currency, false),

				new FieldMetadata("Lines", "Gen_ Bus_ Posting Group", "General business posting group", FieldType.Text,
					false),

				new FieldMetadata("Lines", "Gen_ Prod_ Posting Group", "General product posting group", FieldType.Text,
					false),

				new FieldMetadata("Lines", "VAT Calculation Type", "Tax calculation type", FieldType.List, false)
				{
					ListItems = new List<FieldListItemMetadata>
					{
						new(0, "Normal"),
						new(1, "Reverse charge"),
						new(2, "Full"),
						new(3, "Sales tax")
					}
				},

				new FieldMetadata("Lines", "Transaction Type", "Transaction type", FieldType.Text, false),
				new FieldMetadata("Lines", "Transport Method", "Transport method", FieldType.Text, false),

				new FieldMetadata("Lines", "Attached to Line No_", "Attached to line number", FieldType.Number, false)
				{
					SummaryMethod = nameof(SummaryMethod.AVG)
				},

				new FieldMetadata("Lines", "Exit Point", "Exit point", FieldType.Text, false),
				new FieldMetadata("Lines", "Area", "Area", FieldType.Text, false),

				new FieldMetadata("Lines", "Transaction Specification", "Transaction specification", FieldType.Text,
					false),

				new FieldMetadata("Lines", "Tax Category", "Tax category", FieldType.Text, false),
				new FieldMetadata("Lines", "Tax Area Code", "Tax area code", FieldType.Text, false),
				new FieldMetadata("Lines", "Tax Liable", "Tax liable", FieldType.Boolean, false),
				new FieldMetadata("Lines", "Tax Group Code", "Tax group code", FieldType.Text, false),
				new FieldMetadata("Lines", "VAT Clause Code", "Tax clause code", FieldType.Text, false),
				new FieldMetadata("Lines", "VAT Bus_ Posting Group", "Tax business posting group", FieldType.Text, false),
				new FieldMetadata("Lines", "VAT Prod_ Posting Group", "Tax product posting group", FieldType.Text, false),
				new FieldMetadata("Lines", "Blanket Order No_", "Blanket order number", FieldType.Text, false),

				new FieldMetadata("Lines", "Blanket Order Line No_", "Blanket order line number", FieldType.Number,
					false)
				{
					SummaryMethod = nameof(SummaryMethod.AVG)
				},

				new FieldMetadata("Lines", "VAT Base Amount", "Tax base amount", FieldType.Currency, false),

				new FieldMetadata("Lines", "Unit Cost", "Unit cost", FieldType.Currency, false)
				{
					SummaryMethod = nameof(SummaryMethod.AVG)
				},

				new FieldMetadata("Lines", "System-Created Entry", "System created entry", FieldType.Boolean, false),
				new FieldMetadata("Lines", "Line Amount", "Line amount", FieldType.Currency, false),
				new FieldMetadata("Lines", "VAT Difference", "Tax difference", FieldType.Currency, false),
				new FieldMetadata("Lines", "VAT Identifier", "Tax identifier", FieldType.Text, false),

				new FieldMetadata("Lines", "IC Partner Ref_ Type", "IC partner reference type", FieldType.List, false)
				{
					ListItems = new List<FieldListItemMetadata>
					{
						new(1, "G/L account"),
						new(2, "Item"),
						new(5, "Charge (Item)"),
						new(6, "Cross reference"),
						new(7, "Common item number"),
						new(8, "Vendor item number")
					}
				},

				new FieldMetadata("Lines", "IC Partner Reference", "IC partner reference", FieldType.Text, false),
				new FieldMetadata("Lines", "Prepayment Line", "Prepayment line", FieldType.Boolean, false),
				new FieldMetadata("Lines", "IC Partner Code", "IC partner code", FieldType.Text, false),
				new FieldMetadata("Lines", "Posting Date", "Posting date", FieldType.Date, false),

				new FieldMetadata("Lines", "Line Discount Calculation", "Line discount calculation", FieldType.List,
					false)
				{
					ListItems = new List<FieldListItemMetadata>
					{
						new(0, "None"),
						new(1, "Percentage"),
						new(2, "Amount")
					}
				},

				new FieldMetadata("Lines", "Dimension Set ID", "Dimension set ID", FieldType.Number, false)
				{
					SummaryMethod = nameof(SummaryMethod.AVG)
				},

				new FieldMetadata("Lines", "Job Task No_", "Job task number", FieldType.Text, false),
				new FieldMetadata("Lines", "Job Contract Entry No_", "Job contract entry number", FieldType.Text, false),
				new FieldMetadata("Lines", "Deferral Code", "Deferral code", FieldType.Text, false),
				new FieldMetadata("Lines", "Variant Code", "Variant code", FieldType.Text, false),
				new FieldMetadata("Lines", "Bin Code", "Bin code", FieldType.Text, false),

				new FieldMetadata("Lines", "Qty_ per Unit of Measure", "Quantity per unit of measure", FieldType.Decimal,
					false)
				{
					SummaryMethod = nameof(SummaryMethod.AVG)
				},

				new FieldMetadata("Lines", "Unit of Measure Code", "Unit of measure code", FieldType.Text, false),
				new FieldMetadata("Lines", "Quantity (Base)", "Quantity (base)", FieldType.Decimal, false),
				new FieldMetadata("Lines", "FA Posting Date", "FA posting date", FieldType.Date, false),
				new FieldMetadata("Lines", "Depreciation Book Code", "Depreciation book code", FieldType.Text, false),
				new FieldMetadata("Lines", "Depr_ until FA Posting Date", "", FieldType.Date, false),

				new FieldMetadata("Lines", "Duplicate in Depreciation Book", "Duplicate in depreciation book",
					FieldType.Text, false),

				new FieldMetadata("Lines", "Use Duplication List", "Use duplication list", FieldType.Boolean, false),
				new FieldMetadata("Lines", "Responsibility Center", "Responsibility center", FieldType.Text, false),
				new FieldMetadata("Lines", "Cross-Reference No_", "Cross reference number", FieldType.Text, false),

				new FieldMetadata("Lines", "Unit of Measure (Cross Ref_)", "Unit of measure (cross reference)",
					FieldType.Text, false),

				new FieldMetadata("Lines", "Cross-Reference Type", "Cross reference type", FieldType.List, false)
				{
					ListItems = new List<FieldListItemMetadata>
					{
						new(1, "Customer"),
						new(2, "Vendor"),
						new(3, "Barcode")
					}
				},

				new FieldMetadata("Lines", "Cross-Reference Type No_", "Cross reference type number", FieldType.Text,
					false),

				new FieldMetadata("Lines", "Item Category Code", "Item category code", FieldType.Text, false),
				new FieldMetadata("Lines", "Nonstock", "Nonstock", FieldType.Boolean, false),
				new FieldMetadata("Lines", "Purchasing Code", "Purchasing code", FieldType.Text, false),
				new FieldMetadata("Lines", "Product Group Code", "Product group code", FieldType.Text, false),

				new FieldMetadata("Lines", "Appl_-from Item Entry", "Applied from item entry", FieldType.Number, false)
				{
					SummaryMethod = nameof(SummaryMethod.AVG)
				},

				new FieldMetadata("Lines", "Return Receipt No_", "Return receipt number", FieldType.Text, false),

				new FieldMetadata("Lines", "Return Receipt Line No_", "Return receipt line number", FieldType.Number,
					false)
				{
					SummaryMethod = nameof(SummaryMethod.AVG)
				},

				new FieldMetadata("Lines", "Return Reason Code", "Return reason code", FieldType.Text, false),
				new FieldMetadata("Lines", "Allow Line Disc_", "Allow line discounts", FieldType.Boolean, false),
				new FieldMetadata("Lines", "Customer Disc_ Group", "Customer discount group", FieldType.Text, false),
				new FieldMetadata("Lines", "Package Tracking No_", "Package tracking number", FieldType.Text, false)
			};

			// GetDimensions is called again here rather than shared with GetTables, so both
			// methods depend on it returning the same keys for the same arguments.
			foreach (KeyValuePair<string, string> dimension in GetDimensions(company, service, credentials))
			{
				// The table argument is the dimension key, which is the alias GetTables gave that
				// dimension's join. The label comes from the value. For a key K with value "Area",
				// this adds K.Code labelled "Area code" and, on the next line, K.Name labelled
				// "Area name".
				ret.Add(new FieldMetadata(dimension.Key, "Code", $"{dimension.Value} code", FieldType.Text, false));
				// Code and Name are expected as columns of every table that GetDimensionSql
				// produces, because every dimension receives the same two fields.
				ret.Add(new FieldMetadata(dimension.Key, "Name", $"{dimension.Value} name", FieldType.Text, false));
			}

			// Dimension fields come after all fixed fields, two per dimension in GetDimensions
			// order, so with three dimensions six fields follow the fixed list.
			return ret;
		}
	}
}
