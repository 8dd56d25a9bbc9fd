using System;
using System.Text;

namespace Seagull.Data.Core
{
    /// <summary>
    /// This class handles table and column name quoting
    /// </summary>
    public class QuotedNameBase
    {
        /// <summary>
        /// expected length of a quoted name
        /// </summary>
        protected const int ExpectedStringLength = 128;

        #region Members
        /// <summary>
        /// name
        /// </summary>
        public String Name { get; set; }

        /// <summary>
        /// start quote character
        /// </summary>
        public String FieldStartQuoteChar {get; set;}

        /// <summary>
        /// end quote character
        /// </summary>
        public String FieldEndQuoteChar { get; set; }
        #endregion

        #region Properties
        /// <summary>
        /// name with quotes and escape handled
        /// </summary>
        public virtual String NameQuotedAndEscaped
        {
            get { return QuoteAndEscape(Name); }
        }
        #endregion

        #region Contructors
        /// <summary>
        /// <c>Quote</c> string builder used to support quote escaping
        /// </summary>
        private StringBuilder _quoteEscaper = new StringBuilder(ExpectedStringLength);

        /// <summary>
        /// <c>TableName</c> string builder
        /// </summary>
        private StringBuilder _quotedNameBuilder = new StringBuilder(ExpectedStringLength); 
        #endregion

        #region Quote and Escape Methods
        /// <summary>
        /// examples returned:
        /// for SqlServer and everyone else: [MyTable]
        /// for Access: MyTable
        /// for Oracle: "MyTable"
        /// </summary>
        /// <returns></returns>
        public string QuoteAndEscape(String name)
        {
            // A null or blank name is returned unchanged and without quotes.
            if (string.IsNullOrWhiteSpace(name))
                return name;

            // When either quote is blank, the name is returned unquoted. This is how a provider
            // with no identifier quoting gets MyTable.
            if (string.IsNullOrWhiteSpace(FieldStartQuoteChar) || (string.IsNullOrWhiteSpace(FieldEndQuoteChar)))
                return name;

            // A leading NUL character also means no quoting. This matches the '\0' that
            // SqlParserComponents returns for a missing quote.
            if ((FieldStartQuoteChar[0] == '\0') || (FieldEndQuoteChar[0] == '\0'))
                return name;

            // Both builders are instance fields reused on every call, so one instance must not
            // quote names from several threads at once.
            _quoteEscaper.Clear();
            _quotedNameBuilder.Clear();
            _quoteEscaper.Append(name);

            //examples returned:
            //for SqlServer and everyone else: [MyTable]
            //for Access: MyTable
            //for Oracle: "MyTable"
            _quotedNameBuilder.Append(FieldStartQuoteChar);
            // Doubling the end quote escapes it inside the name. With [ and ], a]b becomes [a]]b].
            // With double quotes, my"t becomes "my""t".
            _quotedNameBuilder.Append(_quoteEscaper.Replace(FieldEndQuoteChar, FieldEndQuoteChar + FieldEndQuoteChar));
            _quotedNameBuilder.Append(FieldEndQuoteChar);

            return _quotedNameBuilder.ToString();
      }
      #endregion
    }
}
