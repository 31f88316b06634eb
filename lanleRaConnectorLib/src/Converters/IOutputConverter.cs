namespace lanleRa.ConnectorLib.Converters;

/// <summary>
/// Converts a typed input value into the provider specific output value, and checks whether
/// the input can be converted.
/// </summary>
public interface IOutputConverter
{
    /// <summary>
    /// Converts a value.
    /// </summary>
    /// <param name="value">The source value.</param>
    object? Convert(object? value);

    /// <summary>
    /// Whether a source value can be converted. A non-blank value that converts to <c>null</c>
    /// and can't be converted fails with an error instead of becoming <c>null</c>.
    /// </summary>
    /// <param name="value">The source value.</param>
    bool CanConvert(object? value);
}
