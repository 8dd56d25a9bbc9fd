/*
 * Builds DatabaseInterface objects directly from DatabaseConnectionData, with no setup XML, and
 * checks what they report and generate. It covers table names with their schema, column names with
 * their .NET types, and SELECT statements rebuilt with a row limit. Every connection string is
 * formatted from PgHost, PgPort and PgDatabase, and every interface gets the Pg credentials,
 * whatever the ConnectionType.
 */
using System;
using System.Data.Common;
using System.Linq;
using Seagull.Data;
using Seagull.Data.Core;
using Seagull.Data.Core.DataAccess;
using Seagull.Data.Databases;
using Seagull.Data.XmlSerialization;
using Xunit;
using static Seagull.Tests.Data.RecordSetTests;

namespace Seagull.Tests.Data
{
    /// <summary>What the database interfaces tell and build for the setup dialogs: tables, columns, SELECT statements.</summary>
    public class ProviderServiceTests
    {
        /// <summary>
        /// The null is cast to SelectCommandData to pick that overload of CreateDatabaseInterface.
        /// </summary>
        private static DatabaseInterface Create(ConnectionType type, string connectionString) =>
            DatabaseInterfaceFactory.CreateDatabaseInterface(new DatabaseConnectionData { Type = type, ConnectionString = connectionString,
                Credentials = Credentials(PgUser, PgPassword) }, (SelectCommandData)null);

        [Fact]
        public void ListsTablesAndColumns()
        {
            MakePgParts("svc_parts");
            DatabaseInterface oracle = Create(ConnectionType.Oracle, $"Data Source={PgHost}:{PgPort}/{PgDatabase}");
            // The table is expected under schema "public"; the error text is not checked.
            Assert.Contains(oracle.ReadTableNames(out string error), table => table.TableName == "svc_parts" && table.TableSchemaName == "public");

            DatabaseInterface postgres = Create(ConnectionType.PostgreSQL, $"Host={PgHost};Port={PgPort};Database={PgDatabase}");
            using (DbConnection connection = postgres.CreateDbConnection())
            {
                Assert.True(postgres.OpenDbConnection(connection));
                postgres.GetColumnNames(connection, "svc_parts", out var columns, out var types, out error);
                // Columns and types are zipped into name:type pairs in column order, so text
                // columns show as System.String and the integer column as System.Int32.
                Assert.Equal("part:System.String customer:System.String qty:System.Int32", string.Join(" ", columns.Zip(types, (c, t) => c + ":" + t)));
            }
        }

        [Theory]
        [InlineData(ConnectionType.PostgreSQL, "Host={0};Port={1};Database={2}", "SELECT \"part\" FROM \"svc_parts\" WHERE \"customer\" = 'ACME' AND \"qty\" > 6",
            "SELECT \"part\" FROM \"svc_parts\" WHERE \"customer\" = 'ACME' AND \"qty\" > 6 LIMIT 1")]
        [InlineData(ConnectionType.DB2, "Server={0}:{1};Database={2}", "SELECT part FROM svc_parts WHERE customer = 'ACME'",
            "SELECT part FROM svc_parts WHERE customer = 'ACME' FETCH FIRST 1 ROWS ONLY")]
        public void RebuildsSelectStatementsWithQuotedCriteriaAndRowLimit(ConnectionType type, string connectionString, string select, string expected)
        {
            // Each theory case recreates the table, so neither case depends on the other's run.
            MakePgParts("svc_parts");
            var sql = (SqlDatabaseInterface)Create(type, string.Format(connectionString, PgHost, PgPort, PgDatabase));
            using (DbConnection connection = sql.CreateDbConnection())
            {
                Assert.True(sql.OpenDbConnection(connection));
                var components = new SqlParserComponents(select, connection, type, sql.FieldStartQuoteChar, sql.FieldEndQuoteChar,
                    sql.DataStartQuoteChar, sql.DataEndQuoteChar, false);
                // Parsing has to succeed before TopNRows is set. CreateSelectStatement then adds
                // the limit in each dialect's form, LIMIT 1 or FETCH FIRST 1 ROWS ONLY, and keeps
                // the criteria and quoting as written.
                Assert.True(DatabaseFactory.CreateDatabase(type).ParseSelectStatement(components, out Exception exception), exception?.Message);
                components.TopNRows = 1;
                Assert.Equal(expected, sql.CreateSelectStatement(components, out exception));
            }
        }
    }
}
