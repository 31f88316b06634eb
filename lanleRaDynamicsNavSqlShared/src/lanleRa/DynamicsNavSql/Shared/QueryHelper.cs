/*
 * Turns a QueryRequest into a T-SQL select statement and runs SQL against a DbConnection,
 * returning either a whole DataSet or a stream of rows as dictionaries. The request should first
 * pass ValidateRequest and then PrepareQuery, which fills in field aliases and normalises
 * restriction conjunctives. GetQuerySql relies on those conjunctives to join the where clauses.
 * GetQuerySql builds the from clause out of TableMetadata, then adds fields, restrictions and
 * sorts through GetFieldSql, which checks each field's table against the set of table aliases in
 * the query. GetData reads each row with ReadRecord, which maps column values by SQL type name,
 * and then TransformRecord turns encoded record-ID columns into text.
 */
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Query;
using lanleRa.Microservice.Shared.Request;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Threading.Tasks;
using System.Data.Common;
using System.Data;
using Microsoft.Data.SqlClient;
using lanleRa.Microservice.Shared.Response;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;

namespace lanleRa.DynamicsNavSql.Shared;

public static class QueryHelper
{
    /// <summary>
    /// The only check is that Entity is not null, empty or whitespace; on failure the reason is
    /// returned through message and on success message is null.
    /// </summary>
    public static bool ValidateRequest(
        QueryRequest request,
        out string message)
    {
        if (string.IsNullOrWhiteSpace(request.Entity))
        {
            message = "Entity cannot be blank";
            return false;
        }

        message = null;
        return true;
    }

    /// <summary>
    /// Must run before GetQuerySql, because the where clause joins restrictions with a single space
    /// and relies on each one carrying its own leading conjunctive.
    /// </summary>
    internal static void PrepareQuery(QueryRequest request)
    {
        FixConjunctives(request.Query);

        foreach (var field in request.Query.Fields)
        {
            // Only fields without an alias get one, so an explicit alias is kept; for example,
            // TableName "Customer" with Name "No." becomes "Customer_No.", while a field with no
            // table keeps its plain name.
            field.Alias ??= string.IsNullOrWhiteSpace(field.TableName)
                ? field.Name
                : $"{field.TableName}_{field.Name}";
        }
    }

    /// <summary>
    /// The result is either a DataSet holding one DataTable or, if anything throws, the exception's
    /// message string, so callers must check the runtime type of the returned object.
    /// </summary>
    public static async Task<object> GetDataSet(DbConnection db, string sql)
    {
        try
        {
            // The connection is opened only when it is fully closed; other states are left as they
            // are.
            if (db.State == ConnectionState.Closed)
            {
                db.Open();
            }

            using var command = db.CreateCommand();
            command.CommandText = sql;
            // The command timeout is 300 seconds.
            command.CommandTimeout = 300;

            var ds = new DataSet();
            var table = new DataTable();
            using var reader = command.ExecuteReader();
            table.Load(reader);
            ds.Tables.Add(table);

            return await Task.FromResult(ds);
        }
        catch (Exception ex)
        {
            return ex.Message;
        }
    }

    /// <summary>
    /// Rows are yielded lazily while the reader is open, so the connection stays busy until the
    /// caller finishes or disposes the enumeration. fieldTypes is not consulted here.
    /// </summary>
    public static async IAsyncEnumerable<Dictionary<string, object>> GetData(
        DbConnection db,
        string sql,
        Dictionary<string, FieldType> fieldTypes)
    {
        db.Open();

        using var command = db.CreateCommand();
        command.CommandText = sql;
        command.CommandTimeout = 300;

        using var reader = await command.ExecuteReaderAsync();
        if (!reader.HasRows)
        {
            yield break;
        }

        // If the provider gives no column schema, nothing is yielded.
        var columns = reader.GetColumnSchema();
        if (columns == null)
        {
            yield break;
        }

        while (reader.Read())
        {
            var obj = ReadRecord(reader, columns);
            TransformRecord(obj);
            yield return obj;
        }

        // Reached only when the loop runs to the end; leaving the enumeration early or taking a
        // yield break skips this close.
        db.Close();
    }

