/*
 * Reads attachment files from a database through DatabaseHelper connections and returns their
 * contents inflated. A single attachment is looked up by GUID or by an entry-and-line pair, then
 * wrapped in a FileContentResponse with a MIME type. Two async streams yield each row of the
 * incoming-document and file attachment tables as AttachmentFile records. Every stored blob passes
 * through NavDecompressor, which checks a four-byte header and inflates the rest. DecodeRecordId
 * separately unpacks a byte array into a table number and a list of key values as strings.
 */
using lanleRa.DynamicsNavSql.Shared.Entities;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;

namespace lanleRa.DynamicsNavSql.Shared;

public class AttachmentHelper
{
    /// <summary>
    /// Looks up one attachment for request.Company. The id in request.File is either a GUID,
    /// matched against Id, or "entry_line", e.g. "12_10000", which binds EntryNo 12 and LineNo
    /// 10000. Returns a failed response for a malformed id or when no row matches; a row whose
    /// Content is null gives an empty blob, which Decompress rejects with an exception.
    /// </summary>
    public static async Task<FileContentResponse> GetIncomingDocumentAttachment(DownloadFileRequest request)
    {
        var attachmentId = request.File;
        var company = request.Company;
        var useGuid = Guid.TryParse(attachmentId, out Guid attachmentGuid);
        // The WHERE clause is chosen by the same useGuid flag that later decides which parameters
        // are added, so the placeholder names here and the parameters below must stay in step.
        // Doubling "]" keeps the company name inside the bracketed table identifier.
        string sql = $"""
            SELECT TOP 1
                [Name] as FileName,
                [File Extension] as FileType,
                [Content] as Blob
             FROM [{company?.Replace("]", "]]")}$Incoming Document Attachment] WHERE {(useGuid ? "Id = @AttachmentId" : "[Incoming Document Entry No_] = @EntryNo AND [Line No_] = @LineNo")}
            """;

        var db = DatabaseHelper.GetDbConnection(request.Service, request.Credentials);

        try
        {
            // The connection is opened only if it is closed, and the finally block closes it only
            // if it is open, so the early returns and any exception still close it.
            if (db.State == System.Data.ConnectionState.Closed)
            {
                await db.OpenAsync();
            }

            using (var command = db.CreateCommand())
            {
                command.CommandText = sql;
                command.CommandTimeout = 45;

                if(useGuid)
                {
                    var attachmentParameter = command.CreateParameter();
                    attachmentParameter.ParameterName = "@AttachmentId";
                    attachmentParameter.Value = attachmentGuid;
                    command.Parameters.Add(attachmentParameter);
                }
                else
                {
                    // A null id splits to an empty array, so it fails the length check instead of
                    // throwing; ids such as "12_x" or "1_2_3" fail too.
                    var parts = attachmentId?.Split('_') ?? Array.Empty<string>();

                    if (parts.Length != 2  || !int.TryParse(parts[0], out int incomingDocumentEntryNo) || !int.TryParse(parts[1], out int lineNo))
                    {
                        return FileContentResponse.Failed($"Invalid attachment id '{attachmentId}'");
                    }

                    var entryNoParameter = command.CreateParameter();
                    entryNoParameter.ParameterName = "@EntryNo";
                    entryNoParameter.Value = incomingDocumentEntryNo;
                    command.Parameters.Add(entryNoParameter);

                    var lineNoParameter = command.CreateParameter();
                    lineNoParameter.ParameterName = "@LineNo";
                    lineNoParameter.Value = lineNo;
                    command.Parameters.Add(lineNoParameter);
                }

                using (var reader = await command.ExecuteReaderAsync())
                {
                    if (await reader.ReadAsync())
                    {
                        // A DBNull column turns into an empty string through ToString, so the
                        // names stay non-null.
                        var fileName = reader["FileName"]?.ToString()?.Trim() ?? string.Empty;
                        var fileType = reader["FileType"]?.ToString()?.Trim() ?? string.Empty;
                        var blob = reader["Blob"] as byte[] ?? Array.Empty<byte>();
                        byte[] decompressedBlob = NavDecompressor.Decompress(blob);
                        // The download name joins name and extension with a dot, e.g. "Invoice"
                        // and "pdf" give "Invoice.pdf", and the same extension picks the MIME
                        // type.
                        return FileContentResponse.FromBytes(decompressedBlob, GetMimeType(fileType), $"{fileName}.{fileType}");
                    }
                }
            }

            return FileContentResponse.Failed("File not found");
        }
        finally
        {
            if (db.State == System.Data.ConnectionState.Open)
            {
                await db.CloseAsync();
            }
        }
    }

    /// <summary>
    /// Matching is case-insensitive because the extension is lowered first; a null or unlisted
    /// extension falls to the generic binary type.
    /// </summary>
    private static string GetMimeType(string extension)
    {
        return extension?.ToLower() switch
        {
            "pdf" => "application/pdf",
            "doc" => "application/msword",
            "docx" => "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
            "xls" => "application/vnd.ms-excel",
            "xlsx" => "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
            "png" => "image/png",
            "jpg" or "jpeg" => "image/jpeg",
            "gif" => "image/gif",
            "xml" => "application/xml",
            "txt" => "text/plain",
            _ => "application/octet-stream"
        };
    }

