/*
 * Describes a general ledger entry source as metadata: a ledger table plus one joined table per
 * dimension returned by the inherited GetDimensions, and the ledger's columns followed by a code
 * field and a name field for each dimension. GetTables and GetFields each call GetDimensions
 * separately. Each dimension key serves as both the alias of its joined table and the table named
 * by its two fields. The two methods therefore stay in step only if GetDimensions returns the same
 * keys for the same company, service and credentials.
 */
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Response;
using System.Collections.Generic;

namespace lanleRa.DynamicsNAV.Shared.Entities
{
	/// <summary>
	/// Unlike a fixed list, the table and field lists here depend on what GetDimensions returns at
	/// call time.
	/// </summary>
	public class GeneralLedgerEntry: BaseEntity
	{
		/// <summary>
		/// Builds the ledger table first and then adds one left join per dimension; with no
		/// dimensions, the result holds only the ledger table.
		/// </summary>
		public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
		{
			var tables = new List<TableMetadata>()
			{
				new TableMetadata("{Company}$G_L Entry") 
				{ 
					// "Ledger" is the alias that every dimension join points back to and that
					// every fixed field in GetFields names.
					Alias = "Ledger"
				}
			};

			// GetDimensions comes from BaseEntity and receives the same three arguments; its
			// result is read as key/value pairs, and the key becomes the join alias below.
			var dimensions = GetDimensions(company, service, credentials);

			if (dimensions.Count > 0)
			{
				foreach (var collection in dimensions)
				{                    
					// Each dimension becomes a table whose definition is the text GetDimensionSql
					// returns for its key. The table is aliased by that key and left-joined to
					// Ledger on "Dimension Set ID" on both sides, so ledger entries with no row
					// for that dimension are kept.
					tables.Add(new TableMetadata(GetDimensionSql(collection.Key), collection.Key, "Ledger", JoinMethod.LeftJoin, new string[] { "Dimension Set ID", "Dimension Set ID" }));
				}
			}
			
			return tables;
		}

