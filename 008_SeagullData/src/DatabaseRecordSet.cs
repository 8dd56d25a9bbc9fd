/*
 * Runs a configured query against a data source and exposes the result as a record set that
 * callers walk one record at a time. There are two modes: a forward-only DbDataReader, or a
 * DataSet filled by a DbDataAdapter for random access. FinishConstructing tries the reader path
 * first when forward reading is requested, and falls back to the DataSet path otherwise. Both
 * paths build the SELECT text through CreateSelectStatement, register table and field aliases
 * through CreateAliasMapping, and fill the shared _fieldNames, _columnTypes and _columnIndex
 * through a BuildColumnData overload, which FindField, GetColumnName and GetString then read. In
 * forward mode, blob columns are copied to temp files on each Read or GoToRecord. Most failures
 * are recorded in ErrorCode and ErrorMessage instead of being thrown.
 */
namespace Seagull.Data
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.IO;
    using System.Linq;
    using Seagull.Framework.Extensions;
    using Seagull.Framework.Logging;
    using Seagull.Framework.Utility;
    using Seagull.IO;

    using Seagull.Data.Core;
    using Seagull.Data.Core.DataAccess;
    using Seagull.Data.Databases;
    using Seagull.Data.TextFileClient;
    using Seagull.Data.XmlSerialization;

    /// <summary>
    /// Holds one open result: either reader, command and connection, or DataSet and adapter. It
    /// also holds the column metadata and alias maps used to translate between the names callers
    /// use and the names the source returns.
    /// </summary>
    public class DatabaseRecordSet
    {
        public ConnectionType ConnectionType { get; private set; }
        /// <summary>
        /// Filled only when a credentials failure is detected, so that the caller can ask for
        /// credentials against this connection string.
        /// </summary>
        public string ConnectionStringWithoutCredentials { get; set; }

        /// <summary>
        /// True only for text-file sources whose first record is not a header, or which force
        /// localized names. FindField uses it to allow a match on numeric suffix alone.
        /// </summary>
        public bool AreFieldNamesLocalized { get; private set; }
        public DatabaseErrorCode ErrorCode { get; private set; }
        public string ErrorMessage { get; private set; }

        /// <summary>
        /// A failure that only sets a message, such as a connection that could not be created,
        /// still counts as an error even while ErrorCode remains None.
        /// </summary>
        public bool HasError => !string.IsNullOrEmpty(ErrorMessage) || !(ErrorCode == DatabaseErrorCode.None);

        public string Name { get; private set; }

        public string FieldStartQuoteChar => _fieldStartQuoteChar;

        public string FieldEndQuoteChar => _fieldEndQuoteChar;

        public int NumColumns { get; private set; }
        public int NumRecords { get; private set; }
        /// <summary>
        /// Set only by the BuildColumnData overload that parses the SELECT text. FindField uses it
        /// to supply a table name when a requested field has none.
        /// </summary>
        public bool IsSingleTable { get; private set; }
        public int CurrentRecordNumber
        {
            get { return _currentRecordNumber; }
            // Assigning through this setter drops the cached row and the enumerator, so the next
            // CurrentRecordDataRow lookup goes back to indexing by number. Read's enumerator
            // branch writes the backing fields directly so that the enumerator survives.
            private set { _currentRecordNumber = value; _currentRecordDataRow = null; _dataSetEnumerator = null; }
        }
        public DataRow CurrentRecordDataRow
        {
            get
            {
                // The row is fetched lazily from the first table and cached. An out-of-range index
                // is swallowed and yields null, and -1 (before the first record) skips the lookup,
                // so GetString treats both cases as having no current row.
                if (_currentRecordDataRow == null)
                {
                    try
                    {
                        if (_currentRecordNumber >= 0)
                            _currentRecordDataRow = DataSet.Tables[0].Rows[_currentRecordNumber];
                    }
                    catch
                    {
                        // do nothing
                    }
                }

                return _currentRecordDataRow;
            }
        }
        /// <summary>
        /// Can differ from the requested method: FinishConstructing forces RandomRead whenever the
        /// reader path is not usable.
        /// </summary>
        public RecordSet.DatabaseReadMethod ReadMethod { get; private set; }
        /// <summary>
        /// In random mode GetString applies this format to DateTime cells directly. In forward mode
        /// GetDateTimeString falls back to a chosen format when this is blank.
        /// </summary>
        public string DateTimeFormat { get; set; }
        /// <summary>
        /// Created only on the DataSet path. In forward mode it stays null unless a fallback to
        /// RandomRead happened.
        /// </summary>
        public DataSet DataSet;
        public DbDataAdapter DbDataAdapter => _dbDataAdapter;
        public bool IsShareable { get; private set; }

        private static Log _log = new Log();

        private DataRow _currentRecordDataRow;
        /// <summary>
        /// -1 means positioned before the first record. Read increments this first and steps back
        /// when no row was read.
        /// </summary>
        private int _currentRecordNumber = -1;
        private Database _database;
        /// <summary>
        /// Maps each fully qualified FieldName to its column position. It is filled by the
        /// BuildColumnData overloads, and FindField extends it with view-name keys once a view name
        /// has been resolved.
        /// </summary>
        private Dictionary<FieldName, int> _columnIndex = new Dictionary<FieldName, int>();
        private FieldName[] _fieldNames;
        private DbType[] _columnTypes;
        private string _fieldStartQuoteChar;
        private string _fieldEndQuoteChar;
        private readonly FilterVariables _filterVariables;
        private bool _fetchAllFields;
        private bool _ignoreQueryPrompts;
        private List<FieldName> _usedFields;
        private bool _getSchemaOnly;
        private bool _isCustomSql;
        /// <summary>
        /// Maps a raw field to the list of its field aliases. GetColumnName returns the first
        /// entry.
        /// </summary>
        private Dictionary<FieldName, List<FieldName>> _aliasNames;
        /// <summary>
        /// Reverse of _aliasNames: maps an alias FieldName back to the raw field. GetRealFieldName
        /// uses it first.
        /// </summary>
        private Dictionary<FieldName, FieldName> _realColumnNames;
        /// <summary>
        /// Maps a table alias name to the real table name. GetRealFieldName uses it to rewrite a
        /// field's table.
        /// </summary>
        private Dictionary<string, string> _aliasTableNames;
        /// <summary>
        /// Maps a real table name to its alias. GetColumnName uses it to present columns under the
        /// alias table.
        /// </summary>
        private Dictionary<string, string> _realTableNames;
        private DbConnection _dbConnection;
        private DbDataReader _dbDataReader;
        private DbCommand _dbCommand;
        /// <summary>
        /// Temp file paths for the current record, indexed by column. Only blob columns get an
        /// entry, and GetStringFromDataReader returns the entry as the cell text.
        /// </summary>
        private string[] _blobFilenamesForCurrentRecord;
        /// <summary>
        /// Number of blob columns per record. DeleteBlobFiles multiplies it by a record count to
        /// know how many trailing files to keep.
        /// </summary>
        private int _blobsPerRecord;
        private Dictionary<string, string> _viewMap;
        /// <summary>
        /// Every temp file created by CaptureBlobsToTempFiles across records, in creation order, so
        /// that the oldest files come first.
        /// </summary>
        private List<string> _blobFilenames = new List<string>();
        private DbDataAdapter _dbDataAdapter;
        /// <summary>
        /// Enumerator over the rows of the first table. Read uses it in random mode, and setting
        /// CurrentRecordNumber clears it.
        /// </summary>
        private IEnumerator<DataRow> _dataSetEnumerator;

        #region Constructors

        /// <summary>
        /// Copies the options into fields before anything else, because CreateSelectStatement and
        /// the retry loops read them during construction. It then builds the result and decides
        /// about localized field names.
        /// </summary>
        public DatabaseRecordSet(DatabaseConnectionData databaseConnectionData, RecordSetData recordSetData,
            RecordSetOptions recordSetOptions)
        {
            ConnectionType = databaseConnectionData.Type;
            Name = recordSetData.Name;
            CurrentRecordNumber = -1;
            NumRecords = -1;
            NumColumns = 0;
            _getSchemaOnly = recordSetOptions.GetSchemaOnly;
            _filterVariables = recordSetOptions.FilterVariables;
            _fetchAllFields = recordSetOptions.FetchAllFields;
            _ignoreQueryPrompts = recordSetOptions.IgnoreQueryPrompts;
            // Duplicates are removed so that the used-fields branch of CreateSelectStatement does
            // not add the same column to the generated field list twice.
            _usedFields = recordSetOptions.UsedFields == null ? null : recordSetOptions.UsedFields.Distinct().ToList();
            DateTimeFormat = recordSetOptions.DateTimeFormat;
            // Starts clean. Every construction step below overwrites this only when it fails.
            ErrorCode = DatabaseErrorCode.None;

            if (databaseConnectionData == null || recordSetData == null)
            {
                ErrorCode = DatabaseErrorCode.MissingConfiguration;
                return;
            }

            FinishConstructing(databaseConnectionData, recordSetData, recordSetOptions);

            AreFieldNamesLocalized = CheckForLocalizableFieldNames(databaseConnectionData);
        }

        #endregion Constructors

        #region Helpers

        /// <summary>
        /// Builds the random-access result. The steps are: create the database interface, register
        /// aliases, build the SELECT text, fill a fresh DataSet through the interface's adapter,
        /// then derive column metadata. Any failure sets ErrorCode or ErrorMessage and returns
        /// early, leaving NumRecords at -1.
        /// </summary>
        private void ConstructDataSet(DatabaseConnectionData databaseConnectionData, RecordSetData recordSetData,
            RecordSetOptions recordSetOptions)
        {
            if (databaseConnectionData == null || recordSetData == null)
            {
                ErrorCode = DatabaseErrorCode.MissingConfiguration;
                return;
            }

            DataSet = new DataSet();
            var databaseInterface = DatabaseInterfaceFactory.CreateDatabaseInterface(databaseConnectionData,
                recordSetData);

            if (databaseInterface == null)
            {
                ErrorCode = DatabaseErrorCode.DatabaseTypeNotFound;
                return;
            }

            _fieldStartQuoteChar = databaseInterface.FieldStartQuoteChar;
            _fieldEndQuoteChar = databaseInterface.FieldEndQuoteChar;
            CreateAliasMapping(recordSetData);
            // The DataSet path does not ask the interface. The result is marked shareable here,
            // whereas the reader path asks databaseInterface.IsShareable.
            IsShareable = true;
            var selectStatement = CreateSelectStatement(recordSetData.SelectCommand, databaseInterface,
                out var exception);

            // CreateSelectStatement can set ErrorCode itself, for example InvalidQueryPromptValue
            // when prompt values do not fit numeric or date columns. That case must stop before
            // any query runs.
            if (ErrorCode != DatabaseErrorCode.None)
                return;

            if (exception != null)
            {
                ErrorCode = DatabaseErrorCode.CouldNotCreateDataAdapter;
                ErrorMessage = exception.FlattenMessage();
                return;
            }

            if (databaseInterface.HasError)
            {
                ErrorCode = databaseInterface.ErrorCode;
                ErrorMessage = databaseInterface.ErrorMessage;

                // Only a credentials failure exposes the connection string without credentials, so
                // that the caller can prompt for them.
                if (databaseInterface.ErrorCode == DatabaseErrorCode.MissingOrIncorrectCredentials)
                    ConnectionStringWithoutCredentials = databaseInterface.ConnectionStringWithoutCredentials;

                return;
            }

            _isCustomSql = recordSetData.SelectCommand.Custom;

            // Retrying with WHERE clauses cut off is allowed only for custom SQL fetched for
            // schema only while some prompt value is empty. In that case the rows do not matter,
            // only the columns.
            var tryStrippingQueryPrompts = _isCustomSql && _getSchemaOnly && HasEmptyQueryPromptValues();
            var sqlStatementToUse = selectStatement;
            var startIndex = 0;
            var filled = false;

            // Each pass tries the current statement. On failure it cuts the original statement at
            // the next " WHERE " after the previous cut and tries again. The error is recorded
            // only on the first pass, where startIndex is 0, so the message reflects the full
            // statement. Example: "SELECT a FROM t WHERE b=''" fails, then "SELECT a FROM t" is
            // tried. A later search finds no further WHERE and returns -1, which ends the loop.
            while (true)
            {
                try
                {
                    _dbDataAdapter = databaseInterface.CreateDbDataAdapter(sqlStatementToUse, _getSchemaOnly);

                    if (_dbDataAdapter == null)
                    {
                        if (startIndex == 0)
                        {
                            ErrorCode = DatabaseErrorCode.CouldNotCreateDataAdapter;
                            ErrorMessage = databaseInterface.ErrorMessage;
                        }
                    }
                    else
                    {
                        _dbDataAdapter.Fill(DataSet);
                        // A success on a retry clears the error recorded by the failed first
                        // attempt.
                        ErrorCode = DatabaseErrorCode.None;
                        ErrorMessage = "";
                        filled = true;
                        break;
                    }
                }
                catch (Exception ex)
                {
                    // A login failure ends the loop at once, because cutting WHERE clauses cannot
                    // help with credentials.
                    if (databaseInterface.IsLoginFailure(ex))
                    {
                        ErrorCode = DatabaseErrorCode.MissingOrIncorrectCredentials;
                        ConnectionStringWithoutCredentials = databaseInterface.ConnectionStringWithoutCredentials;
                        break;
                    }

                    if (startIndex == 0)
                    {
                        ErrorCode = DatabaseErrorCode.CouldNotCreateDataAdapter;
                        ErrorMessage = ex.FlattenMessage();
                    }
                }

                if (!tryStrippingQueryPrompts)
                    break;

                sqlStatementToUse = selectStatement;
                startIndex = StripWhereClause(ref sqlStatementToUse, startIndex);
                if (startIndex == -1)
                    break;
            }

            // When no pass filled the DataSet, the error from the first attempt is left in place
            // and no metadata is built.
            if (!filled)
                return;

            try
            {
                if (DataSet.IsNullOrEmpty())
                {
                    ErrorCode = DatabaseErrorCode.CouldNotCreateDataAdapter;
                    return;
                }

                // The row count is taken from the first table only. Later Read and GoToRecord
                // calls also work only against Tables[0].
                NumRecords = DataSet.Tables[0].Rows.Count;

                // Custom SQL cannot be parsed into fields reliably. Its columns are taken from a
                // schema-only forward reader clone, and generated statements are parsed instead.
                if (_isCustomSql)
                {
                    BuildColumnData(databaseConnectionData, recordSetData, recordSetOptions);
                }
                else
                {
                    BuildColumnData(sqlStatementToUse, recordSetData, databaseInterface, out exception);

                    if (exception != null)
                    {
                        ErrorCode = DatabaseErrorCode.CouldNotCreateDataAdapter;
                        ErrorMessage = exception.FlattenMessage();
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Assert($"exception: {ex.FlattenMessage()}");
                ErrorMessage = ex.FlattenMessage();
            }

            // Once the fill has run, encrypted credentials held by the interface are cached, keyed
            // by the connection string without credentials.
            if (!string.IsNullOrWhiteSpace(databaseInterface.EncryptedCredentials))
            {
                DatabaseCredentialCacheSingleton.Instance.SetCredentials(
                    databaseInterface.ConnectionStringWithoutCredentials,
                    databaseInterface.EncryptedCredentials);
            }

            // Positions the row enumerator before the first row so that the first Read lands on
            // row 0.
            InitializeDataSetEnumerator();
        }

        /// <summary>
        /// Builds the forward-only result. It returns false only when the interface cannot do
        /// forward reading, which tells FinishConstructing to fall back to the DataSet path. Every
        /// other outcome, success or a recorded error, returns true, so errors do not trigger the
        /// fallback.
        /// </summary>
        private bool ConstructDbDataReader(DatabaseConnectionData databaseConnectionData, RecordSetData recordSetData)
        {
            if (databaseConnectionData == null || recordSetData == null)
            {
                ErrorCode = DatabaseErrorCode.MissingConfiguration;
                return true;
            }

            var databaseInterface = DatabaseInterfaceFactory.CreateDatabaseInterface(databaseConnectionData,
                recordSetData);

            if (databaseInterface == null)
            {
                ErrorCode = DatabaseErrorCode.DatabaseTypeNotFound;
                return true;
            }

            if (databaseInterface.ErrorCode == DatabaseErrorCode.MissingOrIncorrectCredentials)
            {
                ConnectionStringWithoutCredentials = databaseInterface.ConnectionStringWithoutCredentials;
                ErrorCode = databaseInterface.ErrorCode;
                return true;
            }

            if (!databaseInterface.SupportsForwardReadOnlyRecordSet)
                return false;

            _fieldStartQuoteChar = databaseInterface.FieldStartQuoteChar;
            _fieldEndQuoteChar = databaseInterface.FieldEndQuoteChar;
            CreateAliasMapping(recordSetData);
            // Unlike the DataSet path, shareability here is decided by the interface.
            IsShareable = databaseInterface.IsShareable();

            try
            {
                _dbConnection = databaseInterface.CreateDbConnection();
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.FlattenMessage();
                return true;
            }

            _dbCommand = _dbConnection.CreateCommand();

            var selectStatement = CreateSelectStatement(recordSetData.SelectCommand, databaseInterface,
                out var exception);

            if (ErrorCode != DatabaseErrorCode.None)
                return true;

            if (exception != null)
            {
                ErrorMessage = exception.FlattenMessage();
                return true;
            }

            if (databaseInterface.HasError)
            {
                ErrorCode = databaseInterface.ErrorCode;
                ErrorMessage = databaseInterface.ErrorMessage;

                if (databaseInterface.ErrorCode == DatabaseErrorCode.MissingOrIncorrectCredentials)
                    ConnectionStringWithoutCredentials = databaseInterface.ConnectionStringWithoutCredentials;

                return true;
            }

            _dbCommand.CommandText = selectStatement;

            // The connection is opened only after the statement has been built successfully.
            // Opening it earlier would leave an open connection on every early return above.
            if (!databaseInterface.OpenDbConnection(_dbConnection))
            {
                if (databaseInterface.ErrorCode == DatabaseErrorCode.MissingOrIncorrectCredentials)
                {
                    ErrorCode = databaseInterface.ErrorCode;
                    ConnectionStringWithoutCredentials = databaseInterface.ConnectionStringWithoutCredentials;
                }
                else
                {
                    ErrorMessage = string.Format(Properties.Resources.ConnectionCouldNotBeMade, Name);
                }

                return true;
            }

            // Custom SQL is treated as such here only for SQL interfaces. Other sources take the
            // parsed-statement route below even when their command is marked custom.
            _isCustomSql = recordSetData.SelectCommand.Custom && databaseInterface is SqlDatabaseInterface;

            if (_isCustomSql)
            {
                // The view map lets FindField translate a view name in a requested field to the
                // base table name that the reader's schema reports.
                _viewMap = databaseInterface.GetViewMap(_dbConnection);
            }

            // CloseConnection ties the connection's lifetime to the reader. KeyInfo is added for
            // custom SQL so that the schema table carries the BaseTableName and BaseColumnName
            // read by BuildColumnData(DataTable). SchemaOnly is added for generated statements
            // when only columns are wanted.
            var commandBehavior = CommandBehavior.CloseConnection;

            if (_getSchemaOnly && !_isCustomSql)
                commandBehavior |= CommandBehavior.SchemaOnly;

            if (_isCustomSql)
                commandBehavior |= CommandBehavior.KeyInfo;

            var tryStrippingQueryPrompts = _isCustomSql && _getSchemaOnly && HasEmptyQueryPromptValues();

            // For MySQL and SQL Server, the first WHERE clause is cut before the first attempt
            // rather than after a failure. Other types go through the retry loop below instead.
            if (ConnectionType == ConnectionType.MySQL || ConnectionType == ConnectionType.SqlServer)
            {
                if (tryStrippingQueryPrompts)
                {
                    var selectStatementForPromptStripping = selectStatement;
                    StripWhereClause(ref selectStatementForPromptStripping, 0);
                    _dbCommand.CommandText = selectStatementForPromptStripping;
                }
            }

            // The variable level is the search start for the next WHERE cut. The error from the
            // first failed attempt is kept, and running out of WHERE clauses (-1) returns with
            // that error. The connection is reopened if it is found closed before a retry.
            var level = 0;

            while (true)
            {
                try
                {
                    _dbDataReader = _dbCommand.ExecuteReader(commandBehavior);
                    ErrorCode = DatabaseErrorCode.None;
                    ErrorMessage = "";
                    break;
                }
                catch (Exception ex)
                {
                    if (level == 0)
                    {
                        ErrorCode = DatabaseErrorCode.CouldNotCreateDataReader;
                        ErrorMessage = ex.FlattenMessage();
                    }

                    if (tryStrippingQueryPrompts)
                    {
                        var selectStatementForPromptStripping = selectStatement;
                        level = StripWhereClause(ref selectStatementForPromptStripping, level);
                        if (level == -1)
                            return true;
                        if (_dbConnection.State == ConnectionState.Closed)
                            _dbConnection.Open();
                        _dbCommand.CommandText = selectStatementForPromptStripping;
                    }
                    else
                    {
                        return true;
                    }
                }
            }

            try
            {
                // The schema table has one row per result column, so its row count gives
                // NumColumns.
                var schemaTable = _dbDataReader.GetSchemaTable();
                NumColumns = schemaTable.Rows.Count;

                if (_isCustomSql)
                {
                    BuildColumnData(schemaTable);
                }
                else
                {
                    BuildColumnData(selectStatement, recordSetData, databaseInterface, out exception);

                    if (exception != null)
                    {
                        ErrorCode = DatabaseErrorCode.CouldNotCreateDataReader;
                        ErrorMessage = exception.FlattenMessage();
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Assert($"exception: {ex.FlattenMessage()}");
                ErrorMessage = ex.FlattenMessage();
            }

            return true;
        }

        /// <summary>
        /// Example: ForwardReadOnly is requested but the interface lacks forward support, so
        /// ConstructDbDataReader returns false. ReadMethod then becomes RandomRead and the DataSet
        /// path runs. A forward attempt that failed with an error stays forward and is not retried.
        /// </summary>
        private void FinishConstructing(DatabaseConnectionData databaseConnectionData, RecordSetData recordSetData,
            RecordSetOptions recordSetOptions)
        {
            ReadMethod = recordSetOptions.ReadMethod;
            var needToEvaluateDataSet = true;

            if (ReadMethod == RecordSet.DatabaseReadMethod.ForwardReadOnly)
                needToEvaluateDataSet = !ConstructDbDataReader(databaseConnectionData, recordSetData);

            if (needToEvaluateDataSet)
            {
                ReadMethod = RecordSet.DatabaseReadMethod.RandomRead;
                ConstructDataSet(databaseConnectionData, recordSetData, recordSetOptions);
            }
        }

        /// <summary>
        /// Closes the reader before the connection and then disposes the command, swallowing
        /// errors. The DataSet and the adapter are left as they are, so DataSet-based reads keep
        /// working after Close.
        /// </summary>
        public void Close()
        {
            try
            {
                if (_dbDataReader != null)
                    _dbDataReader.Close();

                if (_dbConnection != null)
                    _dbConnection.Close();

                if (_dbCommand != null)
                    _dbCommand.Dispose();
            }
            catch
            {
                // ignore any errors
            }
        }

        /// <summary>
        /// Lets the module share the DatabaseRecordSet instance with the record mapping tool. The record mapping tool will
        /// assume custody of the blob files and delete them once finished.
        /// </summary>
        /// <param name="excludeCount">excludes the last n blobsPerRecord blob files from being deleted</param>
        public void DeleteBlobFiles(int excludeCount)
        {
            // The number of files to delete is every file except the last excludeCount records'
            // worth. Example: 3 blobs per record, 12 files and excludeCount 1 give 9. The nine
            // oldest files are deleted, the count-- test stops the loop after them, and the loop
            // below drops those nine names from the front of the list.
            int totalBlobs = _blobFilenames.Count - _blobsPerRecord * excludeCount;

            int count = totalBlobs;

            foreach (string filename in _blobFilenames)
            {
                if (count-- == 0)
                    break;

                try
                {
                    File.Delete(filename);
                }
                catch (Exception ex)
                {
                    _log.Assert($"exception: {ex.FlattenMessage()}");
                }
            }

            if (excludeCount == 0)
            {
                _blobFilenames.Clear();
                return;
            }

            for (int i = 0; i < totalBlobs; ++i)
            {
                _blobFilenames.RemoveAt(0);
            }
        }

        /// <summary>
        /// Resolves a requested field to a column position. The order of attempts is: qualify it
        /// with this record set's name, map aliases to real names, look it up directly, match on
        /// numeric suffix for localized names, assume the table of a single-table query, and
        /// finally translate a view name to its table. It returns false with fieldNumber 0 when
        /// every attempt misses.
        /// </summary>
        public bool FindField(FieldName fieldName, out int fieldNumber)
        {
            fieldNumber = 0;

            // Without any columns, neither the lookups nor _columnIndex.First() below are
            // possible.
            if (_columnIndex.Count(_ => true) == 0)
            {
                _log.Assert("No columns.");
                return false;
            }

            if (string.IsNullOrEmpty(fieldName.ColumnName))
            {
                _log.Warning("FieldName has no column.");
                return false;
            }

            FieldName fullFieldName;

            // A field without a record set name is assumed to belong to this record set.
            if (string.IsNullOrWhiteSpace(fieldName.RecordSetName))
            {
                fullFieldName = new FieldName(Name, fieldName.TableName, fieldName.ColumnName, fieldName.FieldStartQuoteChar,
                    fieldName.FieldEndQuoteChar);
            }
            else
            {
                fullFieldName = fieldName;
            }

            // Alias names are translated to the real column before the lookup, because
            // _columnIndex is keyed by real names.
            if (!GetRealFieldName(fullFieldName, out var columnLookupKey))
                columnLookupKey = fullFieldName;

            if (_columnIndex.TryGetValue(columnLookupKey, out fieldNumber))
                return true;

            // this logic handles the case where a field with a higher numeric suffix is a substitute for one with a lower or no numeric suffix
            // (e.g. if field named "FirstName03" is not available, allow "FirstName02" to stand in for it)

            var sampleColumn = _columnIndex.First();

            // The suffix match applies only to localized names in the same record set as the
            // columns, and only to positive suffixes. It takes the first indexed column with an
            // equal suffix, so a request for suffix 3 takes whichever column with suffix 3 comes
            // first in dictionary order.
            if (AreFieldNamesLocalized && columnLookupKey.RecordSetName == sampleColumn.Key.RecordSetName)
            {
                if (columnLookupKey.ColumnNumericSuffix > 0)
                {
                    var match =
                        _columnIndex.FirstOrDefault(
                            pair => pair.Key.ColumnNumericSuffix == columnLookupKey.ColumnNumericSuffix);

                    // A default KeyValuePair means FirstOrDefault found nothing.
                    if (!match.Equals(default(KeyValuePair<FieldName, int>)))
                    {
                        fieldNumber = match.Value;
                        return true;
                    }
                }
            }

            // some field names don't have tables specified with them (never by design -- apparently occurrences of this are an error)
            // therefore, assume sampleColumn's table (this is so that TextFileDbConnector can always make the fields unique)

            if (string.IsNullOrEmpty(columnLookupKey.TableName) && IsSingleTable)
            {
                // Borrows the schema and table of the sample column, then applies alias
                // translation again, because the rebuilt name may now match an alias key.
                fullFieldName = new FieldName(Name, sampleColumn.Key.SchemaName, sampleColumn.Key.TableName,
                    columnLookupKey.ColumnName, columnLookupKey.FieldStartQuoteChar,
                    columnLookupKey.FieldEndQuoteChar);

                if (!GetRealFieldName(fullFieldName, out columnLookupKey))
                    columnLookupKey = fullFieldName;

                if (_columnIndex.TryGetValue(columnLookupKey, out fieldNumber))
                    return true;
            }

            // we were given a view name and need to translate it to the table name

            if (_isCustomSql && _viewMap != null && columnLookupKey.TableName != null)
            {
                // The new key is built with this record set's quote characters. On a hit, the
                // view-name key is added to _columnIndex so that a repeat request matches
                // directly.
                if (_viewMap.TryGetValue(columnLookupKey.TableName, out var realTableName))
                {
                    var realColumnLookupKey = new FieldName(columnLookupKey.RecordSetName,
                        columnLookupKey.SchemaName, realTableName, columnLookupKey.ColumnName,
                        _fieldStartQuoteChar, _fieldEndQuoteChar);

                    if (_columnIndex.TryGetValue(realColumnLookupKey, out fieldNumber))
                    {
                        // add this view name version to our dict since we'll likely be asked for it again
                        _columnIndex.Add(columnLookupKey, fieldNumber);
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Presents a column under the name callers are expected to use. The first field alias
        /// wins. Otherwise the real table name is swapped for its table alias, for example
        /// Customers.Name becomes Cust.Name when Cust aliases Customers. Otherwise the raw name is
        /// returned. A failing lookup, such as a null table name used as a dictionary key, is
        /// logged and gives null.
        /// </summary>
        public FieldName GetColumnName(int column)
        {
            if (column < 0 || column >= NumColumns)
            {
                _log.Assert("invalid inputs");
                return null;
            }

            if (_fieldNames == null)
            {
                _log.Assert("missing field names");
                return null;
            }

            try
            {
                if (_aliasNames != null && _aliasNames.Count >= 1 && _aliasNames.TryGetValue(_fieldNames[column], out var aliases)
                    && aliases.Count != 0)
                    return aliases[0];

                if (_realTableNames != null &&
                    _realTableNames.TryGetValue(_fieldNames[column].TableName, out var tableName))
                {
                    return new FieldName(_fieldNames[column].RecordSetName, _fieldNames[column].SchemaName, tableName,
                        _fieldNames[column].ColumnName, _fieldStartQuoteChar, _fieldEndQuoteChar);
                }

                return _fieldNames[column];
            }
            catch (Exception ex)
            {
                _log.Assert($"{ex.FlattenMessage()}");
                return null;
            }
        }

        /// <summary>
        /// Returns the name as built from the schema, with no alias substitution. Callers can use
        /// it to key back into _columnIndex.
        /// </summary>
        public FieldName GetRawColumnName(int column)
        {
            if (column < 0 || column >= NumColumns)
            {
                _log.Assert("invalid inputs");
                return null;
            }

            if (_fieldNames == null)
            {
                _log.Assert("missing field names");
                return null;
            }

            return this._fieldNames[column];
        }

        /// <summary>
        /// An out-of-range column or missing type metadata is reported as String, so callers can
        /// still read the value as text.
        /// </summary>
        public DbType GetColumnType(int column)
        {
            if (column < 0 || column >= NumColumns)
            {
                _log.Assert("invalid inputs");
                return DbType.String;
            }

            try
            {
                return _columnTypes[column];
            }
            catch (Exception ex)
            {
                _log.Assert($"{ex.FlattenMessage()}");
                return DbType.String;
            }
        }

        /// <summary>
        /// Collects each distinct schema and table pair seen in the column index and tries the
        /// column under each one. A name is returned only when exactly one table has the column. A
        /// match in two tables, or in none, gives null.
        /// </summary>
        public FieldName GetFullyQualifiedFieldName(FieldName fieldName)
        {
            // get all tables that fieldName could possibly be in

            var tables = new List<Tuple<string, string>>();

            foreach (var columnIndexPair in _columnIndex)
            {
                var table = new Tuple<string, string>(columnIndexPair.Key.SchemaName, columnIndexPair.Key.TableName);
                if (tables.Contains(table) == false)
                    tables.Add(table);
            }

            // find the ones that actually have fieldName

            var found = false;
            FieldName foundFieldName = null;

            foreach (var table in tables)
            {
                var tryFieldName = new FieldName(Name, table.Item1, table.Item2, fieldName.ColumnName, fieldName.FieldStartQuoteChar, fieldName.FieldEndQuoteChar);

                if (GetRealFieldName(tryFieldName, out var fullFieldName) == false)
                    fullFieldName = tryFieldName;

                if (_columnIndex.TryGetValue(fullFieldName, out var fieldNumber))
                {
                    if (found)
                    {
                        // it's in more than one table -- we can't help
                        found = false;
                        foundFieldName = null;
                        break;
                    }

                    found = true;
                    foundFieldName = fullFieldName;
                }
            }

            if (found)
                return foundFieldName;

            return null;
        }

        /// <summary>
        /// Gets the cell value(inside row) at the specific column  as a string
        /// </summary>
        /// <param name="column"></param>
        /// <param name="data"></param>
        public void GetString(int column, out string data)
        {
            try
            {
                // The column's recorded type is tried first. GetStringFromDataReader returns false
                // only on an InvalidCastException, and the type is then re-derived from the
                // provider's type name, which knows only int and nvarchar, before a second
                // attempt.
                if (ReadMethod == RecordSet.DatabaseReadMethod.ForwardReadOnly)
                {
                    if (!GetStringFromDataReader(column, _columnTypes[column], out data))
                    {
                        var type = _dbDataReader.GetFieldType(column);
                        var name = _dbDataReader.GetDataTypeName(column);
                        var dbType = GetDbTypeFromTypeNameString(name);
                        GetStringFromDataReader(column, dbType, out data);
                    }
                }
                else if (ReadMethod == RecordSet.DatabaseReadMethod.RandomRead)
                {
                    // A missing current row, such as before the first Read or past the end, counts
                    // as a reader error and yields an empty string.
                    var dr = CurrentRecordDataRow;
                    if (dr == null)
                    {
                        _log.Assert("null CurrentRecordDataRow");
                        ErrorCode = DatabaseErrorCode.CouldNotCreateDataReader;
                        data = "";
                        return;
                    }

                    object value = dr[column];
                    if (value is DateTime)
                    {
                        data = ((DateTime)value).ToString(DateTimeFormat);
                    }
                    else
                    {
                        // A DBNull cell reaches ToString, which gives an empty string, so nulls
                        // read as empty text in random mode.
                        data = value != null ? value.ToString() : "";
                    }
                }
                else
                {
                    _log.Assert("unknown ReadMethod");
                    ErrorCode = DatabaseErrorCode.CouldNotCreateDataReader;
                    data = "";
                }
            }
            catch (Exception ex)
            {
                _log.Assert($"{ex.FlattenMessage()}");
                ErrorMessage = ex.FlattenMessage();
                data = "";
            }
        }

        /// <summary>
        /// In forward mode this drains the reader while counting, which also fixes NumRecords.
        /// Example: from -1 with 5 rows left, it ends on 4 and NumRecords is 5. Blobs are not
        /// captured for the last record. In random mode it jumps to the last index, which is -1 for
        /// an empty table.
        /// </summary>
        public bool GoToLastRecord()
        {
            if (ReadMethod == RecordSet.DatabaseReadMethod.ForwardReadOnly)
            {
                _log.Assert(_dbDataReader != null, "invalid inputs");

                if (_dbDataReader == null)
                    return false;

                try
                {
                    while (_dbDataReader.Read())
                        ++CurrentRecordNumber;

                    NumRecords = CurrentRecordNumber + 1;

                    return true;
                }
                catch (Exception ex)
                {
                    _log.Assert($"{ex.FlattenMessage()}");
                    return false;
                }

            }

            if (DataSet == null || DataSet.Tables.Count < 1)
            {
                _log.Assert("no tables");
                return false;
            }

            CurrentRecordNumber = DataSet.Tables[0].Rows.Count - 1;
            return true;
        }

        /// <summary>
        /// The forward reader cannot go back, so an earlier record number fails and the current one
        /// succeeds without reading. Skipped records are read past, and blobs are captured only for
        /// the record that is reached. In random mode it only checks the bounds: with 3 rows,
        /// record 3 fails because 3 is less than 3 + 1.
        /// </summary>
        public bool GoToRecord(int recordNumber)
        {
            if (ReadMethod == RecordSet.DatabaseReadMethod.ForwardReadOnly)
            {
                if (_dbDataReader == null)
                {
                    _log.Assert("_dbDataReader is null");
                    return false;
                }

                if (CurrentRecordNumber == recordNumber)
                    return true;

                if (recordNumber < CurrentRecordNumber)
                    return false;

                while (CurrentRecordNumber < recordNumber)
                {
                    if (!_dbDataReader.Read())
                        return false;

                    ++CurrentRecordNumber;
                }

                CaptureBlobsToTempFiles();
                return true;
            }

            if (DataSet == null || DataSet.Tables.Count < 1)
            {
                _log.Assert("no tables");
                return false;
            }

            if (DataSet.Tables[0].Rows.Count < recordNumber + 1)
                return false;

            CurrentRecordNumber = recordNumber;
            return true;
        }

        public bool IsFieldBlob(int column)
        {
            // -1 is what callers get for a field that was not found, so it is answered quietly
            // without an assertion.
            if (column == -1)
                return false;

            if (column < 0 || column >= NumColumns)
            {
                _log.Assert("column out of range");
                return false;
            }

            // Binary columns map to DbType.Object in both ColumnTypeNameToDbType overloads, so
            // Object is treated as the blob marker.
            return _columnTypes[column] == DbType.Object;
        }

        /// <summary>
        /// Advances one record. If nothing is read, the counter is stepped back, leaving
        /// CurrentRecordNumber on the last real record: with 2 rows it goes -1, then 0, then 1, and
        /// the third call fails and returns to 1. In forward mode, a blob capture failure also
        /// counts as a failed read.
        /// </summary>
        public bool Read()
        {
            bool read;

            if (ReadMethod == RecordSet.DatabaseReadMethod.ForwardReadOnly)
            {
                ++CurrentRecordNumber;

                try
                {
                    read = _dbDataReader.Read();
                }
                catch (Exception ex)
                {
                    _log.Assert($"{ex.FlattenMessage()}");
                    ErrorMessage = ex.FlattenMessage();
                    return false;
                }

                if (read)
                    read = CaptureBlobsToTempFiles();
            }
            else
            {
                if (DataSet == null || DataSet.Tables.Count < 1)
                    return false;

                // With an enumerator, the row comes from the enumerator and the backing fields are
                // set directly, because going through the CurrentRecordNumber setter would discard
                // the enumerator. Without one, the setter path clears the cache and the row is
                // looked up by index.
                if (_dataSetEnumerator != null)
                {
                    _dataSetEnumerator.MoveNext();
                    _currentRecordDataRow = _dataSetEnumerator.Current;
                    _currentRecordNumber++;
                }
                else
                {
                    ++CurrentRecordNumber;
                }

                // The read succeeds while the new index is still inside the first table's row
                // count.
                read = (DataSet.Tables[0].Rows.Count > CurrentRecordNumber);
            }

            if (!read)
                --CurrentRecordNumber;

            return read;
        }

        /// <summary>
        /// Forgets the temp file names without deleting the files, so DeleteBlobFiles on this
        /// instance will not touch them afterwards.
        /// </summary>
        public void ReleaseBlobFiles()
        {
            _blobFilenames.Clear();
        }

        /// <summary>
        /// Random mode rewinds by index and resets the enumerator. A forward reader cannot rewind:
        /// if nothing has been read yet this is a no-op, and otherwise it only logs an assertion
        /// and leaves the position unchanged.
        /// </summary>
        public void ResetToBeginning()
        {
            if (ReadMethod == RecordSet.DatabaseReadMethod.RandomRead)
            {
                CurrentRecordNumber = -1;
                InitializeDataSetEnumerator();
                return;
            }

            if (CurrentRecordNumber == -1)
                return;

            _log.Assert("unimplemented code");
        }

        /// <summary>
        /// Parses text into a FieldName with this record set's quote characters. The result is null
        /// when the text names another record set, has no column, or no metadata is built yet.
        /// Without a table name, the first column with the same column name wins. With a table
        /// name, an exact FieldName match is required. The parsed object has its RecordSetName
        /// filled in place.
        /// </summary>
        public FieldName ResolveFieldName(string fieldNameString)
        {
            if (string.IsNullOrWhiteSpace(fieldNameString))
                return null;

            if (!DatabaseParser.ParseFieldName(fieldNameString, _fieldStartQuoteChar, _fieldEndQuoteChar, out var fieldName) ||
                fieldName == null)
            {
                return null;
            }

            if (string.IsNullOrEmpty(fieldName.RecordSetName))
            {
                fieldName.RecordSetName = Name;
            }
            else if (fieldName.RecordSetName != Name)
            {
                return null;
            }

            if (string.IsNullOrEmpty(fieldName.ColumnName))
                return null;

            if (_fieldNames == null)
                return null;

            if (string.IsNullOrEmpty(fieldName.TableName))
            {
                return _fieldNames.FirstOrDefault(curFieldName => (curFieldName.ColumnName == fieldName.ColumnName));
            }

            return _fieldNames.FirstOrDefault(curFieldName => curFieldName.Equals(fieldName));
        }

        /// <summary>
        /// Runs the existing adapter again into the same DataSet. NumRecords and the column
        /// metadata are not recalculated here.
        /// </summary>
        public void Fill()
        {
            if (_dbDataAdapter == null)
            {
                ErrorCode = DatabaseErrorCode.DataAdapterNotCreated;
                return;
            }

            try
            {
                _dbDataAdapter.Fill(DataSet);
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.FlattenMessage();
            }
        }

        #endregion Helpers

        #region Private Helpers

        /// <summary>
        /// Maps a column's CLR type, matched by its short Type.Name, to a DbType. Byte arrays
        /// become Object, so they are handled as blobs, and DateTimeOffset becomes DateTime here,
        /// unlike the string overload. Unknown types are logged and treated as String.
        /// </summary>
        private static DbType ColumnTypeNameToDbType(Type type)
        {
            if (type.Name == "String")            return DbType.String;
            if (type.Name == "Int32")             return DbType.Int32;
            if (type.Name == "Double")            return DbType.Double;
            if (type.Name == "Decimal")           return DbType.Decimal;
            if (type.Name == "Int64")             return DbType.Int64;
            if (type.Name == "Int16")             return DbType.Int16;
            if (type.Name == "Boolean")           return DbType.Boolean;
            if (type.Name == "UInt16")            return DbType.UInt16;
            if (type.Name == "UInt32")            return DbType.UInt32;
            if (type.Name == "UInt64")            return DbType.UInt64;
            if (type.Name == "Single")            return DbType.Single;
            if (type.Name == "SByte")             return DbType.SByte;
            if (type.Name == "Guid")              return DbType.Guid;
            if (type.Name == "Byte")              return DbType.Byte;
            if (type.Name == "DateTime")          return DbType.DateTime;
            if (type.Name == "DateTimeOffset")    return DbType.DateTime;
            if (type.Name == "Object")            return DbType.Object;
            if (type.Name == "Byte[]")            return DbType.Object;
            if (type.Name == "IntString")         return DbType.Int32;
            if (type.Name == "FloatString")       return DbType.Single;
            if (type.Name == "SqlHierarchyId")    return DbType.String;
            if (type.Name == "TimeSpan")          return DbType.Time;

            _log.Assert("type unrecognized");
            return DbType.String;
        }

        /// <summary>
        /// Maps a type name to a DbType. Accepted forms are the full CLR names found in a schema
        /// table's DataType column and the short provider type names listed below, such as int4 or
        /// bytea. Several timestamp names map to Time, which sends them through
        /// Database.GetTimeSpanAsString when read. A null or unknown name is logged and treated as
        /// String.
        /// </summary>
        private static DbType ColumnTypeNameToDbType(string name)
        {
            if (name == "System.String")        return DbType.String;
            if (name == "System.Int32")         return DbType.Int32;
            if (name == "System.Double")        return DbType.Double;
            if (name == "System.Decimal")       return DbType.Decimal;
            if (name == "System.Int64")         return DbType.Int64;
            if (name == "System.Int16")         return DbType.Int16;
            if (name == "System.Boolean")       return DbType.Boolean;
            if (name == "System.UInt16")        return DbType.UInt16;
            if (name == "System.UInt32")        return DbType.UInt32;
            if (name == "System.UInt64")        return DbType.UInt64;
            if (name == "System.Single")        return DbType.Single;
            if (name == "System.SByte")         return DbType.SByte;
            if (name == "System.Guid")          return DbType.Guid;
            if (name == "System.Byte")          return DbType.Byte;
            if (name == "System.DateTime")      return DbType.DateTime;
            if (name == "System.TimeSpan")      return DbType.Time;
            if (name == "System.DateTimeOffset")   return DbType.DateTimeOffset;

            if (name == "System.Object")        return DbType.Object;
            if (name == "System.Byte[]")        return DbType.Object;
            if (name == "Seagull.Data.ClientBase.IntString")    return DbType.Int32;
            if (name == "Seagull.Data.ClientBase.FloatString")  return DbType.Single;
            if (name == "Microsoft.SqlServer.Types.SqlHierarchyId")  return DbType.Object;

            if (name == "varchar")              return DbType.String;
            if (name == "char")                 return DbType.String;
            if (name == "text")                 return DbType.String;

            if (name == "int2")                 return DbType.Int16;
            if (name == "int4")                 return DbType.Int32;
            if (name == "int8")                 return DbType.Int64;
            if (name == "float4")               return DbType.Double;
            if (name == "float8")               return DbType.Double;

            if (name == "bytea")                return DbType.Object;
            if (name == "timestamp")            return DbType.Time;
            if (name == "timestamptz")          return DbType.Time;
            if (name == "date")                 return DbType.DateTime;
            if (name == "time")                 return DbType.Time;
            if (name == "timetz")               return DbType.Time;
            if (name == "bool")                 return DbType.Boolean;
            if (name == "oid")                  return DbType.Object;

            _log.Assert("type unrecognized");
            return DbType.String;
        }

        /// <summary>
        /// Compares the ASCII type name against the buffer starting at a fixed offset of 20. A
        /// buffer too short to hold the name at that offset is a non-match, so a 21-byte name needs
        /// a buffer of at least 41 bytes.
        /// </summary>
        private static bool IsBlobType(byte[] buffer, byte[] type)
        {
            if (buffer == null || type == null)
            {
                _log.Assert("invalid inputs");
                return false;
            }

            const int kTypeOffset = 20;

            if (type.Length > buffer.Length - kTypeOffset)
                return false;

            for (int i = 0; i < type.Length; ++i)
            {
                if (type[i] != buffer[i + kTypeOffset])
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Used only as the fallback after a typed read failed a cast. Only int and nvarchar are
        /// recognised, and anything else is retried as String.
        /// </summary>
        private DbType GetDbTypeFromTypeNameString(string name)
        {
            switch (name)
            {
                case "int":
                    return DbType.Int32;

                case "nvarchar":
                    return DbType.String;

                default:
                    _log.Assert("unexpected type name");
                    return DbType.String;
            }
        }

        /// <summary>
        /// Formats one reader cell as text for the given type. An out-of-range column, DBNull and
        /// most exceptions leave an empty string and still return true. Only an
        /// InvalidCastException returns false, which GetString uses as the signal to retry with
        /// another type. Time, DateTimeOffset and Single are formatted by a Database object for
        /// this connection type.
        /// </summary>
        private bool GetStringFromDataReader(int column, DbType dbType, out string data)
        {
            data = string.Empty;

            try
            {
                if (column >= _dbDataReader.FieldCount)
                {
                    _log.Assert("The column requested is greater than the number of columns available");
                    return true;
                }

                if (_dbDataReader.IsDBNull(column))
                    return true;

                switch (dbType)
                {
                    case DbType.Byte:
                        data = _dbDataReader.GetByte(column).ToString();
                        break;

                    case DbType.Boolean:
                        data = _dbDataReader.GetBoolean(column).ToString();
                        break;

                    case DbType.Time:
                        // The Database object is created on first need and reused for every later
                        // cell.
                        if (_database == null)
                        {
                            _database = DatabaseFactory.CreateDatabase(ConnectionType);
                        }

                        if (_database != null)
                            data = _database.GetTimeSpanAsString(_dbDataReader, column);
                        else
                            _log.Assert("unexpected type");

                        break;

                    case DbType.DateTimeOffset:
                        if (_database == null)
                        {
                            _database = DatabaseFactory.CreateDatabase(ConnectionType);
                        }

                        if (_database != null)
                            data = _database.GetDateTimeOffsetAsString(_dbDataReader, column);
                        else
                            _log.Assert("unexpected type");
                        break;

                    case DbType.DateTime:
                        data = GetDateTimeString(_dbDataReader.GetDateTime(column));
                        break;

                    case DbType.Decimal:
                        data = _dbDataReader.GetDecimal(column).ToString();
                        break;

                    case DbType.Double:
                        data = _dbDataReader.GetDouble(column).ToString();
                        break;

                    case DbType.Guid:
                        data = _dbDataReader.GetGuid(column).ToString();
                        break;

                    case DbType.Int16:
                        data = _dbDataReader.GetInt16(column).ToString();
                        break;

                    case DbType.Int32:
                        data = _dbDataReader.GetInt32(column).ToString();
                        break;

                    case DbType.Int64:
                        data = _dbDataReader.GetInt64(column).ToString();
                        break;

                    case DbType.String:
                        data = _dbDataReader.GetString(column);
                        break;

                    case DbType.Object:
                        // Blob cells are not read here. The text is the temp file path stored by
                        // CaptureBlobsToTempFiles for this record, or empty when copying failed.
                        data = _blobFilenamesForCurrentRecord[column];
                        break;
                    case DbType.Single:
                        if (_database == null)
                        {
                            _database = DatabaseFactory.CreateDatabase(ConnectionType);
                        }
                        if (_database != null)
                            data = _database.GetSingleAsString(_dbDataReader, column);
                        else
                        {
                            _log.Assert("unexpected type");
                            data = _dbDataReader.GetFloat(column).ToString();
                        }
                        break;

                    default:
                        _log.Assert("unexpected type");
                        break;
                }
            }
            catch (InvalidCastException ex)
            {
                _log.Assert($"{ex.FlattenMessage()}");
                return false;
            }
            catch (Exception ex)
            {
                _log.Error($"{ex.FlattenMessage()}");
            }

            return true;
        }

        /// <summary>
        /// DataRowCollection exposes a non-generic enumerator. If the cast yields null,
        /// _dataSetEnumerator stays null and Read advances by index instead. The method requires
        /// DataSet.Tables[0] to exist.
        /// </summary>
        private void InitializeDataSetEnumerator()
        {
            if (_dataSetEnumerator == null)
                _dataSetEnumerator = DataSet.Tables[0].Rows.GetEnumerator() as IEnumerator<DataRow>;

            _dataSetEnumerator?.Reset();
        }

        /// <summary>
        /// Only text-file sources can have localized field names: those without a header record, or
        /// those configured to force localized treatment.
        /// </summary>
        private bool CheckForLocalizableFieldNames(DatabaseConnectionData databaseConnectionData)
        {
            if (databaseConnectionData.Type == ConnectionType.TextFile)
            {
                var builder = new TextFileDbConnectionStringBuilder(databaseConnectionData.ConnectionString);
                return (builder.FirstRecordIsHeader == false || builder.ForceTreatFieldNamesAsLocalized);
            }
            return false;
        }

        /// <summary>
        /// Builds column metadata for generated statements by parsing the SELECT text on a separate
        /// connection. When the parse lists explicit fields, names come from the parse and types
        /// from the reader's schema rows or the DataSet's columns, matched by position. When it
        /// lists none, as with SELECT *, names and types come from the reader schema, the adapter's
        /// schema, or the DataSet columns as a last resort.
        /// </summary>
        private void BuildColumnData(string sqlSelectStatement, RecordSetData recordSetData, DatabaseInterface databaseInterface, out Exception exception)
        {
            exception = null;

            _log.Assert(!string.IsNullOrWhiteSpace(sqlSelectStatement), "invalid inputs");
            _log.Assert(recordSetData != null, "invalid inputs");
            _log.Assert(databaseInterface != null, "invalid inputs");

            // Cleared first so that an early return leaves no metadata from an earlier build.
            _fieldNames = null;
            _columnTypes = null;
            _blobFilenamesForCurrentRecord = null;

            if (string.IsNullOrWhiteSpace(sqlSelectStatement) || recordSetData == null || databaseInterface == null)
                return;

            _blobsPerRecord = 0;
            // The using declaration disposes this separate connection at method exit, including on
            // the early returns.
            using var dbConnection = databaseInterface.CreateDbConnection();
            if (!databaseInterface.OpenDbConnection(dbConnection))
            {
                ErrorMessage = databaseInterface.ErrorMessage;
                ErrorCode = databaseInterface.ErrorCode;
                NumColumns = 0;
                return;
            }

            var sqlParserComponents = new SqlParserComponents(sqlSelectStatement, dbConnection,
                    databaseInterface.DatabaseType, _fieldStartQuoteChar, _fieldEndQuoteChar,
                    databaseInterface.DataStartQuoteChar, databaseInterface.DataEndQuoteChar, recordSetData.SelectCommand.Custom);

            var database = DatabaseFactory.CreateDatabase(databaseInterface.DatabaseType);
            if (database == null || !database.ParseSelectStatement(sqlParserComponents, out exception))
            {
                _log.Error($"ParseSelectStatement failed with: {sqlSelectStatement}");
                NumColumns = 0;
            }
            else
            {
                // For a single-table query, the table name is used to qualify parsed fields that
                // carry none. With joins it stays empty.
                IsSingleTable = DatabaseUtility.IsSingleTable(sqlParserComponents.Joins);
                var sampleTableName = (IsSingleTable) ? sqlParserComponents.Joins[0].LeftTable.Name : "";

                // Only SQL, text-file and SAP IDoc interfaces are handled. Any other interface
                // leaves NumColumns at 0.
                if ((databaseInterface is not SqlDatabaseInterface) && (databaseInterface is not TextFileDatabaseInterface) && (databaseInterface is not SAPIDocFileDatabaseInterface))
                {
                    _log.Assert("incorrect database interface");
                    dbConnection.Close();
                    NumColumns = 0;
                    return;
                }
                else if (sqlParserComponents.Fields.Count != 0)
                {
                    NumColumns = sqlParserComponents.Fields.Count;

                    // The schema table rows are assumed to be in the same order as the parsed
                    // fields, so row i supplies the type of field i.
                    if (_dbDataReader != null)
                    {
                        _fieldNames = new FieldName[NumColumns];
                        _columnTypes = new DbType[NumColumns];
                        _blobFilenamesForCurrentRecord = new string[NumColumns];
                        var schemaTable = _dbDataReader.GetSchemaTable();

                        var curColumn = 0;
                        foreach (var fieldName in sqlParserComponents.Fields)
                        {
                            var tableName = (string.IsNullOrEmpty(fieldName.TableName)) ? sampleTableName : fieldName.TableName;
                            var recordSetName = (string.IsNullOrEmpty(fieldName.RecordSetName)) ? recordSetData.Name : fieldName.RecordSetName;

                            _fieldNames[curColumn] = new FieldName(recordSetName, fieldName.SchemaName, tableName,
                                fieldName.ColumnName, _fieldStartQuoteChar, _fieldEndQuoteChar);
                            _columnIndex[_fieldNames[curColumn]] = curColumn;
                            var row = schemaTable.Rows[curColumn];
                            _columnTypes[curColumn] = ColumnTypeNameToDbType((string)row["DataType"].ToString());
                            if (_columnTypes[curColumn++] == DbType.Object)
                                _blobsPerRecord++;
                        }
                    }
                    else if (DataSet != null)
                    {
                        // A column count mismatch is only logged. The loop still indexes
                        // table.Columns by field position. No blob file array is allocated on this
                        // path, because blobs are captured only while reading forward.
                        var table = DataSet.Tables[0];
                        if (table.Columns.Count != NumColumns)
                            _log.Assert("BuildColumnData: Number of columns in Dataset differs from SQL SELECT field name count.");

                        _fieldNames = new FieldName[NumColumns];
                        _columnTypes = new DbType[NumColumns];
                        var curColumn = 0;
                        foreach (var fieldName in sqlParserComponents.Fields)
                        {
                            var tableName = (string.IsNullOrEmpty(fieldName.TableName)) ? sampleTableName : fieldName.TableName;
                            var recordSetName = (string.IsNullOrEmpty(fieldName.RecordSetName)) ? recordSetData.Name : fieldName.RecordSetName;

                            _fieldNames[curColumn] = new FieldName(recordSetName, fieldName.SchemaName, tableName, fieldName.ColumnName, _fieldStartQuoteChar, _fieldEndQuoteChar);
                            _columnIndex[_fieldNames[curColumn]] = curColumn;
                            var col = table.Columns[curColumn];
                            _columnTypes[curColumn++] = ColumnTypeNameToDbType(col.DataType);
                        }
                    }
                    else
                    {
                        _log.Assert("no data reader");
                        NumColumns = 0;
                    }
                }
                else
                {
                    DataTable schemaTable = null;

                    if (_dbDataReader != null)
                    {
                        schemaTable = _dbDataReader.GetSchemaTable();

                        if (schemaTable == null)
                        {
                            _log.Assert("no schema table");
                            NumColumns = 0;
                        }
                    }
                    else if (_dbDataAdapter != null)
                    {
                        var ds = new DataSet();
                        // FillSchema asks the source for column structure. A result with no rows
                        // is treated as no schema, so the DataSet column fallback runs.
                        var tables = _dbDataAdapter.FillSchema(ds, SchemaType.Source);
                        schemaTable = tables[0];

                        if (schemaTable != null)
                        {
                            if (schemaTable.Rows == null || schemaTable.Rows.Count == 0)
                                schemaTable = null;
                        }

                        if (schemaTable == null)
                        {
                            // fallback method

                            var table = DataSet.Tables[0];
                            NumColumns = table.Columns.Count;
                            _fieldNames = new FieldName[NumColumns];
                            _columnTypes = new DbType[NumColumns];
                            int curColumn = 0;
                            foreach (DataColumn col in table.Columns)
                            {
                                _fieldNames[curColumn] = new FieldName(Name, sampleTableName, col.ColumnName, _fieldStartQuoteChar, _fieldEndQuoteChar);
                                _columnIndex[_fieldNames[curColumn]] = curColumn;
                                _columnTypes[curColumn] = ColumnTypeNameToDbType(col.DataType.FullName);
                                if (_columnTypes[curColumn++] == DbType.Object)
                                    _blobsPerRecord++;
                            }
                        }
                    }

                    if (schemaTable != null)
                    {
                        // Each schema row describes one column through its ColumnName and DataType
                        // entries.
                        NumColumns = schemaTable.Rows.Count;
                        _fieldNames = new FieldName[NumColumns];
                        _columnTypes = new DbType[NumColumns];
                        _blobFilenamesForCurrentRecord = new string[NumColumns];
                        int curColumn = 0;
                        foreach (DataRow row in schemaTable.Rows)
                        {
                            _fieldNames[curColumn] = new FieldName(Name, sampleTableName, row["ColumnName"].ToString(), _fieldStartQuoteChar, _fieldEndQuoteChar);
                            _columnIndex[_fieldNames[curColumn]] = curColumn;
                            _columnTypes[curColumn] = ColumnTypeNameToDbType(row["DataType"].ToString());
                            if (_columnTypes[curColumn++] == DbType.Object)
                                _blobsPerRecord++;
                        }
                    }
                }

                dbConnection.Close();
            }
        }

        /// <summary>
        /// Builds metadata for custom SQL from the reader's KeyInfo schema table. NumColumns must
        /// already hold the schema row count. Each column is qualified with its base table, and a
        /// missing BaseTableName, including a DBNull that fails the cast, becomes an empty table
        /// name.
        /// </summary>
        private void BuildColumnData(DataTable schemaTable)
        {
            _fieldNames = new FieldName[NumColumns];
            _columnTypes = new DbType[NumColumns];
            _blobFilenamesForCurrentRecord = new string[NumColumns];

            int columnIndex = 0;

            foreach (DataRow row in schemaTable.Rows)
            {
                // if the column contains a dot, it's likely an aggregate, so just use the base table name as our column name

                string columnName = (string)row["ColumnName"];

                // A dotted name such as "Orders.Total" whose parsed column equals BaseColumnName
                // "Total" is shortened to "Total". Dotted names that do not match are kept whole.
                if (columnName.Contains('.'))
                {
                    if (DatabaseParser.ParseFieldName(columnName, _fieldStartQuoteChar, _fieldEndQuoteChar, out var fieldName) && fieldName != null && fieldName.ColumnName == (string)row["BaseColumnName"])
                        columnName = (string)row["BaseColumnName"];
                }

                string baseTableName;

                try
                {
                    baseTableName = (string)row["BaseTableName"];
                }
                catch (Exception)
                {
                    baseTableName = "";
                }

                _fieldNames[columnIndex] = new FieldName(Name, baseTableName, columnName, _fieldStartQuoteChar, _fieldEndQuoteChar);
                _columnIndex[_fieldNames[columnIndex]] = columnIndex;
                _columnTypes[columnIndex] = ColumnTypeNameToDbType(row["DataType"].ToString());
                if (_columnTypes[columnIndex++] == DbType.Object)
                    _blobsPerRecord++;
            }
        }

        /// <summary>
        /// Builds metadata for custom SQL on the DataSet path. A separate instance is constructed
        /// in forward, schema-only mode, closed immediately, and its arrays are adopted. Its errors
        /// are copied to this instance.
        /// </summary>
        private void BuildColumnData(DatabaseConnectionData databaseConnectionData, RecordSetData recordSetData, RecordSetOptions recordSetOptions)
        {
            _fieldNames = null;
            _columnTypes = null;
            _blobFilenamesForCurrentRecord = null;

            if (DataSet == null)
            {
                _log.Assert("Null DataSet");
                return;
            }

            var dataTables = DataSet.Tables;
            if (dataTables == null)
            {
                _log.Assert("Null dataTables");
                return;
            }

            // A shallow copy is taken so that switching ReadMethod and GetSchemaOnly does not
            // change the options object the caller passed in.
            recordSetOptions = recordSetOptions.ShallowCopy();
            recordSetOptions.ReadMethod = RecordSet.DatabaseReadMethod.ForwardReadOnly;
            recordSetOptions.GetSchemaOnly = true;

            var clonedRecordSet = new DatabaseRecordSet(databaseConnectionData, recordSetData, recordSetOptions);
            clonedRecordSet.Close();

            if (clonedRecordSet.HasError)
            {
                ErrorCode = clonedRecordSet.ErrorCode;
                ErrorMessage = clonedRecordSet.ErrorMessage;
                return;
            }

            NumColumns = clonedRecordSet.NumColumns;
            _fieldNames = clonedRecordSet._fieldNames;
            _columnTypes = clonedRecordSet._columnTypes;
            _blobsPerRecord = clonedRecordSet._blobsPerRecord;
            _blobFilenamesForCurrentRecord = clonedRecordSet._blobFilenamesForCurrentRecord;

            // The index is rebuilt from the adopted names, so positions follow the clone's column
            // order.
            int curColumn = 0;
            foreach (FieldName fieldName in _fieldNames)
                _columnIndex[fieldName] = curColumn++;
        }

        /// <summary>
        /// Copies each blob column of the current record into a new temp file. Each file name is
        /// added to _blobFilenames before reading, so it is tracked even if later steps stop early.
        /// A value whose first read throws is skipped. The method returns false only when the
        /// header bytes cannot be interpreted.
        /// </summary>
        private bool CaptureBlobsToTempFiles()
        {
            if (_blobFilenamesForCurrentRecord == null)
                return true;

            if (_blobsPerRecord > 0)
            {
                for (int i = 0; i < _columnTypes.Length; ++i)
                {
                    if (_columnTypes[i] == DbType.Object)
                    {
                        _blobFilenamesForCurrentRecord[i] = TempFile.CreateRandomTempFile(null);
                        _blobFilenames.Add(_blobFilenamesForCurrentRecord[i]);

                        const int kHeaderBufferSize = 1000; // we can handle up to a file path with _MAX_PATH number of characters

                        var buffer = new byte[kHeaderBufferSize];
                        int valueRead;

                        try
                        {
                            valueRead = (int)_dbDataReader.GetBytes(i, 0, buffer, 0, kHeaderBufferSize);
                        }
                        catch (Exception)
                        {
                            continue;
                        }

                        var linkedPath = string.Empty;
                        uint blobSize = 0;
                        uint blobOffset = 0;

                        // For a value without a recognised header, this leaves the path empty, the
                        // size 0 and the offset 0, so the whole value is copied from its start.
                        if (!ProcessOLEObjectHeaderInfo(buffer, valueRead, ref linkedPath, ref blobSize, ref blobOffset))
                            return false;

                        // A header that names a file on disk is followed by copying that file. If
                        // the copy fails, the temp file is removed and its entry emptied, so the
                        // cell reads as an empty string.
                        if (!string.IsNullOrEmpty(linkedPath))
                        {
                            // the column contains a path to a file somewhere on disk

                            try
                            {
                                const bool overwriteExisting = true;
                                File.Copy(linkedPath, _blobFilenamesForCurrentRecord[i], overwriteExisting);
                            }
                            catch (Exception)
                            {
                                try
                                {
                                    File.Delete(_blobFilenamesForCurrentRecord[i]);
                                }
                                catch (Exception ex)
                                {
                                    _log.Assert("CaptureBlobsToTempFiles: Unable to delete temporary file {0}. Exception: {1}", _blobFilenamesForCurrentRecord[i], ex.Message);
                                }

                                _blobFilenamesForCurrentRecord[i] = string.Empty;
                            }

                            continue;
                        }

                        using var fileBlob = new FileStream(_blobFilenamesForCurrentRecord[i], FileMode.Create);
                        using var writer = new BinaryWriter(fileBlob);
                        var offset = blobOffset;
                        // A size of 0 means unknown, and the copy then runs until the reader
                        // returns 0 bytes. Example: size 2500 with 1000-byte chunks reads 1000,
                        // 1000 and 500 from blobOffset and then stops with bytesLeft at 0.
                        uint bytesLeft = (blobSize == 0) ? uint.MaxValue : blobSize;

                        while (bytesLeft > 0 && valueRead > 0)
                        {
                            valueRead = (int) _dbDataReader.GetBytes(i, offset, buffer, 0, (int) Math.Min(kHeaderBufferSize, bytesLeft ));
                            writer.Write(buffer, 0, valueRead);

                            bytesLeft -= (uint)valueRead;
                            offset    += (uint)valueRead;
                        }

                        writer.Flush();
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Registers aliases in two passes. Table aliases come first, so that the field aliases in
        /// the second pass can be expressed under alias table names. Dictionary.Add throws on a
        /// repeated table target or alias name. Only the field-alias insertion below catches that
        /// case.
        /// </summary>
        private void CreateAliasMapping(RecordSetData recordSetData)
        {
            if (recordSetData == null)
            {
                _log.Assert("invalid inputs");
                return;
            }

            if (recordSetData.AliasList == null)
                return;

            foreach (AliasData aliasData in recordSetData.AliasList)
            {
                if (aliasData.Type == AliasType.Table)
                {
                    if (aliasData.Target == null || aliasData.Name == null)
                    {
                        _log.Assert("Malformed alias.");
                        continue;
                    }

                    if (_aliasTableNames == null)
                        _aliasTableNames = new Dictionary<string, string>();

                    if (_realTableNames == null)
                        _realTableNames = new Dictionary<string, string>();

                    _realTableNames.Add(aliasData.Target, aliasData.Name);
                    _aliasTableNames.Add(aliasData.Name, aliasData.Target);
                }
            }

            // Field alias targets are parsed with the quote characters. Without them every field
            // alias is skipped, and the table aliases stay registered.
            if (recordSetData.AliasList.Count() > 0)
            {
                if (_fieldStartQuoteChar == null || _fieldEndQuoteChar == null)
                {
                    _log.Assert("quote characters missing");
                    return;
                }
            }

            foreach (AliasData aliasData in recordSetData.AliasList)
            {
                if (aliasData.Type == AliasType.Field)
                {
                    if (_aliasNames == null)
                        _aliasNames = new Dictionary<FieldName, List<FieldName>>();

                    if (_realColumnNames == null)
                        _realColumnNames = new Dictionary<FieldName, FieldName>();

                    if (!DatabaseParser.ParseFieldName(aliasData.Target, _fieldStartQuoteChar, _fieldEndQuoteChar, out var fieldName) ||
                        fieldName == null)
                    {
                        _log.Assert("ParseFieldName failed");
                        continue;
                    }

                    string alternateTableName = null;
                    // Example: with Cust aliasing Customers, a field alias Nm targeting
                    // Customers.Name yields an alias key of Cust.Nm and a raw key of
                    // Customers.Name.
                    bool existsTable = _realTableNames != null && _realTableNames.TryGetValue(fieldName.TableName, out alternateTableName);

                    FieldName fieldNameAlias = new FieldName(Name,
                        (existsTable ? alternateTableName : fieldName.TableName),
                        aliasData.Name, _fieldStartQuoteChar, _fieldEndQuoteChar);

                    FieldName rawFieldName = new FieldName(Name, fieldName.TableName,
                        fieldName.ColumnName, _fieldStartQuoteChar, _fieldEndQuoteChar);

                    List<FieldName> fieldNames = null;

                    // The list stored in _aliasNames is shared by reference. It is inserted only
                    // when newly created, with a count of 1, and later aliases of the same raw
                    // field are appended to it in place.
                    if (!_aliasNames.TryGetValue(rawFieldName, out fieldNames) && fieldNames == null)
                        fieldNames = new List<FieldName>();

                    fieldNames.Add(fieldNameAlias);

                    if (fieldNames.Count == 1)
                        _aliasNames.Add(rawFieldName, fieldNames);

                    try
                    {
                        // A repeated alias name is logged and the first mapping is kept.
                        _realColumnNames.Add(fieldNameAlias, rawFieldName);
                    }
                    catch (Exception ex)
                    {
                        _log.Assert("Exception occurred adding alias {0} to list: {1}", fieldNameAlias, ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Create Actual select statement of dies specific databasetype from select statement.
        /// </summary>
        /// <param name="selectCommandData"></param>
        /// <param name="databaseInterface"></param>
        /// <param name="exception"></param>
        /// <returns></returns>
        private string CreateSelectStatement(SelectCommandData selectCommandData,
            DatabaseInterface databaseInterface, out Exception exception)
        {
            exception = null;
            string createStatmentt;
            var sqlDatabaseInterface = databaseInterface as SqlDatabaseInterface;

            // Custom commands are used as written. Only the filter-variable replacement at the end
            // applies to them.
            if (selectCommandData.Custom)
            {
                createStatmentt = selectCommandData.Command;
            }
            else if (sqlDatabaseInterface == null)
            {
                if (_ignoreQueryPrompts)
                {
                    createStatmentt = StripQueryPrompts(selectCommandData.Command, databaseInterface, out exception);
                }
                else
                {
                    createStatmentt = selectCommandData.Command;
                }
            }
            else
            {
                SqlParserComponents sqlParserComponents;
                DbConnection dbConnection;
                Database database;

                // When all fields are wanted, the parsed field list is replaced with every column
                // of each joined table, with tables de-duplicated by name. The statement is then
                // regenerated, with prompts either ignored or filled from filter variables. A
                // parse failure keeps the original command.
                if (_fetchAllFields)
                {
                    try
                    {
                        using (dbConnection = databaseInterface.CreateDbConnection())
                        {
                            if (!databaseInterface.OpenDbConnection(dbConnection))
                                return "";

                            sqlParserComponents = new SqlParserComponents(selectCommandData.Command, dbConnection,
                                databaseInterface.DatabaseType, _fieldStartQuoteChar, _fieldEndQuoteChar,
                                databaseInterface.DataStartQuoteChar, databaseInterface.DataEndQuoteChar, selectCommandData.Custom);

                            database = DatabaseFactory.CreateDatabase(databaseInterface.DatabaseType);
                            if (database == null || !database.ParseSelectStatement(sqlParserComponents, out exception))
                            {
                                createStatmentt = selectCommandData.Command;
                                _log.Error($"ParseSelectStatement failed with: {selectCommandData.Command}");
                            }
                            else
                            {
                                var tables = new List<string>();

                                sqlParserComponents.Fields.Clear();

                                foreach (var joinTable in sqlParserComponents.Joins)
                                {
                                    if (joinTable.LeftTable != null && !tables.Contains(joinTable.LeftTable.Name))
                                    {
                                        databaseInterface.GetColumnNames(dbConnection, joinTable.LeftTable, out var columnNames, out var columnTypes,
                                            out var extraColumnInfo);

                                        foreach (string columnName in columnNames)
                                        {
                                            sqlParserComponents.Fields.Add(new FieldName("",
                                                joinTable.LeftTable.Schema, joinTable.LeftTable.Name, columnName,
                                                _fieldStartQuoteChar, _fieldEndQuoteChar));
                                        }

                                        tables.Add(joinTable.LeftTable.Name);
                                    }

                                    if (joinTable.RightTable != null && !tables.Contains(joinTable.RightTable.Name))
                                    {
                                        databaseInterface.GetColumnNames(dbConnection, joinTable.RightTable, out var columnNames, out var columnTypes,
                                            out var extraColumnInfo);

                                        foreach (string columnName in columnNames)
                                        {
                                            sqlParserComponents.Fields.Add(new FieldName("",
                                                joinTable.RightTable.Schema, joinTable.RightTable.Name, columnName,
                                                _fieldStartQuoteChar, _fieldEndQuoteChar));
                                        }

                                        tables.Add(joinTable.RightTable.Name);
                                    }
                                }

                                if (_ignoreQueryPrompts)
                                {
                                    sqlParserComponents.IgnoreQueryPrompts = true;
                                }
                                else
                                {
                                    sqlParserComponents.ReplaceFilterVariables = true;
                                }

                                sqlParserComponents.FilterVariables = _filterVariables;
                                createStatmentt =
                                    sqlDatabaseInterface.CreateSelectStatement(sqlParserComponents, out exception);

                                if (string.IsNullOrEmpty(createStatmentt))
                                {
                                    _log.Assert("CreateSelectStatement failed");
                                    createStatmentt = selectCommandData.Command;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions travel back through the out parameter with empty text.
                        // ConstructDataSet turns this into CouldNotCreateDataAdapter.
                        exception = ex;
                        return "";
                    }
                }
                else if (_usedFields != null && _usedFields.Count(_ => true) > 0)
                {
                    using (dbConnection = databaseInterface.CreateDbConnection())
                    {
                        if (!databaseInterface.OpenDbConnection(dbConnection))
                            return selectCommandData.Command;

                        sqlParserComponents = new SqlParserComponents(selectCommandData.Command, dbConnection,
                            databaseInterface.DatabaseType, _fieldStartQuoteChar, _fieldEndQuoteChar,
                            databaseInterface.DataStartQuoteChar, databaseInterface.DataEndQuoteChar, selectCommandData.Custom);

                        database = DatabaseFactory.CreateDatabase(databaseInterface.DatabaseType);
                        if (database == null || !database.ParseSelectStatement(sqlParserComponents, out exception))
                        {
                            _log.Error($"ParseSelectStatement failed with: {selectCommandData.Command}");
                            createStatmentt = selectCommandData.Command;
                        }
                        else
                        {
                            var tableColumns = new Dictionary<string, List<string>>();

                            sqlParserComponents.Fields.Clear();

                            foreach (FieldName fieldName in _usedFields)
                            {
                                if (!string.IsNullOrEmpty(fieldName.RecordSetName) &&
                                    Name != fieldName.RecordSetName)
                                {
                                    continue;
                                }

                                List<string> columnNames = null;
                                List<string> columnTypes = null;

                                if (!tableColumns.TryGetValue(fieldName.TableName, out columnNames))
                                {
                                    databaseInterface.GetColumnNames(dbConnection, fieldName.TableName, out columnNames,
                                        out columnTypes, out var extraColumnInfo);

                                    if (!string.IsNullOrEmpty(extraColumnInfo))
                                    {
                                        FieldName realFieldName;

                                        if (!GetRealFieldName(fieldName, out realFieldName))
                                        {
                                            continue;
                                        }

                                        if (!tableColumns.TryGetValue(realFieldName.TableName, out columnNames))
                                        {
                                            databaseInterface.GetColumnNames(dbConnection, realFieldName.TableName,
                                                out columnNames, out columnTypes, out extraColumnInfo);

                                            if (!string.IsNullOrEmpty(extraColumnInfo))
                                            {
                                                continue;
                                            }
                                        }
                                    }
                                }

                                if (columnNames == null)
                                {
                                    _log.Assert("no columns");
                                    continue;
                                }

                                if (columnNames.Contains(fieldName.ColumnName))
                                {
                                    sqlParserComponents.Fields.Add(fieldName);
                                }
                                else
                                {
                                    if (GetRealFieldName(fieldName, out FieldName realFieldName) && columnNames.Contains(realFieldName.ColumnName))
                                        sqlParserComponents.Fields.Add(realFieldName);
                                }
                            }

                            if (_ignoreQueryPrompts)
                            {
                                sqlParserComponents.IgnoreQueryPrompts = true;
                            }
                            else
                            {
                                sqlParserComponents.ReplaceFilterVariables = true;
                            }

                            createStatmentt =
                                sqlDatabaseInterface.CreateSelectStatement(sqlParserComponents, out exception);

                            if (string.IsNullOrEmpty(createStatmentt))
                            {
                                _log.Assert("CreateSelectStatement failed");
                                createStatmentt = selectCommandData.Command;
                            }
                        }
                    }
                }
                else if (_ignoreQueryPrompts)
                {
                    createStatmentt = StripQueryPrompts(selectCommandData.Command, databaseInterface, out exception);
                }
                else if (_filterVariables != null && _filterVariables.Count > 0)
                {
                    if (_filterVariables.WillReplaceWithEmptyStringOccur(selectCommandData.Command) &&
                        AreQueryPromptValuesInvalid(databaseInterface, selectCommandData.Command))
                    {
                        ErrorCode = DatabaseErrorCode.InvalidQueryPromptValue;
                        return selectCommandData.Command;
                    }

                    using (dbConnection = databaseInterface.CreateDbConnection())
                    {
                        if (databaseInterface.OpenDbConnection(dbConnection))
                        {
                            sqlParserComponents = new SqlParserComponents(selectCommandData.Command, dbConnection,
                                    databaseInterface.DatabaseType, _fieldStartQuoteChar, _fieldEndQuoteChar,
                                    databaseInterface.DataStartQuoteChar, databaseInterface.DataEndQuoteChar, selectCommandData.Custom);

                            database = DatabaseFactory.CreateDatabase(databaseInterface.DatabaseType);
                            if (database == null || !database.ParseSelectStatement(sqlParserComponents, out exception))
                            {
                                _log.Error($"ParseSelectStatement failed with: {selectCommandData.Command}");
                                createStatmentt = selectCommandData.Command;
                            }
                            else
                            {
                                sqlParserComponents.FilterVariables = _filterVariables;
                                sqlParserComponents.ReplaceFilterVariables = true;
                                createStatmentt =
                                    sqlDatabaseInterface.CreateSelectStatement(sqlParserComponents, out exception);
                            }
                        }
                        else
                        {
                            createStatmentt = selectCommandData.Command;
                        }
                    }
                }
                else
                {
                    createStatmentt = selectCommandData.Command;
                }
            }

            // Filter variables are replaced textually in the final statement on every branch,
            // including custom commands, unless prompts are being ignored.
            if (!string.IsNullOrWhiteSpace(createStatmentt))
            {
                if (_filterVariables != null && _filterVariables.Count > 0 && !_ignoreQueryPrompts)
                    _filterVariables.DoReplacements(ref createStatmentt);

                _log.Trace("Select statement = {0}", createStatmentt);
            }

            return createStatmentt;
        }

        /// <summary>
        /// Translates an alias to the real name. A field alias maps straight to its raw field.
        /// Otherwise a table alias swaps in the real table and keeps the column, so Cust.Name
        /// becomes Customers.Name when Cust aliases Customers. Both table dictionaries are created
        /// together in CreateAliasMapping, so checking one guards the other.
        /// </summary>
        public bool GetRealFieldName(FieldName fieldName, out FieldName realFieldName)
        {
            if ((_realColumnNames != null) && (_realColumnNames.Count > 0) && _realColumnNames.TryGetValue(fieldName, out realFieldName))
            {
                return true;
            }

            if ((_realTableNames != null) && (_realTableNames.Count > 0) && fieldName.TableName != null &&
                _aliasTableNames.TryGetValue(fieldName.TableName, out var realTableName))
            {
                realFieldName = new FieldName(fieldName.RecordSetName, fieldName.SchemaName, realTableName,
                    fieldName.ColumnName, fieldName.FieldStartQuoteChar, fieldName.FieldEndQuoteChar);
                return true;
            }

            realFieldName = null;
            return false;
        }

        /// <summary>
        /// Recognises three embedded-object header types by ASCII names at offset 20. Each sets a
        /// fixed start position, and from there the method derives the data size and offset or a
        /// linked file path. An unrecognised buffer returns true with the outputs untouched. It
        /// returns false when the header runs past the bytes actually read or when a size is 0.
        /// </summary>
        private bool ProcessOLEObjectHeaderInfo(byte[] buffer, long headerBufferSize, ref string linkedPath, ref uint blobSize, ref uint blobOffset)
        {
            bool isOLEBlob = false;
            bool compressed = false;

            int level = 20;

            var oleTypePackagerShellObjectName = System.Text.Encoding.ASCII.GetBytes("Packager Shell Object");

            if (IsBlobType(buffer, oleTypePackagerShellObjectName))
            {
                isOLEBlob = true;
                level = 84;
            }
            else
            {
                var oleTypePackageName = System.Text.Encoding.ASCII.GetBytes("Package");

                if (IsBlobType(buffer, oleTypePackageName))
                {
                    isOLEBlob = true;
                    level = 70;
                }
                else
                {
                    var oleTypeBitmapImageName = System.Text.Encoding.ASCII.GetBytes("Bitmap Image");

                    if (IsBlobType(buffer, oleTypeBitmapImageName))
                    {
                        isOLEBlob = true;
                        compressed = true;
                        level = 74;
                    }
                }
            }

            if (isOLEBlob)
            {
                // In this layout, a 4-byte size sits at the start position and the data follows
                // immediately after it.
                if (compressed)
                {
                    blobSize = BitConverter.ToUInt32(buffer, level);
                    level += 4;
                    blobOffset = (uint)level;

                    if (blobSize == 0)
                        return false;
                }
                else
                {
                    // Two NUL-terminated strings are skipped, each followed by a check that the
                    // bytes read have not run out.
                    while (level < headerBufferSize && buffer[level] != 0)
                        ++level;

                    ++level;

                    if (level >= headerBufferSize)
                        return false;

                    while (level < headerBufferSize && buffer[level] != 0)
                        ++level;

                    ++level;

                    if (level >= headerBufferSize - 4)
                        return false;

                    ulong val = BitConverter.ToUInt32(buffer, level);
                    level += 4;

                    if (val == 65536 * 3)
                    {
                        if (level >= headerBufferSize - 4)
                            return false;

                        // The 4-byte length field and the block it describes are both skipped
                        // before the data size is read. Example: a length of 10 at position 100
                        // puts the size at 114 and the data at 118.
                        ulong valSize = BitConverter.ToUInt32(buffer, level);
                        level += ((int)valSize + 4);

                        //header
                        blobSize = BitConverter.ToUInt32(buffer, level);

                        if (blobSize <= 0)
                            return false;

                        level += 4;
                        blobOffset = (uint)level;
                    }
                    else if (val == 65536)
                    {
                        // there's usually a null there between where "val" was read from
                        // and where the file path begins (even skipping two 16-bit nulls
                        // identified by the "val" value).

                        level += 2;

                        if (level >= headerBufferSize)
                            return false;

                        // The path runs to the first NUL or to the end of the bytes read,
                        // whichever comes first.
                        int filePathBufferSize = 0;
                        while (level + filePathBufferSize < headerBufferSize && buffer[level + filePathBufferSize] != 0)
                            ++filePathBufferSize;

                        linkedPath = System.Text.Encoding.ASCII.GetString(buffer, level, filePathBufferSize);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Strips the query prompt for dbs that don't currently support query prompts
        /// </summary>
        /// <param name="selectStatement"></param>
        /// <param name="databaseInterface"></param>
        /// <param name="exception"></param>
        /// <returns></returns>
        private string StripQueryPrompts(string selectStatement, DatabaseInterface databaseInterface, out Exception exception)
        {
            exception = null;

            // Every failure in this method returns the statement unchanged, so callers always get
            // runnable text back.
            if (selectStatement == null || databaseInterface == null)
            {
                _log.Assert("Missing parameters.");
                return selectStatement;
            }

            using (DbConnection dbConnection = databaseInterface.CreateDbConnection())
            {
                if (!databaseInterface.OpenDbConnection(dbConnection))
                    return selectStatement;

                SqlParserComponents sqlParserComponents = new SqlParserComponents(selectStatement, dbConnection,
                        databaseInterface.DatabaseType, _fieldStartQuoteChar, _fieldEndQuoteChar,
                        databaseInterface.DataStartQuoteChar, databaseInterface.DataEndQuoteChar, false);

                Database database = DatabaseFactory.CreateDatabase(databaseInterface.DatabaseType);
                if (database == null || !database.ParseSelectStatement(sqlParserComponents, out exception))
                {
                    _log.Error($"ParseSelectStatement failed with: {selectStatement}");
                    return selectStatement;
                }

                // First we need to determine whether query prompts needs to be removed at all.
                if (sqlParserComponents.Queries == null || sqlParserComponents.Queries.Count == 0 || !sqlParserComponents.Queries.Exists(queryData => queryData.IsPrompted))
                    return selectStatement;

                sqlParserComponents.IgnoreQueryPrompts = true;

                if (databaseInterface is SqlDatabaseInterface sqlDatabaseInterface)
                {
                    // MsSql supports query prompts and the ability to omit them so we can call create the select statement
                    // right away.

                    sqlParserComponents.IgnoreQueryPrompts = true;

                    var removedQueryStatement = sqlDatabaseInterface.CreateSelectStatement(sqlParserComponents, out exception);

                    if (string.IsNullOrEmpty(removedQueryStatement))
                    {
                        _log.Assert("CreateSelectStatement failed");
                        return selectStatement;
                    }

                    return removedQueryStatement;
                }

                // Other database types don't support omitting prompts in WHERE clauses so we have to do it ourselves.

                var startingStatement = new System.Text.StringBuilder();
                startingStatement.Append("SELECT ");

                if (sqlParserComponents.Fields == null || sqlParserComponents.Fields.Count == 0)
                {
                    startingStatement.Append("* ");
                }
                else
                {
                    bool first = true;

                    foreach (FieldName fieldName in sqlParserComponents.Fields)
                    {
                        if (!first)
                            startingStatement.Append(", ");
                        else
                            first = false;

                        startingStatement.Append(fieldName.ColumnNameQuotedAndEscaped);
                    }
                }

                startingStatement.Append(" FROM ");
                startingStatement.Append(sqlParserComponents.Joins[0].LeftTable);
                startingStatement.Append(" WHERE ");

                if (!databaseInterface.SetQueryDataColumnInfo(sqlParserComponents, out exception))
                    return selectStatement;

                var whereClause = DatabaseUtility.CreateWhereClause(sqlParserComponents, ConnectionType);

                if (string.IsNullOrWhiteSpace(whereClause))
                {
                    _log.Assert("Empty WHERE clause.");
                    return selectStatement;
                }

                startingStatement.Append(whereClause);

                return startingStatement.ToString();

            }

        }

        /// <summary>
        /// Formats a reader DateTime. A blank DateTimeFormat picks short date "d" for values at
        /// exactly midnight. It picks long time "T" for values whose OLE Automation date is at most
        /// 1, such as 0.5 for noon on the base day. Otherwise it uses the default general format.
        /// </summary>
        private string GetDateTimeString(DateTime value)
        {
            var format = DateTimeFormat;

            try
            {
                if (string.IsNullOrWhiteSpace(format))
                {
                    if (value.TimeOfDay.TotalSeconds == 0)
                    {
                        // this is a pure-date value (no seconds)

                        format = "d";
                    }
                    else if (value.ToOADate() <= 1)
                    {
                        // this is a pure-time value (no date)

                        format = "T";
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Assert($"{ex.FlattenMessage()}");
            }

            return value.ToString(format);
        }

        /// <summary>
        /// True when any filter value is null or empty. This is the condition that allows the
        /// WHERE-stripping retries.
        /// </summary>
        private bool HasEmptyQueryPromptValues()
        {
            if (_filterVariables == null)
                return false;

            for (var i = 0; i < _filterVariables.Count; ++i)
            {
                if (string.IsNullOrEmpty(_filterVariables[i]))
                    return true;
            }

            return false;
        }

        // returns the index where the where clause no longer exists. returns -1 if the clause didn't exist to begin with

        private int StripWhereClause(ref string sqlStatement, int indexStart = 0)
        {
            const string kWhereSearchString = " WHERE ";

            var index = sqlStatement.IndexOf(kWhereSearchString, indexStart, StringComparison.InvariantCultureIgnoreCase);

            if (index != -1)
            {
                sqlStatement = sqlStatement.Remove(index);
                index += kWhereSearchString.Length;
            }

            return index;
        }

        /// <summary>
        /// Checks to see if the values given in Query Prompt are invalid for numerical or date cloumns
        /// For example if "D[Date]>" is left blank, or if "C[Age]<N" is given string value instead of an integer.
        /// </summary>
        private bool AreQueryPromptValuesInvalid(DatabaseInterface databaseInterface, string selectStatement)
        {
            // Any setup failure, whether opening the connection, parsing or filling column info,
            // answers false, so the values count as valid and the query proceeds.
            using (var dbConnection = databaseInterface.CreateDbConnection())
            {
                if (!databaseInterface.OpenDbConnection(dbConnection))
                    return false;

                var sqlParserComponents = new SqlParserComponents(selectStatement, dbConnection,
                    databaseInterface.DatabaseType, _fieldStartQuoteChar, _fieldEndQuoteChar,
                    databaseInterface.DataStartQuoteChar, databaseInterface.DataEndQuoteChar, false);

                var database = DatabaseFactory.CreateDatabase(databaseInterface.DatabaseType);
                if (database == null || !database.ParseSelectStatement(sqlParserComponents, out var exception) || exception != null)
                    return false;

                // Text-file and SAP IDoc sources fill column info through the base interface,
                // while every other type is cast to SqlDatabaseInterface.
                if (databaseInterface is TextFileDatabaseInterface or SAPIDocFileDatabaseInterface)
                {
                    if (!databaseInterface.SetQueryDataColumnInfo(sqlParserComponents, out exception) || exception != null)
                        return false;
                }
                else
                {
                    if (!((SqlDatabaseInterface) databaseInterface).SetQueryDataColumnInfo(sqlParserComponents, out exception) || exception != null)
                        return false;
                }

                foreach (QueryData queryData in sqlParserComponents.Queries)
                {
                    if (queryData.ColumnInfo == null)
                        continue;

                    // determine the data type of the column

                    var columnDataTypeObject = queryData.ColumnInfo.GetColumnValue("DataType");
                    var columnDataTypeString = columnDataTypeObject as string;

                    // A DataType that is not a string gives null here, which maps to String and
                    // skips the checks below.
                    var columnDataType = ColumnTypeNameToDbType(columnDataTypeString);

                    // check data value based upon data type

                    // note: missing values for DB_BOOL are okay since the user could be indicating they just want the value to be false,
                    // and false is the empty value for type DB_BOOL

                    if (!columnDataType.IsNumeric() && !columnDataType.IsDateTime())
                        continue;

                    // Each criterion that has a filter value is looked up again with every ?
                    // replaced by the \x0001 character. An empty value for a numeric or date
                    // column makes the prompts invalid.
                    foreach (var whereClause in queryData.Criteria)
                    {
                        if (!_filterVariables.ContainsKey(whereClause))
                            continue;

                        var whereClauseReplaced = whereClause.Replace("?", "\x0001");
                        var queryValue = _filterVariables[whereClauseReplaced];

                        if (queryValue == string.Empty)
                            return true;
                    }
                }

                return false;
            }
        }

        #endregion Private Helpers
    }
}
