/*
 * Turns parsed WHERE and ORDER BY components back into SQL with DatabaseUtility and checks the
 * text, mostly also running it against the seeded table. ParseWithColumnInfo parses a fragment,
 * then attaches a provider data-type row to each condition as its ColumnInfo before any clause is
 * built. Other cases cover NULL criteria, ?-prompted values filled from FilterVariables, ignored
 * prompts, and a condition whose variable is empty.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Npgsql;
using Seagull.Data.Core;
using Xunit;

namespace Seagull.Tests.DataCore
{
    public class WhereClauseTests
    {
        /// <summary>Parses the statement on PostgreSQL and gives each condition its column's provider data type row.</summary>
        private static SqlParserComponents ParseWithColumnInfo(NpgsqlConnection connection, string where)
        {
            // The fragment sits between a fixed SELECT on t003_items and ORDER BY qty DESC, so
            // every parsed case here sorts by qty descending.
            bool ok;
            var components = SqlParserTests.Parse(ConnectionType.PostgreSQL, "SELECT \"name\" FROM \"t003_items\" WHERE " + where + " ORDER BY \"qty\" DESC", connection, out ok);
            Assert.True(ok, components.FailurePoint + " " + components.ParserErrorMessage);
            Exception exception;
            // Comes from the provider cache, so the server is read at most once per process.
            DataTable types = ProviderDataTypesSingleton.Instance.GetDataTypesSchema(ConnectionType.PostgreSQL, connection, out exception);
            // The timestamp column made gets a handmade row typed System.DateTime with
            // single-quote prefix and suffix, not a row from the PostgreSQL table.
            var dateTime = new DataTable();
            dateTime.Columns.Add("DataType");
            dateTime.Columns.Add("LiteralPrefix");
            dateTime.Columns.Add("LiteralSuffix");
            dateTime.Rows.Add("System.DateTime", "'", "'");
            // A condition on a column outside this map and other than made makes the lookup throw
            // KeyNotFoundException. A type name missing from the schema makes First throw.
            var typeNames = new Dictionary<string, string> { { "name", "text" }, { "qty", "integer" }, { "active", "boolean" } };
            foreach (QueryData query in components.Queries)
            {
                query.ColumnInfo = query.FieldName.ColumnName == "made" ? dateTime.Rows[0]
                    : types.Rows.Cast<DataRow>().First(row => (string)row["TypeName"] == typeNames[query.FieldName.ColumnName]);
            }
            return components;
        }

        /// <summary>
        /// Runs the generated clauses, pasted in as text, against the seeded table and returns the
        /// names in result order.
        /// </summary>
        private static List<string> Names(NpgsqlConnection connection, string where, string orderBy)
        {
            var names = new List<string>();
            using (var command = new NpgsqlCommand("SELECT name FROM t003_items WHERE " + where + " ORDER BY " + orderBy, connection))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read()) names.Add(reader.GetString(0));
            }
            return names;
        }

        [Fact]
        public void BuildsWhereAndOrderByThatPostgreSqlRuns()
        {
            using (var connection = Pg.Open())
            {
                var components = ParseWithColumnInfo(connection,
                    "(\"active\" = true) AND \"qty\" >= 2 AND \"qty\" <= 9 AND \"name\" <> 'x' AND \"name\" NOT LIKE '%z' AND \"qty\" BETWEEN 1 AND 5 " +
                    "AND \"qty\" NOT BETWEEN 8 AND 9 AND \"name\" IN ('apple','plum') AND \"name\" NOT IN ('fig') " +
                    "AND (\"name\" LIKE 'p%' OR \"name\" LIKE '%pl%' OR \"name\" = 'O''Brien')");

                string where = DatabaseUtility.CreateWhereClause(components, ConnectionType.PostgreSQL);
                string orderBy = DatabaseUtility.CreateSortClause(components.OrderBy, DatabaseUtility.IsSingleTable(components.Joins));

                // The rebuilt clause equals the input verbatim, including parentheses, the NOT
                // forms and the doubled quote.
                Assert.Equal("(\"active\" = true) AND \"qty\" >= 2 AND \"qty\" <= 9 AND \"name\" <> 'x' AND \"name\" NOT LIKE '%z' AND \"qty\" BETWEEN 1 AND 5 " +
                    "AND \"qty\" NOT BETWEEN 8 AND 9 AND \"name\" IN ('apple','plum') AND \"name\" NOT IN ('fig') " +
                    "AND (\"name\" LIKE 'p%' OR \"name\" LIKE '%pl%' OR \"name\" = 'O''Brien')", where);
                // The sort clause can carry surrounding spaces, hence the Trim.
                Assert.Equal("\"qty\" DESC", orderBy.Trim());
                // Traced through the seed, the active rows are apple (qty 3) and plum (qty 5).
                // Both pass the qty, IN and NOT IN tests, plum matches LIKE 'p%' and apple matches
                // '%pl%'. Qty descending then puts plum before apple.
                Assert.Equal(new[] { "plum", "apple" }, Names(connection, where, orderBy));
            }
        }

        [Fact]
        public void NullCriteriaBecomeIsNull()
        {
            // Components are assembled directly instead of parsed: two conditions on made, each
            // linked by Or.
            var components = new SqlComponents();
            foreach (var op in new[] { DbOperator.Equal, DbOperator.NotEqual })
            {
                var query = new QueryData("", "", new FieldName("", "t", "made", "\"", "\""), null, op, LogicalOperator.Or);
                // The criterion NULL turns Equal into IS NULL and NotEqual into IS NOT NULL. The
                // last condition's Or is not printed because nothing follows it.
                query.SetCriteria("NULL");
                components.Queries.Add(query);
            }

            Assert.Equal("\"made\" IS NULL OR \"made\" IS NOT NULL", DatabaseUtility.CreateWhereClause(components, ConnectionType.PostgreSQL));
        }

        [Fact]
        public void QueryPromptsTakeTheFilterVariables()
        {
            using (var connection = Pg.Open())
            {
                // Criteria written as '?Name' are prompts, and both conditions are flagged
                // IsPrompted.
                var components = ParseWithColumnInfo(connection, "\"name\" = '?Fruit' AND \"made\" >= '?Since'");
                Assert.True(components.Queries.All(q => q.IsPrompted));
                components.FilterVariables = new FilterVariables();
                // Keys work with or without the leading ?, since both Fruit and ?Since are matched
                // below.
                components.FilterVariables.Add("Fruit", "O'Brien");
                components.FilterVariables.Add("?Since", "2019-01-01T00:00:00");
                components.ReplaceFilterVariables = true;

                // Building the clause fills only the DateTime condition, rewriting the value with
                // a space in place of T. The text condition keeps '?Fruit' until DoReplacements
                // runs on the finished string.
                string where = DatabaseUtility.CreateWhereClause(components, ConnectionType.PostgreSQL);
                Assert.Equal("\"name\" = '?Fruit' AND \"made\" >= '2019-01-01 00:00:00'", where);
                // DoReplacements doubles the apostrophe in the value, so the query finds exactly
                // that one seeded row.
                components.FilterVariables.DoReplacements(ref where);
                Assert.Equal("\"name\" = 'O''Brien' AND \"made\" >= '2019-01-01 00:00:00'", where);
                Assert.Equal(new[] { "O'Brien" }, Names(connection, where, "name"));

                // values are escaped once, however often they are put in
                string again = "'?Fruit'";
                components.FilterVariables.DoReplacements(ref again);
                Assert.Equal("'O''Brien'", again);
                // A value changed through the indexer is used by the next replacement and escaped
                // the same way.
                components.FilterVariables["Fruit"] = "d'Arcy";
                again = "'?Fruit'";
                components.FilterVariables.DoReplacements(ref again);
                Assert.Equal("'d''Arcy'", again);

                // With prompts ignored, each prompted condition becomes 1 = 1, so the AND between
                // them stays valid.
                components.IgnoreQueryPrompts = true;
                Assert.Equal("1 = 1 AND 1 = 1", DatabaseUtility.CreateWhereClause(components, ConnectionType.PostgreSQL));
            }
        }

        [Fact]
        public void EmptyFilterVariableDropsItsCondition()
        {
            using (var connection = Pg.Open())
            {
                var components = ParseWithColumnInfo(connection, "\"qty\" = ?Count OR \"name\" = 'pear'");
                components.FilterVariables = new FilterVariables();
                // An empty value marks every condition that uses ?Count.
                components.FilterVariables.Add("?Count", "");

                // Reports whether a fragment holds a variable whose value is empty; ?Other is not
                // in the set at all.
                Assert.True(components.FilterVariables.WillReplaceWithEmptyStringOccur("\"qty\" = ?Count"));
                Assert.False(components.FilterVariables.WillReplaceWithEmptyStringOccur("\"qty\" = ?Other"));
                // The condition becomes 1 = 1 instead of vanishing, so the following OR still has
                // a left operand.
                Assert.Equal("1 = 1 OR \"name\" = 'pear'", DatabaseUtility.CreateWhereClause(components, ConnectionType.PostgreSQL));

                // After Clear, the condition keeps its ?Count, and DoReplacements fills in 7 once
                // the clause is built.
                components.FilterVariables.Clear();
                components.FilterVariables.Add("Count", "7");
                string where = DatabaseUtility.CreateWhereClause(components, ConnectionType.PostgreSQL);
                components.FilterVariables.DoReplacements(ref where);
                Assert.Equal("\"qty\" = 7 OR \"name\" = 'pear'", where);
            }
        }
    }
}
