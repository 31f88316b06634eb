using lanleRa.Microservice.Shared.Request;
using Microsoft.Data.SqlClient;

namespace lanleRa.DynamicsSL.Shared.Helpers;

public static class QueryHelper
{
    /// <summary>
    /// "select [top n] fields from [Entity]", or null when db has no such table or view.
    /// </summary>
    public static string GetSqlScript(SqlConnection db, QueryRequest query)
    {
        var columns = DatabaseHelper.Columns(db, query.Entity).Select(row => row[0]).ToHashSet(StringComparer.OrdinalIgnoreCase);
        if (columns.Count == 0)
        {
            return null;
        }

        var fields = query.Query.Fields is { Count: > 0 } list
            ? string.Join(", ", list.Select(field => (field.Script ?? DatabaseHelper.Quote(field.Name)) + " as " + DatabaseHelper.Quote(field.Alias ?? field.Name)))
            : "*";
        return "select " + (query.Query.MaxRecords > 0 ? "top " + query.Query.MaxRecords + " " : "") + fields + " from " + DatabaseHelper.Quote(query.Entity);
    }
}
