/*
 * Generic OLE DB connection whose name properties depend on the provider named in the connection
 * string, which DatabaseUtility.GetConnectionTypeFromProvider maps to a ConnectionType. SQL Server
 * providers read Initial Catalog and text files have no database name. Access and Excel have no
 * server, and other providers fall back to the base class's Data Source parsing. Server and file
 * name both read and write the same Data Source key. Join support is asked of
 * ProviderDataSourceInformationSingleton and cached in the instance.
 */
using FirebirdSql.Data.FirebirdClient;
using Npgsql;
using Seagull.Data.Core;
using System;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlClient;

namespace Seagull.Data.Databases
{
    public class OleDbDatabaseInterface : OleDbBaseDatabaseInterface
    {
        /// <summary>
        /// Cache for GetJoinSupport; Uninitialized means the provider has not been asked yet.
        /// </summary>
        private JoinMethod JoinMethodsSupported = JoinMethod.Uninitialized;

        public OleDbDatabaseInterface(string connectionString, string credentials)
            : base(connectionString, credentials)
        {
            DatabaseType = ConnectionType.OLEDB;
            GetIdentifierQuotes();
        }

        public override string DatabaseName
        {
            get
            {
                object databaseName = null;
                var connectionStringBuilder = new OleDbConnectionStringBuilder(this.ConnectionStringWithoutCredentials);
                switch (DatabaseUtility.GetConnectionTypeFromProvider(connectionStringBuilder))
                {
                    case ConnectionType.SqlServer:
                        // If a SQL Server provider string lacks Initial Catalog, control breaks
                        // out of the switch and the base Data Source parsing is used instead.
                        if (connectionStringBuilder.TryGetValue(ConnectionStringParameterName.InitialCatalog, out databaseName))
                        {
                            return databaseName as string;
                        }
                        break;
                    case ConnectionType.TextFile:
                        return string.Empty;
                }
                return base.DatabaseName;
            }
        }

        /// <summary>
        /// Parse the <c>ConnectionStringWithoutCredentials</c> and if it is a supported OleDB connection string that has a server name, returns it.  Otherwise, returns
        /// an empty string.
        /// </summary>
        public override string ServerName
        {
            get
            {
                var connectionStringBuilder = new OleDbConnectionStringBuilder(this.ConnectionStringWithoutCredentials);
                switch (DatabaseUtility.GetConnectionTypeFromProvider(connectionStringBuilder))
                {
                    case ConnectionType.Access:
                    case ConnectionType.Excel:
                        return string.Empty;

                    default:
                        return base.ServerName;
                }
            }
            set
            {
                var connectionBuilder = new DbConnectionStringBuilder();
                connectionBuilder.ConnectionString = this.ConnectionStringWithoutCredentials;
                // Writes the same Data Source key that FileName reads, so setting ServerName also
                // changes FileName.
                connectionBuilder["Data Source"] = value;
                this.ConnectionStringWithoutCredentials = connectionBuilder.ToString();
            }
        }

        public override string FileName
        {
            get
            {
                var connectionBuilder = new DbConnectionStringBuilder();
                connectionBuilder.ConnectionString = this.ConnectionStringWithoutCredentials;
                // The builder's indexer throws when the key is absent, so a connection string
                // without Data Source makes this getter throw rather than return empty.
                return connectionBuilder["Data Source"].ToString();
            }
            set
            {
                var connectionBuilder = new DbConnectionStringBuilder();
                connectionBuilder.ConnectionString = this.ConnectionStringWithoutCredentials;
                connectionBuilder["Data Source"] = value;
                this.ConnectionStringWithoutCredentials = connectionBuilder.ToString();
            }
        }

        public override bool IsDistinctKeywordSupported
        {
            get { return false; }
        }

        public override bool IsPasswordSupported
        {
            get { return true; }
        }

        public override JoinMethod GetJoinSupport(out Exception exception)
        {
            exception = null;
            // Only a call made while the cache is still Uninitialized creates a connection and
            // queries the provider. Later calls return the cached value and leave exception null.
            if (JoinMethodsSupported == JoinMethod.Uninitialized)
            {
                using (DbConnection connection = CreateDbConnection())
                {
                    JoinMethodsSupported = ProviderDataSourceInformationSingleton.Instance.GetJoinSupport(DatabaseType, connection, out exception);
                }
            }
            return JoinMethodsSupported;
        }
    }
}
