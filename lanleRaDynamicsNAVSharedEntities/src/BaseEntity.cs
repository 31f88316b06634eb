/*
 * Base for entity descriptions. Subclasses supply table and column metadata, and two static
 * helpers work with dimensions: one queries dimension codes now, and the other returns SQL text
 * that still holds a {Company} token.
 */
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNAV.Shared.Entities;

public abstract class BaseEntity
{
    public abstract List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials);

    public abstract List<FieldMetadata> GetFields(string company, Dictionary<string, string> service, Dictionary<string, string> credentials);
    
    protected static Dictionary<string, string> GetDimensions(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
    {
        var db = DatabaseHelper.GetSqlConnection(service, credentials);
        // Doubling ']' keeps the company name inside the bracketed identifier, so the table read
        // is <company>$Dimension.
        var sql = $"select Code, Name from [{company?.Replace("]", "]]")}$Dimension]";
        var result = DatabaseHelper.GetDataSet(db, sql);
        
        // ReSharper disable once UseObjectOrCollectionInitializer
        var data = new Dictionary<string, string>();

        // A failed query, or a result that is not a DataSet, gives an empty dictionary instead of
        // an error.
        if (result is Exception)
        {
            return data;
        }
        
        var dataSet = result as System.Data.DataSet;

        if (dataSet == null)
        {
            return data;
        }
        
        foreach (System.Data.DataRow row in dataSet.Tables[0].Rows)
        {
            var code = row["Code"].ToString();
            var name = row["Name"].ToString();
            // Add throws if two rows share a Code.
            data.Add(code!, name!);
        }

        return data;
    }

    protected static string GetDimensionSql(string dimension)
    {
        // {{Company}} prints a literal {Company}. Quotes in the dimension are doubled, so O'X
        // becomes 'O''X'. The left join keeps set entries with no matching value, giving them null
        // Code and Name.
        return @$"select DimensionSet.[Dimension Set ID], DimensionValue.Code, DimensionValue.Name
from [{{Company}}$Dimension Set Entry] DimensionSet
left join [{{Company}}$Dimension Value] DimensionValue on DimensionSet.[Dimension Code] = DimensionValue.[Dimension Code] and DimensionSet.[Dimension Value Code] = DimensionValue.Code
where DimensionSet.[Dimension Code] = '{dimension?.Replace("'", "''")}'";
    }
}
