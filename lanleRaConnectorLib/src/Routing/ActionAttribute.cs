/*
 * Declares a class-level routing attribute that turns a name pattern into a matcher. Each {name}
 * placeholder becomes a named regex group, so a pattern with no placeholders is handled as an
 * exact string. The constructor does all parsing once and fills the read-only properties. TryMatch
 * then tests a candidate name and returns the captured values by placeholder name.
 */
using System.Text.RegularExpressions;

namespace lanleRa.ConnectorLib.Routing;

[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
public class ActionAttribute : Attribute
{
    public string Pattern { get; }

    public Regex? Regex { get; }

    public List<string> CaptureNames { get; }

    public int LiteralGroupCount { get; }

    public bool IsExact { get; }
    
    public bool IsCatchAll { get; }
    
    public bool DebugOnly { get; }

    public ActionAttribute(string pattern, bool DebugOnly = false)
    {
        Pattern = pattern;
        this.DebugOnly = DebugOnly;
        CaptureNames = new List<string>();

        // Each placeholder is swapped for a NUL and the non-empty pieces are counted:
        // "get{id}items" gives 2 and "{x}" gives 0.
        string withoutCaptures = Regex.Replace(pattern, @"\{[^}]+\}", "\0");
        LiteralGroupCount = withoutCaptures.Split('\0', StringSplitOptions.RemoveEmptyEntries).Length;

        MatchCollection matches = Regex.Matches(pattern, @"\{(\w+)\}");

        if (matches.Count == 0)
        {
            IsExact = true;
            IsCatchAll = false;
            Regex = null;
            return;
        }

        IsExact = false;

        foreach (Match match in matches) CaptureNames.Add(match.Groups[1].Value);

        IsCatchAll =
            pattern.StartsWith('{') && pattern.EndsWith('}') &&
            CaptureNames.Count      == 1 &&
            pattern                 == "{" + CaptureNames[0] + "}";

        // Regex.Escape also escapes "{", so each placeholder is escaped the same way before it is
        // looked up.
        var escaped = Regex.Escape(pattern);

        for (int i = 0; i < CaptureNames.Count; i++)
        {
            var name = CaptureNames[i];
            var placeholder = Regex.Escape("{" + name + "}");

            // The last group is greedy and earlier ones are lazy, so "{a}-{b}" against "x-y-z"
            // yields a="x" and b="y-z".
            var greedy = i == CaptureNames.Count - 1 ? "(?<" + name + ">.+)" : "(?<" + name + ">.+?)";

            escaped = escaped.Replace(placeholder, greedy);
        }

        Regex = new Regex("^" + escaped + "$", RegexOptions.Compiled);
    }

    public bool TryMatch(string name, out Dictionary<string, string> captures)
    {
        captures = new Dictionary<string, string>();

        // Exact patterns use ordinal equality and leave captures empty.
        if (IsExact) return Pattern == name;

        if (Regex == null) return false;

        Match match = Regex.Match(name);

        if (!match.Success) return false;

        foreach (var captureName in CaptureNames) captures[captureName] = match.Groups[captureName].Value;

        return true;
    }
}
