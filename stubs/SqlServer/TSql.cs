// Stand-in for SQL Server, for testing only: rewrites the T-SQL forms the project's SQL uses and SQLite
// lacks (TOP, multi-part and bracketed names, catalog views, OBJECT_ID, ISNULL, N'', string +).
using System.Text.RegularExpressions;

namespace Stubs.SqlServer;

static class TSql
{
    internal enum K { Word, Id, Str, Num, Op }

    internal readonly record struct Tok(K Kind, string Text);

    static readonly Regex Lexer = new(
        @"(?<ws>\s+|--[^\n]*|/\*.*?\*/)|[Nn]?(?<str>'(?:[^']|'')*')|\[(?<id>(?:[^\]]|\]\])*)\]|""(?<qid>(?:[^""]|"""")*)""" +
        @"|(?<num>0x[0-9a-fA-F]*|\d+(?:\.\d*)?(?:[eE][-+]?\d+)?|\.\d+)|(?<word>[@#\w$]+)|(?<op><>|!=|>=|<=|\S)", RegexOptions.Singleline);

    static readonly HashSet<string> NoAlias = new(StringComparer.OrdinalIgnoreCase)
        { "where", "inner", "left", "right", "full", "cross", "join", "on", "order", "group", "having", "union", "except", "intersect", "outer", "natural", "limit" };

    static readonly HashSet<string> StringFunctions = new(StringComparer.OrdinalIgnoreCase)
        { "rtrim", "ltrim", "trim", "replace", "upper", "lower", "substring", "left", "right", "cast", "convert" };

    /// <summary>Tokens of each statement of a batch (split at ';' outside parentheses).</summary>
    internal static List<List<Tok>> Split(string sql)
    {
        var statements = new List<List<Tok>> { new() };
        int depth = 0;
        foreach (Match m in Lexer.Matches(sql))
        {
            Tok tok = m.Groups["str"].Success ? new(K.Str, m.Groups["str"].Value)
                : m.Groups["id"].Success ? new(K.Id, m.Groups["id"].Value.Replace("]]", "]"))
                : m.Groups["qid"].Success ? new(K.Id, m.Groups["qid"].Value.Replace("\"\"", "\""))
                : m.Groups["num"].Success ? new(K.Num, m.Groups["num"].Value)
                : m.Groups["word"].Success ? new(K.Word, m.Groups["word"].Value)
                : m.Groups["op"].Success ? new(K.Op, m.Value) : default;
            if (tok.Text == null) continue;
            depth += tok.Text == "(" ? 1 : tok.Text == ")" ? -1 : 0;
            if (tok is { Kind: K.Op, Text: ";" } && depth == 0) statements.Add([]);
            else statements[^1].Add(tok);
        }
        return statements.Where(s => s.Count > 0).ToList();
    }

