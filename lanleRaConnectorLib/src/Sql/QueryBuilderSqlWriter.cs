/*
 * Builds SQL select text in one StringBuilder from a tree of QueryBuilderTable nodes, taking every
 * quote style, operator, join keyword and date expression from a DatabaseSyntax. Callers write the
 * query clause by clause through the public methods and read it back with GetQuery. Joins walks
 * the child tables recursively and runs JoinPredicates and ChildWhereClause for each one, while
 * SelectFields and GroupBy flatten the whole tree into one field list. The shared indent counter
 * sets the tabs written by Tabs and put in front of each selected field. Restriction values are
 * escaped, quoted or mapped to syntax constants before they reach the where text.
 */
using lanleRa.ConnectorLib.Sql.Syntax;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Query;
using lanleRa.Microservice.Shared.QueryBuilder;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text;

namespace lanleRa.ConnectorLib.Sql
{
    public class QueryBuilderSqlWriter
    {
        /// <summary>
        /// Every format string and keyword used below comes from this object; no SQL dialect text
        /// is hard-coded except "select", "from", "GROUP BY", " as ", " on " and " and ".
        /// </summary>
        private DatabaseSyntax                 _syntax;
        /// <summary>
        /// Writer methods only append and nothing clears it, so one instance yields one query.
        /// </summary>
        private readonly StringBuilder         sb; // String Builder
        /// <summary>
        /// Count of tab characters written by Tabs and put before each selected field; it starts at
        /// zero and changes only through PushIndent and PopIndent.
        /// </summary>
        private          int                   indent;

        public QueryBuilderSqlWriter(DatabaseSyntax syntax)
        {
            _syntax = syntax;
            sb = new StringBuilder();
        }

        //-------------------------------------------------------------
        // General
        //-------------------------------------------------------------

        public string GetQuery()
        {
            // Reading the text does not reset the buffer, so calling it again returns the same
            // text plus anything written since.
            return sb.ToString();
        }

        public void PushIndent()
        {
            indent++;
        }

        public void PopIndent()
        {
            // Must be paired with an earlier PushIndent; a negative count makes Enumerable.Repeat
            // in Tabs throw ArgumentOutOfRangeException.
            indent--;
        }

        public void Write(string value)
        {
            sb.Append(value);
        }

        public void Tabs()
        {
            Write(string.Concat(Enumerable.Repeat("\t", indent)));
        }

        public void NewLine()
        {
            sb.AppendLine();
        }

        public virtual void Table(QueryBuilderTable table)
        {
            // Writes the bare table name without an alias, unlike TableWithAlias.
            Write(string.Format(_syntax.TableFormat, table.Name));
        }

        public virtual void TableWithAlias(QueryBuilderTable table)
        {
            // The name is formatted first and then wrapped with the alias; for example, with
            // TableFormat "[{0}]" and TableAlias "{0} {1}", table Orders with alias o becomes
            // "[Orders] o".
            Write(string.Format(_syntax.TableAlias, string.Format(_syntax.TableFormat, table.Name), table.Alias));
        }

        private string GetField(QueryBuilderTable table, QueryBuilderField field)
        {
            // Fields are always qualified by the table alias, not the table name, so every table
            // that contributes fields needs an alias.
            return string.Format(_syntax.FieldFormatTable, table.Alias, field.Name);
        }

        public void Field(QueryBuilderTable table, QueryBuilderField field)
        {
            Write(GetField(table, field));
        }

        public void FieldWithAlias(QueryBuilderTable table, QueryBuilderField field)
        {
            Write(string.Format(_syntax.Alias, string.Format(_syntax.FieldFormatTable, table.Alias, field.Name), field.Alias));
        }

        public void Select()
        {
            Write("select");
        }

        public void From()
        {
            Write("from");
        }

