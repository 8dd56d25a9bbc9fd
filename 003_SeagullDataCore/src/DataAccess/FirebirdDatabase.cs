/*
 * Describes Firebird capabilities (FIRST n limits, DISTINCT, custom SQL) and finds the literal
 * prefix and suffix used to quote a column's values. GetLiteralDelimiters reads the column's type
 * name from the connection's Columns schema. It first asks ProviderDataTypesSingleton for a stored
 * prefix and suffix for that type name. Only if that fails does it scan the provider's full
 * data-types schema for a TypeName match. Each failure path logs an assertion and returns false.
 */
using System;
using System.Data.Common;
using System.Linq;
using Seagull.Framework;
using Seagull.Framework.Extensions;
using Seagull.Framework.Logging;

namespace Seagull.Data.Core.DataAccess
{
   public class FirebirdDatabase : Database
   {
      #region Constructors and Destructor

      public FirebirdDatabase(ConnectionType connectionType) : base(connectionType) { }

      #endregion

      #region Public properties

      public override bool IsDistinctKeywordSupported => true;

      public override LimitStyle RowLimitStyle => LimitStyle.FirstN;

      public override bool IsCustomSqlSupported => true;

      public override bool IsFileBased => false;

      public override bool SupportsInBetween => true;

      #endregion

      #region Public methods

      /// <summary>
      /// Preconditions: both arguments non-null and the connection open; otherwise it returns false
      /// without querying the database.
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
         // Restriction slots follow the Columns schema order of catalog, schema, table, column. A
         // null slot leaves that part open, so a blank table name searches every table.
         restrictions[2] = string.IsNullOrWhiteSpace(fieldName.TableName) ? null : fieldName.TableName;
         restrictions[3] = fieldName.ColumnName;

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

         // Rows are matched again on an exact, case-sensitive COLUMN_NAME and only the first match
         // is used. With no table name, the first table that holds a column of that name decides
         // the type.
         var foundRows = dataTable.Rows.Cast<System.Data.DataRow>().Where(curRow => ((curRow["COLUMN_NAME"] as string) == fieldName.ColumnName)).ToArray();
         if (foundRows == null || foundRows.Length < 1) {
            _log.Assert("Failed to GetSchema for column \"" + fieldName.ColumnName + "\"");
            return false;
         }

         // The Columns schema has a COLUMN_DATA_TYPE column that tells us the name of the column's type
         string type = foundRows[0]["COLUMN_DATA_TYPE"].ToString();
         if (ProviderDataTypesSingleton.Instance.GetColumnPrefixSuffix(_connectionType, type, out startLiteralDelimiter, out endLiteralDelimiter ) ) {
            return true;
         }

         // fall back to the slow way
         System.Data.DataTable dataTypes = ProviderDataTypesSingleton.Instance.GetDataTypesSchema(_connectionType, dbConnection, out exception);
         if (dataTypes.IsNullOrEmpty()) {
            _log.Assert("ProviderDataTypesSingleton.GetDataTypesSchema returned null.");
            return false;
         }

         foreach (System.Data.DataRow curRow in dataTypes.Rows) {
            const bool IGNORE_CASE = true;
            // The comparison ignores case, so a schema TypeName of "varchar" matches a column type
            // of "VARCHAR".
            if (String.Compare(curRow["TypeName"] as string, type, IGNORE_CASE) == 0) {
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
