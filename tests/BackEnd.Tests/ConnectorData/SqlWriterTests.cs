/*
 * Checks that QueryBuilderSqlWriter renders a QueryBuilderTable tree, the root table with its
 * joined children and their field restrictions, as T-SQL. The DatabaseSyntax is read from JSON and
 * supplies every template the writer fills in. The writer appends to one buffer, so the test calls
 * it in the order a select statement is built: select list, from, joins, then either the where
 * clause or, for a summary child, the group by. GetQuery returns the text, with line endings
 * normalized before comparing.
 */
using lanleRa.ConnectorLib.Sql;
using lanleRa.ConnectorLib.Sql.Syntax;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Query;
using lanleRa.Microservice.Shared.QueryBuilder;
using Newtonsoft.Json;

namespace BackEnd.Tests.ConnectorData;

public class SqlWriterTests
{
    /// <summary>
    /// Templates take {0}, {1} and {2} as their slots. Quote "''" doubles a single quote inside a
    /// constant, TrueValue "1" stands in SQL for a true boolean, and RemoveDays subtracts {1} days
    /// from the date in {0}.
    /// </summary>
    private const string TSql = """
        {"Name":"tsql","SelectQueryFormat":"select {0} from {1}","FieldFormat":"[{0}]","FieldFormatTable":"{0}.[{1}]","AllFields":"*",
         "Alias":"{0} as [{1}]","TableAlias":"{0} {1}","TableFormat":"[{0}]","FieldSeparator":",","TrueValue":"1","FalseValue":"0",
         "OrderBy":{"Format":"order by {0}","ItemFormat":"{0} {1}","Ascending":"asc","Descending":"desc"},
         "Join":{"Format":"{0}","Equality":"{0} = {1}","And":" and ","Inner":"inner join","Left":"left join"},
         "Where":{"Format":"where {0}","And":" and","Or":" or","ValueSeparator":", ","IsNull":"{0} is null","IsNotNull":"{0} is not null",
          "IsEqual":"{0} = {1}","DoesNotEqual":"{0} <> {1}","GreaterThan":"{0} > {1}","LessThan":"{0} < {1}","GreaterThanEquals":"{0} >= {1}",
          "LessThanEquals":"{0} <= {1}","Between":"{0} between {1} and {2}","OneOf":"{0} in ({1})","NotBetween":"{0} not between {1} and {2}",
          "NotOneOf":"{0} not in ({1})","Contains":"{0} like '%' + {1} + '%'","StartsWith":"{0} like {1} + '%'","EndsWith":"{0} like '%' + {1}",
          "NotContains":"{0} not like '%' + {1} + '%'","NotStartsWith":"{0} not like {1} + '%'","NotEndsWith":"{0} not like '%' + {1}"},
         "Date":{"CurrentDate":"CAST(GETDATE() AS DATE)","RemoveDays":"DATEADD(day, -{1}, {0})"},"Escape":{"Quote":"''","Wildcards":{}}}
        """;

    /// <summary>
    /// F gives each field an alias equal to its name and, when a restriction type is passed, one
    /// restriction holding the given values; with none, Restrictions is null.
    /// </summary>
    private static QueryBuilderField F(string name, FieldType type, RestrictionType? restriction = null, params QueryRestrictionValueModel[] values) =>
        new() { Name = name, Alias = name, FieldType = type, Restrictions = restriction is { } r ? [new() { Type = r, Values = [.. values] }] : null };

    private static QueryRestrictionValueModel V(string constant) => new(constant);

    [Fact]
    public void Query_builder_tables_are_written_as_sql_in_the_syntax()
    {
        // The root Customer (alias c) left-joins one child Ledger (alias l) on No = CustomerNo.
        // The restrictions cover a list of strings, a text prefix, a boolean, a decimal and a date
        // range whose start is relative to today.
        var root = new QueryBuilderTable
        {
            Name = "Customer", Alias = "c",
            Fields = [F("No", FieldType.String, RestrictionType.OneOf, V("10"), V("2'0")), F("Name", FieldType.Text, RestrictionType.StartsWith, V("O'B")),
                F("Blocked", FieldType.Boolean, RestrictionType.IsEqual, V("yes")), F("Balance", FieldType.Decimal, RestrictionType.GreaterThan, V("5.5")),
                F("Created", FieldType.Date, RestrictionType.Between, new() { Type = RestrictionValueType.Date, DateValue = DateValue.Yesterday }, V("2030-01-01"))],
            Children = [new() { Name = "Ledger", Alias = "l", JoinType = JoinMethod.LeftJoin, Joins = [new() { FromField = "No", ToField = "CustomerNo" }],
                Fields = [F("Amount", FieldType.Decimal, RestrictionType.IsNotNull)] }],
        };
        var writer = new QueryBuilderSqlWriter(JsonConvert.DeserializeObject<DatabaseSyntax>(TSql)!);

        // Where does not write the keyword itself, so "where " is written first; the Write calls
        // also supply the space between "from" and the table.
        writer.Select(); writer.NewLine(); writer.SelectFields(root); writer.From(); writer.Write(" "); writer.TableWithAlias(root);
        writer.Joins(root); writer.Write("where "); writer.Where(root);

        // Traced values: V("2'0") becomes '2''0' and "O'B" becomes 'O''B'; "yes" on a Boolean
        // becomes 1; the decimal 5.5 stays unquoted; Yesterday becomes DATEADD(day, -1,
        // CAST(GETDATE() AS DATE)). The child's IsNotNull restriction lands in its join's on
        // clause, not in the where clause.
        Assert.Equal("select\nc.[No] as [No],\nc.[Name] as [Name],\nc.[Blocked] as [Blocked],\nc.[Balance] as [Balance],\nc.[Created] as [Created],\nl.[Amount] as [Amount]\n"
            + "from [Customer] c\n\t left join [Ledger] l on c.[No] = l.[CustomerNo] and l.[Amount] is not null\n\t\n\twhere "
            + "c.[No] in ('10', '2''0') and c.[Name] like 'O''B' + '%' and c.[Blocked] = 1 and c.[Balance] > 5.5 and c.[Created] between DATEADD(day, -1, CAST(GETDATE() AS DATE)) and '2030-01-01'",
            writer.GetQuery().Replace("\r\n", "\n"));

        // A summary child is grouped with the root's fields after the where clause, not inside its join.
        root.Children[0].Summary = true;
        // With Sum the child's field is written as sum(l.[Amount]), and its alias comes out
        // without brackets.
        root.Children[0].Fields[0].SummaryMethod = SummaryMethod.Sum;
        // The root keeps one field with no restriction, so GROUP BY lists only c.[No].
        root.Fields = [F("No", FieldType.String)];
        var grouped = new QueryBuilderSqlWriter(JsonConvert.DeserializeObject<DatabaseSyntax>(TSql)!);
        grouped.Select(); grouped.NewLine(); grouped.SelectFields(root); grouped.From(); grouped.Write(" "); grouped.TableWithAlias(root);
        // Where is not called here; GroupBy appends its clause straight after the joins.
        grouped.Joins(root); grouped.GroupBy(root);
        Assert.Equal("select\nc.[No] as [No],\nsum(l.[Amount]) as Amount\nfrom [Customer] c\n\t left join [Ledger] l on c.[No] = l.[CustomerNo] and l.[Amount] is not null\n\t\n\tGROUP BY c.[No]",
            grouped.GetQuery().Replace("\r\n", "\n"));
    }
}