        private List<string> GetFieldList(QueryBuilderTable table)
        {
            List<string> results;

            // In a summary table, fields with a SummaryMethod become aggregates and the rest are
            // selected plainly; GroupBy later groups those plain fields.
            if (table.Summary)
            {
                var summaryFields  = table.Fields.Where(field => field.SummaryMethod != null);
                var groupByFields  = table.Fields.Where(field => field.SummaryMethod == null);

                // The tab prefix is read from indent at the time of the call, and child tables
                // reached by the recursion below get the same prefix.
                var summaryResults = summaryFields.Select(field => string.Concat(Enumerable.Repeat("\t", indent)) + GetSummaryFieldWithAlias(table, field)).ToList();
                var groupByResults = groupByFields.Select(field => string.Concat(Enumerable.Repeat("\t", indent)) + string.Format(_syntax.Alias, string.Format(_syntax.FieldFormatTable, table.Alias, field.Name), field.Alias)).ToList();
                // Aggregates are listed before plain fields, so the select order in a summary
                // table can differ from the order of table.Fields.
                results = summaryResults.Concat(groupByResults).ToList();
            }
            else
            {
                results = table.Fields.ConvertAll(field => string.Concat(Enumerable.Repeat("\t", indent)) + string.Format(_syntax.Alias, string.Format(_syntax.FieldFormatTable, table.Alias, field.Name), field.Alias));
            }

            var everything = new List<string>();
            everything.AddRange(results);
            // Depth-first: a table's own fields come first, then each child's full list in child
            // order, so a chain with 2, 1 and 3 fields yields 6 entries.
            everything.AddRange(table.Children.SelectMany(child => GetFieldList(child)));
            return everything;
        }

        public void SelectFields(QueryBuilderTable table)
        {
            var fieldList = GetFieldList(table);
            // Each entry already carries its tabs, so the separator only adds the line break; the
            // final field gets no separator and is followed by one newline.
            sb.AppendJoin(_syntax.FieldSeparator + "\n", fieldList);
            NewLine();
        }

        public void JoinPredicates(QueryBuilderTable table, QueryBuilderTable child)
        {
            // With no join predicates nothing is written here, leaving the preceding " on " with
            // only any child restrictions after it.
            if (child.Joins != null)
            {
                foreach (var pred in child.Joins)
                {
                    // The first predicate is found by reference, and the And text is written
                    // before every later one, so two predicates come out as Equality, And,
                    // Equality.
                    if (pred != child.Joins[0])
                    {
                        Write(_syntax.Join.And);
                    }
                    // The first placeholder takes the parent's FromField qualified by the parent
                    // alias, the second the child's ToField qualified by the child alias.
                    Write(string.Format(_syntax.Join.Equality,
                                           string.Format(_syntax.FieldFormatTable, table.Alias, pred.FromField),
                                           string.Format(_syntax.FieldFormatTable, child.Alias, pred.ToField)));
                }
            }
        }

        public void Joins(QueryBuilderTable table)
        {
            foreach (var child in table.Children)
            {
                // Indent is raised for each child and lowered at the end of the same pass, so
                // grandchildren written by the recursive call sit one tab deeper.
                PushIndent();
                NewLine();
                Tabs();
                Write(" ");
                // A null or unlisted join type writes nothing here, leaving just the two spaces
                // around it.
                JoinType(child.JoinType);
                Write(" ");
                TableWithAlias(child);
                Write(" on ");
                JoinPredicates(table, child);
                // Child restrictions go into the on clause after the predicates, which keeps an
                // outer join's filter from acting as a where condition.
                ChildWhereClause(child);
                // Recursion writes the child's own joins before this join's closing lines, so a
                // nested join appears right after its parent join.
                Joins(child);
                // The closing newline, tabs, newline, tabs sequence leaves a blank line after each
                // join, with the next text starting at the current indent.
                NewLine();
                Tabs();
                NewLine();
                Tabs();
                PopIndent();
            }
        }

        private void JoinType(JoinMethod? type)
        {
            // A syntax without a join section stops the build with ConnectorException, even before
            // the type is examined.
            var join = _syntax.Join ?? throw new ConnectorException("The '" + _syntax.Name + "' SQL syntax does not define join.", null, 0);

            // Each listed type goes through Required, so a syntax that leaves a join keyword empty
            // raises an error naming that member, such as join.Left.
            switch (type)
            {
                case JoinMethod.Inner:
                    Write(Required(_syntax, join.Inner));

                    break;
                case JoinMethod.Left:
                    Write(Required(_syntax, join.Left));

                    break;
                case JoinMethod.Right:
                    Write(Required(_syntax, join.Right));

                    break;
                case JoinMethod.Outer:
                    Write(Required(_syntax, join.Outer));

                    break;
            }
        }

        public void GroupByFields(QueryBuilderTable table, List<QueryBuilderField> fields)
        {
            foreach (var field in fields)
            {
                Field(table, field);
                // Last is compared by value, so a comma goes between fields and none follows the
                // final one.
                if (field != fields.Last())
                {
                    Write(", ");
                }
            }
        }

