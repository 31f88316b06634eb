using System.Text;

namespace lanleRa.ConnectorLib.Deserialize.JsonFlattener.Parsing;

/// <summary>
/// Custom parser for validating and parsing paths with array notation.
/// Supports syntax like "items[]", "users[].addresses[]", "name".
///
/// NOTE: This is NOT a JSONPath parser - it only handles simple path navigation
/// with empty bracket notation for array iteration.
///
/// Grammar:
/// - path := segment segment*
/// - segment := property | property? '[]'
/// - property := any characters except '.' and '['
/// </summary>
public static class PathParser
{
    /// <summary>
    /// Parses sourceArray into a list of segments (property or ArraySegment).
    /// </summary>
    /// <param name="path">Path like "person.friends[]" or "items[]". Empty string is allowed.</param>
    /// <returns>Array of parsed segments.</returns>
    /// <exception cref="PathParseException">If path is malformed.</exception>
    public static SourceArraySegment[] ParseSourceArray(string path)
    {
        if (path == null)
            throw new PathParseException("Path cannot be null");

        // Empty path means root is the array (json starts as array)
        if (path == "")
            return [new ArraySegment()];

        var segments = new List<SourceArraySegment>();
        var i = 0;

        // Dots are skipped however many there are, so "a..b[]" and ".a.b[]" parse the same as
        // "a.b[]".
        while (i < path.Length)
        {
            // Skip dots
            if (path[i] == '.')
            {
                i++;
                continue;
            }

            // Check for array notation [
            if (path[i] == '[')
            {
                // Only "[]" with nothing between is accepted; "[0]" or "[*]" throws.
                var (arraySegment, nextIndex) = ParseArraySegment(path, i);
                segments.Add(arraySegment);
                i = nextIndex;
            }
            else
            {
                // Parse property name
                var (propertySegment, nextIndex) = ParsePropertySegment(path, i);
                segments.Add(propertySegment);
                i = nextIndex;
            }
        }

        return segments.ToArray();
    }

    /// <summary>
    /// Parses a simple dot-separated field path (no array notation).
    /// Used for field paths like "name", "user.address.city".
    /// </summary>
    /// <param name="path">Dot-separated path.</param>
    /// <returns>Array of property segments.</returns>
    /// <exception cref="PathParseException">If path is malformed.</exception>
    public static string[] ParseFieldPath(string path)
    {
        if (string.IsNullOrEmpty(path))
            throw new PathParseException("Path cannot be null or empty");

        // Empty parts are dropped, so "a..b" and ".a." both parse as a then b.
        var segments = path.Split('.', StringSplitOptions.RemoveEmptyEntries);

        if (segments.Length == 0)
            throw new PathParseException("Path must contain at least one property");

        return segments;
    }

    /// <summary>
    /// Parses an array segment: "[]".
    /// </summary>
    private static (ArraySegment, int) ParseArraySegment(string path, int startIndex)
    {
        if (path[startIndex] != '[')
            throw new PathParseException($"Expected '[' at position {startIndex}");

        var i = startIndex + 1;

        // Expect ']' immediately after '['
        if (i >= path.Length || path[i] != ']')
            throw new PathParseException($"Expected ']' at position {i}. Array notation must be []");

        return (new ArraySegment(), i + 1);
    }

    /// <summary>
    /// Parses a property segment (characters until dot, bracket, or end).
    /// </summary>
    private static (PropertySegment, int) ParsePropertySegment(string path, int startIndex)
    {
        var sb = new StringBuilder();
        var i = startIndex;

        // Collect characters until we hit a dot or bracket
        while (i < path.Length && path[i] != '.' && path[i] != '[')
        {
            sb.Append(path[i]);
            i++;
        }

        // This is reached only when a property starts at a '[' or '.', which the caller's branches
        // already exclude.
        if (sb.Length == 0)
            throw new PathParseException($"Empty property name at position {startIndex}");

        // NOTE: We do not validate property name syntax here - PathParser is used
        // for source array extraction, not as a comprehensive validator.

        return (new PropertySegment { Name = sb.ToString() }, i);
    }
}

/// <summary>
/// Exception thrown when path parsing fails.
/// </summary>
public class PathParseException : Exception
{
    public PathParseException(string message) : base(message)
    {
    }
}
