/*
 * Builds a PostgreSQL connection string from settings with fallback defaults and opens connections
 * with it. The first Open in a process also recreates and seeds the four-row table t003_items.
 * Execute runs SQL on a connection the caller supplies and returns the scalar result.
 */
using Npgsql;

namespace Seagull.Tests.DataCore
{
    /// <summary>The PostgreSQL server of .ci/services/postgres.sh, with a small table the tests read.</summary>
    internal static class Pg
    {
        /// <summary>
        /// Settings.Get is called on every read, so a setting changed between reads takes effect on
        /// the next connection.
        /// </summary>
        public static string ConnectionString =>
            "Host=" + Settings.Get("SEAGULL_PG_HOST", "127.0.0.1") + ";Port=" + Settings.Get("SEAGULL_PG_PORT", "55432") +
            ";User ID=" + Settings.Get("SEAGULL_PG_USER", "seagull") + ";Password=" + Settings.Get("SEAGULL_PG_PASSWORD", "seagull") +
            ";Database=" + Settings.Get("SEAGULL_PG_DATABASE", "seagull");

        /// <summary>
        /// The flag is per process and is set only after the seed SQL has returned, so a seed that
        /// throws is tried again on the next Open.
        /// </summary>
        private static bool _created;

        /// <summary>An open connection; table t003_items (name text, qty integer, active boolean, made timestamp) exists.</summary>
        public static NpgsqlConnection Open()
        {
            var connection = new NpgsqlConnection(ConnectionString);
            connection.Open();
            if (!_created)
            {
                // Dropping the table first restores the same four rows even if an earlier run left
                // it changed. The doubled quote stores one name that contains an apostrophe, which
                // the escaping tests look up.
                Execute(connection, "DROP TABLE IF EXISTS t003_items; CREATE TABLE t003_items (name text, qty integer, active boolean, made timestamp);" +
                    "INSERT INTO t003_items VALUES ('apple', 3, true, '2020-01-02 03:04:05'), ('pear', 7, false, '2021-05-06 00:00:00'), " +
                    "('plum', 5, true, '2022-07-08 09:10:11'), ('O''Brien', 1, false, '2019-06-01 00:00:00')");
                _created = true;
            }
            return connection;
        }

        public static object Execute(NpgsqlConnection connection, string sql)
        {
            using (var command = new NpgsqlCommand(sql, connection))
            {
                // For the seed batch no rows come back and the result is ignored. Callers that
                // want a value pass a query.
                return command.ExecuteScalar();
            }
        }
    }
}
