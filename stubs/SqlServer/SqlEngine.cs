// Stand-in for SQL Server, for testing only: runs T-SQL batches on SQLite, one SQLite file per
// SQL Server database, built at start from data/<Database>.sql. The TDS layer and other stand-ins call it.
using System.Collections.Concurrent;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using SQLitePCL;

namespace Stubs.SqlServer;

/// <summary>A SQL Server type: Size is the byte length of character/binary types (-1 = max).</summary>
public sealed record SqlType(string Name, int Size = 0, byte Precision = 0, byte Scale = 0)
{
    public static SqlType? Parse(string? decl)
    {
        var m = Regex.Match(decl?.Trim().ToLowerInvariant() ?? "", @"^(\w+)\s*(?:\(\s*(max|\d+)\s*(?:,\s*(\d+)\s*)?\))?");
        var a = m.Groups[2].Value;
        int p = a == "max" ? -1 : a == "" ? 0 : int.Parse(a), s = m.Groups[3].Success ? int.Parse(m.Groups[3].Value) : 0;
        // The smallmoney and smalldatetime types come back here as money and datetime, so their
        // catalog ids and lengths are those of the larger types. In SQL Server they are their own
        // types with 4-byte storage.
        return m.Groups[1].Value switch
        {
            var n and ("tinyint" or "smallint" or "int" or "bigint" or "bit" or "float" or "real" or "money" or "datetime" or "date" or "uniqueidentifier" or "image" or "text" or "ntext") => new(n),
            "integer" => new("int"),
            "smallmoney" => new("money"),
            "smalldatetime" => new("datetime"),
            var n and ("datetime2" or "time") => new(n, 0, 0, (byte)(a == "" ? 7 : p)),
            "decimal" or "numeric" => new("decimal", 0, (byte)(a == "" ? 18 : p), (byte)s),
            "timestamp" or "rowversion" => new("timestamp", 8),
            var n and ("char" or "varchar" or "binary" or "varbinary") => new(n, a == "" ? 1 : p),
            var n and ("nchar" or "nvarchar") => new(n, a == "" ? 2 : p < 0 ? -1 : p * 2),
            "sysname" => new("nvarchar", 256),
            "sql_variant" => new("sql_variant", 8016),
            _ => null,
        };
    }

    public byte SystemTypeId => Name switch
    {
        "tinyint" => 48, "smallint" => 52, "int" => 56, "bigint" => 127, "bit" => 104, "float" => 62, "real" => 59,
        "money" => 60, "datetime" => 61, "date" => 40, "time" => 41, "datetime2" => 42, "decimal" => 106,
        "uniqueidentifier" => 36, "timestamp" => 189, "char" => 175, "varchar" => 167, "nchar" => 239,
        "nvarchar" => 231, "binary" => 173, "varbinary" => 165, "image" => 34, "text" => 35, "sql_variant" => 98, _ => 99,
    };

    public bool IsText => Name is "char" or "varchar" or "nchar" or "nvarchar" or "text" or "ntext";

    /// <summary>Byte length as in sys.columns.max_length.</summary>
    public int MaxLength => Name switch
    {
        "tinyint" or "bit" => 1, "smallint" => 2, "int" or "real" => 4, "date" => 3, "time" => 5, "uniqueidentifier" or "image" or "text" or "ntext" => 16,
        "decimal" => DecimalBytes, "bigint" or "float" or "money" or "datetime" or "datetime2" or "timestamp" => 8, _ => Size,
    };

    public int DecimalBytes => Precision <= 9 ? 5 : Precision <= 19 ? 9 : Precision <= 28 ? 13 : 17;

    public int NumericPrecision => Name switch
    {
        "tinyint" => 3, "smallint" => 5, "int" => 10, "bigint" or "money" => 19, "bit" => 1, "float" => 53, "real" => 24,
        "datetime" => 23, "date" => 10, "datetime2" => 20 + Scale, "time" => 9 + Scale, "decimal" => Precision, _ => 0,
    };

    public int NumericScale => Name switch { "datetime" => 3, "money" => 4, "datetime2" or "time" or "decimal" => Scale, _ => 0 };

