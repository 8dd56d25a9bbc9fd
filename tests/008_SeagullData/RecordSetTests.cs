/*
 * Provides shared helpers and tests for record sets built from setup XML; other test classes
 * import the helpers with using static. The static members hold the PostgreSQL settings, encode
 * credentials, build the setup XML for a single primary record set, run statements to create and
 * fill tables, and read every row as a pipe-joined string. Each test recreates its own table,
 * builds the XML, opens a RecordSet and compares the rows. The database servers must be reachable
 * at the settings given.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Security;
using Npgsql;
using Seagull.Data;
using Seagull.Data.Core;
using Seagull.Framework.Utility;
using Xunit;

namespace Seagull.Tests.Data
{
    /// <summary>Record sets opened from setup XML on the servers of .ci/services, on tables the tests make.</summary>
    public class RecordSetTests
    {
        /// <summary>
        /// Read once when the class initializes. Each value comes from the named setting, or from
        /// the default when that setting is absent.
        /// </summary>
        internal static readonly string PgHost = Settings.Get("SEAGULL_PG_HOST", "127.0.0.1"), PgPort = Settings.Get("SEAGULL_PG_PORT", "55432"),
            PgUser = Settings.Get("SEAGULL_PG_USER", "seagull"), PgPassword = Settings.Get("SEAGULL_PG_PASSWORD", "seagull"),
            PgDatabase = Settings.Get("SEAGULL_PG_DATABASE", "seagull");

        internal static string Credentials(string user, string password) => Base64Encryptor.Encrypt(user + "\u0001" + password);

        /// <summary>
        /// The connection string and the select are escaped, so quotes, &lt;, &gt; and &amp; stay
        /// valid XML; for example, &gt; 6 becomes &amp;gt; 6. A null credentials value omits the
        /// attribute. Extra is placed inside RecordSet after SelectCommand, and custom fills the
        /// Custom attribute.
        /// </summary>
        internal static string Setup(string type, string connectionString, string credentials, string select, string extra = "", bool custom = false) =>
            "<DatabaseSetup><DatabaseConnections><DatabaseConnection Name=\"@Db\" Type=\"" + type + "\"" +
            (credentials == null ? "" : " Credentials=\"" + credentials + "\"") + ">" + SecurityElement.Escape(connectionString) +
            "</DatabaseConnection></DatabaseConnections><RecordSets><RecordSet Name=\"Parts\" Connection=\"@Db\" Primary=\"true\"><SelectCommand Custom=\"" + (custom ? "true" : "false") + "\">" +
            SecurityElement.Escape(select) + "</SelectCommand>" + extra + "</RecordSet></RecordSets></DatabaseSetup>";

        internal static List<string> Rows(RecordSet recordSet)
        {
            // Fails with the error code and message if the record set did not open. Rows are then
            // read until Read returns false.
            Assert.False(recordSet.HasError, recordSet.ErrorCode + " " + recordSet.ErrorMessage);
            var rows = new List<string>();
            while (recordSet.Read())
            {
                // Every column is read through FieldKey(0, column), from the first record set, and
                // the values are joined with "|". For example, bolt, ACME and 10 become
                // "bolt|ACME|10".
                rows.Add(string.Join("|", Enumerable.Range(0, recordSet.NumColumns).Select(column =>
                {
                    recordSet.GetString(new FieldKey(0, column), out string data);
                    return data;
                })));
            }
            // The record set is closed after its last row has been read.
            recordSet.Close();
            return rows;
        }

        internal static void Execute(DbConnection connection, params string[] statements)
        {
            // The connection is disposed at the end, so each call opens and closes its own.
            // Statements run in order, and an exception stops the rest.
            using (connection)
            {
                connection.Open();
                foreach (string statement in statements)
                {
                    using (DbCommand command = connection.CreateCommand())
                    {
                        command.CommandText = statement;
                        command.ExecuteNonQuery();
                    }
                }
            }
        }

        internal static NpgsqlConnection Postgres() =>
            new NpgsqlConnection($"Host={PgHost};Port={PgPort};Username={PgUser};Password={PgPassword};Database={PgDatabase}");

        /// <summary>
        /// The table name is placed straight into the SQL. Of the three rows, two have customer
        /// ACME, which is why the filtered tests expect bolt and washer.
        /// </summary>
        internal static void MakePgParts(string table) =>
            Execute(Postgres(), $"DROP TABLE IF EXISTS {table}", $"CREATE TABLE {table} (part text, customer text, qty integer)",
                $"INSERT INTO {table} VALUES ('bolt', 'ACME', 10), ('nut', 'Zenith', 5), ('washer', 'ACME', 7)");

        [Fact]
        public void PostgreSqlRecordSetReadsRowsWithQuotedCriteria()
        {
            MakePgParts("pg_parts");
            string xml = Setup("PostgreSQL", $"Host={PgHost};Port={PgPort};Database={PgDatabase}", Credentials(PgUser, PgPassword),
                "SELECT \"part\", \"qty\" FROM \"pg_parts\" WHERE \"customer\" = 'ACME' ORDER BY \"part\"");
            // FetchAllFields brings in customer even though the select does not name it. This
            // shows in the field names (RecordSet.Table.Column) and in the three-part rows.
            var recordSet = new RecordSet(xml, new RecordSetOptions { FetchAllFields = true });
            Assert.Equal("Parts.pg_parts.part Parts.pg_parts.customer Parts.pg_parts.qty", string.Join(" ", recordSet.GetFieldNames()));
            Assert.Equal(new[] { "bolt|ACME|10", "washer|ACME|7" }, Rows(recordSet));
        }

        [Fact]
        public void ForwardReadCopiesBlobsToFilesAndSelectsAliasedFields()
        {
            // The bytea hex literal stores four bytes, which the test later expects to find in the
            // file.
            Execute(Postgres(), "DROP TABLE IF EXISTS pg_blobs", "CREATE TABLE pg_blobs (part text, customer text, picture bytea)",
                "INSERT INTO pg_blobs VALUES ('bolt', 'ACME', '\\x89504e47'::bytea)");
            // The alias target is written with &quot; because it sits inside an XML attribute.
            string xml = Setup("PostgreSQL", $"Host={PgHost};Port={PgPort};Database={PgDatabase}", Credentials(PgUser, PgPassword),
                "SELECT \"part\", \"customer\", \"picture\" FROM \"pg_blobs\"",
                "<Aliases><Alias Name=\"Item\" Type=\"Field\" Target=\"&quot;pg_blobs&quot;.&quot;part&quot;\" /></Aliases>");
            // UsedFields lists only the Item alias and picture, so the record set has two columns
            // even though the select names three.
            var used = new List<FieldName> { new FieldName("Parts", "pg_blobs", "Item", "\"", "\""), new FieldName("Parts", "pg_blobs", "picture", "\"", "\"") };
            var recordSet = new RecordSet(xml, new RecordSetOptions { ReadMethod = RecordSet.DatabaseReadMethod.ForwardReadOnly, UsedFields = used });
            Assert.False(recordSet.HasError, recordSet.ErrorCode + " " + recordSet.ErrorMessage);
            Assert.Equal(2, recordSet.NumColumns);
            Assert.True(recordSet.Read());
            // Column 1 is a blob. GetString returns a path to a file whose contents equal the
            // stored bytes.
            Assert.True(recordSet.IsFieldBlob(1));
            recordSet.GetString(new FieldKey(0, 0), out string part);
            recordSet.GetString(new FieldKey(0, 1), out string file);
            Assert.Equal("bolt", part);
            Assert.Equal(new byte[] { 0x89, 0x50, 0x4e, 0x47 }, File.ReadAllBytes(file));
            recordSet.Close();
        }

        [Fact]
        public void MariaDbRecordSetReadsRowsThroughTheCDataStandIn()
        {
            string host = Settings.Get("SEAGULL_MYSQL_HOST", "127.0.0.1"), port = Settings.Get("SEAGULL_MYSQL_PORT", "53306"),
                user = Settings.Get("SEAGULL_MYSQL_USER", "seagull"), password = Settings.Get("SEAGULL_MYSQL_PASSWORD", "seagull"),
                database = Settings.Get("SEAGULL_MYSQL_DATABASE", "seagull");
            Execute(new MySqlConnector.MySqlConnection($"Server={host};Port={port};User={user};Password={password};Database={database}"),
                "DROP TABLE IF EXISTS my_parts", "CREATE TABLE my_parts (part varchar(20), customer varchar(20), qty int)",
                "INSERT INTO my_parts VALUES ('bolt', 'ACME', 10), ('nut', 'Zenith', 5), ('washer', 'ACME', 7)");
            string xml = Setup("MySQL", $"Server={host};Port={port};Database={database}", Credentials(user, password),
                "SELECT `part`, `qty` FROM `my_parts` WHERE `customer` = 'ACME' ORDER BY `part`");
            // FetchAllFields adds customer, so the rows have three parts even though the select
            // names two columns.
            Assert.Equal(new[] { "bolt|ACME|10", "washer|ACME|7" }, Rows(new RecordSet(xml, new RecordSetOptions { FetchAllFields = true })));
        }

        [Fact]
        public void FirebirdRecordSetReadsRowsFromDataSourceAndDatabaseKeys()
        {
            string host = Settings.Get("SEAGULL_FB_HOST", "127.0.0.1"), port = Settings.Get("SEAGULL_FB_PORT", "53050"),
                user = Settings.Get("SEAGULL_FB_USER", "SEAGULL"), password = Settings.Get("SEAGULL_FB_PASSWORD", "seagull"),
                database = Settings.Get("SEAGULL_FB_DATABASE", "/tmp/seagull-firebird/seagull.fdb");
            string connectionString = $"DataSource={host};Port={port};Database={database}";
            // The table is recreated in one connection and filled in another, with one row per
            // INSERT.
            Execute(new FirebirdSql.Data.FirebirdClient.FbConnection(connectionString + $";User={user};Password={password}"),
                "RECREATE TABLE FB_PARTS (PART varchar(20), CUSTOMER varchar(20), QTY integer)");
            Execute(new FirebirdSql.Data.FirebirdClient.FbConnection(connectionString + $";User={user};Password={password}"),
                "INSERT INTO FB_PARTS VALUES ('bolt', 'ACME', 10)", "INSERT INTO FB_PARTS VALUES ('nut', 'Zenith', 5)", "INSERT INTO FB_PARTS VALUES ('washer', 'ACME', 7)");
            string xml = Setup("Firebird", connectionString, Credentials(user, password),
                "SELECT \"PART\", \"QTY\" FROM \"FB_PARTS\" WHERE \"CUSTOMER\" = 'ACME' ORDER BY \"PART\"");
            Assert.Equal(new[] { "bolt|ACME|10", "washer|ACME|7" }, Rows(new RecordSet(xml, new RecordSetOptions { FetchAllFields = true })));
        }

        [Fact]
        public void OdbcRecordSetReadsRowsThroughUnixOdbc()
        {
            MakePgParts("odbc_parts");
            string xml = Setup("ODBC", "DSN=" + Settings.Get("SEAGULL_ODBC_DSN", "SeagullPG"),
                Credentials(Settings.Get("SEAGULL_ODBC_USER", "seagull"), Settings.Get("SEAGULL_ODBC_PASSWORD", "seagull")),
                "SELECT \"part\", \"qty\" FROM \"odbc_parts\" WHERE \"customer\" = 'ACME' ORDER BY \"part\"", custom: true);
            Assert.Equal(new[] { "bolt|10", "washer|7" }, Rows(new RecordSet(xml, new RecordSetOptions())));
        }

        [Theory]
        [InlineData("Oracle", "Data Source={0}:{1}/{2}", "SELECT \"part\", \"qty\" FROM \"{3}\" WHERE \"customer\" = 'ACME' ORDER BY \"part\"")]
        [InlineData("DB2", "Server={0}:{1};Database={2}", "SELECT part, qty FROM {3} WHERE customer = 'ACME' ORDER BY part")]
        [InlineData("Informix", "Server={0}:{1};Database={2}", "SELECT \"part\", \"qty\" FROM \"{3}\" WHERE \"customer\" = 'ACME' ORDER BY \"part\"")]
        public void OracleAndIbmInterfacesReadRowsThroughTheirStandIns(string type, string connectionString, string select)
        {
            // Each type gets its own table, such as "oracle_parts", so the cases do not share
            // data.
            string table = type.ToLowerInvariant() + "_parts";
            MakePgParts(table);
            // The same four arguments go to both formats: {0} to {2} fill the connection string,
            // and {3} is the table used in the select.
            string xml = Setup(type, string.Format(connectionString, PgHost, PgPort, PgDatabase), Credentials(PgUser, PgPassword),
                string.Format(select, PgHost, PgPort, PgDatabase, table));
            Assert.Equal(new[] { "bolt|10", "washer|7" }, Rows(new RecordSet(xml, new RecordSetOptions())));
        }
    }
}
