/*
 * Describes the posted sales credit memo entity for a connector that reads a Dynamics NAV SQL
 * Server database. GetTables returns the credit memo header table and the lookup tables joined
 * onto it, each under an alias. GetFields returns the fields offered under those aliases, and the
 * first element of each field matches a table alias. Before building that list, GetFields reads
 * the NAV version and the column sets of four tables. It uses them to add optional fields only
 * where the column exists or the version is high enough. Both methods add dimension support
 * through BaseEntity helpers, keyed to the same header table name.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;
using lanleRa.ConnectorLib.Routing;
using Microsoft.Data.SqlClient;

namespace lanleRa.DynamicsNavSql.Shared.Entities
{
	/// <summary>
	/// The entity key here must stay identical to the key passed to EntityMetadata in
	/// GetEntityMetadata, because both strings identify this same entity.
	/// </summary>
	[Entity("posted-sales-credit-memo", false, false)]
	public class SalesCreditMemo : BaseEntity
	{
		/// <summary>
		/// Returns fixed metadata and does no database work, so the request argument is ignored and
		/// the result is already completed.
		/// </summary>
		public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
		{
			return Task.FromResult(new EntityMetadata("posted-sales-credit-memo", "Posted sales credit memos", true, false));
		}

		/// <summary>
		/// Builds the join graph used to read credit memos. The first entry is the root table
		/// aliased CreditMemos, and every other entry joins onto that alias. Every alias given here
		/// is a table name that GetFields can put as the first argument of a FieldMetadata, so
		/// renaming an alias means renaming it in both methods.
		/// </summary>
		public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
		{
			// Entries keep their insertion order, so the root table is added first and all joined
			// tables, including the dimension tables appended at the end, follow it.
			List<TableMetadata> tables = new List<TableMetadata>();

			// The root header table has no parent or join columns. Like every table name here, it
			// carries a {Company} placeholder instead of the company argument, which this method
			// passes only to AddDimensionTables.
			tables.Add(new TableMetadata("{Company}$Sales Cr_Memo Header")
			{
				Alias = "CreditMemos"
			});

			// Each join array pairs a column of the joined table with a column of CreditMemos.
			// Here Salesperson_Purchaser.Code is matched to the header's Salesperson Code, and
			// GetFields lists that header column among the CreditMemos fields.
			tables.Add(new TableMetadata("{Company}$Salesperson_Purchaser", "CreditMemos", JoinMethod.Join, new string[] { "Code", "Salesperson Code" })
			{
				Alias = "Salesperson"
			});

			// Joins Currency on its Code, using the header's Currency Code. GetFields reads this
			// table's Description unconditionally and its Symbol only when that column exists.
			tables.Add(new TableMetadata("{Company}$Currency", "CreditMemos", JoinMethod.Join, new string[] { "Code", "Currency Code" })
			{
				Alias = "Currency"
			});

			// Campaign is keyed by No_ instead of Code, so the first join column is No_, matched
			// to the header's Campaign No_.
			tables.Add(new TableMetadata("{Company}$Campaign", "CreditMemos", JoinMethod.Join, new string[] { "No_", "Campaign No_" })
			{
				Alias = "Campaign"
			});

			// Joins Payment Terms on Code through Payment Terms Code. GetFields exposes its
			// Description and credit memo discount flag, and its Discount _ only when that column
			// is present.
			tables.Add(new TableMetadata("{Company}$Payment Terms", "CreditMemos", JoinMethod.Join, new string[] { "Code", "Payment Terms Code" })
			{
				Alias = "PaymentTerms"
			});

			// Joins Location on Code through the header's Location Code. GetFields exposes the
			// location's name, contact, phone and email under the Location alias.
			tables.Add(new TableMetadata("{Company}$Location", "CreditMemos", JoinMethod.Join, new string[] { "Code", "Location Code" })
			{
				Alias = "Location"
			});

			// Transaction Type
			tables.Add(new TableMetadata("{Company}$Transaction Type", "CreditMemos", JoinMethod.Join, new string[] { "Code", "Transaction Type" })
			{
				// The header column used for this join is Transaction Type, not a column ending in
				// Code, because that is the header field name GetFields lists for it.
				Alias = "TransactionType"
			});

			// Shipment Method
			tables.Add(new TableMetadata("{Company}$Shipment Method", "CreditMemos", JoinMethod.Join, new string[] { "Code", "Shipment Method Code" })
			{
				// Only Description from this joined table appears in GetFields, under the
				// ShipmentMethod alias.
				Alias = "ShipmentMethod"
			});

			// Payment Method
			tables.Add(new TableMetadata("{Company}$Payment Method", "CreditMemos", JoinMethod.Join, new string[] { "Code", "Payment Method Code" })
			{
				// Joins through the header's Payment Method Code. GetFields adds that header
				// column only when it exists, while the join itself is always declared.
				Alias = "PaymentMethod"
			});

			// Transport Method
			tables.Add(new TableMetadata("{Company}$Transport Method", "CreditMemos", JoinMethod.Join, new string[] { "Code", "Transport Method" })
			{
				// As with TransactionType, the header column is Transport Method without a Code
				// suffix, matching the field name in GetFields.
				Alias = "TransportMethod"
			});

			// Responsibility Center
			tables.Add(new TableMetadata("{Company}$Responsibility Center", "CreditMemos", JoinMethod.Join, new string[] { "Code", "Responsibility Center" })
			{
				// The last lookup join matches Responsibility Center on Code to the header's
				// Responsibility Center. GetFields exposes its name, contact, phone and email
				// fields.
				Alias = "ResponsibilityCenter"
			});

			// Appends dimension tables joined to the CreditMemos alias. It also receives the
			// company, the service and credential settings and the unprefixed header table name,
			// so the helper can work with the real database for this company.
			BaseEntity.AddDimensionTables(tables, "CreditMemos", company, service, credentials, "Sales Cr_Memo Header");

			// The caller receives the list with the root table first, then the eleven lookup joins
			// in the order added, then any dimension tables.
			return tables;
		}

		/// <summary>
		/// Assembles the field catalogue in three stages. First comes a fixed list that every
		/// schema is expected to have. Next the dimension fields are added by the base helper. Last
		/// come the fields added conditionally, which depend on columns found in the live tables or
		/// on the NAV version number. The returned list keeps that order.
		/// </summary>
		public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
		{
			// These three values from the request feed every database lookup below: the version
			// probe, the four column-set reads and AddDimensionFields.
			string company = request.Company;
			Dictionary<string, string> service = request.Service;
			Dictionary<string, string> credentials = request.Credentials;
			// The version is read once and compared against two thresholds near the end of the
			// method, where higher values unlock more header fields.
			int navVersion = DatabaseHelper.GetNavVersion(service, credentials);

			// Get available columns from the table
			HashSet<string> availableColumns = BaseEntity.GetColumnSet(company, "Sales Cr_Memo Header", service, credentials);
			// The column sets are read once here and reused by every conditional check. Each set
			// belongs to one table name, so a field can only be gated by the set of the table its
			// alias points at. For example, Symbol is checked in currencyColumns, not in the
			// header set.
			HashSet<string> currencyColumns = BaseEntity.GetColumnSet(company, "Currency", service, credentials);
			// Only the Commission _ check uses this set, to decide whether the Salesperson alias
			// gets a commission field.
			HashSet<string> salespersonColumns = BaseEntity.GetColumnSet(company, "Salesperson_Purchaser", service, credentials);
			// Only the Discount _ check for the PaymentTerms alias reads this set.
			HashSet<string> paymentTermsColumns = BaseEntity.GetColumnSet(company, "Payment Terms", service, credentials);

			// In the fixed part, each entry's first argument is a table alias from GetTables,
			// followed by the column, the display label, the type and a flag. List-typed fields
			// carry explicit numeric items, such as the two balance account types 0 and 1. The
			// calculated fields use an empty alias and supply SQL Server subqueries that correlate
			// on [CreditMemos].[No_] against the line table, written with a <<COMPANY_NAME>>
			// placeholder. Their COALESCE returns 0 instead of NULL for a memo without lines. For
			// example, lines with Amount 10 and 15 give Line Amount 25, while a memo with no lines
			// gives 0 and a Line Count of 0. Related record ID prefixes a fixed literal to the
			// memo number, so No_ CM-1001 gives '114, CM-1001'.
			List<FieldMetadata> fieldMetadata = new List<FieldMetadata>
			{
				// Primary fields
				new FieldMetadata("CreditMemos", "No_", "Credit memo number", FieldType.Text, true),
				new FieldMetadata("CreditMemos", "Sell-to Customer No_", "Sell to customer number", FieldType.Text, true),
				new FieldMetadata("CreditMemos", "Bill-to Customer No_", "Bill to customer number", FieldType.Text, false),
				new FieldMetadata("CreditMemos", "Bill-to Name", "Bill to name", FieldType.Text, false),
				new FieldMetadata("CreditMemos", "Bill-to Name 2", "Bill to name 2", FieldType.Text, false),
				new FieldMetadata("CreditMemos", "Bill-to Address", "Bill to address line 1", FieldType.Text, false),
				new FieldMetadata("CreditMemos", "Bill-to Address 2", "Bill to address line 2", FieldType.Text, false),
				new FieldMetadata("CreditMemos", "Bill-to City", "Bill to city", FieldType.Text, false),
				new FieldMetadata("CreditMemos", "Bill-to Contact", "Bill to contact", FieldType.Text, false),
				new FieldMetadata("CreditMemos", "Your Reference", "Your reference", FieldType.Text, false),
				new FieldMetadata("CreditMemos", "Ship-to Code", "Ship to code", FieldType.Text, false),
				new FieldMetadata("CreditMemos", "Ship-to Name", "Ship to name", FieldType.Text, false),
				new FieldMetadata("CreditMemos", "Ship-to Name 2", "Ship to name 2", FieldType.Text, false),
				new FieldMetadata("CreditMemos", "Ship-to Address", "Ship to address line 1", FieldType.Text, false),
				new FieldMetadata("CreditMemos", "Ship-to Address 2", "Ship to address line 2", FieldType.Text, false),
				new FieldMetadata("CreditMemos", "Ship-to City", "Ship to city", FieldType.Text, false),
				new FieldMetadata("CreditMemos", "Ship-to Contact", "Ship to contact", FieldType.Text, false),
				new FieldMetadata("CreditMemos", "Posting Date", "Posting date", FieldType.Date, true),
				new FieldMetadata("CreditMemos", "Shipment Date", "Shipment date", FieldType.Date, false),
				new FieldMetadata("CreditMemos", "Posting Description", "Posting description", FieldType.Text, false),
				new FieldMetadata("CreditMemos", "Payment Terms Code", "Payment terms code", FieldType.Text, false),
				new FieldMetadata("CreditMemos", "Due Date", "Due date", FieldType.Date, false),
				new FieldMetadata("CreditMemos", "Pmt_ Discount Date", "Payment discount date", FieldType.Date, false),
				new FieldMetadata("CreditMemos", "Shipment Method Code", "Shipment method code", FieldType.Text, false),
				new FieldMetadata("CreditMemos", "Location Code", "Location", FieldType.Text, false),
				new FieldMetadata("CreditMemos", "Shortcut Dimension 1 Code", "Shortcut dimension code 1", FieldType.Text, false),
				new FieldMetadata("CreditMemos", "Shortcut Dimension 2 Code", "Shortcut dimension code 2", FieldType.Text, false),
				new FieldMetadata("CreditMemos", "Customer Posting Group", "Customer posting group", FieldType.Text, false),
				new FieldMetadata("CreditMemos", "Currency Code", "Currency code", FieldType.Text, false),
				new FieldMetadata("CreditMemos", "Currency Factor", "Exchange rate", FieldType.Decimal, false),
				new FieldMetadata("CreditMemos", "Customer Price Group", "Customer price group", FieldType.Text, false),
				new FieldMetadata("CreditMemos", "Prices Including VAT", "Prices include tax", FieldType.Boolean, false),
				new FieldMetadata("CreditMemos", "Invoice Disc_ Code", "Invoice discount code", FieldType.Text, false),
				new FieldMetadata("CreditMemos", "Customer Disc_ Group", "Customer discount group", FieldType.Text, false),
				new FieldMetadata("CreditMemos", "Language Code", "Language code", FieldType.Text, false),
				new FieldMetadata("CreditMemos", "Salesperson Code", "Salesperson code", FieldType.Text, false),
				new FieldMetadata("CreditMemos", "No_ Printed", "Number of times printed", FieldType.Integer, false) { SummaryMethod = Enum.GetName(SummaryMethod.Count) },
				new FieldMetadata("CreditMemos", "On Hold", "On hold", FieldType.Boolean, false),
				new FieldMetadata("CreditMemos", "Applies-to Doc_ Type", "Applies to document type", FieldType.List, false) { ListItems = new List<FieldListItemMetadata> { new FieldListItemMetadata(1, "Payment"), new FieldListItemMetadata(2, "Invoice"), new FieldListItemMetadata(3, "Credit memo"), new FieldListItemMetadata(4, "Finance charge memo"), new FieldListItemMetadata(5, "Reminder"), new FieldListItemMetadata(6, "Refund") } },
				new FieldMetadata("CreditMemos", "Applies-to Doc_ No_", "Applies to document number", FieldType.Text, false),
				new FieldMetadata("CreditMemos", "Bal_ Account No_", "Balance account number", FieldType.Text, false),
				new FieldMetadata("CreditMemos", "VAT Registration No_", "Tax registration number", FieldType.Text, false),
				new FieldMetadata("CreditMemos", "Reason Code", "Reason code", FieldType.Text, false),
				new FieldMetadata("CreditMemos", "Gen_ Bus_ Posting Group", "General business posting group", FieldType.Text, false),
				new FieldMetadata("CreditMemos", "EU 3-Party Trade", "EU 3-party trade", FieldType.Boolean, false),
				new FieldMetadata("CreditMemos", "Transaction Type", "Transaction type", FieldType.Text, false),
				new FieldMetadata("CreditMemos", "Transport Method", "Transport method", FieldType.Text, false),
				new FieldMetadata("CreditMemos", "Sell-to Customer Name", "Sell to customer name", FieldType.Text, true),
				new FieldMetadata("CreditMemos", "Sell-to Customer Name 2", "Sell to customer name 2", FieldType.Text, false),
				new FieldMetadata("CreditMemos", "Sell-to Address", "Sell to address line 1", FieldType.Text, false),
				new FieldMetadata("CreditMemos", "Sell-to Address 2", "Sell to address line 2", FieldType.Text, false),
				new FieldMetadata("CreditMemos", "Sell-to City", "Sell to city", FieldType.Text, false),
				new FieldMetadata("CreditMemos", "Sell-to Contact", "Sell to contact", FieldType.Text, false),
				new FieldMetadata("CreditMemos", "Bill-to Post Code", "Bill to postal code", FieldType.Text, false),
				new FieldMetadata("CreditMemos", "Bill-to County", "Bill to state", FieldType.Text, false),
				new FieldMetadata("CreditMemos", "Sell-to Post Code", "Sell to postal code", FieldType.Text, false),
				new FieldMetadata("CreditMemos", "Sell-to County", "Sell to state", FieldType.Text, false),
				new FieldMetadata("CreditMemos", "Ship-to Post Code", "Ship to postal code", FieldType.Text, false),
				new FieldMetadata("CreditMemos", "Ship-to County", "Ship to state", FieldType.Text, false),
				new FieldMetadata("CreditMemos", "Bal_ Account Type", "Balance account type", FieldType.List, false) { ListItems = new List<FieldListItemMetadata> { new FieldListItemMetadata(0, "G/L account"), new FieldListItemMetadata(1, "Bank account") } },
				new FieldMetadata("CreditMemos", "Exit Point", "Exit point", FieldType.Text, false),
				new FieldMetadata("CreditMemos", "Correction", "Correction", FieldType.Boolean, false),
				new FieldMetadata("CreditMemos", "Document Date", "Document date", FieldType.Date, false),
				new FieldMetadata("CreditMemos", "External Document No_", "External document number", FieldType.Text, true),
				new FieldMetadata("CreditMemos", "Area", "Area", FieldType.Text, false),
				new FieldMetadata("CreditMemos", "Transaction Specification", "Transaction specification", FieldType.Text, false),
				new FieldMetadata("CreditMemos", "Pre-Assigned No_", "Pre-assigned number", FieldType.Text, false),
				new FieldMetadata("CreditMemos", "User ID", "User ID", FieldType.Text, false),
				new FieldMetadata("CreditMemos", "Source Code", "Source code", FieldType.Text, false),
				new FieldMetadata("CreditMemos", "Tax Area Code", "Tax area code", FieldType.Text, false),
				new FieldMetadata("CreditMemos", "Tax Liable", "Tax liable", FieldType.Boolean, false),
				new FieldMetadata("CreditMemos", "VAT Bus_ Posting Group", "Tax business posting group", FieldType.Text, false),
				new FieldMetadata("CreditMemos", "Responsibility Center", "Responsibility center", FieldType.Text, false),
				new FieldMetadata("CreditMemos", "Return Order No_", "Return order number", FieldType.Text, false),
				new FieldMetadata("CreditMemos", "Allow Line Disc_", "Allow line discounts", FieldType.Boolean, false),
				new FieldMetadata("CreditMemos", "Get Return Receipt Used", "Get return receipt used", FieldType.Text, false),
				new FieldMetadata("CreditMemos", "Ship-to UPS Zone", "Ship to UPS zone", FieldType.Text, false),
				new FieldMetadata("CreditMemos", "Tax Exemption No_", "Tax exemption number", FieldType.Text, false),
				
				// Related Data Table Fields
				new FieldMetadata("Salesperson", "Name", "Salesperson name", FieldType.Text, false),
				new FieldMetadata("Salesperson", "E-Mail", "Salesperson email", FieldType.Text, false),
				new FieldMetadata("Salesperson", "Phone No_", "Salesperson phone", FieldType.Text, false),

				new FieldMetadata("Currency", "Description", "Currency description", FieldType.Text, false),

				new FieldMetadata("Campaign", "Description", "Campaign description", FieldType.Text, false),
				new FieldMetadata("Campaign", "Starting Date", "Campaign starting date", FieldType.Date, false),
				new FieldMetadata("Campaign", "Ending Date", "Campaign ending date", FieldType.Date, false),
				new FieldMetadata("Campaign", "Status Code", "Campaign status code", FieldType.Text, false),

				new FieldMetadata("PaymentTerms", "Description", "Payment terms description", FieldType.Text, false),
				new FieldMetadata("PaymentTerms", "Calc_ Pmt_ Disc_ on Cr_ Memos", "Calculate payment discount on credit memos", FieldType.Boolean, false),
				new FieldMetadata("Location", "Name", "Location name", FieldType.Text, false),
				new FieldMetadata("Location", "Name 2", "Location name 2", FieldType.Text, false),
				new FieldMetadata("Location", "Contact", "Location contact", FieldType.Text, false),
				new FieldMetadata("Location", "Phone No_", "Location phone", FieldType.Text, false),
				new FieldMetadata("Location", "E-Mail", "Location email", FieldType.Text, false),
				new FieldMetadata("TransactionType", "Description", "Transaction type description", FieldType.Text, false),
				new FieldMetadata("ShipmentMethod", "Description", "Shipment method description", FieldType.Text, false),
				new FieldMetadata("PaymentMethod", "Description", "Payment method description", FieldType.Text, false),
				new FieldMetadata("TransportMethod", "Description", "Transport method description", FieldType.Text, false),
				new FieldMetadata("ResponsibilityCenter", "Name", "Responsibility center name", FieldType.Text, false),
				new FieldMetadata("ResponsibilityCenter", "Name 2", "Responsibility center name 2", FieldType.Text, false),
				new FieldMetadata("ResponsibilityCenter", "Contact", "Responsibility center contact", FieldType.Text, false),
				new FieldMetadata("ResponsibilityCenter", "Phone No_", "Responsibility center phone", FieldType.Text, false),
				new FieldMetadata("ResponsibilityCenter", "E-Mail", "Responsibility center email", FieldType.Text, false),

				// Calculated fields
				new FieldMetadata("", "Line Count", FieldType.Integer, false) { Script = "(SELECT COUNT(*) FROM [<<COMPANY_NAME>>$Sales Cr_Memo Line] scml WHERE scml.[Document No_] = [CreditMemos].[No_])", ScriptLanguage = Enum.GetName(ScriptLanguage.SqlSrv), SummaryMethod = Enum.GetName(SummaryMethod.Count) },
				new FieldMetadata("", "Line Amount", FieldType.Currency, true) { Script = "(SELECT COALESCE(SUM(scml.[Amount]), 0) FROM [<<COMPANY_NAME>>$Sales Cr_Memo Line] scml WHERE scml.[Document No_] = [CreditMemos].[No_])", ScriptLanguage = Enum.GetName(ScriptLanguage.SqlSrv) },
				new FieldMetadata("", "Line Amount Including VAT", FieldType.Currency, true) { Script = "(SELECT COALESCE(SUM(scml.[Amount Including VAT]), 0) FROM [<<COMPANY_NAME>>$Sales Cr_Memo Line] scml WHERE scml.[Document No_] = [CreditMemos].[No_])", ScriptLanguage = Enum.GetName(ScriptLanguage.SqlSrv) },
				new FieldMetadata("", "Line Quantity", FieldType.Decimal, false) { Script = "(SELECT COALESCE(SUM(scml.[Quantity]), 0) FROM [<<COMPANY_NAME>>$Sales Cr_Memo Line] scml WHERE scml.[Document No_] = [CreditMemos].[No_])", ScriptLanguage = Enum.GetName(ScriptLanguage.SqlSrv) },
				new FieldMetadata("", "Line Discount Amount", FieldType.Currency, false) { Script = "(SELECT COALESCE(SUM(scml.[Line Discount Amount]), 0) FROM [<<COMPANY_NAME>>$Sales Cr_Memo Line] scml WHERE scml.[Document No_] = [CreditMemos].[No_])", ScriptLanguage = Enum.GetName(ScriptLanguage.SqlSrv) },
				new FieldMetadata("", "Line Gross Weight", FieldType.Decimal, false) { Script = "(SELECT COALESCE(SUM(scml.[Gross Weight]), 0) FROM [<<COMPANY_NAME>>$Sales Cr_Memo Line] scml WHERE scml.[Document No_] = [CreditMemos].[No_])", ScriptLanguage = Enum.GetName(ScriptLanguage.SqlSrv) },
				new FieldMetadata("", "Line Net Weight", FieldType.Decimal, false) { Script = "(SELECT COALESCE(SUM(scml.[Net Weight]), 0) FROM [<<COMPANY_NAME>>$Sales Cr_Memo Line] scml WHERE scml.[Document No_] = [CreditMemos].[No_])", ScriptLanguage = Enum.GetName(ScriptLanguage.SqlSrv) },
				new FieldMetadata("", "Line VAT Base Amount", FieldType.Currency, false) { Script = "(SELECT COALESCE(SUM(scml.[VAT Base Amount]), 0) FROM [<<COMPANY_NAME>>$Sales Cr_Memo Line] scml WHERE scml.[Document No_] = [CreditMemos].[No_])", ScriptLanguage = Enum.GetName(ScriptLanguage.SqlSrv) },
				new FieldMetadata("", "Line VAT Difference", FieldType.Currency, false) { Script = "(SELECT COALESCE(SUM(scml.[VAT Difference]), 0) FROM [<<COMPANY_NAME>>$Sales Cr_Memo Line] scml WHERE scml.[Document No_] = [CreditMemos].[No_])", ScriptLanguage = Enum.GetName(ScriptLanguage.SqlSrv) },
				new FieldMetadata("", "Line Quantity Base", FieldType.Decimal, false) { Script = "(SELECT COALESCE(SUM(scml.[Quantity (Base)]), 0) FROM [<<COMPANY_NAME>>$Sales Cr_Memo Line] scml WHERE scml.[Document No_] = [CreditMemos].[No_])", ScriptLanguage = Enum.GetName(ScriptLanguage.SqlSrv) },

				new FieldMetadata("", "Related record ID", FieldType.Text, false) { Script = "'114, ' + CAST([CreditMemos].[No_] AS VARCHAR)", ScriptLanguage = Enum.GetName(ScriptLanguage.SqlSrv) }
			};

			// The helper receives the header's column set, so dimension fields are added after the
			// fixed list and before the optional fields below.
			BaseEntity.AddDimensionFields(fieldMetadata, company, service, credentials, availableColumns);

			// Conditionally add fields based on what columns exist
			if (availableColumns.Contains("VAT Country_Region Code")) { fieldMetadata.Add(new FieldMetadata("CreditMemos", "VAT Country_Region Code", "Tax country/region code", FieldType.Text, false)); }
			// Each check below adds one field only when its column is in the header table's column
			// set, so the list fits the connected schema. If the set lacks a column, the field is
			// left out and no error is raised.
			if (availableColumns.Contains("Bill-to Country_Region Code")) { fieldMetadata.Add(new FieldMetadata("CreditMemos", "Bill-to Country_Region Code", "Bill to country/region code", FieldType.Text, false)); }
			if (availableColumns.Contains("Sell-to Country_Region Code")) { fieldMetadata.Add(new FieldMetadata("CreditMemos", "Sell-to Country_Region Code", "Sell to country/region code", FieldType.Text, false)); }
			if (availableColumns.Contains("Ship-to Country_Region Code")) { fieldMetadata.Add(new FieldMetadata("CreditMemos", "Ship-to Country_Region Code", "Ship to country/region code", FieldType.Text, false)); }
			// Percentage columns such as this one are given FieldType.Percent, while their display
			// label keeps the % sign.
			if (availableColumns.Contains("VAT Base Discount _")) { fieldMetadata.Add(new FieldMetadata("CreditMemos", "VAT Base Discount _", "Tax base discount %", FieldType.Percent, false)); }
			if (availableColumns.Contains("Prepayment Credit Memo")) { fieldMetadata.Add(new FieldMetadata("CreditMemos", "Prepayment Credit Memo", "Prepayment credit memo", FieldType.Text, false)); }
			if (availableColumns.Contains("Prepayment Order No_")) { fieldMetadata.Add(new FieldMetadata("CreditMemos", "Prepayment Order No_", "Prepayment order number", FieldType.Text, false)); }
			// Integer-valued optional fields, like this ledger entry number, also set
			// SummaryMethod to the Count name stored as a string through Enum.GetName, the same as
			// No_ Printed in the fixed list.
			if (availableColumns.Contains("Cust_ Ledger Entry No_")) { fieldMetadata.Add(new FieldMetadata("CreditMemos", "Cust_ Ledger Entry No_", "Customer ledger entry number", FieldType.Integer, false) { SummaryMethod = Enum.GetName(SummaryMethod.Count) }); }
			// The Campaign join in GetTables uses this header column, while the field itself is
			// listed only when the column exists.
			if (availableColumns.Contains("Campaign No_")) { fieldMetadata.Add(new FieldMetadata("CreditMemos", "Campaign No_", "Campaign number", FieldType.Text, false)); }
			if (availableColumns.Contains("Sell-to Contact No_")) { fieldMetadata.Add(new FieldMetadata("CreditMemos", "Sell-to Contact No_", "Sell to contact number", FieldType.Text, false)); }
			if (availableColumns.Contains("Bill-to Contact No_")) { fieldMetadata.Add(new FieldMetadata("CreditMemos", "Bill-to Contact No_", "Bill to contact number", FieldType.Text, false)); }
			// This column and the electronic document columns down to the first request timestamp
			// are each checked on their own, so a schema may expose any subset of them.
			if (availableColumns.Contains("STE Transaction ID")) { fieldMetadata.Add(new FieldMetadata("CreditMemos", "STE Transaction ID", "STE transaction ID", FieldType.Text, false)); }
			if (availableColumns.Contains("Electronic Document Sent")) { fieldMetadata.Add(new FieldMetadata("CreditMemos", "Electronic Document Sent", "Electronic document sent", FieldType.Boolean, false)); }
			if (availableColumns.Contains("No_ of E-Documents Sent")) { fieldMetadata.Add(new FieldMetadata("CreditMemos", "No_ of E-Documents Sent", "Number of e-documents sent", FieldType.Integer, false) { SummaryMethod = Enum.GetName(SummaryMethod.Count) }); }
			if (availableColumns.Contains("Original String")) { fieldMetadata.Add(new FieldMetadata("CreditMemos", "Original String", "Original string", FieldType.Text, false)); }
			if (availableColumns.Contains("Digital Stamp SAT")) { fieldMetadata.Add(new FieldMetadata("CreditMemos", "Digital Stamp SAT", "Digital stamp SAT", FieldType.Text, false)); }
			if (availableColumns.Contains("Certificate Serial No_")) { fieldMetadata.Add(new FieldMetadata("CreditMemos", "Certificate Serial No_", "Certificate serial number", FieldType.Text, false)); }
			if (availableColumns.Contains("Signed Document XML")) { fieldMetadata.Add(new FieldMetadata("CreditMemos", "Signed Document XML", "Signed document XML", FieldType.Text, false)); }
			if (availableColumns.Contains("Digital Stamp PAC")) { fieldMetadata.Add(new FieldMetadata("CreditMemos", "Digital Stamp PAC", "Digital stamp PAC", FieldType.Text, false)); }
			// This field is typed as List but, unlike the fixed list fields, it is given no
			// ListItems.
			if (availableColumns.Contains("Electronic Document Status")) { fieldMetadata.Add(new FieldMetadata("CreditMemos", "Electronic Document Status", "Electronic document status", FieldType.List, false)); }
			// The date/time stamp columns in this group are exposed as Text, not Date.
			if (availableColumns.Contains("Date_Time Stamped")) { fieldMetadata.Add(new FieldMetadata("CreditMemos", "Date_Time Stamped", "Date/time stamped", FieldType.Text, false)); }
			if (availableColumns.Contains("Date_Time Sent")) { fieldMetadata.Add(new FieldMetadata("CreditMemos", "Date_Time Sent", "Date/time sent", FieldType.Text, false)); }
			if (availableColumns.Contains("Date_Time Canceled")) { fieldMetadata.Add(new FieldMetadata("CreditMemos", "Date_Time Canceled", "Date/time canceled", FieldType.Text, false)); }
			if (availableColumns.Contains("Error Code")) { fieldMetadata.Add(new FieldMetadata("CreditMemos", "Error Code", "Error code", FieldType.Text, false)); }
			if (availableColumns.Contains("Error Description")) { fieldMetadata.Add(new FieldMetadata("CreditMemos", "Error Description", "Error description", FieldType.Text, false)); }
			if (availableColumns.Contains("PAC Web Service Name")) { fieldMetadata.Add(new FieldMetadata("CreditMemos", "PAC Web Service Name", "PAC web service name", FieldType.Text, false)); }
			if (availableColumns.Contains("Fiscal Invoice Number PAC")) { fieldMetadata.Add(new FieldMetadata("CreditMemos", "Fiscal Invoice Number PAC", "Fiscal invoice number PAC", FieldType.Text, false)); }
			if (availableColumns.Contains("Date_Time First Req_ Sent")) { fieldMetadata.Add(new FieldMetadata("CreditMemos", "Date_Time First Req_ Sent", "Date/time first request sent", FieldType.Text, false)); }
			// This check uses the Salesperson table's columns, not the header's, because the field
			// belongs to the Salesperson alias.
			if (salespersonColumns.Contains("Commission _")) { fieldMetadata.Add(new FieldMetadata("Salesperson", "Commission _", "Commission %", FieldType.Percent, false) { SummaryMethod = Enum.GetName(SummaryMethod.Count) }); }
			// This check is gated by the Payment Terms table's own column set and adds the field
			// under the PaymentTerms alias.
			if (paymentTermsColumns.Contains("Discount _")) { fieldMetadata.Add(new FieldMetadata("PaymentTerms", "Discount _", "Payment terms discount %", FieldType.Percent, false) { SummaryMethod = Enum.GetName(SummaryMethod.Count) }); }
			// This is the header's own payment discount percentage, separate from the PaymentTerms
			// Discount _ field above, and it is checked in the header set.
			if (availableColumns.Contains("Payment Discount _")) { fieldMetadata.Add(new FieldMetadata("CreditMemos", "Payment Discount _", "Payment discount %", FieldType.Percent, false) { SummaryMethod = Enum.GetName(SummaryMethod.Count) }); }
			// The PaymentMethod join in GetTables always refers to this column, while the field
			// itself depends on the header set.
			if (availableColumns.Contains("Payment Method Code")) { fieldMetadata.Add(new FieldMetadata("CreditMemos", "Payment Method Code", "Payment method code", FieldType.Text, false)); }
			// When present, the dimension set number is exposed as an Integer that summarises by
			// Count.
			if (availableColumns.Contains("Dimension Set ID")) { fieldMetadata.Add(new FieldMetadata("CreditMemos", "Dimension Set ID", "Dimension set ID", FieldType.Integer, false) { SummaryMethod = Enum.GetName(SummaryMethod.Count) }); }
			// Symbol comes from the Currency table's set and is added under the Currency alias.
			if (currencyColumns.Contains("Symbol")) { fieldMetadata.Add(new FieldMetadata("Currency", "Symbol", "Currency symbol", FieldType.Text, false)); }

			// These fields depend only on the version number, with no column check. For example, a
			// navVersion of 90000 passes this test but not the later one.
			if (navVersion >= 80190)
			{
				// These three document exchange fields are added together, and the entries keep
				// this order.
				fieldMetadata.Add(new FieldMetadata("CreditMemos", "Document Exchange Identifier", "Document exchange identifier", FieldType.Text, false));
				fieldMetadata.Add(new FieldMetadata("CreditMemos", "Document Exchange Status", "Document exchange status", FieldType.Text, false));
				fieldMetadata.Add(new FieldMetadata("CreditMemos", "Doc_ Exch_ Original Identifier", "Document exchange original identifier", FieldType.Text, false));
			}

			// A version at or above this second threshold also passed the first one, so both
			// blocks apply and these two fields come last.
			if (navVersion >= 91481)
			{
				// Adds the opportunity number as Text under the CreditMemos alias.
				fieldMetadata.Add(new FieldMetadata("CreditMemos", "Opportunity No_", "Opportunity number", FieldType.Text, false));
				// This is the only field typed FieldType.ID, and it appears only on versions that
				// pass this threshold.
				fieldMetadata.Add(new FieldMetadata("CreditMemos", "Id", "ID", FieldType.ID, false));
			}

			// The list is complete here and is returned as an already completed task.
			return Task.FromResult(fieldMetadata);
		}
	}
}
