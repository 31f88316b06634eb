/*
 * Holds one entity-name pattern for a class and turns '{Name}' placeholders into named regex
 * groups. It also records literal counts that can rank how specific a pattern is. The constructor
 * parses the pattern once. TryMatch then compares names either exactly, for placeholder-free
 * patterns, or through the compiled regex, and returns the captured values.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace lanleRa.ConnectorLib.Routing;

[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
public class EntityAttribute : Attribute
{
  public string Pattern     { get; }
  public Regex Regex     { get; }
  public List<string> CaptureNames { get; }
  public int LiteralGroupCount { get; }
  public int LiteralLength { get; }
  public bool IsExact    { get; }
  public bool IsCatchAll { get; }
  public bool DebugOnly { get; }

  public bool SupportsSearch { get; set; }

  public EntityAttribute(string pattern, bool DebugOnly = false, bool SupportsSearch = false)
  {
    Pattern    = pattern;
    this.DebugOnly = DebugOnly;
    this.SupportsSearch = SupportsSearch;
    CaptureNames = [];

    // For example, "Get{A}x{B}" becomes "Get\0x\0", which gives 2 literal groups ("Get" and "x")
    // and a literal length of 4.
    string stripped = Regex.Replace(pattern, @"\{[^}]+\}", "\0");    //Replace placeholders with a rare char so the rest can be counted as literal
    LiteralGroupCount = stripped.Split('\0', StringSplitOptions.RemoveEmptyEntries).Length;
    LiteralLength = stripped.Replace("\0", string.Empty).Length;

    MatchCollection matches = Regex.Matches(pattern, @"\{(\w+)\}");
    if (matches.Count == 0)
    {
      IsExact    = true;
      IsCatchAll = false;
      Regex      = null;
      return;
    }

    IsExact = false;

    foreach (Match m in matches)
      CaptureNames.Add(m.Groups[1].Value);

    // Only a pattern made of exactly one placeholder, such as "{entity}", counts as catch-all.
    // "{a}.{b}" has two captures, so it is not.
    IsCatchAll = pattern.StartsWith('{') && pattern.EndsWith('}')          //Starts with bracket
              && CaptureNames.Count == 1                                      //Only one catch, i.e. '{entity}', but then
              && pattern == "{" + CaptureNames[0] + "}";                      //The whole pattern is only the catch

    string regexPattern = "^" + Regex.Escape(pattern) + "$";
    // For example, "{a}.{b}" becomes ^(?<a>.+?)\.(?<b>.+)$, so "x.y.z" gives a="x" and b="y.z".
    for (int ix = 0; ix < CaptureNames.Count; ix++)
    {
      string name        = CaptureNames[ix];
      string original    = Regex.Escape("{" + name + "}");
      string replacement = ix == CaptureNames.Count - 1
        ? $"(?<{name}>.+)"       //Greedy for final capture so dotted paths like a.b.c still match '{thing}', but this isn't needed for actions
        : $"(?<{name}>.+?)";
      regexPattern = regexPattern.Replace(original, replacement);
    }

    Regex = new Regex(regexPattern, RegexOptions.Compiled);
  }

  public bool TryMatch(string name, out Dictionary<string, string> captures)
  {
    captures = [];
    // A literal pattern needs a case-sensitive exact match and returns no captures.
    if (IsExact)
      return Pattern == name;

    if (Regex is null)
      return false;

    Match match = Regex.Match(name);
    if (!match.Success)
      return false;

    foreach (string captureName in CaptureNames)
      captures[captureName] = match.Groups[captureName].Value;
    return true;
  }
}
