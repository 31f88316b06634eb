/*
 * Describes a customer table and its columns to the shared metadata layer through the two
 * BaseEntity overrides. GetTables supplies one table whose alias, "Customer", is the same text
 * every field in GetFields names as its table, which ties the columns to it. Both methods ignore
 * their company, service and credentials arguments and build a new list from literals on every
 * call. Beyond plain typed columns, some fields carry a summary method or a numbered list of
 * choices, and a closing region groups GUID identifiers with two string columns.
 */
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Response;
using System.Collections.Generic;

namespace lanleRa.DynamicsNAV.Shared.Entities
{
    /// <summary>
    /// Holds no fields; its output depends only on the literals below, so any change to the
    /// customer layout is made by editing them.
    /// </summary>
    public class Customer : BaseEntity
    {
        /// <summary>
        /// None of the three parameters is read; null or empty dictionaries give the same one-table
        /// list as any others.
        /// </summary>
        public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
        {
            // The table name is a plain literal, not an interpolated string, so "{Company}" and
            // the dollar sign are kept as typed; this method does not put the company argument
            // into it.
            return new List<TableMetadata>
                {
                    new TableMetadata("{Company}$Customer")
                    {
                        // This alias is singular, unlike the Contact entity's "Contacts"; it
                        // equals the first argument of every FieldMetadata in GetFields, so
                        // changing one means changing all of them to keep the two lists matched.
                        Alias = "Customer"
                    },
                };
        }

