/*
 * Exports one entity's query result from a SQL connection into a local Parquet file, logging
 * failures to a text writer and returning the error message instead of throwing. CopyData gets the
 * SQL script from the connector and streams rows from a data reader in batches of 5000. Each batch
 * becomes one Parquet row group, with one column written at a time through WriteDataColumn.
 * WriteDataColumn converts the boxed values to typed nullable arrays, and DataColumn picks the
 * matching typed writer call. In debug mode the output goes to Stream.Null and at most one record
 * is requested.
 */
using lanleRa.Microservice.Shared;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Query;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;
using Newtonsoft.Json;
using Parquet;
using Parquet.Data;
using Parquet.Schema;
using System.Collections.ObjectModel;
using System.Data.Common;
using Sellario.DataLakeExporter.Connectors;

namespace Sellario.DataLakeExporter.Helpers
{
    /// <summary>
    /// Copy helper that writes Parquet; all database access goes through the injected connector.
    /// </summary>
    public class ParquetCopyHelper : ICopyHelper
    {
        /// <summary>
        /// Supplies the query request, the SQL script and the connections; it is set once in the
        /// constructor.
        /// </summary>
        private IConnector connector;

        public ParquetCopyHelper(IConnector connector)
        {
            this.connector = connector;
        }

        /// <summary>
        /// Returns null on success, otherwise the error message; every exception is caught, logged
        /// with the script and turned into that message. On success transaction.RowsCopied holds
        /// the number of rows written.
        /// </summary>
        public async Task<string?> CopyData(Transaction transaction, List<FieldMetadata> fields, TextWriter logger, IProgress<long> progress, CancellationToken cancellationToken)
        {
            string? Errors = null;

            //Construct query request
            EntityMetadata entityMetadata = transaction.EntityMetadata;
            // Falls back to the company's database when the transaction names none; a null from
            // both reaches Contains below and is caught as an ordinary error.
            string? database = transaction.Database ?? transaction.Company.Database;
            string localFilename = transaction.LocalFilename;
            string? sqlScript = null;

            try
            {
                // The company name is read null-safely here, although the fallback above reads
                // transaction.Company without a null check.
                QueryRequest queryRequest = connector.GetQueryRequest(database, transaction.Company?.Name, entityMetadata.Entity, fields);

                // Asking for one record keeps debug runs fast; the output is discarded further
                // down anyway.
                if (AppHelper.Debug)
                    queryRequest.Query.MaxRecords = 1;

                IEnumerable<QueryFieldModel> columns = queryRequest.Query.Fields;

                //Instantiate connection, open, and execute
                string connectionDatabase = database;

                // Only the part before the first colon is used to connect, so "Sales:EU" connects
                // to "Sales", while the full string is still passed to the query request and the
                // log lines.
                if (database.Contains(":"))
                    connectionDatabase = database.Split(":")[0];

                // This first connection only serves script generation; the rows are read over a
                // second connection opened below.
                await using (DbConnection connection = connector.GetSqlConnection(connectionDatabase))
                {
                    connection.Open();

                    // A null script means generation failed: the method logs the request and
                    // returns before any file is touched.
                    sqlScript = connector.GetSqlScript(connection, queryRequest, AppHelper.Bugsnag);

                    if (sqlScript == null)
                    {
                        logger.WriteLine($"{DateTime.Now.ToString()} COPY ERROR {connectionDatabase} {entityMetadata.Entity} {entityMetadata.Name} Failed to generate SQL query");

                        // The JSON round trip makes a deep copy, so Credentials can be cleared for
                        // the log without changing the request that was passed in.
                        QueryRequest cleanRequest = JsonConvert.DeserializeObject<QueryRequest>(JsonConvert.SerializeObject(queryRequest));
                        cleanRequest.Credentials = null;

                        logger.WriteLine(JsonConvert.SerializeObject(cleanRequest, Formatting.Indented));
                        logger.WriteLine();

                        // This early return skips the catch block, so no file is deleted on this
                        // path.
                        Errors = "Failed to generate SQL query";
                        return Errors;
                    }
                    else
                    {
                        //Get file for writing
                        if (AppHelper.Debug == false)
                            File.Delete(localFilename);
                    }

                    //Get data
                    await using (DbConnection getDataConnection = connector.GetSqlConnection(connectionDatabase))
                    {
                        // The reader runs on its own connection, so script generation and row
                        // streaming do not share one connection.
                        await getDataConnection.OpenAsync();

                        await using (DbCommand command = getDataConnection.CreateCommand())
                        {
                            //Query command
                            command.CommandText = sqlScript;
                            // DbCommand.CommandTimeout is in seconds, so a slow query may run
                            // about 16 minutes before it times out.
                            command.CommandTimeout = 1000;

                            // The cancellation token reaches only query execution; once the reader
                            // is open, the batch loop never checks it.
                            await using (DbDataReader reader = await command.ExecuteReaderAsync(cancellationToken))
                            {
                                // The schema drives everything below: the Parquet field list, the
                                // column order and the per-type conversion.
                                ReadOnlyCollection<DbColumn> columnsSchema = await reader.GetColumnSchemaAsync();

                                // Keep only the columns that have an ordinal
                                List<DbColumn> neededColumns = columnsSchema
                                    .Where(c => c.ColumnOrdinal != null)
                                    .ToList();

                                // Get file for writing
                                await using (Stream fileStreamParquet = AppHelper.Debug ? Stream.Null : File.OpenWrite(localFilename))
                                {
                                    // Lazy sequence: rows are pulled from the reader only when a
                                    // batch is taken, so the whole result is never held in memory
                                    // at once.
                                    IEnumerable<object[]> Records = DataReaderToEnumerable(reader, neededColumns);

                                    //Get fields
                                    DataField[] fieldsParquet = neededColumns
                                        .Select(c => new DataField(
                                            c.ColumnName,
                                            c.DataTypeName == "float" || c.DataTypeName == "real" ? typeof(decimal)
                                                : c.DataTypeName == "time" ? typeof(DateTime)
                                                : c.DataType ?? typeof(string),
                                            isNullable: true
                                        ))
                                        .ToArray();

                                    // The schema is fixed from the reader's columns before any row
                                    // is read, and every row group must match it.
                                    await using (var writer = await ParquetWriter.CreateAsync(new ParquetSchema(fieldsParquet), fileStreamParquet))
                                    {
                                        // Running total of rows written, reported as progress
                                        // after each batch.
                                        int rowNumber = 0;

                                        object[][] rows;

                                        int recordCount = 0;

                                        // Each Take call starts a new enumeration, but all of them
                                        // advance the same reader, so each batch continues where
                                        // the last one stopped. An empty batch means the reader is
                                        // exhausted and ends the loop.
                                        do
                                        {
                                            //Dump recordset in batches of 5000 records
                                            rows = Records.Take(5000).ToArray();
                                            // For 12000 rows the batches hold 5000, 5000, 2000 and
                                            // then 0 rows.
                                            recordCount = rows.Length;

                                            // An empty batch writes no row group, so the file
                                            // never ends with an empty group.
                                            if (recordCount > 0)
                                            {
                                                using (ParquetRowGroupWriter groupWriter = writer.CreateRowGroup())
                                                {
                                                    // fieldsParquet was built from neededColumns in the
                                                    // same order, so Zip pairs each column with its own
                                                    // Parquet field.
                                                    var columnFieldsPairs = neededColumns.Zip(fieldsParquet, (col, parquetField) => (col, parquetField));

                                                    foreach (var (column, field) in columnFieldsPairs)
                                                    {
                                                        await WriteDataColumn(groupWriter, column, field, rows);
                                                    }
                                                }
                                            }

                                            // With the 12000-row example, progress reports 5000,
                                            // 10000, 12000 and then 12000 again for the final
                                            // empty batch.
                                            rowNumber += recordCount;

                                            progress.Report(rowNumber);
                                        }
                                        while (recordCount > 0);

                                        // Set only after the writer block completes; on an
                                        // exception it keeps its earlier value.
                                        transaction.RowsCopied = rowNumber;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // sqlScript is still null if the failure came before script generation, so the
                // second log line is then empty.
                logger.WriteLine($"{DateTime.Now.ToString()} ERROR {database} {entityMetadata.Entity} {entityMetadata.Name} {ex.Message}");
                logger.WriteLine(sqlScript);
                logger.WriteLine();

                // Removes the partial file so a failed export leaves no incomplete output behind.
                if (AppHelper.Debug == false)
                    File.Delete(localFilename);

                Errors = ex.Message;
            }

            return Errors;
        }

        /// <summary>
        /// Builds one typed nullable array for this column across the batch and writes it into the
        /// row group. The switch keys on the SQL type name and must agree with the CLR types chosen
        /// for the Parquet fields in CopyData.
        /// </summary>
        private async Task WriteDataColumn(ParquetRowGroupWriter writer, DbColumn column, DataField field, object[][] records)
        {
            string dataType = column.DataTypeName;

            // Indexes each row by the column's ordinal, so a row array must be at least as long as
            // the highest ordinal in use.
            IEnumerable<object?> datacolumn = records.Select(record => record[column.ColumnOrdinal!.Value])
                .Select(value => value == DBNull.Value ? null : value); // Convert DBNull to C# null

            switch (dataType)
            {
                case "tinyint":
                    // Unboxing casts like this one need the boxed value to be exactly that CLR
                    // type; the reader supplies the provider's own type for each column.
                    await writer.WriteColumnAsync(new DataColumn(field, datacolumn.Select(value => (byte?)value).ToArray()));
                    break;
                case "smallint":
                    await writer.WriteColumnAsync(new DataColumn(field, datacolumn.Select(value => (short?)value).ToArray()));
                    break;
                case "int":
                    await writer.WriteColumnAsync(new DataColumn(field, datacolumn.Select(value => (int?)value).ToArray()));
                    break;
                case "bigint":
                    await writer.WriteColumnAsync(new DataColumn(field, datacolumn.Select(value => (long?)value).ToArray()));
                    break;
                case "decimal":
                case "numeric":
                case "float":
                case "money":
                case "real":
                case "smallmoney":
                    // Convert.ToDecimal lets float and real values, boxed as double or float, fit
                    // the decimal field chosen for them in CopyData.
                    await writer.WriteColumnAsync(new DataColumn(field, datacolumn.Select(value => value == null ? (decimal?)null : Convert.ToDecimal(value)).ToArray()));
                    break;
                case "varchar":
                case "nvarchar":
                case "nchar":
                case "ntext":
                case "char":
                case "text":
                    await writer.WriteColumnAsync(new DataColumn(field, datacolumn.Select(value => (string?)value).ToArray()));
                    break;
                case "bit":
                    await writer.WriteColumnAsync(new DataColumn(field, datacolumn.Select(value => value == null ? (bool?)null : Convert.ToBoolean(value)).ToArray()));
                    break;
                case "binary":
                case "image":
                case "varbinary":
                case "timestamp":
                    await writer.WriteColumnAsync(new DataColumn(field, datacolumn.Select(value => (byte[]?)value).ToArray()));
                    break;
                case "time":
                    //Converting to a UTC DateTime on the Unix epoch, as Parquet takes no DateTimeOffset
                    DateTimeOffset timeOffsetEpoch = DateTimeOffset.UnixEpoch;

                    // The time of day is added to the Unix epoch, so 13:45:00 becomes 1970-01-01
                    // 13:45:00 UTC, matching the DateTime field chosen for time columns.
                    await writer.WriteColumnAsync(new DataColumn(field, datacolumn.Select(value => (TimeSpan?)value == null ? (DateTime?)null : (timeOffsetEpoch + (TimeSpan)value).UtcDateTime).ToArray()));
                    break;
                case "datetime":
                    await writer.WriteColumnAsync(new DataColumn(field, datacolumn.Select(value => (DateTime?)value).ToArray()));
                    break;
                case "datetimeoffset":
                    await writer.WriteColumnAsync(new DataColumn(field, datacolumn.Select(value => (DateTimeOffset?)value).ToArray()));
                    break;
                default:
                    // Fallback for other SQL types: a runtime-typed array of the field's nullable
                    // CLR type is filled value by value. DataColumn can only write the element
                    // types it lists; any other type reaches its NotSupportedException arm.
                    Array values = Array.CreateInstance(field.ClrNullableIfHasNullsType, records.Length);
                    int index = 0;
                    foreach (object? item in datacolumn)
                        values.SetValue(item, index++);
                    await writer.WriteColumnAsync(new DataColumn(field, values));
                    break;
            }
        }

        /// <summary>
        /// Yields each reader row as its own object array, so rows kept in a batch are not
        /// overwritten when the reader moves on.
        /// </summary>
        private IEnumerable<object[]> DataReaderToEnumerable(DbDataReader reader, IReadOnlyCollection<DbColumn> columns)
        {
            while (reader.Read())
            {
                // GetValues fills only as many slots as the array holds, so the array length
                // limits how many columns are copied.
                var values = new object[columns.Count];

                reader.GetValues(values);

                yield return values;
            }
        }

        /// <summary>
        /// Rewrites rows in place for a text export: it reports progress and checks cancellation
        /// per row, escapes text, turns datetimes into strings and turns integer flags into
        /// booleans.
        /// </summary>
        private IEnumerable<object[]> TransformData(IEnumerable<object[]> records, IReadOnlyCollection<DbColumn> columns, List<QueryFieldModel> fields, CancellationToken cancellationToken, IProgress<long> rowProgress)
        {
            // Maps each column ordinal to the field type declared in the query. Columns whose name
            // matches no field alias get UnknownType, so they are never converted to booleans.
            FieldType[] fieldTypes = new FieldType[columns.Count];

            foreach (DbColumn column in columns)
            {
                QueryFieldModel? field = fields.FirstOrDefault(field => field.Alias == column.ColumnName);

                fieldTypes[(int)column.ColumnOrdinal!] = field == null ? FieldType.UnknownType : field.Type;
            }

            int counter = 0;

            foreach (var item in records)
            {
                var row = item;

                rowProgress.Report(++counter);

                cancellationToken.ThrowIfCancellationRequested();

                foreach (DbColumn column in columns)
                {
                    int ordinal = (int)column.ColumnOrdinal!;
                    string? fieldType = column.DataTypeName?.ToLower();

                    switch (fieldType)
                    {
                        case "varchar" or "char":
                            // Hashes, line feeds and carriage returns are swapped for marker
                            // tokens after trimming, so each value stays on one line without bare
                            // separators.
                            row[ordinal] = ((string)row[ordinal]).Replace("#", "<<PDHASH>>");
                            row[ordinal] = ((string)row[ordinal]).Trim().Replace("\n", "<<PDLF>>").Replace("\r", "<<PDCR>>") ?? "";
                            break;
                        case "datetime":
                            DateTime defaultDate = new DateTime(1900, 1, 1);
                            DateTime value = (DateTime)row[ordinal];

                            if (value.Date == defaultDate.Date)
                            {
                                if (value != defaultDate)
                                {
                                    row[ordinal] = new DateTime(1, 1, 1) - value.Date;
                                }
                                else
                                {
                                    row[ordinal] = null;
                                }
                            }

                            // Datetimes are written in the round-trip "o" format, so the text
                            // keeps full precision and the DateTime kind.
                            row[ordinal] = value.ToString("o");
                            break;
                        case "int" or "smallint":
                            // An integer column declared Boolean becomes true only for 1; 0, other
                            // values and nulls become false.
                            if (fieldTypes[ordinal] == FieldType.Boolean)
                                row[ordinal] = (row[ordinal] as int?) == 1;
                            break;
                    }
                }

                yield return row;
            }
        }
    }

    /// <summary>
    /// One column of a row group's values, written with the typed writer that Parquet.Net 6 offers
    /// for its element type.
    /// </summary>
    internal sealed class DataColumn(DataField field, Array data)
    {
        /// <summary>
        /// The pattern match picks the WriteAsync overload for the array's element type. Value
        /// types are wrapped in ReadOnlyMemory, while string and byte-array columns are passed as
        /// arrays.
        /// </summary>
        public Task WriteAsync(ParquetRowGroupWriter writer) => data switch
        {
            byte?[] values => writer.WriteAsync(field, new ReadOnlyMemory<byte?>(values)),
            short?[] values => writer.WriteAsync(field, new ReadOnlyMemory<short?>(values)),
            int?[] values => writer.WriteAsync(field, new ReadOnlyMemory<int?>(values)),
            long?[] values => writer.WriteAsync(field, new ReadOnlyMemory<long?>(values)),
            decimal?[] values => writer.WriteAsync(field, new ReadOnlyMemory<decimal?>(values)),
            bool?[] values => writer.WriteAsync(field, new ReadOnlyMemory<bool?>(values)),
            DateTime?[] values => writer.WriteAsync(field, new ReadOnlyMemory<DateTime?>(values)),
            DateTimeOffset?[] values => writer.WriteAsync(field, new ReadOnlyMemory<DateTimeOffset?>(values)),
            string?[] values => writer.WriteAsync(field, values),
            byte[]?[] values => writer.WriteAsync(field, values),
            _ => throw new NotSupportedException(data.GetType().Name),
        };
    }

    /// <summary>
    /// Gives call sites a writer.WriteColumnAsync(column) form that forwards to
    /// DataColumn.WriteAsync.
    /// </summary>
    internal static class ParquetRowGroupWriterExtensions
    {
        public static Task WriteColumnAsync(this ParquetRowGroupWriter writer, DataColumn column) => column.WriteAsync(writer);
    }
}
