/*
 * Declares one asynchronous operation that copies a transaction's data for the given field
 * metadata, with logging, progress and cancellation.
 */
using System.Threading;
using System.Threading.Tasks;
using lanleRa.Microservice.Shared.Response;
using System;
using System.IO;
using System.Collections.Generic;

namespace Sellario.DataLakeExporter.Helpers;

public interface ICopyHelper
{
    Task<string> CopyData(Transaction transaction, List<FieldMetadata> fields, TextWriter logger, IProgress<long> progress, CancellationToken cancellationToken);
}
