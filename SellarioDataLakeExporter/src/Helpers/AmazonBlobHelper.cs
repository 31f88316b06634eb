/*
 * Implements IBlobHelper on Amazon S3. It can delete objects, upload attachments, upload single
 * files and upload batches of files, and it checks that the configured bucket can be reached.
 * Settings are kept in two string dictionaries: region and bucket, and access and secret key. Each
 * method builds a new AmazonS3Client from them, so no client is shared between calls. Batch
 * uploads can gzip each file in memory first and add ".gz" to its key. They report progress for
 * each file through BulkUploadProgress and record failures instead of stopping. A missing
 * dictionary key throws in every method except Validate, which returns the message.
 */
using Amazon;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.S3.Transfer;
using Amazon.S3.Util;
using Microsoft.Data.SqlClient;
using Sellario.DataLakeExporter.ViewModels;
using Sellario.DataLakeExporter.Managers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Sellario.DataLakeExporter.Helpers
{
    class AmazonBlobHelper : IBlobHelper
    {
        /// <summary>
        /// Must contain "AWSRegion" and "Bucket"; each method reads both.
        /// </summary>
        private Dictionary<string, string> Service { get; set; }

        /// <summary>
        /// Must contain "AccessKey" and "SecretKey" for BasicAWSCredentials.
        /// </summary>
        private Dictionary<string, string> Credentials { get; set; }

        /// <summary>
        /// Decides whether UploadFiles gzips each file and adds ".gz" to its key; only the settings
        /// constructor sets it.
        /// </summary>
        private bool Zipped { get; set; }

        public AmazonBlobHelper(DataLakeSettings dataLake)
        {
            Service = new Dictionary<string, string>()
            {
                ["AWSRegion"] = dataLake.Region,
                ["Bucket"] = dataLake.Bucket,
            };

            Credentials = new Dictionary<string, string>()
            {
                ["AccessKey"] = dataLake.AccessKey,
                ["SecretKey"] = dataLake.SecretKey
            };
            // A null Zip setting counts as false, so files upload uncompressed.
            Zipped = dataLake.Zip.GetValueOrDefault();
        }

        /// <summary>
        /// The dictionaries are stored as given, not copied, and Zipped keeps its default of false.
        /// </summary>
        public AmazonBlobHelper(Dictionary<string,string> service, Dictionary<string,string> credentials)
        {
            Service = service;
            Credentials = credentials;
        }

        public async Task<bool> DeleteFileIfExists(string filename, bool isTable, CancellationToken cancellationToken)
        {
            // create the s3 client
            var client = new AmazonS3Client(new BasicAWSCredentials(Credentials["AccessKey"], Credentials["SecretKey"]), RegionEndpoint.GetBySystemName(Service["AWSRegion"]));
            var bucket = Service["Bucket"];

            // S3 reports success for a key that does not exist, so the method returns true in that
            // case as well.
            await client.DeleteObjectAsync(bucket, filename, cancellationToken);
            return true;
        }

        public async Task<String> UploadAttachment(FileAttachment attachment, TextWriter logger, IProgress<long> progress, CancellationToken cancellationToken)
        {
            // create the s3 client and utility
            var client = new AmazonS3Client(new BasicAWSCredentials(Credentials["AccessKey"], Credentials["SecretKey"]), RegionEndpoint.GetBySystemName(Service["AWSRegion"]));
            var bucket = Service["Bucket"];
            var utility = new TransferUtility(client);

            TransferUtilityUploadRequest request = new TransferUtilityUploadRequest()
            {
                BucketName = bucket,
                Key = $"{attachment.Company}/Attachments/{attachment.FileId}",
                InputStream = new MemoryStream(attachment.Blob),
                Headers =
                {
                    ContentDisposition = $"attachment; filename={attachment.FileName}"
                }
            };

            request.UploadProgressEvent += (sender, e) =>
            {
                // TransferredBytes is the running total for this upload, not a delta, and a null
                // progress is allowed here.
                progress?.Report(e.TransferredBytes);
            };

            // upload it
            await utility.UploadAsync(request);
            // Null means success, as it does for the other upload methods.
            return null;
        }
        public async Task<string> UploadFile(Transaction transaction, TextWriter logger, IProgress<long> progress, CancellationToken cancellationToken)
        {
            // If the local file is missing, this throws before any S3 client is created.
            Stream stream = File.OpenRead(transaction.LocalFilename);

            // create the s3 client and utility
            var client = new AmazonS3Client(new BasicAWSCredentials(Credentials["AccessKey"], Credentials["SecretKey"]), RegionEndpoint.GetBySystemName(Service["AWSRegion"]));
            var bucket = Service["Bucket"];
            var utility = new TransferUtility(client);

            // create the file request
            var request = new TransferUtilityUploadRequest()
            {
                BucketName = bucket,
                Key = transaction.BlobFilename,
                InputStream = stream
            };
            request.UploadProgressEvent += (sender, e) =>
            {
                // Unlike UploadAttachment, this dereferences progress directly, so callers must
                // pass a non-null reporter.
                progress.Report(e.TransferredBytes);
            };

            // upload it
            await utility.UploadAsync(request);
            return null;
        }

        public async Task<string> UploadFiles(Transaction transaction, List<CopyFileRefrence> filenames, TextWriter logger, ProgressUI progressView, CancellationToken cancellationToken)
        {
            // Per-file progress is looked up later by LocalFilename, so every entry's local name
            // must be in this list.
            var progress = new BulkUploadProgress(progressView, filenames.Select(filename => filename.LocalFilename).ToList());

            // create the s3 client and utility
            var client = new AmazonS3Client(new BasicAWSCredentials(Credentials["AccessKey"], Credentials["SecretKey"]), RegionEndpoint.GetBySystemName(Service["AWSRegion"]));
            var bucket = Service["Bucket"];
            var utility = new TransferUtility(client);

            var failures = new List<CopyFileRefrence>();
            foreach (var filename in filenames)
            {
                // Any exception for one file, whether from reading, compressing or uploading, adds
                // it to failures, and the loop goes on to the next file.
                try
                {
                    Stream stream;
                    if (Zipped)
                    {
                        using var memory = new MemoryStream();
                        // The gzip stream must be disposed before ToArray so its footer is
                        // written; leaveOpen keeps memory usable at that point.
                        using (var gzout = new GZipStream(memory, CompressionMode.Compress, true))
                        using (var file = File.OpenRead(filename.LocalFilename))
                            file.CopyTo(gzout);

                        // Copies the compressed bytes into a separate stream, because memory is
                        // disposed when this block exits.
                        stream = new MemoryStream(memory.ToArray());
                        stream.Position = 0;
                    }
                    else
                    {
                        stream = File.OpenRead(filename.LocalFilename);
                    }


                    var fileProgress = progress.GetFileProgress(filename.LocalFilename);

                    // create the file request
                    var request = new TransferUtilityUploadRequest()
                    {
                        BucketName = bucket,
                        Key = $"{filename.BlobFilename}{(Zipped ? ".gz" : "")}",
                        InputStream = stream
                    };
                    request.UploadProgressEvent += (sender, e) =>
                    {
                        fileProgress.Report(e.TransferredBytes);
                    };

                    // upload it
                    await utility.UploadAsync(request);
                    await stream.DisposeAsync();
                }
                catch (Exception)
                {
                    failures.Add(filename);
                }
            }

            // Total bytes for the batch, summed by BulkUploadProgress from each file's reports.
            transaction.BytesUploaded = progress.BytesUploaded;

            // Returns one generic message if any file failed; which files failed is not returned.
            return failures.Count != 0 ? "Failed to upload files" : null;
        }

        public async Task<(bool,string)> Validate(TextWriter logger)
        {
            try
            {
                var client = new AmazonS3Client(new BasicAWSCredentials(Credentials["AccessKey"], Credentials["SecretKey"]), RegionEndpoint.GetBySystemName(Service["AWSRegion"]));
                var bucket = Service["Bucket"];
                // Both a missing bucket and credentials that cannot see it give the same false
                // result.
                if (await AmazonS3Util.DoesS3BucketExistV2Async(client, bucket))
                    return (true,null);
                return (false, "Could not connect using the provided credentials");

            }
            catch (Exception ex)
            {
                // Errors such as a missing key or a rejected request come back as their message
                // instead of being thrown.
                return (false, ex.Message);
            }
        }
    }
}