        private string GetSummaryFieldWithAlias(QueryBuilderTable table, QueryBuilderField field)
        {
            // Aggregates are always aliased with the literal " as " rather than the syntax's Alias
            // format used for plain fields.
            return GetSummaryField(table, field) + " as " + field.Alias;
        }

        private string GetSummaryField(QueryBuilderTable table, QueryBuilderField field)
        {
            // With FieldFormatTable "{0}.{1}", a Sum on field amount in table alias o gives
            // "sum(o.amount)"; a null or unlisted method returns the plain qualified field.
            return field.SummaryMethod switch
            {
                SummaryMethod.Sum   => "sum(" + GetField(table, field) + ")",
                SummaryMethod.Avg   => "avg(" + GetField(table, field) + ")",
                SummaryMethod.Max   => "max(" + GetField(table, field) + ")",
                SummaryMethod.Min   => "min(" + GetField(table, field) + ")",
                SummaryMethod.Count => "count(" + GetField(table, field) + ")",
                _                   => GetField(table, field),
            };
        }

        public void OrderBy(QueryBuilderTable table)
        {
        }

        /// <summary>
        /// Written after the where clause. Once the table or a joined child is a summary table,
        /// every field that is not summarised, in the table and in its children, is grouped.
        /// </summary>
        public void GroupBy(QueryBuilderTable table)
        {
            // A summary anywhere in the tree is enough; otherwise nothing is written, not even the
            // keyword.
            if (!(IsSummary(table))) return;

            // With FieldSeparator "," and two plain fields it writes "GROUP BY o.id, c.name"; no
            // newline is added before or after.
            Write("GROUP BY " + string.Join(_syntax.FieldSeparator + " ", GetGroupByFields(table)));
        }

        /// <summary>
        /// Recursive, so the result is true when any descendant at any depth is a summary table.
        /// </summary>
        private static bool IsSummary(QueryBuilderTable table) => table.Summary || table.Children.Any(IsSummary);

        /// <summary>
        /// In a summary table only the non-aggregated fields are grouped, while every field of a
        /// non-summary table is grouped; children are added depth-first in the same order as the
        /// select list.
        /// </summary>
        private IEnumerable<string> GetGroupByFields(QueryBuilderTable table) =>
            table.Fields.Where(field => !table.Summary || field.SummaryMethod == null).Select(field => GetField(table, field))
                .Concat(table.Children.SelectMany(GetGroupByFields));

        public void ChildWhereClause(QueryBuilderTable table)
        {
            // Fields without restrictions are skipped, so a table with none writes nothing, not
            // even the leading " and ".
            if (!(table.Fields.Where(field => field.Restrictions?.Count > 0).Any()))
            {
                return;
            }

            var filterItems = new List<string>();

            foreach (var field in table.Fields)
            {
                if (field.Restrictions != null)
                {
                    foreach (var restriction in field.Restrictions)
                    {
                        // Items that come out blank, such as those from a syntax with no where
                        // section, are dropped rather than joined.
                        var rwhere = GetWhereItem(table, field, restriction, _syntax);
                        if (!(string.IsNullOrWhiteSpace(rwhere)))
                        {
                            filterItems.Add(rwhere);
                        }
                    }
                }
            }

            // Every restriction can still be dropped above, so this second check keeps a dangling
            // " and " out of the on clause.
            if (filterItems.Count == 0)
            {
                return;
            }

            // Restrictions are always combined with the syntax's And text, never Or, with one
            // space added after it.
            var where = string.Join(GetWhereConjunctive(RestrictionConjunctive.And, _syntax) + " ", filterItems);

            // The leading " and " joins these conditions to the join predicates already written in
            // the on clause.
            Write(" and ");
            Write(where);
        }

        public void Where(QueryBuilderTable table)
        {
            if (!(table.Fields.Where(field => field.Restrictions?.Count > 0).Any()))
            {
                return;
            }

            var filterItems = new List<string>();

            foreach (var field in table.Fields)
            {
                if (field.Restrictions != null)
                {
                    foreach (var restriction in field.Restrictions)
                    {
                        var rwhere = GetWhereItem(table, field, restriction, _syntax);
                        if (!(string.IsNullOrWhiteSpace(rwhere)))
                        {
                            filterItems.Add(rwhere);
                        }
                    }
                }
            }

            if (filterItems.Count == 0)
            {
                return;
            }

            var where = string.Join(GetWhereConjunctive(RestrictionConjunctive.And, _syntax) + " ", filterItems);

            // Writes only the conditions, with no WHERE keyword and no leading conjunction, and
            // reads only this table's fields, not its children.
            Write(where);
        }

