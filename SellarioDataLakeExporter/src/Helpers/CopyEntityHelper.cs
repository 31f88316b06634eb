/*
 * Exports a batch of transactions one after another, each going from connector field metadata to a
 * local CSV or Parquet file, an optional CSV split, blob upload, local cleanup and optional
 * registration in Sellario. The Sellario entity list and company-name list are loaded once per
 * batch and shared by all transactions; creation steps append to them, so later transactions with
 * the same API name or company skip re-creation. Each transaction's outcome is held in its State
 * and Error, and the progress UI is told of every phase. Per-transaction folders under "data" are
 * removed only after the whole batch ends.
 */
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Response;
using Sellario.DataLakeExporter.Connectors;
using System.Text.RegularExpressions;
using Bugsnag;

namespace Sellario.DataLakeExporter.Helpers;

/// <summary>
/// Runs each export job through fetching field metadata, copying rows to a local file, optional
/// splitting, upload and registration in Sellario, and records the outcome on the transaction.
/// </summary>
public class CopyEntityHelper
{
    private IConnector connector;
    private TextWriter logger;
    private IBlobHelper blob;
    private SellarioHelper sellario;
    private ProgressUI progress;
    public CopyEntityHelper(IConnector connector, IBlobHelper blob, SellarioHelper sellario, ProgressUI progress, TextWriter logger)
    {

        this.logger = logger;
        this.connector = connector;
        this.blob = blob;
        this.sellario = sellario;
        this.progress = progress;
    }

    /// <summary>
    /// Only ".parquet" picks the Parquet writer; ".csv", and any other or unknown file type, gets
    /// the CSV writer.
    /// </summary>
    private ICopyHelper GetCopyHelper(string fileType)
    {
        if (fileType == ".csv")
        {
            return new CsvCopyHelper(this.connector);
        }
        else if (fileType == ".parquet")
        {
            return new ParquetCopyHelper(this.connector);
        }
        else
        {
            return new CsvCopyHelper(this.connector);
        }
    }

    /// <summary>
    /// Returning on cancellation also skips the folder cleanup and FinishAll below, so the local
    /// folders remain.
    /// </summary>
    public async Task CopyEntities(List<Transaction> transactions, Guid connectorId, IClient bugsnag, CancellationToken cancellationToken)
    {
        var sellarioEntities = await sellario.GetEntities(connectorId, logger);
        var sellarioDbCompanies = await sellario.GetCompanies(connectorId, logger);
        // Only database names are kept; CreateCompanyIfNotExists checks its normalised company
        // name against this list and appends to it.
        var sellarioCompanies = sellarioDbCompanies.Select(company => company.DatabaseName).ToList();

        foreach (Transaction transaction in transactions)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            // The summary is refreshed before each transaction, so it reflects the states left by
            // the earlier ones.
            await progress.UpdateSummary(transactions);
            await progress.StartTransaction(transaction);

            await CopyAndUpload(connectorId, transaction, sellarioEntities, sellarioCompanies, bugsnag, cancellationToken);
        }

        // Transactions that share a folder yield the same path more than once; the
        // Directory.Exists check turns the second delete into a no-op.
        var zipDirectories = transactions
            .Where(transaction => transaction.Folder != null)
            .Select(transaction => transaction.Folder);
    