    /// <summary>Catalog values for sys.columns / INFORMATION_SCHEMA.COLUMNS.</summary>
    internal object? Catalog(string what) => what switch
    {
        "id" => (long)SystemTypeId,
        "len" => MaxLength,
        "prec" => NumericPrecision,
        "scale" => NumericScale,
        "name" => Name,
        "chars" => Name switch { "text" or "image" => int.MaxValue, "ntext" => int.MaxValue / 2, _ when IsText || Name.EndsWith("binary") => Size < 0 ? -1 : Name.StartsWith('n') ? Size / 2 : Size, _ => null },
        "nprec" => Name is "tinyint" or "smallint" or "int" or "bigint" or "decimal" or "money" or "float" or "real" ? NumericPrecision : null,
        "nscale" => Name is "tinyint" or "smallint" or "int" or "bigint" or "decimal" or "money" ? NumericScale : null,
        _ => null,
    };

    internal static SqlType Infer(List<object?[]> rows, int i)
    {
        var values = rows.Select(r => r[i]).Where(v => v != null).ToList();
        return values.Count == 0 ? new("int")
            : values.All(v => v is long l && l is >= int.MinValue and <= int.MaxValue) ? new("int")
            : values.All(v => v is long) ? new("bigint")
            : values.All(v => v is long or double) ? new("float")
            : values.All(v => v is byte[]) ? new("varbinary", values.Any(v => ((byte[])v!).Length > 8000) ? -1 : 8000)
            : new("nvarchar", values.Any(v => System.Convert.ToString(v, CultureInfo.InvariantCulture)!.Length > 4000) ? -1 : 8000);
    }

    /// <summary>Turns a SQLite value into the CLR value SQL Server would give for this type.</summary>
    internal object? Convert(object? v)
    {
        var c = CultureInfo.InvariantCulture;
        long L() => v is long l ? l : v is double d ? (long)d : long.Parse(v.ToString()!, c);
        return v == null ? null : Name switch
        {
            "tinyint" => checked((byte)L()), "smallint" => checked((short)L()), "int" => checked((int)L()), "bigint" => L(),
            "bit" => L() != 0,
            "float" => System.Convert.ToDouble(v, c), "real" => System.Convert.ToSingle(v, c),
            "decimal" or "money" => v is string s ? decimal.Parse(s, NumberStyles.Float, c) : System.Convert.ToDecimal(v, c),
            "datetime" or "datetime2" or "date" => DateTime.Parse(v.ToString()!, c),
            "time" => TimeSpan.Parse(v.ToString()!, c),
            "uniqueidentifier" => v is byte[] b ? new Guid(b) : Guid.Parse(v.ToString()!),
            "timestamp" or "binary" or "varbinary" or "image" => v is byte[] ? v : v is long n ? BitConverter.GetBytes(n).Reverse().ToArray() : Encoding.UTF8.GetBytes(v.ToString()!),
            _ => v is byte[] t ? Encoding.UTF8.GetString(t) : System.Convert.ToString(v, c),
        };
    }
}

public sealed record SqlColumn(string Name, SqlType Type, bool Nullable, string? BaseTable);

/// <summary>One statement's outcome: a result set (Columns/Rows), a row count (-1 = none), or a database change.</summary>
public sealed class SqlResult
{
    public string Verb = "";
    public SqlColumn[]? Columns;
    public List<object?[]> Rows = [];
    public long RowCount = -1;
    public string? OldDatabase, NewDatabase;
}

public sealed class SqlError(int number, string message, byte severity = 16, byte state = 1) : Exception(message)
{
    public int Number => number;
    public byte Class => severity;
    public byte State => state;
}

/// <summary>Results of a batch, in order; Error is the error that stopped it, if any.</summary>
public sealed class SqlBatchResult
{
    public List<SqlResult> Results = [];
    public SqlError? Error;
}

public sealed class SqlEngine : IDisposable
{
    internal readonly Dictionary<string, string> Files = new(StringComparer.OrdinalIgnoreCase);
    readonly string dir = Path.Combine(Path.GetTempPath(), "sqlserver-standin-" + Guid.NewGuid().ToString("N"));

