/*
 * Describes a contact table to the shared metadata layer by overriding the two BaseEntity hooks:
 * one returns the single table, the other its columns. Both build fixed lists from literals and
 * ignore the company, service and credentials they are given, so every call yields the same
 * content in a new list. The table's alias and the first argument of each field are the same text,
 * "Contacts", which is how the two lists line up.
 */
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Response;
using System.Collections.Generic;

namespace lanleRa.DynamicsNAV.Shared.Entities
{
    /// <summary>
    /// Holds no state of its own; everything it reports is rebuilt from constants on each call, so
    /// changing the contact layout means editing the literals below.
    /// </summary>
    public class Contact : BaseEntity
    {
        /// <summary>
        /// None of the three parameters is read here, so a caller passing null or empty
        /// dictionaries gets the same single-entry list as any other caller.
        /// </summary>
        public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
        {
            // The name is an ordinary string, not an interpolated one, so "{Company}" stays in it
            // as literal text along with the dollar sign; this method does not substitute the
            // company argument into it.
            return new List<TableMetadata>
                {
                    new TableMetadata("{Company}$Contact")
                    {
                        // Every field in GetFields gives "Contacts" as its table name, the same
                        // text as this alias, so renaming it means renaming the first argument of
                        // each FieldMetadata as well.
                        Alias = "Contacts"
                    },
                };
        }

        /// <summary>
        /// Reads none of its parameters and returns a new list on every call, so a caller may
        /// change the list it gets without affecting later results.
        /// </summary>
        public override List<FieldMetadata> GetFields(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
        {
            // Each entry gives table alias, column name, display label and type; column names use
            // underscores where labels show other characters, as "Country_Region Code" is labelled
            // "Country/region code". The two List fields pair stored numbers with labels: Type
            // uses 0 and 1, while Correspondence Type starts at 1, so a stored 0 has no label in
            // that list.
            return new List<FieldMetadata>
                {
                    new FieldMetadata("Contacts", "No_", "Contact number", FieldType.String),
                    new FieldMetadata("Contacts", "Name", "Name", FieldType.String),
                    new FieldMetadata("Contacts", "Name 2", "Name 2", FieldType.String),
                    new FieldMetadata("Contacts", "Address", "Address line 1", FieldType.String),
                    new FieldMetadata("Contacts", "Address 2", "Address line 2", FieldType.String),
                    new FieldMetadata("Contacts", "City", "City", FieldType.String),
                    new FieldMetadata("Contacts", "Phone No_", "Phone number", FieldType.Phone),
                    new FieldMetadata("Contacts", "Territory Code", "Territory code", FieldType.String),
                    new FieldMetadata("Contacts", "Currency Code", "Currency code", FieldType.String),
                    new FieldMetadata("Contacts", "Language Code", "Language code", FieldType.String),
                    new FieldMetadata("Contacts", "Salesperson Code", "Salesperson code", FieldType.String),
                    new FieldMetadata("Contacts", "Country_Region Code", "Country/region code", FieldType.String),
                    new FieldMetadata("Contacts", "Last Date Modified", "Last modified date", FieldType.Date),
                    new FieldMetadata("Contacts", "Fax No_", "Fax number", FieldType.String),
                    new FieldMetadata("Contacts", "VAT Registration No_", "Tax registration number", FieldType.String),
                    new FieldMetadata("Contacts", "Post Code", "Postal code", FieldType.String),
                    new FieldMetadata("Contacts", "County", "State", FieldType.String),
                    new FieldMetadata("Contacts", "E-Mail", "Email", FieldType.Email),
                    new FieldMetadata("Contacts", "Home Page", "Home page", FieldType.URL),
                    new FieldMetadata("Contacts", "Type", "Type", FieldType.List)
                    {
                        ListItems = new List<FieldListItemMetadata>
                                    {
                                        new FieldListItemMetadata(0, "Company"),
                                        new FieldListItemMetadata(1, "Person"),
                                    }
                    },
                    new FieldMetadata("Contacts", "Company No_", "Company number", FieldType.String),
                    new FieldMetadata("Contacts", "Company Name", "Company name", FieldType.String),
                    new FieldMetadata("Contacts", "Lookup Contact No_", "Lookup contact number", FieldType.String),
                    new FieldMetadata("Contacts", "First Name", "First name", FieldType.String),
                    new FieldMetadata("Contacts", "Middle Name", "Middle name", FieldType.String),
                    new FieldMetadata("Contacts", "Surname", "Surname", FieldType.String),
                    new FieldMetadata("Contacts", "Job Title", "Job title", FieldType.String),
                    new FieldMetadata("Contacts", "Initials", "Initials", FieldType.String),
                    new FieldMetadata("Contacts", "Extension No_", "Extension number", FieldType.String),
                    new FieldMetadata("Contacts", "Mobile Phone No_", "Mobile phone number", FieldType.Phone),
                    new FieldMetadata("Contacts", "Organizational Level Code", "Organizational level code", FieldType.String),
                    new FieldMetadata("Contacts", "Exclude from Segment", "Exclude from segment", FieldType.String),
                    new FieldMetadata("Contacts", "External ID", "External ID", FieldType.String),
                    new FieldMetadata("Contacts", "Correspondence Type", "Correspondence type", FieldType.List)
                    {
                        ListItems = new List<FieldListItemMetadata>
                                    {
                                        new FieldListItemMetadata(1, "Hard copy"),
                                        new FieldListItemMetadata(2, "Email"),
                                        new FieldListItemMetadata(3, "Fax"),
                                    }
                    },
                    new FieldMetadata("Contacts", "Salutation Code", "Salutation code", FieldType.String),
                    new FieldMetadata("Contacts", "Last Time Modified", "Last modified time", FieldType.Time),
                    new FieldMetadata("Contacts", "E-Mail 2", "Email 2", FieldType.Email),
                    new FieldMetadata("Contacts", "Xrm Id", "XRM ID", FieldType.String)
                };
        }
    }
}
