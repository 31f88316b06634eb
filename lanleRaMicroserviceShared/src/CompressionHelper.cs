using System.IO.Compression;
using System.Text;
using Newtonsoft.Json;

namespace lanleRa.Microservice.Shared;

/// <summary>
/// Packs rows for transport as a JSON array, gzipped and base64 encoded, and unpacks them again.
/// </summary>
public static class CompressionHelper
{
    /// <summary>
    /// Writes each row into the compressed array as it arrives, so the rows are never all held at
    /// once.
    /// </summary>
    public static async Task<string> CompressJsonArray(IAsyncEnumerable<Dictionary<string, object>> rows)
    {
        using var buffer = new MemoryStream();
        using (var gzip = new GZipStream(buffer, CompressionLevel.Optimal, leaveOpen: true))
        using (var text = new StreamWriter(gzip, new UTF8Encoding(false)))
        using (var json = new JsonTextWriter(text))
        {
            var serializer = JsonSerializer.CreateDefault();
            await json.WriteStartArrayAsync();
            await foreach (var row in rows)
                serializer.Serialize(json, row);
            await json.WriteEndArrayAsync();
        }

        return Convert.ToBase64String(buffer.ToArray());
    }

    /// <summary>
    /// Returns the text packed by CompressJsonArray.
    /// </summary>
    public static string Decompress(string data)
    {
        using var gzip = new GZipStream(new MemoryStream(Convert.FromBase64String(data)), CompressionMode.Decompress);
        using var reader = new StreamReader(gzip, Encoding.UTF8);
        return reader.ReadToEnd();
    }
}
