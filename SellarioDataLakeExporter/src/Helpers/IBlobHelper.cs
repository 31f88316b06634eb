/*
 * Declares asynchronous operations for deleting, uploading and validating files. Each upload takes
 * a TextWriter for logging and reports progress, through IProgress<long> for a single attachment
 * or transaction, or through a ProgressUI for a list of copied file references.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Sellario.DataLakeExporter.Helpers;

public interface IBlobHelper
{
    Task<bool> DeleteFileIfExists(string filename, bool isTable, CancellationToken cancellationToken);
    Task<string> UploadAttachment(FileAttachment attachment, TextWriter logger, IProgress<long> progress, CancellationToken cancellationToken);
    Task<string> UploadFile(Transaction transaction, TextWriter logger, IProgress<long> progress, CancellationToken cancellationToken);
    Task<string> UploadFiles(Transaction transaction, List<CopyFileRefrence> filenames, TextWriter logger, ProgressUI progressView, CancellationToken cancellationToken);
    Task<(bool, string)> Validate(TextWriter logger);
}
