namespace lanleRa.ConnectorLib.Download;

/// <summary>
/// Helper methods for working with download file types and MIME content types.
/// </summary>
public static class DownloadHelper
{
    /// <summary>
    /// Returns the MIME content type for a given file type string (e.g. "pdf" → "application/pdf").
    /// </summary>
    /// <param name="type">The file type/extension (case-insensitive).</param>
    /// <returns>The corresponding MIME content type, or "application/octet-stream" for unknown types.</returns>
    public static string GetContentType(string type)
    {
        // Unknown types fall back to the generic binary type, and a null type throws.
        return type.ToLowerInvariant() switch
        {
            "xls" => "application/vnd.ms-excel",
            "xlsx" => "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
            "doc" => "application/msword",
            "docx" => "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
            "ppt" => "application/vnd.ms-powerpoint",
            "pptx" => "application/vnd.openxmlformats-officedocument.presentationml.presentation",
            "xml" => "application/xml",
            "json" => "application/json",
            "csv" => "text/csv",
            "txt" => "text/plain",
            "rtf" => "application/rtf",
            "pdf" => "application/pdf",
            "bmp" => "image/bmp",
            "gif" => "image/gif",
            "jpeg" => "image/jpeg",
            "jpg" => "image/jpeg",
            "png" => "image/png",
            "svg" => "image/svg+xml",
            "tif" or "tiff" => "image/tiff",
            "webp" => "image/webp",
            "mp3" => "audio/mpeg",
            "wav" => "audio/wav",
            "avi" => "video/x-msvideo",
            "mp4" => "video/mp4",
            "zip" => "application/zip",
            "gz" => "application/gzip",
            _ => "application/octet-stream",
        };
    }

    /// <summary>
    /// Returns the file extension for a given MIME content type (e.g. "application/pdf" → "pdf").
    /// </summary>
    /// <param name="contentType">The MIME content type.</param>
    /// <returns>The file extension without dot, or empty string for unknown content types.</returns>
    public static string GetFileExtension(string contentType)
    {
        // The input is trimmed and lower-cased; "image/jpeg" maps to "jpg" and "image/tiff" to
        // "tiff", so these do not round-trip from "jpeg" or "tif".
        return contentType.ToLowerInvariant().Trim() switch
        {
            "application/vnd.ms-excel" => "xls",
            "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet" => "xlsx",
            "application/msword" => "doc",
            "application/vnd.openxmlformats-officedocument.wordprocessingml.document" => "docx",
            "application/vnd.ms-powerpoint" => "ppt",
            "application/vnd.openxmlformats-officedocument.presentationml.presentation" => "pptx",
            "application/xml" => "xml",
            "application/json" => "json",
            "text/csv" => "csv",
            "text/plain" => "txt",
            "application/rtf" => "rtf",
            "application/pdf" => "pdf",
            "image/bmp" => "bmp",
            "image/gif" => "gif",
            "image/jpeg" => "jpg",
            "image/png" => "png",
            "image/svg+xml" => "svg",
            "image/tiff" => "tiff",
            "image/webp" => "webp",
            "audio/mpeg" => "mp3",
            "audio/wav" => "wav",
            "video/x-msvideo" => "avi",
            "video/mp4" => "mp4",
            "application/zip" => "zip",
            "application/gzip" => "gz",
            "application/octet-stream" => "",
            _ => ""
        };
    }
}
