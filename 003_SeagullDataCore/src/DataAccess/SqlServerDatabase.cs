using Seagull.Framework.Extensions;
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;

namespace Seagull.Data.Core.DataAccess
{
    /// <summary>
    /// Database class for SQL Server.
    /// </summary>
    public class SqlServerDatabase : Database
    {
        #region Constructor
        /// <summary>
        /// Constructor for <c>SqlServerDatabase</c>
        /// </summary>
        /// <param name="connectionType"></param>
        public SqlServerDatabase(ConnectionType connectionType) : base(connectionType) { }
        #endregion

        #region Properties
        /// <summary>
        /// SQL Server does support distinct.
        /// </summary>
        public override bool IsDistinctKeywordSupported
        {
            get { return true; }
        }

        /// <summary>
        /// SQL Server supports row limits via TOP N.
        /// </summary>
        public override LimitStyle RowLimitStyle
        {
            get { return LimitStyle.TopN; }
        }

        /// <summary>
        /// SQL Server supports Custom SQL
        /// </summary>
        public override bool IsCustomSqlSupported
        {
            get { return true; }
        }

        /// <summary>
        /// SQL Server is not file based.
        /// </summary>
        public override bool IsFileBased
        {
            get { return false; }
        }

        /// <summary>
        /// SQL Server supports BETWEEN keyword.
        /// </summary>
        public override bool SupportsInBetween
        {
            get { return true; }
        }
        #endregion

        #region Get Value As String Methods
        /// <summary>
        /// This method, for SQL Server, returns the expression <c>GetDateTimeOffset(column)</c>
        /// </summary>
        /// <param name="dbDataReader"></param>
        /// <param name="column"></param>
        /// <returns></returns>
        public override string GetDateTimeOffsetAsString(DbDataReader dbDataReader, int column)
        {
            // A null reader and a reader that is not a SqlDataReader both yield an empty string,
            // because the typed getter exists only on SqlDataReader.
            _log.Assert(dbDataReader != null, "null dbDataReader");
            if (dbDataReader == null)
                return "";
            _log.Assert(dbDataReader is SqlDataReader, "dbDataAdapter is not SqlDataAdapter");
            if (!(dbDataReader is SqlDataReader))
                return "";
            // The typed getter throws on a DBNull cell, so callers must test IsDBNull first. The
            // text follows the current culture's date format.
            return ((SqlDataReader) dbDataReader).GetDateTimeOffset(column).ToString();
        }

        /// <summary>
        /// This method, for SQL Server, returns the expression <c>GetTimeSpan(column)</c>
        /// </summary>
        /// <param name="dbDataReader"></param>
        /// <param name="column"></param>
        /// <returns></returns>
        public override string GetTimeSpanAsString(DbDataReader dbDataReader, int column)
        {
            _log.Assert(dbDataReader != null, "null dbDataReader");
            if (dbDataReader == null)
                return "";
            _log.Assert(dbDataReader is SqlDataReader, "dbDataAdapter is not SqlDataAdapter");
            if (!(dbDataReader is SqlDataReader))
                return "";
            // TimeSpan.ToString uses the invariant constant format, e.g. 1 hour 2 min 3 s gives
            // "01:02:03". A DBNull cell throws here.
            return ((SqlDataReader) dbDataReader).GetTimeSpan(column).ToString();
        }

        /// <summary>
        /// This method, for SQL Server, returns the expression <c>GetSqlSingle(column)</c>
        /// </summary>
        /// <param name="dbDataReader"></param>
        /// <param name="column"></param>
        /// <returns></returns>
        public override string GetSingleAsString(DbDataReader dbDataReader, int column)
        {
            _log.Assert(dbDataReader != null, "null dbDataReader");
            if (dbDataReader == null)
                return "";
            _log.Assert(dbDataReader is SqlDataReader, "dbDataAdapter is not SqlDataAdapter");
            if (!(dbDataReader is SqlDataReader))
                return "";
            // GetSqlSingle returns a SqlSingle, so a database NULL gives the text "Null" and does
            // not throw, unlike the two getters above.
            return ((SqlDataReader) dbDataReader).GetSqlSingle(column).ToString();
        }
        #endregion

        #region GetLiteralDelimiters
        /// <summary>
        /// SQL Server columns need to be quoted.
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

            // Null inputs and a closed connection are rejected before any schema query. The caller
            // must open the connection.
            if ((dbConnection == null) || (fieldName == null) || (dbConnection.State != ConnectionState.Open))
            {
                if ((dbConnection == null) || (fieldName == null))
                    _log.Assert("missing input parameters");
                else
                    _log.Assert("Connection is not open");
                return false;
            }

            // get the data for the qry
            DataTable columnsSchemaTable;
            try
            {
                // C# implicitly set members to null
                string[] restrictions = new string[4];
                // Only the table slot is restricted, so every column of the table comes back and
                // the column is filtered below. A null or empty table name falls back to the first
                // join's left table. A whitespace-only name is passed through as-is, and
                // exceptions from the fallback are caught below.
                restrictions[2] = String.IsNullOrEmpty(fieldName.TableName) ? _components.Joins[0].LeftTable.Name : fieldName.TableName;
                columnsSchemaTable = dbConnection.GetSchema("Columns", restrictions);
            }
            catch (Exception e)
            {
                _log.Assert(e.FlattenMessage());
                return false;
            }

            if (columnsSchemaTable.IsNullOrEmpty())
            {
                _log.Assert("Failed to GetSchema for column \"" + fieldName.ColumnName + "\"");
                return false;
            }

            // The column is picked client-side with an exact, case-sensitive match on COLUMN_NAME.
            DataRow[] rowFound = columnsSchemaTable.Rows.Cast<DataRow>()
                                            .Where(curRow => (curRow["COLUMN_NAME"] as string) == fieldName.ColumnName)
                                            .ToArray();

            if (rowFound == null || rowFound.Length < 1 )
            {
                _log.Assert("Failed to GetSchema for column \"" + fieldName.ColumnName + "\"");
                return false;
            }
            else if (rowFound.Length > 1)
            {
                _log.Assert("GetSchema found too many columns");
            } 

            // DATA_TYPE is a type name string for this provider, and it is matched against
            // TypeName below.
            string dataType = rowFound[0]["DATA_TYPE"] as string;
            // The cached prefix and suffix lookup runs first. On a hit the provider data types
            // schema is never read.
            if (ProviderDataTypesSingleton.Instance.GetColumnPrefixSuffix(_connectionType, dataType, out startLiteralDelimiter, out endLiteralDelimiter))
                return true;

            // This fallback overwrites the exception out parameter with whatever the type schema
            // lookup reports.
            DataTable providerDataTypesTable = ProviderDataTypesSingleton.Instance.GetDataTypesSchema(_connectionType, dbConnection, out exception);
            if (providerDataTypesTable.IsNullOrEmpty())
            {
                _log.Assert("ProviderDataTypesSingleton.GetDataTypesSchema returned null.");
                return false;
            }

            foreach (DataRow curRow in providerDataTypesTable.Rows)
            {
                // The first row whose TypeName exactly equals the column's type wins. The "as
                // string" casts give null for DBNull delimiters.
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