    /// <summary>
    /// FileName is the display name; for incoming-document rows it already ends with "." plus
    /// FileType.
    /// </summary>
    public sealed record AttachmentFile(string FileId, string FileName, string FileType, byte[] Blob);

    /// <summary>
    /// Retrieves all incoming document attachments
    /// </summary>
    public static async IAsyncEnumerable<AttachmentFile> GetIncomingDocumentAttachments(
        Dictionary<string, string> service,
        Dictionary<string, string> credentials,
        string company)
    {
        // The stream yields nothing when this company has no such table; the connection is
        // disposed when enumeration finishes or the consumer stops early.
        using var db = DatabaseHelper.GetDbConnection(service, credentials);

        if (!DatabaseHelper.TableExists(db, $"{company}$Incoming Document Attachment"))
        {
            yield break;
        }

        var fields = await new IncomingDocumentAttachment().GetFields(new() { Company = company, Service = service, Credentials = credentials });
        // Single throws unless exactly one FileLink field (the attachment id) is defined.
        var fileField = fields.Single(field => field.FieldType == FieldType.FileLink);
        // The id column comes from the single FileLink field: its Script, when set, is spliced
        // into the SELECT as an expression over the [Attachments] alias, otherwise the Id GUID
        // cast to a 36-character string is used.
        var idScript = string.IsNullOrEmpty(fileField.Script) ? "CAST([Attachments].[Id] AS nvarchar(36))" : fileField.Script;
        var tableName = $"{company}$Incoming Document Attachment".Replace("]", "]]");

        if (db.State == System.Data.ConnectionState.Closed)
        {
            await db.OpenAsync();
        }

        using (var command = db.CreateCommand())
        {
            command.CommandText = $@"
            SELECT
                [Name] AS FileName, [File Extension] AS FileType, [Content] AS Blob,
                {idScript} AS FileId
                FROM [{tableName}] AS [Attachments]";
            // A timeout of 0 puts no time limit on this full-table read.
            command.CommandTimeout = 0;

            using (var reader = await command.ExecuteReaderAsync())
            {
                while (await reader.ReadAsync())
                {
                    var fileName = reader["FileName"]?.ToString()?.Trim() ?? string.Empty;
                    var fileType = reader["FileType"]?.ToString()?.Trim() ?? string.Empty;
                    var fileId = reader["FileId"]?.ToString()?.Trim() ?? string.Empty;
                    var blob = reader["Blob"] as byte[] ?? Array.Empty<byte>();

                    // Decompress errors are not caught here, so a row with an empty or
                    // unrecognised blob ends the whole enumeration with an exception.
                    yield return new AttachmentFile(fileId, $"{fileName}.{fileType}", fileType, NavDecompressor.Decompress(blob));
                }
            }
        }
    }

    /// <summary>
    /// Retrieves all file attachments
    /// </summary>
    public static async IAsyncEnumerable<AttachmentFile> GetFileAttachments(
        Dictionary<string, string> service,
        Dictionary<string, string> credentials,
        string company)
    {
        using var db = DatabaseHelper.GetDbConnection(service, credentials);

        if (!DatabaseHelper.TableExists(db, $"{company}$File Attachment"))
        {
            yield break;
        }

        var tableName = $"{company}$File Attachment".Replace("]", "]]");

        if (db.State == System.Data.ConnectionState.Closed)
        {
            await db.OpenAsync();
        }

        using var command = db.CreateCommand();

        // Rows with a NULL attachment are filtered out in SQL, and trailing spaces are trimmed
        // both in SQL and again in code.
        command.CommandText = $"""
            SELECT
            RTRIM([FileName]) AS FileName, RTRIM([No_]) AS FileId, [Attachment] AS Blob
            FROM [{tableName}] WHERE [Attachment] IS NOT NULL
            """;
        command.CommandTimeout = 0;

        using var reader = await command.ExecuteReaderAsync();

        while (await reader.ReadAsync())
        {
            var fileName = reader["FileName"]?.ToString()?.Trim() ?? string.Empty;
            var fileId = reader["FileId"]?.ToString()?.Trim() ?? string.Empty;
            var blob = reader["Blob"] as byte[] ?? Array.Empty<byte>();

            // Empty blobs are skipped first because Decompress throws for anything shorter than
            // four bytes.
            if (blob.Length == 0)
            {
                continue;
            }

            byte[] decodedBlob;

            // Unlike the incoming-document stream, a decode failure here only drops that row and
            // enumeration goes on.
            try
            {
                // Decode the blob
                decodedBlob = NavDecompressor.Decompress(blob);
            }
            catch
            {
                continue; // skip records that cannot be decoded
            }

            // The extension is the text after the last dot: "scan.v2.pdf" gives "pdf", while
            // "README" and "notes." give an empty string.
            var extension = fileName.Contains('.') ? fileName[(fileName.LastIndexOf('.') + 1)..] : string.Empty;

            yield return new AttachmentFile(
                fileId,
                fileName,
                extension,
                decodedBlob
            );
        }
    }

