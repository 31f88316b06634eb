/*
 * Describes the customer ledger entry data set to the connector: what it is called, which tables
 * it reads and which fields it offers. GetTables builds the ledger table, left-joins the customer
 * and salesperson tables to it, and then adds dimension tables. GetFields starts with a fixed list
 * of ledger columns plus the customer and salesperson names. It then appends dimension fields,
 * then optional columns, and finally an electronic-document block that depends on the database
 * version. The aliases "Ledger", "Customer" and "Salesperson" are the only link between the fields
 * and the tables, so the two methods must agree on them. GetFields makes its own database calls
 * for the version and the column set on each request.
 */
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNavSql.Shared.Entities;

[Entity("customer-ledger-entry", false, false)]
public class CustomerLedgerEntry : BaseEntity
{
 /// <summary>
 /// Customer ledger entries are exposed as a data set under the same key as the Entity attribute;
 /// the two strings must stay in step.
 /// </summary>
 public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
 {
 // The metadata is built without touching the database, so this entity is always offered.
 // FileAttachment differs: it returns null when its table is missing.
 return Task.FromResult(new EntityMetadata("customer-ledger-entry", "Customer ledger entries", true, false));
 }

 /// <summary>
 /// Only AddDimensionTables uses company, service and credentials. The fixed tables keep the
 /// {Company} placeholder, so the same names serve every company.
 /// </summary>
 public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
 {
 // The first table has no join arguments and is the base of the query. Both joins name "Ledger" as
 // parent and use JoinMethod.Left. So a ledger row whose Customer No_ or Salesperson Code has no
 // match is still returned, with empty customer or salesperson columns.
 var tables = new List<TableMetadata>
 {
 new TableMetadata("{Company}$Cust_ Ledger Entry")
 {
 // Every ledger field in GetFields uses this alias. It is also the parent named by both joins and
 // by the dimension tables.
 Alias = "Ledger"
 },
 new TableMetadata("{Company}$Customer", "Ledger", JoinMethod.Left, "No_", "Customer No_")
 {
 Alias = "Customer"
 },
 new TableMetadata("{Company}$Salesperson_Purchaser", "Ledger", JoinMethod.Left, "Code", "Salesperson Code")
 {
 Alias = "Salesperson"
 }
 };

 // Dimension tables are joined from the "Ledger" alias, so they must be added after that table is
 // in the list. The table name passed is without the company prefix.
 AddDimensionTables(tables, "Ledger", company, service, credentials, "Cust_ Ledger Entry");

 // The list order is ledger, customer, salesperson, then whatever dimension tables were added.
 return tables;
 }

