/*
 * Describes the "vendor" entity over a Dynamics NAV SQL database. GetEntityMetadata names it, and
 * GetTables lays out the Vendor table plus four lookup tables left-joined to it under fixed
 * aliases. GetFields lists the columns exposed from those aliases: a fixed list first, then
 * optional fields appended only when the Vendor or Currency column sets returned by GetColumnSet
 * contain that column name. The field list therefore depends on the schema of the target database.
 * The alias strings tie the two methods together, since each field's first argument is one of the
 * aliases set in GetTables.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;
using FieldMetadata = lanleRa.Microservice.Shared.Response.FieldMetadata;
using FieldListItemMetadata = lanleRa.Microservice.Shared.Response.FieldListItemMetadata;

namespace lanleRa.DynamicsNavSql.Shared.Entities
{
    using static lanleRa.Microservice.Shared.Enums.FieldType;
    /// <summary>
    /// Carries the same "vendor" string that GetEntityMetadata reports as the entity id.
    /// </summary>
    [EntityAttribute("vendor")]
    public class Vendor: BaseEntity
    {
        /// <summary>
        /// Builds the metadata synchronously and returns it as an already completed task, so
        /// nothing is awaited here. The entity is flagged as startable and not as the default
        /// entity.
        /// </summary>
        public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
        {
            EntityMetadata result = new EntityMetadata(
                id: "vendor",
                label: "Vendors",
                startable: true,
                defaultEntity: false);
            return Task.FromResult(result);
        }

        /// <summary>
        /// Returns the query layout with the Vendor table first as the base, followed by Purchaser,
        /// ShippingAgent, Location and Currency, each left-joined back to the "Vendors" alias. The
        /// company, service and credentials arguments are not read here; the table names carry a
        /// "{Company}" placeholder instead.
        /// </summary>
        public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
        {
            List<TableMetadata> result = new List<TableMetadata>();
            // The base table gets no join arguments, and its alias "Vendors" is what every joined
            // table below and every vendor field in GetFields refers to.
            TableMetadata vendor = new TableMetadata("{Company}$Vendor")
                {
                    Alias = "Vendors"
                };
            result.Add(vendor);
            // Pairs the purchaser table's Code with the vendor's Purchaser Code. Because this is a
            // left join, a vendor whose code is empty or unmatched is still returned, with empty
            // Purchaser columns.
            TableMetadata purchaser = new TableMetadata("{Company}$Salesperson_Purchaser", "Vendors", JoinMethod.Left, "Code", "Purchaser Code")
                {
                    Alias = "Purchaser"
                };
            result.Add(purchaser);
            // Same left-join pattern, matching Code to the vendor's Shipping Agent Code.
            TableMetadata shippingAgent = new TableMetadata("{Company}$Shipping Agent", "Vendors", JoinMethod.Left, "Code", "Shipping Agent Code")
                {
                    Alias = "ShippingAgent"
                };
            result.Add(shippingAgent);
            // Matches Code to the vendor's Location Code.
            TableMetadata location = new TableMetadata("{Company}$Location", "Vendors", JoinMethod.Left, "Code", "Location Code")
                {
                    Alias = "Location"
                };
            result.Add(location);
            // Matches Code to the vendor's Currency Code. The "Currency" alias also backs the
            // Symbol field that GetFields adds only when that column exists.
            TableMetadata currency = new TableMetadata("{Company}$Currency", "Vendors", JoinMethod.Left, "Code", "Currency Code")
                {
                    Alias = "Currency"
                };
            result.Add(currency);
            // Five entries, with the base table first; each joined table names the "Vendors" alias
            // added before it.
            return result;
        }

        /// <summary>
        /// Reads the Vendor and Currency column sets once, using the request's company, service and
        /// credentials, then builds the list. The fifth constructor argument is true for only five
        /// fields: the vendor's No_, Name, Contact, Phone No_ and E-Mail. Every other fixed field
        /// and every optional field passes false. All work is synchronous.
        /// </summary>
        public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
        {
            string company = request.Company;
            var service = request.Service;
            var credentials = request.Credentials;
            // vendorColumns gates every optional field below except the currency Symbol, which is
            // checked against currencyColumns instead.
            var vendorColumns = GetColumnSet(company, "Vendor", service, credentials);
            var currencyColumns = GetColumnSet(company, "Currency", service, credentials);
            // Option-list fields carry their own code-to-label lists. Blocked maps only 1 and 2,
            // so a stored 0 matches no listed label, while Application Method maps 0 and 1.
            // Priority sets its summary method to None, as the optional Prepayment _ field does.
            // Column names are written exactly as stored, underscores included (for example "No_"
            // and "Fin_ Charge Terms Code"). The first argument of each field must be an alias set
            // in GetTables.
            List<FieldMetadata> result = new List<FieldMetadata>
                    {
                        new FieldMetadata("Vendors", "No_", "Vendor number", String, true),
                        new FieldMetadata("Vendors", "Name", "Name", String, true),
                        new FieldMetadata("Vendors", "Name 2", "Name 2", String, false),
                        new FieldMetadata("Vendors", "Address", "Address line 1", String, false),
                        new FieldMetadata("Vendors", "Address 2", "Address line 2", String, false),
                        new FieldMetadata("Vendors", "City", "City", String, false),
                        new FieldMetadata("Vendors", "Contact", "Contact", String, true),
                        new FieldMetadata("Vendors", "Phone No_", "Phone number", Phone, true),
                        new FieldMetadata("Vendors", "Our Account No_", "Our account number", String, false),
                        new FieldMetadata("Vendors", "Territory Code", "Territory code", String, false),
                        new FieldMetadata("Vendors", "Global Dimension 1 Code", "Global dimension code 1", String, false),
                        new FieldMetadata("Vendors", "Global Dimension 2 Code", "Global dimension code 2", String, false),
                        new FieldMetadata("Vendors", "Budgeted Amount", "Budgeted amount", FieldType.Currency, false),
                        new FieldMetadata("Vendors", "Vendor Posting Group", "Vendor posting group", String, false),
                        new FieldMetadata("Vendors", "Currency Code", "Currency code", String, false),
                        new FieldMetadata("Vendors", "Language Code", "Language code", String, false),
                        new FieldMetadata("Vendors", "Statistics Group", "Statistics group", String, false),
                        new FieldMetadata("Vendors", "Payment Terms Code", "Payment terms code", String, false),
                        new FieldMetadata("Vendors", "Fin_ Charge Terms Code", "Finance charge terms code", String, false),
                        new FieldMetadata("Vendors", "Purchaser Code", "Purchaser code", String, false),
                        new FieldMetadata("Vendors", "Shipment Method Code", "Shipment method code", String, false),
                        new FieldMetadata("Vendors", "Shipping Agent Code", "Shipping agent code", String, false),
                        new FieldMetadata("Vendors", "Invoice Disc_ Code", "Invoice discount code", String, false),
                        new FieldMetadata("Vendors", "Blocked", "Blocked", OptionList, false)
                        {
                            ListItems = new List<FieldListItemMetadata>
                            {
                                new FieldListItemMetadata(1, "Payment"),
                                new FieldListItemMetadata(2, "All")
                            }
                        },
                        new FieldMetadata("Vendors", "Pay-to Vendor No_", "Pay to vendor number", String, false),
                        new FieldMetadata("Vendors", "Priority", "Priority", Integer, false)
                        {
                            SummaryMethod = SummaryMethod.None.ToString()
                        },
                        new FieldMetadata("Vendors", "Payment Method Code", "Payment method code", String, false),
                        new FieldMetadata("Vendors", "Last Date Modified", "Last modified date", DateTime, false),
                        new FieldMetadata("Vendors", "Application Method", "Application method", OptionList, false)
                        {
                            ListItems = new List<FieldListItemMetadata>
                            {
                                new FieldListItemMetadata(0, "Manual"),
                                new FieldListItemMetadata(1, "Apply to oldest")
                            }
                        },
                        new FieldMetadata("Vendors", "Prices Including VAT", "Prices include tax", Bool, false),
                        new FieldMetadata("Vendors", "Fax No_", "Fax number", String, false),
                        new FieldMetadata("Vendors", "VAT Registration No_", "Tax registriction number", String, false),
                        new FieldMetadata("Vendors", "Gen_ Bus_ Posting Group", "General business posting group", String, false),
                        new FieldMetadata("Vendors", "Post Code", "Postal code", String, false),
                        new FieldMetadata("Vendors", "County", "State", String, false),
                        new FieldMetadata("Vendors", "E-Mail", "Email", Email, true),
                        new FieldMetadata("Vendors", "Home Page", "Home page", Link, false),
                        new FieldMetadata("Vendors", "Tax Area Code", "Tax area code", String, false),
                        new FieldMetadata("Vendors", "Tax Liable", "Tax liable", Bool, false),
                        new FieldMetadata("Vendors", "VAT Bus_ Posting Group", "Tax business posting group", String, false),
                        new FieldMetadata("Vendors", "Block Payment Tolerance", "Block payment tolerance", Bool, false),
                        new FieldMetadata("Vendors", "IC Partner Code", "IC partner code", String, false),
                        new FieldMetadata("Vendors", "Primary Contact No_", "Primary contact number", String, false),
                        new FieldMetadata("Vendors", "Responsibility Center", "Responsibility center", String, false),
                        new FieldMetadata("Vendors", "Location Code", "Location code", String, false),
                        new FieldMetadata("Vendors", "Base Calendar Code", "Base calendar code", String, false),
                        new FieldMetadata("Vendors", "UPS Zone", "UPS zone", String, false),
                        new FieldMetadata("Vendors", "Federal ID No_", "Federal ID number", String, false),
                        new FieldMetadata("Purchaser", "Name", "Purchaser name", String, false),
                        new FieldMetadata("Purchaser", "E-Mail", "Purchaser email", Email, false),
                        new FieldMetadata("Purchaser", "Phone No_", "Purchaser phone", Phone, false),
                        new FieldMetadata("ShippingAgent", "Name", "Shipping agent name", String, false),
                        new FieldMetadata("ShippingAgent", "Account No_", "Shipping agent account number", String, false),
                        new FieldMetadata("Location", "Name", "Location name", String, false),
                        new FieldMetadata("Currency", "Description", "Currency description", String, false)
                };
            // Each block from here on checks one column name before adding its field. A database
            // without that column gets no field for it, rather than a field naming a column that
            // is not there. The name passed to Contains must match what GetColumnSet returns.
            if (vendorColumns.Contains("Country_Region Code"))
            {
                result.Add(new FieldMetadata("Vendors", "Country_Region Code", "Country/region code", String, false));
            }
            // The checked name "Prepayment _" has a space before the underscore. The field is a
            // Decimal with its summary method set to None, like Priority.
            if (vendorColumns.Contains("Prepayment _"))
            {
                result.Add(new FieldMetadata("Vendors", "Prepayment _", "Prepayment percentage", Decimal, false)
                {
                    SummaryMethod = SummaryMethod.None.ToString()
                });
            }
            // Partner Type lists codes 1 and 2 only.
            if (vendorColumns.Contains("Partner Type"))
            {
                result.Add(new FieldMetadata("Vendors", "Partner Type", "Partner type", OptionList, false)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(1, "Company"),
                        new FieldListItemMetadata(2, "Person"),
                    }
                });
            }
            if (vendorColumns.Contains("Creditor No_"))
            {
                result.Add(new FieldMetadata("Vendors", "Creditor No_", "Creditor number", String, false));
            }
            if (vendorColumns.Contains("Cash Flow Payment Terms Code"))
            {
                result.Add(new FieldMetadata("Vendors", "Cash Flow Payment Terms Code", "Cash flow payment terms code", String, false));
            }
            if (vendorColumns.Contains("IRS 1099 Code"))
            {
                result.Add(new FieldMetadata("Vendors", "IRS 1099 Code", "1099 code", String, false));
            }
            // This is the only check made against the Currency column set. The field belongs to
            // the "Currency" alias, which GetTables joins whether or not this column exists.
            if (currencyColumns.Contains("Symbol"))
            {
                result.Add(new FieldMetadata("Currency", "Symbol", "Currency symbol", String, false));
            }
            if (vendorColumns.Contains("GLN"))
            {
                result.Add(new FieldMetadata("Vendors", "GLN", "GLN", String, false));
            }
            if (vendorColumns.Contains("FATCA filing requirement"))
            {
                result.Add(new FieldMetadata("Vendors", "FATCA filing requirement", "FACTA filing requirement", Bool, false));
            }
            if (vendorColumns.Contains("Preferred Bank Account Code"))
            {
                result.Add(new FieldMetadata("Vendors", "Preferred Bank Account Code", "Preferred bank account code", String, false));
            }
            if (vendorColumns.Contains("Document Sending Profile"))
            {
                result.Add(new FieldMetadata("Vendors", "Document Sending Profile", "Document sending profile", String, false));
            }
            if (vendorColumns.Contains("Validate EU Vat Reg_ No_"))
            {
                result.Add(new FieldMetadata("Vendors", "Validate EU Vat Reg_ No_", "Validate EU tax registration number", Bool, false));
            }
            // Id and the three other Id columns below are typed AzureAD. Like the rest, each
            // appears only when it is present in the Vendor column set.
            if (vendorColumns.Contains("Id"))
            {
                result.Add(new FieldMetadata("Vendors", "Id", "ID", AzureAD, false));
            }
            if (vendorColumns.Contains("Currency Id"))
            {
                result.Add(new FieldMetadata("Vendors", "Currency Id", "Currency ID", AzureAD, false));
            }
            if (vendorColumns.Contains("Payment Terms Id"))
            {
                result.Add(new FieldMetadata("Vendors", "Payment Terms Id", "Payment terms ID", AzureAD, false));
            }
            if (vendorColumns.Contains("Payment Method Id"))
            {
                result.Add(new FieldMetadata("Vendors", "Payment Method Id", "Payment method ID", AzureAD, false));
            }
            // The fixed fields come first, followed by the optional fields in the order of the
            // checks above, so optional fields always follow the fixed ones.
            return Task.FromResult(result);
        }
    }
}