    /// <summary>Creates one SQLite database per data/*.sql script (the file name is the database name).</summary>
    public SqlEngine(string dataDir)
    {
        Directory.CreateDirectory(dir);
        foreach (var script in Directory.GetFiles(dataDir, "*.sql").Order())
        {
            var name = Path.GetFileNameWithoutExtension(script);
            var path = Path.Combine(dir, name + ".sqlite");
            using (var c = new SqliteConnection($"Data Source={path};Pooling=False"))
            {
                c.Open();
                using var cmd = c.CreateCommand();
                cmd.CommandText = File.ReadAllText(script);
                cmd.ExecuteNonQuery();
            }
            Files[name] = path;
        }
    }

    public IReadOnlyCollection<string> Databases => Files.Keys;

    /// <summary>Opens a session on a database; throws SqlError 4060 when there is no such database.</summary>
    public SqlSession Open(string database) => new(this, database);

    public void Dispose()
    {
        try { Directory.Delete(dir, true); } catch (IOException) { }
    }
}

/// <summary>A connection to one database at a time (USE switches it); not thread-safe.</summary>
public sealed class SqlSession : IDisposable
{
    readonly SqlEngine engine;
    readonly HashSet<string> attached = new(StringComparer.OrdinalIgnoreCase);
    SqliteConnection conn;
    static readonly ConcurrentDictionary<string, Regex> likes = new();

    public string Database { get; private set; }

    internal SqlSession(SqlEngine engine, string database)
    {
        this.engine = engine;
        if (!Connect(database))
            throw new SqlError(4060, $"Cannot open database \"{database}\" requested by the login. The login failed.", 11);
    }

    bool Connect(string database)
    {
        var name = engine.Files.Keys.FirstOrDefault(k => k.Equals(database, StringComparison.OrdinalIgnoreCase));
        if (name == null) return false;
        conn?.Dispose();
        attached.Clear();
        conn = new SqliteConnection($"Data Source={engine.Files[name]};Pooling=False");
        conn.Open();
        conn.CreateFunction("like", (string p, string v) => Like(p, v, null));
        conn.CreateFunction("like", (string p, string v, string e) => Like(p, v, e));
        conn.CreateFunction("objname", (string n) => ObjectName(n));
        // The second OBJECT_ID argument is ignored here. SQL Server instead returns NULL when the
        // object is not of the given type.
        conn.CreateFunction("objname", (string n, string _) => ObjectName(n));
        conn.CreateFunction("sqltype", (string decl, string what) => SqlType.Parse(decl)?.Catalog(what));
        Database = name;
        return true;
    }

    /// <summary>Runs a T-SQL batch; parameters are keyed by name with '@' (e.g. "@id").</summary>
    public SqlBatchResult Execute(string sql, IReadOnlyDictionary<string, object?>? parameters = null)
    {
        var batch = new SqlBatchResult();
        try
        {
            foreach (var statement in TSql.Split(sql))
            {
                // A SET statement other than SET @variable is dropped without effect, so options
                // such as NOCOUNT or ANSI_NULLS change nothing here, unlike SQL Server, which
                // applies them to the session.
                var verb = statement[0].Text.ToLowerInvariant();
                if (verb == "use")
                {
                    var old = Database;
                    var target = statement.Count > 1 ? statement[1].Text : "";
                    if (!Connect(target))
                        throw new SqlError(911, $"Database '{target}' does not exist. Make sure that the name is entered correctly.");
                    batch.Results.Add(new SqlResult { Verb = verb, OldDatabase = old, NewDatabase = Database });
                }
                else if (verb != "set" || statement.Count < 2 || statement[1].Text.StartsWith('@'))
                {
                    var result = Run(TSql.ToSqlite(statement, SchemaOf, Database), parameters);
                    result.Verb = verb;
                    batch.Results.Add(result);
                }
            }
        }
        catch (SqlError e) { batch.Error = e; }
        catch (Exception e) when (e is FormatException or OverflowException or InvalidCastException)
        {
            // Every failed CLR conversion becomes error 245 here, including overflow, which SQL
            // Server reports as arithmetic overflow error 8115.
            batch.Error = new SqlError(245, "Conversion failed: " + e.Message);
        }
        return batch;
    }

