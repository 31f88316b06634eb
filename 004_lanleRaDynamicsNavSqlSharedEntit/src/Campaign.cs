using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNavSql.Shared.Entities;

/// <summary>
/// The entity is declared without companies, but its table names still contain the {Company}
/// placeholder.
/// </summary>
[Entity("campaign")]
public class Campaign : BaseEntity
{
	public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
	{
		return Task.FromResult(new EntityMetadata("campaign", "Campaigns", true, false));
	}

	/// <summary>
	/// Campaign is the root table. The salesperson and status tables are joined to it by alias.
	/// </summary>
	public override List<TableMetadata> GetTables(string? company, Dictionary<string, string> service, Dictionary<string, string> credentials)
	{
		var tables = new List<TableMetadata>();

		tables.Add(new TableMetadata("{Company}$Campaign")
		           {
			           Alias = "Campaign"
		           });

		// Inner join, so campaigns with no matching salesperson row are left out of the results.
		tables.Add(new TableMetadata("{Company}$Salesperson_Purchaser", "Campaign", JoinMethod.InnerJoin, new[] { "Code", "Salesperson Code" })
		           {
			           // The field definitions in GetFields refer to this alias by name.
			           Alias = "Salesperson"
		           });

		// Inner join, so campaigns whose status code has no matching status row are also dropped.
		tables.Add(new TableMetadata("{Company}$Campaign Status", "Campaign", JoinMethod.InnerJoin, new[] { "Code", "Status Code" })
		           {
			           // Matches the "CampaignStatus" table name used in GetFields.
			           Alias = "CampaignStatus"
		           });

		return tables;
	}

	/// <summary>
	/// Each field's table value must equal one of the aliases from GetTables. This list has no
	/// dimension fields.
	/// </summary>
	public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
	{
		var fields = new List<FieldMetadata>()
		{
			new(alias: "Campaign", field: "No_", caption: "Number", FieldType.String, visible: true),
			new(alias: "Campaign", field: "Description", caption: "Description", FieldType.String, visible: true),
			new(alias: "Campaign", field: "Starting Date", caption: "Starting date", FieldType.Date, visible: true),
			new(alias: "Campaign", field: "Ending Date", caption: "Ending date", FieldType.Date, visible: true),
			new(alias: "Campaign", field: "Status Code", caption: "Status code", FieldType.String, visible: true),
			new(alias: "Campaign", field: "Salesperson Code", caption: "Salesperson code", FieldType.String),
			new(alias: "Campaign", field: "Last Date Modified", caption: "Last date modified", FieldType.Date),
			new(alias: "Campaign", field: "Global Dimension 1 Code", caption: "Global dimension 1 code", FieldType.String),
			new(alias: "Campaign", field: "Global Dimension 2 Code", caption: "Global dimension 2 code", FieldType.String),

			new(alias: "Salesperson", field: "Name", caption: "Salesperson name", FieldType.String),
			new(alias: "Salesperson", field: "Phone No_", caption: "Salesperson phone", FieldType.String),
			new(alias: "Salesperson", field: "E-Mail", caption: "Salesperson email", FieldType.String),

			new(alias: "CampaignStatus", field: "Description", caption: "Status description", FieldType.String),
		};

		return Task.FromResult(fields);
	}
}
