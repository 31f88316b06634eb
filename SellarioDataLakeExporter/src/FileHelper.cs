using Newtonsoft.Json;

namespace Sellario.DataLakeExporter;

/// <summary>
/// Names and places every file the program writes; all of them lie under the "data" folder.
/// </summary>
public static class FileHelper
{
    public const string DataFolder = "data";

    public static string SettingsFilename => Path.Combine(DataFolder, "settings.json");

    public static void SaveSettings(Settings settings)
    {
        CreateDirectoryIfNotExists(null);
        File.WriteAllText(SettingsFilename, JsonConvert.SerializeObject(settings, Formatting.Indented));
    }

    /// <summary>
    /// A missing file gives fresh settings.
    /// </summary>
    public static Settings LoadSettings()
    {
        return File.Exists(SettingsFilename)
            ? JsonConvert.DeserializeObject<Settings>(File.ReadAllText(SettingsFilename)) ?? new Settings()
            : new Settings();
    }

    /// <summary>
    /// Characters that a file name cannot hold, ':' and path separators become '_', so "db:Company"
    /// gives "db_Company".
    /// </summary>
    public static string GetFolderName(string name)
    {
        var invalid = Path.GetInvalidFileNameChars().Concat([':', '/', '\\']).ToHashSet();
        return new string(name.Select(c => invalid.Contains(c) ? '_' : c).ToArray()).Trim();
    }

    public static string GetFilename(string folder, string entity, string fileType)
    {
        return Path.Combine(DataFolder, folder, GetFolderName(entity) + fileType);
    }

    /// <summary>
    /// The file name that the platform knows an entity's export by; zipped files carry ".gz".
    /// </summary>
    public static string GetApiName(string entity, string fileType, bool zip)
    {
        return GetFolderName(entity) + fileType + (zip ? ".gz" : "");
    }

    /// <summary>
    /// The folder is taken under "data"; null creates "data" itself.
    /// </summary>
    public static void CreateDirectoryIfNotExists(string? folder)
    {
        Directory.CreateDirectory(folder == null ? DataFolder : Path.Combine(DataFolder, folder));
    }
}