 /// <summary>
 /// Each call queries the database twice before building the list: once for the version and once
 /// for the column set. Nothing is cached in this class. The two document-type lists map the stored
 /// integers 1 to 6 and have no label for 0. The balance account type list starts at 0. A stored
 /// value outside a list has no label.
 /// </summary>
 public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
 {
 // The request values are copied out once and passed to every helper below. The same company and
 // connection details therefore apply to the version lookup, the column set and the dimension
 // fields.
 string company = request.Company;
 Dictionary<string, string> service = request.Service;
 Dictionary<string, string> credentials = request.Credentials;
 // The database version is read once here; it decides below whether the block of
 // electronic-document fields is offered.
 int navVersion = DatabaseHelper.GetNavVersion(service, credentials);
 // Column names of the ledger table as they exist in this database; each optional field below is
 // added only when its column is present, so no field is offered that the table lacks.
 HashSet<string> columns = GetColumnSet(company, "Cust_ Ledger Entry", service, credentials);

 // Fields bound to "Customer" and "Salesperson" rely on the aliases set in GetTables; renaming an
 // alias there requires the same change here.
 var fields = new List<FieldMetadata>
 {
 new FieldMetadata("Ledger", "Entry No_", "Entry number", FieldType.Int, true) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.Max) },
 new FieldMetadata("Ledger", "Customer No_", "Customer", FieldType.String, true),
 new FieldMetadata("Ledger", "Posting Date", "Posting date", FieldType.Date, true),
 new FieldMetadata("Ledger", "Document Type", "Document type", FieldType.Option, true)
 {
 ListItems = new List<FieldListItemMetadata>
 {
 new FieldListItemMetadata(1, "Payment"),
 new FieldListItemMetadata(2, "Invoice"),
 new FieldListItemMetadata(3, "Credit memo"),
 new FieldListItemMetadata(4, "Finance charge memo"),
 new FieldListItemMetadata(5, "Reminder"),
 new FieldListItemMetadata(6, "Refund")
 }
 },
 new FieldMetadata("Ledger", "Document No_", "Document number", FieldType.String, true),
 new FieldMetadata("Ledger", "Description", "Description", FieldType.String, true),
 new FieldMetadata("Ledger", "Currency Code", "Currency code", FieldType.String, false),
 new FieldMetadata("Ledger", "Sales (LCY)", "Sales amount", FieldType.Decimal, true),
 new FieldMetadata("Ledger", "Profit (LCY)", "Profit amount", FieldType.Decimal, false),
 new FieldMetadata("Ledger", "Inv_ Discount (LCY)", "Discount amount", FieldType.Decimal, false),
 new FieldMetadata("Ledger", "Sell-to Customer No_", "Sell to customer number", FieldType.String, false),
 new FieldMetadata("Ledger", "Customer Posting Group", "Customer posting group", FieldType.String, false),
 new FieldMetadata("Ledger", "Global Dimension 1 Code", "Global dimension code 1", FieldType.String, false),
 new FieldMetadata("Ledger", "Global Dimension 2 Code", "Global dimension code 2", FieldType.String, false),
 new FieldMetadata("Ledger", "Salesperson Code", "Salesperson code", FieldType.String, false),
 new FieldMetadata("Ledger", "User ID", "User ID", FieldType.String, false),
 new FieldMetadata("Ledger", "Source Code", "Source code", FieldType.String, false),
 new FieldMetadata("Ledger", "On Hold", "On hold", FieldType.Boolean, false),
 new FieldMetadata("Ledger", "Applies-to Doc_ Type", "Applies to document type", FieldType.Option, false)
 {
 ListItems = new List<FieldListItemMetadata>
 {
 new FieldListItemMetadata(1, "Payment"),
 new FieldListItemMetadata(2, "Invoice"),
 new FieldListItemMetadata(3, "Credit memo"),
 new FieldListItemMetadata(4, "Finance charge memo"),
 new FieldListItemMetadata(5, "Reminder"),
 new FieldListItemMetadata(6, "Refund")
 }
 },
 new FieldMetadata("Ledger", "Applies-to Doc_ No_", "Applies to document number", FieldType.String, false),
 new FieldMetadata("Ledger", "Open", "Open", FieldType.Boolean, true),
 new FieldMetadata("Ledger", "Due Date", "Due date", FieldType.Date, true),
 new FieldMetadata("Ledger", "Pmt_ Discount Date", "Payment discount date", FieldType.Date, false),
 new FieldMetadata("Ledger", "Original Pmt_ Disc_ Possible", "Original payment discount possible", FieldType.Decimal, false),
 new FieldMetadata("Ledger", "Pmt_ Disc_ Given (LCY)", "Payment discount given", FieldType.Decimal, false),
 new FieldMetadata("Ledger", "Positive", "Positive", FieldType.Boolean, false),
 new FieldMetadata("Ledger", "Closed by Entry No_", "Closed by entry number", FieldType.Int, false) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.Max) },
 new FieldMetadata("Ledger", "Closed at Date", "Closed at date", FieldType.Date, false),
 new FieldMetadata("Ledger", "Closed by Amount", "Closed by amount", FieldType.Decimal, false),
 new FieldMetadata("Ledger", "Applies-to ID", "Applies to ID", FieldType.String, false),
 new FieldMetadata("Ledger", "Journal Batch Name", "Journal batch name", FieldType.String, false),
 new FieldMetadata("Ledger", "Reason Code", "Reason code", FieldType.String, false),
 new FieldMetadata("Ledger", "Bal_ Account Type", "Balance account type", FieldType.Option, false)
 {
 ListItems = new List<FieldListItemMetadata>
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
 new FieldMetadata("Ledger", "Bal_ Account No_", "Balance account number", FieldType.String, false),
 new FieldMetadata("Ledger", "Transaction No_", "Transaction number", FieldType.String, false),
 new FieldMetadata("Ledger", "Closed by Amount (LCY)", "Closed by amount (local currency)", FieldType.Decimal, false),
 new FieldMetadata("Ledger", "Document Date", "Document date", FieldType.Date, false),
 new FieldMetadata("Ledger", "External Document No_", "External document number", FieldType.String, false),
 new FieldMetadata("Ledger", "Calculate Interest", "Calculate interest", FieldType.Boolean, false),
 new FieldMetadata("Ledger", "Closing Interest Calculated", "Closing interest calculated", FieldType.Boolean, false),
 new FieldMetadata("Ledger", "Closed by Currency Code", "Closed by currency code", FieldType.String, false),
 new FieldMetadata("Ledger", "Closed by Currency Amount", "Closed by currency amount", FieldType.Decimal, false) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.Max) },
 new FieldMetadata("Ledger", "Adjusted Currency Factor", "Adjusted exchange rate", FieldType.ExchangeRate, false) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.Max) },
 new FieldMetadata("Ledger", "Original Currency Factor", "Original exchange rate", FieldType.ExchangeRate, false) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.Max) },
 new FieldMetadata("Ledger", "Remaining Pmt_ Disc_ Possible", "Remaining payment discount possible", FieldType.Decimal, false),
 new FieldMetadata("Ledger", "Pmt_ Disc_ Tolerance Date", "Payment discount tolerance date", FieldType.Date, false),
 new FieldMetadata("Ledger", "Max_ Payment Tolerance", "Maximum payment tolerance", FieldType.Decimal, false),
 new FieldMetadata("Ledger", "Last Issued Reminder Level", "Last issued reminder level", FieldType.String, false),
 new FieldMetadata("Ledger", "Accepted Payment Tolerance", "Accepted payment tolerance", FieldType.Decimal, false),
 new FieldMetadata("Ledger", "Accepted Pmt_ Disc_ Tolerance", "Accepted payment discount tolerance", FieldType.Decimal, false),
 new FieldMetadata("Ledger", "Pmt_ Tolerance (LCY)", "Payment tolerance (local currency)", FieldType.Decimal, false),
 new FieldMetadata("Ledger", "Amount to Apply", "Amount to apply", FieldType.Decimal, false),
 new FieldMetadata("Ledger", "IC Partner Code", "IC partner code", FieldType.String, false),
 new FieldMetadata("Ledger", "Applying Entry", "Applying entry", FieldType.Boolean, false),
 new FieldMetadata("Ledger", "Reversed", "Reversed", FieldType.Boolean, false),
 new FieldMetadata("Ledger", "Reversed by Entry No_", "Reversed by entry number", FieldType.String, false),
 new FieldMetadata("Ledger", "Reversed Entry No_", "Reversed entry number", FieldType.String, false),
 new FieldMetadata("Customer", "Name", "Customer name", FieldType.String, true),
 new FieldMetadata("Salesperson", "Name", "Salesperson name", FieldType.String, false)
 };

 // Dimension fields are added after the fixed list, so any field added below follows them in the
 // output order.
 AddDimensionFields(fields, company, service, credentials, columns);

 // Each of these fields is added only if its column exists in this database, so older schemas get
 // a shorter field list instead of a query on a missing column.
 if (columns.Contains("Prepayment"))
 {
 // The check string and the field name are the same text. When one is renamed the other must
 // change too, or the field silently disappears.
 fields.Add(new FieldMetadata("Ledger", "Prepayment", "Prepayment", FieldType.Boolean, false));
 }

 // Contains uses whatever comparer the set was built with, so this spelling must match the name
 // GetColumnSet returns. A mismatch only hides the field and raises no error.
 if (columns.Contains("Payment Method Code"))
 {
 fields.Add(new FieldMetadata("Ledger", "Payment Method Code", "Payment method code", FieldType.String, false));
 }

 // This column is tested on its own, like all the others here. A database may offer it without the
 // columns before or after it.
 if (columns.Contains("Applies-to Ext_ Doc_ No_"))
 {
 fields.Add(new FieldMetadata("Ledger", "Applies-to Ext_ Doc_ No_", "Applies to external document number", FieldType.String, false));
 }

 // The recipient bank account, message and payment file fields are checked one at a time, not as a
 // group. Any subset of the three can appear.
 if (columns.Contains("Recipient Bank Account"))
 {
 fields.Add(new FieldMetadata("Ledger", "Recipient Bank Account", "Recipient bank account", FieldType.String, false));
 }

 if (columns.Contains("Message to Recipient"))
 {
 fields.Add(new FieldMetadata("Ledger", "Message to Recipient", "Message to recipient", FieldType.String, false));
 }

 if (columns.Contains("Exported to Payment File"))
 {
 // Typed as Boolean, so the column is offered as a yes/no value rather than a number.
 fields.Add(new FieldMetadata("Ledger", "Exported to Payment File", "Exported to payment file", FieldType.Boolean, false));
 }

 // This check is separate from AddDimensionFields, which already received the same column set. The
 // set ID field is therefore offered whenever its column exists, whatever that call added.
 if (columns.Contains("Dimension Set ID"))
 {
 // Max is used as the summary for the set ID, as with the other ID-like integers here.
 fields.Add(new FieldMetadata("Ledger", "Dimension Set ID", "Dimension set ID", FieldType.Int, false) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.Max) });
 }

 if (columns.Contains("Direct Debit Mandate ID"))
 {
 // Last of the column-only checks. Everything after this point also depends on the version read at
 // the start.
 fields.Add(new FieldMetadata("Ledger", "Direct Debit Mandate ID", "Direct debit mandate ID", FieldType.String, false));
 }

 // These fields are offered on version numbers of 91481 and above, and only when the column set
 // holds the electronic-document columns of the localization.
 if (navVersion >= 91481 && columns.Contains("Electronic Document Sent"))
 {
 // Both tests must hold. With navVersion 91481 and the column present, all seventeen fields below
 // are appended. With navVersion 91480, none are, even if the column exists. Only "Electronic
 // Document Sent" is tested, so the other sixteen columns are assumed present whenever it is.
 fields.Add(new FieldMetadata("Ledger", "Tax Exemption No_", "Tax exemption number", FieldType.String, false));
 fields.Add(new FieldMetadata("Ledger", "STE Transaction ID", "STE transaction ID", FieldType.String, false));
 fields.Add(new FieldMetadata("Ledger", "Electronic Document Sent", "Electronic document sent", FieldType.Boolean, false));
 // Max is used for the count of sent documents, so grouped rows show the highest count rather than
 // a total.
 fields.Add(new FieldMetadata("Ledger", "No_ of E-Documents Sent", "Number of e-documents sent", FieldType.Int, false) { SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.Max) });
 // The original string, stamp and certificate fields are plain strings with no summary method, so
 // they are offered for display and grouping only.
 fields.Add(new FieldMetadata("Ledger", "Original String", "Original string", FieldType.String, false));
 fields.Add(new FieldMetadata("Ledger", "Digital Stamp SAT", "Digital stamp SAT", FieldType.String, false));
 fields.Add(new FieldMetadata("Ledger", "Certificate Serial No_", "Certificate serial number", FieldType.String, false));
 fields.Add(new FieldMetadata("Ledger", "Digital Stamp PAC", "Digital stamp PAC", FieldType.String, false));
 fields.Add(new FieldMetadata("Ledger", "Electronic Document Status", "Electronic document status", FieldType.String, false));
 // The three date/time columns and the first-request column at the end of the block are typed as
 // String, not Date. They are therefore treated as text rather than dates.
 fields.Add(new FieldMetadata("Ledger", "Date_Time Stamped", "Date/time stamped", FieldType.String, false));
 fields.Add(new FieldMetadata("Ledger", "Date_Time Sent", "Date/time sent", FieldType.String, false));
 fields.Add(new FieldMetadata("Ledger", "Date_Time Canceled", "Date/time canceled", FieldType.String, false));
 // The error code and description come after the status field in the output, so they sit next to
 // it when the list is shown in order.
 fields.Add(new FieldMetadata("Ledger", "Error Code", "Error code", FieldType.String, false));
 fields.Add(new FieldMetadata("Ledger", "Error Description", "Error description", FieldType.String, false));
 fields.Add(new FieldMetadata("Ledger", "PAC Web Service Name", "PAC web service name", FieldType.String, false));
 fields.Add(new FieldMetadata("Ledger", "Fiscal Invoice Number PAC", "Fiscal invoice number PAC", FieldType.String, false));
 fields.Add(new FieldMetadata("Ledger", "Date_Time First Req_ Sent", "Date/time first request sent", FieldType.String, false));
 }

 // The list order is the fixed fields, dimension fields, optional columns, then the
 // electronic-document block. The result is wrapped with Task.FromResult, so both database calls
 // above block the calling thread before the task is returned.
 return Task.FromResult(fields);
 }
}
