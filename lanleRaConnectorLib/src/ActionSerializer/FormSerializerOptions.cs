namespace lanleRa.ConnectorLib.ActionSerializer;

/// <summary>
/// The position of list indices in a form entry key.
/// </summary>
public enum ListIndexPosition
{
    /// <summary>
    /// The index stays where it is in the path, e.g. <c>items[0][name]</c>.
    /// </summary>
    First,

    /// <summary>
    /// The indices move to the end of the key, e.g. <c>items[name][0]</c>.
    /// </summary>
    Last
}

/// <summary>
/// The URL-encoded form serializer options, inheriting the conversion options.
/// </summary>
public class FormSerializerOptions : ActionSerializerOptions
{
    /// <summary>
    /// Defines where list indices are positioned in the form entry key.
    /// </summary>
    public ListIndexPosition ListIndexPosition { get; init; }
}
