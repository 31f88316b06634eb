/*
 * Builds upload settings from a loosely typed dictionary, reading all three keys, which must be
 * present or the dictionary indexer throws.
 */
using System;
using System.Collections.Generic;
using lanleRa.Microservice.Shared.Enums;

namespace lanleRa.ConnectorLib.Upload;

public class FileSystemConnectorUploadModel
{
    public bool CreatePathIfNotExists { get; set; }
    public FileNameConflictResolutionBehavior FileNameConflictBehavior { get; set; }
    public string Filename { get; set; }

    public FileSystemConnectorUploadModel(Dictionary<string, object> data)
    {
        // A null value falls back to "0"; Enum.Parse accepts member names or numeric strings.
        FileNameConflictBehavior = Enum.Parse<FileNameConflictResolutionBehavior>(data["fileNameConflictBehavior"]?.ToString() ?? "0");
        // Anything other than "true" (case-insensitive), including null, yields false.
        CreatePathIfNotExists = bool.TryParse(data["createPathIfNotExists"]?.ToString(), out var parsed) && parsed;
        Filename = data["filename"]?.ToString() ?? string.Empty;
    }
}
