using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace lanleRa.ConnectorLib.Routing;

/// <summary>Stacked on <see cref="ConnectorEntity"/> / <see cref="ConnectorAction"/> handlers. The first argument is the action pattern (e.g. "{ActionName}", "Create", "Get{TestField}"); the second is an optional entity pattern (e.g. "{entity}", "Test"). Both can contain {placeholders} that are captured at runtime.</summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class EntityActionAttribute : Attribute
{
  public readonly string Action;
  public readonly string Entity;
  public readonly bool DebugOnly;

  public Regex ActionRegex { get; }
  public List<string> ActionCaptureNames { get; }
  public int ActionLiteralGroupCount { get; }
  public int ActionLiteralLength { get; }   // non-placeholder chars in the pattern
  public bool IsActionExact { get; }
  public bool IsActionCatchAll { get; }

  public Regex EntityRegex { get; }
  public List<string> EntityCaptureNames { get; }
  public int EntityLiteralGroupCount { get; }
  public int EntityLiteralLength { get; }
  public bool IsEntityExact { get; }
  public bool IsEntityCatchAll { get; }

  /// <summary>
  /// Both patterns are parsed once here; a null or empty pattern yields no regex and is neither
  /// exact nor catch-all.
  /// </summary>
  public EntityActionAttribute(string action, string Entity = null, bool DebugOnly = false)
  {
    Action = action;
    this.Entity = Entity;
    this.DebugOnly = DebugOnly;

    (ActionRegex, ActionCaptureNames, ActionLiteralGroupCount, ActionLiteralLength, IsActionExact, IsActionCatchAll) = ParsePattern(action);
    (EntityRegex, EntityCaptureNames, EntityLiteralGroupCount, EntityLiteralLength, IsEntityExact, IsEntityCatchAll) = ParsePattern(Entity);
  }

  /// <summary>Parses a pattern into its regex, captured names, and counts of literal (non-placeholder) groups/characters. The regex replaces '{Name}' with named capture groups and the rest is matched literally. A trailing placeholder is greedy so dotted paths like 'a.b.c' still respond to '{thing}'.
  /// A pattern whose dot-separated parts are all placeholders (e.g. '{action}') is flagged as a catch-all.</summary>
  private static (Regex regex, List<string> names, int literalGroups, int literalLength, bool isExact, bool isCatchAll) ParsePattern(string pattern)
  {
    List<string> captureNames = [];
    if (string.IsNullOrEmpty(pattern))
      return (null, captureNames, 0, 0, false, false);

    // Example: "Get{TestField}" becomes "Get\0", giving one literal group and a literal length of
    // 3.
    string stripped = Regex.Replace(pattern, @"\{[^}]+\}", "\0");    //Replace placeholders with a rare char so the rest can be counted as literal
    int literalGroupCount = stripped.Split('\0', StringSplitOptions.RemoveEmptyEntries).Length;
    int literalLength = stripped.Replace("\0", string.Empty).Length;

    // Only \w names become captures; a brace pair holding other characters counts as a placeholder
    // above but is matched literally by the regex.
    MatchCollection matches = Regex.Matches(pattern, @"\{(\w+)\}");
    if (matches.Count == 0)
      return (null, captureNames, literalGroupCount, literalLength, true, false);  //Plain literal pattern — no regex needed

    foreach (Match m in matches.Cast<Match>())
      captureNames.Add(m.Groups[1].Value);

    // "{a}.{b}" is a catch-all, while "x.{a}" is not, because every dot-separated part must be a
    // whole placeholder.
    bool isCatchAll = pattern.StartsWith('{') && pattern.EndsWith('}') && pattern.Split('.').All(p => p.StartsWith('{') && p.EndsWith('}'));

    string regexPattern = "^" + Regex.Escape(pattern) + "$";
    for (int ix = 0; ix < captureNames.Count; ix++)
    {
      string name = captureNames[ix];
      string original = Regex.Escape("{" + name + "}");
      // Earlier captures are lazy so literals between them split the input at the first match; the
      // last capture is greedy to take the rest, dots included.
      string replacement = ix == captureNames.Count - 1 ? $"(?<{name}>.+)" : $"(?<{name}>.+?)";
      // Replace swaps every occurrence of this placeholder, so a name repeated in the pattern gets
      // a duplicate group name.
      regexPattern = regexPattern.Replace(original, replacement);
    }

    return (new Regex(regexPattern, RegexOptions.Compiled), captureNames, literalGroupCount, literalLength, false, isCatchAll);
  }

  public bool TryMatchAction(string actionName, out Dictionary<string, string> captures)
    => TryMatch(actionName, Action, ActionRegex, ActionCaptureNames, IsActionExact, out captures);

  public bool TryMatchEntity(string entityName, out Dictionary<string, string> captures)
  {
    if (Entity is null)
    {
      captures = [];
      // Handlers with no entity pattern are never offered by entity lookup.
      return false;  //No entity pattern set — no entity matching
    }
    return TryMatch(entityName, Entity, EntityRegex, EntityCaptureNames, IsEntityExact, out captures);
  }

  private static bool TryMatch(string name, string pattern, Regex regex, List<string> captureNames, bool isExact, out Dictionary<string, string> captures)
  {
    captures = [];
    // Exact patterns compare ordinally and case-sensitively and produce no captures.
    if (isExact)
      return pattern == name;

    if (regex is null)
      return false;

    Match match = regex.Match(name);
    if (!match.Success)
      return false;

    foreach (string captureName in captureNames)
      captures[captureName] = match.Groups[captureName].Value;

    return true;
  }

  /// <summary>If the action pattern is exact, return it. If it contains placeholders, every one of
  /// them must be covered by entity captures (or the handler would never get a value for them);
  /// the covered placeholders are then substituted in. Returns null when an uncovered placeholder remains.</summary>
  public string GetConcreteAction(Dictionary<string, string> entityCaptures)
  {
    if (IsActionExact)
      return Action;

    // Example: action "Get{TestField}" with entity captures {entity} leaves TestField missing, so
    // the handler is skipped for this entity.
    var missing = ActionCaptureNames.Except(entityCaptures.Keys).ToList();
    if (missing.Count > 0)
      return null;  //Can't be bare-routed — a placeholder has no entity to bind it after locating

    string concreteAction = Action;
    // Only captures present in the action are substituted; extra entity captures leave the action
    // unchanged.
    foreach ((string name, string value) in entityCaptures)
      concreteAction = concreteAction.Replace("{" + name + "}", value);
    return concreteAction;
  }
}