    /// <summary>SQLite text of one statement; schemaOf maps a database name (null = current) to its SQLite schema.</summary>
    internal static string ToSqlite(List<Tok> t, Func<string?, string> schemaOf, string database)
    {
        var o = new List<string>();
        var closers = new List<(int Depth, string Before, string After)>();
        int depth = 0;
        bool Is(int i, string s) => i >= 0 && i < t.Count && t[i].Kind is K.Op or K.Word && t[i].Text.Equals(s, StringComparison.OrdinalIgnoreCase);
        int Match(int i, int step)
        {
            for (int d = 0; i >= 0 && i < t.Count; i += step)
                if ((d += Is(i, "(") ? step : Is(i, ")") ? -step : 0) == 0) return i;
            return t.Count - 1;
        }
        bool Stringish(int i, bool back)
        {
            if (i < 0 || i >= t.Count) return false;
            if (t[i].Kind == K.Str) return true;
            int open, close, fn;
            if (back && Is(i, ")")) (close, open) = (i, Match(i, -1));
            else if (!back && Is(i + 1, "(")) (open, close) = (i + 1, Match(i + 1, 1));
            else return false;
            fn = open - 1;
            if (fn < 0 || t[fn].Kind != K.Word || !StringFunctions.Contains(t[fn].Text)) return false;
            // Plus becomes concatenation only beside a string literal or a string function, so two
            // string columns joined with + stay numeric addition in SQLite, unlike SQL Server,
            // which concatenates them.
            return !Is(fn, "cast") && !Is(fn, "convert") || t.Skip(open).Take(close - open).Any(x => x.Kind == K.Word && x.Text.Contains("char", StringComparison.OrdinalIgnoreCase));
        }
        string Quote(string name) => "`" + name.Replace("`", "``") + "`";
        bool Named(int a, int b) =>
            Enumerable.Range(a, b - a + 1).All(x => (x - a) % 2 == 1 ? Is(x, ".") : t[x].Kind == K.Id || t[x].Kind == K.Word && !t[x].Text.StartsWith('@') || Is(x, "*"))
            || b > a && (t[b].Kind is K.Id or K.Str || t[b].Kind == K.Word && !t[b].Text.StartsWith('@') && !Is(b, "end")) && (t[b - 1].Kind != K.Op || Is(b - 1, ")"));

        // An unaliased expression of the outer select list gets an empty name, as SQL Server gives it.
        var unnamed = new HashSet<int>();
        if (Is(0, "select"))
        {
            int k = Is(1, "distinct") || Is(1, "all") ? 2 : 1;
            if (Is(k, "top")) k = (Is(k + 1, "(") ? Match(k + 1, 1) : k + 1) + 1;
            for (int start = k, d = 0; k <= t.Count; k++)
            {
                if (k == t.Count || d == 0 && (Is(k, ",") || Is(k, "from") || Is(k, "into") || Is(k, "where") || Is(k, "order") || Is(k, "group") || Is(k, "union")))
                {
                    if (k > start && !Named(start, k - 1)) unnamed.Add(k - 1);
                    if (!Is(k, ",")) break;
                    start = k + 1;
                }
                else d += Is(k, "(") ? 1 : Is(k, ")") ? -1 : 0;
            }
        }

        for (int i = 0; i < t.Count; i++)
        {
            int first = i;
            var tok = t[i];
            if (Is(i, "("))
            {
                depth++;
                o.Add("(");
            }
            else if (Is(i, ")"))
            {
                var mine = closers.Where(c => c.Depth == depth).Reverse().ToList();
                o.Add(string.Concat(mine.Select(c => c.Before)) + ")" + string.Concat(mine.Select(c => c.After)));
                closers.RemoveAll(c => c.Depth == depth--);
            }
            else if (Is(i, "top") && (Is(i - 1, "select") || Is(i - 1, "distinct")))
            {
                int end = Is(i + 1, "(") ? Match(i + 1, 1) : i + 1;
                closers.Add((depth, " LIMIT " + string.Join(" ", t.Skip(i + 1).Take(end - i).Select(x => x.Text)), ""));
                i = end;
            }
            else if (Is(i, "object_id") && Is(i + 1, "("))
            {
                // OBJECT_ID gives the SQLite rowid of a table or view in the current database
                // here, not a SQL Server object id, and it finds no other kind of object such as
                // procedures.
                o.Add("(SELECT rowid FROM main.sqlite_master WHERE type IN ('table','view') AND name = objname");
                closers.Add((depth + 1, "", " COLLATE NOCASE)"));
            }
            else if (Is(i, "isnull") && Is(i + 1, "("))
                o.Add("ifnull");
            else if (Is(i, "+") && (Stringish(i - 1, true) || Stringish(i + 1, false)))
                o.Add("||");
            else if (tok.Kind is K.Word or K.Id && !tok.Text.StartsWith('@'))
            {
                var parts = new List<Tok> { tok };
                int j = i;
                while (Is(j + 1, "."))
                {
                    if (Is(j + 2, ".")) { parts.Add(new(K.Id, "")); j++; }
                    else if (j + 2 < t.Count && t[j + 2].Kind is K.Word or K.Id) { parts.Add(t[j + 2]); j += 2; }
                    else break;
                }
                bool IsSchema(int p) => p < parts.Count && parts[p].Text.ToLowerInvariant() is "" or "dbo" or "sys" or "information_schema";
                int at = parts.Count >= 3 && IsSchema(1) ? 1 : parts.Count >= 2 && IsSchema(0) && parts[0].Text != "" ? 0 : -1;
                string? db = at == 1 ? parts[0].Text : null;
                string key = at >= 0 ? parts[at].Text.ToLowerInvariant() + "." + parts[at + 1].Text.ToLowerInvariant()
                    : parts.Count == 1 && tok.Kind == K.Word ? tok.Text.ToLowerInvariant() : "";
                var catalog = Catalog(key, key.Length > 0 ? schemaOf(db) : "main", db ?? database);
                if (catalog != null)
                {
                    o.Add("(" + catalog + ")");
                    var next = j + 1 < t.Count ? t[j + 1] : default;
                    if (!(next.Kind == K.Id || next.Kind == K.Word && !NoAlias.Contains(next.Text)))
                        o.Add("AS " + Quote(parts[^1].Text));
                }
                else if (at >= 0)
                {
                    var schema = schemaOf(db);
                    o.Add((schema == "main" ? "" : Quote(schema) + ".") + string.Join(".", parts.Skip(at + 1).Select(p => Quote(p.Text))));
                }
                else
                    o.Add(string.Join(".", parts.Select(p => p.Kind == K.Id || p.Text.Contains('$') || p.Text.Contains('#') ? Quote(p.Text) : p.Text)));
                i = j;
            }
            else
                o.Add(tok.Kind == K.Num && tok.Text.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? "X'" + tok.Text[2..] + "'" : tok.Text);
            if (unnamed.Any(u => u >= first && u <= i)) o.Add("AS ``");
        }
        o.AddRange(closers.Where(c => c.Depth == 0).Select(c => c.Before));
        return string.Join(" ", o);
    }

