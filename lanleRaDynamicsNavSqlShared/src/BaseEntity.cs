/*
 * Base class for entities that read from a SQL Server database whose tables are named per company
 * as "Company$Suffix". Subclasses describe their tables in GetTables. GetData prepares the
 * request, has QueryHelper build SQL from those tables, and streams rows typed by the requested
 * fields. The static helpers find dimension codes and add one joined subquery, plus a Code and
 * Name field pair, per dimension. They do this only when the company has a Dimension Set Entry
 * table and the main table has a Dimension Set ID column. Each helper opens its own connection.
 */
using System.Data;
using System.Data.Common;
using lanleRa.ConnectorLib;
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNavSql.Shared.Entities;

public abstract class BaseEntity : ConnectorEntity
{
	/// <summary>
	/// With a null company, reads every company name from the configured database's Company table
	/// and collects the Dimension codes of each; otherwise reads only the given company. The result
	/// is deduplicated, so a code present in two companies appears once.
	/// </summary>
	protected static List<string> GetDimensions(string? company, Dictionary<string, string> service, Dictionary<string, string> credentials)
	{
		var result = new List<string>();

		using var database = DatabaseHelper.GetDbConnection(service, credentials);

		if (company == null) {
			// Doubling "]" keeps the database name inside the bracketed identifier, e.g. "a]b"
			// becomes [a]]b].
			var sql = $"select Name from [{service["Database"].Replace("]", "]]")}]..Company";

			var dataSet = DatabaseHelper.GetDataSet(database, sql);

			// No data set means no companies, so the empty list is returned.
			if (dataSet == null)
				return result;

			foreach (DataRow row in dataSet.Tables[0].Rows) {
				var companyName = row["Name"].ToString();

				if (string.IsNullOrEmpty(companyName))
					continue;

				// Each listed character becomes an underscore before the table name is built, e.g.
				// "Sales/EU" gives [Sales_EU$Dimension].
				foreach (var invalidChar in new[] { '[', ']', '.', '/', '\\', '\'', '"' })
					companyName = companyName?.Replace(invalidChar, '_');

				sql = $"select Code from [{companyName}$Dimension]";

				var dataSet2 = DatabaseHelper.GetDataSet(database, sql);

				foreach (DataRow row2 in dataSet2.Tables[0].Rows)
					if (row2["Code"].ToString() is {} dimension)
						result.Add(dimension);
			}
		} else {
			var sql = $"select Code from [{company.Replace("]", "]]")}$Dimension]";

			var dataSet = DatabaseHelper.GetDataSet(database, sql);

			foreach (DataRow row in dataSet.Tables[0].Rows)
				if (row["Code"].ToString() is {} dimension)
					result.Add(dimension);
		}

		return result.Distinct().ToList();
	}

	/// <summary>
	/// The interpolation emits the literal text {Company}, the same placeholder form the subclasses
	/// use in table names. Quotes in the code are doubled, e.g. O'Neil becomes 'O''Neil'.
	/// </summary>
	protected static string GetDimensionSql(string dimension)
	{
		return "select DimensionSet.[Dimension Set ID], DimensionValue.Code, DimensionValue.Name " +
		       $"from [{"{Company}"}$Dimension Set Entry] DimensionSet " +
		       $"left join [{"{Company}"}$Dimension Value] DimensionValue on DimensionSet.[Dimension Code] = DimensionValue.[Dimension Code] " +
		       $"AND DimensionSet.[Dimension Value Code] = DimensionValue.[Code] where DimensionSet.[Dimension Code] = '{dimension.Replace("'", "''")}'";
	}

	protected static HashSet<string> GetColumnSet(string? company, string tableSuffix, Dictionary<string, string> service, Dictionary<string, string> credentials)
	{
		using var database = DatabaseHelper.GetDbConnection(service, credentials);

		// A null or empty company yields the bare suffix as the table name.
		var fullTableName = string.IsNullOrEmpty(company)
			? tableSuffix
			: $"{company}${tableSuffix}";

		return DatabaseHelper.GetTableColumnSet(database, fullTableName);
	}

	protected static bool CompanyTableExists(string? company, string tableSuffix, Dictionary<string, string> service, Dictionary<string, string> credentials)
	{
		using var database = DatabaseHelper.GetDbConnection(service, credentials);

		var fullTableName = string.IsNullOrEmpty(company)
			? tableSuffix
			: $"{company}${tableSuffix}";

		return DatabaseHelper.TableExists(database, fullTableName);
	}

	/// <summary>
	/// Adds one inner-joined subquery per dimension, aliased by the dimension code and joined to
	/// the main alias on Dimension Set ID on both sides. It stops early when the company lacks a
	/// Dimension Set Entry table or the main table lacks that column.
	/// </summary>
	protected static void AddDimensionTables(List<TableMetadata> tables, string mainTableAlias, string? company,
		Dictionary<string, string> service, Dictionary<string, string> credentials, string mainTableSuffix)
	{
		if (!CompanyTableExists(company, "Dimension Set Entry", service, credentials))
			return;

		var mainTableColumns = GetColumnSet(company, mainTableSuffix, service, credentials);
		if (!mainTableColumns.Contains("Dimension Set ID"))
			return;

		foreach (var dimension in GetDimensions(company, service, credentials))
		{
			var sql = GetDimensionSql(dimension);
			tables.Add(new TableMetadata(sql, dimension, mainTableAlias, lanleRa.Microservice.Shared.Enums.JoinMethod.InnerJoin, new[] { "Dimension Set ID", "Dimension Set ID" }));
		}
	}

	/// <summary>
	/// Mirrors AddDimensionTables: the field table names are the same dimension codes used as
	/// aliases there, each with Code and Name. The caller passes the main table's column set
	/// instead of having it read here.
	/// </summary>
	protected static void AddDimensionFields(List<FieldMetadata> fields, string? company,
		Dictionary<string, string> service, Dictionary<string, string> credentials, HashSet<string> mainTableColumns)
	{
		if (!CompanyTableExists(company, "Dimension Set Entry", service, credentials))
			return;

		if (!mainTableColumns.Contains("Dimension Set ID"))
			return;

		foreach (var dimension in GetDimensions(company, service, credentials))
		{
			fields.Add(new FieldMetadata(dimension, "Code", $"{dimension} code", lanleRa.Microservice.Shared.Enums.FieldType.String, false));
			fields.Add(new FieldMetadata(dimension, "Name", $"{dimension} name", lanleRa.Microservice.Shared.Enums.FieldType.String, false));
		}
	}

	public string GetQuerySql(QueryRequest request)
	{
		// The table list is rebuilt on each call for the request's company.
		return QueryHelper.GetQuerySql(request, GetTables(request.Company, request.Service, request.Credentials));
	}

	public override async IAsyncEnumerable<Dictionary<string, object?>> GetData(QueryRequest request)
	{
		using var database = DatabaseHelper.GetDbConnection(request.Service, request.Credentials);

		// Runs before the SQL is generated, because GetQuerySql reads the request.
		QueryHelper.PrepareQuery(request);
		var query = GetQuerySql(request);

		// A null query ends the stream with no rows, while an empty or blank one is treated as a
		// failure.
		if (query is null)
			yield break;

		if (string.IsNullOrWhiteSpace(query))
			throw new ConnectorException("Bad request", "Failed to generate query");

		// Maps each field alias to its type for typing the returned values; duplicate aliases make
		// ToDictionary throw.
		var dataTypes = request.Query.Fields.ToDictionary(field => field.Alias, field => field.Type);

		// Rows are pulled one at a time, and the connection stays open until enumeration finishes
		// or is disposed.
		await using var enumerator = QueryHelper.GetData(database, query, dataTypes).GetAsyncEnumerator();
		while (await enumerator.MoveNextAsync())
			yield return enumerator.Current;
	}

	public abstract List<TableMetadata> GetTables(string? company, Dictionary<string, string> service, Dictionary<string, string> credentials);
}
