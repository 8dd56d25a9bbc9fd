/*
 * Describes a generic ODBC source with no DISTINCT, no row limits and no SupportsInBetween, and
 * resolves the literal prefix and suffix for a column's values. GetLiteralDelimiters asks the
 * Columns schema for the exact table and column. It takes DATA_TYPE from the first returned row
 * and matches it against SQLType in the provider data-types schema. Any failure on that path hands
 * off to GetLiteralDelimitersFromTableColumns, which fetches all columns of the table and filters
 * by name itself. The fallback also reads the shared _components.Joins to infer a table when the
 * field has none.
 */
using System;
using System.Data.Common;
using System.Linq;
using Seagull.Framework;
using Seagull.Framework.Extensions;
using Seagull.Framework.Logging;

namespace Seagull.Data.Core.DataAccess
{
   public class ODBCDatabase : Database
   {
      #region Constructors and Destructor

      public ODBCDatabase(ConnectionType connectionType) : base(connectionType)
      {
      }

      #endregion

      #region Public properties

      public override bool IsDistinctKeywordSupported => false;

      public override LimitStyle RowLimitStyle => LimitStyle.NoSupport;

      public override bool IsCustomSqlSupported => true;

      public override bool IsFileBased => false;

      public override bool SupportsInBetween => false;

      #endregion

      #region Public methods

      /// <summary>
      /// Preconditions are non-null arguments and an open connection; if they fail it returns false
      /// at once, and the fallback is not tried.
      /// </summary>
      public override bool GetLiteralDelimiters(DbConnection dbConnection, FieldName fieldName, out string startLiteralDelimiter, out string endLiteralDelimiter, out Exception exception)
      {
         startLiteralDelimiter = null;
         endLiteralDelimiter = null;
         exception = null;

         if (dbConnection == null || fieldName == null || dbConnection.State != System.Data.ConnectionState.Open) {
            if (dbConnection == null || fieldName == null) {
               _log.Assert("missing input parameters");
            }
            else {
               _log.Assert("Connection is not open");
            }
            return false;
         }

         // use the given restrictions to get the schema we're interested in
         var restrictions = new string[4];
         // Slot 2 narrows by table (null when blank) and slot 3 by column; slots 0 and 1 stay
         // null, so catalog and schema are unrestricted.
         restrictions[2] = string.IsNullOrWhiteSpace(fieldName.TableName) ? null : fieldName.TableName;
         restrictions[3] = fieldName.ColumnName;

         System.Data.DataTable dataTable;
         try {
            dataTable = dbConnection.GetSchema("Columns", restrictions);
         }
         catch (Exception) {
            // eat the exception and try it again below
            return GetLiteralDelimitersFromTableColumns(dbConnection, fieldName, out startLiteralDelimiter, out endLiteralDelimiter, out exception);
         }

         if (dataTable == null || !dataTable.HasData()) {
            _log.Assert("Failed to GetSchema for column \"" + fieldName.ColumnName + "\"");
            return GetLiteralDelimitersFromTableColumns(dbConnection, fieldName, out startLiteralDelimiter, out endLiteralDelimiter, out exception);
         }

         // The Columns schema has a DATA_TYPE column that looks something like the ProviderDataTypes schema SQLType column
         int type = Convert.ToInt32(dataTable.Rows[0]["DATA_TYPE"].ToString());
         // If the fallback runs later, it resets exception to null before its own lookup, so an
         // exception reported here is not kept.
         System.Data.DataTable dataTypes = ProviderDataTypesSingleton.Instance.GetDataTypesSchema(_connectionType, dbConnection, out exception);
         if (dataTypes.IsNullOrEmpty()) {
            _log.Assert("ProviderDataTypesSingleton.GetDataTypesSchema returned null.");
            return GetLiteralDelimitersFromTableColumns(dbConnection, fieldName, out startLiteralDelimiter, out endLiteralDelimiter, out exception);
         }

         foreach (System.Data.DataRow curRow in dataTypes.Rows) {
            // Matching is numeric: the provider row's SQLType, parsed from text, must equal the
            // column's DATA_TYPE. For example, a DATA_TYPE of 12 matches a SQLType of "12".
            if (Convert.ToInt32(curRow["SQLType"].ToString()) == type) {
               startLiteralDelimiter = curRow["LiteralPrefix"] as string;
               endLiteralDelimiter = curRow["LiteralSuffix"] as string;
               return true;
            }
         }

         _log.Assert("Matching types not found.");
         // No SQLType matched, so the table-wide lookup gets one more try.
         return GetLiteralDelimitersFromTableColumns(dbConnection, fieldName, out startLiteralDelimiter, out endLiteralDelimiter, out exception);
      }

