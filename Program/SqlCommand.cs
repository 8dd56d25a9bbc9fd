/*
 * Registers the sql command, which parses a SELECT for the chosen connection type and attaches
 * literal prefix and suffix rows to its conditions. It then prints the fields, joins, conditions
 * and row limit, along with WHERE and ORDER BY clauses rebuilt from the parsed parts. The
 * connection string comes from SEAGULL_PG_* environment variables, and the connection is opened
 * only for PostgreSQL and disposed before any output.
 */
using System;
using System.Data;
using System.Linq;
using Npgsql;
using Seagull.Data.Core;
using Seagull.Data.Core.DataAccess;

namespace Program
{
    internal static partial class Program
    {
        private static readonly bool _sqlAdded = AddCommand("sql", "<connection type> \"<SELECT statement>\"", Sql);

        /// <summary>
        /// Parses a SELECT in the dialect of the connection type (003) and prints its parts and the WHERE and ORDER BY text
        /// built again from them, criteria quoted as their columns need; PostgreSQL reads column types from the server of the SEAGULL_PG_* settings.
        /// </summary>
        private static int Sql(string[] args)
        {
            var type = (ConnectionType)Enum.Parse(typeof(ConnectionType), args[0], true);
            // The identifier quote follows the statement: any "[" selects brackets, else a
            // backtick selects backticks, else double quotes. So "SELECT [a] FROM t" uses "[" and
            // "]".
            string begin = args[1].Contains("[") ? "[" : args[1].Contains("`") ? "`" : "\"", end = begin == "[" ? "]" : begin;
            // An unset variable formats as empty text in the connection string.
            var connection = new NpgsqlConnection(string.Format("Host={0};Port={1};User ID={2};Password={3};Database={4}",
                new[] { "HOST", "PORT", "USER", "PASSWORD", "DATABASE" }.Select(name => Environment.GetEnvironmentVariable("SEAGULL_PG_" + name)).ToArray()));
            if (type == ConnectionType.PostgreSQL)
                connection.Open();
            var components = new SqlParserComponents(args[1], connection, type, begin, end, "'", "'", false);
            Exception exception;
            Database database = DatabaseFactory.CreateDatabase(type);
            bool parsed = database.ParseSelectStatement(components, out exception);
            // Each condition whose field yields delimiters gets its own row in this two-column
            // table as its ColumnInfo, before CreateWhereClause builds the WHERE text from these
            // conditions.
            var literals = new DataTable();
            literals.Columns.Add("LiteralPrefix");
            literals.Columns.Add("LiteralSuffix");
            foreach (QueryData query in components.Queries)
                if (query.FieldName != null && database.GetLiteralDelimiters(connection, query.FieldName, out string prefix, out string suffix, out exception))
                    query.ColumnInfo = literals.Rows.Add(prefix, suffix);
            // Disposed here because the connection is used only for parsing and delimiter lookups,
            // both of which are finished.
            connection.Dispose();
            if (!parsed)
            {
                Console.Error.WriteLine($"parse failed at {components.FailurePoint}: {components.ParserErrorMessage} {exception?.Message}");
                return 1;
            }
            Console.WriteLine("fields: " + string.Join(", ", components.Fields.Select(f => f.FullyQualifiedWithQuotesEscaped)));
            foreach (JoinTablesData join in components.Joins)
                Console.WriteLine($"table: {join.LeftTable} {join.JoinMethod} {join.RightTable} {join.LeftField} {join.JoinOperator} {join.RightField}");
            foreach (QueryData query in components.Queries)
                Console.WriteLine($"condition: {query.OpenBrace}{query.FieldName} {query.Operator} {string.Join(", ", query.Criteria)}{query.CloseBrace} {query.LogicalOperator}");
            Console.WriteLine("rows: " + components.TopNRows + (components.AllowDuplicates ? "" : " distinct"));
            // The WHERE and ORDER BY lines are left out when there are no conditions or no sort
            // columns. The sort clause is told whether the joins amount to a single table.
            if (components.Queries.Count > 0)
                Console.WriteLine("WHERE " + DatabaseUtility.CreateWhereClause(components, type));
            if (components.OrderBy.Count > 0)
                Console.WriteLine("ORDER BY " + DatabaseUtility.CreateSortClause(components.OrderBy, DatabaseUtility.IsSingleTable(components.Joins)));
            return 0;
        }
    }
}