    /// <summary>
    /// Any column whose name ends in "Related Record ID" and holds bytes is decoded into text or
    /// dropped. For example, a decoded table number 18 with keys ["10000"] becomes "18, 10000".
    /// </summary>
    private static void TransformRecord(Dictionary<string, object> record)
    {
        // The key list is copied first so entries can be replaced or removed inside the loop.
        var attachmentColumnNames = record.Keys
            .Where(k => k.EndsWith("Related Record ID"))
            .ToList();
        foreach (var columnName in attachmentColumnNames)
        {
            if (record[columnName] is byte[] bytes)
            {
                var recordData = AttachmentHelper.DecodeRecordId(bytes);
                // A decoded value with no table number or no keys is treated as empty, and the
                // column is removed rather than left as raw bytes.
                if (recordData.TableNumber > 0 && recordData.Keys.Count > 0)
                {
                    record[columnName] = $"{recordData.TableNumber}, {string.Join(", ", recordData.Keys)}";
                }
                else
                {
                    record.Remove(columnName);
                }
            }
        }
    }

    /// <summary>
    /// Builds one row as a column-name dictionary. Columns that are null, blank or an empty date
    /// are left out, so consumers must treat missing keys as empty.
    /// </summary>
    private static Dictionary<string,object> ReadRecord(DbDataReader reader, ReadOnlyCollection<DbColumn> columns)
    {
        // emptyDate serves as the marker for an empty date. An exact match is dropped, and a match
        // on the date part alone is read as a time-only value.
        var emptyDate = new DateTime(1753, 1, 1);
        var obj           = new Dictionary<string, object>();
        foreach (var col in columns)
        {
            if (!col.ColumnOrdinal.HasValue)
            {
                continue;
            }

            // Columns without a type name are skipped along with database nulls. As a result,
            // GetValue in the default branch never sees DBNull.
            if (reader.IsDBNull(col.ColumnOrdinal.Value) || col.DataTypeName == null)
            {
                continue;
            }

            switch (col.DataTypeName.ToLower())
            {
                case "varchar":
                case "char":
                    var str = reader.GetString(col.ColumnOrdinal.Value);
                    // Blank character values are omitted entirely rather than stored as empty
                    // strings.
                    if (string.IsNullOrWhiteSpace(str))
                    {
                        continue;
                    }
                    obj[col.ColumnName] = str.Trim();
                    break;
                case "datetime":
                    var date = reader.GetDateTime(col.ColumnOrdinal.Value);
                    if (date == emptyDate)
                    {
                        break;
                    }
                    else if (date.Date == emptyDate.Date)
                    {
                        // A value on emptyDate's day with a time part keeps only that time:
                        // emptyDate's day at 08:30 becomes DateTime.MinValue at 08:30.
                        date = DateTime.MinValue + date.TimeOfDay;
                        obj[col.ColumnName] = date;
                    }
                    else
                    {
                        obj[col.ColumnName] = date;
                    }
                    break;
                case "int":
                    // The typed getters keep the column's own numeric type (int, short, byte or
                    // decimal) instead of boxing whatever GetValue would return.
                    obj[col.ColumnName] = reader.GetInt32(col.ColumnOrdinal.Value);
                    break;
                case "smallint":
                    obj[col.ColumnName] = reader.GetInt16(col.ColumnOrdinal.Value);
                    break;
                case "tinyint":
                    obj[col.ColumnName] = reader.GetByte(col.ColumnOrdinal.Value);
                    break;
                case "decimal":
                    obj[col.ColumnName] = reader.GetDecimal(col.ColumnOrdinal.Value);
                    break;
                default:
                    var v = reader.GetValue(col.ColumnOrdinal.Value);
                    if (v == null)
                    {
                        break;
                    }
                    // Any other string value is trimmed the same way as char/varchar, but a blank
                    // string here is kept as empty.
                    obj[col.ColumnName] = v is string s
                        ? s.Trim()
                        : v;
                    break;

            }
        }

        return obj;
    }

