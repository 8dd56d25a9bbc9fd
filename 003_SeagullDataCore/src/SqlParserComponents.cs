using System.Data;

namespace Seagull.Data.Core
{
    /// <summary>
    /// This class contains the state data passed to the <c>SqlParser</c> class.
    /// </summary>
    public class SqlParserComponents : SqlComponents
    {
        #region Properties

        /// <summary>
        /// This property holds the query SELECT Command.
        /// </summary>
        public string SelectStatement
        {
            get;
            set;
        }

        /// <summary>
        /// this property holds the <c>DbConnection</c> object.
        /// </summary>
        public IDbConnection DbConnection
        {
            get;
            set;
        }

        /// <summary>
        /// This property return the type of database connection.
        /// </summary>
        public ConnectionType ConnectionType
        {
            get;
            set;
        }

        /// <summary>
        /// This field is <see langword="true"/> when the command is created from a udl or by specifing
        /// the provider in the connection string rather thatn DSN.
        /// </summary>
        public bool IsCustomSql
        {
            get;
            private set;
        }

        /// <summary>
        /// This field contains the quote character for field names.
        /// </summary>
        public string FieldStartQuote
        {
            get;
            set;
        }

        /// <summary>
        /// This field returns the first field start character from <c>FieldStartQuote</c> property.
        /// </summary>
        public char FieldStartQuoteFirstChar
        {
            get
            {
                // A null or empty quote yields '\0', the value QuotedNameBase.QuoteAndEscape
                // treats as no quoting.
                if (string.IsNullOrEmpty(FieldStartQuote))
                    return '\0';
                return FieldStartQuote[0];
            }
        }

        /// <summary>
        /// This field contains the end quote character for field names.
        /// </summary>
        public string FieldEndQuote
        {
            get;
            set;
        }

        /// <summary>
        /// This field returns the first field end character from <c>FieldEndQuote</c> property.
        /// </summary>
        public char FieldEndQuoteFirstChar
        {
            get
            {
                // A null or empty quote yields '\0', the value QuotedNameBase.QuoteAndEscape
                // treats as no quoting.
                if (string.IsNullOrEmpty(FieldEndQuote))
                    return '\0';
                return FieldEndQuote[0];
            }
        }

        /// <summary>
        /// This field contains the start quote character for data fields.
        /// </summary>
        public string DataStartQuote
        {
            get;
            set;
        }

        /// <summary>
        /// This field contains the end quote character for data fields.
        /// </summary>
        public string DataEndQuote
        {
            get;
            set;
        }

        /// <summary>
        /// This field returns the length of the SELECT statement.
        /// </summary>
        public int SelectStatementLength
        {
            get
            {
                // A null statement reports length 0 and does not throw.
                if (string.IsNullOrEmpty(SelectStatement))
                    return 0;
                return SelectStatement.Length;
            }
        }

        /// <summary>
        /// This field is true when the object is sucessfully created.
        /// </summary>
        public bool IsProperlyInitialized
        {
            get;
            private set;
        }

        /// <summary>
        /// This fields contains the message created if the constructor finds an invalid
        /// value passed to it.
        /// </summary>
        public string InitializeErrorMessageForAssert
        {
            get;
            private set;
        }

        /// <summary>
        /// This field contains the failure points in the parses.
        /// </summary>
        public SqlParserFailurePoint FailurePoint
        {
            get;
            set;
        }

        /// <summary>
        /// This field is assigned the error message when <c>Parse</c> method fails.
        /// </summary>
        public string ParserErrorMessage
        {
            get;
            set;
        }

        /// <summary>
        /// This field contains the current posistion with the SELECT statement.
        /// </summary>
        public int ParserIndex
        {
            get;
            set;
        }
        #endregion

        #region Constructor
        /// <summary>
        /// This constructor packes all the data members before the parser is called.
        /// </summary>
        /// <param name="select"></param>
        /// <param name="dbConnection"></param>
        /// <param name="connectionType"></param>
        /// <param name="startQuote"></param>
        /// <param name="endQuote"></param>
        /// <param name="dataStartQuote"></param>
        /// <param name="dataEndQuote"></param>
        /// <param name="isCustomSql"></param>
        public SqlParserComponents(string select, IDbConnection dbConnection, ConnectionType connectionType, string startQuote,
            string endQuote, string dataStartQuote, string dataEndQuote, bool isCustomSql)
        {
            // The inputs are stored first. Clear then resets the lists and parser state, and
            // Validate runs last because it reads the stored values.
            SelectStatement = select;
            DbConnection = dbConnection;
            ConnectionType = connectionType;
            IsCustomSql = isCustomSql;
            FieldStartQuote = startQuote;
            FieldEndQuote = endQuote;
            DataStartQuote = dataStartQuote;
            DataEndQuote = dataEndQuote;
            IgnoreQueryPrompts = false;
            // Clear does not touch the statement, the connection or the quotes, so the values just
            // assigned survive it.
            Clear();
            // The constructor never throws on bad input. Callers must check IsProperlyInitialized
            // and read InitializeErrorMessageForAssert instead.
            Validate();
        }
        #endregion

        /// <summary>
        /// This method clears the components and resets the parser state.
        /// </summary>
        public override void Clear()
        {
            // The base lists are emptied first, then the parser restarts at index 0 with no
            // failure point or error message.
            base.Clear();
            ParserIndex = 0;
            FailurePoint = SqlParserFailurePoint.None;
            ParserErrorMessage = null;
        }

        #region Private methods
        /// <summary>
        /// This method validates the data that the contructor uses to creat the object.
        /// </summary>
        private void Validate()
        {
            // Only the first failing check is recorded. A whitespace-only statement fails, but
            // whitespace-only data quotes pass. The field quotes and the connection are not
            // checked at all, so they may be null.
            InitializeErrorMessageForAssert = string.Empty;
            if (string.IsNullOrWhiteSpace(SelectStatement))
                InitializeErrorMessageForAssert = "null/empty SELECT statement";
            else if (string.IsNullOrEmpty(DataStartQuote))
                InitializeErrorMessageForAssert = "empty data start quote";
            else if (string.IsNullOrEmpty(DataEndQuote))
                InitializeErrorMessageForAssert = "empty end data quote";
            // The result is true exactly when no message was set above.
            IsProperlyInitialized = string.IsNullOrEmpty(InitializeErrorMessageForAssert);
        }
        #endregion
    }
}
