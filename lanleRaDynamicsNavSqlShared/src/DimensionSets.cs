/*
 * Exposes dimension sets as one flattened row per set ID, built from a generated SQL query rather
 * than from a named table. GetTables first checks that the company's Dimension Set Entry table
 * exists. It then passes the query from GetDimensionSetsScript as the table's script, under the
 * alias DimensionSets. GetFields lists the columns that query returns, so the field names there
 * and the column aliases in the script must change together.
 */
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNavSql.Shared.Entities;

/// <summary>
/// Represents Business Central dimension sets.
/// </summary>
[Entity("dimension-sets", false, false)]
public class DimensionSets : BaseEntity
{
    /// <inheritdoc />
    public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
    {
        return Task.FromResult(new EntityMetadata("dimension-sets", "Dimension sets", true, false));
    }

    /// <summary>
    /// Builds the query for one company. Each Dimension Set Entry row is paired with the General
    /// Ledger Setup rows, and eight left joins find, for each shortcut dimension code 1 to 8 in the
    /// setup, the entry in the same set with that code. Grouping by set ID and the joined columns
    /// gives one row per set, with NULL columns for shortcuts that have no match.
    /// </summary>
    private static string GetDimensionSetsScript(string company)
    {
        // The company name is spliced straight into bracket-quoted identifiers, so doubling ]
        // keeps it inside the brackets; for example, a company A]B gives [A]]B$Dimension Set
        // Entry].
        company = company?.Replace("]", "]]");
        // Example: set 7 holds DEPT=SALES, PROJ=P1 and AREA=NORTH, and the setup names DEPT and
        // PROJ as shortcuts 1 and 2. That yields ID 7, Value Count 3, Dimension 1 DEPT/SALES,
        // Dimension 2 PROJ/P1, and NULL for the rest. COUNT(*) equals the set's entry count only
        // when the setup holds one row and each join finds at most one match.
        return $"""
                SELECT
                    dse.[Dimension Set ID],
                    COUNT(*) AS [Value Count],
                    d1.[Dimension Value Code] AS [Dimension 1 Value Code],
                    d1.[Dimension Code] AS [Dimension 1 Code],
                    d2.[Dimension Value Code] AS [Dimension 2 Value Code],
                    d2.[Dimension Code] AS [Dimension 2 Code],
                    d3.[Dimension Value Code] AS [Dimension 3 Value Code],
                    d3.[Dimension Code] AS [Dimension 3 Code],
                    d4.[Dimension Value Code] AS [Dimension 4 Value Code],
                    d4.[Dimension Code] AS [Dimension 4 Code],
                    d5.[Dimension Value Code] AS [Dimension 5 Value Code],
                    d5.[Dimension Code] AS [Dimension 5 Code],
                    d6.[Dimension Value Code] AS [Dimension 6 Value Code],
                    d6.[Dimension Code] AS [Dimension 6 Code],
                    d7.[Dimension Value Code] AS [Dimension 7 Value Code],
                    d7.[Dimension Code] AS [Dimension 7 Code],
                    d8.[Dimension Value Code] AS [Dimension 8 Value Code],
                    d8.[Dimension Code] AS [Dimension 8 Code]
                FROM [{company}$General Ledger Setup] gls
                CROSS JOIN [{company}$Dimension Set Entry] dse
                LEFT OUTER JOIN [{company}$Dimension Set Entry] d1 ON d1.[Dimension Set ID] = dse.[Dimension Set ID] AND d1.[Dimension Code] = gls.[Shortcut Dimension 1 Code]
                LEFT OUTER JOIN [{company}$Dimension Set Entry] d2 ON d2.[Dimension Set ID] = dse.[Dimension Set ID] AND d2.[Dimension Code] = gls.[Shortcut Dimension 2 Code]
                LEFT OUTER JOIN [{company}$Dimension Set Entry] d3 ON d3.[Dimension Set ID] = dse.[Dimension Set ID] AND d3.[Dimension Code] = gls.[Shortcut Dimension 3 Code]
                LEFT OUTER JOIN [{company}$Dimension Set Entry] d4 ON d4.[Dimension Set ID] = dse.[Dimension Set ID] AND d4.[Dimension Code] = gls.[Shortcut Dimension 4 Code]
                LEFT OUTER JOIN [{company}$Dimension Set Entry] d5 ON d5.[Dimension Set ID] = dse.[Dimension Set ID] AND d5.[Dimension Code] = gls.[Shortcut Dimension 5 Code]
                LEFT OUTER JOIN [{company}$Dimension Set Entry] d6 ON d6.[Dimension Set ID] = dse.[Dimension Set ID] AND d6.[Dimension Code] = gls.[Shortcut Dimension 6 Code]
                LEFT OUTER JOIN [{company}$Dimension Set Entry] d7 ON d7.[Dimension Set ID] = dse.[Dimension Set ID] AND d7.[Dimension Code] = gls.[Shortcut Dimension 7 Code]
                LEFT OUTER JOIN [{company}$Dimension Set Entry] d8 ON d8.[Dimension Set ID] = dse.[Dimension Set ID] AND d8.[Dimension Code] = gls.[Shortcut Dimension 8 Code]
                GROUP BY dse.[Dimension Set ID],
                    d1.[Dimension Value Code], d1.[Dimension Code],
                    d2.[Dimension Value Code], d2.[Dimension Code],
                    d3.[Dimension Value Code], d3.[Dimension Code],
                    d4.[Dimension Value Code], d4.[Dimension Code],
                    d5.[Dimension Value Code], d5.[Dimension Code],
                    d6.[Dimension Value Code], d6.[Dimension Code],
                    d7.[Dimension Value Code], d7.[Dimension Code],
                    d8.[Dimension Value Code], d8.[Dimension Code]
                """;
    }

