namespace lanleRa.Microservice.Shared.Enums;

/// <summary>
/// The kind of metadata a MetadataRequest asks for. Plural and upper-case spellings are aliases of
/// the singular member.
/// </summary>
public enum MetadataType
{
    Connector,
    Entity,
    Field,
    Relationship,
    Action,
    Favorite,
    Company,
    Table,
    View,
    Environment,
    EnvironmentParameter,
    Form,
    DefaultAction,
    Widget,
    Script,
    EntityVariable,
    Page,
    Dependency,
    SetupParameter,
    User,
    Dimension,
    FiscalPeriod,
    UploadAction,
    QueryBuilderDependency,
    ActionReturnField,
    AiModel,
    AiModelInputField,
    AiModelOutputField,
    Webhook,
    Integration,
    IntegrationField,
    MessagingTemplate,
    MessagingTemplateField,
    AiDataSource,
    Cache,
    Queries,
    PHYSICALTABLE,
    PHYSICALVIEW,
    ATTRIBUTE,

    Entities = Entity,
    Fields = Field,
    Companies = Company,
    Tables = Table, TABLE = Table,
    Views = View,
}
