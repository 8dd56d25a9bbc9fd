/*
 * Shared base for OLE DB data sources. It parses the credential-free connection string with
 * OleDbConnectionStringBuilder to report database and server names, and builds OLE DB connections,
 * adapters and command builders from the full ConnectionString. It lists tables and views from the
 * provider's schema. Join support is a fixed Inner plus FullOuter answer with no round trip, and
 * row limits are reported as unsupported. Login failures are recognised from OleDbException error
 * details, and unmatched errors are written to a class-wide log.
 */
using FirebirdSql.Data.FirebirdClient;
using Seagull.Data.Core;
using Seagull.Framework.Extensions;
using Seagull.Framework.Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.Odbc;

namespace Seagull.Data.Databases
{
    public abstract class OleDbBaseDatabaseInterface : SqlDatabaseInterface
    {
        public OleDbBaseDatabaseInterface(string connectionString, string credentials)
            : base(connectionString, credentials)
        {
        }

        public override string DatabaseName
        {
            get
            {
                // Default connection properties name for the database name is "Initial Catalog",
                // but checking the entire connection string is too cumbersome and messy, so let's 
                // just look for the DataSource 
                //
                var dataSource = new OleDbConnectionStringBuilder(ConnectionStringWithoutCredentials);

                // Data Source is checked before File Name, so when both are present only Data
                // Source is passed to ExtractDatabaseName; with neither, the result is empty.
                if (!(string.IsNullOrWhiteSpace(dataSource.DataSource)))
                    return DatabaseUtility.ExtractDatabaseName(dataSource.DataSource);

                else if (!(string.IsNullOrWhiteSpace(dataSource.FileName)))
                    return DatabaseUtility.ExtractDatabaseName(dataSource.FileName);

                return string.Empty;
            }
        }

        public override string ServerName
        {
            get
            {
                OleDbConnectionStringBuilder connectionBuilder = new OleDbConnectionStringBuilder(ConnectionStringWithoutCredentials);

                object serverName;
                // Returns the raw Data Source value, whatever it holds, including a path for
                // file-based providers.
                if (!connectionBuilder.TryGetValue("Data Source", out serverName))
                    return string.Empty;

                return (string) serverName;
            }
        }

        public override LimitStyle RowLimitStyle
        {
            get { return LimitStyle.NoSupport; }
        }

        public override DbCommandBuilder CreateDbCommandBuilder(DbDataAdapter dbDataAdapter)
        {
            return new OleDbCommandBuilder(dbDataAdapter as OleDbDataAdapter);
        }

        public override DbDataAdapter CreateDbDataAdapter(string command, bool getSchemaOnly = false)
        {
            return new OleDbDataAdapter(command, ConnectionString);
        }

        public override DbConnection CreateDbConnection()
        {
            return new OleDbConnection(ConnectionString);
        }

        public override JoinMethod GetJoinSupport(out Exception exception)
        {
            exception = null;

            // Answered without opening a connection. OleDbDatabaseInterface overrides this with a
            // queried and cached answer.
            return JoinMethod.Inner | JoinMethod.FullOuter;
        }

        public override bool IsLoginFailure(Exception ex)
        {
            return IsLoginFailureException(ex);
        }

        /// <summary>
        /// Returns null with errorMessage set when the Tables collection is missing, the connection
        /// is not an OleDbConnection, the schema table has no data, or anything throws. Otherwise
        /// it returns the matching rows, which can be an empty list if no row is a table or view.
        /// </summary>
        public override List<TableInfo> ReadTableNames(out string errorMessage)
        {
            Exception exception = null;
            List<TableInfo> tableList = new List<TableInfo>();

            errorMessage = string.Empty;
            TableTypes tableTypes = TableTypes.Table | TableTypes.View;

            List<string> tableTypeList = TableTypesToList(tableTypes);

            try
            {
                using (DbConnection connection = CreateDbConnection())
                {
                    connection.Open();

                    if (!DatabaseUtility.DoesSchemaCollectionExist(connection, DatabaseOleDbSchemaNames.Tables, out exception))
                    {
                        errorMessage = exception.Message;
                        return null;
                    }

                    OleDbConnection oleDbConnection = connection as OleDbConnection;
                    if ( oleDbConnection == null )
                    {
                        errorMessage = "Error creating connection.";
                        return null;
                    }

                    // Null restrictions ask the provider for every table-like object, and the
                    // TABLE_TYPE filter below narrows the result to tables and views.
                    DataTable tables = oleDbConnection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, null);

                    if (!tables.HasData())
                    {
                        errorMessage = "No tables loaded.";
                        return null;
                    }

                    string tableType;
                    foreach (DataRow tableRow in tables.Rows)
                    {
                        tableType = tableRow["TABLE_TYPE"].ToString();
                        if (tableTypes == TableTypes.AllTypes || IsTableTypeSelected(tableType, tableTypeList))
                        {
                            // TABLE_SCHEMA is taken in its string form, so a DBNull schema becomes
                            // an empty string.
                            tableList.Add(new TableInfo(
                                tableRow["TABLE_NAME"].ToString(),
                                tableType,
                                tableRow["TABLE_SCHEMA"].ToString()));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                return null;
            }

            return tableList;
        }

        /// <summary>
        /// Only an OleDbException can match; any other exception type, or null, returns false.
        /// </summary>
        public static bool IsLoginFailureException(Exception ex)
        {
            OleDbException oleDbException = ex as OleDbException;
            if (oleDbException == null)
                return false;

            foreach (OleDbError error in oleDbException.Errors)
            {
                if (error.SQLState == "3029" || error.SQLState == "3030" || error.SQLState == "3031")
                    return true;

                // This error-code test sits inside the loop, so it only runs when the exception
                // carries at least one OleDbError.
                if (oleDbException.ErrorCode == unchecked((int) 0x80040E4D))
                    return true;

                // Each non-matching error is logged before the next one is inspected, giving two
                // warnings per error until a match is found.
                _log.Warning("OleDbBaseDatabaseInterface.IsLoginFailureException exception.SQLState = {0}", error.SQLState);
                _log.Warning("OleDbBaseDatabaseInterface.IsLoginFailureException exception.ErrorCode = {0}", oleDbException.ErrorCode);
            }
            return false;
        }

        private static Log _log = new Log();
    }
}