    /// <summary>
    /// Returns null when there are no tables. Field, sort and restriction SQL all receive the table
    /// alias set, so a field from a table not in this query becomes NULL instead of failing.
    /// </summary>
    internal static string GetQuerySql(QueryRequest request, List<TableMetadata> tables)
    {
        // Get table SQL with table alias list
        (var table, var tableAliases) = GetTableSqlWithAliases(tables, request.Company);
        if (table == null)
        {
            // Table or view not found for entity
            return null;
        }

        // Select
        var sb = new StringBuilder("select ");

        // Include top X
        if (request.Query.MaxRecords > 0)
        {
            // MaxRecords of zero or less means no top clause.
            sb.Append("top " + request.Query.MaxRecords + " ");
        }

        if (request.Query.Fields != null && request.Query.Fields.Count > 0)
        {
            // Add fields
            // Always add the alias so datatable columns have the correct name
            var fields = request.Query.Fields
                .Select(field => GetFieldSql(field, request.CompanyName, request.Company, tableAliases))
                .ToList();
            // This drops any field whose generated SQL came back blank, so no empty entries reach
            // the select list.
            fields = fields.Where(field => !string.IsNullOrWhiteSpace(field)).ToList();
            sb.Append(string.Join(", ", fields));
        }
        else
        {
            // Include all fields for the entity
            sb.Append("*");
        }
        sb.Append(" from " + table);

        // Filter
        if (request.Query.HasRestrictions)
        {
            sb.Append(" where ");
            // Restrictions are joined with a plain space because each one already starts with its
            // conjunctive, for example "" for the first, then " and " or " or ".
            sb.Append(string.Join(" ", GetRestrictionSql(request.Query.Restrictions, request.CompanyName, request.Company, tableAliases)));
        }

        // Sort
        if (request.Query.Sorting != null && request.Query.Sorting.Count > 0)
        {
            var sorts = request.Query.Sorting
                .Select(sort => GetSortSql(sort, request.CompanyName, request.Company, tableAliases))
                .ToList();
            sb.Append(" order by " + string.Join(", ", sorts));
        }

        return sb.ToString();
    }

    /// <summary>
    /// Concatenates the SQL for every table in list order. The first table should have no
    /// JoinToTable, because each later joined table adds its own " left join " prefix. Each table's
    /// alias, or its name when there is no alias, goes into the set used for field checks.
    /// </summary>
    private static (string Table, HashSet<string> TableAliases) GetTableSqlWithAliases(List<TableMetadata> tables, string company)
    {
        var tableAliases = new HashSet<string>();
        if (tables.Count == 0)
        {
            return (null, tableAliases);
        }

        var sb = new StringBuilder();
        foreach (var table in tables)
        {
            sb.Append(GetTableSql(table));
            tableAliases.Add(table.Alias ?? table.Table);
        }

        // The {Company} placeholder in table names and scripts is replaced with company, with "]"
        // doubled so the value fits inside brackets.
        var query = sb.ToString().Replace("{Company}", company?.Replace("]", "]]"));
        return (query, tableAliases);
    }

    private static string GetTableSql(TableMetadata table)
    {
        var sb = new StringBuilder();

        // Add table or script
        sb.Append(string.IsNullOrWhiteSpace(table.Script)
            ? $"[{table.Table}]"
            : $"({table.Script})");

        // Add alias
        if (!string.IsNullOrWhiteSpace(table.Alias))
        {
            // Aliases containing a space are bracketed; others are written bare.
            sb.Append(" as " + (table.Alias.Contains(' ')
                ? $"[{table.Alias}]"
                : table.Alias));
        }

        // Add join
        if (!string.IsNullOrWhiteSpace(table.JoinToTable))
        {
            // The join keyword goes at the front, so [Ledger] as L becomes " left join [Ledger] as
            // L on ...".
            sb.Insert(0, GetJoinTypeSql());
            // The join uses the alias when there is one; for example, {"Customer No.": "No."}
            // gives [L].[Customer No.] = [C].[No.].
            sb.Append(" on " + GetJoinSql(table.Alias ?? table.Table, table.JoinToTable, table.JoinFields));
        }

        return sb.ToString();
    }

    private static string GetJoinTypeSql()
    {
        return " left join ";
    }

    private static string GetJoinSql(
        string table,
        string joinToTable,
        Dictionary<string, string> joinFields)
    {
        var joins = new List<string>();
        foreach (var kv in joinFields)
        {
            var query = $"[{table}].[{kv.Key}] = "
                + $"[{joinToTable}].[{kv.Value}]";
            joins.Add(query);
        }

        // Several join fields are combined with "and"; an empty dictionary produces an empty on
        // clause.
        return string.Join(" and ", joins);
    }

