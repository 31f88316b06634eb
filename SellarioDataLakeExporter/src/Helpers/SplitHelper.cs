/*
 * Splits a CSV export into a folder tree of smaller CSV files keyed by the values of one column,
 * for upload to blob storage. SplitFile reads the source lazily through one Sylvan reader, pulls
 * rows in batches of 50000 and passes each batch to SplitStringFile or SplitDateFile depending on
 * the field type. Those methods group the batch, turn each group back into a data reader and
 * append it to a per-value file, writing a header only when the file is first created. Only newly
 * created files are reported back, each paired with a blob path that mirrors the local path under
 * the blob filename's folder.
 */
using lanleRa.Microservice.Shared.Enums;
using Sylvan.Data;
using Sylvan.Data.Csv;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;

namespace Sellario.DataLakeExporter.Helpers;

/// <summary>
/// Splits a file into multiple files based on a field
/// </summary>
internal static class SplitHelper
{
    /// <summary>
    /// Splits a file into multiple files based on a field
    /// </summary>
    /// <param name="filename"></param>
    /// <param name="blobFilename"></param>
    /// <param name="field"></param>
    /// <param name="fieldType"></param>
    /// <returns></returns>
    public static async Task<List<CopyFileRefrence>> SplitFile(string filename, string blobFilename, string field, FieldType fieldType, SplitProgress splitProgress)
    {
        await using var dataReader = CsvDataReader.Create(filename, new CsvDataReaderOptions { BufferSize = 5000000 });
        // The schema gives both the length of each row array and the ordinals used to pick out the
        // split field.
        var columns = await dataReader.GetColumnSchemaAsync();
        // Nothing is read yet. The enumerable pulls rows only as it is enumerated, and every
        // enumeration reads from the same reader, so each later Take resumes where the previous
        // batch stopped.
        var data = DataReaderToEnumerable(dataReader, columns);
        // If no column matches the field, this is null. The resulting failure inside the loop is
        // passed on to the caller.
        var column = columns.FirstOrDefault(c => c.ColumnName == field);
        // The first batch of up to 50000 rows is materialised so the split methods can group and
        // count it more than once.
        var take = data.Take(50000).ToList();
        var filenames = new List<CopyFileRefrence>();
        // For "data/db/Item.csv" and field "Date" the folder becomes "data/db/Item/Date"; a name
        // without the .csv suffix is used as is.
        var folderName = filename.EndsWith(".csv") ? filename[..^4] : filename;
        folderName = Path.Combine(folderName, field);
        // The folder is cleared first because the split methods append to any file that already
        // exists, so output from an earlier run would otherwise be mixed into this one.
        if (Directory.Exists(folderName))
        {
            Directory.Delete(folderName, recursive: true);
        }
        // The loop ends when a Take returns no rows, which means the reader is exhausted.
        while (take.Count() > 0)
        {
            try
            {
                if (fieldType == FieldType.Date)
                {
                    // Each batch returns only the files it created, since files reused from
                    // earlier batches were already reported, and Distinct drops any repeated
                    // references.
                    filenames = filenames.Concat(await SplitDateFile(take, filename, blobFilename, column!, columns, splitProgress)).Distinct().ToList();
                }
                else
                {
                    filenames = filenames.Concat(await SplitStringFile(take, filename, blobFilename, column!, columns, splitProgress)).Distinct().ToList();
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // The next batch is pulled in finally so that the loop advances after each batch.
                // A failed batch is passed on to the caller.
                take = data.Take(50000).ToList();
            }
        }


        return filenames;
    }

    /// <summary>
    /// Splits a file into multiple files based on a string field
    /// </summary>
    /// <param name="data"></param>
    /// <param name="filename"></param>
    /// <param name="column"></param>
    /// <param name="columns"></param>
    /// <returns></returns>
    private static async Task<List<CopyFileRefrence>> SplitStringFile(List<object[]> data, string filename, string blobFilename, DbColumn column, IReadOnlyCollection<DbColumn> columns, SplitProgress progress)
    {
        var filenames = new List<CopyFileRefrence>();
        // Rows are grouped by the raw value of the split column, and each group becomes one output
        // file for this batch.
        var values = data.GroupBy(record => record[column.ColumnOrdinal!.Value]).ToList();
        var folderName = filename.EndsWith(".csv") ? filename[..^4] : filename;
        var blobFolderName = blobFilename.EndsWith(".csv") ? blobFilename[..^4] : blobFilename;
        if (!Directory.Exists(folderName)) Directory.CreateDirectory(folderName);
        folderName += "/" + column.ColumnName;
        blobFolderName += "/" + column.ColumnName;
        if (!Directory.Exists(folderName)) Directory.CreateDirectory(folderName);
        foreach (var value in values)
        {
            // Progress counts every row of the batch once, group by group.
            progress.AddRows(value.Count());
            // The group is streamed back out through a reader built over the source schema, so
            // columns are written in source order.
            DbDataReader dataReader = EnumerableToDataReader(value, columns);
            // Null or empty keys share "_blank.csv". Otherwise the value plus ".csv" is escaped,
            // so "A/B" becomes "A%2FB.csv" and cannot create a subfolder.
            string stringValue = string.IsNullOrEmpty(value.Key?.ToString()) ? "_blank.csv" : value.Key?.ToString() + ".csv";
            var fullSplitFilename = folderName + "/" + Uri.EscapeDataString(stringValue);
            var fullBlobSplitFilename = blobFolderName + "/" + Uri.EscapeDataString(stringValue);
            // A file from an earlier batch is appended to without a header. A new file gets a
            // header, and only new files are added to the returned list.
            if (File.Exists(fullSplitFilename))
            {
                await using (var stream = File.Open(fullSplitFilename, FileMode.Append))
                {
                    await using var writer = CsvDataWriter.Create(new StreamWriter(stream), new CsvDataWriterOptions { WriteHeaders = false, BufferSize = 5000000 });
                    await writer.WriteAsync(dataReader);
                }
            }
            else
            {
                await using (var stream = File.OpenWrite(fullSplitFilename))
                {
                    await using var writer = CsvDataWriter.Create(new StreamWriter(stream), new CsvDataWriterOptions { WriteHeaders = true, BufferSize = 5000000 });
                    await writer.WriteAsync(dataReader);
                }
                filenames.Add(new CopyFileRefrence { LocalFilename = fullSplitFilename, BlobFilename = fullBlobSplitFilename });
            }
        }

        return filenames;
    }

    /// <summary>
    /// Splits a file into multiple files based on a date field
    /// </summary>
    /// <param name="data"></param>
    /// <param name="filename"></param>
    /// <param name="blobFilename"></param>
    /// <param name="column"></param>
    /// <param name="columns"></param>
    /// <returns></returns>
    private static async Task<List<CopyFileRefrence>> SplitDateFile(IEnumerable<object[]> data, string filename, string blobFilename, DbColumn column, IReadOnlyCollection<DbColumn> columns, SplitProgress progress)
    {
        var filenames = new List<CopyFileRefrence>();
        // An empty batch creates no folders and returns an empty list.
        if (!data.Any()) return filenames;
        // Rows are grouped by year. Rows whose value does not parse as a date, or that equal 1
        // January 1900, get a null key.
        var values = data.GroupBy(record => GetYearValue(record[column.ColumnOrdinal!.Value])).ToList();
        var folderName = filename.EndsWith(".csv") ? filename[..^4] : filename;
        var blobFolderName = blobFilename.EndsWith(".csv") ? blobFilename[..^4] : blobFilename;
        // Unlike the string split, only the per-field folder is created here; CreateDirectory also
        // creates any missing parent folders.
        folderName += "/" + column.ColumnName;
        blobFolderName += "/" + column.ColumnName;
        if (!Directory.Exists(folderName)) Directory.CreateDirectory(folderName);
        // A row dated 17 May 2023 in column Date lands in Date/2023.csv, Date/2023/5.csv and
        // Date/2023/5/17.csv, so each dated row is written three times.
        foreach (var year in values)
        {
            // Progress is added once per year group, so rows repeated in the month and day files
            // are not counted again.
            progress.AddRows(year.Count());
            DbDataReader dataReader = EnumerableToDataReader(year, columns);
            var yearFolderName = folderName + "/" + year.Key?.ToString();
            // No year folder is made for the null key, because those rows go only to the blank
            // file.
            if (year.Key is not null && !Directory.Exists(yearFolderName)) Directory.CreateDirectory(yearFolderName);
            // The year file sits beside the year folder, not inside it.
            var yearFileName = folderName + "/" + (year.Key is null ? "_blank.csv" : Uri.EscapeDataString(year.Key?.ToString() + ".csv"));
            var blobYearFolderName = blobFolderName + "/" + year.Key?.ToString();
            var blobYearFilename = blobFolderName + "/" + (year.Key is null ? "_blank.csv" : Uri.EscapeDataString(year.Key?.ToString() + ".csv"));
            if (File.Exists(yearFileName))
            {
                await using (var stream = File.Open(yearFileName, FileMode.Append))
                {
                    await using var writer = CsvDataWriter.Create(new StreamWriter(stream), new CsvDataWriterOptions { WriteHeaders = false, BufferSize = 5000000 });
                    await writer.WriteAsync(dataReader);
                }
            }
            else
            {
                await using (var stream = File.OpenWrite(yearFileName))
                {
                    await using var writer = CsvDataWriter.Create(new StreamWriter(stream), new CsvDataWriterOptions { WriteHeaders = true, BufferSize = 5000000 });
                    await writer.WriteAsync(dataReader);
                }
                filenames.Add(new CopyFileRefrence { LocalFilename = yearFileName, BlobFilename = blobYearFilename });
            }
            // Only dated rows are broken down further; the null group stops at _blank.csv.
            if (year.Key is not null)
            {
                // Month keys come from a second parse of the same value. These rows already parsed
                // as dates, so the key is a month number from 1 to 12 and is not zero-padded.
                var months = year.GroupBy(record => GetMonthValue(record[column.ColumnOrdinal!.Value])).ToList();
                foreach(var month in months)
                {
                    var monthDataReader = EnumerableToDataReader(month, columns);
                    var monthFolderName = yearFolderName + "/" + month.Key?.ToString();
                    var blobMonthFolderName = blobYearFolderName + "/" + month.Key?.ToString();
                    if (!Directory.Exists(monthFolderName)) Directory.CreateDirectory(monthFolderName);
                    // Numeric keys need no escaping, so month and day file names are used
                    // unescaped.
                    var monthFileName = yearFolderName + "/" + month.Key?.ToString() + ".csv";
                    var blobMonthFileName = blobYearFolderName + "/" + month.Key?.ToString() + ".csv";
                    if (File.Exists(monthFileName))
                    {
                        await using (var stream = File.Open(monthFileName, FileMode.Append))
                        {
                            await using var writer = CsvDataWriter.Create(new StreamWriter(stream), new CsvDataWriterOptions { WriteHeaders = false, BufferSize = 5000000 });
                            await writer.WriteAsync(monthDataReader);
                        }
                    }
                    else
                    {
                        await using (var stream = File.OpenWrite(monthFileName))
                        {
                            await using var writer = CsvDataWriter.Create(new StreamWriter(stream), new CsvDataWriterOptions { WriteHeaders = true, BufferSize = 5000000 });
                            await writer.WriteAsync(monthDataReader);
                        }
                        filenames.Add(new CopyFileRefrence { LocalFilename = monthFileName, BlobFilename = blobMonthFileName });
                    }
                    // Days are grouped inside each month, giving files such as 2023/5/17.csv.
                    var days = month.GroupBy(record => GetDayValue(record[column.ColumnOrdinal!.Value])).ToList();
                    foreach(var day in days)
                    {
                        var dayDataReader = EnumerableToDataReader(day, columns);
                        var dayFileName = monthFolderName + "/" + day.Key?.ToString() + ".csv";
                        var blobDayFileName = blobMonthFolderName + "/" + day.Key?.ToString() + ".csv";
                        // The same append-or-create rule as for the year and month files keeps one
                        // header per file across batches.
                        if (File.Exists(dayFileName))
                        {
                            await using (var stream = File.Open(dayFileName, FileMode.Append))
                            {
                                await using var writer = CsvDataWriter.Create(new StreamWriter(stream), new CsvDataWriterOptions { WriteHeaders = false, BufferSize = 5000000 });
                                await writer.WriteAsync(dayDataReader);
                            }
                        }
                        else
                        {
                            await using (var stream = File.OpenWrite(dayFileName))
                            {
                                await using var writer = CsvDataWriter.Create(new StreamWriter(stream), new CsvDataWriterOptions { WriteHeaders = true, BufferSize = 5000000 });
                                await writer.WriteAsync(dayDataReader);
                            }
                            filenames.Add(new CopyFileRefrence { LocalFilename = dayFileName, BlobFilename = blobDayFileName });
                        }

                    }
                }
            }
        }
        return filenames;
    }


    /// <summary>
    /// Gets the files in a directory including subdirectories
    /// </summary>
    /// <param name="path"></param>
    /// <returns></returns>
    private static List<string> GetFiles(string path)
    {
        // Lists the files at this level first, then recurses into each subdirectory, so the result
        // holds every file below path.
        return Directory.GetFiles(path)
            .Concat(Directory.GetDirectories(path).SelectMany(GetFiles)).ToList();
    }

    [SuppressMessage("Reliability", "CA2012:Use ValueTasks correctly", Justification = "Tested to work")]
    private static IEnumerable<object[]> DataReaderToEnumerable(DbDataReader reader, IReadOnlyCollection<DbColumn> columns)
    {
        while (reader.Read())
        {
            // A fresh array per row is required. Batches keep the arrays in lists, so a shared
            // buffer would leave every entry holding the last row read.
            var record = new object[columns.Count];
            reader.GetValues(record);
            yield return record;
        }
    }

    /// <summary>
    /// Converts an enumerable to a DbDataReader
    /// </summary>
    /// <param name="data"></param>
    /// <param name="columns"></param>
    /// <returns></returns>
    private static DbDataReader EnumerableToDataReader(IEnumerable<object[]> data, IReadOnlyCollection<DbColumn> columns)
    {
        // Each column reads its value from the row array by ordinal. The foreach variable is
        // captured per iteration, so each accessor keeps its own column.
        var builder = ObjectDataReader.CreateBuilder<object[]>();
        foreach (var column in columns)
        {
            builder.AddColumn(column.ColumnName, values => values[column.ColumnOrdinal!.Value]);
        }
        // The reader is built over the enumerable and pulls rows from it as the writer reads.
        return builder.Build(data);
    }

    /// <summary>
    /// Gets the year value from a date
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    private static object? GetYearValue(object value)
    {
        // Parsing goes through the value's string form using the current culture, and anything
        // that fails to parse yields null.
        if (DateTime.TryParse(value.ToString(), out var date))
        {
            // Midnight on 1 January 1900 is treated as no date, so those rows go to the blank
            // file.
            if (date.Equals(new DateTime(1900, 1, 1))) return null;
            return date.Year;
        }
        return null;
    }

    /// <summary>
    /// Gets the month value from a date
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    private static object? GetMonthValue(object value)
    {
        // No 1900 check is needed here, because such rows get a null year and never reach the
        // month split.
        if (!DateTime.TryParse(value.ToString(), out var date)) return null;
        return date.Month;
    }

    /// <summary>
    /// Gets the day value from a date
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    private static object? GetDayValue(object value)
    {
        if (!DateTime.TryParse(value.ToString(), out var date)) return null;
        return date.Day;
    }
}
