/*
 * Provides a base for IBM providers that reports fixed SQL capabilities and looks up the literal
 * prefix and suffix for one column's type. GetLiteralDelimiters reads the column's schema row,
 * takes its numeric DATA_TYPE, then scans the provider data types table from
 * ProviderDataTypesSingleton for a row with the same SQL_TYPE. Each failure logs an assert and
 * returns false, leaving both delimiters null.
 */
using Seagull.Framework.Extensions;
using System;
using System.Data;
using System.Data.Common;

namespace Seagull.Data.Core.DataAccess
{
    /// <summary>
    /// Base Database class for IBM.
    /// </summary>
    public abstract class IBMDatabase : Database
    {
        #region Constructor
        /// <summary>
        /// Constructor for IBMDatabase
        /// </summary>
        /// <param name="connectionType"></param>
        public IBMDatabase(ConnectionType connectionType) : base(connectionType) { }
        #endregion

        #region Properties
        /// <summary>
        /// IBM does support distinct.
        /// </summary>
        public override bool IsDistinctKeywordSupported
        {
            get { return true; }
        }

        /// <summary>
        /// IBM supports Custom SQL
        /// </summary>
        public override bool IsCustomSqlSupported
        {
            get { return true; }
        }

        /// <summary>
        /// IBM is not file based.
        /// </summary>
        public override bool IsFileBased
        {
            get { return false; }
        }

        /// <summary>
        /// IBM supports BETWEEN keyword.
        /// </summary>
        public override bool SupportsInBetween
        {
            get { return true; }
        }
        #endregion

        #region GetLiteralDelimiters
        /// <summary>
        /// IBM columns need to be quoted.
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

            // The method never opens the connection itself, so the caller must open it before
            // calling.
            if ((dbConnection == null) || (fieldName == null) || (dbConnection.State != ConnectionState.Open))
            {
                if ((dbConnection == null) || (fieldName == null))
                    _log.Assert("missing input parameters");
                else
                    _log.Assert("Connection is not open");
                return false;
            }

            // C# implicitly set members to null
            string[] restrictions = new string[4];
            // The restrictions fill slots 2 (table) and 3 (column), leaving slots 0 and 1 null so
            // those levels are not filtered. A blank table name becomes null, so the column is
            // matched in every table.
            restrictions[2] = string.IsNullOrWhiteSpace(fieldName.TableName) ? null : fieldName.TableName;
            restrictions[3] = fieldName.ColumnName;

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

            // Only the first returned row is used. With no table given and two tables both holding
            // the column, whichever row comes first decides the type.
            int dataType = Convert.ToInt32(dataTable.Rows[0]["DATA_TYPE"].ToString());

            // This call is the only place that can set the exception output.
            DataTable providerDataTypesTable = ProviderDataTypesSingleton.Instance.GetDataTypesSchema( _connectionType, dbConnection, out exception);
            if (providerDataTypesTable.IsNullOrEmpty())
            {
                _log.Assert("ProviderDataTypesSingleton.GetDataTypesSchema returned null.");
                return false;
            }

            foreach (DataRow curRow in providerDataTypesTable.Rows)
            {
                // Both sides are parsed as integers, and the first row whose SQL_TYPE equals the
                // column's DATA_TYPE wins. For example, DATA_TYPE "12" matches SQL_TYPE "12".
                if (Convert.ToInt32(curRow["SQL_TYPE"].ToString()) == dataType)
                {
                    // The "as string" casts yield null when a prefix or suffix is DBNull, so the
                    // method can return true while a delimiter is still null.
                    startLiteralDelimiter = curRow["LITERAL_PREFIX"] as string;
                    endLiteralDelimiter = curRow["LITERAL_SUFFIX"] as string;
                    return true;
                }
            }

            // Reached when no provider type row matches the column's type code.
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