        /// <summary>
        /// Returns a fresh list built from constants only, so callers can change the list they get
        /// without affecting later calls; the parameters are accepted for the BaseEntity signature
        /// and not read.
        /// </summary>
        public override List<FieldMetadata> GetFields(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
        {
            // Each entry gives table alias, column name, display label and type; underscores in
            // column names stand where labels show other characters, as "Prepayment _" is labelled
            // "Prepayment %". SummaryMethod is set with nameof, which yields the text "Sum", on
            // Credit Limit, Invoice Copies, Priority and Prepayment %, while the Decimal fields
            // Budgeted Amount and Amount set none. List fields map stored integers to labels:
            // Blocked uses 1 to 3 and Partner Type 1 to 2, so 0 has no label in either, while
            // Application Method, Reserve, Contact Type and Shipping Advice start at 0.
            return new List<FieldMetadata>
                {
                    new FieldMetadata("Customer", "No_", "Customer number", FieldType.String),
                    new FieldMetadata("Customer", "Name", "Name", FieldType.String),
                    new FieldMetadata("Customer", "Name 2", "Name 2", FieldType.String),
                    new FieldMetadata("Customer", "Address", "Address line 1", FieldType.String),
                    new FieldMetadata("Customer", "Address 2", "Address line 2", FieldType.String),
                    new FieldMetadata("Customer", "City", "City", FieldType.String),
                    new FieldMetadata("Customer", "Contact", "Contact", FieldType.String),
                    new FieldMetadata("Customer", "Phone No_", "Phone number", FieldType.Phone),
                    new FieldMetadata("Customer", "Document Sending Profile", "Document sending profile", FieldType.String),
                    new FieldMetadata("Customer", "Our Account No_", "Our account number", FieldType.String),
                    new FieldMetadata("Customer", "Territory Code", "Territory code", FieldType.String),
                    new FieldMetadata("Customer", "Global Dimension 1 Code", "Global dimension code 1", FieldType.String),
                    new FieldMetadata("Customer", "Global Dimension 2 Code", "Global dimension code 2", FieldType.String),
                    new FieldMetadata("Customer", "Chain Name", "Chain name", FieldType.String),
                    new FieldMetadata("Customer", "Budgeted Amount", "Budgeted amount", FieldType.Decimal),
                    new FieldMetadata("Customer", "Credit Limit (LCY)", "Credit limit", FieldType.Decimal)
                    {
                        SummaryMethod = nameof(SummaryMethod.Sum),
                    },
                    new FieldMetadata("Customer", "Customer Posting Group", "Customer posting group", FieldType.String),
                    new FieldMetadata("Customer", "Currency Code", "Currency code", FieldType.String),
                    new FieldMetadata("Customer", "Customer Price Group", "Customer price group", FieldType.String),
                    new FieldMetadata("Customer", "Language Code", "Language code", FieldType.String),
                    new FieldMetadata("Customer", "Statistics Group", "Statistics group", FieldType.String),
                    new FieldMetadata("Customer", "Payment Terms Code", "Payment terms code", FieldType.String),
                    new FieldMetadata("Customer", "Fin_ Charge Terms Code", "Finance charge terms code", FieldType.String),
                    new FieldMetadata("Customer", "Salesperson Code", "Salesperson code", FieldType.String),
                    new FieldMetadata("Customer", "Shipment Method Code", "Shipment method code", FieldType.String),
                    new FieldMetadata("Customer", "Shipping Agent Code", "Shipping agent code", FieldType.String),
                    new FieldMetadata("Customer", "Place of Export", "Place of export", FieldType.String),
                    new FieldMetadata("Customer", "Invoice Disc_ Code", "Invoice discount code", FieldType.String),
                    new FieldMetadata("Customer", "Customer Disc_ Group", "Customer discount group", FieldType.String),
                    new FieldMetadata("Customer", "Country_Region Code", "Country/region code", FieldType.String),
                    new FieldMetadata("Customer", "Collection Method", "Collection method", FieldType.String),
                    new FieldMetadata("Customer", "Amount", "Amount", FieldType.Decimal),
                    new FieldMetadata("Customer", "Blocked", "Blocked", FieldType.List) 
                    { 
                        ListItems = new List<FieldListItemMetadata>
                        {
                            new FieldListItemMetadata(1, "Ship"),
                            new FieldListItemMetadata(2, "Invoice"),
                            new FieldListItemMetadata(3, "All"),
                        }
                    },
                    new FieldMetadata("Customer", "Invoice Copies", "Invoice copies",FieldType.Integer)
                    {
                        SummaryMethod = nameof(SummaryMethod.Sum),
                    },
                    new FieldMetadata("Customer", "Last Statement No_", "Last statement number", FieldType.String),
                    new FieldMetadata("Customer", "Print Statements", "Print statements", FieldType.Boolean),
                    new FieldMetadata("Customer", "Bill-to Customer No_", "Bill to customer number", FieldType.String),
                    new FieldMetadata("Customer", "Priority", "Priority",FieldType.Integer)
                    {
                        SummaryMethod = nameof(SummaryMethod.Sum),
                    },
                    new FieldMetadata("Customer", "Payment Method Code", "Payment method code", FieldType.String),
                    new FieldMetadata("Customer", "Last Date Modified", "Last modified date", FieldType.Date),
                    new FieldMetadata("Customer", "Application Method", "Application method", FieldType.List) 
                    { 
                        ListItems = new List<FieldListItemMetadata>
                        {
                            new FieldListItemMetadata(0, "Manual"),
                            new FieldListItemMetadata(1, "Apply to oldest"),
                        }
                    },
                    new FieldMetadata("Customer", "Prices Including VAT", "Prices include tax", FieldType.Boolean),
                    new FieldMetadata("Customer", "Location Code", "Location code", FieldType.String),
                    new FieldMetadata("Customer", "Fax No_", "Fax number", FieldType.String),
                    new FieldMetadata("Customer", "VAT Registration No_", "Tax registration number", FieldType.String),
                    new FieldMetadata("Customer", "Combine Shipments", "Combine shipments", FieldType.Boolean),
                    new FieldMetadata("Customer", "Gen_ Bus_ Posting Group", "General business posting group", FieldType.String),
                    new FieldMetadata("Customer", "GLN", "GLN", FieldType.String),
                    new FieldMetadata("Customer", "Post Code", "Postal code", FieldType.String),
                    new FieldMetadata("Customer", "County", "State", FieldType.String),
                    new FieldMetadata("Customer", "E-Mail", "Email", FieldType.Email),
                    new FieldMetadata("Customer", "Home Page", "Home page", FieldType.URL),
                    new FieldMetadata("Customer", "Reminder Terms Code", "Reminder terms code", FieldType.String),
                    new FieldMetadata("Customer", "Tax Area Code", "Tax area code", FieldType.String),
                    new FieldMetadata("Customer", "Tax Liable", "Tax liable", FieldType.Boolean),
                    new FieldMetadata("Customer", "VAT Bus_ Posting Group", "Tax business posting group", FieldType.String),
                    new FieldMetadata("Customer", "Reserve", "Reserve", FieldType.List) 
                    { 
                        ListItems = new List<FieldListItemMetadata>
                        {
                            new FieldListItemMetadata(0, "Never"),
                            new FieldListItemMetadata(1, "Optional"),
                            new FieldListItemMetadata(2, "Always"),
                        }
                    },
                    new FieldMetadata("Customer", "Block Payment Tolerance", "Block payment tolerance", FieldType.Boolean),
                    new FieldMetadata("Customer", "IC Partner Code", "IC partner code", FieldType.String),
                    new FieldMetadata("Customer", "Prepayment _", "Prepayment %", FieldType.Percentage)
                    {
                        SummaryMethod=nameof(SummaryMethod.Sum),
                    },
                    new FieldMetadata("Customer", "Partner Type", "Partner type", FieldType.List)
                    {
                        ListItems= new List<FieldListItemMetadata>
                        {
                            new FieldListItemMetadata(1, "Company"),
                            new FieldListItemMetadata(2, "Person"),
                        }
                    },
                    new FieldMetadata("Customer", "Preferred Bank Account Code", "Preferred bank account code", FieldType.String),
                    new FieldMetadata("Customer", "Cash Flow Payment Terms Code", "Cash flow payment terms code", FieldType.String),
                    new FieldMetadata("Customer", "Primary Contact No_", "Primary contact number", FieldType.String),
                    new FieldMetadata("Customer", "Contact Type", "Contact type", FieldType.List)
                    {
                        ListItems= new List<FieldListItemMetadata>
                        {
                            new FieldListItemMetadata(0, "Company"),
                            new FieldListItemMetadata(1, "Person"),
                        }
                    },
                    new FieldMetadata("Customer", "Responsibility Center", "Responsibility center", FieldType.String),
                    new FieldMetadata("Customer", "Shipping Advice", "Shipping advice", FieldType.List)
                    {
                        ListItems= new List<FieldListItemMetadata>
                        {
                            new FieldListItemMetadata(0, "Partial"),
                            new FieldListItemMetadata(1, "Complete"),
                        }
                    },
                    new FieldMetadata("Customer", "Shipping Time", "Shipping time", FieldType.String),
                    new FieldMetadata("Customer", "Shipping Agent Service Code", "Shipping agent service code", FieldType.String),
                    new FieldMetadata("Customer", "Service Zone Code", "Service zone code", FieldType.String),
                    new FieldMetadata("Customer", "Allow Line Disc_", "Allow line discounts", FieldType.Boolean),
                    new FieldMetadata("Customer", "Base Calendar Code", "Base calendar code", FieldType.String),
                    new FieldMetadata("Customer", "Copy Sell-to Addr_ to Qte From", "", FieldType.String),
                    new FieldMetadata("Customer", "Validate EU Vat Reg_ No_", "", FieldType.String),
                    #region System fields
                    new FieldMetadata("Customer", "Id", "ID", FieldType.Guid),
                    new FieldMetadata("Customer", "Currency Id", "Currency ID", FieldType.Guid),
                    new FieldMetadata("Customer", "Payment Terms Id", "Payment terms ID", FieldType.Guid),
                    new FieldMetadata("Customer", "Shipment Method Id", "Shipment method ID", FieldType.Guid),
                    new FieldMetadata("Customer", "Payment Method Id", "Payment method ID", FieldType.Guid),
                    new FieldMetadata("Customer", "Tax Area ID", "Tax area ID", FieldType.Guid),
                    new FieldMetadata("Customer", "Contact ID", "Contact ID", FieldType.Guid),
                    new FieldMetadata("Customer", "Contact Graph Id", "Contact graph ID", FieldType.Guid),
                    new FieldMetadata("Customer", "UPS Zone", "UPS zone", FieldType.String),
                    new FieldMetadata("Customer", "Tax Exemption No_", "Tax exemption number", FieldType.String),
                    #endregion
                };
        }
    }
}
