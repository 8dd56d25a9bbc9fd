/*
 * Small extension helpers that classify DbType values as numeric or date/time and test whether a
 * connection is open. They also read a DataRow column without throwing when the row, its table or
 * the column is missing.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace Seagull.Data.Core
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Integer, floating and decimal types count; Byte, SByte, Currency and every string or
        /// binary type return false.
        /// </summary>
        public static bool IsNumeric (this DbType dataType)
        {
            switch (dataType)
            {
                case DbType.VarNumeric:
                case DbType.Decimal:
                case DbType.Double:
                case DbType.Single:
                case DbType.Int16:
                case DbType.Int32:
                case DbType.Int64:
                case DbType.UInt16:
                case DbType.UInt32:
                case DbType.UInt64:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Time and DateTimeOffset are included along with the date types.
        /// </summary>
        public static bool IsDateTime (this DbType dataType)
        {
            switch (dataType)
            {
                case DbType.Date:
                case DbType.DateTime:
                case DbType.Time:
                case DbType.DateTime2:
                case DbType.DateTimeOffset:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// HasFlag is used because ConnectionState is a flags enum, so a state such as Open plus
        /// Fetching still counts as open; a null connection is not open.
        /// </summary>
        public static bool IsOpen (this DbConnection dbConnection)
        {
            return ((dbConnection != null) &&
                    (dbConnection.State.HasFlag(ConnectionState.Open)));
        }

        /// <summary>
        /// Returns null for a null row, a row with no table, a blank name, a missing column or any
        /// thrown exception; a present column holding a database null returns DBNull.Value, not
        /// null.
        /// </summary>
        public static object GetColumnValue (this DataRow row, string columnName)
        {
            if (row == null)
            {
                return null;
            }

            if (row.Table == null)
            {
                return null;
            }

            if (string.IsNullOrWhiteSpace(columnName))
            {
                return null;
            }

            try
            {
                if (row.Table.Columns.Contains(columnName))
                {
                    return row [columnName];
                }
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Tries the names in list order and returns the first column that exists, so list order
        /// sets priority; a null list or no match gives null.
        /// </summary>
        public static object GetColumnValue (this DataRow row, List<string> possibleNames)
        {
            if (row == null)
            {
                return null;
            }

            if (row.Table == null)
            {
                return null;
            }

            if (possibleNames == null)
            {
                return null;
            }

            try
            {
                foreach (var thisName in possibleNames)
                {
                    if (row.Table.Columns.Contains(thisName))
                    {
                        return row [thisName];
                    }
                }
            }
            catch
            {
            }

            return null;
        }
    }
}
