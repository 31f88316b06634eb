/*
 * Describes the contact entity to the connector: a descriptor, the SQL tables to read from and the
 * fields a caller may select. GetTables names the company's Contact table as the base, aliased
 * "Contacts". It joins five lookup tables to it, one each for salesperson, salutation, territory,
 * organizational level and currency. GetFields refers to those tables by alias, so each alias must
 * match the first argument of its FieldMetadata entries. Before building the field list, GetFields
 * reads the live column set of the Contact table. It uses that set only to decide whether to add
 * three columns that may be absent from a given database.
 */
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;
using Microsoft.Data.SqlClient;

namespace lanleRa.DynamicsNavSql.Shared.Entities;

/// <summary>
/// Represents the Contact entity, exposing contact numbers, names,
/// phone numbers, territory, salesperson, salutation, organizational level and currency details.
/// </summary>
[Entity("contact", false, false)]
public class Contact : BaseEntity
{
    /// <summary>
    /// Reads nothing from the request, so every call returns the same descriptor inside an already
    /// completed task. Its key "contact" matches the key in the Entity attribute.
    /// </summary>
    public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
    {
        var entityInfo = new EntityMetadata("contact", "Contacts", true, false);
        return Task.FromResult(entityInfo);
    }

    public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
    {
        // Table names carry a "{Company}" token before the "$" rather than a concrete company
        // name. Each joined entry pairs the lookup table's "Code" column with the Contacts column
        // that holds the code, for example Salesperson."Code" with Contacts."Salesperson Code".
        // Being left joins, they still return a contact whose code is blank or unmatched, with
        // that lookup's fields left empty.
        var tables = new List<TableMetadata>
        {
            new TableMetadata("{Company}$Contact")
            {
                // The base table's alias; all 35 fixed Contacts fields and the optional ones added
                // later name it as their table.
                Alias = "Contacts"
            },
            new TableMetadata("{Company}$Salesperson_Purchaser", "Contacts", JoinMethod.LeftJoin, [
                "Code",
                "Salesperson Code"
            ])
            {
                Alias = "Salesperson"
            },
            new TableMetadata("{Company}$Salutation", "Contacts", JoinMethod.LeftJoin, [
                "Code",
                "Salutation Code"
            ])
            {
                Alias = "Salutation"
            },
            new TableMetadata("{Company}$Territory", "Contacts", JoinMethod.LeftJoin, [
                "Code",
                "Territory Code"
            ])
            {
                Alias = "Territory"
            },
            new TableMetadata("{Company}$Organizational Level", "Contacts", JoinMethod.LeftJoin, [
                "Code",
                "Organizational Level Code"
            ])
            {
                Alias = "OrganizationalLevel"
            },
            new TableMetadata("{Company}$Currency", "Contacts", JoinMethod.LeftJoin, [
                "Code",
                "Currency Code"
            ])
            {
                Alias = "Currency"
            }
        };

        return tables;
    }

