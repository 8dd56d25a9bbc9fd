/*
 * Presents one or more database record sets, described by an XML configuration, as a single row
 * source with one flat column numbering. The constructor deserializes the configuration and builds
 * a DatabaseRecordSet for each configured source through CreateRecordSets; when there is more than
 * one, it also has the join conditions turned into an ordered list of join steps. With a single
 * record set nearly every call is passed straight to it. With several, columns are addressed
 * either by an absolute index split across the sets in order, or by a FieldKey holding a set index
 * and a column, and Read walks the join as nested loops. Read advances CurrentRecordNumber once
 * for each combined row that satisfies every join step. Errors are kept first in this object's own
 * code and message and then in the first member set that reports one, so callers check HasError
 * after construction and after reading.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Seagull.Data.Core;
using Seagull.Data.ClientBase;
using Seagull.Data.XmlSerialization;
using Seagull.Data.XmlSerialization.XmlSerializationUtility;
using Seagull.Data.Properties;
using Seagull.Framework.Extensions;
using Seagull.Framework.Logging;
using Seagull.Librarian.LocationSetup;

namespace Seagull.Data
{
    /// <summary>
    /// Record sets in _databaseRecordSets keep configuration order. That order fixes both the
    /// absolute column numbering and the DatabaseNumber part of every FieldKey, so inserting or
    /// reordering sets shifts every key handed out earlier.
    /// </summary>
    public class RecordSet
    {
        #region Types and Constants declarations

        /// <summary>
        /// Read method requested by the caller in RecordSetOptions. CreateRecordSets overrides it
        /// to RandomRead for each member of a multi-record-set configuration.
        /// </summary>
        public enum DatabaseReadMethod
        {
            ForwardReadOnly = 0,
            RandomRead = 1
        };

        /// <summary>
        /// Bit flags that callers combine and may pass as an int. Because AllFields is zero,
        /// GetFieldNames tests each flag by masking with &amp;. Setting both BlobOnly and
        /// NonBlobOnly keeps every field, because each field then matches one of the two bits.
        /// </summary>
        [Flags]
        public enum GetFieldOption
        {
            AllFields = 0,              // none of these flags are present; this means all fields should be returned
            BlobOnly = (1 << 0),        // 0x0001; allow only blobs
            NonBlobOnly = (1 << 1),     // 0x0002; allow only non-blobs
            Sort = (1 << 3),            // 0x0008; for sorted fields
            RawNames = (1 << 4),        // 0x0010; use raw db names rather than user defined aliases
        }

        #endregion

        #region Data members

        /// <summary>
        /// Shared by every instance. Its Assert calls report unexpected states, but the methods
        /// here return a fallback value afterwards instead of throwing.
        /// </summary>
        private static Log _log = new Log();
        /// <summary>
        /// Own error text, set by a failed deserialization, by CreateRecordSets or by an exception
        /// during the join read. When it is non-empty it hides every member set's message in
        /// ErrorMessage.
        /// </summary>
        private string _errorMessage;
        /// <summary>
        /// Own error code, filled by CreateRecordSets and by the join conversion. ErrorCode reports
        /// it ahead of any member set's code.
        /// </summary>
        private DatabaseErrorCode _errorCode;

        /// <summary>
        /// Only used with several record sets. GoToLastRecord, or a GoToRecord that runs past the
        /// end, fills it in; with exactly one set, NumRecords asks that set instead.
        /// </summary>
        private int _numRecords = -1;        // -1 means it is not yet known

        // the primary datasource has index 0, the secondary 1, the third 2, etc.
        private List<DatabaseRecordSet> _databaseRecordSets = new List<DatabaseRecordSet>();

        /// <summary>
        /// Ordered join steps built by MultiRecordSetJoinDataConverter, and left null when there is
        /// only one record set. Read treats entry 0 as the outer loop and the last entry as the
        /// innermost, using each entry's left and right record sets, field numbers, DbTypes and
        /// operator.
        /// </summary>
        private List<MultiDatabaseJoinRowInfo> _multiDatabaseJoinRowInfoList;
        /// <summary>
        /// Detail strings that the join conversion adds for its error codes. FormulateErrorMessage
        /// substitutes them by position, so each code needs the right number of entries: one, two
        /// or five depending on the code.
        /// </summary>
        private List<string> _additionalErrorText = new List<string>();
        #endregion

        #region Constructors

        /// <summary>
        /// Construction does not throw for a bad configuration: a deserialization failure or a
        /// record set error is left in ErrorMessage and ErrorCode, so callers must test HasError
        /// before reading. The options object passed in is changed in place: its connections path
        /// may be filled here and its read method in CreateRecordSets.
        /// </summary>
        public RecordSet(string xmlConfiguration, RecordSetOptions recordSetOptions)
        {
            // A missing connections path is filled from the location manager before any record set
            // is created, because CreateRecordSets passes this path on when it resolves each
            // connection.
            if (null == recordSetOptions.DatabaseConnectionsPath)
            {
                DotNetLocationManager locationManager = new DotNetLocationManager();
                recordSetOptions.DatabaseConnectionsPath = locationManager.GetLocation(
                    "BarTender",
                    "Database Connections");
            }
            // Set before deserializing, so even a failed construction leaves the position at -1.
            // Read and GoToRecord test for this value.
            CurrentRecordNumber = -1;

            // Deserialize the XML input stream, returning DatabaseSetupData
            XmlSerializer serializer = new XmlSerializer(typeof(DatabaseSetupData));
            // StringReader will serve as TextReader for the Deserialize method.
            // The encoding returned by StringReader as "utf-16"

            DatabaseSetupData databaseSetupData;

            try
            {
                // XmlSerializer reports malformed XML and type mismatches as
                // InvalidOperationException with the real cause in InnerException, which is why
                // only the inner message is kept.
                databaseSetupData = serializer.Deserialize(new StringReader(xmlConfiguration)) as DatabaseSetupData;
            }
            catch (InvalidOperationException ex)
            {
                _errorMessage = ex.InnerException.Message;
                // Returning here leaves no record sets, with the cause in ErrorMessage.
                return;
            }

            // Fills _databaseRecordSets and may set _errorCode or _errorMessage. The join
            // conversion below needs that list to be complete.
            CreateRecordSets(databaseSetupData, recordSetOptions);

            // Convert the join data into a list that is easier to work with in future operations
            if (_databaseRecordSets.Count > 1 && !HasError)
            {
                // Runs only with two or more record sets and no error so far. It fills
                // _multiDatabaseJoinRowInfoList; on a bad join it sets _errorCode and appends the
                // detail strings that FormulateErrorMessage later inserts into its message.
                MultiRecordSetJoinDataConverter.ConvertJoinData(
                    databaseSetupData,
                    _databaseRecordSets,
                    ref _multiDatabaseJoinRowInfoList,
                    ref _errorCode,
                    _additionalErrorText);
            }
        }

        #endregion

        #region Public Methods and Properties

        /// <summary>
        /// Returns this object's own code first, then the code of the first member set, in index
        /// order, that has one. The result is None only when all of them are clear.
        /// </summary>
        public DatabaseErrorCode ErrorCode
        {
            get
            {
                if (_errorCode != DatabaseErrorCode.None)
                {
                    return _errorCode;
                }

                foreach (DatabaseRecordSet databaseRecordSet in _databaseRecordSets)
                {
                    if (databaseRecordSet.ErrorCode != DatabaseErrorCode.None)
                    {
                        return databaseRecordSet.ErrorCode;
                    }
                }
                return DatabaseErrorCode.None;
            }
        }

        /// <summary>
        /// Same precedence as ErrorCode: the own message first, then the first member set's
        /// non-empty message, otherwise an empty string, so the getter never returns null.
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                if (!string.IsNullOrEmpty(_errorMessage))
                {
                    return _errorMessage;
                }

                foreach (DatabaseRecordSet databaseRecordSet in _databaseRecordSets)
                {
                    if (!string.IsNullOrEmpty(databaseRecordSet.ErrorMessage))
                    {
                        return databaseRecordSet.ErrorMessage;
                    }
                }
                return "";
            }
            // Private setter, used by Read to record an exception raised while walking the join.
            private set
            {
                _errorMessage = value;
            }
        }

        /// <summary>
        /// True when either a message or a code exists. A code such as
        /// MissingOrIncorrectCredentials can make this true while ErrorMessage is still empty;
        /// FormulateErrorMessage turns such a code into text.
        /// </summary>
        public bool HasError
        {
            get
            {
                return !string.IsNullOrEmpty(ErrorMessage) || ErrorCode != DatabaseErrorCode.None;
            }
        }

        /// <summary>
        /// Absolute column count, summed over the record sets in order; the absolute column methods
        /// accept 0 to NumColumns-1. Example: sets with 3 and 4 columns give 7.
        /// </summary>
        public int NumColumns
        {
            get
            {
                int sum = 0;
                foreach (DatabaseRecordSet databaseRecordSet in _databaseRecordSets)
                {
                    sum += databaseRecordSet.NumColumns;
                }
                return sum;
            }
        }

        /// <summary>
        /// With one record set the count comes from that set. Otherwise _numRecords is returned,
        /// which stays -1 until the join has been read to its end; with no record sets at all the
        /// result is also -1.
        /// </summary>
        public int NumRecords
        {
            get
            {
                if (_databaseRecordSets.Count == 1)
                {
                    return _databaseRecordSets[0].NumRecords;
                }
                return _numRecords;
            }
            private set
            {
                _numRecords = value;
            }
        }

        /// <summary>
        /// True only if every member set is shareable. With no record sets the loop does not run
        /// and the result is true.
        /// </summary>
        public bool IsShareable
        {
            get
            {
                // All of the recordsets must be shareable
                foreach (DatabaseRecordSet databaseRecordSet in _databaseRecordSets)
                {
                    if (!databaseRecordSet.IsShareable)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Zero-based number of the current combined row, -1 before the first Read. Read increments
        /// it once for each row it returns, and the single-set GoTo paths set it directly.
        /// </summary>
        public int CurrentRecordNumber { get; private set; }

        /// <summary>
        /// Closes every member set in index order. Any later row access depends on what the member
        /// sets do once they are closed.
        /// </summary>
        public void Close()
        {
            foreach (DatabaseRecordSet databaseRecordSet in _databaseRecordSets)
            {
                databaseRecordSet.Close();
            }
        }

        /// <summary>
        /// Passes excludeCount unchanged to each member set, which decides for itself which blob
        /// files to keep.
        /// </summary>
        public void DeleteBlobFiles(int excludeCount)
        {
            foreach (DatabaseRecordSet databaseRecordSet in _databaseRecordSets)
            {
                databaseRecordSet.DeleteBlobFiles(excludeCount);
            }
        }

        /// <summary>
        /// Public wrapper over the private FindField that packs the record set index and the column
        /// number into a FieldKey. On failure fieldKey is null, so callers must check the return
        /// value before using the key.
        /// </summary>
        public bool FindField(FieldName fieldName, out FieldKey fieldKey)
        {
            int databaseNumber, newcolumn;
            if (FindField(fieldName, out databaseNumber, out newcolumn))
            {
                fieldKey = new FieldKey(databaseNumber, newcolumn);
                return true;
            }
            fieldKey = null;
            return false;
        }

        /// <summary>
        /// Turns ErrorCode into user text from the resources, for callers whose HasError is true
        /// because of a code that has no message. If _errorMessage is already set, it is returned
        /// unchanged after an assert. The join codes insert entries of _additionalErrorText by
        /// position; for example, JoinWithSameRecordSet uses entries 0 and 1, and
        /// JoinMismatchedTypes uses entries 0 to 4.
        /// </summary>
        public string FormulateErrorMessage()
        {
            if (!string.IsNullOrEmpty(_errorMessage))
            {
                _log.Assert("FormulateErrorMessage called when a message already exists.");
                return _errorMessage;
            }

            // Read through the property, so a member set's code is used when this object has no
            // code of its own.
            DatabaseErrorCode errorCode = ErrorCode;

            if (errorCode == DatabaseErrorCode.PrimaryRecordSetNotFound)
            {
                return Resources.IDS_Db_Database_Primary_Record_Set_Not_Found;
            }
            if (errorCode == DatabaseErrorCode.MissingConfiguration)
            {
                return Resources.IDS_Db_Database_Configuration_Missing_or_Empty;
            }
            if (errorCode == DatabaseErrorCode.DatabaseConnectionNotFound)
            {
                return Resources.IDS_Db_Database_Connection_Not_Found;
            }
            if (errorCode == DatabaseErrorCode.DatabaseTypeNotFound)
            {
                return Resources.IDS_Db_Database_Database_Type_Not_Found;
            }
            if (errorCode == DatabaseErrorCode.CouldNotCreateDataAdapter)
            {
                return Resources.IDS_Db_Database_Could_Not_Create_Data_Adapter;
            }
            if (errorCode == DatabaseErrorCode.DataAdapterNotCreated)
            {
                return Resources.IDS_Db_Database_Data_Adapter_Not_Created;
            }
            if (errorCode == DatabaseErrorCode.CouldNotCreateDataReader)
            {
                return Resources.IDS_Db_Database_Could_Not_Create_Data_Reader;
            }
            if (errorCode == DatabaseErrorCode.MissingOrIncorrectCredentials)
            {
                return Resources.IDS_Db_Missing_or_incorrect_credentials;
            }
            if (errorCode == DatabaseErrorCode.InvalidJoinFormat)
            {
                return Resources.IDS_Invalid_Join_Format;
            }
            if (errorCode == DatabaseErrorCode.JoinRecordSetNotFound)
            {
                // The codes from here on come from the join conversion, which supplies the detail
                // strings that each format string needs.
                return string.Format(Resources.IDS_RecordSet_Not_Found, _additionalErrorText[0]);
            }
            if (errorCode == DatabaseErrorCode.JoinFieldNotFound)
            {
                return string.Format(Resources.IDS_Field_Not_Found, _additionalErrorText[0]);
            }
            if (errorCode == DatabaseErrorCode.JoinRecordSetNotUsed)
            {
                return string.Format(Resources.IDS_DB_ERRMSG_JOIN_DATABASE_MISSING, _additionalErrorText[0]);
            }
            if (errorCode == DatabaseErrorCode.JoinWithSameRecordSet)
            {
                return string.Format(Resources.IDS_DB_ERRMSG_SAME_JOIN_DATABASE, _additionalErrorText[0], _additionalErrorText[1]);
            }
            if (errorCode == DatabaseErrorCode.JoinDuplicateRows)
            {
                return string.Format(Resources.IDS_DB_ERRMSG_DUPLICATE_JOIN_ROWS_DATABASE, _additionalErrorText[0], _additionalErrorText[1]);
            }
            if (errorCode == DatabaseErrorCode.JoinUnlinkedRow)
            {
                return string.Format(Resources.IDS_DB_ERRMSG_UNLINKED_JOIN_ROW_DATABASE, _additionalErrorText[0]);
            }
            if (errorCode == DatabaseErrorCode.JoinMismatchedTypes)
            {
                return string.Format(Resources.IDS_DB_ERRMSG_MISMATCHED_TYPES_IN_JOIN, _additionalErrorText[0], _additionalErrorText[1], _additionalErrorText[2], _additionalErrorText[3], _additionalErrorText[4]);
            }
            if (errorCode == DatabaseErrorCode.JoinCircularReference)
            {
                return string.Format(Resources.IDS_DB_ERRMSG_CIRCULAR_REFERENCE_DATABASE, _additionalErrorText[0], _additionalErrorText[1]);
            }
            if (errorCode == DatabaseErrorCode.InvalidQueryPromptValue)
            {
                return Resources.Empty_Query_Value_With_Numeric_Field;
            }

            // Codes not listed above, including None, end here with an assert and an empty string.
            _log.Assert("Unknown error code.");
            return "";
        }

        /// <summary>
        /// Returns one of the detail strings behind the current join error. An out-of-range index
        /// asserts and yields an empty string instead of throwing.
        /// </summary>
        public string GetAdditionalErrorText(int index)
        {
            int numExtra = _additionalErrorText.Count;
            if (0 > index || index >= numExtra)
            {
                _log.Assert("index out of range");
                return string.Empty;
            }
            return _additionalErrorText[index];
        }

        /// <summary>
        /// Maps an absolute column to its raw database name rather than its alias. The column is
        /// checked against NumColumns first, so out-of-range input returns null after an assert.
        /// </summary>
        public FieldName GetRawColumnName(int column)
        {
            if (0 > column || column >= NumColumns)
            {
                // invalid input
                _log.Assert("invalid inputs");
                return null;
            }
            
            if (_databaseRecordSets.Count == 1)  // this is the strandard implementation for when there is just one database
            {
                // With a single set, absolute and local column numbers are the same, so the set's
                // own numbering is used directly.
                return _databaseRecordSets[0].GetRawColumnName(column);
            }
            // here there are multiple databases

            if (_databaseRecordSets.Count == 0)
            {
                return null;
            }
            int databaseNumber, newcolumn;
            // With several sets the absolute column is split into a set index and a local column;
            // GetDatabaseAndColumnFromAbsoluteColumn does the arithmetic.
            if (GetDatabaseAndColumnFromAbsoluteColumn(column, out databaseNumber, out newcolumn))
            {
                return _databaseRecordSets[databaseNumber].GetRawColumnName(newcolumn);
            }
            _log.Assert("GetDatabaseAndColumnFromAbsoluteColumn failure");
            return null;
        }

        /// <summary>
        /// Same mapping as GetRawColumnName but returns the user-facing name. There is no range
        /// check up front: with several sets an out-of-range column ends in the assert and null,
        /// while with one set the member set handles it.
        /// </summary>
        public FieldName GetColumnName(int column)
        {
            if (_databaseRecordSets.Count == 1)  // this is the strandard implementation for when there is just one database
            {
                return _databaseRecordSets[0].GetColumnName(column);
            }
            // here there are multiple databases

            if (_databaseRecordSets.Count == 0)
            {
                return null;
            }
            int databaseNumber, newcolumn;
            if (GetDatabaseAndColumnFromAbsoluteColumn(column, out databaseNumber, out newcolumn))
            {
                return _databaseRecordSets[databaseNumber].GetColumnName(newcolumn);
            }
            _log.Assert("GetDatabaseAndColumnFromAbsoluteColumn failure");
            return null;
        }

        /// <summary>
        /// Returns the type of an absolute column. When the column cannot be mapped, DbType.String
        /// is returned after an assert, so callers can still treat the value as text.
        /// </summary>
        public DbType GetColumnType(int column)
        {
            if (_databaseRecordSets.Count == 1)  // this is the strandard implementation for when there is just one database
            {
                return _databaseRecordSets[0].GetColumnType(column);
            }

            // here there are multiple databases
            int databaseNumber, newcolumn;
            // A negative or too-large column fails this split and falls through to the fallback
            // type.
            if (GetDatabaseAndColumnFromAbsoluteColumn(column, out databaseNumber, out newcolumn))
            {
                return _databaseRecordSets[databaseNumber].GetColumnType(newcolumn);
            }
            _log.Assert("GetDatabaseAndColumnFromAbsoluteColumn failure");
            return DbType.String;       // return the safest type
        }

        /// <summary>
        /// All fields with their aliases, unsorted, in set order and then column order, with
        /// duplicates removed.
        /// </summary>
        public List<FieldName> GetFieldNames()
        {
            const GetFieldOption getFieldOptions = GetFieldOption.AllFields;
            return GetFieldNames(getFieldOptions);
        }

        /// <summary>
        /// The caller's int is read as further GetFieldOption bits and Sort is always added. For
        /// example, 16 (RawNames) becomes 24, meaning sorted raw names.
        /// </summary>
        public List<FieldName> GetSortedFieldNames(int getFieldNamesType)
        {
            GetFieldOption getFieldOptions = GetFieldOption.Sort | (GetFieldOption)getFieldNamesType;
            return GetFieldNames(getFieldOptions);
        }

        /// <summary>
        /// Integer overload for callers that pass the flag bits as a number. The value is cast
        /// without validation, and bits that the tests below do not check have no effect.
        /// </summary>
        public List<FieldName> GetFieldNames(int getFieldOptions)
        {
            return GetFieldNames((GetFieldOption)getFieldOptions);
        }

        /// <summary>
        /// Collects names from every set in order, filters them by the blob flags, decides how much
        /// of each name is relevant for display, optionally sorts, and removes duplicates. The
        /// relevant part is RecordSet when there are several sets, Table when one set yields fields
        /// from more than one table, and Column otherwise. Sorting compares only the levels
        /// selected by that same rule.
        /// </summary>
        public List<FieldName> GetFieldNames(GetFieldOption getFieldOptions)
        {
            List<FieldName> fieldNames = new List<FieldName>();
            FieldName prevFn = null;
            // True whenever more than one record set exists. It selects names qualified by record
            // set and a sort by record set, then table, then column.
            bool allMemberOfSingleRecordSet = _databaseRecordSets.Count > 1;
            // With a single set, this becomes true when two consecutive kept fields have different
            // table names, and once set it stays set.
            bool prevSameTable = false;
            foreach (DatabaseRecordSet drs in _databaseRecordSets)
            {
                for (int i = 0; i < drs.NumColumns; i++)
                {
                    FieldName fn;
                    // RawNames selects database names instead of aliases, and the choice applies
                    // to every field.
                    if ((getFieldOptions & GetFieldOption.RawNames) == GetFieldOption.RawNames)
                    {
                        fn = drs.GetRawColumnName(i);
                    }
                    else
                    {
                        fn = drs.GetColumnName(i);
                    }
                    // A missing name is skipped with an assert, so the result can be shorter than
                    // NumColumns.
                    if (fn == null)
                    {
                        _log.Assert("null fieldName");
                        continue;
                    }

                    // Blob / NonBlob
                    if ((getFieldOptions & (GetFieldOption.BlobOnly | GetFieldOption.NonBlobOnly)) != 0)
                    {
                        // Worked example: with options BlobOnly (1), a blob field gives
                        // blobability 1, and 1 & 1 == 1 keeps it; a non-blob gives 2, and 1 & 2 ==
                        // 0 drops it.
                        var blobability = drs.IsFieldBlob(i) ? GetFieldOption.BlobOnly : GetFieldOption.NonBlobOnly;
                        if ((getFieldOptions & blobability) != blobability)
                        {
                            continue;
                        }
                    }

                    // Optional Sort and join check
                    if (prevFn != null && !allMemberOfSingleRecordSet && !prevSameTable && fn.TableName != prevFn.TableName)
                    {
                        // The comparison is only against the previous kept field, so fields
                        // dropped by the blob filter do not count toward a table change.
                        prevSameTable = true;
                    }

                    fieldNames.Add(fn);
                    prevFn = fn;
                }
            }
            Seagull.Data.Core.RelevantFieldNamePart relevancyPart;
            // Sort is tested on its own bit, so it combines with any other flag.
            bool sort = (getFieldOptions & GetFieldOption.Sort) != 0;
            if (allMemberOfSingleRecordSet)
            {
                relevancyPart = Seagull.Data.Core.RelevantFieldNamePart.RecordSet;
                if (sort)
                {
                    // Orders by record set name, then table, then column, using culture-sensitive
                    // string CompareTo.
                    fieldNames.Sort((fn1, fn2) =>
                    {
                        int rs = fn1.RecordSetName.CompareTo(fn2.RecordSetName);
                        if (rs != 0)
                        {
                            return rs;
                        }
                        int table = fn1.TableName.CompareTo(fn2.TableName);
                        return table != 0 ? table : fn1.ColumnName.CompareTo(fn2.ColumnName);
                    });
                }
            }
            else if (prevSameTable)
            {
                relevancyPart = Seagull.Data.Core.RelevantFieldNamePart.Table;
                if (sort)
                {
                    // A single set that spans several tables is ordered by table and then by
                    // column.
                    fieldNames.Sort((fn1, fn2) =>
                    {
                        int table = fn1.TableName.CompareTo(fn2.TableName);
                        return table != 0 ? table : fn1.ColumnName.CompareTo(fn2.ColumnName);
                    });
                }
            }
            else
            {
                relevancyPart = Seagull.Data.Core.RelevantFieldNamePart.Column;
                if (sort)
                {
                    // For a single set with a single table, the column name alone orders the
                    // fields.
                    fieldNames.Sort((fn1, fn2) => fn1.ColumnName.CompareTo(fn2.ColumnName));
                }
            }
            // RelevantPart is written onto the FieldName objects that the member sets returned,
            // after sorting, so every name in the list carries the same part.
            foreach (var fn in fieldNames)
            {
                fn.RelevantPart = relevancyPart;
            }
            // Distinct relies on FieldName's own equality, so what counts as a duplicate is
            // defined there.
            return fieldNames.Distinct().ToList();
        }

        /// <summary>
        /// Reads the current row's value for a FieldKey from its member set. Any exception,
        /// including a bad DatabaseNumber index, is logged with an assert and turned into an empty
        /// string, so callers see a failure as an empty value.
        /// </summary>
        public void GetString(FieldKey fieldKey, out string data)
        {
            try
            {
                _databaseRecordSets[fieldKey.DatabaseNumber].GetString(fieldKey.ColumnNumber, out data);
            }
            catch (Exception ex)
            {
                _log.Assert(ex.FlattenMessage());
                data = "";
            }
        }

        /// <summary>
        /// Builds an empty DataTable with one string column per field from GetFieldNames. It stores
        /// each field's resolved FieldKey on the FieldName, so that ReadNextRow and ToDataSet can
        /// read values by key. fields is null when there are no record sets, and the table is null
        /// when there are no fields or a field cannot be found.
        /// </summary>
        public DataTable GetSchema(out List<FieldName> fields)
        {
            fields = null;
            if (_databaseRecordSets == null || _databaseRecordSets.Count < 1)
            {
                return null;
            }
            // Unsorted alias names; their order becomes the column order of the table.
            fields = GetFieldNames();
            if (fields == null || fields.Count == 0)
            {
                _log.Assert("no fields in schema");
                return null;
            }

            DataTable schemaTable = new DataTable();
            foreach (var fieldName in fields)
            {
                FieldKey fieldKey;
                if (!FindField(fieldName, out fieldKey) || fieldKey == null)
                {
                    _log.Assert("field not found");
                    return null;
                }
                // The key is kept on the name object itself, so callers must pass these same
                // objects to ReadNextRow.
                fieldName.FieldKey = fieldKey;
                // Column names come from FieldName.ToString, and DataTable throws
                // DuplicateNameException for a second column with the same name.
                schemaTable.Columns.Add(fieldName.ToString(), typeof(string));
            }
            return schemaTable;
        }

        /// <summary>
        /// Advances one row with Read and fills a new row of schemaTable, taking column i from
        /// sortedFields[i].FieldKey. The FieldKeys must have been set by GetSchema. A column count
        /// mismatch returns null before anything is read.
        /// </summary>
        public DataRow ReadNextRow(DataTable schemaTable, List<FieldName> sortedFields)
        {
            if (schemaTable == null || schemaTable.Columns.Count < 1 ||
                sortedFields == null || sortedFields.Count < 1 ||
                schemaTable.Columns.Count != sortedFields.Count)
            {
                _log.Assert("bad inputs to ReadNextRow");
                return null;
            }
            
            if (!Read())
            {
                return null;
            }

            // NewRow creates a row with the table's schema but does not add it, so the caller
            // decides whether it goes into schemaTable.Rows.
            var row = schemaTable.NewRow();
            for (int i = 0; i < schemaTable.Columns.Count; i++)
            {
                string value;
                // GetString catches its own errors, so a failing field gives an empty cell and the
                // row is still returned.
                GetString(sortedFields[i].FieldKey, out value);
                row[i] = value;
            }
            return row;
        }

        /// <summary>
        /// Moves to the last row. A single set moves itself and its position is copied. With
        /// several sets, every remaining row is read forward, and the row count is recorded from
        /// the final position.
        /// </summary>
        public bool GoToLastRecord()
        {
            if (_databaseRecordSets.Count == 0)
            {
                return false;
            }
            else if (_databaseRecordSets.Count == 1)  // this is the strandard implementation for when there is just one recordset
            {
                bool rv = _databaseRecordSets[0].GoToLastRecord();
                // Copies the member set's position, so CurrentRecordNumber matches the set that
                // actually moved.
                CurrentRecordNumber = _databaseRecordSets[0].CurrentRecordNumber;
                return rv;
            }

            // here there are multiple recordsets
            if (CurrentRecordNumber != -1)
            {
                _log.Assert("code not implemented");
                // not yet sure how to make backwards progress
            }
            // Read returns false after the last combined row without changing CurrentRecordNumber,
            // so it then still holds the last row's index.
            while (Read())
            {}
            // Example: reading rows 0 to 4 leaves CurrentRecordNumber at 4 and sets _numRecords to
            // 5; starting from -1 with no rows, the count is 0.
            _numRecords = CurrentRecordNumber + 1;
            return true;           
        }

        /// <summary>
        /// Moves to a zero-based row. A single set is moved directly. With several sets, the join
        /// is read forward from the current row, and a run past the end records the row count in
        /// _numRecords while it is still unknown.
        /// </summary>
        public bool GoToRecord(int recordNumber)
        {
            // Handle the simple cases
            if (_databaseRecordSets.Count == 1)  // this is the strandard implementation for when there is just one database
            {
                CurrentRecordNumber = recordNumber;
                return _databaseRecordSets[0].GoToRecord(recordNumber);
            }


            // the following code requires recordNumber to be positive
            // however, at this time it is never called with a negative recordNumber

            if (recordNumber == CurrentRecordNumber)
            {
                return true;
            }

            // Row 0 resets the position to -1, so Read takes its first-entry path, and then reads
            // once.
            if (recordNumber == 0)
            {
                // This assumes that _CurrentRecordNumber is positive to requires that _CurrentRecordNumber is not negative
                CurrentRecordNumber = -1;
                if (!Read())
                {
                    return false;
                }
            }
            // Move forward
            else if (CurrentRecordNumber <= recordNumber)
            {
                // Example: going from row 2 to row 5 reads three times. If Read fails while the
                // position is at row 3, _numRecords becomes 4. Starting from -1 also takes this
                // branch for any positive target.
                do
                {
                    if (!Read())
                    {
                        if (_numRecords == -1)
                        {
                            // remember that CurrentRecordNumber was too large
                            _numRecords = CurrentRecordNumber + 1;
                        }
                        return false;
                    }
                } while (CurrentRecordNumber != recordNumber);
            }
            // Move backward
            else if (CurrentRecordNumber > recordNumber)
            {
                do
                {
                    _log.Assert("code not implemented");
                    // We are currently not able to patch this up in multi-database scenarios
                    // This assumes _CurrentRecordNumber is not negative, which it is currently not allowed to be
                    CurrentRecordNumber--;
                } while (CurrentRecordNumber > recordNumber);
            }
            return true;		    		
        }

        /// <summary>
        /// Checks the key against the set list and that set's column count before asking the set.
        /// An invalid key asserts and reports false.
        /// </summary>
        public bool IsFieldBlob(FieldKey fieldKey)
        {
            if (!IsFieldKeyValid(fieldKey))
            {
                _log.Assert("fieldKey not found");
                return false;
            }
            return _databaseRecordSets[fieldKey.DatabaseNumber].IsFieldBlob(fieldKey.ColumnNumber);
        }

        /// <summary>
        /// Absolute column version. A column that cannot be mapped, including a negative one, gives
        /// false, because &amp;&amp; skips the member call.
        /// </summary>
        public bool IsFieldBlob(int column)
        {
            int databaseNumber, newColumnNumber;
            return GetDatabaseAndColumnFromAbsoluteColumn(column, out databaseNumber, out newColumnNumber)
                && _databaseRecordSets[databaseNumber].IsFieldBlob(newColumnNumber);
        }

        /// <summary>
        /// Any recorded error makes this return false before the lookup, and a name that is not
        /// found also yields false.
        /// </summary>
        public bool IsFieldBlob(FieldName fieldName)
        {
            if (HasError)
            {
                return false;
            }
            
            int databaseNumber, fieldNumber;
            if (!FindField(fieldName, out databaseNumber, out fieldNumber))
            {
                return false;
            }
            return IsFieldBlob(new FieldKey(databaseNumber, fieldNumber));
        }

        // Returns whether another record was read.
        public bool Read()
        {
            // With one set, Read forwards the call and counts the row. With several sets it runs a
            // nested-loop join over _multiDatabaseJoinRowInfoList. Here index is the join step
            // being matched; each step compares its current left value with successive rows of its
            // right set. A match moves one step inward, and an exhausted right set moves one step
            // outward.
            bool rv;

            // DatabaseNumber 0 is the primary one
            if (_databaseRecordSets.Count == 1)
            {
                rv = _databaseRecordSets[0].Read();
                if (rv == true)
                {
                    // The count moves only when a row was read, so after the last row it still
                    // names that row.
                    CurrentRecordNumber++;
                }

                return rv;
            }
            
            // the rest of the function is for whenever there are multiple databases
            int index = CurrentRecordNumber == -1 ? 0 : _multiDatabaseJoinRowInfoList.Count - 1;

            // Only the first call advances the outermost left set here; for later rows it is
            // advanced in the index < 0 branch below.
            if (CurrentRecordNumber == -1)
            {
                // This is the initial entry into the function
                if (!_multiDatabaseJoinRowInfoList[index].LeftRecordSet.Read())
                {
                    return false;
                }
            }

            // The left value of the current step is loaded here and reloaded whenever index moves
            // to a different step.
            string leftData;
            _multiDatabaseJoinRowInfoList[index].LeftRecordSet.GetString(
                    _multiDatabaseJoinRowInfoList[index].LeftFieldNumber, out leftData);
            string rightData;

            try
            {
                while (true)
                {
                    // This ugly if statement deals with the scenario in which the index gets decremented all the way to the beginning
                    // there are several instances elsewhere in the function where we also have to be aware of this possiblity
                    if (index < 0)
                    {
                        // Every combination under the current outer row is used up. The outermost
                        // left set moves to its next row, and step 0's right set is rewound so it
                        // is scanned again from the start.
                        index = 0;
                        // Advance the database one row if possible
                        if (!_multiDatabaseJoinRowInfoList[index].LeftRecordSet.Read())
                        {
                            return false;   // no more records
                        }
                        _multiDatabaseJoinRowInfoList[index].LeftRecordSet.GetString(
                                _multiDatabaseJoinRowInfoList[index].LeftFieldNumber, out leftData);

                        // re-initialize the right column
                        _multiDatabaseJoinRowInfoList[index].RightRecordSet.ResetToBeginning();
                    }

                    // Worked example with one step, left keys 1,2 and right keys 2,1: the first
                    // call reads left 1, tries right 2 (no match), then right 1 (match), and
                    // returns row 0. The next call resumes at step 0, finds the right set
                    // exhausted, drops index to -1, moves left to 2, rewinds right and matches 2,
                    // giving row 1. A third call finds right 1 unmatched, right exhausted and left
                    // exhausted, so it returns false.
                    if (!_multiDatabaseJoinRowInfoList[index].RightRecordSet.Read())
                    {
                        // This step's right set is used up for the current left value, so the loop
                        // goes back to the previous step and tries that step's next right row.
                        index--;
                        if (index >= 0)
                        {
                            _multiDatabaseJoinRowInfoList[index].LeftRecordSet.GetString(
                                    _multiDatabaseJoinRowInfoList[index].LeftFieldNumber, out leftData);
                        }
                    }
                    else
                    {
                        _multiDatabaseJoinRowInfoList[index].RightRecordSet.GetString(
                                _multiDatabaseJoinRowInfoList[index].RightFieldNumber, out rightData);
                        // CompareData applies the step's operator and types. A false result just
                        // loops on to the next right row.
                        if (CompareData(leftData, rightData, _multiDatabaseJoinRowInfoList[index]))
                        {
                            // success!
                            index++;
                            // Every step matched for the current combination of rows, which counts
                            // as one combined row.
                            if (index == _multiDatabaseJoinRowInfoList.Count)
                            {
                                CurrentRecordNumber++;
                                // The position advances only here, once for each combined row
                                // returned.
                                return true;
                            }
                            else
                            {
                                // initialize the right database, since we are changing databases
                                _multiDatabaseJoinRowInfoList[index].RightRecordSet.ResetToBeginning();

                                _multiDatabaseJoinRowInfoList[index].LeftRecordSet.GetString(
                                        _multiDatabaseJoinRowInfoList[index].LeftFieldNumber, out leftData);
                            }
                        }
                        // here the data doesn't match; we will continue
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception from any member set stops the read, is logged and becomes
                // ErrorMessage. HasError then turns true, while the caller sees false as though
                // the data had ended.
                _log.Assert(ex.FlattenMessage());
                ErrorMessage = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Forwards to every member set in index order.
        /// </summary>
        public void ReleaseBlobFiles()
        {
            foreach (DatabaseRecordSet databaseRecordSet in _databaseRecordSets)
            {
                databaseRecordSet.ReleaseBlobFiles();
            }
        }

        /// <summary>
        /// Returns the first non-null resolution in record set order, so when several sets can
        /// resolve the same string the earliest set wins. Returns null if no set resolves it.
        /// </summary>
        public FieldName ResolveFieldName(string fieldNameString)
        {
            foreach (DatabaseRecordSet databaseRecordSet in _databaseRecordSets)
            {
                FieldName fieldName = databaseRecordSet.ResolveFieldName(fieldNameString);
                if (fieldName != null)
                {
                    return fieldName;
                }
            }
            return null;
        }

        /// <summary>
        /// Reads rows from the current position with Read and loads them into the schema table from
        /// GetSchema, each value as a string fetched by its FieldKey. The limit is checked after
        /// each row, so up to maxRows rows are loaded, and a maxRows of zero or less still loads
        /// one row when one is available.
        /// </summary>
        public DataSet ToDataSet(int maxRows)
        {
            List<FieldName> fields = null;
            DataTable schema = GetSchema(out fields);
            if (fields == null)
            {
                return null;
            }
            if (fields.Count < 1)
            {
                _log.Assert("no fields");
                return null;
            }

            // The keys are copied into an array once, so the row loop does not go through the
            // FieldName objects for every value.
            FieldKey[] keys = new FieldKey[fields.Count];
            for (int i = 0; i < fields.Count; i++)
            {
                keys[i] = fields[i].FieldKey;
            }

            DataSet dataSet = new DataSet();
            dataSet.Tables.Add(schema);
            // BeginLoadData suspends notifications, index maintenance and constraints until
            // EndLoadData, which speeds up loading many rows.
            schema.BeginLoadData();

            // One buffer is reused for every row. LoadDataRow copies the values into the new row,
            // so the next pass can overwrite the buffer.
            object[] values = new object[keys.Length];
            string strValue;
            int numRows = 0;
            do 
            {
                if (!Read())
                {
                    break;
                }
                
                for (int i = 0; i < keys.Length; i++)
                {
                    GetString(keys[i], out strValue);
                    values[i] = strValue;
                }
                // With acceptChanges set to true, the new rows are marked Unchanged rather than
                // Added. Because the table has no primary key, each call adds a new row.
                schema.LoadDataRow(values, true);
                numRows++;
            } while (numRows < maxRows);

            schema.EndLoadData();

            return dataSet;
        }

        /// <summary>
        /// Reads all remaining rows; int.MaxValue serves as the row limit.
        /// </summary>
        public DataSet ToDataSet()
        {
            return ToDataSet(int.MaxValue);
        }

        /// <summary>
        /// Direct access to a member set by its position, which matches FieldKey.DatabaseNumber.
        /// Out-of-range indexes give null.
        /// </summary>
        public DatabaseRecordSet GetDatabaseRecordSet(int index)
        {
            if (index < 0 || index >= _databaseRecordSets.Count)
            {
                return null;
            }
            return _databaseRecordSets[index];
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Evaluates one join condition between a left value and a right value held as strings.
        /// When the types allow it, both are parsed as numbers and compared with the operator.
        /// Otherwise, or when parsing fails, control falls through to the string comparison at the
        /// end.
        /// </summary>
        private bool CompareData(
                            string string1In,
                            string string2In,
                            MultiDatabaseJoinRowInfo multiDatabaseJoinRowInfo)
        {
            DbType leftDbType = multiDatabaseJoinRowInfo.LeftDbType;
            DbType rightDbType = multiDatabaseJoinRowInfo.RightDbType;

            DbOperator op = multiDatabaseJoinRowInfo.Operator;

            string string1, string2;

            // If only the right side is numeric, the sides are swapped so the numeric type drives
            // the dispatch below, and ordering operators are mirrored to keep their meaning.
            // Example: left String "5" < right Int32 "10" becomes Int32 "10" > String "5", which
            // parses both as long and gives true, matching 5 < 10.
            if (leftDbType != rightDbType && (!leftDbType.IsNumeric() && rightDbType.IsNumeric()))
            {
                // swap the two
                string1 = string2In;
                string2 = string1In;

                DbType temp = leftDbType;
                leftDbType = rightDbType;
                rightDbType = temp;

                // we have to swap the operator, since we have swapped the two values

                if (op == DbOperator.LessThan)
                {
                    op = DbOperator.GreaterThan;
                }
                else if (op == DbOperator.GreaterThan)
                {
                    op = DbOperator.LessThan;
                }
                else if (op == DbOperator.LessThanOrEqual)
                {
                    op = DbOperator.GreaterThanOrEqual;
                }
                else if (op == DbOperator.GreaterThanOrEqual)
                {
                    op = DbOperator.LessThanOrEqual;
                }
            }
            else
            {
                // do not swap the two
                string1 = string1In;
                string2 = string2In;
            }

            // The outer switch on the left type chooses how string1 is parsed, and the inner
            // switch on the right type chooses how string2 is parsed. A failed parse or an
            // unhandled combination of types breaks out to the string comparison at the end.
            if (leftDbType.IsNumeric())
            {
                switch (leftDbType)
                {
                    case DbType.Int16:
                    case DbType.Int32:
                    case DbType.Int64:
                    case DbType.UInt16:
                    case DbType.UInt32:
                    case DbType.VarNumeric:  // For some reason, MySql Read() returns data typed as VarNumeric irrespective of what the table format says
                    {
                        // Integer left values are parsed as long. Int16, Int32, UInt16 and UInt32
                        // values all fit in a long, so one parse covers every type listed.
                        long leftValue;
                        if (long.TryParse(string1, out leftValue))
                        {
                            switch (rightDbType)
                            {
                                case DbType.Int16:
                                case DbType.Int32:
                                case DbType.Int64:
                                case DbType.UInt16:
                                case DbType.UInt32:
                                case DbType.VarNumeric:  // For some reason, MySql Read() returns data typed as VarNumeric irrespective of what the table format says
                                {
                                    long rightValue;
                                    if (long.TryParse(string2, out rightValue))
                                    {
                                        switch (op)
                                        {
                                            case DbOperator.Equal:
                                                return leftValue == rightValue;
                                            case DbOperator.NotEqual:
                                                return leftValue != rightValue;
                                            case DbOperator.LessThan:
                                                return leftValue < rightValue;
                                            case DbOperator.GreaterThan:
                                                return leftValue > rightValue;
                                            case DbOperator.LessThanOrEqual:
                                                return leftValue <= rightValue;
                                            case DbOperator.GreaterThanOrEqual:
                                                return leftValue >= rightValue;
                                        }
                                    }
                                    break;
                                }
                                // Mixed comparisons rely on C# implicit widening: long converts to
                                // decimal here and to double in the Double case, so for example 3
                                // against "3.0" is Equal.
                                case DbType.Decimal:
                                {
                                    decimal rightValue;
                                    if (decimal.TryParse(string2, out rightValue))
                                    {
                                        switch (op)
                                        {
                                            case DbOperator.Equal:
                                                return leftValue == rightValue;
                                            case DbOperator.NotEqual:
                                                return leftValue != rightValue;
                                            case DbOperator.LessThan:
                                                return leftValue < rightValue;
                                            case DbOperator.GreaterThan:
                                                return leftValue > rightValue;
                                            case DbOperator.LessThanOrEqual:
                                                return leftValue <= rightValue;
                                            case DbOperator.GreaterThanOrEqual:
                                                return leftValue >= rightValue;
                                        }
                                    }
                                    break;
                                }
                                case DbType.Double:
                                case DbType.Single:
                                {
                                    double rightValue;
                                    if (double.TryParse(string2, out rightValue))
                                    {
                                        switch (op)
                                        {
                                            case DbOperator.Equal:
                                                return leftValue == rightValue;
                                            case DbOperator.NotEqual:
                                                return leftValue != rightValue;
                                            case DbOperator.LessThan:
                                                return leftValue < rightValue;
                                            case DbOperator.GreaterThan:
                                                return leftValue > rightValue;
                                            case DbOperator.LessThanOrEqual:
                                                return leftValue <= rightValue;
                                            case DbOperator.GreaterThanOrEqual:
                                                return leftValue >= rightValue;
                                        }
                                    }
                                    break;
                                }
                                case DbType.UInt64:
                                {
                                    ulong rightValue;
                                    if (ulong.TryParse(string2, out rightValue))
                                    {
                                        // A right value above long.MaxValue cannot equal any long.
                                        // The left value is replaced by 0 and the right by 1,
                                        // which makes Equal false and NotEqual true.
                                        if (rightValue > (1ul<<63)-1)
                                        {
                                            // clearly different
                                            leftValue = 0;
                                        }

                                        long rightValue2 = rightValue > (1ul<<63)-1 ? 1 : (long)rightValue;

                                        switch (op)
                                        {
                                            case DbOperator.Equal:
                                                return leftValue == rightValue2;
                                            case DbOperator.NotEqual:
                                                return leftValue != rightValue2;
                                            case DbOperator.LessThan:
                                                return leftValue < rightValue2;
                                            case DbOperator.GreaterThan:
                                                return leftValue > rightValue2;
                                            case DbOperator.LessThanOrEqual:
                                                return leftValue <= rightValue2;
                                            case DbOperator.GreaterThanOrEqual:
                                                return leftValue >= rightValue2;
                                        }
                                    }
                                    break;
                                }
                                // Other right types, text columns included, are tried as long
                                // first and then as double, so a right value such as "2.5" still
                                // compares numerically.
                                default:
                                {
                                    long rightValue;
                                    if (long.TryParse(string2, out rightValue))
                                    {
                                        switch (op)
                                        {
                                            case DbOperator.Equal:
                                                return leftValue == rightValue;
                                            case DbOperator.NotEqual:
                                                return leftValue != rightValue;
                                            case DbOperator.LessThan:
                                                return leftValue < rightValue;
                                            case DbOperator.GreaterThan:
                                                return leftValue > rightValue;
                                            case DbOperator.LessThanOrEqual:
                                                return leftValue <= rightValue;
                                            case DbOperator.GreaterThanOrEqual:
                                                return leftValue >= rightValue;
                                        }
                                    }
                                    else
                                    {
                                        double rightValue2;
                                        if (double.TryParse(string2, out rightValue2))
                                        {
                                            switch (op)
                                            {
                                                case DbOperator.Equal:
                                                    return leftValue == rightValue2;
                                                case DbOperator.NotEqual:
                                                    return leftValue != rightValue2;
                                                case DbOperator.LessThan:
                                                    return leftValue < rightValue2;
                                                case DbOperator.GreaterThan:
                                                    return leftValue > rightValue2;
                                                case DbOperator.LessThanOrEqual:
                                                    return leftValue <= rightValue2;
                                                case DbOperator.GreaterThanOrEqual:
                                                    return leftValue >= rightValue2;
                                            }
                                        }
                                    }
                                    break;
                                }
                            }
                        }
                        break;
                    }
                    // For a Decimal left, Decimal and Single right values are parsed as decimal,
                    // UInt64 as ulong, and integer and other types as long. A Double right breaks
                    // out to the string comparison.
                    case DbType.Decimal:
                    {
                        decimal leftValue;
                        if (decimal.TryParse(string1, out leftValue))
                        {
                            switch (rightDbType)
                            {
                                case DbType.Decimal:
                                case DbType.Single:
                                {
                                    decimal rightValue;
                                    if (decimal.TryParse(string2, out rightValue))
                                    {
                                        switch (op)
                                        {
                                            case DbOperator.Equal:
                                                return leftValue == rightValue;
                                            case DbOperator.NotEqual:
                                                return leftValue != rightValue;
                                            case DbOperator.LessThan:
                                                return leftValue < rightValue;
                                            case DbOperator.GreaterThan:
                                                return leftValue > rightValue;
                                            case DbOperator.LessThanOrEqual:
                                                return leftValue <= rightValue;
                                            case DbOperator.GreaterThanOrEqual:
                                                return leftValue >= rightValue;
                                        }
                                    }
                                    break;
                                }
                                // Decimal against Double is not parsed; it goes to the string
                                // comparison after the data-type assert.
                                case DbType.Double:
                                    break;
                                case DbType.Int16:
                                case DbType.Int32:
                                case DbType.Int64:
                                default:
                                {
                                    long rightValue;
                                    if (long.TryParse(string2, out rightValue))
                                    {
                                        switch (op)
                                        {
                                            case DbOperator.Equal:
                                                return leftValue == rightValue;
                                            case DbOperator.NotEqual:
                                                return leftValue != rightValue;
                                            case DbOperator.LessThan:
                                                return leftValue < rightValue;
                                            case DbOperator.GreaterThan:
                                                return leftValue > rightValue;
                                            case DbOperator.LessThanOrEqual:
                                                return leftValue <= rightValue;
                                            case DbOperator.GreaterThanOrEqual:
                                                return leftValue >= rightValue;
                                        }
                                    }
                                    break;
                                }
                                case DbType.UInt64:
                                {
                                    ulong rightValue;
                                    if (ulong.TryParse(string2, out rightValue))
                                    {
                                        switch (op)
                                        {
                                            case DbOperator.Equal:
                                                return leftValue == rightValue;
                                            case DbOperator.NotEqual:
                                                return leftValue != rightValue;
                                            case DbOperator.LessThan:
                                                return leftValue < rightValue;
                                            case DbOperator.GreaterThan:
                                                return leftValue > rightValue;
                                            case DbOperator.LessThanOrEqual:
                                                return leftValue <= rightValue;
                                            case DbOperator.GreaterThanOrEqual:
                                                return leftValue >= rightValue;
                                        }
                                    }
                                    break;
                                }
                            }
                        }
                        break;
                    }
                    // For a Double or Single left, Double and Single right values are parsed as
                    // double, UInt64 as ulong, and integer and other types as long widened to
                    // double. A Decimal right breaks out to the string comparison.
                    case DbType.Double:
                    case DbType.Single:
                    {
                        double leftValue;
                        if (double.TryParse(string1, out leftValue))
                        {
                            switch (rightDbType)
                            {
                                case DbType.Double:
                                case DbType.Single:
                                {
                                    double rightValue;
                                    if (double.TryParse(string2, out rightValue))
                                    {
                                        switch (op)
                                        {
                                            case DbOperator.Equal:
                                                return leftValue == rightValue;
                                            case DbOperator.NotEqual:
                                                return leftValue != rightValue;
                                            case DbOperator.LessThan:
                                                return leftValue < rightValue;
                                            case DbOperator.GreaterThan:
                                                return leftValue > rightValue;
                                            case DbOperator.LessThanOrEqual:
                                                return leftValue <= rightValue;
                                            case DbOperator.GreaterThanOrEqual:
                                                return leftValue >= rightValue;
                                        }
                                    }
                                    break;
                                }
                                case DbType.Decimal:
                                    break;
                                case DbType.Int16:
                                case DbType.Int32:
                                case DbType.Int64:
                                default:
                                {
                                    long rightValue;
                                    if (long.TryParse(string2, out rightValue))
                                    {
                                        switch (op)
                                        {
                                            case DbOperator.Equal:
                                                return leftValue == rightValue;
                                            case DbOperator.NotEqual:
                                                return leftValue != rightValue;
                                            case DbOperator.LessThan:
                                                return leftValue < rightValue;
                                            case DbOperator.GreaterThan:
                                                return leftValue > rightValue;
                                            case DbOperator.LessThanOrEqual:
                                                return leftValue <= rightValue;
                                            case DbOperator.GreaterThanOrEqual:
                                                return leftValue >= rightValue;
                                        }
                                    }
                                    break;
                                }
                                case DbType.UInt64:
                                {
                                    ulong rightValue;
                                    if (ulong.TryParse(string2, out rightValue))
                                    {
                                        switch (op)
                                        {
                                            case DbOperator.Equal:
                                                return leftValue == rightValue;
                                            case DbOperator.NotEqual:
                                                return leftValue != rightValue;
                                            case DbOperator.LessThan:
                                                return leftValue < rightValue;
                                            case DbOperator.GreaterThan:
                                                return leftValue > rightValue;
                                            case DbOperator.LessThanOrEqual:
                                                return leftValue <= rightValue;
                                            case DbOperator.GreaterThanOrEqual:
                                                return leftValue >= rightValue;
                                        }
                                    }
                                    break;
                                }
                            }
                        }
                        break;
                    }
                    // For a UInt64 left, the value is parsed as ulong, and the right side is
                    // parsed as decimal, double, long or ulong according to its type.
                    case DbType.UInt64:
                    {
                        ulong leftValue;
                        if (ulong.TryParse(string1, out leftValue))
                        {
                            switch (rightDbType)
                            {
                                case DbType.Decimal:
                                {
                                    decimal rightValue;
                                    if (decimal.TryParse(string2, out rightValue))
                                    {
                                        switch (op)
                                        {
                                            case DbOperator.Equal:
                                                return leftValue == rightValue;
                                            case DbOperator.NotEqual:
                                                return leftValue != rightValue;
                                            case DbOperator.LessThan:
                                                return leftValue < rightValue;
                                            case DbOperator.GreaterThan:
                                                return leftValue > rightValue;
                                            case DbOperator.LessThanOrEqual:
                                                return leftValue <= rightValue;
                                            case DbOperator.GreaterThanOrEqual:
                                                return leftValue >= rightValue;
                                        }
                                    }
                                    break;
                                }
                                case DbType.Double:
                                case DbType.Single:
                                {
                                    double rightValue;
                                    if (double.TryParse(string2, out rightValue))
                                    {
                                        switch (op)
                                        {
                                            case DbOperator.Equal:
                                                return leftValue == rightValue;
                                            case DbOperator.NotEqual:
                                                return leftValue != rightValue;
                                            case DbOperator.LessThan:
                                                return leftValue < rightValue;
                                            case DbOperator.GreaterThan:
                                                return leftValue > rightValue;
                                            case DbOperator.LessThanOrEqual:
                                                return leftValue <= rightValue;
                                            case DbOperator.GreaterThanOrEqual:
                                                return leftValue >= rightValue;
                                        }
                                    }
                                    break;
                                }
                                case DbType.Int16:
                                case DbType.Int32:
                                case DbType.Int64:
                                default:
                                {
                                    long rightValue;
                                    if (long.TryParse(string2, out rightValue))
                                    {
                                        // A left value above long.MaxValue becomes 1 and the right
                                        // value becomes 0, so Equal is false and NotEqual is true
                                        // for any right value.
                                        long leftValue2 = leftValue > (1ul<<63)-1 ? 1 : (long)leftValue;
                                        if (leftValue > (1ul<<63)-1)
                                        {
                                            // clearly different
                                            rightValue = 0;
                                        }

                                        switch (op)
                                        {
                                            case DbOperator.Equal:
                                                return leftValue2 == rightValue;
                                            case DbOperator.NotEqual:
                                                return leftValue2 != rightValue;
                                            case DbOperator.LessThan:
                                                return leftValue2 < rightValue;
                                            case DbOperator.GreaterThan:
                                                return leftValue2 > rightValue;
                                            case DbOperator.LessThanOrEqual:
                                                return leftValue2 <= rightValue;
                                            case DbOperator.GreaterThanOrEqual:
                                                return leftValue2 >= rightValue;
                                        }
                                    }
                                    break;
                                }
                                case DbType.UInt64:
                                {
                                    ulong rightValue;
                                    if (ulong.TryParse(string2, out rightValue))
                                    {
                                        switch (op)
                                        {
                                            case DbOperator.Equal:
                                                return leftValue == rightValue;
                                            case DbOperator.NotEqual:
                                                return leftValue != rightValue;
                                            case DbOperator.LessThan:
                                                return leftValue < rightValue;
                                            case DbOperator.GreaterThan:
                                                return leftValue > rightValue;
                                            case DbOperator.LessThanOrEqual:
                                                return leftValue <= rightValue;
                                            case DbOperator.GreaterThanOrEqual:
                                                return leftValue >= rightValue;
                                        }
                                    }
                                    break;
                                }
                            }
                        }
                        break;
                    }
                }
                // Reaching here means a numeric left side found no numeric match. The assert fires
                // only when both strings have content, so blank values reach the string comparison
                // without one.
                if (!string.IsNullOrWhiteSpace(string1) && !string.IsNullOrWhiteSpace(string2))
                {
                    // Getting here means we are comparing numerics and some other datatype like strings or Booleans
                    _log.Assert("data type mismatch");
                }
            }

            // not a numeric comparison
            switch (op)
            {
                // Equality uses ordinal == and !=, while the ordering operators use string.Compare
                // with the current culture.
                case DbOperator.Equal:
                    return string1 == string2;
                case DbOperator.NotEqual:
                    return string1 != string2;
                case DbOperator.LessThan:
                    return (string.Compare(string1, string2) < 0);
                case DbOperator.GreaterThan:
                    return (string.Compare(string1, string2) > 0);
                case DbOperator.LessThanOrEqual:
                    return (string.Compare(string1, string2) <= 0);
                case DbOperator.GreaterThanOrEqual:
                    return (string.Compare(string1, string2) >= 0);
                // An operator not listed here counts as satisfied after an assert, so such a join
                // step matches every row.
                default:
                    _log.Assert("unknown operator");
                    return true;
            }
        }

        /// <summary>
        /// Builds the member record sets from the primary record set data: either each entry of a
        /// multi-record-set configuration, in order, or the single primary record set. Each one
        /// needs its connection resolved from the configuration's connections and the connections
        /// path, and failures are written into _errorCode and _errorMessage.
        /// </summary>
        private void CreateRecordSets(DatabaseSetupData databaseSetupData, RecordSetOptions recordSetOptions)
        {
            // Returning early leaves the list empty without recording an error here.
            if (recordSetOptions == null)
            {
                return;
            }

            // When there is no primary record set data, nothing is created.
            RecordSetData primaryRecordSetData = databaseSetupData.GetPrimaryRecordSetData();
            if (null == primaryRecordSetData)
            {
                return;
            }

            if (primaryRecordSetData is MultiRecordSetData)
            {
                MultiRecordSetData multiRecordSetData = primaryRecordSetData as MultiRecordSetData;
                if (multiRecordSetData == null)
                {
                    return;
                }
                // An absent list of sub-record sets ends creation with nothing added.
                List<RecordSetData> recordSets = multiRecordSetData.RecordSets;
                if (recordSets == null)
                {
                    return;
                }

                for (int recordSetIndex = 0; recordSetIndex < recordSets.Count; recordSetIndex++)
                {
                    RecordSetData individualRecordSetData = recordSets[recordSetIndex];

                    // Writes its outcome straight into _errorCode and _errorMessage through the
                    // out parameters. A null result stops the loop, so later record sets are not
                    // built.
                    DatabaseConnectionData databaseConnectionData = individualRecordSetData.Connection.GetDatabaseConnectionData(
                            databaseSetupData.DatabaseConnections,
                            recordSetOptions.DatabaseConnectionsPath,
                            out _errorCode,
                            out _errorMessage);

                    if (databaseConnectionData == null)
                    {
                        break;
                    }

                    // Only asserts; the record set is still created.
                    if (recordSetOptions.IgnoreQueryPrompts && individualRecordSetData.SelectCommand.Custom)
                    {
                        _log.Assert("CreateRecordSets: IgnoreQueryPrompts is not supported with custom SQL statements!");
                    }

                    // Each member of a multi-record-set configuration is opened for random
                    // reading. This changes the shared options object for the remaining members
                    // and for the caller. The join in Read rewinds member sets with
                    // ResetToBeginning.
                    recordSetOptions.ReadMethod = DatabaseReadMethod.RandomRead;
                    DatabaseRecordSet databaseRecordSet = new DatabaseRecordSet(
                        databaseConnectionData,
                        individualRecordSetData,
                        recordSetOptions);

                    // A set without an error joins the list. A credentials error is also kept and
                    // its code copied. Any other error records its code and message and stops the
                    // creation of further sets.
                    if (databaseRecordSet.ErrorCode == DatabaseErrorCode.None)
                    {
                        _databaseRecordSets.Add(databaseRecordSet);
                    }
                    else if (databaseRecordSet.ErrorCode == DatabaseErrorCode.MissingOrIncorrectCredentials)
                    {
                        // We still add this recordset because the result may disappear with the introduction of credentials
                        _databaseRecordSets.Add(databaseRecordSet);
                        _errorCode = databaseRecordSet.ErrorCode;
                    }
                    else
                    {
                        _errorCode = databaseRecordSet.ErrorCode;
                        _errorMessage = databaseRecordSet.ErrorMessage;
                        break;
                    }
                }
            }
            else
            {
                // Single configuration: the read method that the caller requested is kept.
                if (recordSetOptions.IgnoreQueryPrompts && primaryRecordSetData.SelectCommand.Custom)
                {
                    _log.Assert("CreateRecordSets: IgnoreQueryPrompts is not supported with custom SQL statements!");
                }

                DatabaseConnectionData databaseConnectionData = primaryRecordSetData.Connection.GetDatabaseConnectionData(
                    databaseSetupData.DatabaseConnections,
                    recordSetOptions.DatabaseConnectionsPath,
                    out _errorCode,
                    out _errorMessage);

                // A null connection leaves the list empty, with the cause already in _errorCode
                // and _errorMessage from the lookup.
                if (databaseConnectionData != null)
                {
                    DatabaseRecordSet databaseRecordSet = new DatabaseRecordSet(
                        databaseConnectionData,
                        primaryRecordSetData,
                        recordSetOptions);

                    if (databaseRecordSet.ErrorCode == DatabaseErrorCode.None)
                    {
                        _databaseRecordSets.Add(databaseRecordSet);
                    }
                    else if (databaseRecordSet.ErrorCode == DatabaseErrorCode.MissingOrIncorrectCredentials)
                    {
                        // We still add this recordset because the result may disappear with the introduction of credentials
                        _databaseRecordSets.Add(databaseRecordSet);
                        _errorCode = databaseRecordSet.ErrorCode;
                    }
                    else
                    {
                        _errorCode = databaseRecordSet.ErrorCode;
                        _errorMessage = databaseRecordSet.ErrorMessage;
                    }
                }
            }
        }

        /// <summary>
        /// Resolves a field name to a record set index and a column. With one set, it tries the
        /// name as given, then only the column name when the set has a single table, and then the
        /// set's fully qualified form. With several sets, a set whose name matches the requested
        /// record set name decides alone, and a blank record set name is tried against each set in
        /// order.
        /// </summary>
        private bool FindField(FieldName fieldName, out int databaseNumber, out int fieldNumber)
        {
            // Starts at 0, the index that the single-set path always reports.
            databaseNumber = 0;
            if (_databaseRecordSets.Count == 1)  // this is the strandard implementation for when there is just one database
            {
                if (_databaseRecordSets[0].FindField(fieldName, out fieldNumber))
                {
                    return true;
                }

                // If the chosen RecordSet is named incorrectly, but there is only one table, the UI doesn't give
                // any indication of this situation, so we accept it.  Clearly we don't accept the table name
                // as incorrect, because that would have failed already.
                if (_databaseRecordSets[0].IsSingleTable)
                {
                    // Record set and table are dropped, so only the column name with its quote
                    // characters has to match.
                    FieldName permutedName = new FieldName(
                        null,
                        null,
                        fieldName.ColumnName,
                        fieldName.FieldStartQuoteChar,
                        fieldName.FieldEndQuoteChar);
                    return _databaseRecordSets[0].FindField(permutedName, out fieldNumber);
                }

                FieldName fullyQualifiedName = _databaseRecordSets[0].GetFullyQualifiedFieldName(fieldName);
                return fullyQualifiedName != null && _databaseRecordSets[0].FindField(fullyQualifiedName, out fieldNumber);
            }

            // this is the implementation for when there are multiple databases
            foreach (DatabaseRecordSet databaseRecordSet in _databaseRecordSets)
            {
                // The first set whose Name equals the requested record set name answers alone, and
                // its result is returned even when the column is missing there.
                if (databaseRecordSet.Name == fieldName.RecordSetName)
                {
                    return databaseRecordSet.FindField(fieldName, out fieldNumber);
                }
                // Counts the sets passed over, so on a match databaseNumber holds that set's
                // index.
                databaseNumber++;
            }

            // the database was not specified - for right now we will just stupidly search through them until we find one

            if (string.IsNullOrWhiteSpace(fieldName.RecordSetName))
            {
                // Reset because the loop above has advanced databaseNumber to the set count.
                databaseNumber = 0;
                foreach (DatabaseRecordSet databaseRecordSet in _databaseRecordSets)
                {
                    // The caller's FieldName is changed temporarily so each set sees a name
                    // qualified with its own record set name. It is set back to string.Empty on
                    // both exits, so a null RecordSetName comes back as empty.
                    fieldName.RecordSetName = databaseRecordSet.Name;
                    if (databaseRecordSet.FindField(fieldName, out fieldNumber))
                    {
                        fieldName.RecordSetName = string.Empty;
                        return true;
                    }
                    databaseNumber++;
                }
                fieldName.RecordSetName = string.Empty;
            }

            // On failure both outputs are 0, which also looks like a valid key, so callers must
            // check the return value.
            databaseNumber = 0;
            fieldNumber = 0;
            _log.Assert("FindField failed.");
            return false;
        }

        /// <summary>
        /// Returns the first set whose Name matches exactly, or null.
        /// </summary>
        private DatabaseRecordSet FindRecordSet(string recordSetName)
        {
            foreach (DatabaseRecordSet databaseRecordSet in _databaseRecordSets)
            {
                if (databaseRecordSet.Name == recordSetName)
                {
                    return databaseRecordSet;
                }
            }
            return null;
        }

        /// <summary>
        /// Walks the sets in order, subtracting each set's column count until the remaining number
        /// fits. Example: with sets of 3 and 4 columns, column 5 maps to set 1, column 2; column 7
        /// leaves 4, which fits no set, so the result is false. On failure newcolumn holds the
        /// leftover, not a usable column.
        /// </summary>
        private bool GetDatabaseAndColumnFromAbsoluteColumn(int column, out int databaseNumber, out int newcolumn)
        {
            databaseNumber = 0;
            newcolumn = column;
            if (column < 0)
            {
                _log.Assert("bad inputs");
                return false;
            }

            foreach (DatabaseRecordSet databaseRecordSet in _databaseRecordSets)
            {
                if (newcolumn < databaseRecordSet.NumColumns)
                {
                    return true;
                }
                databaseNumber++;
                newcolumn -= databaseRecordSet.NumColumns;
            }
            return false;
        }

        /// <summary>
        /// Checks a key against the current set list: DatabaseNumber must index a set, and
        /// ColumnNumber must lie between -1 and that set's column count minus one, so -1 counts as
        /// valid.
        /// </summary>
        private bool IsFieldKeyValid(FieldKey fieldKey)
        {
            if (fieldKey.DatabaseNumber < 0 || fieldKey.DatabaseNumber >= _databaseRecordSets.Count)
            {
                return false;
            }
            if (fieldKey.ColumnNumber < -1 || fieldKey.ColumnNumber >= _databaseRecordSets[fieldKey.DatabaseNumber].NumColumns)
            {
                return false;
            }
            return true;
        }

        #endregion
    }
}
