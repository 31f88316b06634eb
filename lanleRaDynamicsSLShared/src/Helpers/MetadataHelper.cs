using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsSL.Shared.Helpers;

public static class MetadataHelper
{
    /// <summary>
    /// Everything is read from the databases' own catalogs; path is not used. Companies come from the
    /// system database's Company table, quick queries (Entities) are the views of the companies'
    /// application databases, Tables and Views list the database named by Company, and Fields are the
    /// columns of the Entity table or view in the Company's database.
    /// </summary>
    public static Task<object> GetMetadata(string? path, MetadataRequest request) => Task.FromResult<object>(request.Type switch
    {
        MetadataType.Companies => new CompanyMetadataResponse { Companies = GetCompanies(request) },
        MetadataType.Entities => new EntityMetadataResponse
        {
            Entities = [.. GetCompanies(request).Select(company => company.Database.Split(':')[0]).Distinct(StringComparer.OrdinalIgnoreCase)
                .SelectMany(database => GetObjects(request, database, false, true)).DistinctBy(entity => entity.Entity, StringComparer.OrdinalIgnoreCase)],
        },
        // As in the NAV helpers, views are left out only when IncludeViews is exactly false.
        MetadataType.Tables => new EntityMetadataResponse { Entities = GetObjects(request, request.Company, true, request.IncludeViews != false) },
        MetadataType.Views => new EntityMetadataResponse { Entities = GetObjects(request, request.Company, false, true) },
        MetadataType.Fields => new FieldMetadataResponse { Fields = GetFields(request) },
        _ => throw new NotSupportedException("Dynamics SL has no " + request.Type + " metadata"),
    });

    /// <summary>
    /// One company per Company row: its name, and as Database the key "application database:company
    /// id", whose parts the program reads apart.
    /// </summary>
    private static List<CompanyMetadata> GetCompanies(MetadataRequest request) =>
        [.. DatabaseHelper.Rows(null, request, "select CpnyID, CpnyName, DatabaseName from Company order by CpnyID")
            .Select(row => new CompanyMetadata(row[1], row[2] + ":" + row[0]) { CompanyId = row[0] })];

    private static List<EntityMetadata> GetObjects(MetadataRequest request, string database, bool tables, bool views) =>
        [.. DatabaseHelper.Rows(database, request, "select name from sys.objects where (type = 'U' and @tables = 1) or (type = 'V' and @views = 1) order by name",
                ("@tables", tables), ("@views", views))
            .Select(row => new EntityMetadata(row[0], row[0]))];

    private static List<FieldMetadata> GetFields(MetadataRequest request)
    {
        using var db = DatabaseHelper.GetSqlConnection(request.Company, request.Service, request.Credentials);
        return [.. DatabaseHelper.Columns(db, request.Entity).Select(row => new FieldMetadata(row[0], row[0], DatabaseHelper.GetFieldType(int.Parse(row[1]))))];
    }
}
