/*
 * Describes the vendor record as a single table with no joins. GetTables returns only the vendor
 * table under the alias Vendors, and GetFields lists the vendor columns a caller may read, each
 * with a display label and a field type. Every field therefore uses the Vendors alias, and a
 * joined table would need its own alias in GetTables before any field could refer to it. Some
 * fields add list items that map stored integers to labels, and two numeric fields set a summary
 * method. The company, service and credentials arguments are not read, and each call builds new
 * lists.
 */
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Response;

using System;
using System.Collections.Generic;

namespace lanleRa.DynamicsNAV.Shared.Entities
{
    /// <summary>
    /// Overrides BaseEntity's GetTables and GetFields with fixed data and keeps no fields of its
    /// own. The two methods can therefore be called in any order and as often as needed, each call
    /// returning fresh lists that a caller may change without touching later results.
    /// </summary>
    public class Vendor : BaseEntity
    {
        /// <summary>
        /// Returns the table associations
        /// based on specific implementation
        /// </summary>
        /// <param name="company">Company object containing company name</param>
        /// <param name="service">Dictionary containing service information</param>
        /// <returns>A collection of TableMetadata</returns>
        public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
        {
            // With only one table there is no parent alias, join method or key array. The root is
            // built with the single-argument constructor and its Alias is set through an object
            // initializer, and the {Company} token stays in the name as in the other entities.
            return new List<TableMetadata>
            {
                new TableMetadata("{Company}$Vendor")
                {
                    // Vendors must match the first argument of every FieldMetadata in GetFields; a
                    // field naming any other alias would point at a table this method never
                    // returns.
                    Alias = "Vendors"
                }
            };
        }

