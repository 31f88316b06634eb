/*
 * Combines byte counts from several file uploads into one running total shown on a ProgressUI. The
 * constructor registers each distinct filename with its size on disk. GetFileProgress hands out an
 * IProgress<long> bound to one filename, and each report replaces that file's count and pushes the
 * new sum over all files to the UI.
 */
using lanleRa.Microservice.Shared.Response;
using Sellario.DataLakeExporter.Connectors;
using Sellario.DataLakeExporter.Helpers;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace Sellario.DataLakeExporter.Managers
{
    public class BulkUploadProgress
    {
        ProgressUI _ctx;
        /// <summary>
        /// Keyed by the filename string exactly as given; reporting a name that was not in the
        /// constructor list throws KeyNotFoundException.
        /// </summary>
        Dictionary<string, FileProgress> _bytes;
        long _size;
        long _total;

        public BulkUploadProgress(ProgressUI ctx, List<string> filenames)
        {
            _ctx = ctx;
            _bytes = filenames
                .Distinct()
                .ToDictionary(filename => filename, filename =>
                {
                    long size;
                    // A missing or unreadable file counts as size 0 instead of failing
                    // construction.
                    try { size = new FileInfo(filename)?.Length ?? 0; } catch { size = 0; };
                    return new FileProgress() { Bytes = 0, Size = size };
                });
            _size = _bytes.Sum(bytes => bytes.Value.Size);
            _total = 0;
        }

        public FileUploadProgress GetFileProgress(string filename)
        {
            return new FileUploadProgress(filename, this);
        }

        public void Report(string filename, long bytes)
        {
            // bytes is the file's cumulative count and replaces the old value, so repeated reports
            // never double count: a at 400 then 900 and b at 300 give a total of 1200.
            _bytes[filename].Bytes = bytes;

            _total = _bytes.Sum(x => x.Value.Bytes);
            _ctx.UpdateBytesUploaded(_total);
        }

        public long BytesUploaded
        {
            get
            {
                return _total;
            }
        }

        private class FileProgress
        {
            public long Bytes;
            public long Size;

            public bool Finished
            {
                get
                {
                    return this.Bytes == this.Size;
                }
            }
        }
    }

    /// <summary>
    /// Adapter that lets an upload API which reports only a byte count route it to the right file.
    /// </summary>
    public class FileUploadProgress : IProgress<long>
    {
        string _filename;
        BulkUploadProgress _progress;


        public FileUploadProgress(string filename, BulkUploadProgress progress)
        {
            _filename = filename;
            _progress = progress;
        }

        public void Report(long bytes)
        {
            _progress.Report(_filename, bytes);
        }
    }
}