      /// <summary>
      /// Fallback called only from GetLiteralDelimiters. It restricts the schema query by table
      /// alone and matches the column in memory, so it does not depend on the provider accepting a
      /// column restriction. It has no further fallback; every failure returns false.
      /// </summary>
      private bool GetLiteralDelimitersFromTableColumns(DbConnection dbConnection, FieldName fieldName, out string startLiteralDelimiter, out string endLiteralDelimiter, out Exception exception)
      {
         startLiteralDelimiter = null;
         endLiteralDelimiter = null;
         exception = null;

         if (dbConnection == null || fieldName == null || dbConnection.State != System.Data.ConnectionState.Open) {
            if (dbConnection == null || fieldName == null) {
               _log.Assert("missing input parameters");
            }
            else {
               _log.Assert("Connection is not open");
            }
            return false;
         }

         string fieldTableName = string.IsNullOrWhiteSpace(fieldName.TableName) ? null : fieldName.TableName;
         // We often run into cases where our field is joined on to a different table name. 
         // If that's the case, then use the left side of the join instead.
         if (string.IsNullOrEmpty(fieldTableName) && DatabaseUtility.IsSingleTable(_components.Joins)) {
            // When IsSingleTable reports a single table in the joins, a blank table name becomes
            // Joins[0].LeftTable.Name. For example, a lone join whose left table is Orders makes
            // the search read Orders' columns.
            fieldTableName = _components.Joins[0].LeftTable.Name;
         }

         // use the given restrictions to get the schema we're interested in
         var restrictions = new string[4];
         restrictions[2] = fieldTableName;

         System.Data.DataTable dataTable;
         try {
            dataTable = dbConnection.GetSchema("Columns", restrictions);
         }
         catch ( Exception exc ) {
            _log.Assert(exc.FlattenMessage());
            return false;
         }

         if (dataTable == null || !dataTable.HasData()) {
            _log.Assert("Failed to GetSchema for column \"" + fieldName.ColumnName + "\"");
            return false;
         }

         // Exact, case-sensitive match on COLUMN_NAME; the first matching row decides the type.
         var foundRows = dataTable.Rows.Cast<System.Data.DataRow>().Where(curRow => ((curRow["COLUMN_NAME"] as string) == fieldName.ColumnName)).ToArray();
         if (foundRows == null || foundRows.Length < 1) {
            _log.Assert("Failed to GetSchema for column \"" + fieldName.ColumnName + "\"");
            return false;
         }

         // The Columns schema has a DATA_TYPE column that looks something like the ProviderDataTypes schema SQLType column
         int type = Convert.ToInt32(foundRows[0]["DATA_TYPE"]);
         System.Data.DataTable dataTypes = ProviderDataTypesSingleton.Instance.GetDataTypesSchema(_connectionType, dbConnection, out exception);
         if (dataTypes.IsNullOrEmpty()) {
            _log.Assert("ProviderDataTypesSingleton.GetDataTypesSchema returned null.");
            return false;
         }

         foreach (System.Data.DataRow curRow in dataTypes.Rows) {
            // Same numeric comparison as the first path: the SQLType text is parsed and compared
            // with the column's DATA_TYPE.
            if (Convert.ToInt32(curRow["SQLType"].ToString()) == type) {
               startLiteralDelimiter = curRow["LiteralPrefix"] as string;
               endLiteralDelimiter = curRow["LiteralSuffix"] as string;
               return true;
            }
         }

         _log.Assert("Matching types not found.");
         return false;
      }

      #endregion

      #region Private Constants and Fields

      private static Log _log = new Log();

      #endregion
   }
}
