namespace lanleRa.ConnectorLib.Deserialize.JsonFlattener.Compilation;

/// <summary>
/// Represents the "path" of the source array - essentially the json pointer without the final []
/// 
/// The array's name is the name of the Property - except for the case where the name is an empty string,
/// then the root (parent object) is the array - in which case it shows as a segment with
/// an empty string as the name and IsArray property is used as true.
/// </summary>
/// <param name="Name">Property name (or root array marker)</param>
/// <param name="IsArray">True if this segment is an array descent (followed by [])</param>
public readonly record struct SourcePathSegment(
    string Name,
    bool IsArray)
{
    /// <summary>
    /// Special name indicating the root element is an array.
    /// Empty string "" means the root itself is an array, not a property within an object.
    /// Example: "" for [{object1}, {object2}, ...]
    /// </summary>
    public const string RootArrayName = "";

    /// <summary>
    /// Indicates whether this is the special root-array case.
    /// </summary>
    public bool IsRootArray => Name == RootArrayName && IsArray;
    
    /// <summary>
    /// Creates a segment representing a root array ("[]")
    /// </summary>
    public static SourcePathSegment CreateRootArray() => new(RootArrayName, true);
};
