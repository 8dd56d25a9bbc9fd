// Stand-in for IBM.Data.DB2.DB2Connection (IBM Data Server provider for DB2 and Informix: no net48 package served,
// no such server here): hands on to Npgsql against PostgreSQL. "Server=host[:port]", "Database", "User ID"
// and "Password" become Npgsql's keys.
using System;
using System.Data;
using System.Data.Common;
using Npgsql;

namespace IBM.Data.DB2
{
    public class DB2Connection : DbConnection
    {
        internal readonly NpgsqlConnection Inner = new NpgsqlConnection();
        private string _connectionString;

        public DB2Connection(string connectionString) { ConnectionString = connectionString; }

        public override string ConnectionString
        {
            get => _connectionString;
            set { _connectionString = value; Inner.ConnectionString = Driver(value); }
        }
        public override string Database => Inner.Database;
        public override string DataSource => Inner.DataSource;
        public override string ServerVersion => Inner.ServerVersion;
        public override ConnectionState State => Inner.State;

        public override void Open()
        {
            try { Inner.Open(); }
            catch (Exception ex) { throw DB2Exception.From(ex); }
        }
        public override void Close() => Inner.Close();
        public override void ChangeDatabase(string databaseName) => Inner.ChangeDatabase(databaseName);
        /// <summary>
        /// The transaction is Npgsql's, not the DB2Transaction that IBM's provider gives, so code
        /// that expects a DB2Transaction does not get one.
        /// </summary>
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => Inner.BeginTransaction(isolationLevel);
        protected override DbCommand CreateDbCommand() => new DB2Command(new NpgsqlCommand(null, Inner));
        public override DataTable GetSchema() => Inner.GetSchema();
        public override DataTable GetSchema(string collectionName) => GetSchema(collectionName, new string[0]);

        /// <summary>Npgsql's collections; "Columns" and "DataTypes" in the IBM provider's columns, with SQL type codes.</summary>
        public override DataTable GetSchema(string collectionName, string[] restrictionValues)
        {
            DataTable source = Inner.GetSchema(collectionName, restrictionValues);
            if (collectionName == "Columns")
            {
                var columns = new DataTable("Columns");
                foreach (string name in new[] { "TABLE_SCHEMA", "TABLE_NAME", "COLUMN_NAME", "TYPE_NAME" })
                    columns.Columns.Add(name, typeof(string));
                columns.Columns.Add("DATA_TYPE", typeof(int));
                foreach (DataRow row in source.Rows)
                    columns.Rows.Add(row["table_schema"], row["table_name"], row["column_name"], row["data_type"], SqlType(row["data_type"].ToString()));
                return columns;
            }
            if (collectionName == "DataTypes")
            {
                var types = new DataTable("DataTypes");
                foreach (string name in new[] { "TYPE_NAME", "LITERAL_PREFIX", "LITERAL_SUFFIX" })
                    types.Columns.Add(name, typeof(string));
                types.Columns.Add("SQL_TYPE", typeof(int));
                types.Columns.Add("PROVIDER_TYPE", typeof(int));
                foreach (DataRow row in source.Rows)
                {
                    int sqlType = SqlType(row["TypeName"].ToString());
                    string quote = sqlType == 1 || sqlType == 12 || sqlType >= 91 && sqlType <= 93 ? "'" : null;
                    types.Rows.Add(row["TypeName"], quote, quote, sqlType, row["ProviderDbType"]);
                }
                return types;
            }
            return source;
        }

        /// <summary>The SQL (CLI) type code of a PostgreSQL type name.</summary>
        private static int SqlType(string typeName)
        {
            switch (typeName)
            {
                case "character": return 1;
                case "numeric": return 3;
                case "integer": return 4;
                case "smallint": return 5;
                case "real": return 7;
                case "double precision": return 8;
                case "text": case "character varying": return 12;
                case "bigint": return -5;
                case "bytea": return -3;
                case "boolean": return 16;
                case "date": return 91;
                case "time without time zone": return 92;
                case "timestamp without time zone": case "timestamp with time zone": return 93;
                default: return 0;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Inner.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>The Npgsql connection string for a DB2 one.</summary>
        internal static string Driver(string connectionString)
        {
            var source = new DbConnectionStringBuilder { ConnectionString = connectionString ?? "" };
            var target = new NpgsqlConnectionStringBuilder();
            // Only Server, Database, User ID and Password reach Npgsql. The UID and PWD synonyms
            // that IBM's provider accepts are dropped, as is every other keyword.
            if (source.TryGetValue("Server", out object server))
            {
                string[] hostAndPort = server.ToString().Split(':');
                target.Host = hostAndPort[0];
                if (hostAndPort.Length > 1) target.Port = int.Parse(hostAndPort[1]);
            }
            if (source.TryGetValue("Database", out object database)) target.Database = database.ToString();
            if (source.TryGetValue("User ID", out object user)) target.Username = user.ToString();
            if (source.TryGetValue("Password", out object password)) target.Password = password.ToString();
            return target.ConnectionString;
        }
    }
}
