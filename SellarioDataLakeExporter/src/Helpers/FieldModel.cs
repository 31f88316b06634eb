/*
 * Carries one field's settings as plain settable properties with no behaviour of its own.
 */
using System;
using System.Collections.Generic;

namespace Sellario.DataLakeExporter.Helpers;

public class FieldModel
{
    public Guid EntityFieldId { get; set; }
    public Guid EntityId { get; set; }
    public string DisplayName { get; set; }
    public string Name { get; set; }
    public string ApiName { get; set; }
    public string TableName { get; set; }
    public int Type { get; set; }
    public bool? Default { get; set; }
    public int? KeyNumber { get; set; }
    /// <summary>
    /// Non-nullable, so an unassigned value reads as 0.
    /// </summary>
    public int DecimalPlaces { get; set; }
    public int? ScriptLanguage { get; set; }
    public string Script { get; set; }
    public int? SummaryMethod { get; set; }
    public int? BaseUnit { get; set; }
    public int? DisplayUnit { get; set; }
    /// <summary>
    /// A list of pairs, not a dictionary, keeps item order and allows duplicate keys.
    /// </summary>
    public List<KeyValuePair<string, string>>? ListItems { get; set; }
}
