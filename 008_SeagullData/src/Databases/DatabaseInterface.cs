namespace Seagull.Data.Databases
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Data.Odbc;
    using System.Diagnostics;
    using System.Linq;
    using Seagull.Data.ClientBase;
    using Seagull.Data.CommonDialogs.Utility;
    using Seagull.Data.Core;
    using Seagull.Data.Properties;
    using Seagull.Data.XmlSerialization;
    using Seagull.Framework.Extensions;
    using Seagull.Framework.Logging;
    using Seagull.Librarian;

    /// <summary>
    /// Base class for the database specific interfaces.
    /// </summary>
    public abstract class DatabaseInterface
    {
        #region Member Variables

        /// <summary>
        /// Shared by all instances and used here only for assertions.
        /// </summary>
        private static Log _log = new Log();

        /// <summary>
        /// Sentinel marking a field quote as not yet resolved. GetIdentifierQuotes and the quote
        /// getters compare against it, so it must differ from any quote a provider can report.
        /// </summary>
        private const string UninitializedQuote = "\u0001";

        // Note: Access requires only one const so we can't just close off both field quotes.
        protected string _fieldStartQuote = UninitializedQuote;
        /// <summary>
        /// Both quotes start unresolved. GetIdentifierQuotes skips the lookup only when both have
        /// been set.
        /// </summary>
        protected string _fieldEndQuote = UninitializedQuote;

        // Syntax helper.
        private DatabaseSyntaxHelper _databaseSyntaxHelper;
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the DatabaseInterface class.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        /// <param name="credentials">The encrypted credentials.</param>
        public DatabaseInterface(string connectionString, string credentials)
        {
            // Credentials are kept apart from the connection string and are merged only when
            // ConnectionString is read.
            ConnectionStringWithoutCredentials = connectionString;
            EncryptedCredentials = credentials;
            // Errors start clear. HasError turns true once either ErrorCode or ErrorMessage is
            // set.
            ErrorCode = DatabaseErrorCode.None;
        }
        #endregion

        #region Instance Properties

        /// <summary>
        /// Gets a value indicating whether the password property is supported.
        /// </summary>
        /// <value>True if password is supported.</value>
        public abstract bool IsPasswordSupported { get; }

        /// <summary>
        /// Gets the name of the database.
        /// </summary>
        /// <value>The name of the database.</value>
        public abstract string DatabaseName { get; }
        /// <summary>
        /// Gets or sets the name of the server.
        /// </summary>
        /// <value>The name of the server.</value>
        public abstract string ServerName { get; set; }

        /// <summary>
        /// Gets or sets the name of the file.
        /// </summary>
        /// <value>The name of the file.</value>
        public abstract string FileName { get; set; }

        /// <summary>
        /// Gets a value indicating whether [distinct keyword is supported].
        /// </summary>
        public abstract bool IsDistinctKeywordSupported { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is custom SQL supported.
        /// </summary>
        /// <value><c>true</c> if this instance is custom SQL supported otherwise, <c>false</c>.</value>
        public abstract bool IsCustomSqlSupported { get; }

        /// <summary>
        /// Gets the row limit style.
        /// </summary>
        public abstract Seagull.Data.Core.LimitStyle RowLimitStyle { get; }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the connection string.
        /// </summary>
        public string ConnectionString
        {
            get
            {
                // With no stored credentials the bare string is used as is. Whitespace-only
                // credentials count as none.
                if (string.IsNullOrWhiteSpace(EncryptedCredentials))
                {
                    return ConnectionStringWithoutCredentials;
                }

                // Merged on every read, so a change to EncryptedCredentials, for example from
                // PromptForCredentials, takes effect on the next open.
                return Seagull.Data.Core.DatabaseUtility.GetConnectionStringWithUsernameAndPassword(this.DatabaseType, ConnectionStringWithoutCredentials, EncryptedCredentials);
            }
        }

        /// <summary>
        /// Gets the connection without any credentials.
        /// </summary>
        /// <value>The connection without the credentials.</value>
        public string ConnectionStringWithoutCredentials { get; protected set; }

        /// <summary>
        /// Gets or sets the encrypted credentials.
        /// </summary>
        /// <value>The encrypted credentials.</value>
        public string EncryptedCredentials { get; set; }

        /// <summary>
        /// Gets the database software used.
        /// </summary>
        /// <value>The database software used.</value>
        public ConnectionType DatabaseType { get; protected set; }

        /// <summary>
        /// Tells whether this instance has an error.
        /// </summary>
        /// <value><c>true</c> if this instance has error; otherwise, <c>false</c>.</value>
        public bool HasError
        {
            get
            {
                // Either signal counts. A login failure sets only the code, and other failures may
                // set only the message.
                return !string.IsNullOrEmpty(ErrorMessage) || (ErrorCode != DatabaseErrorCode.None);
            }
        }

        /// <summary>
        /// Gets the database error code.
        /// </summary>
        /// <value>The database error code.</value>
        public DatabaseErrorCode ErrorCode { get; protected set; }

        /// <summary>
        /// Gets the error message.
        /// </summary>
        /// <value>The error message.</value>
        public string ErrorMessage { get; protected set; }

        /// <summary>
        /// Gets the field start quote character.
        /// </summary>
        public string FieldStartQuoteChar
        {
            get
            {
                // Reading this before the quotes are resolved asserts and falls back to a square
                // bracket, so the sentinel never reaches SQL text.
                if (_fieldStartQuote == UninitializedQuote)
                {
                    _log.Assert("Uninitialized field quote.");

                    return ("["); // Default/
                }

                return (_fieldStartQuote);
            }
        }

        /// <summary>
        /// Gets the field end quote character.
        /// </summary>
        public string FieldEndQuoteChar
        {
            get
            {
                // Same fallback as the start quote. The closing bracket pairs with the opening
                // bracket default.
                if (_fieldEndQuote == UninitializedQuote)
                {
                    _log.Assert("Uninitialized field quote.");

                    return ("]"); // Default/
                }

                return (_fieldEndQuote);
            }
        }

        /// <summary>
        /// Gets the data start quote character.
        /// </summary>
        public virtual string DataStartQuoteChar
        {
            get
            {
                // Without a helper, the data quotes come from the factory's shared quoted helper.
                if (SyntaxHelper == null)
                {
                    _log.Assert("SyntaxHelper is null for provider: {0}", DatabaseType);
                    return DatabaseInterfaceFactory.QuotedHelper.DataStartQuote;
                }
                else
                {
                    return SyntaxHelper.DataStartQuote;
                }
            }
        }

        /// <summary>
        /// Gets the data end quote character.
        /// </summary>
        public virtual string DataEndQuoteChar
        {
            get
            {
                if (SyntaxHelper == null)
                {
                    _log.Assert("SyntaxHelper is null for provider: {0}", DatabaseType);
                    return DatabaseInterfaceFactory.QuotedHelper.DataEndQuote;
                }
                else
                {
                    return SyntaxHelper.DataEndQuote;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether forward read only recordset is supported.
        /// </summary>
        public virtual bool SupportsForwardReadOnlyRecordSet
        {
            get { return true; }
        }

        /// <summary>
        /// Gets a value indicating whether [blank database is supported].
        /// </summary>
        public virtual bool IsBlankDatabaseSupported
        {
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is installed.
        /// </summary>
        public virtual bool IsInstalled
        {
            get { return true; }
        }

        /// <summary>
        /// Gets or sets the last known schema field list used for this database.
        /// </summary>
        /// <value>The last known schema field list.</value>
        public List<Seagull.Data.XmlSerialization.FieldData> LastKnownSchemaFieldList { get; set; }

        /// <summary>
        /// Gets the syntax helper.
        /// </summary>
        /// <value>The syntax helper.</value>
        protected DatabaseSyntaxHelper SyntaxHelper
        {
            get
            {
                // Resolved once and cached for the life of the instance. A shared per-provider
                // helper from the factory takes precedence over building one.
                if (_databaseSyntaxHelper == null)
                {
                    // First check for the static instance.
                    if (DatabaseInterfaceFactory.SyntaxHelpers.ContainsKey(DatabaseType))
                    {
                        _databaseSyntaxHelper = DatabaseInterfaceFactory.SyntaxHelpers[DatabaseType];
                    }
                    else
                    {
                        // The built helper captures the field quotes present on first access, so
                        // GetIdentifierQuotes should run before SyntaxHelper is first read. Data
                        // quotes are single quotes, and the last argument doubles the end quote,
                        // e.g. "]" gives "]]".
                        _databaseSyntaxHelper = new DatabaseSyntaxHelper(_fieldStartQuote, FieldEndQuoteChar, "'", "'", FieldEndQuoteChar + FieldEndQuoteChar);
                    }
                }

                return _databaseSyntaxHelper;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the Identifier quotes.
        /// </summary>
        public void GetIdentifierQuotes()
        {
            // Quotes are resolved once per instance. Later calls return at once when both are set.
            if (_fieldStartQuote != UninitializedQuote && _fieldEndQuote != UninitializedQuote)
            {
                // Already queried.
                return;
            }

            // First try to get the quotes without opening a connection to the database.
            if (!ProviderIdentifierQuotesSingleton.GetQuotes(DatabaseType, ConnectionString, out _fieldStartQuote, out _fieldEndQuote))
            {
                // Try the DB.
                try
                {
                    // Second path, reached only when the lookup without a connection fails.
                    // Opening a connection can fail on credentials or reachability, and those
                    // failures land in ErrorCode or ErrorMessage.
                    using (DbConnection dbConnection = CreateDbConnection())
                    {
                        // On a failed open, OpenDbConnection has already recorded the error, and
                        // the quotes are not queried from the database.
                        if (!OpenDbConnection(dbConnection))
                        {
                            // Really bad news.
                            return;
                        }

                        using (DbCommand dbCommand = dbConnection.CreateCommand())
                        {
                            // Get the Provider quotes through a command builder.
                            DbDataAdapter dbDataAdapter = CreateDbDataAdapter("");
                            // The command builder reaches the provider through the adapter, so the
                            // adapter gets a command bound to this open connection. The empty
                            // command text means no query is run.
                            dbDataAdapter.SelectCommand = dbCommand;
                            DbCommandBuilder dbCommandBuilder = CreateDbCommandBuilder(dbDataAdapter);

                            ProviderIdentifierQuotesSingleton.GetQuotes(DatabaseType, dbConnection, dbCommandBuilder, out _fieldStartQuote, out _fieldEndQuote);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Login failures are reported by code alone, as in OpenDbConnection. Every
                    // other failure keeps the flattened message.
                    if (IsLoginFailure(ex))
                    {
                        ErrorCode = DatabaseErrorCode.MissingOrIncorrectCredentials;
                    } 
                    else 	
                    {
                        ErrorMessage = ex.FlattenMessage();
                    }
                }
            }
        }

        /// <summary>
        /// Abstract. Implementation overrides create the appropriate DbCommandBuilder for the database.
        /// </summary>
        /// <param name="dbDataAdapter">The data adapter.</param>
        /// <returns>Newly created DbCommandBuilder.</returns>
        public abstract DbCommandBuilder CreateDbCommandBuilder(DbDataAdapter dbDataAdapter);

        /// <summary>
        /// Abstract. Implementation overrides create the appropriate DbDataAdapter for the database.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="getSchemaOnly">if set to <c>true</c> no command support is initialized, this is basically for scratch adapters.</param>
        /// <returns>
        /// The newly created DbDataAdapter.
        /// </returns>
        /// <remarks>The command should pass "" for a getSchemaOnly adapter. Suppress Command is provided so that no time is wasted
        /// on complex initialization and synchronization, at this point there is no command - avoid synchronizing empty commands.</remarks>
        public abstract DbDataAdapter CreateDbDataAdapter(string command, bool getSchemaOnly = false);

        /// <summary>
        /// Abstract. Implementation overrides create the appropriate DbConnection for the database.
        /// </summary>
        /// <returns>
        /// Newly created DbConnection.
        /// </returns>
        public abstract DbConnection  CreateDbConnection();

        /// <summary>
        /// Abstract. Gets the kind of join supported by the database.
        /// </summary>
        /// <param name="exception">The exception, if any.</param>
        /// <returns>The kind of join supported.</returns>
        public abstract JoinMethod GetJoinSupport(out Exception exception);

        /// <summary>
        /// Abstract. Creates a list of the table names found for the database.
        /// </summary>
        /// <param name="errorMessage">Out. AdoDotNet error message.</param>
        /// <returns>The list of table (or sheet) names available.</returns>
        public abstract List<TableInfo> ReadTableNames(out string errorMessage);

        /// <summary>
        /// Determines if the exception is from a failed login attempt to the underlying database.
        /// </summary>
        /// <param name="ex">The ex.</param>
        /// <returns>
        ///   <c>true</c> if [is login failure] [the specified ex]; otherwise, <c>false</c>.
        /// </returns>
        public abstract bool IsLoginFailure(Exception ex);

        /// <summary>
        /// Opens the database connection.
        /// </summary>
        /// <param name="dbConnection">The data connection.</param>
        /// <returns>
        /// True on success.
        /// </returns>
        public virtual bool OpenDbConnection(DbConnection dbConnection)
        {
            // The credential-merged string is assigned on every open, so credentials set after the
            // connection object was created are used.
            dbConnection.ConnectionString = this.ConnectionString;

            try
            {
                dbConnection.Open();
            }
            catch (Exception ex)
            {
                // Any open failure that is not a login failure is reported as
                // connection-not-found, whatever its actual cause.
                this.ErrorCode = this.IsLoginFailure(ex) == true ? DatabaseErrorCode.MissingOrIncorrectCredentials : DatabaseErrorCode.DatabaseConnectionNotFound;
                // Login failures leave ErrorMessage untouched. HasError is still true through the
                // code.
                if (this.ErrorCode != DatabaseErrorCode.MissingOrIncorrectCredentials)
                {
                    this.ErrorMessage = ex.FlattenMessage();
                }

                // Exceptions are absorbed here. Callers rely on the return value and HasError.
                return false;
            }

            return true;
        }
        #endregion

        #region Public Virtual Methods

        /// <summary>
        /// Prompts the user for credentials.
        /// </summary>
        /// <returns>
        /// True if the user provided credentials and hits OK (Command is not Cancel).
        /// </returns>
        public bool PromptForCredentials()
        {
            // The dialog is parented to this process's main window. A null result means no
            // credentials were given.
            string encryptedCredentials = CommonDialogsHelper.ShowLoginCredentialsDialog(Process.GetCurrentProcess().MainWindowHandle, DatabaseName, ServerName, false);

            if (encryptedCredentials != null)
            {
                // Stored in the shared cache under the credential-free connection string, then
                // picked up by this instance's ConnectionString.
                DatabaseCredentialCacheSingleton.Instance.SetCredentials(ConnectionStringWithoutCredentials, encryptedCredentials);
                EncryptedCredentials = encryptedCredentials;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Creates a select clause from the list of field names.
        /// Use GetFieldListForSelectClause() to create the field list.
        /// </summary>
        /// <param name="statementComponents">The query components representing the select statement.</param>
        /// <param name="exception">The AdoDotNet exception, if applicable.</param>
        /// <returns>
        /// A formatted select query.
        /// </returns>
        public virtual string CreateSelectStatement(SqlComponents statementComponents, out Exception exception)
        {
            exception = null;

            // The base version only asserts and returns an empty string. Providers that build
            // select statements override it.
            _log.Assert("CreateSelectStatement should be overridden.");
            return string.Empty;
        }

        /// <summary>
        /// Creates a query clause from the SQL components.
        /// </summary>
        /// <param name="sqlComponents">The SQL components.</param>
        /// <param name="exception">The AdoDotNet exception, if applicable.</param>
        /// <returns>
        /// Created where clause.
        /// </returns>
        public virtual string CreateWhereClause(SqlComponents sqlComponents, out Exception exception)
        {
            exception = null;

            // Null components or an empty query list assert and return null, not an empty string.
            if (sqlComponents == null || sqlComponents.Queries.Count == 0)
            {
                _log.Assert("invalid inputs");
                return (null);
            }

            string whereClause = DatabaseUtility.CreateWhereClause(sqlComponents, this.DatabaseType);

            // Filter variables are substituted only when replacement is requested and prompts are
            // not ignored. A blank clause is returned without substitution.
            if (!String.IsNullOrWhiteSpace(whereClause) && sqlComponents.ReplaceFilterVariables == true
                && sqlComponents.IgnoreQueryPrompts == false)
            {
                // DoReplacements rewrites the clause through the ref argument.
                sqlComponents.FilterVariables.DoReplacements(ref whereClause);
            }

            return whereClause;
        }

        /// <summary>
        /// Creates a list of the column names contained in the source table/file.
        /// </summary>
        /// <param name="dbConnection">The data connection.</param>
        /// <param name="tableName">Name of the table.</param>
        /// <param name="columns">The columns.</param>
        /// <param name="dataTypes">The data types.</param>
        /// <param name="adoDotNetErrorMessage">Out. AdoDotNet error message.</param>
        public virtual void GetColumnNames(DbConnection dbConnection, string tableName, out List<string> columns, out List<string> dataTypes, out string adoDotNetErrorMessage)
        {
            // Need a table name object.
            TableName fullTableName = new TableName("", tableName, FieldStartQuoteChar, FieldEndQuoteChar);
            // The bare name is wrapped with an empty first part and this database's field quotes
            // before delegating.
            GetColumnNames(dbConnection, fullTableName, out columns, out dataTypes, out adoDotNetErrorMessage);
        }

        /// <summary>
        /// Creates a list of the column names contained in the source table/file.
        /// </summary>
        /// <param name="dbConnection">The data connection.</param>
        /// <param name="tableName">Name of the table.</param>
        /// <param name="columns">The columns.</param>
        /// <param name="dataTypes">The data types.</param>
        /// <param name="adoDotNetErrorMessage">Out. AdoDotNet error message.</param>
        public virtual void GetColumnNames(DbConnection dbConnection, TableName tableName, out List<string> columns, out List<string> dataTypes, out string adoDotNetErrorMessage)
        {
            // The outputs are always assigned, so on any failure callers get empty or partial
            // lists rather than null.
            columns = new List<string>();
            dataTypes = new List<string>();
            adoDotNetErrorMessage = string.Empty;

            // An empty connection string asserts and returns with empty lists and an empty
            // message.
            _log.Assert(!string.IsNullOrEmpty(ConnectionString), "empty connection string");
            if (string.IsNullOrEmpty(ConnectionString))
            {
                return;
            }

            try
            {
                using (DbCommand  dbCommand = dbConnection.CreateCommand())
                {
                    // Builds a one-row probe query. Depending on RowLimitStyle the limit goes
                    // before or after the table name, e.g. TopN gives "SELECT Top 1 * FROM [t]"
                    // and LimitN gives "SELECT * FROM [t] Limit 1".
                    dbCommand.CommandText =  "SELECT ";

                    if (RowLimitStyle == LimitStyle.TopN)
                    {
                        dbCommand.CommandText += "Top 1 ";
                    }
                    else if (RowLimitStyle == LimitStyle.FirstN)
                    {
                        dbCommand.CommandText += " FIRST 1 ";
                    }

                    // Build the table name without limits.
                    dbCommand.CommandText = dbCommand.CommandText + "* FROM " + tableName.FullyQualifiedWithQuotesEscaped;

                    // The suffix styles are appended after the table name. A style matched by none
                    // of these branches adds no limit at all.
                    if (RowLimitStyle == LimitStyle.WhereRowNum)
                    {
                        dbCommand.CommandText += " WHERE ROWNUM <= 1";
                    }

                    if (RowLimitStyle == LimitStyle.FetchFirstN)
                    {
                        dbCommand.CommandText += " FETCH FIRST 1 ROWS ONLY";
                    }

                    if (RowLimitStyle == LimitStyle.LimitN)
                    {
                        dbCommand.CommandText += " Limit 1";
                    }

                    try
                    {
                        // SchemaOnly asks for column metadata only, and GetSchemaTable returns one
                        // row per result column.
                        using (DbDataReader  dbDataReader = dbCommand.ExecuteReader(CommandBehavior.SchemaOnly))
                        {
                            DataTable  schemaTable = dbDataReader.GetSchemaTable();

                            // Iterate over the columns
                            foreach (DataRow row in schemaTable.Rows)
                            {
                                // The two lists stay parallel: entry i of dataTypes is the type of
                                // column i. DataType holds a .NET type, so this gives names such
                                // as "System.String".
                                columns.Add(row["ColumnName"].ToString());
                                dataTypes.Add(row["DataType"].ToString());
                            }
                        }            
                    }
                    catch (Exception ex)
                    {
                        // The inner catch covers execution and schema reading, and the outer one
                        // covers command creation. Only the message is kept, and columns read
                        // before a failure stay in the lists.
                        adoDotNetErrorMessage = ex.Message;	
                    }
                }
            }
            catch (Exception ex)
            {	
                adoDotNetErrorMessage = ex.Message;	
            }
        }

        /// <summary>
        /// Gets the view map.
        /// </summary>
        /// <param name="dbConnection">The database connection.</param>
        /// <returns></returns>
        public virtual Dictionary<string, string> GetViewMap(DbConnection dbConnection)
        {
            // No view map at this level. Callers must handle null.
            return null;
        }

        /// <summary>
        /// Returns a flag indicating whether access to the file source can be shared.
        /// </summary>
        /// <returns>
        /// True if the file source can be shared.
        /// </returns>
        public virtual bool IsShareable()
        {
            return (true);
        }

        /// <summary>
        /// Sets the column schema type information.
        /// Note: ApplyResourceSubstitution should be called before calling this method.
        /// This method should be called prior to creating a select or a where clause.
        /// </summary>
        /// <param name="parserComponents">The parser components.</param>
        /// <param name="exception">The AdoDotNet exception, if applicable.</param>
        /// <returns></returns>
        public virtual bool SetQueryDataColumnInfo(SqlParserComponents parserComponents, out Exception exception)
        {
            exception = null;

            // Null components or an empty query list assert and return false, with exception left
            // null.
            if (parserComponents == null)
            {
                _log.Assert("invalid argument");
                return (false);
            }

            if (parserComponents.Queries == null || parserComponents.Queries.Count <= 0)
            {
                _log.Assert("no queries");
                return false;
            }

            // Determine whether we should surround the field with quotes.
            IFieldTypeProvider fieldTypeProvider = parserComponents.DbConnection as IFieldTypeProvider;
            if (fieldTypeProvider == null)
            {
                _log.Assert("no Field Type Provider");
            }

            // Serves only as the schema for the rows stored in ColumnInfo. The rows are never
            // added to the table.
            DataTable  quotesTable = new DataTable();
            quotesTable.Columns.Add(new DataColumn(ProviderDataTypesSingleton.Instance.PrimaryPrefixColumn, typeof(string)));
            quotesTable.Columns.Add(new DataColumn(ProviderDataTypesSingleton.Instance.PrimarySuffixColumn, typeof(string)));

            foreach (QueryData queryData in parserComponents.Queries)
            {
                // Existing column info is kept unless ReplaceNonNullQueryTypes forces a rebuild.
                if (parserComponents.ReplaceNonNullQueryTypes || queryData.ColumnInfo == null)
                {
                    // Was not set previously or we need to override, or its a manual query that did not set the column info directly.
                    DataRow  newRow = quotesTable.NewRow();
                    // String fields get the data start quote as both prefix and suffix, e.g. "'"
                    // on each side. Other fields get null, meaning the value is not quoted.
                    string quote = (fieldTypeProvider.IsStringField(queryData.FieldName.FullyQualifiedWithQuotesEscaped)) ? DataStartQuoteChar : null;
                    newRow[ProviderDataTypesSingleton.Instance.PrimaryPrefixColumn] = quote;
                    newRow[ProviderDataTypesSingleton.Instance.PrimarySuffixColumn] = quote;
                    queryData.ColumnInfo = newRow;
                }
            }

            return true;
        }
        #endregion

        #region Private/Protected Methods

        /// <summary>
        /// Creates the field data.
        /// </summary>
        /// <returns>Initialized field data list.</returns>
        protected List<Seagull.Data.ClientBase.FieldData> CreateFieldData()
        {
            List<Seagull.Data.ClientBase.FieldData> parseFieldList = new List<Seagull.Data.ClientBase.FieldData>();

            // With no saved schema an empty list is returned, never null.
            if (LastKnownSchemaFieldList == null) 
            {
                return (parseFieldList);
            }

            foreach (Seagull.Data.XmlSerialization.FieldData field in LastKnownSchemaFieldList)
            {
                Seagull.Data.ClientBase.FieldData parseField = new Seagull.Data.ClientBase.FieldData();
                // Only name and type are carried over from the saved schema.
                parseField.Name = field.Name;
                parseField.ShortTypeName = field.Type;
                parseFieldList.Add(parseField);
            }

            return (parseFieldList);
        }

        /// <summary>
        /// Translates table type to a type name.
        /// </summary>
        /// <param name="tableType">Type of the table.</param>
        /// <returns>Equivalent type name.</returns>
        protected string TableTypeToTypeName(TableTypes tableType)
        {
            // Maps a single flag to its schema table name. A combined or unknown value asserts and
            // yields "None".
            switch (tableType)
            {
                case TableTypes.Table:
                    return(_tableTypeName);
                case TableTypes.View:
                    return (_viewTypeName);                    
                case TableTypes.SystemTable:
                    return (_systemTableTypeName); 
                case TableTypes.SystemView:
                    return (_systemViewTypeName); 
                case TableTypes.Link:
                    return (_linkTypeName); 
                default:
                    _log.Assert("Unhandled table type.");
                    return (_none);
            }
        }

        /// <summary>
        /// Maps the schema table name to the table type. Case insensitive.
        /// </summary>
        /// <param name="tableTypeName">Name of the type.</param>
        /// <returns>Equivalent table type.</returns>
        protected TableTypes TypeNameToTableType(string tableTypeName)
        {
            // Comparisons ignore case, so "System View" matches "SYSTEM View". Any unmatched name,
            // including null, gives TableTypes.None.
            if (String.Compare( tableTypeName, _tableTypeName, true) == 0)
            {
                // "TABLE"
                return (TableTypes.Table);
            }
   
            if (String.Compare( tableTypeName, _viewTypeName, true) == 0)
            {
                // "VIEW"
                return (TableTypes.View);
            }
  
            if (String.Compare( tableTypeName, _systemTableTypeName, true) == 0)
            {
                // "SYSTEM TABLE"
                return (TableTypes.SystemTable);
            }

            if (String.Compare( tableTypeName, _systemViewTypeName, true) == 0)
            {
                // "SYSTEM View"
                return (TableTypes.SystemView);
            }

            if (String.Compare(tableTypeName, _linkTypeName, true) == 0)
            {
                // "LINK"
                return (TableTypes.Link);
            }

            // Unknown
            return (TableTypes.None);
        }

                /// <summary>
        /// Determines if the table type is selected amongst the current filters.
        /// </summary>
        /// <param name="tableTypeName">Name of the table type.</param>
        /// <param name="tableTypeFilters">The table type filters.</param>
        /// <returns>True if the table type is allowed.</returns>
        protected bool IsTableTypeSelected(string tableTypeName, List<string> tableTypeFilters)
        {
            // A blank table type name is never selected.
            if (string.IsNullOrWhiteSpace(tableTypeName))
            {
                return false;
            }

            // Matching ignores case. tableTypeFilters must not be null.
            foreach (string tableType in tableTypeFilters)
            {
                if (String.Compare(tableType, tableTypeName, true) == 0)
                {
                    return (true);
                }
            }

            return (false);
        }

        /// <summary>
        /// Lists the names of the table types needed.
        /// </summary>
        /// <param name="tableTypesNeeded">The table types needed.</param>
        /// <returns>List of table type names.</returns>
        protected List<string> TableTypesToList(TableTypes tableTypesNeeded)
        {
            List<string> tableTypes = new List<string>();
            // AllTypes and None are skipped. None is zero, so HasFlag would be true for it in
            // every mask, and AllTypes has no single type name.
            foreach (Enum tableType in Enum.GetValues(typeof(TableTypes)))
            {
                switch((TableTypes)tableType)
                {
                    case TableTypes.AllTypes:
                    case TableTypes.None:
                        continue;
                }

                 // True for each single type contained in the requested mask, e.g. Table | View
                 // yields "TABLE" and "VIEW".
                 if (tableTypesNeeded.HasFlag(tableType))
                {
                    // Translate the table type to the type name used in the schema table.
                    tableTypes.Add(TableTypeToTypeName((TableTypes)tableType));
                }                
            }

            return (tableTypes);
        }
        #endregion

        #region Data Members
        /// <summary>
        /// These names are matched against the type names in the schema table. Derived classes can
        /// change the protected ones for their provider.
        /// </summary>
        protected string _tableTypeName = "TABLE";
        protected string _viewTypeName = "VIEW";
        protected string _systemTableTypeName = "SYSTEM TABLE";
        protected string _systemViewTypeName = "SYSTEM View";
        private string _linkTypeName = "LINK";

        private string _none = "None";
        #endregion
    }
}
