/*
 * Uploads exported files and attachments to Azure Blob Storage and deletes blobs there, using
 * either a table container or a list container from the settings. Each public method builds a
 * fresh container client through GetServiceAndCredentials and GetBlobContainerClient, and all
 * clients share one static HttpClient. Failures are written to the given TextWriter and returned
 * as a message string, with null meaning success. Validate checks that the container needed by the
 * install's entity type exists. UploadFiles retries each failed file once before it reports an
 * error.
 */
using Azure.Core.Pipeline;
using Azure.Storage;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Azure.Storage.Blobs.Specialized;
using Sellario.DataLakeExporter.Managers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Sellario.DataLakeExporter.Helpers;

public class AzureBlobHelper(DataLakeSettings settings) : IBlobHelper
{
    /// <summary>
    /// Static, so every instance and every container client sends its requests through this one
    /// client, and its ten-minute timeout caps each request.
    /// </summary>
    private static readonly HttpClient httpClient = new()
    {
        Timeout = TimeSpan.FromMinutes(10),
    };

    /// <summary>
    /// Returns (service, credentials): table true selects TableContainer, false selects
    /// ListContainer, and both use the same shared key; the dictionary keys must match the lookups
    /// in GetBlobContainerClient.
    /// </summary>
    private (Dictionary<string, string>, Dictionary<string, string>) GetServiceAndCredentials(bool table) => table
        ? (new Dictionary<string, string>(){{ "StorageAccount", settings.StorageAccount}, { "Container", settings.TableContainer}},
            new Dictionary<string, string>(){ {"SharedKey", settings.SharedKey } })
        : (new Dictionary<string, string>() { { "StorageAccount", settings.StorageAccount }, { "Container", settings.ListContainer } },
            new Dictionary<string, string>() { { "SharedKey", settings.SharedKey } });

    /// <summary>
    /// The Entity flag is checked first, so when it is set only the list container is checked; when
    /// neither branch applies the result is (true, null), and any exception, such as a rejected
    /// key, is logged and reported as an authentication failure.
    /// </summary>
    public async Task<(bool, string)> Validate(TextWriter logger)
    {
        try
        {
            if (AppHelper.InstallDefinition.EntityType.HasFlag(EntityType.Entity))
            {
                var (service, credentials) = GetServiceAndCredentials(false);
                var container = GetBlobContainerClient(service, credentials);
                if (!await container.ExistsAsync())
                {
                    return (false, "List container not found. You must create this first.");
                }
            }
            else if (AppHelper.InstallDefinition.EntityType.HasAnyFlag(EntityType.Table | EntityType.View))
            {
                var (service, credentials) = GetServiceAndCredentials(true);
                var container = GetBlobContainerClient(service, credentials);
                if (!await container.ExistsAsync())
                {
                    return (false, "Table storage container not found. You must create this first");
                }
            }
        }
        catch (Exception e)
        {
            logger.WriteLine(e.Message);
            logger.WriteLine();
            return (false, "Could not authenticate you");
        }
        return (true, null);
    }

    private BlobContainerClient GetBlobContainerClient(Dictionary<string, string> service, Dictionary<string, string> credentials)
    {
        var storageAccount = service["StorageAccount"];
        var container = service["Container"];

        var sharedKeyCredential = credentials["SharedKey"];

        // The blob endpoint can be pointed elsewhere (e.g. an emulator) with a template holding
        // "{account}".
        var endpoint = Environment.GetEnvironmentVariable("DATALAKE_AZURE_BLOB_ENDPOINT") ?? "https://{account}.blob.core.windows.net";
        var url = $"{endpoint.Replace("{account}", storageAccount)}/{container}";
        var cred = new StorageSharedKeyCredential(storageAccount, sharedKeyCredential);
        var uri = new Uri(url);
        // Pins the service API version and routes traffic through the shared HttpClient;
        // NetworkTimeout applies to each retry attempt.
        var options = new BlobClientOptions(BlobClientOptions.ServiceVersion.V2025_11_05)
        {
            Transport = new HttpClientTransport(httpClient),
            Retry =
            {
                NetworkTimeout = TimeSpan.FromMinutes(10),
            }
        };
            
        return new BlobContainerClient(uri, cred, options);
    }

