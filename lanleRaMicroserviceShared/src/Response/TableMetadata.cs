using lanleRa.Microservice.Shared.Enums;

namespace lanleRa.Microservice.Shared.Response;

/// <summary>
/// A table of an entity's query: a Table name or a Script, under an Alias, joined to the table
/// aliased JoinToTable. JoinFields pairs a column of this table (key) with one of JoinToTable
/// (value); JoinColumns and the constructors give the same pairs as a flat list.
/// </summary>
public class TableMetadata
{
    public TableMetadata(string table, string? joinToTable = null, JoinMethod? join = null, params string[] joinFields)
    {
        Table = table;
        JoinToTable = joinToTable;
        JoinMethod = join;
        JoinColumns = [.. joinFields];
    }

    public TableMetadata(string script, string alias, string joinToTable, JoinMethod join, params string[] joinFields)
        : this(null, joinToTable, join, joinFields)
    {
        Script = script;
        Alias = alias;
    }

    public string? Table { get; set; }
    public string? Script { get; set; }
    public string? Alias { get; set; }
    public string? DatabaseName { get; set; }
    public string? JoinToTable { get; set; }
    public JoinMethod? JoinMethod { get; set; }
    public Dictionary<string, string> JoinFields { get; set; } = [];
    public List<string> JoinColumns
    {
        get => [.. JoinFields.SelectMany(pair => new[] { pair.Key, pair.Value })];
        set
        {
            JoinFields = [];
            for (var i = 0; i + 1 < value.Count; i += 2)
                JoinFields[value[i]] = value[i + 1];
        }
    }
}
