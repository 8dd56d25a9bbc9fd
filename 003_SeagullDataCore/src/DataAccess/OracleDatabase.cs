using Seagull.Framework.Extensions;
using System;
using System.Data;
using System.Data.Common;

namespace Seagull.Data.Core.DataAccess
{
    /// <summary>
    /// Database class for Oracle
    /// </summary>
    public class OracleDatabase : Database
    {
        #region Constructor
        /// <summary>
        /// Constructor for OracleDatabase
        /// </summary>
        /// <param name="connectionType"></param>
        public OracleDatabase(ConnectionType connectionType) : base(connectionType) { }
        #endregion

        #region Properties
        /// <summary>
        /// Oracle does support distinct.
        /// </summary>
        public override bool IsDistinctKeywordSupported
        {
            get { return true; }
        }

        /// <summary>
        /// Oracle supports row limits via WHERE ROWNUM <= N
        /// </summary>
        public override LimitStyle RowLimitStyle
        {
            get { return LimitStyle.WhereRowNum; }
        }

        /// <summary>
        /// Oracle supports Custom SQL
        /// </summary>
        public override bool IsCustomSqlSupported
        {
            get { return true; }
        }

        /// <summary>
        /// Oracle is not file based.
        /// </summary>
        public override bool IsFileBased
        {
            get { return false; }
        }

        /// <summary>
        /// Oracle supports BETWEEN keyword.
        /// </summary>
        public override bool SupportsInBetween
        {
            get { return true; }
        }
        #endregion

        #region GetLiteralDelimiters
        /// <summary>
        /// Oracle columns need to be quoted.
        /// </summary>
        /// <param name="dbConnection"></param>
        /// <param name="fieldName"></param>
        /// <param name="startLiteralDelimiter"></param>
        /// <param name="endLiteralDelimiter"></param>
        /// <param name="exception"></param>
        /// <returns></returns>
        public override bool GetLiteralDelimiters(DbConnection dbConnection, FieldName fieldName, out string startLiteralDelimiter, out string endLiteralDelimiter, out Exception exception)
        {
            // initialize output params
            startLiteralDelimiter = null;
            endLiteralDelimiter = null;
            exception = null;

            // Null inputs and a closed connection are rejected before any schema query. The
            // connection is never opened here, so the caller must open it.
            if ((dbConnection == null) || (fieldName == null) || (dbConnection.State != ConnectionState.Open))
            {
                if ((dbConnection == null) || (fieldName == null))
                    _log.Assert("missing input parameters");
                else
                    _log.Assert("Connection is not open");
                return false;
            }

            // C# implicitly set members to null
            string[] restrictions = new string[3];
            // The Oracle Columns restrictions have three slots, with table in slot 1 and column in
            // slot 2. Slot 0 stays null and does not filter, and a blank table name also becomes
            // null.
            restrictions[1] = String.IsNullOrWhiteSpace(fieldName.TableName) ? null : fieldName.TableName;
            restrictions[2] = fieldName.ColumnName;

            DataTable dataTable;
            try
            {
                // get the data for the qry
                dataTable = dbConnection.GetSchema("Columns", restrictions);
            }
            catch (Exception e)
            {
                _log.Assert(e.FlattenMessage());
                return false;
            }

            if ((dataTable == null) || (!dataTable.HasData()))
            {
                _log.Assert("Failed to GetSchema for column \"" + fieldName.ColumnName + "\"");
                return false;
            }

            // Unlike IBMDatabase, DATATYPE here is a type name string and not a numeric code. Only
            // the first returned row is used.
            string dataType = dataTable.Rows[0]["DATATYPE"] as string;
            // The cached prefix and suffix lookup runs first. On a hit the provider data types
            // schema is never read.
            if (ProviderDataTypesSingleton.Instance.GetColumnPrefixSuffix(_connectionType, dataType, out startLiteralDelimiter, out endLiteralDelimiter))
                return true;

            // This fallback overwrites the exception out parameter with whatever the type schema
            // lookup reports.
            DataTable providerDataTypesTable = ProviderDataTypesSingleton.Instance.GetDataTypesSchema( _connectionType, dbConnection, out exception);
            if (providerDataTypesTable.IsNullOrEmpty())
            {
                _log.Assert("ProviderDataTypesSingleton.GetDataTypesSchema returned null.");
                return false;
            }

            foreach (DataRow curRow in providerDataTypesTable.Rows)
            {
                // The comparison is an exact, case-sensitive string match, and the first matching
                // row wins.
                if ((curRow["TypeName"] as string) == dataType)
                {
                    startLiteralDelimiter = curRow["LiteralPrefix"] as string;
                    endLiteralDelimiter = curRow["LiteralSuffix"] as string;
                    return true;
                }
            }

            // When no type matches, the method returns false and both delimiters stay null.
            _log.Assert("Matching types not found.");
            return false;
        }
        #endregion

        /// <summary>
        /// Logger for this class.
        /// </summary>
        private static Seagull.Framework.Logging.Log _log = new Seagull.Framework.Logging.Log();
    }
}