        private static string GetWhereConjunctive(RestrictionConjunctive? conjunctive, DatabaseSyntax syntax)
        {
            // A null or unlisted conjunctive gives an empty string, which would leave the items
            // separated by only a space.
            return conjunctive switch
            {
                RestrictionConjunctive.And => syntax.Where.And,
                RestrictionConjunctive.Or  => syntax.Where.Or,
                _       => string.Empty,
            };
        }

        private static string GetWhereItem(QueryBuilderTable table, QueryBuilderField field, QueryBuilderRestriction restriction, DatabaseSyntax syntax)
        {
            // The left side is the field qualified by the table alias, filled into the first
            // placeholder of every comparison format.
            var lhs = string.Format(syntax.FieldFormatTable, table.Alias, field.Name);

            switch (restriction.Type)
            {
                case RestrictionType.Between:
                case RestrictionType.NotBetween:
                    {
                        // Between formats need exactly two values, in placeholders one and two;
                        // the list must hold at least two entries or the indexing throws.
                        var rhs1 = GetWhereValue(restriction.Values[0], field.FieldType, syntax);
                        var rhs2 = GetWhereValue(restriction.Values[1], field.FieldType, syntax);
                        return string.Format(GetWhereComparison(restriction.Type, syntax), lhs, rhs1, rhs2);
                    }
                case RestrictionType.OneOf:
                case RestrictionType.NotOneOf:
                case RestrictionType.ContainsOneOf:
                case RestrictionType.NotContainsOneOf:
                case RestrictionType.StartsWithOneOf:
                case RestrictionType.NotStartsWithOneOf:
                case RestrictionType.EndsWithOneOf:
                case RestrictionType.NotEndsWithOneOf:
                    {
                        // All values are formatted one by one and joined into a single string that
                        // fills placeholder one, for example 'a', 'b' for a OneOf on a string
                        // field.
                        var rhs1 = GetWhereValueList(restriction.Values, field.FieldType, syntax);
                        return string.Format(GetWhereComparison(restriction.Type, syntax), lhs, rhs1);
                    }
                case RestrictionType.IsNull:
                case RestrictionType.IsNotNull:
                    {
                        // Null tests take only the field, so any values on the restriction are
                        // ignored.
                        return string.Format(GetWhereComparison(restriction.Type, syntax), lhs);
                    }
                default:
                    // Other comparisons use only the first value, so any extra values are ignored.
                    var rhs = GetWhereValue(restriction.Values.FirstOrDefault(), field.FieldType, syntax);
                    return string.Format(GetWhereComparison(restriction.Type, syntax), lhs, rhs);
            }
        }

        private static string GetWhereComparison(RestrictionType type, DatabaseSyntax syntax)
        {
            // Without a where section the result is empty, string.Format then yields an empty
            // item, and the callers drop it.
            if (syntax.Where == null)
            {
                return string.Empty;
            }

            var where = syntax.Where;

            return type switch
            {
                RestrictionType.IsEqual                     => Required(syntax, where.IsEqual),
                RestrictionType.DoesNotEqual                => Required(syntax, where.DoesNotEqual),
                RestrictionType.LessThan                    => Required(syntax, where.LessThan),
                RestrictionType.GreaterThan                 => Required(syntax, where.GreaterThan),
                RestrictionType.LessThanEquals              => Required(syntax, where.LessThanEquals),
                RestrictionType.GreaterThanEquals           => Required(syntax, where.GreaterThanEquals),
                RestrictionType.Between                     => Required(syntax, where.Between),
                RestrictionType.NotBetween                  => Required(syntax, where.NotBetween),
                RestrictionType.OneOf                       => Required(syntax, where.OneOf),
                RestrictionType.NotOneOf                    => Required(syntax, where.NotOneOf),
                RestrictionType.Contains                    => Required(syntax, where.Contains),
                RestrictionType.ContainsOneOf               => Required(syntax, where.ContainsOneOf),
                RestrictionType.NotContains                 => Required(syntax, where.NotContains),
                RestrictionType.NotContainsOneOf            => Required(syntax, where.NotContainsOneOf),
                RestrictionType.StartsWith                  => Required(syntax, where.StartsWith),
                RestrictionType.StartsWithOneOf             => Required(syntax, where.StartsWithOneOf),
                RestrictionType.NotStartsWith               => Required(syntax, where.NotStartsWith),
                RestrictionType.NotStartsWithOneOf          => Required(syntax, where.NotStartsWithOneOf),
                RestrictionType.EndsWith                    => Required(syntax, where.EndsWith),
                RestrictionType.EndsWithOneOf               => Required(syntax, where.EndsWithOneOf),
                RestrictionType.NotEndsWith                 => Required(syntax, where.NotEndsWith),
                RestrictionType.NotEndsWithOneOf            => Required(syntax, where.NotEndsWithOneOf),
                RestrictionType.IsNull                      => Required(syntax, where.IsNull),
                RestrictionType.IsNotNull                   => Required(syntax, where.IsNotNull),
                _                      => string.Empty,
            };
        }