    /// <summary>
    /// useAlias is false for sorts and restrictions, where SQL Server does not accept an "as"
    /// alias; the select list passes true.
    /// </summary>
    private static string GetFieldSql(
        QueryFieldModel field,
        string companyName,
        string companyId,
        HashSet<string> tableAliases = null,
        bool useAlias = true)
    {
        if (!string.IsNullOrWhiteSpace(field.Script))
        {
            // T-SQL script with company replacement
            var scriptSql = field.Script.Replace("<<COMPANY_NAME>>", companyId);
            return useAlias
                ? scriptSql + " as " + QuoteAlias(field.Alias)
                : scriptSql;
        }

        // Check if the table/view for this field is actually in the query
        if (!string.IsNullOrWhiteSpace(field.TableName) && tableAliases != null && !tableAliases.Contains(field.TableName))
        {
            // Exclude field if table/view not included
            return useAlias && !string.IsNullOrWhiteSpace(field.Alias)
                ? "NULL as " + QuoteAlias(field.Alias)
                : "NULL";
        }

        var fieldSql = string.IsNullOrWhiteSpace(field.TableName)
            ? QuoteIdentifier(field.Name)
            : $"{QuoteIdentifier(field.TableName)}.{QuoteIdentifier(field.Name)}";
        if (useAlias && !string.IsNullOrWhiteSpace(field.Alias))
        {
            fieldSql += " as " + QuoteAlias(field.Alias);
        }

        return fieldSql;
    }

    private static string QuoteIdentifier(string name)
    {
        // "]" is doubled so the name stays inside one bracketed identifier; null becomes [].
        return "[" + (name ?? string.Empty).Replace("]", "]]") + "]";
    }

    private static string QuoteAlias(string alias)
    {
        // The alias is written as a single-quoted string literal with quotes doubled, which SQL
        // Server accepts as a column alias.
        return "'" + (alias ?? string.Empty).Replace("'", "''") + "'";
    }

    private static string GetSortSql(QuerySortModel sort, string companyName, string companyId, HashSet<string> tableAliases = null)
    {
        var sql = GetFieldSql(sort.Field, companyName, companyId, tableAliases, false);
        if (sort.Direction == SortDirection.Descending)
        {
            sql += " DESC";
        }

        return sql;
    }

    private static List<string> GetRestrictionSql(List<QueryRestrictionModel> restrictions, string companyName, string companyId, HashSet<string> tableAliases = null)
    {
        return restrictions
            .Select(restriction => GetRestrictionSql(restriction, companyName, companyId, tableAliases))
            .ToList();
    }

    private static string GetRestrictionSql(QueryRestrictionModel restriction, string companyName, string companyId, HashSet<string> tableAliases = null)
    {
        var conjunctive = GetConjunctive(restriction.Conjunctive);
        var fieldClause = GetFieldSql(restriction.Field, companyName, companyId, tableAliases, false);
        return GetRestrictionSql(conjunctive, fieldClause, restriction.Type, restriction.Value, restriction.Values, companyName, companyId, tableAliases);
    }

    private static string GetRestrictionSql(
        string conjunctive,
        string field,
        RestrictionType type,
        QueryRestrictionValueModel value,
        List<QueryRestrictionValueModel> values,
        string companyName,
        string companyId,
        HashSet<string> tableAliases = null)
    {
        // Every restriction starts as conjunctive, field and operator with single spaces between
        // them; the value part is then chosen by type.
        var sql = conjunctive + " " + field + " " + GetRestrictionType(type) + " ";

        switch (type)
        {
            case RestrictionType.Between:
            case RestrictionType.NotBetween:
                // Between needs at least two values and uses only the first two; with fewer, no
                // operand is appended.
                if (values != null && values.Count > 1)
                {
                    sql += GetRestrictionValue(values[0], type, companyName, companyId, tableAliases)
                        + " and "
                        + GetRestrictionValue(values[1], type, companyName, companyId, tableAliases);
                }
                break;
            case RestrictionType.InList:
            case RestrictionType.NotInList:
                if (values != null)
                {
                    // Unknown value types and null items are dropped and duplicates removed, so
                    // the values 'A', 'B', 'A' give ('A','B').
                    var items = values
                        .Select(item => GetRestrictionValue(item, type, companyName, companyId, tableAliases))
                        .Where(item => item != null)
                        .Distinct()
                        .ToList();
                    sql += "(" + string.Join(",", items) + ")";
                }
                break;
            case RestrictionType.IsNull:
            case RestrictionType.IsNotNull:
                break;
            default:
                sql += GetRestrictionValue(value, type, companyName, companyId, tableAliases);
                break;
        }

        return sql;
    }

