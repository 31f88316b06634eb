using lanleRa.ConnectorLib.Routing;

namespace lanleRa.ConnectorLib.Localization;

/// <summary>
/// Labels for a single entity or action type T.
/// </summary>
public interface ILocalizationService<T>
{
    string? EntityName { get; }
    bool IsEnabled { get; }
    string GetLabel(params string[] keys);
}