        /// <summary>
        /// CallerArgumentExpression fills name with the caller's argument text, so a missing entry
        /// reports for example "does not define where.Between".
        /// </summary>
        private static string Required(DatabaseSyntax syntax, string? value, [CallerArgumentExpression(nameof(value))] string name = "")
        {
            if (string.IsNullOrEmpty(value))
            {
                throw new ConnectorException(
                    $"The '{syntax.Name}' SQL syntax does not define {name}.",
                    null,
                    0);
            }

            return value;
        }

        private static string GetWhereValueList(List<QueryRestrictionValueModel> values, FieldType fieldType, DatabaseSyntax syntax)
        {
            // The syntax's ValueSeparator goes between the already quoted and escaped values.
            return string.Join(syntax.Where.ValueSeparator, values.Select(value => GetWhereValue(value, fieldType, syntax)).ToList());
        }

        private static string GetWhereValue(QueryRestrictionValueModel? value, FieldType fieldType, DatabaseSyntax syntax)
        {
            // Boolean constants skip quoting entirely and are replaced by the syntax's true or
            // false literal.
            if (fieldType == FieldType.Boolean && value.Type == RestrictionValueType.Constant)
            {
                return FormatYesNoConstant(value.ConstantValue, syntax);
            }

            // Single quotes in constants are doubled, so O'Brien becomes O''Brien; date values
            // become syntax expressions, and any other value type gives an empty string.
            var text = value.Type switch
            {
                RestrictionValueType.Constant => value.ConstantValue?.Replace("'", "''"),
                RestrictionValueType.Date     => GetWhereDateValue(value.DateValue, syntax),
                _                             => string.Empty,
            };

            // Only constants can be quoted; a date expression such as a current-date function is
            // always written bare.
            var quoted = value.Type == RestrictionValueType.Constant && fieldType switch
            {
                FieldType.String or
                FieldType.Date or
                FieldType.DateTime or
                FieldType.Guid or
                FieldType.Time or
                FieldType.TimeHM => true,
                _ => false,
            };

            // A constant on a numeric or other field is still quoted when it does not parse as a
            // number, so "42" stays 42 but "abc" becomes 'abc'.
            if (!quoted && value.Type == RestrictionValueType.Constant && !IsNumericLiteral(text))
            {
                quoted = true;
            }

            return quoted ? "'" + text + "'" : text;
        }

        private static bool IsNumericLiteral(string? text)
        {
            // Empty or null text counts as numeric here, so it is left unquoted; parsing uses the
            // invariant culture, so "1.5" is numeric and "1,5" is not.
            return string.IsNullOrEmpty(text) || decimal.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out _);
        }

