/*
 * Class attribute naming the file JsonFileLocalizationService loads, in place of entity or action
 * patterns.
 */
using lanleRa.ConnectorLib.Routing;

namespace lanleRa.ConnectorLib.Localization;

[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
public class LocalizationAttribute : Attribute
{
    public LocalizationAttribute(string key) => Key = key;
    public string Key { get; }
}