        foreach (var directory in zipDirectories)
        {
            var path = Path.Combine("data", directory);
            if (Directory.Exists(path)) {
                Directory.Delete(path, true);
            }
        }
        
        
        await progress.FinishAll(transactions);
    }

    /// <summary>
    /// Companies are handled one at a time, skipping the connector's system database, while the
    /// files of one company are uploaded with up to 50 running at once; the progress parameter
    /// hides the field of the same name.
    /// </summary>
    public async Task CopyFiles(List<CompanyMetadata> companies, ProgressUI progress)
    {
        foreach (var company in companies.Where(company => company.Database != connector.SystemDatabase))
        {
            await Parallel.ForEachAsync(connector.GetFiles(company.Database), 
                new ParallelOptions { MaxDegreeOfParallelism = 50 },
                async (file, ct) => { 
                    progress.CopyAttachment(file.FileName);
                    await blob.UploadAttachment(file, logger, null, ct);
                }
            );
        }
    }

    /// <summary>
    /// Returns null on success, when the API name already exists, or when the connector returns
    /// null fields; otherwise returns an error message, and exceptions are turned into their
    /// message instead of being thrown.
    /// </summary>
    private async Task<string?> CreateEntityIfNotExists(Guid connectorId, EntityMetadata entity, string? database, List<EntityResponseModel> sellarioEntities, string fileType, bool zip, TextWriter logger)
    {
        try
        {
            string apiName = FileHelper.GetApiName(entity.Entity, fileType, zip);

            if (!sellarioEntities.Any(sellarioEntity => sellarioEntity.ApiName == apiName))
            {
                var fields = await connector.GetFields(entity.Entity, database, AppHelper.Bugsnag);
                if (fields != null)
                {

                    // For the attachment entity, fileName is forced to a string type and FileId to
                    // a Guid before the entity is created.
                    if (entity.Entity == "cmp-attachment")
                    {
                        var fileNameField = fields.FirstOrDefault(f => f.Field == "fileName");
                        var fileId = fields.FirstOrDefault(f => f.Field == "FileId");

                        if (fileNameField != null)
                        {
                            fileNameField.Type = FieldType.String.ToString();
                        }

                        if (fileId != null)
                        {
                            fileId.Type = FieldType.Guid.ToString();
                        }
                    }

                    foreach (var field in fields)
                    {
                        // Every non-alphanumeric character of the display name becomes an
                        // underscore, e.g. "Unit Price (LCY)" becomes "Unit_Price__LCY_"; script
                        // settings are cleared.
                        field.Field = Regex.Replace(field.Name, "[^a-zA-Z0-9]", "_");
                        field.ScriptLanguage = null;
                        field.Script = null;
                    }

                    // When names collide after sanitising, every member of the group gets a suffix
                    // in order, including the first: "No." and "No_" both give "No_" and end up as
                    // "No__1" and "No__2".
                    foreach (var group in fields.GroupBy(field => field.Field))
                    {
                        if (group.Count() > 1)
                        {
                            var counter = 1;
                            foreach (var field in group)
                            {
                                field.Field = field.Field + "_" + counter;
                                counter++;
                            }
                        }
                    }

                    var entityId = await sellario.CreateEntity(connectorId, apiName, entity, fields, logger); 
                    if (entityId != null)
                    {
                        // Appending the new entity lets later transactions in the batch find this
                        // API name and skip creation.
                        sellarioEntities.Add(new EntityResponseModel { ConnectorId = connectorId, Name = entity.Name, ApiName = apiName, EntityId = entityId.Value });
                        return null;
                    }
                    else
                    {
                        return "Failed to create Sellario entity";
                    }
                }
                else {
                    return null;
                }
            }

            return null;
        }
        catch (Exception ex) 
        {
            return ex.Message;
        }
    }

    private async Task CreateCompanyIfNotExists(Guid connectorId, CompanyMetadata company, List<string> companies, TextWriter logger)
    {
        // For a database name containing a colon, the second colon-separated part is used, e.g.
        // "srv:Cronus" gives "Cronus", before it is normalised as a folder name.
        string companyName = company.Database.Contains(":") ? company.Database.Split(":")[1] : company.Database;
        companyName = FileHelper.GetFolderName(companyName);

        try
        {
            // A failure here is only logged and never returned, so the transaction can still end
            // in Success.
            if (!companies.Any(name => name == companyName))
            {
                await sellario.CreateCompany(connectorId, company, logger);
                companies.Add(companyName);
            }
        }
        catch (Exception ex)
        {
            logger.WriteLine(DateTime.Now.ToString() + " ERROR Failed create Sellario company. "
                + ex.Message);
            logger.WriteLine();
        }
    }

    /// <summary>
    /// Each failing step sets State and Error and returns early; the finally block calls
    /// CompleteTransaction on every path, including early returns and cancellation.
    /// </summary>
    private async Task CopyAndUpload(Guid connectorId, Transaction transaction, List<EntityResponseModel> sellarioEntities, List<string> sellarioCompanies, IClient bugsnag, CancellationToken cancellationToken) 
    {
        EntityMetadata entity = transaction.EntityMetadata; 
        CompanyMetadata? company = transaction.Company; 
        string fileType = transaction.FileType;

        progress.StartMetadata();

        FileHelper.CreateDirectoryIfNotExists(transaction.Folder);
        try
        {
            // The transaction's own Database takes precedence over the company's database.
            List<FieldMetadata>? fields = await connector.GetFields(entity.Entity, transaction.Database ?? company.Database, bugsnag);
            // On this path FinishMetadata is not called and nothing is copied or uploaded.
            if (fields == null || fields.Count == 0)
            {
                logger.WriteLine(DateTime.Now.ToString() + " ERROR " + (company?.Database ?? transaction.Database) + " " + entity.Entity + " " + entity.Name);
                logger.WriteLine("The entity had no fields");
                logger.WriteLine();
                transaction.State = TransactionState.NoFields;
                return;
            }
            progress.FinishMetadata();

            transaction.State = TransactionState.Copying;
            transaction.CopyStarted = DateTime.Now;
            progress.StartCopy();
            var copyHelper = GetCopyHelper(transaction.FileType);
            // The copy helper reports failure through a non-empty return string rather than an
            // exception.
            var copyError = await copyHelper.CopyData(transaction, fields, logger, transaction.CreateRowsCopiedProgress(progress), cancellationToken);
            transaction.CopyEnded = DateTime.Now;
            progress.FinishCopy(string.IsNullOrEmpty(copyError), transaction.RowsCopied);

            if (!string.IsNullOrEmpty(copyError))
            {
                transaction.Error = copyError;
                transaction.State = TransactionState.CopyError;
                return;
            }

            var copyFiles = new List<CopyFileRefrence>();
            // SplitField holds "Table.Field" and is matched against TableName + "." + Field; the
            // split column name is sanitised the same way as entity field names.
            if (fileType == ".csv" && transaction.SplitField != null)
            {
                var field = fields
                    .FirstOrDefault(f => f.TableName + "." + f.Field == transaction.SplitField);

                if (field != null)
                {
                    progress.StartSplit();
                    copyFiles = await SplitHelper.SplitFile(transaction.LocalFilename, transaction.BlobFilename,
                        Regex.Replace(field.Name, "[^a-zA-Z0-9]", "_"), Enum.Parse<FieldType>(field.Type), new SplitProgress(progress,
                        transaction.RowsCopied));
                    progress.FinishSplit(copyFiles.Count);
                }
            }

            // In debug mode the transaction is marked Success after copying and splitting, with no
            // upload, so local files remain.
            if (AppHelper.Debug)
            {
                transaction.State = TransactionState.Success;
                return;
            }

            transaction.State = TransactionState.Uploading;
            transaction.UploadStarted = DateTime.Now;
            progress.StartUpload();
            // The split parts come first in the upload list and the full file is added last.
            var copyFilesToBlob = copyFiles.Concat(new[]
            {
                new CopyFileRefrence {  LocalFilename = transaction.LocalFilename, BlobFilename = transaction.BlobFilename }
            }).ToList();
            var blobError = await blob.UploadFiles(transaction, copyFilesToBlob, logger, progress, cancellationToken);
            transaction.UploadEnded = DateTime.Now;
            progress.FinishUpload(transaction.BytesUploaded);

            if (!string.IsNullOrEmpty(blobError))
            {
                transaction.Error = blobError;
                transaction.State = TransactionState.UploadError;
                return;
            }

            // The split output folder is the local file name without ".csv" plus the sanitised
            // field name, e.g. "data/x/Items.csv" with "Location Code" gives
            // "data/x/Items/Location_Code".
            if (fileType == ".csv" && transaction.SplitField != null)
            {
                var folder = transaction.LocalFilename.EndsWith(".csv") ?
                    transaction.LocalFilename.Substring(0, transaction.LocalFilename.Length - 4) : 
                    transaction.LocalFilename;

                var field = fields
                    .FirstOrDefault(f => f.TableName + "." + f.Field == transaction.SplitField);

                if (field != null)
                {
                    folder = folder + "/" + Regex.Replace(field.Name, "[^a-zA-Z0-9]", "_");

                    if (Directory.Exists(folder)) {
                        Directory.Delete(folder, true);
                    }
                }
            }

            if (File.Exists(transaction.LocalFilename))
            {
                File.Delete(transaction.LocalFilename);
            }

            // Registration in Sellario happens only after a successful upload.
            if (transaction.CreateSellarioEntity)
            {
                string? sellarioCompanyName = null;

                // For these database types the fields for the Sellario entity are read from the
                // company database; for others null is passed.
                if (AppHelper.Settings.Database.Type == "Dynamics SL" || 
                    AppHelper.Settings.Database.Type == "Dynamics NAV" ||
                    AppHelper.Settings.Database.Type == "Dynamics NAV Tables")
                {
                    sellarioCompanyName = transaction.Database ?? company?.Database;
                }

                var entityError = await CreateEntityIfNotExists(connectorId, entity, 
                    sellarioCompanyName, sellarioEntities, fileType, AppHelper.Settings.DataLake.Zip.GetValueOrDefault(), logger);

                if (!string.IsNullOrEmpty(entityError))
                {
                    transaction.Error = entityError;
                    transaction.State = TransactionState.CreateSellarioEntityError;
                    return;
                }

                if (company != null)
                {
                    await CreateCompanyIfNotExists(connectorId, company, sellarioCompanies, logger);
                }

                // The split field is looked up by its sanitised name on the Sellario entity, which
                // must match the name produced when the entity was created.
                if (fileType == ".csv" && transaction.SplitField != null)
                {
                    var entityResponse = sellarioEntities.FirstOrDefault(e => e.ApiName == FileHelper.GetApiName(entity.Entity, fileType, AppHelper.Settings.DataLake.Zip.GetValueOrDefault()));
                    var splitField = fields.FirstOrDefault(f => f.TableName + "." + f.Field == transaction.SplitField);

                    var entityFields = await sellario.GetEntityFields(entityResponse.EntityId, logger);
                    var entityField = splitField == null ? null : entityFields.FirstOrDefault(f => f.Name == Regex.Replace(splitField.Name, "[^a-zA-Z0-9]", "_"));
                    if (entityField != null)
                    {
                        await sellario.CreateEntitySplit(entityField.EntityFieldId, logger);
                    }
                }
            }

            transaction.State = TransactionState.Success;
            return;
        }
        catch (TaskCanceledException)
        {
            return;
        }
        catch (Exception ex)
        {
            // Any other exception is recorded as CopyError, whatever phase it was raised in.
            transaction.Error = ex.Message;
            transaction.State = TransactionState.CopyError;

            logger.WriteLine(DateTime.Now.ToString() + " ERROR " + company + " " + entity.Entity + " " + entity.Name);
            logger.WriteLine(ex.Message);
            logger.WriteLine(ex.StackTrace);
            logger.WriteLine();

        }
        finally
        {
            progress.CompleteTransaction(transaction);
        }
    }
}