		/// <summary>
		/// Returns the fixed ledger columns first and the dimension fields after them, so dimension
		/// fields always come after GST_HST in the list.
		/// </summary>
		public override List<FieldMetadata> GetFields(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
		{
			// Entry No_ and Dimension Set ID are the only fixed fields with a summary method; it
			// is set through Enum.GetName, so SummaryMethod holds the string "Count" rather than
			// the enum value. ListItem fields map stored integers to labels, so a Document Type of
			// 2 shows as "Invoice" and a Bal_ Account Type of 0 as "G/L account".
			var fields = new List<FieldMetadata>()
			{
				new FieldMetadata("Ledger", "Entry No_", "Entry number", FieldType.Integer, false) { SummaryMethod = System.Enum.GetName(typeof(SummaryMethod), SummaryMethod.Count) },
				new FieldMetadata("Ledger", "G_L Account No_", "Account number", FieldType.String, false),
				new FieldMetadata("Ledger", "Posting Date", "Posting date", FieldType.Date, false),
				new FieldMetadata("Ledger", "Document Type", "Document type", FieldType.ListItem, false)
				{
					ListItems = new List<FieldListItemMetadata>()
						{
							new FieldListItemMetadata(1, "Payment"),
							new FieldListItemMetadata(2, "Invoice"),
							new FieldListItemMetadata(3, "Credit memo"),
							new FieldListItemMetadata(4, "Finance charge memo"),
							new FieldListItemMetadata(5, "Reminder"),
							new FieldListItemMetadata(6, "Refund")
						}
				},
				new FieldMetadata("Ledger", "Document No_", "Document number", FieldType.String, false),
				new FieldMetadata("Ledger", "Description", "Description", FieldType.String, false),
				new FieldMetadata("Ledger", "Bal_ Account No_", "Balance account number", FieldType.String, false),
				new FieldMetadata("Ledger", "Amount", "Amount", FieldType.Decimal, false),
				new FieldMetadata("Ledger", "Global Dimension 1 Code", "Global dimension code 1", FieldType.String, false),
				new FieldMetadata("Ledger", "Global Dimension 2 Code", "Global dimension code 2", FieldType.String, false),
				new FieldMetadata("Ledger", "User ID", "User ID", FieldType.String, false),
				new FieldMetadata("Ledger", "Source Code", "Source code", FieldType.String, false),
				new FieldMetadata("Ledger", "System-Created Entry", "System created entry", FieldType.Boolean, false),
				new FieldMetadata("Ledger", "Prior-Year Entry", "Prior year entry", FieldType.Boolean, false),
				new FieldMetadata("Ledger", "Job No_", "Job number", FieldType.String, false),
				new FieldMetadata("Ledger", "Quantity", "Quantity", FieldType.String, false),
				new FieldMetadata("Ledger", "VAT Amount", "Tax amount", FieldType.Decimal, false),
				new FieldMetadata("Ledger", "Business Unit Code", "Business unit code", FieldType.String, false),
				new FieldMetadata("Ledger", "Journal Batch Name", "Journal batch name", FieldType.String, false),
				new FieldMetadata("Ledger", "Reason Code", "Reason code", FieldType.String, false),
				new FieldMetadata("Ledger", "Gen_ Posting Type", "General posting type", FieldType.ListItem, false)
				{
					ListItems = new List<FieldListItemMetadata>()
						{
							new FieldListItemMetadata(1, "Purchase"),
							new FieldListItemMetadata(2, "Sale"),
							new FieldListItemMetadata(3, "Settlement")
						}
				},
				new FieldMetadata("Ledger", "Gen_ Bus_ Posting Group", "General business posting group", FieldType.String, false),
				new FieldMetadata("Ledger", "Gen_ Prod_ Posting Group", "General product posting group", FieldType.String, false),
				new FieldMetadata("Ledger", "Bal_ Account Type", "Balance account type", FieldType.ListItem, false)
				{
					ListItems = new List<FieldListItemMetadata>()
						{
							new FieldListItemMetadata(0, "G/L account"),
							new FieldListItemMetadata(1, "Customer"),
							new FieldListItemMetadata(2, "Vendor"),
							new FieldListItemMetadata(3, "Bank account"),
							new FieldListItemMetadata(4, "Fixed asset"),
							new FieldListItemMetadata(5, "IC partner"),
							new FieldListItemMetadata(6, "Employee")
						}
				},
				new FieldMetadata("Ledger", "Transaction No_", "Transaction number", FieldType.String, false),
				new FieldMetadata("Ledger", "Debit Amount", "Debit amount", FieldType.Decimal, false),
				new FieldMetadata("Ledger", "Credit Amount", "Credit amount", FieldType.Decimal, false),
				new FieldMetadata("Ledger", "Document Date", "Document date", FieldType.Date, false),
				new FieldMetadata("Ledger", "External Document No_", "External document number", FieldType.String, false),
				new FieldMetadata("Ledger", "Source Type", "Source type", FieldType.ListItem, false)
				{
					ListItems = new List<FieldListItemMetadata>()
						{
							new FieldListItemMetadata(1, "Customer"),
							new FieldListItemMetadata(2, "Vendor"),
							new FieldListItemMetadata(3, "Bank Account"),
							new FieldListItemMetadata(4, "Fixed Asset"),
							new FieldListItemMetadata(5, "IC Partner"),
							new FieldListItemMetadata(6, "Employee")
						}
				},
				new FieldMetadata("Ledger", "Source No_", "Source number", FieldType.String, false),
				new FieldMetadata("Ledger", "Tax Area Code", "Tax area code", FieldType.String, false),
				new FieldMetadata("Ledger", "Tax Liable", "Tax liable", FieldType.Boolean, false),
				new FieldMetadata("Ledger", "Tax Group Code", "Tax group code", FieldType.String, false),
				new FieldMetadata("Ledger", "Use Tax", "Use tax", FieldType.Boolean, false),
				new FieldMetadata("Ledger", "VAT Bus_ Posting Group", "Tax business posting group", FieldType.String, false),
				new FieldMetadata("Ledger", "VAT Prod_ Posting Group", "Tax product posting group", FieldType.String, false),
				new FieldMetadata("Ledger", "Additional-Currency Amount", "Additional currency amount", FieldType.Decimal, false),
				new FieldMetadata("Ledger", "Add_-Currency Debit Amount", "Additional currency debit amount", FieldType.String, false),
				new FieldMetadata("Ledger", "Add_-Currency Credit Amount", "Additional currency credit amount", FieldType.String, false),
				new FieldMetadata("Ledger", "Close Income Statement Dim_ ID", "Close income statement dimension ID", FieldType.String, false),
				new FieldMetadata("Ledger", "IC Partner Code", "IC partner code", FieldType.String, false),				
				new FieldMetadata("Ledger", "Reversed", "Reversed", FieldType.Boolean, false),
				new FieldMetadata("Ledger", "Reversed by Entry No_", "Reversed by entry number", FieldType.String, false),
				new FieldMetadata("Ledger", "Reversed Entry No_", "Reversed entry number", FieldType.String, false),
				new FieldMetadata("Ledger", "Dimension Set ID", "Dimension set ID", FieldType.Integer, false) { SummaryMethod = System.Enum.GetName(typeof(SummaryMethod), SummaryMethod.Count) },
				new FieldMetadata("Ledger", "Prod_ Order No_", "", FieldType.String, false),
				new FieldMetadata("Ledger", "FA Entry Type", "FA entry type", FieldType.ListItem, false)
				{
					ListItems = new List<FieldListItemMetadata>()
						{
							new FieldListItemMetadata(1, "Fixed asset"),
							new FieldListItemMetadata(2, "Maintenance")
						}
				},
				new FieldMetadata("Ledger", "FA Entry No_", "FA entry number", FieldType.String, false),
				new FieldMetadata("Ledger", "STE Transaction ID", "STE transaction ID", FieldType.String, false),
				new FieldMetadata("Ledger", "GST_HST", "", FieldType.String, false)
			};

			// GetDimensions runs again on every GetFields call instead of reusing the result from
			// GetTables. The keys it yields must match the aliases GetTables produced, or these
			// fields point at tables that were never joined.
			foreach  (var dimension in GetDimensions(company, service, credentials))
			{
				// The dimension's value forms the label and its key the table. A dimension whose
				// value is "Department" gives "Department code" here and "Department name" below,
				// both read from the table aliased by its key.
				fields.Add(new FieldMetadata(dimension.Key, "Code", dimension.Value + " code", FieldType.String, false));
				fields.Add(new FieldMetadata(dimension.Key, "Name", dimension.Value + " name", FieldType.String, false));
			}

			return fields;
		}
	}
}
