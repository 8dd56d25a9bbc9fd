/*
 * PostgreSQL counterpart of the MySQL provider, with the same capability answers (DISTINCT, LIMIT
 * N, custom SQL, IN/BETWEEN, not file-based). It uses the same three-stage literal delimiter
 * lookup, but keyed on the provider's type name rather than a .NET type. The Columns schema
 * supplies the type under data_type, the cache is queried through GetColumnPrefixSuffix, and the
 * fallback scan matches the TypeName column of the data types schema.
 */
#region

using System;
using System.Data;
using System.Data.Common;
using System.Linq;
using Seagull.Framework.Extensions;
using Seagull.Framework.Logging;

#endregion

namespace Seagull.Data.Core.DataAccess
{
    public class PostgreSQLDatabase : Database
    {
        #region Properties

        //
        // SQL Syntax
        //
        public override bool IsDistinctKeywordSupported { get { return true; } }
        public override LimitStyle RowLimitStyle { get { return LimitStyle.LimitN; } }
        public override bool IsCustomSqlSupported { get { return true; } }
        public override bool IsFileBased { get { return false; } }
        public override bool SupportsInBetween { get { return true; } }

        #endregion Properties

        #region Constructors

        public PostgreSQLDatabase (ConnectionType connectionType) : base (connectionType)
        {
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Returns true once a matching type is found, with delimiters that may be null when the
        /// type has none; there is no DateTime special case here. The out values start null, and
        /// exception is set only by GetDataTypesSchema.
        /// </summary>
        public override bool GetLiteralDelimiters (DbConnection dbConnection, FieldName fieldName,
                                                   out string  startLiteralDelimiter, out string endLiteralDelimiter,
                                                   out Exception exception)
        {
            startLiteralDelimiter = null;
            endLiteralDelimiter = null;
            exception = null;

            // One guard covers null inputs and a closed connection; the inner branch only picks
            // which message to log.
            if ((dbConnection == null) ||
                (fieldName == null) ||
                (dbConnection.State != ConnectionState.Open))
            {
                if ((dbConnection == null) ||
                    (fieldName == null))
                {
                    _log.Assert("missing input parameters");
                }
                else
                {
                    _log.Assert("Connection is not open");
                }

                return false;
            }

            // Slot 2 restricts to the table and slot 3 to the column; null slots match anything,
            // so a blank table name finds the column in any table.
            var strs = new string [4];
            strs [2] = string.IsNullOrWhiteSpace(fieldName.TableName) ? null : fieldName.TableName;
            strs [3] = fieldName.ColumnName;
            var restrictions = strs;
            DataTable dataTypes;
            try
            {
                dataTypes = dbConnection.GetSchema("Columns", restrictions);
            }
            catch (Exception exp)
            {
                _log.Assert(exp.FlattenMessage());
                return false;
            }

            if ((dataTypes == null) ||
                (!dataTypes.HasData()))
            {
                _log.Assert("Failed to GetSchema for column \"" + fieldName.ColumnName + "\"");
                return false;
            }

            // need to do a little filtering here...
            var columns = dataTypes.Rows.Cast<DataRow>()
                                   .Where(curRow => (curRow ["COLUMN_NAME"] as string) == fieldName.ColumnName)
                                   .ToArray();
            // Rows are kept only when COLUMN_NAME equals the requested name exactly, case
            // included; a miss here is logged as Info rather than Assert.
            if ((columns == null) ||
                (columns.Length < 1))
            {
                _log.Info("Failed to GetSchema for column \"" + fieldName.ColumnName + "\"");
                return false;
            }

            // Whatever the variable's name, this holds the data_type text from the first matching
            // row, and it is what both the cache and the TypeName scan compare against.
            var dotNetTypeName = columns [0] ["data_type"].ToString();

            // let's first see if we already have this info cached
            if (ProviderDataTypesSingleton.Instance.GetColumnPrefixSuffix(_connectionType, dotNetTypeName,
                                                                          out startLiteralDelimiter,
                                                                          out endLiteralDelimiter))
            {
                return true;
            }

            // If not, we may have to go through this lookup again

            var dataTypesSchema = ProviderDataTypesSingleton.Instance.GetDataTypesSchema(_connectionType, dbConnection,
                                                                                         out exception);
            // A null or empty schema table ends the lookup; exception may carry the cause.
            if (dataTypesSchema.IsNullOrEmpty())
            {
                _log.Assert("ProviderDataTypesSingleton.GetDataTypesSchema returned null.");
                return false;
            }

            foreach (DataRow row in dataTypesSchema.Rows)
            {
                // Case-insensitive comparison; the first matching TypeName row wins.
                if (string.Compare(row ["TypeName"] as string, dotNetTypeName, true) == 0)
                {
                    startLiteralDelimiter = row ["LiteralPrefix"] as string;
                    endLiteralDelimiter = row ["LiteralSuffix"] as string;
                    return true;
                }
            }

            _log.Assert($"Matching types not found.");
            return false;
        }

        #endregion Methods

        #region Data members

        private static Log _log = new Log();

        #endregion Data members
    }
}