    /// <summary>
    /// Unpacks a four-byte table number followed by repeated two-byte field numbers, each followed
    /// by a value whose layout depends on that number. Parsing stops at the first unrecognised
    /// field number or once fewer than three bytes remain, returning the keys read so far. Data
    /// shorter than four bytes, or a value running past the end, makes BitConverter throw.
    /// </summary>
    public static RecordIdData DecodeRecordId(byte[] data)
    {
        var result = new RecordIdData();

        int offset = 0;

        // Read Table Number (int32)
        result.TableNumber = BitConverter.ToInt32(data, offset);
        offset += 4;

        // Read key fields
        while (offset < data.Length - 2)
        {
            // Read field number (int16)
            int fieldNumber = (data[offset] << 8) | data[offset + 1];
            offset += 2;

            // Check for known field types
            string value;

            if (fieldNumber == 0x27b || fieldNumber == 635)
            { // Code field
                byte length = data[offset++];

                // A length byte of 255 marks a zero-terminated run of two-byte characters, and the
                // terminator is consumed. Otherwise the byte gives the count of two-byte
                // characters, and any zero bytes after them are skipped.
                if (length == 255)
                { // Unicode string
                    var sb = new StringBuilder();
                    while (offset < data.Length - 1)
                    {
                        ushort ch = BitConverter.ToUInt16(data, offset);
                        if (ch == 0)
                        {
                            offset += 2;
                            break;
                        }
                        sb.Append((char)ch);
                        offset += 2;
                    }
                    value = sb.ToString();
                }
                else
                { // Extended ASCII
                    var sb = new StringBuilder();
                    for (int i = 0; i < length; i++)
                    {
                        ushort ch = BitConverter.ToUInt16(data, offset);
                        sb.Append((char)ch);
                        offset += 2;
                    }
                    // Skip null padding
                    while (offset < data.Length && data[offset] == 0) offset++;
                    value = sb.ToString();
                }
            }
            else if (fieldNumber == 0x87 || fieldNumber == 135)
            { // Integer
                int intVal = BitConverter.ToInt32(data, offset);
                value = intVal.ToString();
                offset += 4;
            }
            else if (fieldNumber == 0x8b || fieldNumber == 139)
            { // Boolean
                // The value is stored as four bytes and kept as its numeric text, e.g. "1".
                value = BitConverter.ToInt32(data, offset).ToString();
                offset += 4;
            }
            else if (fieldNumber == 0x86 || fieldNumber == 134)
            { // Date
                int dateSerial = BitConverter.ToInt32(data, offset);
                var baseDate = new DateTime(1, 1, 3);
                // Integer division truncates: a serial of 741 gives (741 - 737) / 2 = 2, so the
                // key is the base date plus two days, "0001-01-05"; 736 gives 0 and the base date
                // itself.
                var date = baseDate.AddDays((dateSerial - 737) / 2);
                value = date.ToString("yyyy-MM-dd");
                offset += 4;
            }
            else
            {
                // Unknown field type
                break;
            }

            // Keys are appended in the order their fields appear in the data.
            result.Keys.Add(value);
        }

        return result;

    }

    public class RecordIdData
    {
        public int TableNumber { get; set; }
        public List<string> Keys { get; set; } = new();
    }

    public class NavDecompressor
    {
        /// <summary>
        /// Only these two header values are accepted; any other header is rejected with
        /// NotSupportedException.
        /// </summary>
        private const uint COMPRESSION_DEFLATE = 0x5B7D4502;
        private const uint COMPRESSION_DEFLATE_OLD = 0x5A7C4401;

        /// <summary>
        /// Reads the first four bytes as a header in host byte order and inflates everything after
        /// it. Null or fewer than four bytes throws ArgumentException, and a four-byte input leaves
        /// an empty body.
        /// </summary>
        public static byte[] Decompress(byte[] data)
        {
            if (data == null || data.Length < 4)
                throw new ArgumentException("Data must be at least 4 bytes");

            // Read compression type from first 4 bytes
            uint compressionType = BitConverter.ToUInt32(data, 0);

            // Skip the 4-byte compression header
            byte[] compressedData = new byte[data.Length - 4];
            Array.Copy(data, 4, compressedData, 0, compressedData.Length);

            // Decompress based on type
            if (compressionType == COMPRESSION_DEFLATE_OLD || compressionType == COMPRESSION_DEFLATE)
            {
                return DecompressDeflate(compressedData);
            }
            else
            {
                throw new NotSupportedException($"Unknown compression type: 0x{compressionType:X8}");
            }
        }

        private static byte[] DecompressDeflate(byte[] compressedData)
        {
            // DeflateStream expects raw Deflate data with no zlib or gzip wrapper, so the header
            // must already be stripped; corrupt data surfaces as an exception from CopyTo.
            using (var input = new MemoryStream(compressedData))
            using (var deflate = new DeflateStream(input, CompressionMode.Decompress))
            using (var output = new MemoryStream())
            {
                deflate.CopyTo(output);
                return output.ToArray();
            }
        }
    }
}
