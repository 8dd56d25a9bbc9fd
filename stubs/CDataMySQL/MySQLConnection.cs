// Stand-in for System.Data.CData.MySQL.MySQLConnection (CData ADO.NET provider for MySQL, not served):
// hands on to MySqlConnector's MySqlConnection.
using System.Data.Common;
using MySqlConnector;

namespace System.Data.CData.MySQL
{
    public class MySQLConnection : DbConnection
    {
        private readonly MySqlConnection _connection = new MySqlConnection();
        private string _connectionString;

        public MySQLConnection(string connectionString) { ConnectionString = connectionString; }

        public string RuntimeLicense { get; set; }

        public override string ConnectionString
        {
            get => _connectionString;
            set { _connectionString = value; _connection.ConnectionString = MySQLConnectionStringBuilder.Driver(value); }
        }
        public override string Database => _connection.Database;
        public override string DataSource => _connection.DataSource;
        public override string ServerVersion => _connection.ServerVersion;
        public override ConnectionState State => _connection.State;

        public override void Open()
        {
            try { _connection.Open(); }
            catch (Exception ex) { throw MySQLException.From(ex); }
        }
        public override void Close() => _connection.Close();
        public override void ChangeDatabase(string databaseName) => _connection.ChangeDatabase(databaseName);
        /// <summary>
        /// The transaction is MySqlConnector's, not the MySQLTransaction that CData's provider
        /// returns.
        /// </summary>
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => _connection.BeginTransaction(isolationLevel);
        /// <summary>
        /// The command is MySqlConnector's MySqlCommand, not CData's MySQLCommand. Its errors
        /// therefore arrive as MySqlConnector's MySqlException, because only Open turns driver
        /// errors into MySQLException.
        /// </summary>
        protected override DbCommand CreateDbCommand() => _connection.CreateCommand();
        public override DataTable GetSchema() => _connection.GetSchema();
        public override DataTable GetSchema(string collectionName) => GetSchema(collectionName, null);

        /// <summary>MySqlConnector's collections; "Columns" also gives CData's DataType column (the .NET type name) and
        /// "DataTypes" CData's quote for text, date and time literals.</summary>
        public override DataTable GetSchema(string collectionName, string[] restrictionValues)
        {
            DataTable table = restrictionValues == null ? _connection.GetSchema(collectionName) : _connection.GetSchema(collectionName, restrictionValues);
            if (collectionName == "Columns")
            {
                table.Columns.Add("DataType", typeof(string));
                foreach (DataRow row in table.Rows)
                    row["DataType"] = DotNetType(row["DATA_TYPE"].ToString(), row["COLUMN_TYPE"].ToString());
            }
            if (collectionName == "DataTypes")
            {
                foreach (DataRow row in table.Rows)
                {
                    if (row["DataType"] is string type && (type == "System.String" || type == "System.DateTime" || type == "System.TimeSpan"))
                        row["LiteralPrefix"] = row["LiteralSuffix"] = "'";
                }
            }
            return table;
        }

        private static string DotNetType(string dataType, string columnType)
        {
            bool unsigned = columnType.Contains("unsigned");
            switch (dataType)
            {
                case "tinyint": return unsigned ? "System.Byte" : "System.SByte";
                case "smallint": return unsigned ? "System.UInt16" : "System.Int16";
                case "mediumint": case "int": return unsigned ? "System.UInt32" : "System.Int32";
                case "bigint": return unsigned ? "System.UInt64" : "System.Int64";
                case "decimal": return "System.Decimal";
                case "float": return "System.Single";
                case "double": return "System.Double";
                case "bit": return "System.Boolean";
                case "date": case "datetime": case "timestamp": return "System.DateTime";
                case "time": return "System.TimeSpan";
                case "binary": case "varbinary": case "tinyblob": case "blob": case "mediumblob": case "longblob": return "System.Byte[]";
                default: return "System.String";
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) _connection.Dispose();
            base.Dispose(disposing);
        }
    }
}
