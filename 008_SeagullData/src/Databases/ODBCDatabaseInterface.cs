using FirebirdSql.Data.FirebirdClient;
using Seagull.Data.Core;
using Seagull.Framework.Extensions;
using Seagull.Framework.Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Linq;

namespace Seagull.Data.Databases
{
    /// <summary>
    /// This class is to be used for database connections that do not provide an instance of <c>DbConnectionStringBuilder</c>, such 
    /// as ODBC connections.
    /// </summary>
    public class ODBCDatabaseInterface : SqlDatabaseInterface
    {
        /// <summary>
        /// Cached join support. Uninitialized means not yet probed, so the first GetJoinSupport
        /// call opens a connection and later calls reuse the stored result.
        /// </summary>
        private JoinMethod JoinMethodsSupported = JoinMethod.Uninitialized;

        public ODBCDatabaseInterface(string connectionString, string credentials)
            : base(connectionString, credentials)
        {
            DatabaseType = ConnectionType.ODBC;
            GetIdentifierQuotes();
        }

        public override bool IsDistinctKeywordSupported
        {
            get { return false; }
        }

        public override LimitStyle RowLimitStyle
        {
            get { return LimitStyle.NoSupport; }
        }

        public override string DatabaseName
        {
            get { return ""; }
        }

        public override string ServerName
        {
            get { return ""; }
            set { }
        }

        public override string FileName
        {
            get { return ""; }
            set { }
        }

        public override bool IsPasswordSupported
        {
            get { return true; }
        }

        public override DbCommandBuilder CreateDbCommandBuilder(DbDataAdapter dbDataAdapter)
        {
            return new OdbcCommandBuilder(dbDataAdapter as OdbcDataAdapter);
        }

        /// <summary>
        /// getSchemaOnly is ignored here, so the adapter is always built for the full command.
        /// </summary>
        public override DbDataAdapter CreateDbDataAdapter(string command, bool getSchemaOnly = false)
        {
            return new OdbcDataAdapter(command, ConnectionString);
        }

        public override DbConnection CreateDbConnection()
        {
            return new OdbcConnection(ConnectionString);
        }

        public override JoinMethod GetJoinSupport(out Exception exception)
        {
            exception = null;
            // Only the call that probes can pass an exception out. Later calls return the cached
            // value with exception null.
            if (JoinMethodsSupported == JoinMethod.Uninitialized)
            {
                using (DbConnection connection = CreateDbConnection())
                {
                    JoinMethodsSupported = ProviderDataSourceInformationSingleton.Instance.GetJoinSupport(DatabaseType, connection, out exception);
                }
            }
            return JoinMethodsSupported;
        }

        public override bool IsLoginFailure(Exception ex)
        {
            return IsLoginFailureException(ex);
        }

        /// <summary>
        /// Returns null when the table collection cannot be read. Views are appended afterwards,
        /// and their result is not checked. The tables are still returned, but errorMessage then
        /// holds whatever the views pass left in it.
        /// </summary>
        public override List<TableInfo> ReadTableNames(out string errorMessage)
        {
            List<TableInfo> tableList = new List<TableInfo>();

            using (DbConnection connection = CreateDbConnection())
            {
                connection.Open();

                if (!GetSchemaCollection(connection, DatabaseOleDbSchemaNames.Tables, tableList, out errorMessage))
                    return null;

                // no exception checking, because it is can't know whether the schema collection exists for this database, ex: SAPDB
                //
                GetSchemaCollection(connection, DatabaseOleDbSchemaNames.Views, tableList, out errorMessage);
            }

            return tableList;
        }

        /// <summary>
        /// An exception that is not an OdbcException is never a login failure. The listed SQLSTATE,
        /// or an "[IBM]" message with the listed native error, counts as a login failure. Each
        /// non-matching error is logged before the next one is checked.
        /// </summary>
        public static bool IsLoginFailureException(Exception ex)
        {
            OdbcException odbcException = ex as OdbcException;
            if (odbcException == null)
                return false;

            foreach (OdbcError error in odbcException.Errors)
            {
                if (error.SQLState == "28000")
                    return true;
                if (error.Message.Contains("[IBM]") && error.NativeError == -30082)
                    return true;

                _log.Warning("ODBCDatabaseInterface.IsLoginFailureException exception.SQLState = {0}", error.SQLState);
                _log.Warning("ODBCDatabaseInterface.IsLoginFailureException exception.Message = {0}", error.Message);
            }

            return false;
        }