    string SchemaOf(string? database)
    {
        if (string.IsNullOrEmpty(database) || database.Equals(Database, StringComparison.OrdinalIgnoreCase)) return "main";
        var name = engine.Files.Keys.FirstOrDefault(k => k.Equals(database, StringComparison.OrdinalIgnoreCase))
            ?? throw new SqlError(208, $"Invalid object name '{database}'.");
        if (attached.Add(name))
            Run($"ATTACH DATABASE '{engine.Files[name].Replace("'", "''")}' AS `{name}`", null);
        return name;
    }

    SqlResult Run(string sql, IReadOnlyDictionary<string, object?>? parameters)
    {
        var db = conn.Handle!;
        if (raw.sqlite3_prepare_v2(db, sql, out var stmt) != raw.SQLITE_OK) throw Error(db);
        try
        {
            for (int i = 1; i <= raw.sqlite3_bind_parameter_count(stmt); i++)
            {
                var name = raw.sqlite3_bind_parameter_name(stmt, i).utf8_to_string();
                var key = parameters?.Keys.FirstOrDefault(k => string.Equals(k, name, StringComparison.OrdinalIgnoreCase));
                if (key == null) throw new SqlError(137, $"Must declare the scalar variable \"{name}\".", 15, 2);
                Bind(stmt, i, parameters[key]);
            }
            int n = raw.sqlite3_column_count(stmt), rc;
            long changes = raw.sqlite3_total_changes(db);
            var rows = new List<object?[]>();
            while ((rc = raw.sqlite3_step(stmt)) == raw.SQLITE_ROW)
            {
                var row = new object?[n];
                for (int i = 0; i < n; i++)
                    row[i] = raw.sqlite3_column_type(stmt, i) switch
                    {
                        raw.SQLITE_INTEGER => raw.sqlite3_column_int64(stmt, i),
                        raw.SQLITE_FLOAT => raw.sqlite3_column_double(stmt, i),
                        raw.SQLITE_TEXT => raw.sqlite3_column_text(stmt, i).utf8_to_string(),
                        raw.SQLITE_BLOB => raw.sqlite3_column_blob(stmt, i).ToArray(),
                        _ => null,
                    };
                rows.Add(row);
            }
            if (rc != raw.SQLITE_DONE) throw Error(db);
            if (n == 0)
                return new SqlResult { RowCount = Regex.IsMatch(sql, @"^\s*(insert|update|delete)\b", RegexOptions.IgnoreCase) ? raw.sqlite3_total_changes(db) - changes : -1 };
            var columns = new SqlColumn[n];
            for (int i = 0; i < n; i++)
            {
                var type = SqlType.Parse(raw.sqlite3_column_decltype(stmt, i).utf8_to_string()) ?? SqlType.Infer(rows, i);
                string schema = raw.sqlite3_column_database_name(stmt, i).utf8_to_string(), table = raw.sqlite3_column_table_name(stmt, i).utf8_to_string();
                var notNull = 0;
                if (table != null)
                    raw.sqlite3_table_column_metadata(db, schema, table, raw.sqlite3_column_origin_name(stmt, i).utf8_to_string(), out _, out _, out notNull, out _, out _);
                foreach (var row in rows) row[i] = type.Convert(row[i]);
                columns[i] = new SqlColumn(raw.sqlite3_column_name(stmt, i).utf8_to_string(), type, notNull == 0 || rows.Any(r => r[i] == null), table);
            }
            return new SqlResult { Columns = columns, Rows = rows, RowCount = rows.Count };
        }
        finally { raw.sqlite3_finalize(stmt); }
    }

    static void Bind(sqlite3_stmt s, int i, object? v)
    {
        var c = CultureInfo.InvariantCulture;
        _ = v switch
        {
            null or DBNull => raw.sqlite3_bind_null(s, i),
            bool b => raw.sqlite3_bind_int64(s, i, b ? 1 : 0),
            byte or sbyte or short or ushort or int or uint or long => raw.sqlite3_bind_int64(s, i, System.Convert.ToInt64(v, c)),
            float or double or decimal => raw.sqlite3_bind_double(s, i, System.Convert.ToDouble(v, c)),
            byte[] bytes => raw.sqlite3_bind_blob(s, i, bytes),
            DateTime d => raw.sqlite3_bind_text(s, i, d.ToString("yyyy-MM-dd HH:mm:ss.fff", c)),
            Guid g => raw.sqlite3_bind_text(s, i, g.ToString().ToUpperInvariant()),
            _ => raw.sqlite3_bind_text(s, i, System.Convert.ToString(v, c)),
        };
    }

    /// <summary>Maps SQLite's message to the SQL Server error a client would get for the same fault.</summary>
    static SqlError Error(sqlite3 db)
    {
        var msg = raw.sqlite3_errmsg(db).utf8_to_string();
        Match m;
        if ((m = Regex.Match(msg, @"^no such table: (?:\w+\.)?(.+)$")).Success) return new(208, $"Invalid object name '{m.Groups[1].Value}'.");
        if ((m = Regex.Match(msg, @"^no such column: (?:.+\.)?(.+)$")).Success) return new(207, $"Invalid column name '{m.Groups[1].Value}'.");
        if ((m = Regex.Match(msg, @"^near ""(.*)"": syntax error$")).Success) return new(102, $"Incorrect syntax near '{m.Groups[1].Value}'.", 15);
        if (msg == "incomplete input") return new(102, "Incorrect syntax near the end of the batch.", 15);
        if ((m = Regex.Match(msg, @"^no such function: (.+)$")).Success) return new(195, $"'{m.Groups[1].Value}' is not a recognized built-in function name.", 15, 10);
        if ((m = Regex.Match(msg, @"^table (.+) already exists$")).Success) return new(2714, $"There is already an object named '{m.Groups[1].Value.Trim('`', '"')}' in the database.");
        // Any UNIQUE failure is reported as 2627 here, while SQL Server raises 2601 when a unique
        // index, rather than a constraint, is violated.
        if (msg.StartsWith("UNIQUE constraint failed")) return new(2627, "Violation of UNIQUE KEY constraint. Cannot insert duplicate key. " + msg, 14);
        // Other SQLite faults keep SQLite's own message under number 50000, where SQL Server would
        // give its own number and text.
        return new(50000, msg);
    }

    /// <summary>T-SQL LIKE: % _ [set] [^set], case-insensitive.</summary>
    static bool? Like(string? pattern, string? value, string? escape)
    {
        // Matching ignores case for every pattern, whereas in SQL Server case sensitivity follows
        // the collation of the operands.
        if (pattern == null || value == null) return null;
        var re = likes.GetOrAdd(pattern + "\0" + escape, _ =>
        {
            var sb = new StringBuilder("^");
            for (int i = 0; i < pattern.Length; i++)
            {
                char ch = pattern[i];
                int end;
                if (escape?.Length == 1 && ch == escape[0] && i + 1 < pattern.Length) sb.Append(Regex.Escape(pattern[++i].ToString()));
                else if (ch == '%') sb.Append(".*");
                else if (ch == '_') sb.Append('.');
                else if (ch == '[' && (end = pattern.IndexOf(']', i + 2)) > 0)
                {
                    var set = pattern[(i + 1)..end].Replace("\\", @"\\").Replace("[", @"\[");
                    sb.Append(set.StartsWith('^') ? "[^" + set[1..] + "]" : "[" + set + "]");
                    i = end;
                }
                else sb.Append(Regex.Escape(ch.ToString()));
            }
            return new Regex(sb.Append('$').ToString(), RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);
        });
        return re.IsMatch(value);
    }

    /// <summary>The object part of a possibly multi-part, bracketed name, as OBJECT_ID reads it.</summary>
    static string? ObjectName(string? name)
    {
        // Only the last name part is kept, so a database or schema prefix does not change which
        // object OBJECT_ID finds here, unlike SQL Server.
        if (name == null) return null;
        var parts = Regex.Matches(name, @"\[((?:[^\]]|\]\])*)\]|""((?:[^""]|"""")*)""|([^.]+)|(?<=\.)(?=\.)");
        var last = parts.LastOrDefault();
        return last == null ? "" : last.Groups[1].Success ? last.Groups[1].Value.Replace("]]", "]") : last.Groups[2].Success ? last.Groups[2].Value.Replace("\"\"", "\"") : last.Value.Trim();
    }

    public void Dispose() => conn?.Dispose();
}
