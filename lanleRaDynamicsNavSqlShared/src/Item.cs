/*
 * Describes the item entity for a reporting connector over a SQL database whose table names carry
 * a "{Company}$" prefix. GetTables defines the base item table and the lookup tables left-joined
 * to it, and gives each an alias. GetFields labels and types columns under those same aliases, so
 * a field's first argument must match an alias from GetTables. GetFields first reads the live
 * column set of the Item table for the requested company. It then returns a fixed core of fields
 * and appends other fields only when their column is found, so one field list serves databases
 * whose Item tables have different columns.
 */
using System.Collections.Generic;
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNavSql.Shared.Entities
{
	/// <summary>
	/// The "item" key here is the same string GetEntityMetadata returns as the entity's identifier,
	/// so a change to either should be made to both.
	/// </summary>
	[EntityAttribute("item")]
	public class Item : BaseEntity
	{
		/// <summary>
		/// Returns a completed task built from constants, so the request is not read and no
		/// database work is done. The "item" identifier matches the attribute above, and "Items" is
		/// the display name.
		/// </summary>
		public override System.Threading.Tasks.Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
		{
			return System.Threading.Tasks.Task.FromResult(new EntityMetadata("item", "Items", true));
		}

		/// <summary>
		/// Builds the join plan as a flat list whose first entry is the base table and whose later
		/// entries join back to it by the alias "Items". Table names keep the literal "{Company}"
		/// token, and this method does not substitute the company argument into them. Each call
		/// returns a new list, so callers can change it without affecting later calls.
		/// </summary>
		public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
		{
			// Order matters only in that the base table comes first; the joined entries refer to
			// it by alias and not by position.
			var result = new List<TableMetadata>();
			// "Items" is the alias that every joined table names as its parent and that most
			// fields in GetFields use as their first argument. Renaming it here means renaming it
			// in all of those places.
			result.Add(new TableMetadata("{Company}$Item") { Alias = "Items" });
			// In each join, the fourth argument is a column of the joined table and the fifth is
			// the matching column on Items. For example, Vendor.No_ is matched to Items."Vendor
			// No_", a column GetFields also exposes. As a LEFT join, an item with no matching
			// vendor still yields a row, and its Vendor columns come back empty.
			result.Add(new TableMetadata("{Company}$Vendor", "Items", JoinMethod.LEFT, "No_", "Vendor No_") { Alias = "Vendor" });
			// Joins the unit of measure record whose Code equals the item's "Base Unit of
			// Measure". This provides the "Base unit of measure description" field under the alias
			// UnitOfMeasure.
			result.Add(new TableMetadata("{Company}$Unit of Measure", "Items", JoinMethod.LEFT, "Code", "Base Unit of Measure") { Alias = "UnitOfMeasure" });
			// Joins on "Item Category Code" so that GetFields can offer the category description
			// under the alias ItemCategory.
			result.Add(new TableMetadata("{Company}$Item Category", "Items", JoinMethod.LEFT, "Code", "Item Category Code") { Alias = "ItemCategory" });
			// The same number series table is joined twice. This join matches the item's "Serial
			// Nos_" and is aliased SerialNoSeries.
			result.Add(new TableMetadata("{Company}$No_ Series", "Items", JoinMethod.LEFT, "Code", "Serial Nos_") { Alias = "SerialNoSeries" });
			// This second join matches "Lot Nos_" and is aliased LotNoSeries. The distinct aliases
			// are the only thing that keeps the two joins of one table apart, and GetFields picks
			// each description by alias.
			result.Add(new TableMetadata("{Company}$No_ Series", "Items", JoinMethod.LEFT, "Code", "Lot Nos_") { Alias = "LotNoSeries" });
			return result;
		}

		/// <summary>
		/// Returns a completed task, but the column lookup before it runs synchronously on the
		/// caller's thread. Its work and any failure from it happen before a task is handed back.
		/// The resulting order is always the fixed fields in declaration order, followed by
		/// whichever optional fields exist, in the order of the checks below.
		/// </summary>
		public override System.Threading.Tasks.Task<List<FieldMetadata>> GetFields(MetadataRequest request)
		{
			// Only the company, service and credentials values of the request are used, and only
			// to look up the item table's columns.
			var company = request.Company;
			var service = request.Service;
			var credentials = request.Credentials;

			// The table is named "Item" here, without the "{Company}$" prefix used in GetTables,
			// and the company is passed separately. Only the Contains calls below use the returned
			// column set, matching by exact column name.
			var columns = GetColumnSet(company, "Item", service, credentials);

			// These fields are added without checking the column set, so each of their columns is
			// assumed to exist in every supported Item table. Each entry gives the table alias,
			// the column name, a display label and a type. The trailing true appears only on No_,
			// Description, Unit Price, Unit Cost, Standard Cost and, below, Type. SummaryMethod is
			// stored as the string "SUM", because Enum.GetName returns the constant's name and not
			// its number. LIST fields map stored integer values to labels, for example Costing
			// Method 3 shows as "Average". The two concatenated strings in Price_Profit
			// Calculation simply produce "Profit = Price - Cost" and "Price = Cost + Profit".
			// Joined-table fields come last and use the aliases Vendor, UnitOfMeasure,
			// ItemCategory, SerialNoSeries and LotNoSeries from GetTables.
			var result = new List<FieldMetadata>
			{
				new FieldMetadata("Items", "No_", "Item number", FieldType.TEXT, true),
				new FieldMetadata("Items", "No_ 2", "Item number 2", FieldType.TEXT),
				new FieldMetadata("Items", "Description", "Description", FieldType.TEXT, true),
				new FieldMetadata("Items", "Description 2", "Description 2", FieldType.TEXT),
				new FieldMetadata("Items", "Base Unit of Measure", "Base unit of measure", FieldType.TEXT),
				new FieldMetadata("Items", "Price Unit Conversion", "Price unit conversion", FieldType.TEXT),
				new FieldMetadata("Items", "Inventory Posting Group", "Inventory posting group", FieldType.TEXT),
				new FieldMetadata("Items", "Shelf No_", "Shelf number", FieldType.TEXT),
				new FieldMetadata("Items", "Item Disc_ Group", "Item discount group", FieldType.TEXT),
				new FieldMetadata("Items", "Allow Invoice Disc_", "Allow invoice discounts", FieldType.BIT),
				new FieldMetadata("Items", "Statistics Group", "Statistics group", FieldType.TEXT),
				new FieldMetadata("Items", "Commission Group", "Commission group", FieldType.TEXT),
				new FieldMetadata("Items", "Unit Price", "Unit price", FieldType.DECIMAL, true) { SummaryMethod = System.Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM) },
				new FieldMetadata("Items", "Price_Profit Calculation", "Price/profit calculation", FieldType.LIST) { ListItems = new List<FieldListItemMetadata> { new FieldListItemMetadata(0, "Profit = " + "Price - Cost"), new FieldListItemMetadata(1, "Price = Cost " + "+ Profit"), new FieldListItemMetadata(2, "No relationship") } },
				new FieldMetadata("Items", "Costing Method", "Costing method", FieldType.LIST) { ListItems = new List<FieldListItemMetadata> { new FieldListItemMetadata(0, "FIFO"), new FieldListItemMetadata(1, "LIFO"), new FieldListItemMetadata(2, "Specific"), new FieldListItemMetadata(3, "Average"), new FieldListItemMetadata(4, "Standard") } },
				new FieldMetadata("Items", "Unit Cost", "Unit cost", FieldType.DECIMAL, true) { SummaryMethod = System.Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM) },
				new FieldMetadata("Items", "Standard Cost", "Standard cost", FieldType.DECIMAL, true) { SummaryMethod = System.Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM) },
				new FieldMetadata("Items", "Last Direct Cost", "Last direct cost", FieldType.DECIMAL) { SummaryMethod = System.Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM) },
				new FieldMetadata("Items", "Cost is Adjusted", "Cost is adjusted", FieldType.BIT),
				new FieldMetadata("Items", "Allow Online Adjustment", "Allow online adjustment", FieldType.BIT),
				new FieldMetadata("Items", "Vendor No_", "Vendor number", FieldType.TEXT),
				new FieldMetadata("Items", "Vendor Item No_", "Vendor item number", FieldType.TEXT),
				new FieldMetadata("Items", "Reorder Point", "Reorder point", FieldType.INT) { SummaryMethod = System.Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM) },
				new FieldMetadata("Items", "Maximum Inventory", "Maximum inventory", FieldType.INT) { SummaryMethod = System.Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM) },
				new FieldMetadata("Items", "Reorder Quantity", "Reorder quantity", FieldType.INT) { SummaryMethod = System.Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM) },
				new FieldMetadata("Items", "Alternative Item No_", "Alternative item number", FieldType.TEXT),
				new FieldMetadata("Items", "Unit List Price", "Unit list price", FieldType.DECIMAL) { SummaryMethod = System.Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM) },
				new FieldMetadata("Items", "Duty Code", "Duty code", FieldType.TEXT),
				new FieldMetadata("Items", "Gross Weight", "Gross weight", FieldType.INT) { SummaryMethod = System.Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM) },
				new FieldMetadata("Items", "Net Weight", "Net weight", FieldType.INT) { SummaryMethod = System.Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM) },
				new FieldMetadata("Items", "Units per Parcel", "Units per parcel", FieldType.INT) { SummaryMethod = System.Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM) },
				new FieldMetadata("Items", "Unit Volume", "Unit volume", FieldType.INT) { SummaryMethod = System.Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM) },
				new FieldMetadata("Items", "Durability", "Durability", FieldType.TEXT),
				new FieldMetadata("Items", "Freight Type", "Freight type", FieldType.TEXT),
				new FieldMetadata("Items", "Tariff No_", "Tariff number", FieldType.TEXT),
				new FieldMetadata("Items", "Duty Unit Conversion", "Duty unit conversion", FieldType.INT) { SummaryMethod = System.Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM) },
				new FieldMetadata("Items", "Budget Quantity", "Budget quantity", FieldType.INT),
				new FieldMetadata("Items", "Budgeted Amount", "Budgeted amount", FieldType.DECIMAL),
				new FieldMetadata("Items", "Budget Profit", "Budget profit", FieldType.DECIMAL),
				new FieldMetadata("Items", "Blocked", "Blocked", FieldType.BIT),
				new FieldMetadata("Items", "Last Date Modified", "Last modified date", FieldType.DATE),
				new FieldMetadata("Items", "Price Includes VAT", "Prices include tax", FieldType.BIT),
				new FieldMetadata("Items", "VAT Bus_ Posting Gr_ (Price)", "Tax business posting group (price)", FieldType.TEXT),
				new FieldMetadata("Items", "Gen_ Prod_ Posting Group", "General product posting group", FieldType.TEXT),
				new FieldMetadata("Items", "Automatic Ext_ Texts", "Automatic Ext. Texts", FieldType.BIT),
				new FieldMetadata("Items", "Tax Group Code", "Tax group code", FieldType.TEXT),
				new FieldMetadata("Items", "VAT Prod_ Posting Group", "Tax product posting group", FieldType.TEXT),
				new FieldMetadata("Items", "Reserve", "Reserve", FieldType.LIST) { ListItems = new List<FieldListItemMetadata> { new FieldListItemMetadata(0, "Never"), new FieldListItemMetadata(1, "Optional"), new FieldListItemMetadata(2, "Always") } },
				new FieldMetadata("Items", "Global Dimension 1 Code", "Global dimension code 1", FieldType.TEXT),
				new FieldMetadata("Items", "Global Dimension 2 Code", "Global dimension code 2", FieldType.TEXT),
				new FieldMetadata("Items", "Low-Level Code", "Low level code", FieldType.NUMBER),
				new FieldMetadata("Items", "Lot Size", "Lot size", FieldType.INT),
				new FieldMetadata("Items", "Serial Nos_", "Serial numbers", FieldType.TEXT),
				new FieldMetadata("Items", "Last Unit Cost Calc_ Date", "Last unit cost calculation date", FieldType.DATE),
				new FieldMetadata("Items", "Rolled-up Material Cost", "Rolled up material cost", FieldType.DECIMAL) { SummaryMethod = System.Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM) },
				new FieldMetadata("Items", "Rolled-up Capacity Cost", "Rolled up capacity cost", FieldType.DECIMAL) { SummaryMethod = System.Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM) },
				new FieldMetadata("Items", "Inventory Value Zero", "Inventory value zero", FieldType.BIT),
				new FieldMetadata("Items", "Discrete Order Quantity", "Discrete order quantity", FieldType.INT) { SummaryMethod = System.Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM) },
				new FieldMetadata("Items", "Minimum Order Quantity", "Minimum order quantity", FieldType.INT) { SummaryMethod = System.Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM) },
				new FieldMetadata("Items", "Maximum Order Quantity", "Maximum order quantity", FieldType.INT) { SummaryMethod = System.Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM) },
				new FieldMetadata("Items", "Safety Stock Quantity", "Safety stock quantity", FieldType.INT) { SummaryMethod = System.Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM) },
				new FieldMetadata("Items", "Order Multiple", "Order multiple", FieldType.INT) { SummaryMethod = System.Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM) },
				new FieldMetadata("Items", "Safety Lead Time", "Safety lead time", FieldType.TEXT),
				new FieldMetadata("Items", "Flushing Method", "Flushing method", FieldType.LIST) { ListItems = new List<FieldListItemMetadata> { new FieldListItemMetadata(0, "Manual"), new FieldListItemMetadata(1, "Forward"), new FieldListItemMetadata(2, "Backward"), new FieldListItemMetadata(3, "Pick + Forward"), new FieldListItemMetadata(4, "Pick + Backward") } },
				new FieldMetadata("Items", "Replenishment System", "Replenishment system", FieldType.LIST) { ListItems = new List<FieldListItemMetadata> { new FieldListItemMetadata(0, "Purchase"), new FieldListItemMetadata(1, "Production order"), new FieldListItemMetadata(2, "Transfer"), new FieldListItemMetadata(3, "Assembly") } },
				new FieldMetadata("Items", "Rounding Precision", "Rounding precision", FieldType.INT),
				new FieldMetadata("Items", "Sales Unit of Measure", "Sales unit of measure", FieldType.TEXT),
				new FieldMetadata("Items", "Purch_ Unit of Measure", "Purchase unit of measure", FieldType.TEXT),
				new FieldMetadata("Items", "Reordering Policy", "Reordering policy", FieldType.LIST) { ListItems = new List<FieldListItemMetadata> { new FieldListItemMetadata(1, "Fixed reorder quantity"), new FieldListItemMetadata(2, "Maximum quantity"), new FieldListItemMetadata(3, "Order"), new FieldListItemMetadata(4, "Lot-for-lot") } },
				new FieldMetadata("Items", "Include Inventory", "Include inventory", FieldType.BIT),
				new FieldMetadata("Items", "Manufacturing Policy", "Manufacturing policy", FieldType.LIST) { ListItems = new List<FieldListItemMetadata> { new FieldListItemMetadata(0, "Make to stock"), new FieldListItemMetadata(1, "Make to order") } },
				new FieldMetadata("Items", "Manufacturer Code", "Manufacturer code", FieldType.TEXT),
				new FieldMetadata("Items", "Item Category Code", "Item category code", FieldType.TEXT),
				new FieldMetadata("Items", "Created From Nonstock Item", "Created from nonstock item", FieldType.BIT),
				new FieldMetadata("Items", "Product Group Code", "Product group code", FieldType.TEXT),
				new FieldMetadata("Items", "Service Item Group", "Service item code", FieldType.TEXT),
				new FieldMetadata("Items", "Item Tracking Code", "Item tracking code", FieldType.TEXT),
				new FieldMetadata("Items", "Lot Nos_", "Lot numbers", FieldType.TEXT),
				new FieldMetadata("Items", "Expiration Calculation", "Expiration calculation", FieldType.TEXT),
				new FieldMetadata("Items", "Special Equipment Code", "Special equipment code", FieldType.TEXT),
				new FieldMetadata("Items", "Put-away Template Code", "Put-away template code", FieldType.TEXT),
				new FieldMetadata("Items", "Put-away Unit of Measure Code", "Put-away unit of measure code", FieldType.TEXT),
				new FieldMetadata("Items", "Phys Invt Counting Period Code", "Physical inventory counting period code", FieldType.TEXT),
				new FieldMetadata("Items", "Last Counting Period Update", "Last counting period update", FieldType.DATE),
				new FieldMetadata("Items", "Use Cross-Docking", "Use cross docking", FieldType.BIT),
				new FieldMetadata("Items", "Duty Class", "Duty class", FieldType.TEXT),
				new FieldMetadata("Items", "Routing No_", "Routing number", FieldType.TEXT),
				new FieldMetadata("Items", "Production BOM No_", "Production BOM number", FieldType.TEXT),
				new FieldMetadata("Items", "Single-Level Material Cost", "Single-level material cost", FieldType.DECIMAL) { SummaryMethod = System.Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM) },
				new FieldMetadata("Items", "Single-Level Capacity Cost", "Single-level capacity cost", FieldType.DECIMAL) { SummaryMethod = System.Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM) },
				new FieldMetadata("Items", "Single-Level Subcontrd_ Cost", "Single-level subctracted cost", FieldType.DECIMAL) { SummaryMethod = System.Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM) },
				new FieldMetadata("Items", "Single-Level Cap_ Ovhd Cost", "Single-level capacity overhead cost", FieldType.DECIMAL) { SummaryMethod = System.Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM) },
				new FieldMetadata("Items", "Single-Level Mfg_ Ovhd Cost", "Single-level manufacturing overhead cost", FieldType.DECIMAL) { SummaryMethod = System.Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM) },
				new FieldMetadata("Items", "Overhead Rate", "Overhead rate", FieldType.FLOAT) { SummaryMethod = System.Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM) },
				new FieldMetadata("Items", "Rolled-up Subcontracted Cost", "Rolled-up subcontracted cost", FieldType.DECIMAL) { SummaryMethod = System.Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM) },
				new FieldMetadata("Items", "Rolled-up Mfg_ Ovhd Cost", "Rolled-up manufacturing overhead cost", FieldType.DECIMAL) { SummaryMethod = System.Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM) },
				new FieldMetadata("Items", "Rolled-up Cap_ Overhead Cost", "Rolled-up capacity overhead cost", FieldType.DECIMAL) { SummaryMethod = System.Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM) },
				new FieldMetadata("Items", "Order Tracking Policy", "Order tracking policy", FieldType.LIST) { ListItems = new List<FieldListItemMetadata> { new FieldListItemMetadata(0, "None"), new FieldListItemMetadata(1, "Tracking only"), new FieldListItemMetadata(2, "Tracking and action msg") } },
				new FieldMetadata("Items", "Critical", "Critical", FieldType.BIT),
				new FieldMetadata("Items", "Common Item No_", "Common item number", FieldType.TEXT),
				new FieldMetadata("Vendor", "Name", "Vendor name", FieldType.TEXT),
				new FieldMetadata("Vendor", "Contact", "Vendor contact", FieldType.TEXT),
				new FieldMetadata("Vendor", "Phone No_", "Vendor phone", FieldType.PHONE),
				new FieldMetadata("Vendor", "E-Mail", "Vendor email", FieldType.EMAIL),
				new FieldMetadata("Vendor", "Home Page", "Vendor home page", FieldType.URL),
				new FieldMetadata("UnitOfMeasure", "Description", "Base unit of measure description", FieldType.TEXT),
				new FieldMetadata("ItemCategory", "Description", "Item category description", FieldType.TEXT),
				new FieldMetadata("SerialNoSeries", "Description", "Serial number series description", FieldType.TEXT),
				new FieldMetadata("LotNoSeries", "Description", "Lot number series description", FieldType.TEXT)
			};

			// Each check below adds a field only when its exact column name is present in the live
			// table. With an Item table that has no Type column, no Type field is offered and no
			// query can select it. Type is the only optional field that carries the trailing true
			// flag.
			if (columns.Contains("Type")) result.Add(new FieldMetadata("Items", "Type", "Type", FieldType.LIST, true) { ListItems = new List<FieldListItemMetadata> { new FieldListItemMetadata(0, "Inventory"), new FieldListItemMetadata(1, "Service"), new FieldListItemMetadata(2, "Non-inventory") } });
			// Column names end in "_" where the label shows "%", so the check must use the column
			// spelling "Profit _", while "Profit %" is only display text. The same pattern holds
			// for Indirect Cost, Duty Due and Scrap.
			if (columns.Contains("Profit _")) result.Add(new FieldMetadata("Items", "Profit _", "Profit %", FieldType.FLOAT) { SummaryMethod = System.Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM) });
			if (columns.Contains("Indirect Cost _")) result.Add(new FieldMetadata("Items", "Indirect Cost _", "Indirect cost %", FieldType.FLOAT) { SummaryMethod = System.Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM) });
			if (columns.Contains("Duty Due _")) result.Add(new FieldMetadata("Items", "Duty Due _", "Duty due %", FieldType.FLOAT) { SummaryMethod = System.Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM) });
			if (columns.Contains("Country_Region Purchased Code")) result.Add(new FieldMetadata("Items", "Country_Region Purchased Code", "Country/region purchased code", FieldType.TEXT));
			if (columns.Contains("Country_Region of Origin Code")) result.Add(new FieldMetadata("Items", "Country_Region of Origin Code", "Country/region of origin code", FieldType.TEXT));
			// Stockout Warning and Prevent Negative Inventory share one three-value mapping: 0
			// shows as "Default", 1 as "No" and 2 as "Yes". Each field builds its own list
			// instance.
			if (columns.Contains("Stockout Warning")) result.Add(new FieldMetadata("Items", "Stockout Warning", "Stockout warning", FieldType.LIST) { ListItems = new List<FieldListItemMetadata> { new FieldListItemMetadata(0, "Default"), new FieldListItemMetadata(1, "No"), new FieldListItemMetadata(2, "Yes") } });
			if (columns.Contains("Prevent Negative Inventory")) result.Add(new FieldMetadata("Items", "Prevent Negative Inventory", "Prevent negative inventory", FieldType.LIST) { ListItems = new List<FieldListItemMetadata> { new FieldListItemMetadata(0, "Default"), new FieldListItemMetadata(1, "No"), new FieldListItemMetadata(2, "Yes") } });
			if (columns.Contains("Application Wksh_ User ID")) result.Add(new FieldMetadata("Items", "Application Wksh_ User ID", "Application worksheet user ID", FieldType.TEXT));
			// Assembly Policy has only two options, 0 and 1. A stored value outside these has no
			// label in this list.
			if (columns.Contains("Assembly Policy")) result.Add(new FieldMetadata("Items", "Assembly Policy", "Assembly policy", FieldType.LIST) { ListItems = new List<FieldListItemMetadata> { new FieldListItemMetadata(0, "Assemble-to-Stock"), new FieldListItemMetadata(1, "Assemble-to-Order") } });
			if (columns.Contains("Scrap _")) result.Add(new FieldMetadata("Items", "Scrap _", "Scrap %", FieldType.FLOAT) { SummaryMethod = System.Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM) });
			if (columns.Contains("Time Bucket")) result.Add(new FieldMetadata("Items", "Time Bucket", "Time bucket", FieldType.TEXT));
			if (columns.Contains("Rescheduling Period")) result.Add(new FieldMetadata("Items", "Rescheduling Period", "Rescheduling period", FieldType.TEXT));
			if (columns.Contains("Lot Accumulation Period")) result.Add(new FieldMetadata("Items", "Lot Accumulation Period", "Lot accumulation period", FieldType.TEXT));
			if (columns.Contains("Dampener Period")) result.Add(new FieldMetadata("Items", "Dampener Period", "Dampener period", FieldType.TEXT));
			// Dampener Quantity and Overflow Level are integer fields summed in totals, like the
			// fixed quantity fields above.
			if (columns.Contains("Dampener Quantity")) result.Add(new FieldMetadata("Items", "Dampener Quantity", "Dampener quantity", FieldType.INT) { SummaryMethod = System.Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM) });
			if (columns.Contains("Overflow Level")) result.Add(new FieldMetadata("Items", "Overflow Level", "Overflow level", FieldType.INT) { SummaryMethod = System.Enum.GetName(typeof(SummaryMethod), SummaryMethod.SUM) });
			if (columns.Contains("Next Counting Start Date")) result.Add(new FieldMetadata("Items", "Next Counting Start Date", "Next counting start date", FieldType.DATE));
			if (columns.Contains("Next Counting End Date")) result.Add(new FieldMetadata("Items", "Next Counting End Date", "Next counting end date", FieldType.DATE));
			if (columns.Contains("GTIN")) result.Add(new FieldMetadata("Items", "GTIN", "GTIN", FieldType.TEXT));
			if (columns.Contains("Default Deferral Template Code")) result.Add(new FieldMetadata("Items", "Default Deferral Template Code", "Default deferral template code", FieldType.TEXT));
			// This is the only field typed TIME. The fixed "Last Date Modified" is a DATE, so a
			// modification moment is split across the two fields when this column exists.
			if (columns.Contains("Last Time Modified")) result.Add(new FieldMetadata("Items", "Last Time Modified", "Last modified time", FieldType.TIME));
			if (columns.Contains("Warehouse Class Code")) result.Add(new FieldMetadata("Items", "Warehouse Class Code", "Warehouse class code", FieldType.TEXT));
			if (columns.Contains("Has Sales Forecast")) result.Add(new FieldMetadata("Items", "Has Sales Forecast", "Has sales forecast", FieldType.BIT));
			if (columns.Contains("Block Reason")) result.Add(new FieldMetadata("Items", "Block Reason", "Block reason", FieldType.TEXT));
			// Id, Unit of Measure Id and Tax Group Id are typed GUID, and each is added
			// independently of the others, so any subset of the three may appear.
			if (columns.Contains("Id")) result.Add(new FieldMetadata("Items", "Id", "ID", FieldType.GUID));
			if (columns.Contains("Unit of Measure Id")) result.Add(new FieldMetadata("Items", "Unit of Measure Id", "Unit of measure ID", FieldType.GUID));
			if (columns.Contains("Tax Group Id")) result.Add(new FieldMetadata("Items", "Tax Group Id", "Tax group ID", FieldType.GUID));
			// This is the last optional check. A new version-dependent column belongs in this
			// block with its own Contains test, not in the fixed list, or the field would be
			// offered for tables that lack it.
			if (columns.Contains("SAT Item Classification")) result.Add(new FieldMetadata("Items", "SAT Item Classification", "SAT item classification", FieldType.TEXT));

			// The list is wrapped in an already-completed task, so awaiting it does not wait for
			// any further work after the column lookup above.
			return System.Threading.Tasks.Task.FromResult(result);
		}
	}
}
