// Stand-in for Oracle.ManagedDataAccess.Client.OracleConnection (ODP.NET managed driver: no net48 package served,
// no Oracle server here): hands on to Npgsql against PostgreSQL. "Data Source=host[:port]/database" and
// "User ID"/"Password" become Npgsql's keys; the Tables, Views and Columns collections come in ODP.NET's columns.
using System;
using System.Data;
using System.Data.Common;
using Npgsql;

namespace Oracle.ManagedDataAccess.Client
{
    public class OracleConnection : DbConnection
    {
        private readonly NpgsqlConnection _connection = new NpgsqlConnection();
        private string _connectionString;

        public OracleConnection(string connectionString) { ConnectionString = connectionString; }

        public override string ConnectionString
        {
            get => _connectionString;
            set { _connectionString = value; _connection.ConnectionString = Driver(value); }
        }
        public override string Database => _connection.Database;
        public override string DataSource => _connection.DataSource;
        public override string ServerVersion => _connection.ServerVersion;
        public override ConnectionState State => _connection.State;

        public override void Open()
        {
            try { _connection.Open(); }
            catch (Exception ex) { throw OracleException.From(ex); }
        }
        public override void Close() => _connection.Close();
        public override void ChangeDatabase(string databaseName) => _connection.ChangeDatabase(databaseName);
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => _connection.BeginTransaction(isolationLevel);
        /// <summary>
        /// Gives an NpgsqlCommand, not an OracleCommand, so its SQL and parameter names follow
        /// PostgreSQL and Npgsql, and of the connection's calls only Open turns errors into
        /// OracleException.
        /// </summary>
        protected override DbCommand CreateDbCommand() => _connection.CreateCommand();
        public override DataTable GetSchema() => _connection.GetSchema();
        public override DataTable GetSchema(string collectionName) => GetSchema(collectionName, new string[0]);

        /// <summary>ODP.NET's restrictions (owner, table[, column]) and columns (OWNER, TABLE_NAME/VIEW_NAME, TYPE, COLUMN_NAME, DATATYPE).</summary>
        public override DataTable GetSchema(string collectionName, string[] restrictionValues)
        {
            string owner = restrictionValues?.Length > 0 ? restrictionValues[0] : null;
            string table = restrictionValues?.Length > 1 ? restrictionValues[1] : null;
            string column = restrictionValues?.Length > 2 ? restrictionValues[2] : null;
            switch (collectionName)
            {
                case "Tables":
                    // Restrictions are ignored for Tables and Views and TYPE is always 'User',
                    // while ODP.NET filters these by owner and name and marks system tables
                    // 'System'.
                    return Query("SELECT table_schema AS \"OWNER\", table_name AS \"TABLE_NAME\", 'User' AS \"TYPE\" FROM information_schema.tables"
                        + " WHERE table_type = 'BASE TABLE' AND table_schema NOT IN ('pg_catalog', 'information_schema')", null, null, null);
                case "Views":
                    return Query("SELECT table_schema AS \"OWNER\", table_name AS \"VIEW_NAME\" FROM information_schema.views"
                        + " WHERE table_schema NOT IN ('pg_catalog', 'information_schema')", null, null, null);
                case "Columns":
                    // DATATYPE holds PostgreSQL type names such as character varying, not Oracle
                    // ones such as VARCHAR2, and only these four columns come back, where ODP.NET
                    // also gives length, precision, scale and nullability.
                    return Query("SELECT table_schema AS \"OWNER\", table_name AS \"TABLE_NAME\", column_name AS \"COLUMN_NAME\", data_type AS \"DATATYPE\""
                        + " FROM information_schema.columns WHERE (@o::text IS NULL OR table_schema = @o) AND (@t::text IS NULL OR table_name = @t)"
                        + " AND (@c::text IS NULL OR column_name = @c) ORDER BY ordinal_position", owner, table, column);
                default:
                    return _connection.GetSchema(collectionName, restrictionValues);
            }
        }

        private DataTable Query(string sql, string owner, string table, string column)
        {
            using (var command = new NpgsqlCommand(sql, _connection))
            {
                command.Parameters.AddWithValue("o", (object)owner ?? DBNull.Value);
                command.Parameters.AddWithValue("t", (object)table ?? DBNull.Value);
                command.Parameters.AddWithValue("c", (object)column ?? DBNull.Value);
                var result = new DataTable();
                using (var reader = command.ExecuteReader())
                    result.Load(reader);
                return result;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) _connection.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>The Npgsql connection string for an ODP.NET one.</summary>
        internal static string Driver(string connectionString)
        {
            var source = new DbConnectionStringBuilder { ConnectionString = connectionString ?? "" };
            var target = new NpgsqlConnectionStringBuilder();
            if (source.TryGetValue("Data Source", out object dataSource))
            {
                string[] hostAndDatabase = dataSource.ToString().Split('/');
                string[] hostAndPort = hostAndDatabase[0].Split(':');
                target.Host = hostAndPort[0];
                if (hostAndPort.Length > 1) target.Port = int.Parse(hostAndPort[1]);
                if (hostAndDatabase.Length > 1) target.Database = hostAndDatabase[1];
            }
            if (source.TryGetValue("User ID", out object user)) target.Username = user.ToString();
            if (source.TryGetValue("Password", out object password)) target.Password = password.ToString();
            return target.ConnectionString;
        }
    }
}
