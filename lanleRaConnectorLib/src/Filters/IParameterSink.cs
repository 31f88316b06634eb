using lanleRa.ConnectorLib.Converters;

namespace lanleRa.ConnectorLib.Filters;

/// <summary>
/// Where a query parameter filter writes its values: the query string or a JSON body.
/// </summary>
public interface IParameterSink
{
    void Set(string parameter, string value, IOutputConverter? converter);

    /// <summary>
    /// Writes the values as repeated parameters when repeated is set, else as one value joined by
    /// joinFormatter.
    /// </summary>
    void SetMany(string parameter, IReadOnlyList<string> values, IOutputConverter? converter, bool repeated,
        Func<IEnumerable<string>, string> joinFormatter);
}
