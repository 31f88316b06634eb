/*
 * Describes an employee data source as metadata: one employee table with two lookup tables joined
 * to it, and the columns a caller can pick from them, each with a display label and type.
 * GetTables and GetFields are linked through table aliases. Each field names the alias of the
 * table it comes from, so "Employees", "CauseOfInactivity" and "GroundsForTermination" must be
 * spelled the same in both methods. Both methods build a new list on each call, so a caller can
 * change a result without affecting later calls.
 */
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Response;
using System.Collections.Generic;

namespace lanleRa.DynamicsNAV.Shared.Entities
{
	/// <summary>
	/// Overrides the table and field hooks of BaseEntity and declares no state of its own.
	/// </summary>
	public class Employee : BaseEntity
	{
		/// <summary>
		/// Returns the root table first, then the two lookup tables; each lookup entry names
		/// "Employees" as its join target, and that table is already in the list ahead of it.
		/// </summary>
		public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
		{
			var tables = new List<TableMetadata>();
			// The root table has no join and takes the alias "Employees", which both joins below
			// and most fields refer to; its name is passed with the literal {Company} token in it.
			tables.Add(new TableMetadata("{Company}$Employee")
			{
				Alias = "Employees"
			});
			// Left join from Employees on the pair "Code" of the lookup table and "Cause of
			// Inactivity Code" of the employee, so an employee with no matching cause code is
			// still returned, with an empty description.
			tables.Add(new TableMetadata("{Company}$Cause of Inactivity", "Employees", JoinMethod.LeftJoin, new string[] { "Code", "Cause of Inactivity Code" }) 
			{
				// This alias is what the first "Description" field in GetFields names, which keeps
				// it apart from the other lookup's column of the same name.
				Alias = "CauseOfInactivity"
			});
			// Same left-join pattern, matching the lookup's "Code" to the employee's "Grounds for
			// Term_ Code"; that shortened column name is written the same way here and in
			// GetFields.
			tables.Add(new TableMetadata("{Company}$Grounds for Termination", "Employees", JoinMethod.LeftJoin, new string[] { "Code", "Grounds for Term_ Code" })
			{
				Alias = "GroundsForTermination"
			});
			return tables;
		}

