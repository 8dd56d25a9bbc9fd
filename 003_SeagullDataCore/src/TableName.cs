using System;
using System.Text;

namespace Seagull.Data.Core
{
    /// <summary>
    /// This class contains the Schema and TableName for SQL queries
    /// </summary>
    public class TableName : QuotedNameBase
    {
        #region Members
        /// <summary>
        /// schema
        /// </summary>
        public String Schema { get; set; }
        #endregion
        #region Properties
        /// <summary>
        /// schema and table names together quoted (and escaped if necessary)
        /// </summary>
        public String FullyQualifiedWithQuotesEscaped
        {
            get
            {
                StringBuilder _table = new StringBuilder(ExpectedStringLength);
                // The schema is prefixed only when it is not blank, and each part is quoted
                // separately. With [ and ], schema dbo and table Orders give [dbo].[Orders].
                // Without quotes the result is dbo.Orders.
                if (!string.IsNullOrWhiteSpace(Schema))
                {
                    _table.Append(QuoteAndEscape(Schema));
                    _table.Append(".");
                }
                // A null Name appends nothing, so a schema alone gives a trailing dot such as
                // [dbo].
                _table.Append(NameQuotedAndEscaped);

                return _table.ToString();
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor for TableName Class
        /// </summary>
        /// <param name="schema"></param>
        /// <param name="name"></param>
        /// <param name="fieldStartQuoteChar"></param>
        /// <param name="fieldEndQuoteChar"></param>
        public TableName(String schema, String name, String fieldStartQuoteChar, String fieldEndQuoteChar)
        {
            // Nothing is validated here. Blank values are handled when the name is formatted.
            Schema = schema;
            Name = name;
            FieldStartQuoteChar = fieldStartQuoteChar;
            FieldEndQuoteChar = fieldEndQuoteChar;
        }
        #endregion
        #region public overrides
        /// <summary>
        /// returns the fully qualified, quoted and escaped name
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // ToString returns the quoted, escaped, schema-qualified form, ready to splice into
            // SQL text.
            return FullyQualifiedWithQuotesEscaped;
        }
        #endregion
    }
}