        private static string GetWhereDateValue(DateValue? dateType, DatabaseSyntax syntax)
        {
            // A missing syntax or date section makes every date value an empty string.
            if (syntax?.Date == null)
            {
                return string.Empty;
            }

            var items = syntax.Date;

            // Tomorrow and Yesterday fill the AddDays or RemoveDays format with the current-date
            // expression as placeholder zero and 1 as placeholder one; each named boundary returns
            // its syntax text, or an empty string when that text is not defined.
            return dateType switch
            {
                DateValue.Today           => items.CurrentDate,
                DateValue.Tomorrow        => !(string.IsNullOrEmpty(items.CurrentDate)) && !(string.IsNullOrEmpty(items.AddDays)) ? string.Format(items.AddDays, items.CurrentDate, 1) ?? "" : "",
                DateValue.Yesterday       => !(string.IsNullOrEmpty(items.CurrentDate)) && !(string.IsNullOrEmpty(items.RemoveDays)) ? string.Format(items.RemoveDays, items.CurrentDate, 1) : "",
                DateValue.StartOfMonth    => !(string.IsNullOrEmpty(items.StartOfMonth)) ? items.StartOfMonth : "",
                DateValue.StartOfWeek     => !(string.IsNullOrEmpty(items.StartOfWeek)) ? items.StartOfWeek : "",
                DateValue.StartOfYear     => !(string.IsNullOrEmpty(items.StartOfYear)) ? items.StartOfYear : "",
                DateValue.EndOfMonth      => !(string.IsNullOrEmpty(items.EndOfMonth)) ? items.EndOfMonth : "",
                DateValue.EndOfWeek       => !(string.IsNullOrEmpty(items.EndOfWeek)) ? items.EndOfWeek : "",
                DateValue.EndOfYear       => !(string.IsNullOrEmpty(items.EndOfYear)) ? items.EndOfYear : "",
                DateValue.StartOfQuarter  => !(string.IsNullOrEmpty(items.StartOfQuarter)) ? items.StartOfQuarter : "",
                DateValue.EndOfQuarter    => !(string.IsNullOrEmpty(items.EndOfQuarter)) ? items.EndOfQuarter : "",
                DateValue.StartOfLastWeek => !(string.IsNullOrEmpty(items.StartOfLastWeek)) ? items.StartOfLastWeek : "",
                DateValue.EndOfLastWeek   => !(string.IsNullOrEmpty(items.EndOfLastWeek)) ? items.EndOfLastWeek : "",
                DateValue.StartOfLastMonth => !(string.IsNullOrEmpty(items.StartOfLastMonth)) ? items.StartOfLastMonth : "",
                DateValue.EndOfLastMonth   => !(string.IsNullOrEmpty(items.EndOfLastMonth)) ? items.EndOfLastMonth : "",
                DateValue.StartOfLastQuarter => !(string.IsNullOrEmpty(items.StartOfLastQuarter)) ? items.StartOfLastQuarter : "",
                DateValue.EndOfLastQuarter   => !(string.IsNullOrEmpty(items.EndOfLastQuarter)) ? items.EndOfLastQuarter : "",
                DateValue.StartOfLastYear   => !(string.IsNullOrEmpty(items.StartOfLastYear)) ? items.StartOfLastYear : "",
                DateValue.EndOfLastYear     => !(string.IsNullOrEmpty(items.EndOfLastYear)) ? items.EndOfLastYear : "",
                DateValue.StartOfNextWeek   => !(string.IsNullOrEmpty(items.StartOfNextWeek)) ? items.StartOfNextWeek : "",
                DateValue.EndOfNextWeek     => !(string.IsNullOrEmpty(items.EndOfNextWeek)) ? items.EndOfNextWeek : "",
                DateValue.StartOfNextMonth  => !(string.IsNullOrEmpty(items.StartOfNextMonth)) ? items.StartOfNextMonth : "",
                DateValue.EndOfNextMonth    => !(string.IsNullOrEmpty(items.EndOfNextMonth)) ? items.EndOfNextMonth : "",
                DateValue.StartOfNextQuarter=> !(string.IsNullOrEmpty(items.StartOfNextQuarter)) ? items.StartOfNextQuarter : "",
                DateValue.EndOfNextQuarter  => !(string.IsNullOrEmpty(items.EndOfNextQuarter)) ? items.EndOfNextQuarter : "",
                DateValue.StartOfNextYear   => !(string.IsNullOrEmpty(items.StartOfNextYear)) ? items.StartOfNextYear : "",
                DateValue.EndOfNextYear     => !(string.IsNullOrEmpty(items.EndOfNextYear)) ? items.EndOfNextYear : "",
                _ => string.Empty,
            };
        }

        private static string FormatYesNoConstant(string value, DatabaseSyntax syntax)
        {
            // The match ignores case and surrounding spaces, and any value other than true, yes or
            // 1 maps to FalseValue, so "maybe" is treated as false.
            return value.Trim().ToLowerInvariant() switch
            {
                "true"    or "yes"    or "1" => syntax.TrueValue,
                "false"   or "no"     or "0" => syntax.FalseValue,
                _ => syntax.FalseValue,
            };
        }
    }
}