		/// <summary>
		/// Lists every selectable column as table alias, source column name, label, type and a
		/// flag. The second argument keeps the underscore spellings of the source columns, while
		/// the third is the text shown to users.
		/// </summary>
		public override List<FieldMetadata> GetFields(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
		{
			// For ListItem fields, a stored integer maps to a label: a Status of 2 shows as
			// "Terminated", a Gender of 1 as "Female", and an Application Method of 1 as "Apply to
			// oldest".
			return new List<FieldMetadata>()
				{
					new FieldMetadata("Employees", "No_", "Employee number", FieldType.String, false),
					new FieldMetadata("Employees", "First Name", "First name", FieldType.String, false),					
					new FieldMetadata("Employees", "Middle Name", "Middle name", FieldType.String, false),
					new FieldMetadata("Employees", "Last Name", "Last name", FieldType.String, false),
					new FieldMetadata("Employees", "Initials", "Initials", FieldType.String, false),
					new FieldMetadata("Employees", "Job Title", "Job title", FieldType.String, false),
					new FieldMetadata("Employees", "Address", "Address line 1", FieldType.String, false),
					new FieldMetadata("Employees", "Address 2", "Address line 2", FieldType.String, false),
					new FieldMetadata("Employees", "City", "City", FieldType.String, false),
					new FieldMetadata("Employees", "Post Code", "Postal code", FieldType.String, false),
					new FieldMetadata("Employees", "County", "State", FieldType.String, false),
					new FieldMetadata("Employees", "Phone No_", "Phone number", FieldType.PhoneNumber, false),
					new FieldMetadata("Employees", "Mobile Phone No_", "Mobile phone number", FieldType.PhoneNumber, false),
					new FieldMetadata("Employees", "E-Mail", "Email", FieldType.EmailAddress, false),
					new FieldMetadata("Employees", "Alt_ Address Code", "Alt. address code", FieldType.String, false),
					new FieldMetadata("Employees", "Alt_ Address Start Date", "Alt. address start date", FieldType.Date, false),
					new FieldMetadata("Employees", "Alt_ Address End Date", "Alt. address end date", FieldType.Date, false),
					new FieldMetadata("Employees", "Birth Date", "Birth date", FieldType.Date, false),
					new FieldMetadata("Employees", "Social Security No_", "Social security number", FieldType.String, false),
					new FieldMetadata("Employees", "Union Code", "Union code", FieldType.String, false),
					new FieldMetadata("Employees", "Union Membership No_", "Union membership number", FieldType.String, false),
					new FieldMetadata("Employees", "Gender", "Gender", FieldType.ListItem, false)
						{
							ListItems = new List<FieldListItemMetadata>
							{
								new FieldListItemMetadata(1, "Female"),
								new FieldListItemMetadata(2, "Male")
							}
						},
					new FieldMetadata("Employees", "Country_Region Code", "Country/region code", FieldType.String, false),
					new FieldMetadata("Employees", "Manager No_", "Manager number", FieldType.String, false),
					new FieldMetadata("Employees", "Emplymt_ Contract Code", "Employment contract code", FieldType.String, false),
					new FieldMetadata("Employees", "Statistics Group Code", "Statistics group code", FieldType.String, false),
					new FieldMetadata("Employees", "Employment Date", "Employment date", FieldType.Date, false),
					new FieldMetadata("Employees", "Status", "Status", FieldType.ListItem, false)
						{
							ListItems = new List<FieldListItemMetadata>
							{
								new FieldListItemMetadata(0, "Active"),
								new FieldListItemMetadata(1, "Inactive"),
								new FieldListItemMetadata(2, "Terminated")
							}
						},
					new FieldMetadata("Employees", "Inactive Date", "Inactive date", FieldType.Date, false),
					new FieldMetadata("Employees", "Cause of Inactivity Code", "Cause of inactivity code", FieldType.String, false),
					new FieldMetadata("Employees", "Termination Date", "Termination date", FieldType.Date, false),
					new FieldMetadata("Employees", "Grounds for Term_ Code", "Grounds for termination code", FieldType.String, false),
					new FieldMetadata("Employees", "Global Dimension 1 Code", "Global dimension code 1", FieldType.String, false),
					new FieldMetadata("Employees", "Global Dimension 2 Code", "Global dimension code 2", FieldType.String, false),
					new FieldMetadata("Employees", "Resource No_", "Resource number", FieldType.String, false),
					new FieldMetadata("Employees", "Last Date Modified", "Last modified date", FieldType.Date, false),
					new FieldMetadata("Employees", "Extension", "Extension", FieldType.String, false),
					new FieldMetadata("Employees", "Fax No_", "Fax number", FieldType.String, false),
					new FieldMetadata("Employees", "Company E-Mail", "Company email", FieldType.EmailAddress, false),
					new FieldMetadata("Employees", "Title", "Title", FieldType.String, false),
					new FieldMetadata("Employees", "Salespers__Purch_ Code", "Salesperson/purchaser code", FieldType.String, false),
					new FieldMetadata("Employees", "Last Modified Date Time", "Last modified time", FieldType.DateTime, false),
					new FieldMetadata("Employees", "Employee Posting Group", "Employee posting group", FieldType.String, false),
					new FieldMetadata("Employees", "Bank Branch No_", "Bank branch number", FieldType.String, false),
					new FieldMetadata("Employees", "Bank Account No_", "Bank account number", FieldType.String, false),
					new FieldMetadata("Employees", "IBAN", "IBAN", FieldType.String, false),
					new FieldMetadata("Employees", "SWIFT Code", "SWIFT code", FieldType.String, false),
					new FieldMetadata("Employees", "Application Method", "Applicaton method", FieldType.ListItem, false)
						{
							ListItems = new List<FieldListItemMetadata>
							{
								new FieldListItemMetadata(0, "Manual"),
								new FieldListItemMetadata(1, "Apply to oldest")
							}
						},
					new FieldMetadata("Employees", "Cost Center Code", "Cost center code", FieldType.String, false),
					new FieldMetadata("Employees", "Cost Object Code", "Cost object code", FieldType.String, false),
					new FieldMetadata("Employees", "Id", "Id", FieldType.String, false),
					new FieldMetadata("CauseOfInactivity", "Description", "Cause of inactivity description", FieldType.String, false),
					new FieldMetadata("GroundsForTermination", "Description", "Grounds for termination description", FieldType.String, false)
				};
		}
	}
}
