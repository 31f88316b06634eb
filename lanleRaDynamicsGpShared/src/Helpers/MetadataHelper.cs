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
    /// The GP lists: each id reads the table or view that the program's split field for it names
    /// ("gl-account-transaction" splits on svGLTrx.TRXDATE, so it reads svGLTrx); a line list
    /// reads its header's object.
    /// </summary>
    internal static readonly (string Entity, string Name, string Table)[] Lists =
    [
        ("gl-account-transaction", "Account transactions", "svGLTrx"),
        ("gl-bank-deposit", "Bank deposits", "CM10100"),
        ("gl-bank-transaction", "Bank transactions", "svBankTrx"),
        ("pa-billing", "Project billings", "paBilling"),
        ("pa-change-order", "Project change orders", "paChangeOrder"),
        ("pa-equipment-log-line", "Project equipment log lines", "paEquipmentLog"),
        ("pa-equipment-log", "Project equipment logs", "paEquipmentLog"),
        ("pa-iv-transfer", "Project inventory transfers", "paInventoryTransfer"),
        ("iv-purchase-receipt", "Purchase receipts", "IV10200"),
        ("iv-inventory-transaction", "Inventory transactions", "svIVTrx"),
        ("pa-misc-log-line", "Project miscellaneous log lines", "paMiscLog"),
        ("pa-misc-log", "Project miscellaneous logs", "paMiscLog"),
        ("pm-payables-dist", "Payables distributions", "PmTrx"),
        ("pm-payables-trx", "Payables transactions", "svPMTrx"),
        ("pm-purchase-order-line", "Purchase order lines", "svPopHeader"),
        ("pm-purchase-order", "Purchase orders", "svPOPTrx"),
        ("rm-trx-dist", "Receivables distributions", "RmTrx"),
        ("rm-trx", "Receivables transactions", "svRMTrx"),
        ("pm-receivings-trx-line", "Receivings transaction lines", "svReceivingLine"),
        ("pm-receivings-trx", "Receivings transactions", "svReceivingTrx"),
        ("srv-rma-line", "RMA lines", "srvRmaLine"),
        ("srv-rma", "RMAs", "srvRma"),
        ("srv-rtv-line", "RTV lines", "srvRtvLine"),
        ("srv-rtv", "RTVs", "srvRtv"),
        ("rm-sales-line-item", "Sales line items", "svSOPTrx"),
        ("rm-sales-trx", "Sales transactions", "svSOPTrx"),
        ("pa-timesheet-line", "Project timesheet lines", "paTimesheet"),
        ("pa-timesheet", "Project timesheets", "paTimesheet"),
        ("srv-work-order", "Service work orders", "SVC06100"),
    ];

    /// <summary>
    /// Companies come from SY01500 in the system database, each with the database named by its
    /// INTERID. Entities are the lists whose table or view a company database has, led by the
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
                    var objects = GetCompanies(service, credentials).Companies
                        .SelectMany(company => DatabaseHelper.GetObjects(company.Database, service, credentials, "U")
                            .Concat(DatabaseHelper.GetObjects(company.Database, service, credentials, "V")))
                        .ToHashSet(StringComparer.OrdinalIgnoreCase);
                    var entities = Lists.Where(list => objects.Contains(list.Table)).Select(list => new EntityMetadata(list.Entity, list.Name)).ToList();
                    if (objects.Contains("coAttachmentItems"))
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

                    // A list stands for its table or view in every company; asked without a company,
                    // its fields come from the first company that has it.
                    var databases = string.IsNullOrEmpty(request.Company) && Lists.Any(list => list.Entity == request.Entity)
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