        /// <summary>
        /// Returns the field associations
        /// based on specific implementation
        /// </summary>
        /// <param name="company">Company object containing company name</param>
        /// <param name="service">Dictionary containing service information</param>
        /// <returns>A collection of FieldMetadata</returns>
        public override List<FieldMetadata> GetFields(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
        {
            // Column names such as Fin_ Charge Terms Code and Prepayment _ are passed as written,
            // underscores included, and only the label carries readable text. Blocked items start
            // at 1, so 1 reads Payment and 2 reads All, while Application Method maps 0 to Manual
            // and 1 to Apply to oldest. Priority and Prepayment _ set SummaryMethod to the name
            // Enum.GetName returns for SummaryMethod.None, that is "None", while every other field
            // leaves it unset.
            return new List<FieldMetadata>
            {
                new FieldMetadata("Vendors", "No_", "Vendor number", FieldType.Text),
                new FieldMetadata("Vendors", "Name", "Name", FieldType.Text),
                new FieldMetadata("Vendors", "Name 2", "Name 2", FieldType.Text),
                new FieldMetadata("Vendors", "Address", "Address line 1", FieldType.Text),
                new FieldMetadata("Vendors", "Address 2", "Address line 2", FieldType.Text),
                new FieldMetadata("Vendors", "City", "City", FieldType.Text),
                new FieldMetadata("Vendors", "Contact", "Contact", FieldType.Text),
                new FieldMetadata("Vendors", "Phone No_", "Phone number", FieldType.Phone),
                new FieldMetadata("Vendors", "Our Account No_", "Our account number", FieldType.Text),
                new FieldMetadata("Vendors", "Territory Code", "Territory code", FieldType.Text),
                new FieldMetadata("Vendors", "Global Dimension 1 Code", "Global dimension code 1", FieldType.Text),
                new FieldMetadata("Vendors", "Global Dimension 2 Code", "Global dimension code 2", FieldType.Text),
                new FieldMetadata("Vendors", "Budgeted Amount", "Budgeted amount", FieldType.Integer),
                new FieldMetadata("Vendors", "Vendor Posting Group", "Vendor posting group", FieldType.Text),
                new FieldMetadata("Vendors", "Currency Code", "Currency code", FieldType.Text),
                new FieldMetadata("Vendors", "Language Code", "Language code", FieldType.Text),
                new FieldMetadata("Vendors", "Statistics Group", "Statistics group", FieldType.Text),
                new FieldMetadata("Vendors", "Payment Terms Code", "Payment terms code", FieldType.Text),
                new FieldMetadata("Vendors", "Fin_ Charge Terms Code", "Finance charge terms code", FieldType.Text),
                new FieldMetadata("Vendors", "Purchaser Code", "Purchaser code", FieldType.Text),
                new FieldMetadata("Vendors", "Shipment Method Code", "Shipment method code", FieldType.Text),
                new FieldMetadata("Vendors", "Shipping Agent Code", "Shipping agent code", FieldType.Text),
                new FieldMetadata("Vendors", "Invoice Disc_ Code", "Invoice discount code", FieldType.Text),
                new FieldMetadata("Vendors", "Country_Region Code", "Country/region code", FieldType.Text),
                new FieldMetadata("Vendors", "Blocked", "Blocked", FieldType.List)
                {
                    ListItems =  new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(1, "Payment"),
                        new FieldListItemMetadata(2, "All")
                    }
                },
                new FieldMetadata("Vendors", "Pay-to Vendor No_", "Pay to vendor number", FieldType.Text),
                new FieldMetadata("Vendors", "Priority", "Priority", FieldType.Code)
                {
                    SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None)
                },
                new FieldMetadata("Vendors", "Payment Method Code", "Payment method code", FieldType.Text),
                new FieldMetadata("Vendors", "Last Date Modified", "Last modified date", FieldType.Date),
                new FieldMetadata("Vendors", "Application Method", "Application method", FieldType.List)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(0, "Manual"),
                        new FieldListItemMetadata(1, "Apply to oldest")
                    }
                },
                new FieldMetadata("Vendors", "Prices Including VAT", "Prices include tax", FieldType.Boolean),
                new FieldMetadata("Vendors", "Fax No_", "Fax number", FieldType.Text),
                new FieldMetadata("Vendors", "VAT Registration No_", "Tax registriction number", FieldType.Text),
                new FieldMetadata("Vendors", "Gen_ Bus_ Posting Group", "General business posting group", FieldType.Text),
                new FieldMetadata("Vendors", "GLN", "GLN", FieldType.Text),
                new FieldMetadata("Vendors", "Post Code", "Postal code", FieldType.Text),
                new FieldMetadata("Vendors", "County", "State", FieldType.Text),
                new FieldMetadata("Vendors", "E-Mail", "Email", FieldType.Email),
                new FieldMetadata("Vendors", "Home Page", "Home page", FieldType.Url),
                new FieldMetadata("Vendors", "Tax Area Code", "Tax area code", FieldType.Text),
                new FieldMetadata("Vendors", "Tax Liable", "Tax liable", FieldType.Boolean),
                new FieldMetadata("Vendors", "VAT Bus_ Posting Group", "Tax business posting group", FieldType.Text),
                new FieldMetadata("Vendors", "Block Payment Tolerance", "Block payment tolerance", FieldType.Boolean),
                new FieldMetadata("Vendors", "IC Partner Code", "IC partner code", FieldType.Text),
                new FieldMetadata("Vendors", "Prepayment _", "Prepayment percentage", FieldType.Percentage)
                {
                    SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None)
                },
                new FieldMetadata("Vendors", "Partner Type", "Partner type", FieldType.List)
                {
                    ListItems = new List<FieldListItemMetadata>
                    {
                        new FieldListItemMetadata(1, "Company"),
                        new FieldListItemMetadata(2, "Person")
                    }
                },
                new FieldMetadata("Vendors", "Creditor No_", "Creditor number", FieldType.Text),
                new FieldMetadata("Vendors", "Preferred Bank Account Code", "Preferred bank account code", FieldType.Text),
                new FieldMetadata("Vendors", "Cash Flow Payment Terms Code", "Cash flow payment terms code", FieldType.Text),
                new FieldMetadata("Vendors", "Primary Contact No_", "Primary contact number", FieldType.Text),
                new FieldMetadata("Vendors", "Responsibility Center", "Responsibility center", FieldType.Text),
                new FieldMetadata("Vendors", "Location Code", "Location code", FieldType.Text),
                new FieldMetadata("Vendors", "Base Calendar Code", "Base calendar code", FieldType.Text),
                new FieldMetadata("Vendors", "Document Sending Profile", "Document sending profile", FieldType.Text),
                new FieldMetadata("Vendors", "Validate EU Vat Reg_ No_", "Validate EU tax registration number", FieldType.Boolean),
                new FieldMetadata("Vendors", "Id", "ID", FieldType.Guid),
                new FieldMetadata("Vendors", "Currency Id", "Currency ID", FieldType.Guid),
                new FieldMetadata("Vendors", "Payment Terms Id", "Payment terms ID", FieldType.Guid),
                new FieldMetadata("Vendors", "Payment Method Id", "Payment method ID", FieldType.Guid),
                new FieldMetadata("Vendors", "UPS Zone", "UPS zone", FieldType.Text),
                new FieldMetadata("Vendors", "Federal ID No_", "Federal ID number", FieldType.Text),
                new FieldMetadata("Vendors", "IRS 1099 Code", "1099 code", FieldType.Text),
                new FieldMetadata("Vendors", "FATCA filing requirement", "FACTA filing requirement", FieldType.Boolean),      
            };
        }
    }
}
