/*
 * Drives the dialect-specific SELECT parsers through one helper and checks what they extract. That
 * covers row limits written as TOP, FIRST, FETCH FIRST, LIMIT or ROWNUM, DISTINCT, quoted fields,
 * join chains with their operators, WHERE conditions and ORDER BY, and, on bad input, the clause
 * where parsing stopped. WhereClauseTests reuses Parse before building clauses from the result.
 * Most cases pass an Npgsql connection that is never opened. Oracle gets an in-memory connection
 * that reports Open and a fixed column schema, and one test parses against the live seeded table.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Linq;
using Npgsql;
using Seagull.Data.Core;
using Seagull.Data.Core.DataAccess;
using Xunit;

namespace Seagull.Tests.DataCore
{
    public class SqlParserTests
    {
        /// <summary>
        /// Returns the filled components even when parsing fails. The parser's exception is
        /// discarded, so callers read FailurePoint and ParserErrorMessage instead.
        /// </summary>
        internal static SqlParserComponents Parse(ConnectionType type, string sql, IDbConnection connection, out bool ok)
        {
            // Identifier quotes are chosen from the text: brackets if any '[' appears, else
            // backticks if any '`' appears, else double quotes. A '[' inside a string literal also
            // selects brackets. Example: "SELECT `a` FROM `t`" gets ` and `, while literal quotes
            // are always single.
            string begin = sql.Contains("[") ? "[" : sql.Contains("`") ? "`" : "\"", end = begin == "[" ? "]" : begin;
            var components = new SqlParserComponents(sql, connection, type, begin, end, "'", "'", false);
            Exception exception;
            // Each call gets a fresh database object from the factory for the given dialect.
            ok = DatabaseFactory.CreateDatabase(type).ParseSelectStatement(components, out exception);
            return components;
        }

        /// <summary>
        /// Flattens components into one comparable line, with distinct shown as the negation of
        /// AllowDuplicates. Join conditions print unquoted table.field names with the operator's
        /// enum name between them, as in t.idEqualu.id. A single-table FROM still yields one join
        /// entry with method None, an empty right table and operator Equal, hence the double space
        /// in "None  Equal".
        /// </summary>
        private static string Describe(SqlParserComponents c) =>
            $"top={c.TopNRows} distinct={!c.AllowDuplicates} fields={string.Join(",", c.Fields.Select(f => f.FullyQualifiedWithQuotesEscaped))} " +
            $"joins={string.Join(",", c.Joins.Select(j => $"{j.LeftTable} {j.JoinMethod} {j.RightTable} {j.LeftField}{j.JoinOperator}{j.RightField}"))} " +
            $"order={string.Join(",", c.OrderBy.Select(o => o.FieldName + " " + o.SortDirection))}";

        /// <summary>
        /// ORDER BY without a direction comes back Ascending (see the MySQL and TextFile cases).
        /// The PostgreSQL case shows a parenthesized join followed by another join giving two
        /// entries, the second starting from u. Without any limit clause TopNRows is 0.
        /// </summary>
        [Theory]
        [InlineData(ConnectionType.SqlServer, "SELECT DISTINCT TOP 5 [a], [t].[b] FROM [t] INNER JOIN [u] ON [t].[id] = [u].[id] ORDER BY [a] DESC, [b]",
            "top=5 distinct=True fields=[a],[t].[b] joins=[t] Inner [u] t.idEqualu.id order=a Descending,b Ascending")]
        [InlineData(ConnectionType.Access, "SELECT TOP 3 [a] FROM [t] LEFT OUTER JOIN [u] ON [t].[id] >= [u].[id]",
            "top=3 distinct=False fields=[a] joins=[t] LeftOuter [u] t.idGreaterThanOrEqualu.id order=")]
        [InlineData(ConnectionType.Excel, "SELECT TOP 2 [a] FROM [Sheet1$]", "top=2 distinct=False fields=[a] joins=[Sheet1$] None  Equal order=")]
        [InlineData(ConnectionType.TextFile, "SELECT TOP 4 [a] FROM [f.csv] ORDER BY [a] ASC", "top=4 distinct=False fields=[a] joins=[f.csv] None  Equal order=a Ascending")]
        [InlineData(ConnectionType.Firebird, "SELECT FIRST 3 DISTINCT \"a\" FROM \"t\" FULL OUTER JOIN \"u\" ON \"t\".\"id\" <> \"u\".\"id\"",
            "top=3 distinct=True fields=\"a\" joins=\"t\" FullOuter \"u\" t.idNotEqualu.id order=")]
        [InlineData(ConnectionType.DB2, "SELECT \"a\" FROM \"t\" ORDER BY \"a\" DESC FETCH FIRST 4 ROWS ONLY", "top=4 distinct=False fields=\"a\" joins=\"t\" None  Equal order=a Descending")]
        [InlineData(ConnectionType.DB2, "SELECT \"a\" FROM \"t\" FETCH FIRST 1 ROW ONLY", "top=1 distinct=False fields=\"a\" joins=\"t\" None  Equal order=")]
        [InlineData(ConnectionType.Informix, "SELECT DISTINCT \"a\" FROM \"t\" LIMIT 6", "top=6 distinct=True fields=\"a\" joins=\"t\" None  Equal order=")]
        [InlineData(ConnectionType.MySQL, "SELECT `a`, `b` FROM `t` RIGHT OUTER JOIN `u` ON `t`.`id` = `u`.`id` ORDER BY `b` LIMIT 9",
            "top=9 distinct=False fields=`a`,`b` joins=`t` RightOuter `u` t.idEqualu.id order=b Ascending")]
        [InlineData(ConnectionType.PostgreSQL, "SELECT \"a\" FROM (\"t\" INNER JOIN \"u\" ON \"t\".\"id\" = \"u\".\"id\") LEFT OUTER JOIN \"v\" ON \"u\".\"id\" < \"v\".\"id\" LIMIT 7",
            "top=7 distinct=False fields=\"a\" joins=\"t\" Inner \"u\" t.idEqualu.id,\"u\" LeftOuter \"v\" u.idLessThanv.id order=")]
        [InlineData(ConnectionType.ODBC, "SELECT \"a\" FROM \"t\"", "top=0 distinct=False fields=\"a\" joins=\"t\" None  Equal order=")]
        [InlineData(ConnectionType.Oracle, "SELECT \"a\" FROM \"t\" WHERE ROWNUM <= 8", "top=8 distinct=False fields=\"a\" joins=\"t\" None  Equal order=")]
        [InlineData(ConnectionType.TextFile, "SELECT [a] FROM t\nORDER BY [a]", "top=0 distinct=False fields=[a] joins=[t] None  Equal order=a Ascending")]
        public void ParsesSelectOfEachDialect(ConnectionType type, string sql, string expected)
        {
            bool ok;
            // Oracle gets the in-memory connection defined below; every other dialect gets an
            // Npgsql connection that is never opened.
            IDbConnection connection = type == ConnectionType.Oracle ? (IDbConnection)new OracleColumns() : new NpgsqlConnection();
            var components = Parse(type, sql, connection, out ok);

            // The failure point and message form the assertion message, so a failing case shows
            // where parsing stopped.
            Assert.True(ok, components.FailurePoint + " " + components.ParserErrorMessage);
            Assert.Equal(expected, Describe(components));
        }

        [Fact]
        public void ParsesWhereWithEveryOperatorAgainstPostgreSql()
        {
            using (var connection = Pg.Open())
            {
                bool ok;
                var components = Parse(ConnectionType.PostgreSQL,
                    "SELECT \"name\" FROM \"t003_items\" WHERE (\"active\" = true) AND NOT (\"name\" <> 'x' OR \"qty\" >= 2) AND \"qty\" <= 9 AND \"qty\" < 10 " +
                    "OR \"qty\" > 0 AND \"name\" LIKE 'p%' AND \"name\" NOT LIKE '%z' AND \"name\" LIKE '%l%' AND \"qty\" BETWEEN 1 AND 5 " +
                    "AND \"qty\" NOT BETWEEN 8 AND 9 AND \"name\" IN ('apple','it''s') AND \"name\" NOT IN ('fig') ORDER BY \"qty\" DESC LIMIT 5",
                    connection, out ok);

                Assert.True(ok, components.FailurePoint + " " + components.ParserErrorMessage);
                Assert.Equal(5, components.TopNRows);
                // Each condition is one Queries entry: open brace, table-qualified field,
                // operator, criteria, close brace, and the logical operator that links it to the
                // next, End for the last. NOT before a parenthesis lands in the next entry's open
                // brace. LIKE patterns become BeginsWith, DoesNotEndWith or Contains with the %
                // removed. BETWEEN and IN carry value lists, quotes are stripped and a doubled
                // quote becomes one, as in it's.
                Assert.Equal(new[]
                {
                    "(|t003_items.active|Equal|true|)|And", "NOT (|t003_items.name|NotEqual|x||Or", "|t003_items.qty|GreaterThanOrEqual|2|)|And",
                    "|t003_items.qty|LessThanOrEqual|9||And", "|t003_items.qty|LessThan|10||Or", "|t003_items.qty|GreaterThan|0||And",
                    "|t003_items.name|BeginsWith|p||And", "|t003_items.name|DoesNotEndWith|z||And", "|t003_items.name|Contains|l||And",
                    "|t003_items.qty|Between|1,5||And", "|t003_items.qty|NotBetween|8,9||And", "|t003_items.name|In|apple,it's||And",
                    "|t003_items.name|NotIn|fig||End"
                }, components.Queries.Select(q => $"{q.OpenBrace}|{q.FieldName}|{q.Operator}|{string.Join(",", q.Criteria)}|{q.CloseBrace}|{q.LogicalOperator}"));
                // ORDER BY fields come back without quotes or table name.
                Assert.Equal("qty Descending", string.Join(",", components.OrderBy.Select(o => o.FieldName + " " + o.SortDirection)));
            }
        }

        [Fact]
        public void ParsesAColumnWhoseNameBeginsWithNot()
        {
            bool ok;
            // The unquoted column notes starts with the letters of NOT and must still be read as a
            // field. Unlike the PostgreSQL case above, this criterion keeps its single quotes.
            var components = Parse(ConnectionType.TextFile, "SELECT [a] FROM [t] WHERE notes = 'x'", new NpgsqlConnection(), out ok);

            Assert.True(ok, components.FailurePoint + " " + components.ParserErrorMessage);
            Assert.Equal("|t.notes|Equal|'x'", string.Join(",", components.Queries.Select(q => $"{q.OpenBrace}|{q.FieldName}|{q.Operator}|{string.Join(",", q.Criteria)}")));
        }

        /// <summary>
        /// Each case breaks one clause: a misspelled SELECT, JOIN without ON, an unknown operator,
        /// an unterminated literal, an unknown sort word, FETCH FIRST 2 with singular ROW, and
        /// LIMIT 0. The last two are an OFFSET after LIMIT, reported at End, and a PostgreSQL WHERE
        /// on a number, which fails at Where over this unopened connection.
        /// </summary>
        [Theory]
        [InlineData(ConnectionType.TextFile, "SELEC [a] FROM [t]", SqlParserFailurePoint.Select)]
        [InlineData(ConnectionType.TextFile, "SELECT [a] FROM [t] JOIN [u]", SqlParserFailurePoint.From)]
        [InlineData(ConnectionType.TextFile, "SELECT [a] FROM [t] WHERE [a] ! 'x'", SqlParserFailurePoint.Where)]
        [InlineData(ConnectionType.TextFile, "SELECT [a] FROM [t] WHERE [a] = 'x", SqlParserFailurePoint.Where)]
        [InlineData(ConnectionType.TextFile, "SELECT [a] FROM [t] ORDER BY [a] FOO", SqlParserFailurePoint.OrderBy)]
        [InlineData(ConnectionType.DB2, "SELECT \"a\" FROM \"t\" FETCH FIRST 2 ROW ONLY", SqlParserFailurePoint.Fetch)]
        [InlineData(ConnectionType.PostgreSQL, "SELECT \"a\" FROM \"t\" LIMIT 0", SqlParserFailurePoint.Limit)]
        [InlineData(ConnectionType.PostgreSQL, "SELECT \"a\" FROM \"t\" LIMIT 2 OFFSET 3", SqlParserFailurePoint.End)]
        [InlineData(ConnectionType.PostgreSQL, "SELECT \"a\" FROM \"t\" WHERE \"a\" = 1", SqlParserFailurePoint.Where)]
        public void ReportsWhereAStatementFails(ConnectionType type, string sql, SqlParserFailurePoint failurePoint)
        {
            bool ok;
            var components = Parse(type, sql, new NpgsqlConnection(), out ok);

            Assert.False(ok);
            Assert.Equal(failurePoint, components.FailurePoint);
        }

        /// <summary>An open Oracle connection's column schema: every column a NUMBER.</summary>
        private class OracleColumns : DbConnection
        {
            /// <summary>
            /// Ignores the collection name and restrictions: every schema request yields one
            /// DATATYPE column holding a single NUMBER row.
            /// </summary>
            public override DataTable GetSchema(string collectionName, string[] restrictionValues)
            {
                var table = new DataTable();
                table.Columns.Add("DATATYPE");
                table.Rows.Add("NUMBER");
                return table;
            }

            /// <summary>
            /// Reports Open without ever connecting, so a caller that checks State sees an open
            /// connection.
            /// </summary>
            public override ConnectionState State => ConnectionState.Open;
            public override string ConnectionString { get; set; }
            public override string Database => "";
            public override string DataSource => "";
            public override string ServerVersion => "";
            public override void ChangeDatabase(string databaseName) { }
            public override void Close() { }
            public override void Open() { }
            /// <summary>
            /// Beginning a transaction or creating a command throws, so the Oracle cases pass only
            /// if parsing uses neither.
            /// </summary>
            protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => throw new NotSupportedException();
            protected override DbCommand CreateDbCommand() => throw new NotSupportedException();
        }
    }
}
