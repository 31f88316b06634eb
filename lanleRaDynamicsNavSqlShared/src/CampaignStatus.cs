/*
 * Exposes the company's Campaign Status table alone as the "campaign-status" entity, with no
 * joins. Its two fields, Code and Description, are both searchable.
 */
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNavSql.Shared.Entities;

[Entity("campaign-status")]
public class CampaignStatus : BaseEntity
{
	public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
	{
		return Task.FromResult(new EntityMetadata("campaign-status", "Campaign statuses", true, false));
	}

	public override List<TableMetadata> GetTables(string? company, Dictionary<string, string> service, Dictionary<string, string> credentials)
	{
		var tables = new List<TableMetadata>();

		tables.Add(new TableMetadata("{Company}$Campaign Status")
		           {
			           Alias = "CampaignStatus"
		           });

		return tables;
	}

	public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
	{
		// The table value "CampaignStatus" must equal the alias set in GetTables.
		var fields = new List<FieldMetadata>()
		{
			new(table: "CampaignStatus", name: "Code", title: "Code", FieldType.String, searchable: true),
			new(table: "CampaignStatus", name: "Description", title: "Description", FieldType.String, searchable: true),
		};

		return Task.FromResult(fields);
	}
}
