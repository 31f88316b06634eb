/*
 * Pairs a local file path with its target blob name.
 */
namespace Sellario.DataLakeExporter.Helpers;

public class CopyFileRefrence
{
    public string LocalFilename { get; set; }
    public string BlobFilename { get; set; }
}
