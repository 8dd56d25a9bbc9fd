// Stand-in for System.Data.CData.MySQL.MySQLConnectionStringBuilder (CData ADO.NET provider for MySQL, not served).
// Keeps the CData keys; Driver() gives the connection string for MySqlConnector without CData's own keys.
using System.Data.Common;

namespace System.Data.CData.MySQL
{
    public class MySQLConnectionStringBuilder : DbConnectionStringBuilder
    {
        public MySQLConnectionStringBuilder() { }
        public MySQLConnectionStringBuilder(string connectionString) { ConnectionString = connectionString; }

        public string Server { get => Get("Server"); set => this["Server"] = value; }
        public string Port { get => Get("Port"); set => this["Port"] = value; }
        public string Database { get => Get("Database"); set => this["Database"] = value; }
        public string RTK { get => Get("RTK"); set => this["RTK"] = value; }

        private string Get(string key) => TryGetValue(key, out object value) ? value.ToString() : "";

        /// <summary>The connection string MySqlConnector takes: CData's runtime key left out.</summary>
        internal static string Driver(string connectionString)
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = connectionString ?? "" };
            builder.Remove("RTK");
            return builder.ConnectionString;
        }
    }
}