    public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
    {
        var company = request.Company;
        var service = request.Service;
        var credentials = request.Credentials;
        // Fetches the column names of this company's Contact table. They are consulted only by the
        // three checks after the fixed list.
        var columns = BaseEntity.GetColumnSet(company, "Contact", service, credentials);

        // Column names use the SQL spelling, where "." and "/" from the labels become "_", as in
        // "No_" for the number or "Country_Region Code". The Type list numbers its items from 0
        // (Company, Person). Correspondence Type numbers its items from 1 to 3.
        var fieldInfo = new List<FieldMetadata>
        {
            new FieldMetadata("Contacts", "No_", "Contact number", FieldType.String, true) { },
            new FieldMetadata("Contacts", "Name", "Name", FieldType.String, true) { },
            new FieldMetadata("Contacts", "Name 2", "Name 2", FieldType.String, false) { },
            new FieldMetadata("Contacts", "Address", "Address line 1", FieldType.String, false) { },
            new FieldMetadata("Contacts", "Address 2", "Address line 2", FieldType.String, false) { },
            new FieldMetadata("Contacts", "City", "City", FieldType.String, false) { },
            new FieldMetadata("Contacts", "Phone No_", "Phone number", FieldType.Phone, true) { },
            new FieldMetadata("Contacts", "Territory Code", "Territory code", FieldType.String, false) { },
            new FieldMetadata("Contacts", "Currency Code", "Currency code", FieldType.String, false) { },
            new FieldMetadata("Contacts", "Language Code", "Language code", FieldType.String, false) { },
            new FieldMetadata("Contacts", "Salesperson Code", "Salesperson code", FieldType.String, false) { },
            new FieldMetadata("Contacts", "Last Date Modified", "Last modified date", FieldType.Date, false) { },
            new FieldMetadata("Contacts", "Fax No_", "Fax number", FieldType.String, false) { },
            new FieldMetadata("Contacts", "VAT Registration No_", "Tax registration number", FieldType.String, false) { },
            new FieldMetadata("Contacts", "Post Code", "Postal code", FieldType.String, false) { },
            new FieldMetadata("Contacts", "County", "State", FieldType.String, false) { },
            new FieldMetadata("Contacts", "E-Mail", "Email", FieldType.Email, true) { },
            new FieldMetadata("Contacts", "Home Page", "Home page", FieldType.Url, false) { },
            new FieldMetadata("Contacts", "Type", "Type", FieldType.List, false) { ListItems = [
                new FieldListItemMetadata(0, "Company"),
                new FieldListItemMetadata(1, "Person")
            ] },
            new FieldMetadata("Contacts", "Company No_", "Company number", FieldType.String, false) { },
            new FieldMetadata("Contacts", "Company Name", "Company name", FieldType.String, true) { },
            new FieldMetadata("Contacts", "Lookup Contact No_", "Lookup contact number", FieldType.String, false) { },
            new FieldMetadata("Contacts", "First Name", "First name", FieldType.String, false) { },
            new FieldMetadata("Contacts", "Middle Name", "Middle name", FieldType.String, false) { },
            new FieldMetadata("Contacts", "Surname", "Surname", FieldType.String, false) { },
            new FieldMetadata("Contacts", "Job Title", "Job title", FieldType.String, false) { },
            new FieldMetadata("Contacts", "Initials", "Initials", FieldType.String, false) { },
            new FieldMetadata("Contacts", "Extension No_", "Extension number", FieldType.String, false) { },
            new FieldMetadata("Contacts", "Mobile Phone No_", "Mobile phone number", FieldType.Phone, false) { },
            new FieldMetadata("Contacts", "Organizational Level Code", "Organizational level code", FieldType.String, false) { },
            new FieldMetadata("Contacts", "Exclude from Segment", "Exclude from segment", FieldType.String, false) { },
            new FieldMetadata("Contacts", "External ID", "External ID", FieldType.String, false) { },
            new FieldMetadata("Contacts", "Correspondence Type", "Correspondence type", FieldType.List, false) { ListItems = [
                new FieldListItemMetadata(1, "Hard copy"),
                new FieldListItemMetadata(2, "Email"),
                new FieldListItemMetadata(3, "Fax"),
            ] },
            new FieldMetadata("Contacts", "Salutation Code", "Salutation code", FieldType.String, false) { },
            new FieldMetadata("Contacts", "Last Time Modified", "Last modified time", FieldType.Time, false) { },
            new FieldMetadata("Salesperson", "Name", "Salesperson name", FieldType.String, false) { },
            new FieldMetadata("Salesperson", "E-Mail", "Salesperson email", FieldType.Email, false) { },
            new FieldMetadata("Salesperson", "Phone No_", "Salesperson phone", FieldType.Phone, false) { },
            new FieldMetadata("Salutation", "Description", "Salutation description", FieldType.String, false) { },
            new FieldMetadata("Territory", "Name", "Territory name", FieldType.String, false) { },
            new FieldMetadata("OrganizationalLevel", "Description", "Organizational level description", FieldType.String, false) { },
            new FieldMetadata("Currency", "Description", "Currency description", FieldType.String, false) { }
        };

        // Each optional field is added only when its column exists in this company's table. The
        // returned list thus names only columns the table has, and a missing one is simply left
        // out.
        if (columns.Contains("Country_Region Code"))
        {
            fieldInfo.Add(new FieldMetadata("Contacts", "Country_Region Code", "Country/region code", FieldType.String, false) {  });
        }
        if (columns.Contains("E-Mail 2"))
        {
            fieldInfo.Add(new FieldMetadata("Contacts", "E-Mail 2", "Email 2", FieldType.Email, false) {  });
        }
        // Added last, like the other optional fields, so they appear after the joined lookup
        // fields in the returned order.
        if (columns.Contains("Xrm Id"))
        {
            fieldInfo.Add(new FieldMetadata("Contacts", "Xrm Id", "XRM ID", FieldType.String, false) {  });
        }

        // Wrapped in a completed task because the list is built synchronously.
        return Task.FromResult(fieldInfo);
    }
}
