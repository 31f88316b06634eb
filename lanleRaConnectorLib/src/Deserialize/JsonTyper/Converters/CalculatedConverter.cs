using System.Text.Json;

namespace lanleRa.ConnectorLib.Deserialize.JsonTyper.Converters;

/// <summary>
/// Applies a caller-supplied function to the whole source item instead of a
/// single projected value. Registered under a field name in
/// <c>JsonDeserializerOptions.CalculatedColumns</c>; the typer hands it the
/// row's context element, so the function has full access to everything on
/// the item.
/// </summary>
public class CalculatedConverter : ITypeConverter
{
    private readonly Func<JsonElement, object?> _calculator;

    /// <summary>
    /// The function receives the row's context element, not a single field value.
    /// </summary>
    public CalculatedConverter(Func<JsonElement, object?> calculator)
    {
        this._calculator = calculator;
    }

    public object? Convert(JsonElement value)
    {
        return this._calculator(value);
    }
}
