using Bugsnag;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsGp.Shared.Helpers;

public static class MetadataHelper
{
    /// <summary>
    /// The attachment list: one row per attached file, with the columns the program's attachment
    /// copy reads from GP's attachment tables, less the file contents.
    /// </summary>
    internal const string AttachmentEntity = "cmp-attachment";

    internal const string AttachmentScript = "select coAttachmentItems.Attachment_ID as FileId, coAttachmentItems.fileName, CO00105.FileType " +
        "from coAttachmentItems inner join CO00105 on CO00105.Attachment_ID = coAttachmentItems.Attachment_ID";

    /// <summary>
    /// Companies come from SY01500 in the system database, each with the database named by its
    /// INTERID. Entities are the tables of the company databases ("entity-" + name), led by the
    /// attachment list when a company has GP's attachment table. Tables ("table-" + name), views
    /// ("view-" + name) and fields are read from the database the request's Company names. An
    /// entity id of no such form, or another type, gives null; errors go to Bugsnag and are rethrown.
    /// </summary>
    public static object GetMetadata(MetadataRequest request, IClient bugsnag)
    {
        var (service, credentials) = (request.Service, request.Credentials);
        try
        {
            switch (request.Type)
            {
                case MetadataType.Companies:
                    return GetCompanies(service, credentials);
                case MetadataType.Entities:
                    var tables = GetCompanies(service, credentials).Companies
                        .SelectMany(company => DatabaseHelper.GetObjects(company.Database, service, credentials, "U"))
                        .Distinct(StringComparer.OrdinalIgnoreCase).Order(StringComparer.OrdinalIgnoreCase).ToList();
                    var entities = tables.Select(table => new EntityMetadata("entity-" + table, table)).ToList();
                    if (tables.Contains("coAttachmentItems", StringComparer.OrdinalIgnoreCase))
                    {
                        entities.Insert(0, new EntityMetadata(AttachmentEntity, "Attachments"));
                    }

                    return new EntityMetadataResponse { Entities = entities };
                case MetadataType.Tables:
                case MetadataType.Views:
                    var prefix = request.Type == MetadataType.Tables ? "table-" : "view-";
                    return new EntityMetadataResponse
                    {
                        Entities = DatabaseHelper.GetObjects(request.Company, service, credentials, request.Type == MetadataType.Tables ? "U" : "V")
                            .Select(table => new EntityMetadata(prefix + table, table)).ToList(),
                    };
                case MetadataType.Fields:
                    if (request.Entity == AttachmentEntity)
                    {
                        return new FieldMetadataResponse
                        {
                            Fields = [new(AttachmentEntity, "FileId", "FileId"), new(AttachmentEntity, "fileName", "fileName"), new(AttachmentEntity, "FileType", "FileType")],
                        };
                    }

                    var name = DatabaseHelper.GetObjectName(request.Entity);
                    if (name == null)
                    {
                        return null;
                    }

                    // An entity stands for its table in every company; asked without a company, its
                    // fields come from the first company that has the table.
                    var databases = string.IsNullOrEmpty(request.Company) && request.Entity.StartsWith("entity-", StringComparison.Ordinal)
                        ? GetCompanies(service, credentials).Companies.Select(company => company.Database)
                        : new[] { request.Company };
                    return new FieldMetadataResponse
                    {
                        Fields = databases.Select(database => DatabaseHelper.GetFields(database, service, credentials, name)).FirstOrDefault(fields => fields.Count > 0) ?? [],
                    };
                default:
                    return null;
            }
        }
        catch (Exception ex)
        {
            bugsnag?.Notify(ex);
            throw;
        }
    }

    private static CompanyMetadataResponse GetCompanies(Dictionary<string, string> service, Dictionary<string, string> credentials) => new()
    {
        // GP pads its char columns, so names and database names are trimmed.
        Companies = DatabaseHelper.Read(null, service, credentials, "select CMPANYID, CMPNYNAM, INTERID from SY01500 order by CMPANYID",
            reader => new CompanyMetadata(reader["CMPNYNAM"].ToString().Trim(), reader["INTERID"].ToString().Trim()) { CompanyId = reader["CMPANYID"].ToString() }),
    };
}
