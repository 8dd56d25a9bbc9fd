/*
 * Base for file-based providers. It answers the capability questions with no DISTINCT, TOP N row
 * limits, no custom SQL and no IN/BETWEEN. It derives literal delimiters from the field type
 * instead of from schema queries.
 */
#region

using System;
using System.Data.Common;
using Seagull.Framework.Logging;

#endregion

namespace Seagull.Data.Core.DataAccess
{
    /// <summary>
    /// Base for all file-based providers
    /// </summary>
    public class TextBaseDatabase : Database
    {
        #region Properties

        public override bool IsDistinctKeywordSupported { get { return false; } }
        public override LimitStyle RowLimitStyle { get { return LimitStyle.TopN; } }
        public override bool IsCustomSqlSupported { get { return false; } }
        public override bool IsFileBased { get { return true; } }
        public override bool SupportsInBetween { get { return false; } }

        #endregion Properties

        #region Constructors

        public TextBaseDatabase (ConnectionType connectionType) : base (connectionType)
        {
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Always returns true with exception null. Single quotes are the default. They are cleared
        /// only when the connection implements IFieldTypeProvider and reports the field, given in
        /// its fully qualified escaped form, as not a string. A null or non-provider connection
        /// therefore keeps the quotes.
        /// </summary>
        public override bool GetLiteralDelimiters (DbConnection dbConnection, FieldName fieldName,
                                                   out string  startLiteralDelimiter, out string endLiteralDelimiter,
                                                   out Exception exception)
        {
            exception = null;

            // Note: Most File-based types require '...'
            // ...dbConnection should already be open

            startLiteralDelimiter = "'";
            endLiteralDelimiter = "'";

            var provider = dbConnection as IFieldTypeProvider;
            if (provider != null)
            {
                if (provider.IsStringField(fieldName.FullyQualifiedWithQuotesEscaped) == false)
                {
                    // Remove the quotes only
                    startLiteralDelimiter = null;
                    endLiteralDelimiter = null;
                }
            }

            return true;
        }

        #endregion Methods

        #region Data members

        private static Log _log = new Log();

        #endregion Data members
    }
}
