namespace Sellario.DataLakeExporter;

/// <summary>
/// One attached file read from the database, uploaded under its company's Attachments folder.
/// </summary>
public class FileAttachment
{
    public string? FileId { get; set; }
    public string? FileName { get; set; }
    public string? FileType { get; set; }
    public byte[]? Blob { get; set; }
    public string? Company { get; set; }
}
