/*
 * Exposes campaigns as the "campaign" entity. It uses the company's Campaign table, inner-joined
 * to salesperson and campaign-status tables, with fields drawn from all three aliases. The table
 * names keep the {Company} placeholder rather than a real company.
 */
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNavSql.Shared.Entities;

[Entity("campaign")]
public class Campaign : BaseEntity
{
	public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
	{
		return Task.FromResult(new EntityMetadata("campaign", "Campaigns", true, false));
	}

	public override List<TableMetadata> GetTables(string? company, Dictionary<string, string> service, Dictionary<string, string> credentials)
	{
		var tables = new List<TableMetadata>();

		tables.Add(new TableMetadata("{Company}$Campaign")
		           {
			           Alias = "Campaign"
		           });

		// Joins on the salesperson Code and the campaign's Salesperson Code column. Because the
		// join is inner, campaigns with no matching salesperson row drop out.
		tables.Add(new TableMetadata("{Company}$Salesperson_Purchaser", "Campaign", JoinMethod.InnerJoin, new[] { "Code", "Salesperson Code" })
		           {
			           Alias = "Salesperson"
		           });

		// Also inner: a campaign whose Status Code has no status row is excluded.
		tables.Add(new TableMetadata("{Company}$Campaign Status", "Campaign", JoinMethod.InnerJoin, new[] { "Code", "Status Code" })
		           {
			           Alias = "CampaignStatus"
		           });

		return tables;
	}

	public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
	{
		// The table values must match the aliases set in GetTables. Both Campaign and
		// CampaignStatus have a Description column, told apart by table and title. Only Campaign
		// fields are marked searchable.
		var fields = new List<FieldMetadata>()
		{
			new(table: "Campaign", name: "No_", title: "Number", FieldType.String, searchable: true),
			new(table: "Campaign", name: "Description", title: "Description", FieldType.String, searchable: true),
			new(table: "Campaign", name: "Starting Date", title: "Starting date", FieldType.Date, searchable: true),
			new(table: "Campaign", name: "Ending Date", title: "Ending date", FieldType.Date, searchable: true),
			new(table: "Campaign", name: "Status Code", title: "Status code", FieldType.String, searchable: true),
			new(table: "Campaign", name: "Salesperson Code", title: "Salesperson code", FieldType.String),
			new(table: "Campaign", name: "Last Date Modified", title: "Last date modified", FieldType.Date),
			new(table: "Campaign", name: "Global Dimension 1 Code", title: "Global dimension 1 code", FieldType.String),
			new(table: "Campaign", name: "Global Dimension 2 Code", title: "Global dimension 2 code", FieldType.String),

			new(table: "Salesperson", name: "Name", title: "Salesperson name", FieldType.String),
			new(table: "Salesperson", name: "Phone No_", title: "Salesperson phone", FieldType.String),
			new(table: "Salesperson", name: "E-Mail", title: "Salesperson email", FieldType.String),

			new(table: "CampaignStatus", name: "Description", title: "Status description", FieldType.String),
		};

		return Task.FromResult(fields);
	}
}