    /// <inheritdoc />
    public override List<TableMetadata> GetTables(
        string company,
        Dictionary<string, string> service,
        Dictionary<string, string> credentials)
    {
        // The generated script reads this table, so without it the entity offers no table at all.
        if (!CompanyTableExists(company, "Dimension Set Entry", service, credentials))
        {
            return [];
        }

        // No table name is given here. The source is the generated query, with the real company
        // already written into it, unlike the {Company} token used by the other dimension
        // entities.
        return [new TableMetadata(null) { Script = GetDimensionSetsScript(company), Alias = "DimensionSets" }];
    }

    /// <inheritdoc />
    public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
    {
        // Each name matches a column alias in the script. The set ID and Value Count are integers
        // and every dimension column is a string. A set with no entry for a shortcut leaves that
        // shortcut's two columns NULL because of the left joins.
        return Task.FromResult(new List<FieldMetadata>
        {
            new("DimensionSets", "Dimension Set ID", "Dimension set ID", FieldType.Integer, true),
            new("DimensionSets", "Value Count", "Value count", FieldType.Integer, true),
            new("DimensionSets", "Dimension 1 Value Code", "Dimension 1 value code", FieldType.String, true),
            new("DimensionSets", "Dimension 1 Code", "Dimension 1 code", FieldType.String, false),
            new("DimensionSets", "Dimension 2 Value Code", "Dimension 2 value code", FieldType.String, true),
            new("DimensionSets", "Dimension 2 Code", "Dimension 2 code", FieldType.String, false),
            new("DimensionSets", "Dimension 3 Value Code", "Dimension 3 value code", FieldType.String, true),
            new("DimensionSets", "Dimension 3 Code", "Dimension 3 code", FieldType.String, false),
            new("DimensionSets", "Dimension 4 Value Code", "Dimension 4 value code", FieldType.String, true),
            new("DimensionSets", "Dimension 4 Code", "Dimension 4 code", FieldType.String, false),
            new("DimensionSets", "Dimension 5 Value Code", "Dimension 5 value code", FieldType.String, true),
            new("DimensionSets", "Dimension 5 Code", "Dimension 5 code", FieldType.String, false),
            new("DimensionSets", "Dimension 6 Value Code", "Dimension 6 value code", FieldType.String, true),
            new("DimensionSets", "Dimension 6 Code", "Dimension 6 code", FieldType.String, false),
            new("DimensionSets", "Dimension 7 Value Code", "Dimension 7 value code", FieldType.String, true),
            new("DimensionSets", "Dimension 7 Code", "Dimension 7 code", FieldType.String, false),
            new("DimensionSets", "Dimension 8 Value Code", "Dimension 8 value code", FieldType.String, true),
            new("DimensionSets", "Dimension 8 Code", "Dimension 8 code", FieldType.String, false),
        });
    }
}
