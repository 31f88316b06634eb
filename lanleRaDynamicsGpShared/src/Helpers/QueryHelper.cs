using System.Data.Common;
using Bugsnag;
using lanleRa.Microservice.Shared.Request;

namespace lanleRa.DynamicsGp.Shared.Helpers;

public static class QueryHelper
{
    /// <summary>
    /// Selects the request's fields, each under its alias (a field's Script stands in for its
    /// column), from the entity's table or view, or from the attachment join for the attachment
    /// list; no fields select all columns and MaxRecords gives TOP. The connection is already on
    /// the company's database. Null when the entity is of no known form or the SQL cannot be built.
    /// </summary>
    public static string GetSqlScript(DbConnection db, QueryRequest request, IClient bugsnag)
    {
        try
        {
            var source = request.Entity == MetadataHelper.AttachmentEntity
                ? $"({MetadataHelper.AttachmentScript}) as {Quote(MetadataHelper.AttachmentEntity)}"
                : DatabaseHelper.GetObjectName(request.Entity) is { } table ? Quote(table) : null;
            if (source == null)
            {
                return null;
            }

            var fields = request.Query.Fields is { Count: > 0 } list
                ? string.Join(", ", list.Select(field => (string.IsNullOrWhiteSpace(field.Script)
                    ? (string.IsNullOrWhiteSpace(field.TableName) ? "" : Quote(field.TableName) + ".") + Quote(field.Name)
                    : field.Script) + " as " + Quote(field.Alias ?? field.Name)))
                : "*";
            var top = request.Query.MaxRecords > 0 ? $"top {request.Query.MaxRecords} " : "";
            return $"select {top}{fields} from {source}";
        }
        catch (Exception ex)
        {
            bugsnag?.Notify(ex);
            return null;
        }
    }

    private static string Quote(string name) => "[" + name.Replace("]", "]]") + "]";
}
