/*
 * Checks MultiRecordSet joins between a PostgreSQL and a MySQL record set, using the connection
 * settings and the Execute, Credentials and table helpers imported from RecordSetTests. Setup
 * recreates the tables in both databases and returns the database setup XML with the given joins;
 * RecordSet is built from that XML, and Rows reads every joined row after checking HasError. Bad
 * joins are reported through ErrorCode and FormulateErrorMessage on the record set rather than
 * thrown.
 */
using System.Collections.Generic;
using Seagull.Data;
using Seagull.Data.Core;
using Xunit;
using static Seagull.Tests.Data.RecordSetTests;

namespace Seagull.Tests.Data
{
    /// <summary>MultiRecordSet: record sets of two databases (PostgreSQL and MariaDB) joined in memory.</summary>
    public class MultiRecordSetTests
    {
        /// <summary>
        /// Record sets are listed as Parts, Customers, then any in moreRecordSets, and the first
        /// number of each FieldKey follows this order: 0, 1, 2.
        /// </summary>
        private static string Setup(string joins, string moreRecordSets = "")
        {
            string myHost = Settings.Get("SEAGULL_MYSQL_HOST", "127.0.0.1"), myPort = Settings.Get("SEAGULL_MYSQL_PORT", "53306"),
                myUser = Settings.Get("SEAGULL_MYSQL_USER", "seagull"), myPassword = Settings.Get("SEAGULL_MYSQL_PASSWORD", "seagull"),
                myDatabase = Settings.Get("SEAGULL_MYSQL_DATABASE", "seagull");
            MakePgParts("join_parts");
            // Recreated on each call so the customers table holds exactly the two rows inserted
            // here.
            Execute(new MySqlConnector.MySqlConnection($"Server={myHost};Port={myPort};User={myUser};Password={myPassword};Database={myDatabase}"),
                "DROP TABLE IF EXISTS join_customers", "CREATE TABLE join_customers (code varchar(20), city varchar(20))",
                "INSERT INTO join_customers VALUES ('Zenith', 'Oslo'), ('ACME', 'Lyon')");
            // The names @Pg and @My are what each RecordSet's Connection attribute refers to; user
            // and password go in the Credentials attribute, not the connection string.
            return "<DatabaseSetup><DatabaseConnections>" +
                $"<DatabaseConnection Name=\"@Pg\" Type=\"PostgreSQL\" Credentials=\"{Credentials(PgUser, PgPassword)}\">Host={PgHost};Port={PgPort};Database={PgDatabase}</DatabaseConnection>" +
                $"<DatabaseConnection Name=\"@My\" Type=\"MySQL\" Credentials=\"{Credentials(myUser, myPassword)}\">Server={myHost};Port={myPort};Database={myDatabase}</DatabaseConnection>" +
                "</DatabaseConnections><RecordSets><MultiRecordSet Name=\"All\" Primary=\"true\"><Joins>" + joins + "</Joins><RecordSets>" +
                "<RecordSet Name=\"Parts\" Connection=\"@Pg\"><SelectCommand>SELECT \"part\", \"customer\" FROM \"join_parts\" ORDER BY \"part\"</SelectCommand></RecordSet>" +
                "<RecordSet Name=\"Customers\" Connection=\"@My\"><SelectCommand>SELECT `code`, `city` FROM `join_customers`</SelectCommand></RecordSet>" + moreRecordSets +
                "</RecordSets></MultiRecordSet></RecordSets></DatabaseSetup>";
        }

        /// <summary>The joined rows: the two fields of each, "|" between.</summary>
        private static List<string> Rows(RecordSet recordSet, FieldKey first, FieldKey second)
        {
            // The message carries the error code and text so a failed setup shows why.
            Assert.False(recordSet.HasError, recordSet.ErrorCode + " " + recordSet.ErrorMessage);
            var rows = new List<string>();
            while (recordSet.Read())
            {
                recordSet.GetString(first, out string one);
                recordSet.GetString(second, out string two);
                rows.Add(one + "|" + two);
            }
            return rows;
        }

        [Fact]
        public void JoinsRowsOfTwoDatabasesInMemory()
        {
            var recordSet = new RecordSet(Setup("<Join Type=\"Inner\">[Parts].[join_parts].[customer] = [Customers].[join_customers].[code]</Join>"),
                new RecordSetOptions());
            // An inner join of each part's customer to a customer code; rows follow the ORDER BY
            // on part and show the matched city.
            Assert.Equal(new[] { "bolt|Lyon", "nut|Oslo", "washer|Lyon" }, Rows(recordSet, new FieldKey(0, 0), new FieldKey(1, 1)));
        }

        [Fact]
        public void JoinRowWhoseRightSideIsJoinedBeforeComparesItsValuesTheWayRoundItIsWritten()
        {
            Execute(Postgres(), "DROP TABLE IF EXISTS join_limits", "CREATE TABLE join_limits (box text, most numeric(5,1))",
                "INSERT INTO join_limits VALUES ('small', 6.5), ('big', 100)");
            // Limits stands on the left of the second join although Parts was joined earlier; the
            // join must still test most > qty as written, not with the sides swapped.
            var recordSet = new RecordSet(Setup("<Join Type=\"Inner\">[Parts].[join_parts].[customer] = [Customers].[join_customers].[code]</Join>" +
                "<Join Type=\"Inner\">[Limits].[join_limits].[most] &gt; [Parts].[join_parts].[qty]</Join>",
                "<RecordSet Name=\"Limits\" Connection=\"@Pg\"><SelectCommand>SELECT \"box\", \"most\" FROM \"join_limits\" ORDER BY \"box\"</SelectCommand></RecordSet>"),
                new RecordSetOptions { FetchAllFields = true });
            // With limits 6.5 and 100, big passes every part and small only nut, so nut appears
            // twice, once per box in box order.
            Assert.Equal(new[] { "bolt|big", "nut|big", "nut|small", "washer|big" }, Rows(recordSet, new FieldKey(0, 0), new FieldKey(2, 0)));
        }

        [Theory]
        [InlineData("<Join Type=\"Inner\">[Parts].[join_parts].[customer] = [Others].[join_customers].[code]</Join>", DatabaseErrorCode.JoinRecordSetNotFound, "Recordset Others not found.")]
        [InlineData("<Join Type=\"Inner\">[Parts].[join_parts].[customer] = [Customers].[join_customers].[country]</Join>", DatabaseErrorCode.JoinFieldNotFound, "Field [join_customers.country] not contained in the recordset.")]
        [InlineData("<Join Type=\"Inner\">[Parts].[join_parts].[customer] = [Parts].[join_parts].[part]</Join>", DatabaseErrorCode.JoinRecordSetNotUsed, "Join database “Customers” is missing. Check your database setup .")]
        [InlineData("<Join Type=\"Inner\">[Parts].[join_parts].[customer] = [Customers].[join_customers].[code]</Join><Join Type=\"Inner\">[Customers].[join_customers].[code] = [Parts].[join_parts].[customer]</Join>", DatabaseErrorCode.JoinDuplicateRows, null)]
        [InlineData("<Join Type=\"Inner\">[Parts].[join_parts].[customer] [Customers].[join_customers].[code]</Join>", DatabaseErrorCode.InvalidJoinFormat, null)]
        public void ReportsBadJoins(string joins, DatabaseErrorCode errorCode, string message)
        {
            var recordSet = new RecordSet(Setup(joins), new RecordSetOptions());
            Assert.Equal(errorCode, recordSet.ErrorCode);
            // A null message checks only the error code.
            if (message != null)
                Assert.Equal(message, recordSet.FormulateErrorMessage());
        }
    }
}