        /// <summary>
        /// Used only for SQL Anywhere data sources, as reported from the registry for the DSN. A
        /// quoted table name is matched against the join tables, left side before right, and its
        /// fully qualified form is returned. With no joins, no DSN or no match, the result is false
        /// and the name is empty.
        /// </summary>
        protected override bool GetFullyQualifiedTableName(SqlComponents sqlComponents, string tableName, string connectionString, out string fullyQualifiedTableName)
        {
            fullyQualifiedTableName = string.Empty;

            if (sqlComponents == null || sqlComponents.Joins == null || !sqlComponents.Joins.Any() || string.IsNullOrWhiteSpace(tableName) || string.IsNullOrWhiteSpace(connectionString))
                return false;

            string dataSourceName = DatabaseUtility.GetODBCDataSourceNameFromConnectionString(connectionString);

            if (string.IsNullOrWhiteSpace(dataSourceName))
                return false;

            String odbcDataSource = DatabaseUtility.GetODBCDataSourceTypeFromRegistry(dataSourceName);
            // ToLower makes the match case-insensitive, so a type reported as "SQL Anywhere ..."
            // in any casing matches.
            if (odbcDataSource.ToLower().Contains("sql anywhere"))
            {
                foreach (JoinTablesData joinTablesData in sqlComponents.Joins)
                {
                    if (joinTablesData.LeftTable.NameQuotedAndEscaped == tableName)
                    {
                        fullyQualifiedTableName = joinTablesData.LeftTable.FullyQualifiedWithQuotesEscaped;
                        return true;
                    }
                    if (joinTablesData.RightTable.NameQuotedAndEscaped == tableName)
                    {
                        fullyQualifiedTableName = joinTablesData.RightTable.FullyQualifiedWithQuotesEscaped;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Load the schema names for the connection and if they're not null, append the names to the <c>tableList</c>.
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="collectionName"></param>
        /// <param name="tableList"></param>
        /// <param name="errorMessage"></param>
        /// <returns>Returns <c>true</c> if any tables were found, false otherwise.</returns>
        private bool GetSchemaCollection(System.Data.Common.DbConnection connection, string collectionName, List<TableInfo> tableList, out string errorMessage)
        {
            Exception exception = null;
            errorMessage = string.Empty;
            TableTypes tableTypes = TableTypes.AllTypes;

            try
            {
                // No exception checking, because it is can't know whether the schema collection exists for this database, ex: SAPDB
                //
                if (!DatabaseUtility.DoesSchemaCollectionExist(connection, collectionName, out exception))
                {
                    // A missing collection with no exception also fails, but errorMessage is left
                    // empty.
                    if (exception != null)
                        errorMessage = exception.Message;

                    return false;
                }

                var odbcConnection = connection as OdbcConnection;
                if (odbcConnection == null)
                {
                    errorMessage = "Error creating connection.";
                    return false;
                }

				// The first entry already in the list that has a schema fixes the schema for
				// everything added here. For example, if the tables pass added names from "dbo",
				// the views pass adds only views in "dbo".
				var databaseView = tableList.FirstOrDefault(tableInfo => !string.IsNullOrWhiteSpace(tableInfo.TableSchemaName));
				var schemaName = databaseView == null ? null : databaseView.TableSchemaName;

				// grab the schema
                // http://technet.microsoft.com/en-us/library/ms189165
                // TABLE_TYPE choices: SYSTEM TABLE, TABLE, VIEW... apparently recent versions now support: ALIAS, GLOBAL TEMPORARY, LOCAL TEMPORARY, SYNONYM
                // For Excel the schema is quirky, the table names contain the sheet name, but decorated with tokens
                // "[Sheet1$]", "'Sheet1$'", or '[ExcelSheetName$]'". Unfortunately you really can't use the token with the sheet name b/c you'll get an error about [ExcelSheetName$]] not existing. So just let the query function omit it.
                var tables = odbcConnection.GetSchema(collectionName);
                // An empty collection counts as failure here. The views pass in ReadTableNames
                // ignores that result.
                if (tables == null || tables.Rows.Count < 1)
                {
                    errorMessage = "No tables loaded.";
                    return false;
                }

                // The first pass keeps tables and views only. If it adds nothing, the second pass
                // accepts every type. For Excel, AllTypes is used at once, and the extra increment
                // ends the loop after that single pass.
                for (int retries = 0; retries < 2; retries++) // run a second time if we didn't find the schemas we expected
                {
                    // Connection may not be correct yet
                    if (DatabaseUtility.IsExcelConnection(connection))
                    {
                        tableTypes = TableTypes.AllTypes;
                        retries++; // data sources are quirky, just give up
                    }
                    else
                        tableTypes = (retries == 0) ? TableTypes.Table | TableTypes.View : TableTypes.AllTypes;

                    var tableTypeList = TableTypesToList(tableTypes);
                    foreach (DataRow row in tables.Rows)
                    {
                        // row["TABLE_TYPE"] will throw an exception and the FindByColumn family of functions also throws, so be absolutely sure everything is kosher first.
                        object value = null;
                        value = row.GetColumnValue("TABLE_TYPE");
                        if (tableTypes == TableTypes.AllTypes || (value != null && value != System.DBNull.Value && IsTableTypeSelected(value.ToString(), tableTypeList)))
                        {
							object tableNameObject = row.GetColumnValue("TABLE_NAME");
							if (tableNameObject != null && tableNameObject != System.DBNull.Value)
							{
								string tableName = tableNameObject.ToString();
								// A name already in the list is skipped, so a view sharing a
								// table's name is added once. The comparison is case-sensitive.
								if (!tableList.Where(tableInfo => tableInfo.TableName == tableName).Any())
								{
									string tableSchemaName = string.Empty;

									object schemaNameObject = row.GetColumnValue("TABLE_SCHEM");
									if (schemaNameObject != null && schemaNameObject != System.DBNull.Value)
									{
										tableSchemaName = schemaNameObject.ToString();
									}

									// Add the table only if the database view has no schema name or the schema names match.
									//
									if (string.IsNullOrWhiteSpace(schemaName) || string.Compare(schemaName, tableSchemaName.ToString()) == 0)
									{
										tableList.Add(new TableInfo(
											tableName,
											value.ToString(),
											tableSchemaName));
									}
								}
							}
                        }
                    }

                    // The count includes entries from earlier calls, so the views pass never
                    // retries once tables were found.
                    if (tableList.Count > 0)
                        break;
                }
            }
            catch (Exception ex)
            {
                // Tables added before the failure stay in tableList, because the list is the
                // caller's.
                errorMessage = ex.Message;
                return false;
            }

            // Also true when the list already held entries before this call, even if none were
            // added now.
            return tableList.Count > 0;
        }

        private static Log _log = new Log();
    }
}
