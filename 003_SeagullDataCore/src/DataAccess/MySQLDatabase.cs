/*
 * Supplies MySQL behaviour to the Database base. It gives fixed capability answers: DISTINCT
 * allowed, row limits as LIMIT N, custom SQL and IN/BETWEEN allowed, and not file-based. It also
 * works out the literal delimiters used to quote a column's values, and formats time spans.
 * GetLiteralDelimiters needs an already open connection: it reads the column's .NET type from the
 * Columns schema, asks ProviderDataTypesSingleton for cached delimiters, and only on a miss scans
 * the provider's data types schema. The static _log is shared by all instances.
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
    public class MySQLDatabase : Database
    {
        #region Properties

        public override bool IsDistinctKeywordSupported { get { return true; } }
        public override LimitStyle RowLimitStyle { get { return LimitStyle.LimitN; } }
        public override bool IsCustomSqlSupported { get { return true; } }
        public override bool IsFileBased { get { return false; } }
        public override bool SupportsInBetween { get { return true; } }

        #endregion Properties

        #region Constructors

        public MySQLDatabase (ConnectionType connectionType) : base (connectionType)
        {
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Returns true with the delimiters set and false otherwise; the out values start null, so
        /// every false path leaves them null. The exception out is filled only by
        /// GetDataTypesSchema; an exception thrown by GetSchema is logged and dropped.
        /// </summary>
        public override bool GetLiteralDelimiters (DbConnection dbConnection, FieldName fieldName,
                                                   out string  startLiteralDelimiter, out string endLiteralDelimiter,
                                                   out Exception exception)
        {
            startLiteralDelimiter = null;
            endLiteralDelimiter = null;
            exception = null;

            if ((dbConnection == null) ||
                (fieldName == null))
            {
                _log.Assert("missing input parameters");
                return false;
            }

            if (dbConnection.State != ConnectionState.Open)
            {
                _log.Warning("Connection is not open");
                return false;
            }

            // Restrictions follow the Columns schema order, where slot 2 is the table and slot 3
            // the column; null slots do not restrict, so a blank table name searches every table.
            var strs = new string[4];
            strs[2]          = string.IsNullOrWhiteSpace(fieldName.TableName) ? null : fieldName.TableName;
            strs[3]          = fieldName.ColumnName;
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
                                   .Where(curRow => (curRow["COLUMN_NAME"] as string) == fieldName.ColumnName)
                                   .ToArray();
            if ((columns == null) ||
                (columns.Length < 1))
            {
                _log.Assert("Failed to GetSchema for column \"" + fieldName.ColumnName + "\"");
                return false;
            }

            // The filter above keeps only rows whose COLUMN_NAME equals the requested name
            // exactly, case included; when several tables share the column, only the first row's
            // DataType is used.
            var dotNetTypeName = columns[0]["DataType"].ToString();

            // let's first see if we already have this info cached
            if (ProviderDataTypesSingleton.Instance.GetColumnPrefixSuffixViaDotNetType(_connectionType, dotNetTypeName,
                                                                                       out startLiteralDelimiter,
                                                                                       out endLiteralDelimiter))
            {
                return true;
            }

            // If not, we may have to go through this lookup again

            var dataTypesSchema = ProviderDataTypesSingleton.Instance.GetDataTypesSchema(_connectionType, dbConnection,
                                                                                         out exception);
            // GetDataTypesSchema can also set exception here; a null or empty table ends the
            // lookup with false.
            if (dataTypesSchema.IsNullOrEmpty())
            {
                _log.Assert("ProviderDataTypesSingleton.GetDataTypesSchema returned null.");
                return false;
            }

            foreach (DataRow row in dataTypesSchema.Rows)
            {
                // Case-insensitive match on the .NET type name; the first matching row decides, so
                // later rows with the same DataType are never read.
                if (string.Compare(row["DataType"] as string, dotNetTypeName, true) == 0)
                {
                    startLiteralDelimiter = row["LiteralPrefix"] as string;
                    endLiteralDelimiter   = row["LiteralSuffix"] as string;
                    // An empty prefix and suffix mean values of this type go unquoted; only
                    // System.DateTime is given single quotes instead.
                    if ((string.IsNullOrEmpty(startLiteralDelimiter)) &&
                        (string.IsNullOrEmpty(endLiteralDelimiter)))
                    {
                        if (dotNetTypeName == "System.DateTime")
                        {
                            // BUG: The general GetSchema works fine for all MYSQL column types EXCEPT for DATETIME
                            // ...which is returned as an empty string
                            startLiteralDelimiter = "'";
                            endLiteralDelimiter   = "'";
                        }
                    }

                    return true;
                }
            }

            _log.Assert($"Matching types not found.");
            return false;
        }

        /// <summary>
        /// Rewrites a time of a day or more as total hours. Example: "1.02:03:04" parses to 1 day
        /// 2h 3m 4s with TotalHours 26.05, which is floored to give "26:3:4" (minutes and seconds
        /// are not zero-padded). Blank, unparseable or under-a-day input comes back unchanged.
        /// </summary>
        public override string ConvertTimeSpanDataToTimeFormatIfNeeded (string timeData)
        {
            if (string.IsNullOrWhiteSpace(timeData))
            {
                return timeData;
            }

            try
            {
                if (TimeSpan.TryParse(timeData, out var time))
                {
                    if (time.Days > 0)
                    {
                        timeData = $"{Math.Floor(time.TotalHours)}:{time.Minutes}:{time.Seconds}";
                    }
                }
            }
            catch (Exception err)
            {
                _log.Warning($"ArgumentException on parsing time span criteria.", err.Message);
            }

            return timeData;
        }

        /// <summary>
        /// Reads the raw value and uses its ToString instead of a typed TimeSpan getter; DBNull
        /// yields an empty string, and a null reader logs and returns empty.
        /// </summary>
        public override string GetTimeSpanAsString (DbDataReader dbDataReader, int column)
        {
            if (dbDataReader == null)
            {
                _log.Assert("dbDataReader is null");
                return string.Empty;
            }

            var value = dbDataReader.GetValue(column);
            return (value?.ToString() ?? string.Empty);
        }

        #endregion Methods

        #region Data members

        /// <summary>
        /// Static, so one logger serves every instance.
        /// </summary>
        private static Log _log = new Log();

        #endregion Data members
    }
}
