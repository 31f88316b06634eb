/*
 * Describes posted service credit memos to the connector as metadata: an entity record, the tables
 * to query and the fields those tables expose. GetTables builds a Header table with left-joined
 * salesperson, currency and responsibility-center tables, each under an alias, then passes the
 * list to AddDimensionTables. GetFields returns fields keyed by those same aliases, so both
 * methods must agree on alias names. It reads the header's column set once and uses it to add
 * optional header columns and to call AddDimensionFields. Line-level totals come from T-SQL
 * subquery scripts that refer back to the Header alias, not from joined tables.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNavSql.Shared.Entities;

/// <summary>
/// The identifier string here is the same one GetEntityMetadata puts into its EntityMetadata, so
/// changing one without the other leaves the attribute and the returned metadata naming different
/// entities.
/// </summary>
[Entity("service-posted-credit-memo", false, false)]
public class ServicePostedCreditMemo : BaseEntity
{
	/// <summary>
	/// Nothing is awaited; the metadata is built synchronously and wrapped in a completed task, and
	/// the request argument is not read.
	/// </summary>
	public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
	{
		// The display name and the two interface flags are fixed values, so every request gets the
		// same metadata whatever company or credentials it carries.
		return Task.FromResult<EntityMetadata>(new EntityMetadata("service-posted-credit-memo", "Service posted credit memos", isInIntercompanyBatchInterface: true, isInCoinsightIntercompanyInterface: false));
	}

	/// <summary>
	/// Returns the table graph for one company: Header first, then lookup tables that each join
	/// back to Header, then whatever AddDimensionTables appends. The aliases set here are the first
	/// argument of every FieldMetadata in GetFields and the [Header] name used inside its scripts.
	/// </summary>
	public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
	{
		// When the header table is not found for this company, the entity offers no tables at all
		// rather than a partial graph with joins to a missing base table.
		if (!CompanyTableExists(company, "Service Cr_Memo Header", service, credentials))
		{
			// An empty list, not null, is returned, so callers can iterate the result without a
			// null check.
			return new List<TableMetadata>();
		}

		// Order matters only in that Header is added before the tables that name it as their join
		// parent.
		List<TableMetadata> tables = new List<TableMetadata>();
		// The name is a plain string literal, not an interpolated one, so {Company} stays as
		// literal text in the table name. The fields and scripts depend on the alias Header, not
		// on this name.
		tables.Add(new TableMetadata("{Company}$Service Cr_Memo Header")
		{
			Alias = "Header"
		});
		// A left join on Code against Header's Salesperson Code column. Left means a memo whose
		// Salesperson Code is blank or has no matching row still appears, with the Salesperson
		// fields empty.
		tables.Add(new TableMetadata("{Company}$Salesperson_Purchaser", "Header", JoinMethod.Left, new string[2] { "Code", "Salesperson Code" })
		{
			Alias = "Salesperson"
		});
		// Joined the same way on Header's Currency Code, so memos with no currency code or an
		// unmatched one are kept.
		tables.Add(new TableMetadata("{Company}$Currency", "Header", JoinMethod.Left, new string[2] { "Code", "Currency Code" })
		{
			Alias = "Currency"
		});
		// The header column and the joined key share the name Responsibility Center here. The pair
		// still lists Code first and the Header column second, like the other joins.
		tables.Add(new TableMetadata("{Company}$Responsibility Center", "Header", JoinMethod.Left, new string[2] { "Code", "Responsibility Center" })
		{
			Alias = "ResponsibilityCenter"
		});
		// Receives the list built so far, the parent alias Header and the same header table name
		// checked above. It runs after the three lookup joins, so any tables it adds come last.
		AddDimensionTables(tables, "Header", company, service, credentials, "Service Cr_Memo Header");
		return tables;
	}

	/// <summary>
	/// Builds the full field list: a fixed set of header and lookup fields, line subquery fields,
	/// optional header columns found in the database, and then dimension fields. Each field's first
	/// argument must match an alias from GetTables. Script fields use an empty alias because their
	/// value comes from the script, not from a table column.
	/// </summary>
	public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
	{
		string company = request.Company;
		Dictionary<string, string> service = request.Service;
		Dictionary<string, string> credentials = request.Credentials;
		// The column set is read once and reused for every optional-column check below and for
		// AddDimensionFields. GetTables' existence check is not repeated in this method.
		HashSet<string> columns = GetColumnSet(company, "Service Cr_Memo Header", service, credentials);
		// Fields that carry SummaryMethod None are rates, percentages, counts and identifiers such
		// as Currency Factor, No_ Printed and Dimension Set ID, where adding values across rows
		// gives no useful total. Fields without it keep whatever default FieldMetadata assigns. In
		// List fields, each FieldListItemMetadata pairs a stored integer with a label. Applies-to
		// Doc_ Type and Warning Status start at 1, so a stored 0 matches no item in those lists.
		// The five script fields are correlated subqueries that match Service Cr_Memo Line rows on
		// Document No_ = [Header].[No_]. They depend on the Header alias and on the
		// <<COMPANY_NAME>> token, which differs from the {Company} token in table names. COALESCE
		// turns the NULL that SUM gives when there are no lines into 0, so for the quantity total,
		// lines of 2 and 3 give 5 and a memo with no lines gives 0. COUNT(*) already returns 0 in
		// that case.
		List<FieldMetadata> fields = new List<FieldMetadata>
		{
			new FieldMetadata("Header", "No_", "Credit memo number", FieldType.Text, isPrimaryKey: true),
			new FieldMetadata("Header", "Customer No_", "Customer number", FieldType.Text, isPrimaryKey: true),
			new FieldMetadata("Header", "Bill-to Customer No_", "Bill to customer number", FieldType.Text, isPrimaryKey: true),
			new FieldMetadata("Header", "Bill-to Name", "Bill to name", FieldType.Text, isPrimaryKey: true),
			new FieldMetadata("Header", "Bill-to Name 2", "Bill to name 2", FieldType.Text, isPrimaryKey: false),
			new FieldMetadata("Header", "Bill-to Address", "Bill to address line 1", FieldType.Text, isPrimaryKey: false),
			new FieldMetadata("Header", "Bill-to Address 2", "Bill to address line 2", FieldType.Text, isPrimaryKey: false),
			new FieldMetadata("Header", "Bill-to City", "Bill to city", FieldType.Text, isPrimaryKey: false),
			new FieldMetadata("Header", "Bill-to Contact", "Bill to contact", FieldType.Text, isPrimaryKey: false),
			new FieldMetadata("Header", "Your Reference", "Your reference", FieldType.Text, isPrimaryKey: false),
			new FieldMetadata("Header", "Ship-to Code", "Ship to code", FieldType.Text, isPrimaryKey: false),
			new FieldMetadata("Header", "Ship-to Name", "Ship to name", FieldType.Text, isPrimaryKey: false),
			new FieldMetadata("Header", "Ship-to Name 2", "Ship to name 2", FieldType.Text, isPrimaryKey: false),
			new FieldMetadata("Header", "Ship-to Address", "Ship to address line 1", FieldType.Text, isPrimaryKey: false),
			new FieldMetadata("Header", "Ship-to Address 2", "Ship to address line 2", FieldType.Text, isPrimaryKey: false),
			new FieldMetadata("Header", "Ship-to City", "Ship to city", FieldType.Text, isPrimaryKey: false),
			new FieldMetadata("Header", "Ship-to Contact", "Ship to contact", FieldType.Text, isPrimaryKey: false),
			new FieldMetadata("Header", "Posting Date", "Posting date", FieldType.Date, isPrimaryKey: true),
			new FieldMetadata("Header", "Posting Description", "Posting description", FieldType.Text, isPrimaryKey: false),
			new FieldMetadata("Header", "Payment Terms Code", "Payment terms code", FieldType.Text, isPrimaryKey: false),
			new FieldMetadata("Header", "Due Date", "Due date", FieldType.Date, isPrimaryKey: false),
			new FieldMetadata("Header", "Payment Discount _", "Payment discount %", FieldType.Decimal, isPrimaryKey: false)
			{
				SummaryMethod = SummaryMethod.None.ToString()
			},
			new FieldMetadata("Header", "Pmt_ Discount Date", "Payment discount date", FieldType.Date, isPrimaryKey: false),
			new FieldMetadata("Header", "Location Code", "Location code", FieldType.Text, isPrimaryKey: false),
			new FieldMetadata("Header", "Shortcut Dimension 1 Code", "Shortcut dimension code 1", FieldType.Text, isPrimaryKey: false),
			new FieldMetadata("Header", "Shortcut Dimension 2 Code", "Shortcut dimension code 2", FieldType.Text, isPrimaryKey: false),
			new FieldMetadata("Header", "Customer Posting Group", "Customer posting group", FieldType.Text, isPrimaryKey: false),
			new FieldMetadata("Header", "Currency Code", "Currency code", FieldType.Text, isPrimaryKey: false),
			new FieldMetadata("Header", "Currency Factor", "Exchange rate", FieldType.Number, isPrimaryKey: false)
			{
				SummaryMethod = SummaryMethod.None.ToString()
			},
			new FieldMetadata("Header", "Customer Price Group", "Customer price group", FieldType.Text, isPrimaryKey: false),
			new FieldMetadata("Header", "Prices Including VAT", "Prices include tax", FieldType.Boolean, isPrimaryKey: false),
			new FieldMetadata("Header", "Invoice Disc_ Code", "Invoice discount code", FieldType.Text, isPrimaryKey: false),
			new FieldMetadata("Header", "Customer Disc_ Group", "Customer discount group", FieldType.Text, isPrimaryKey: false),
			new FieldMetadata("Header", "Salesperson Code", "Salesperson code", FieldType.Text, isPrimaryKey: false),
			new FieldMetadata("Header", "No_ Printed", "Number of times printed", FieldType.Integer, isPrimaryKey: false)
			{
				SummaryMethod = SummaryMethod.None.ToString()
			},
			new FieldMetadata("Header", "Applies-to Doc_ Type", "Applies to document type", FieldType.List, isPrimaryKey: false)
			{
				ListItems = new List<FieldListItemMetadata>
				{
					new FieldListItemMetadata(1L, "Payment"),
					new FieldListItemMetadata(2L, "Invoice"),
					new FieldListItemMetadata(3L, "Credit memo"),
					new FieldListItemMetadata(4L, "Finance charge memo"),
					new FieldListItemMetadata(5L, "Reminder"),
					new FieldListItemMetadata(6L, "Refund")
				}
			},
			new FieldMetadata("Header", "Applies-to Doc_ No_", "Applies to document number", FieldType.Text, isPrimaryKey: false),
			new FieldMetadata("Header", "Bal_ Account No_", "Balance account number", FieldType.Text, isPrimaryKey: false),
			new FieldMetadata("Header", "VAT Registration No_", "Tax registration number", FieldType.Text, isPrimaryKey: false),
			new FieldMetadata("Header", "Reason Code", "Reason code", FieldType.Text, isPrimaryKey: false),
			new FieldMetadata("Header", "Gen_ Bus_ Posting Group", "General business posting group", FieldType.Text, isPrimaryKey: false),
			new FieldMetadata("Header", "EU 3-Party Trade", "EU 3-party trade", FieldType.Boolean, isPrimaryKey: false),
			new FieldMetadata("Header", "Transaction Type", "Transaction type", FieldType.Text, isPrimaryKey: false),
			new FieldMetadata("Header", "Transport Method", "Transport method", FieldType.Text, isPrimaryKey: false),
			new FieldMetadata("Header", "VAT Country_Region Code", "Tax country/region code", FieldType.Text, isPrimaryKey: false),
			new FieldMetadata("Header", "Name", "Name", FieldType.Text, isPrimaryKey: false),
			new FieldMetadata("Header", "Name 2", "Name 2", FieldType.Text, isPrimaryKey: false),
			new FieldMetadata("Header", "Address", "Address line 1", FieldType.Text, isPrimaryKey: false),
			new FieldMetadata("Header", "Address 2", "Address line 2", FieldType.Text, isPrimaryKey: false),
			new FieldMetadata("Header", "City", "City", FieldType.Text, isPrimaryKey: false),
			new FieldMetadata("Header", "Contact Name", "Contact name", FieldType.Text, isPrimaryKey: false),
			new FieldMetadata("Header", "Bill-to Post Code", "Bill to postal code", FieldType.Text, isPrimaryKey: false),
			new FieldMetadata("Header", "Bill-to County", "Bill to state", FieldType.Text, isPrimaryKey: false),
			new FieldMetadata("Header", "Bill-to Country_Region Code", "Bill to country/region code", FieldType.Text, isPrimaryKey: false),
			new FieldMetadata("Header", "Post Code", "Postal code", FieldType.Text, isPrimaryKey: false),
			new FieldMetadata("Header", "County", "State", FieldType.Text, isPrimaryKey: false),
			new FieldMetadata("Header", "Country_Region Code", "Country/region code", FieldType.Text, isPrimaryKey: false),
			new FieldMetadata("Header", "Ship-to Post Code", "Ship to postal code", FieldType.Text, isPrimaryKey: false),
			new FieldMetadata("Header", "Ship-to County", "Ship to state", FieldType.Text, isPrimaryKey: false),
			new FieldMetadata("Header", "Ship-to Country_Region Code", "Ship to country/region code", FieldType.Text, isPrimaryKey: false),
			new FieldMetadata("Header", "Bal_ Account Type", "Balance account type", FieldType.List, isPrimaryKey: false)
			{
				ListItems = new List<FieldListItemMetadata>
				{
					new FieldListItemMetadata(0L, "G/L account"),
					new FieldListItemMetadata(1L, "Bank account")
				}
			},
			new FieldMetadata("Header", "Exit Point", "Exit point", FieldType.Text, isPrimaryKey: false),
			new FieldMetadata("Header", "Correction", "Correction", FieldType.Boolean, isPrimaryKey: false),
			new FieldMetadata("Header", "Document Date", "Document date", FieldType.Date, isPrimaryKey: true),
			new FieldMetadata("Header", "Area", "Area", FieldType.Text, isPrimaryKey: false),
			new FieldMetadata("Header", "Transaction Specification", "Transaction specification", FieldType.Text, isPrimaryKey: false),
			new FieldMetadata("Header", "Payment Method Code", "Payment method code", FieldType.Text, isPrimaryKey: false),
			new FieldMetadata("Header", "Pre-Assigned No_", "Pre-assigned number", FieldType.Text, isPrimaryKey: false),
			new FieldMetadata("Header", "User ID", "User ID", FieldType.Text, isPrimaryKey: false),
			new FieldMetadata("Header", "Source Code", "Source code", FieldType.Text, isPrimaryKey: false),
			new FieldMetadata("Header", "Tax Area Code", "Tax area code", FieldType.Text, isPrimaryKey: false),
			new FieldMetadata("Header", "Tax Liable", "Tax liable", FieldType.Boolean, isPrimaryKey: false),
			new FieldMetadata("Header", "VAT Bus_ Posting Group", "Tax business posting group", FieldType.Text, isPrimaryKey: false),
			new FieldMetadata("Header", "VAT Base Discount _", "Tax base discount %", FieldType.Decimal, isPrimaryKey: false)
			{
				SummaryMethod = SummaryMethod.None.ToString()
			},
			new FieldMetadata("Header", "Dimension Set ID", "Dimension set ID", FieldType.Integer, isPrimaryKey: false)
			{
				SummaryMethod = SummaryMethod.None.ToString()
			},
			new FieldMetadata("Header", "Contact No_", "Contact number", FieldType.Text, isPrimaryKey: false),
			new FieldMetadata("Header", "Bill-to Contact No_", "Bill to contact number", FieldType.Text, isPrimaryKey: false),
			new FieldMetadata("Header", "Responsibility Center", "Responsibility center", FieldType.Text, isPrimaryKey: false),
			new FieldMetadata("Header", "Description", "Description", FieldType.Text, isPrimaryKey: false),
			new FieldMetadata("Header", "Service Order Type", "Service order type", FieldType.Text, isPrimaryKey: false),
			new FieldMetadata("Header", "Link Service to Service Item", "Link service to service item", FieldType.Boolean, isPrimaryKey: false),
			new FieldMetadata("Header", "Priority", "Priority", FieldType.List, isPrimaryKey: false)
			{
				ListItems = new List<FieldListItemMetadata>
				{
					new FieldListItemMetadata(0L, "Low"),
					new FieldListItemMetadata(1L, "Medium"),
					new FieldListItemMetadata(2L, "High")
				}
			},
			new FieldMetadata("Header", "Phone No_", "Phone number", FieldType.TelephoneNumber, isPrimaryKey: false),
			new FieldMetadata("Header", "E-Mail", "Email", FieldType.EmailAddress, isPrimaryKey: false),
			new FieldMetadata("Header", "Phone No_ 2", "Phone number 2", FieldType.TelephoneNumber, isPrimaryKey: false),
			new FieldMetadata("Header", "Fax No_", "Fax number", FieldType.Text, isPrimaryKey: false),
			new FieldMetadata("Header", "Order Time", "Order time", FieldType.Time, isPrimaryKey: false),
			new FieldMetadata("Header", "Default Response Time (Hours)", "Default response time (hours)", FieldType.Number, isPrimaryKey: false),
			new FieldMetadata("Header", "Actual Response Time (Hours)", "Actual response time (hours)", FieldType.Number, isPrimaryKey: false),
			new FieldMetadata("Header", "Service Time (Hours)", "Service time (hours)", FieldType.Number, isPrimaryKey: false),
			new FieldMetadata("Header", "Response Date", "Response date", FieldType.Date, isPrimaryKey: false),
			new FieldMetadata("Header", "Response Time", "Response time", FieldType.Time, isPrimaryKey: false),
			new FieldMetadata("Header", "Starting Date", "Starting date", FieldType.Date, isPrimaryKey: false),
			new FieldMetadata("Header", "Starting Time", "Starting time", FieldType.Time, isPrimaryKey: false),
			new FieldMetadata("Header", "Finishing Date", "Finishing date", FieldType.Date, isPrimaryKey: false),
			new FieldMetadata("Header", "Finishing Time", "Finishing time", FieldType.Time, isPrimaryKey: false),
			new FieldMetadata("Header", "Notify Customer", "Notify customer", FieldType.List, isPrimaryKey: false)
			{
				ListItems = new List<FieldListItemMetadata>
				{
					new FieldListItemMetadata(0L, "No"),
					new FieldListItemMetadata(1L, "By phone 1"),
					new FieldListItemMetadata(2L, "By phone 2"),
					new FieldListItemMetadata(3L, "By fax"),
					new FieldListItemMetadata(4L, "By email")
				}
			},
			new FieldMetadata("Header", "Max_ Labor Unit Price", "Maximum labor unit price", FieldType.Currency, isPrimaryKey: false)
			{
				SummaryMethod = SummaryMethod.None.ToString()
			},
			new FieldMetadata("Header", "Warning Status", "Warning status", FieldType.List, isPrimaryKey: false)
			{
				ListItems = new List<FieldListItemMetadata>
				{
					new FieldListItemMetadata(1L, "First Warning"),
					new FieldListItemMetadata(2L, "Second Warning"),
					new FieldListItemMetadata(3L, "Third Warning")
				}
			},
			new FieldMetadata("Header", "Contract No_", "Contract number", FieldType.Text, isPrimaryKey: false),
			new FieldMetadata("Header", "Ship-to Fax No_", "Ship to fax number", FieldType.Text, isPrimaryKey: false),
			new FieldMetadata("Header", "Ship-to E-Mail", "Ship to email", FieldType.EmailAddress, isPrimaryKey: false),
			new FieldMetadata("Header", "Ship-to Phone", "Ship to phone", FieldType.TelephoneNumber, isPrimaryKey: false),
			new FieldMetadata("Header", "Ship-to Phone 2", "Ship to phone 2", FieldType.TelephoneNumber, isPrimaryKey: false),
			new FieldMetadata("Header", "Service Zone Code", "Service zone code", FieldType.Text, isPrimaryKey: false),
			new FieldMetadata("Header", "Allow Line Disc_", "Allow line discounts", FieldType.Boolean, isPrimaryKey: false),
			new FieldMetadata("Header", "STE Transaction ID", "STE transaction ID", FieldType.Text, isPrimaryKey: false),
			new FieldMetadata("Salesperson", "Name", "Salesperson name", FieldType.Text, isPrimaryKey: false),
			new FieldMetadata("Salesperson", "E-Mail", "Salesperson email", FieldType.EmailAddress, isPrimaryKey: false),
			new FieldMetadata("Salesperson", "Phone No_", "Salesperson phone", FieldType.TelephoneNumber, isPrimaryKey: false),
			new FieldMetadata("Salesperson", "Commission _", "Commission %", FieldType.Decimal, isPrimaryKey: false)
			{
				SummaryMethod = SummaryMethod.None.ToString()
			},
			new FieldMetadata("Currency", "Description", "Currency description", FieldType.Text, isPrimaryKey: false),
			new FieldMetadata("Currency", "Symbol", "Currency symbol", FieldType.Text, isPrimaryKey: false),
			new FieldMetadata("ResponsibilityCenter", "Name", "Responsibility center name", FieldType.Text, isPrimaryKey: false),
			new FieldMetadata("ResponsibilityCenter", "Name 2", "Responsibility center name 2", FieldType.Text, isPrimaryKey: false),
			new FieldMetadata("ResponsibilityCenter", "Contact", "Responsibility center contact", FieldType.Text, isPrimaryKey: false),
			new FieldMetadata("ResponsibilityCenter", "Phone No_", "Responsibility center phone", FieldType.TelephoneNumber, isPrimaryKey: false),
			new FieldMetadata("ResponsibilityCenter", "E-Mail", "Responsibility center email", FieldType.EmailAddress, isPrimaryKey: false),
			new FieldMetadata("", "Credit Memo Line Count", FieldType.Integer, isPrimaryKey: false)
			{
				Script = "(SELECT COUNT(*) FROM [<<COMPANY_NAME>>$Service Cr_Memo Line] sl WHERE sl.[Document No_] = [Header].[No_])",
				ScriptLanguage = ScriptLanguage.Transact_Sql.ToString(),
				SummaryMethod = SummaryMethod.None.ToString()
			},
			new FieldMetadata("", "Credit Memo Line Quantity", FieldType.Number, isPrimaryKey: false)
			{
				Script = "(SELECT COALESCE(SUM(sl.[Quantity]), 0) FROM [<<COMPANY_NAME>>$Service Cr_Memo Line] sl WHERE sl.[Document No_] = [Header].[No_])",
				ScriptLanguage = ScriptLanguage.Transact_Sql.ToString()
			},
			new FieldMetadata("", "Credit Memo Line Amount", FieldType.Currency, isPrimaryKey: true)
			{
				Script = "(SELECT COALESCE(SUM(sl.[Amount]), 0) FROM [<<COMPANY_NAME>>$Service Cr_Memo Line] sl WHERE sl.[Document No_] = [Header].[No_])",
				ScriptLanguage = ScriptLanguage.Transact_Sql.ToString()
			},
			new FieldMetadata("", "Credit Memo Line Amount Including VAT", FieldType.Currency, isPrimaryKey: true)
			{
				Script = "(SELECT COALESCE(SUM(sl.[Amount Including VAT]), 0) FROM [<<COMPANY_NAME>>$Service Cr_Memo Line] sl WHERE sl.[Document No_] = [Header].[No_])",
				ScriptLanguage = ScriptLanguage.Transact_Sql.ToString()
			},
			new FieldMetadata("", "Credit Memo Line Discount Amount", FieldType.Currency, isPrimaryKey: false)
			{
				Script = "(SELECT COALESCE(SUM(sl.[Line Discount Amount]), 0) FROM [<<COMPANY_NAME>>$Service Cr_Memo Line] sl WHERE sl.[Document No_] = [Header].[No_])",
				ScriptLanguage = ScriptLanguage.Transact_Sql.ToString()
			}
		};
		// Each optional column gets its own check against the set read above, so a database that
		// lacks any of them just omits that field and does not fail at query time. These fields
		// are added after the fixed list, which affects the order in the returned list.
		if (columns.Contains("Amount"))
		{
			fields.Add(new FieldMetadata("Header", "Amount", "Amount", FieldType.Currency, isPrimaryKey: true));
		}
		// Checked separately from Amount, so a database can expose either one, both or neither.
		// Either header amount can sit beside the matching line-total script field above.
		if (columns.Contains("Amount Including VAT"))
		{
			fields.Add(new FieldMetadata("Header", "Amount Including VAT", "Amount including tax", FieldType.Currency, isPrimaryKey: true));
		}
		// Read as a Number with the default summary method, so, unlike the counts below, it can be
		// totalled across memos.
		if (columns.Contains("Allocated Hours"))
		{
			fields.Add(new FieldMetadata("Header", "Allocated Hours", "Allocated hours", FieldType.Number, isPrimaryKey: false));
		}
		// A count stored on the header, so SummaryMethod None stops it being added across rows, as
		// with the fixed count fields above.
		if (columns.Contains("No_ of Unallocated Items"))
		{
			fields.Add(new FieldMetadata("Header", "No_ of Unallocated Items", "Number of unallocated items", FieldType.Integer, isPrimaryKey: false)
			{
				SummaryMethod = SummaryMethod.None.ToString()
			});
		}
		// A Boolean flag, added only when the column exists, with no summary setting.
		if (columns.Contains("Contract Serv_ Hours Exist"))
		{
			fields.Add(new FieldMetadata("Header", "Contract Serv_ Hours Exist", "Contract service hours exist", FieldType.Boolean, isPrimaryKey: false));
		}
		// Added only when the column exists. A database without it simply has no such field.
		if (columns.Contains("Reallocation Needed"))
		{
			fields.Add(new FieldMetadata("Header", "Reallocation Needed", "Reallocation needed", FieldType.Boolean, isPrimaryKey: false));
		}
		// Also a stored count, given SummaryMethod None for the same reason as No_ of Unallocated
		// Items.
		if (columns.Contains("No_ of Allocations"))
		{
			fields.Add(new FieldMetadata("Header", "No_ of Allocations", "Number of allocations", FieldType.Integer, isPrimaryKey: false)
			{
				SummaryMethod = SummaryMethod.None.ToString()
			});
		}
		// Gets the same column set used for the optional checks, so dimension fields are also
		// chosen from the columns that actually exist. They are appended last, after all header,
		// lookup, script and optional fields.
		AddDimensionFields(fields, company, service, credentials, columns);
		// Like GetEntityMetadata, the list is built synchronously and returned as an already
		// completed task.
		return Task.FromResult<List<FieldMetadata>>(fields);
	}
}