    private static string GetConjunctive(RestrictionConjunctive? value)
    {
        // The First and null values both map to an empty string, so only later restrictions get a
        // leading " and " or " or ".
        return value switch
        {
            RestrictionConjunctive.And => " and ",
            RestrictionConjunctive.Or => " or ",
            _ => "",
        };
    }

    private static string GetRestrictionType(RestrictionType type)
    {
        return type switch
        {
            RestrictionType.Equals => "=",
            RestrictionType.DoesNotEqual => "<>",
            RestrictionType.IsGreaterThan => ">",
            RestrictionType.IsLessThan => "<",
            RestrictionType.IsGreaterThanOrEqualTo => ">=",
            RestrictionType.IsLessThanOrEqualTo => "<=",
            RestrictionType.BeginsWith => "like",
            RestrictionType.Contains => "like",
            RestrictionType.EndsWith => "like",
            RestrictionType.DoesNotBeginWith => "not like",
            RestrictionType.DoesNotContain => "not like",
            RestrictionType.DoesNotEndWith => "not like",
            RestrictionType.Between => "between",
            RestrictionType.NotBetween => "not between",
            RestrictionType.InList => "in",
            RestrictionType.NotInList => "not in",
            RestrictionType.IsNull => "is null",
            RestrictionType.IsNotNull => "is not null",
            _ => throw new SwitchExpressionException(type),
        };
    }

    private static string GetRestrictionValue(
        QueryRestrictionValueModel value,
        RestrictionType restrictionType,
        string companyName,
        string companyId,
        HashSet<string> tableAliases = null)
    {
        if (value == null) return null;

        switch (value.Type)
        {
            case RestrictionValueType.Constant:
                // Add in wildcards according to restriction type
                return restrictionType switch
                {
                    RestrictionType.Contains or RestrictionType.DoesNotContain
                        => "'%" + ReplaceWildcards(value.ConstantValue) + "%'",
                    RestrictionType.BeginsWith or RestrictionType.DoesNotBeginWith
                        => "'" + ReplaceWildcards(value.ConstantValue) + "%'",
                    RestrictionType.EndsWith or RestrictionType.DoesNotEndWith
                        => "'%" + ReplaceWildcards(value.ConstantValue) + "'",
                    _
                        => "'" + value.ConstantValue.Replace("'", "''") + "'",
                };

            case RestrictionValueType.Metadata:
                // A Metadata value compares against another column, built without an alias.
                return GetFieldSql(value.Field, companyName, companyId, tableAliases, false);
            default:
                // Other value types give null, which InList filters out; in other operators
                // nothing follows the operator.
                return null;
        }
    }

    private static string ReplaceWildcards(string value)
    {
        // "[" must be escaped before "%" and "_", because those replacements add brackets that
        // must not be escaped again.
        return value.Replace("'", "''")
            .Replace("[", "[[]")
            .Replace("%", "[%]")
            .Replace("_", "[_]");
    }

    /// <summary>
    /// Forces the first restriction to First whatever it held, and turns later null or First values
    /// into And. For example, Or, null, Or becomes First, And, Or.
    /// </summary>
    private static void FixConjunctives(QueryModel query)
    {
        if (query.Restrictions == null)
        {
            return;
        }

        var isFirst = true;
        foreach (var item in query.Restrictions)
        {
            if (isFirst)
            {
                item.Conjunctive = RestrictionConjunctive.First;
            }
            else if (item.Conjunctive == null || item.Conjunctive == RestrictionConjunctive.First)
            {
                item.Conjunctive = RestrictionConjunctive.And;
            }
            isFirst = false;
        }
    }
}
