namespace lanleRa.ConnectorLib.Ai;

/// <summary>
/// The file operations of a provider that attaches media as uploaded files.
/// </summary>
public interface IAiFiles
{
    /// <summary>
    /// Uploads a file with its text content and returns the file identifier.
    /// </summary>
    /// <param name="context">The action context.</param>
    /// <param name="content">The file text content.</param>
    /// <param name="model">The model identifier.</param>
    Task<string> UploadFile(AiContext context, string content, string model);

    /// <summary>
    /// Deletes an uploaded file.
    /// </summary>
    /// <param name="context">The action context.</param>
    /// <param name="fileId">The file identifier.</param>
    Task DeleteFile(AiContext context, string fileId);
}