    /// <summary>SQL Server catalog views as queries over SQLite's own schema of the given schema (database).</summary>
    static string? Catalog(string key, string schema, string database)
    {
        // Only tables and views are listed, while SQL Server's sys.objects also holds constraints,
        // procedures and other objects.
        var objects = $"SELECT rowid AS object_id, name COLLATE NOCASE AS name, CASE type WHEN 'table' THEN 'U' ELSE 'V' END AS type " +
            $"FROM `{schema}`.sqlite_master WHERE type IN ('table','view') AND substr(name,1,7) <> 'sqlite_'";
        // A view's computed column has no declared type in SQLite; the catalog gives it sql_variant.
        var columns = $"SELECT o.object_id, o.name AS table_name, p.cid + 1 AS column_id, p.name COLLATE NOCASE AS name, coalesce(nullif(p.type, ''), 'sql_variant') AS decl, " +
            $"p.`notnull` AS nn, p.dflt_value AS dflt FROM ({objects}) o JOIN pragma_table_info(o.name, '{schema}') p";
        var sysObjects = $"SELECT name, object_id, 1 AS schema_id, 0 AS parent_object_id, type, CASE type WHEN 'U' THEN 'USER_TABLE' ELSE 'VIEW' END AS type_desc FROM ({objects})";
        var catalog = "'" + database.Replace("'", "''") + "' AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA";
        // Each object reports schema dbo (schema_id 1), and sys.columns gives is_identity and
        // is_computed as 0 for every column, whereas SQL Server reports the real schema and flags.
        return key switch
        {
            "sysobjects" => $"SELECT name, object_id AS id, type AS xtype, type, 1 AS uid, 0 AS parent_obj FROM ({objects})",
            "sys.objects" => sysObjects,
            "sys.tables" => sysObjects + " WHERE type = 'U'",
            "sys.views" => sysObjects + " WHERE type = 'V'",
            "sys.columns" => "SELECT object_id, name, column_id, sqltype(decl,'id') AS system_type_id, sqltype(decl,'id') AS user_type_id, " +
                "sqltype(decl,'len') AS max_length, sqltype(decl,'prec') AS precision, sqltype(decl,'scale') AS scale, 1 - nn AS is_nullable, " +
                $"0 AS is_identity, 0 AS is_computed FROM ({columns})",
            "information_schema.columns" => $"SELECT {catalog}, table_name AS TABLE_NAME, name AS COLUMN_NAME, column_id AS ORDINAL_POSITION, " +
                "dflt AS COLUMN_DEFAULT, CASE nn WHEN 0 THEN 'YES' ELSE 'NO' END AS IS_NULLABLE, sqltype(decl,'name') AS DATA_TYPE, " +
                "sqltype(decl,'chars') AS CHARACTER_MAXIMUM_LENGTH, sqltype(decl,'nprec') AS NUMERIC_PRECISION, " +
                $"sqltype(decl,'nscale') AS NUMERIC_SCALE FROM ({columns})",
            "information_schema.tables" => $"SELECT {catalog}, name AS TABLE_NAME, CASE type WHEN 'U' THEN 'BASE TABLE' ELSE 'VIEW' END AS TABLE_TYPE FROM ({objects})",
            _ => null,
        };
    }
}
