/*
 * Presents a text file as a database to the shared layer. The file path is kept under the PathName
 * key of the connection string. Connections and data adapters are text-file classes that each
 * receive the full connection string, the provider parameter string and the field definitions from
 * CreateFieldData. The file acts as a single table named by the connection's schema, and its
 * columns are the rows of that schema table. Joins, command builders, passwords, server names and
 * database names are not offered. Where clauses are built by the base class once column
 * information has been attached to the query.
 */
namespace Seagull.Data.Databases
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;

    using Seagull.Data.ClientBase;
    using Seagull.Data.Core;
    using Seagull.Data.TextFileClient;
    using Seagull.Framework.Logging;
    using System.Xml.Serialization;

    public class TextFileDatabaseInterface : TextBaseDatabaseInterface
    {
        #region Static Fields

        private static readonly Log _log = new Log();
        #endregion
        #region Public Properties

        /// <summary>
        /// Passed unchanged to every connection and adapter created here. It starts as the
        /// constructor argument and can be replaced through the setter.
        /// </summary>
        public string ProviderParametersString { get; set; }

        public override bool IsBlankDatabaseSupported
        {
            get
            {
                return true;
            }
        }

        public override bool SupportsForwardReadOnlyRecordSet { get { return false; } }

        public override bool IsPasswordSupported
        {
            get
            {
                return false;
            }
        }

        public override string DatabaseName
        {
            get
            {
                return string.Empty;
            }
        }

        public override string ServerName
        {
            get
            {
                return string.Empty;
            }

            // Assignments are discarded, and the getter always returns an empty string.
            set
            {
            }
        }

        public override string FileName
        {
            get
            {
                // The string is parsed into generic key/value pairs. A missing PathName key yields
                // an empty string rather than an exception.
                DbConnectionStringBuilder connectionStringBuilder = new DbConnectionStringBuilder();
                connectionStringBuilder.ConnectionString = ConnectionStringWithoutCredentials;
                object getValue;
                return connectionStringBuilder.TryGetValue("PathName", out getValue) ? (string)getValue : string.Empty;
            }

            set
            {
                DbConnectionStringBuilder connectionStringBuilder = new DbConnectionStringBuilder();
                connectionStringBuilder.ConnectionString = ConnectionStringWithoutCredentials;
                // Adds or replaces the PathName key and writes the rebuilt string back, leaving
                // the other keys as they were.
                connectionStringBuilder["PathName"] = value;
                ConnectionStringWithoutCredentials = connectionStringBuilder.ToString();
            }
        }

        /// <summary> Initializes a new instance of the TextFileDatabaseInterface class. </summary>
        public TextFileDatabaseInterface(string connectionString, string credentials, string providerParameters)
            : base(connectionString, credentials)
        {
            DatabaseType = ConnectionType.TextFile;
            // Field names are bracketed, as in [Amount].
            _fieldStartQuote = "[";
            _fieldEndQuote = "]";
            ProviderParametersString = providerParameters;
        }
        #endregion

        #region Public Methods and Operators

        public override DbCommandBuilder CreateDbCommandBuilder(DbDataAdapter dbDataAdapter)
        {
            // This provider has no command builder, so the call is flagged in the log and callers
            // get null.
            _log.Assert("Text provider does not support CommandBuilder.");
            return null;
        }

        public override DbDataAdapter CreateDbDataAdapter(string command, bool getSchemaOnly = false)
        {
            // Field definitions are rebuilt on every call, so each adapter gets the current field
            // data.
            var columns = CreateFieldData();

            var adapter = new TextFileDbDataAdapter(ConnectionString, command, ProviderParametersString, columns, getSchemaOnly);
            // The adapter reports construction problems through ErrorMessage instead of throwing.
            // The message is copied to this interface and null is returned, so callers must check
            // for null.
            if (!string.IsNullOrEmpty(adapter.ErrorMessage))
            {
                ErrorMessage = adapter.ErrorMessage;
                return null;
            }

            return adapter;
        }

        public override DbConnection CreateDbConnection()
        {
            var columns = CreateFieldData();
            return new TextFileDbConnection(ConnectionString, ProviderParametersString, columns);
        }

        /// <summary>
        /// Reads columns from the connection's default schema table, one row per column, and pairs
        /// ColumnName with DataType in the same order. The error message is always empty.
        /// </summary>
        public override void GetColumnNames( DbConnection dbConnection, string tableName, out List<string> columns, out List<string> dataTypes,out string adoDotNetErrorMessage)
        {
            columns = new List<string>();
            dataTypes = new List<string>();
            adoDotNetErrorMessage = string.Empty;

            DataTable schemaTable = dbConnection.GetSchema();
            foreach (DataRow row in schemaTable.Rows)
            {
                columns.Add(row["ColumnName"].ToString());
                dataTypes.Add(row["DataType"].ToString());
            }
        }

        public override JoinMethod GetJoinSupport(out Exception exception)
        {
            exception = null;
            // No join kind is supported, and the out exception is always null.
            return JoinMethod.None;
        }

        public override string CreateWhereClause(SqlComponents sqlComponents, out Exception exception)
        {
            exception = null;

            // which text file has the where clause?
            SqlParserComponents parserComponents = sqlComponents as SqlParserComponents;
            // The as cast gives null for components that are not SqlParserComponents, and that
            // null is passed on unchanged. SetQueryDataColumnInfo must succeed before the base
            // class builds the clause. If it fails, null is returned together with the exception
            // it reported.
            if (SetQueryDataColumnInfo(parserComponents, out exception))
            {
                return base.CreateWhereClause(sqlComponents, out exception);
            }

            return null;
        }

        public override List<TableInfo> ReadTableNames(out string errorMessage)
        {
            var tableInfoItems = new List<TableInfo>();

            errorMessage = string.Empty;

            try
            {
                // A fresh connection is opened just to read the schema and is disposed when the
                // block ends, including on error.
                using (var connection = CreateDbConnection())
                {
                    connection.Open();
                    // The schema table's own TableName is used as the single table name. A null
                    // table or a blank name is reported as an error.
                    var tableDataTable = connection.GetSchema(string.Empty);

                    if (tableDataTable == null || string.IsNullOrWhiteSpace(tableDataTable.TableName))
                    {
                        errorMessage = "Schema is null.";
                        return null;
                    }

                    // Exactly one entry is produced, typed as a plain table, with an empty string
                    // as the third TableInfo argument.
                    tableInfoItems.Add(new TableInfo(tableDataTable.TableName, TableTypeToTypeName(TableTypes.Table), string.Empty));
                }
            }
            catch (Exception ex)
            {
                // A failure to open the connection or read the schema returns null with the
                // exception message, like the error path above.
                errorMessage = ex.Message;
                return null;
            }
            return tableInfoItems;
        }

        public override bool IsLoginFailure(Exception ex)
        {
            // Every exception is reported as not a login failure.
            return false;
        }

        #endregion
    }
}
