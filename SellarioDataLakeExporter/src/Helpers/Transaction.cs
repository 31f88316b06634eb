using lanleRa.Microservice.Shared.Response;

namespace Sellario.DataLakeExporter.Helpers;

/// <summary>
/// Represents a transaction to be processed
/// </summary>
public class Transaction
{
    /// <summary>
    /// Represents a transaction to be processed
    /// </summary>
    /// <param name="type"></param>
    /// <param name="company"></param>
    /// <param name="entity"></param>
    /// <param name="splitField"></param>
    public Transaction(EntityType type, CompanyMetadata company, EntityMetadata entity, string splitField, string fileType)
    {
        Type = type;
        Company = company;
        EntityMetadata = entity;
        State = TransactionState.Pending;
        RowsCopied = 0;
        BytesUploaded = 0;
        Error = null;
        // Only entity transactions ask for an Sellario entity. Tables and views never do.
        CreateSellarioEntity = Type == EntityType.Entity;
        Folder = FileHelper.GetFolderName(company.Database);
        LocalFilename = FileHelper.GetFilename(Folder, entity.Entity, fileType);
        // The blob path is the local path relative to "data", with forward slashes. For example,
        // data\db\x.csv becomes db/x.csv.
        BlobFilename = Path.GetRelativePath("data", LocalFilename).Replace("\\", "/");
        SplitField = splitField;
        FileType = fileType;
    }

    /// <summary>
    /// Represents a transaction to be processed
    /// </summary>
    /// <param name="type"></param>
    /// <param name="database"></param>
    /// <param name="entity"></param>
    public Transaction(EntityType type, string database, EntityMetadata entity, string fileType)
    {
        // This constructor is used for tables and views. It does not set Company or SplitField, so
        // Company stays null even though it is typed as non-nullable.
        Type = type;
        Database = database;
        EntityMetadata = entity;
        State = TransactionState.Pending;
        RowsCopied = 0;
        BytesUploaded = 0;
        Error = null;
        CreateSellarioEntity = Type == EntityType.Entity;
        Folder = FileHelper.GetFolderName(database);
        LocalFilename = FileHelper.GetFilename(Folder, entity.Entity, fileType);
        BlobFilename = Path.GetRelativePath("data", LocalFilename).Replace("\\", "/");
        FileType = fileType;
    }

    public EntityMetadata EntityMetadata { get; set; }
    /// <summary>
    /// Friendly name (if available)
    /// </summary>
    public string Name => EntityMetadata.Name;
    /// <summary>
    /// Physical entity name
    /// </summary>
    public string Entity => EntityMetadata.Entity;
    /// <summary>
    /// Folder
    /// </summary>
    public string? Folder { get; set; }
    /// <summary>
    /// The name as it should exist in local storage
    /// </summary>
    public string? LocalFilename { get; set; }
    /// <summary>
    /// The name to store in the blob container
    /// </summary>
    public string? BlobFilename { get; set; }
    /// <summary>
    /// The name of the field to use to create data lake hierarchy
    /// </summary>
    public string? SplitField { get; set; }
    /// <summary>
    /// Company details for the company to copy from
    /// </summary>
    public CompanyMetadata Company { get; set; }
    /// <summary>
    /// Database for the table/view to copy from
    /// </summary>
    public string? Database { get; set; }
    /// <summary>
    /// The type of transaction
    /// </summary>
    public EntityType Type { get; set; }
    /// <summary>
    /// SQL to use for the transaction
    /// </summary>
    public string? Sql { get; set; }
    /// <summary>
    /// The state of the transaction
    /// </summary>
    public TransactionState State { get; set; }
    /// <summary>
    /// The status of the transaction
    /// </summary>
    public TransactionStatus Status
    {
        get
        {
            // The switch has no default arm, so a state that isn't listed throws at runtime.
            // Copying and Uploading are both reported as Pending.
            return State switch
            {
                TransactionState.Pending => TransactionStatus.Pending,
                TransactionState.Copying => TransactionStatus.Pending,
                TransactionState.Uploading => TransactionStatus.Pending,
                TransactionState.NoData => TransactionStatus.NoData,
                TransactionState.NoFields => TransactionStatus.NoFields,
                TransactionState.UploadError => TransactionStatus.Failed,
                TransactionState.CopyError => TransactionStatus.Failed,
                TransactionState.CreateSellarioEntityError => TransactionStatus.Failed,
                TransactionState.Success => TransactionStatus.Succeeded,
            };
        }
    }
    /// <summary>
    /// String of the exception that arises from copying, exporting, or uploading data
    /// </summary>
    public string? Error { get; set; }
    /// <summary>
    /// When the copy command started
    /// </summary>
    public DateTime? CopyStarted { get; set; }
    /// <summary>
    /// When the copy command ended
    /// </summary>
    public DateTime? CopyEnded { get; set; }
    /// <summary>
    /// When the upload command started
    /// </summary>
    public DateTime? UploadStarted { get; set; }
    /// <summary>
    /// When the upload command ended
    /// </summary>
    public DateTime? UploadEnded { get; set; }
    /// <summary>
    /// The rows copied in the copy command
    /// </summary>
    public long RowsCopied { get; set; }
    /// <summary>
    /// The rows bytes uploaded in the upload command
    /// </summary>
    public long BytesUploaded { get; set; }
    /// <summary>
    /// Determines if a Sellario entity should be created for the transaction
    /// </summary>
    public bool CreateSellarioEntity { get; set; }
    /// <summary>
    /// File type to use when copying data
    /// </summary>
    public string FileType { get; set; }

    /// <summary>
    /// Creates a progress report to report the amount of data copied
    /// </summary>
    /// <param name="progress"></param>
    public Progress<long> CreateRowsCopiedProgress(ProgressUI progress)
    {
        // Progress<T> calls back on the context where it was created, so create it on the UI
        // thread if the UI update needs to run there.
        return new Progress<long>(value =>
        {
            RowsCopied = value;
            progress.UpdateRowsCopied(value);
        });
    }

    /// <summary>
    /// Creates a progress report to report the amount of data uploaded
    /// </summary>
    /// <param name="progress"></param>
    /// <param name="filename"></param>
    public Progress<long> CreateBytesUploadedProgress(ProgressUI progress, string filename)
    {
        // The file length is read once, when the reporter is created, so the file must already
        // exist at that point.
        var total = new FileInfo(filename).Length;
        return new Progress<long>(value =>
        {
            BytesUploaded = value;
            progress.UpdateBytesUploaded(value);
        });
    }

}