    /// <summary>
    /// Returns null on success, or else an error message; the Table or View flag picks the
    /// container for both the upload and the cleanup after a failure.
    /// </summary>
    public async Task<string> UploadFile(Transaction transaction, TextWriter logger,
        IProgress<long> progress, CancellationToken cancellationToken)
    {
        var company = transaction.Company;
        var entity = transaction.Entity;

        var table = transaction.Type.HasAnyFlag(EntityType.Table | EntityType.View);

        // Opened outside the try, so a missing or unreadable local file throws to the caller
        // instead of being returned as a message.
        using var file = File.OpenRead(transaction.LocalFilename);

        try
        {
            var (service, credentials) = GetServiceAndCredentials(table);

            var container = GetBlobContainerClient(service, credentials);
            var blob = container.GetBlockBlobClient(transaction.BlobFilename);
            var response = await blob.UploadAsync(file, new BlobUploadOptions()
            {
                ProgressHandler = progress
            }, cancellationToken);

            // The reason phrase is the default message; when the response body is buffered in a
            // MemoryStream, its ASCII text replaces it.
            if (response.GetRawResponse().IsError)
            {
                var errorResponse = response.GetRawResponse();
                var message = errorResponse.ReasonPhrase;
                logger.WriteLine($"{DateTime.Now.ToString()} UPLOAD ERROR {company.Name} {entity} {transaction.LocalFilename}");
                logger.WriteLine(errorResponse.ReasonPhrase);
                if (errorResponse.ContentStream is MemoryStream stream)
                {
                    message = System.Text.Encoding.ASCII.GetString(stream.ToArray());
                    logger.WriteLine(message);
                }
                logger.WriteLine();
                return message;
            }
            return null;
        }
        catch (Exception e)
        {
            logger.WriteLine($"{DateTime.Now.ToString()} UPLOAD ERROR {company?.Name} {entity} {transaction.LocalFilename}");
            logger.WriteLine(e.Message);
            logger.WriteLine();

            // Removes a partially written blob from the container it was written to.
            // CancellationToken.None lets this cleanup run even after the caller has cancelled.
            await DeleteFileIfExists(transaction.BlobFilename, table, CancellationToken.None);

            return e.Message;
        }
        finally
        {
            if (file is not null)
            {
                await file.DisposeAsync();
            }
        }
    }

    /// <summary>
    /// Uploads each listed file to the transaction's container with per-file progress, skipping
    /// local files that do not exist, then retries the failures once; returns null unless a retry
    /// fails too.
    /// </summary>
    public async Task<string> UploadFiles(Transaction transaction, List<CopyFileRefrence> filenames, TextWriter logger, ProgressUI progressView,
        CancellationToken cancellationToken)
    {
        // Tracks progress across all listed local files; its BytesUploaded total is copied onto
        // the transaction at the end.
        var progress = new BulkUploadProgress(progressView, filenames.Select(filename => filename.LocalFilename).ToList());

        var table = transaction.Type.HasAnyFlag(EntityType.Table | EntityType.View);

        using var file = File.OpenRead(transaction.LocalFilename);

        {
            var (service, credentials) = GetServiceAndCredentials(table);

            var container = GetBlobContainerClient(service, credentials);
            var failures = new List<CopyFileRefrence>();
            foreach (var filename in filenames)
            {
                try
                {
                    if (!File.Exists(filename.LocalFilename))
                    {
                        continue;
                    }
                    var blob = container.GetBlobClient(filename.BlobFilename);
                    using var stream = File.OpenRead(filename.LocalFilename);
                    // Any existing blob with this name is removed before the upload writes it
                    // again.
                    await blob.DeleteIfExistsAsync();
                    // Sends up to 8 requests in parallel of at most 50 MB each, so a 120 MB file
                    // goes as 50, 50 and 20 MB.
                    await blob.UploadAsync(stream, new BlobUploadOptions()
                    {
                        ProgressHandler = progress.GetFileProgress(filename.LocalFilename),
                        TransferOptions = new StorageTransferOptions()
                        {
                            MaximumConcurrency = 8,
                            MaximumTransferSize = 50 * 1024 * 1024, // 50MB per chunk
                        }
                    });
                }
                catch (Exception e)
                {
                    logger.Write(e.Message);
                    // Failed files are kept so that they can be tried again after the whole list
                    // has been attempted.
                    failures.Add(filename); // add on failure
                }
            }
            var retryFailures = new List<CopyFileRefrence>();
            // Retries use the plain path overload, without the progress handler or the transfer
            // options.
            foreach (var filename in failures)
            {
                try
                {
                    var blob = container.GetBlobClient(filename.BlobFilename);
                    await blob.UploadAsync(filename.LocalFilename);
                }
                catch (Exception)
                {
                    retryFailures.Add(filename);
                }
            }
            transaction.BytesUploaded = progress.BytesUploaded;
            // Only files that also failed on retry turn the result into an error, and the message
            // names none of them.
            if (retryFailures.Count != 0)
            {
                return "Failed to upload files";
            }
        }

        return null;
    }

