namespace lanleRa.Microservice.Shared.Response;

public class EntityMetadataResponse : BaseResponse
{
    public List<EntityMetadata> Entities { get; set; } = [];
}

public class FieldMetadataResponse : BaseResponse
{
    public List<FieldMetadata> Fields { get; set; } = [];
}

public class RelationshipMetadata
{
}

public class RelationshipMetadataResponse : BaseResponse
{
    public List<RelationshipMetadata> Relationships { get; set; } = [];
}

public class ActionMetadata
{
}

public class ActionMetadataResponse : BaseResponse
{
    public List<ActionMetadata> Actions { get; set; } = [];
}

public class FavoriteMetadata
{
}

public class FavoriteMetadataResponse : BaseResponse
{
    public List<FavoriteMetadata> Favorites { get; set; } = [];
}

public class MessagingTemplateMetadataResponse : BaseResponse
{
    public List<string> Templates { get; set; } = [];
}

public class MessagingTemplateFieldMetadataResponse : BaseResponse
{
    public List<FieldMetadata> Fields { get; set; } = [];
}

public class ConnectorMetadataResponse : BaseResponse
{
    public string Name { get; set; }
    public bool HasCompanies { get; set; }
    public bool HasDefaultEntities { get; set; }
}

public class AiModelMetadata
{
    public string Name { get; set; }
    public string ApiName { get; set; }
}

public class AiModelMetadataResponse : BaseResponse
{
    public List<AiModelMetadata> Models { get; set; } = [];
}

public class CompanyMetadataResponse : BaseResponse
{
    public List<CompanyMetadata> Companies { get; set; } = [];
}

public class TableMetadataResponse : BaseResponse
{
    public List<TableMetadata> Tables { get; set; } = [];
}

public class ViewMetadataResponse : BaseResponse
{
}

public class ConnectorAppEnvironmentMetadataResponse : BaseResponse
{
}

public class ConnectorAppEnvironmentParameterMetadataResponse : BaseResponse
{
}

public class FormMetadataResponse : BaseResponse
{
}

public class DefaultActionMetadataResponse : BaseResponse
{
}

public class ScriptMetadataResponse : BaseResponse
{
}

public class DependencyMetadataResponse : BaseResponse
{
}

public class SettingMetadataResponse : BaseResponse
{
}

public class UserMetadataResponse : BaseResponse
{
}

public class DimensionMetadataResponse : BaseResponse
{
}

public class FiscalYearMetadataResponse : BaseResponse
{
}

public class AiModelOutputFieldMetadataResponse : BaseResponse
{
}

public class WebhookMetadataResponse : BaseResponse
{
}

public class IntegrationMetadataResponse : BaseResponse
{
}

public class IntegrationFieldMetadataResponse : BaseResponse
{
}

public class AiDataSourceMetadataResponse : BaseResponse
{
}
