/*
 * Copies one transaction's rows into a CSV file at its local path. The connector builds the query
 * request and the SQL script, and the query runs on a connection opened to the part of the
 * database name before any colon. Rows are pulled lazily: the reader feeds TransformData, then the
 * row counter, then a column mapping that Base64-encodes byte arrays. The CSV writer drives that
 * whole chain as it writes.
 */
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;
using Newtonsoft.Json;
using Sellario.DataLakeExporter.Connectors;
using Sylvan.Data;
using Sylvan.Data.Csv;
using System.Data.Common;

namespace Sellario.DataLakeExporter.Helpers
{
    /// <summary>
    /// Writes the rows of one query to a local CSV file with a header row of the query's column
    /// names, passing each row through the connector's TransformData first.
    /// </summary>
    public class CsvCopyHelper : ICopyHelper
    {
        private const int ProgressInterval = 1000;

        private IConnector connector;

        public CsvCopyHelper(IConnector connector)
        {
            this.connector = connector;
        }

        /// <summary>
        /// Returns null on success and an error message on failure; RowsCopied is set either way.
        /// A cancelled copy throws TaskCanceledException and leaves no file behind.
        /// </summary>
        public async Task<string?> CopyData(Transaction transaction, List<FieldMetadata> fields, TextWriter logger, IProgress<long> progress, CancellationToken cancellationToken)
        {
            string database = transaction.Database ?? transaction.Company.Database;
            string? sqlScript = null;
            // Rows are counted as they stream, so the failure path can record how many passed
            // before an error.
            long rows = 0;

            try
            {
                QueryRequest queryRequest = connector.GetQueryRequest(database, transaction.Company?.Name, transaction.Entity, fields);

                // In debug mode the query returns at most one record.
                if (AppHelper.Debug)
                    queryRequest.Query.MaxRecords = 1;

                // A "name:suffix" database connects with the part before the colon.
                await using DbConnection connection = connector.GetSqlConnection(database.Split(":")[0]);
                await connection.OpenAsync(cancellationToken);

                sqlScript = connector.GetSqlScript(connection, queryRequest, AppHelper.Bugsnag);

                if (sqlScript == null)
                {
                    // A JSON round trip yields a separate copy, so clearing Credentials keeps them
                    // out of the log while queryRequest itself is left unchanged.
                    QueryRequest cleanRequest = JsonConvert.DeserializeObject<QueryRequest>(JsonConvert.SerializeObject(queryRequest));
                    cleanRequest.Credentials = null;
                    logger.WriteLine($"{DateTime.Now} COPY ERROR {database} {transaction.Entity} {transaction.Name} Failed to generate SQL query");
                    logger.WriteLine(JsonConvert.SerializeObject(cleanRequest, Formatting.Indented));
                    logger.WriteLine();
                    return "Failed to generate SQL query";
                }

                await using DbCommand command = connection.CreateCommand();
                command.CommandText = sqlScript;
                // ADO.NET timeouts are in seconds, so this allows about 16.7 minutes.
                command.CommandTimeout = 1000;

                await using DbDataReader reader = await command.ExecuteReaderAsync(cancellationToken);
                var columns = await reader.GetColumnSchemaAsync(cancellationToken);

                // Nothing is read yet: the reader is advanced only when the writer enumerates the
                // chain below.
                IEnumerable<object?[]> records = ReadRecords(reader, columns.Count, cancellationToken);
                var counted = connector.TransformData(transaction.Entity, records, columns).Select(record =>
                {
                    // Progress fires every 1000 rows. For 2,345 rows it reports 1000 and 2000, and
                    // the final report below gives 2,345.
                    if (++rows % ProgressInterval == 0) progress.Report(rows);
                    return record;
                });

                var builder = ObjectDataReader.CreateBuilder<object?[]>();
                foreach (var column in columns)
                {
                    // The schema ordinal indexes each row array, so the mapping does not depend on
                    // the loop order.
                    var ordinal = column.ColumnOrdinal!.Value;
                    // The CSV writer takes binary values only from binary-typed columns, so they go as Base64, its binary encoding.
                    builder.AddColumn(column.ColumnName, record => record[ordinal] is byte[] bytes ? Convert.ToBase64String(bytes) : record[ordinal]);
                }

                await using (var writer = CsvDataWriter.Create(transaction.LocalFilename))
                {
                    // Writing enumerates the whole pipeline, so read, transform and cancellation
                    // errors surface here.
                    await writer.WriteAsync(builder.Build(counted), cancellationToken);
                }

                // The count is final only after the writer has drained the enumeration.
                transaction.RowsCopied = rows;
                progress.Report(rows);
                return null;
            }
            catch (OperationCanceledException)
            {
                // Reached from ThrowIfCancellationRequested in ReadRecords or from any cancelled
                // async call above.
                File.Delete(transaction.LocalFilename);
                throw new TaskCanceledException();
            }
            catch (Exception ex)
            {
                logger.WriteLine($"{DateTime.Now} ERROR {database} {transaction.Entity} {transaction.Name} {ex.Message}");
                logger.WriteLine(sqlScript);
                logger.WriteLine();

                // A partial file must never be uploaded.
                File.Delete(transaction.LocalFilename);
                transaction.RowsCopied = rows;
                return ex.Message;
            }
        }

        private static IEnumerable<object?[]> ReadRecords(DbDataReader reader, int fieldCount, CancellationToken cancellationToken)
        {
            // Read is synchronous, so cancellation is checked once per row instead.
            while (reader.Read())
            {
                cancellationToken.ThrowIfCancellationRequested();
                // A fresh array is needed for each row because the rows are yielded to
                // TransformData, which may keep earlier ones.
                var values = new object?[fieldCount];
                reader.GetValues(values!);
                yield return values;
            }
        }
    }
}