    /// <summary>
    /// Uploads the attachment bytes to the list container, then sets the file name as the blob's
    /// Content-Disposition; returns null on success or else an error message.
    /// </summary>
    public async Task<string> UploadAttachment(FileAttachment attachment, TextWriter logger, IProgress<long> progress,
        CancellationToken cancellationToken)
    {
        var company = attachment.Company;

        var (service, credentials) = GetServiceAndCredentials(false);
        var container = GetBlobContainerClient(service, credentials);
        // Attachments always go to the list container under "<company>/Attachments/<FileId>",
        // with "/" between the parts on every platform, as the Amazon S3 helper writes them.
        var blob = container.GetBlockBlobClient($"{attachment.Company}/Attachments/{attachment.FileId}");
        try
        {
            // The attachment's byte array is wrapped in a MemoryStream, so the whole file is
            // already held in memory.
            var result = await blob.UploadAsync(new MemoryStream(attachment.Blob), new BlobUploadOptions(), cancellationToken);
            if (result.GetRawResponse().IsError)
            {
                var errorResponse = result.GetRawResponse();
                var message = errorResponse.ReasonPhrase;
                logger.WriteLine($"{DateTime.Now.ToString()} UPLOAD ERROR {company} {attachment.FileName}");
                logger.WriteLine(errorResponse.ReasonPhrase);
                if (errorResponse.ContentStream is MemoryStream stream)
                {
                    message = System.Text.Encoding.ASCII.GetString(stream.ToArray());
                    logger.WriteLine(message);
                }
                logger.WriteLine();
                return message;
            }
            // Runs only after a successful upload; if it throws, the catch returns the message but
            // the uploaded blob stays.
            await blob.SetHttpHeadersAsync(new BlobHttpHeaders()
            {
                ContentDisposition = attachment.FileName,
            });

            return null;
        }
        catch (Exception e)
        {
            logger.WriteLine($"{DateTime.Now.ToString()} UPLOAD ERROR {company} {attachment.FileName}");
            logger.WriteLine(e.Message);
            logger.WriteLine();
            return e.Message;
        }
    }


    /// <summary>
    /// Returns true only when a blob with this name existed and was deleted; every exception
    /// becomes false, so a failed delete looks the same as a blob that was not there.
    /// </summary>
    public async Task<bool> DeleteFileIfExists(string filename, bool isTable, CancellationToken cancellationToken)
    {
        try
        {
            var (service, credentials) = GetServiceAndCredentials(isTable);
            var container = GetBlobContainerClient(service, credentials);

            return (await container.DeleteBlobIfExistsAsync(filename, cancellationToken: cancellationToken)).Value;
        }
        catch
        {
            return false;
        }
    }
}
