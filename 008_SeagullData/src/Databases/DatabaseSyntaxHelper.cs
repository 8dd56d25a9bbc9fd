/*
 * Holds the quoting, escaping, separator and wildcard strings for one SQL dialect; the constructor
 * fixes them and only derived classes can change them afterwards.
 */
namespace Seagull.Data.Databases
{
    public class DatabaseSyntaxHelper
    {
        public string BeginQuote
        {
            get;
            protected set;
        }

        public string EndQuote
        {
            get;
            protected set;
        }

        public string DataStartQuote
        {
            get;
            protected set;
        }

        public string DataEndQuote
        {
            get;
            protected set;
        }

        public string EndQuoteEscaped
        {
            get;
            protected set;
        }

        public string DataStartQuoteEscaped
        {
            get;
            protected set;
        }

        public string DataEndQuoteEscaped
        {
            get;
            protected set;
        }

        public string PathSeparator
        {
            get;
            protected set;
        }

        public string DataWildcard
        {
            get;
            protected set;
        }


        /// <summary>
        /// Constant prompt prefix, the same for every instance.
        /// </summary>
        public string QueryPromptPrefix
        {
            get
            {
                return "?";
            }
        }



        /// <summary>
        /// Data quote escapes are derived by doubling, so a data start quote of ' gives ''; the end
        /// quote escape for names is taken as given, and PathSeparator and DataWildcard always
        /// start as . and %.
        /// </summary>
        public DatabaseSyntaxHelper(string beginQuote,
                                           string endQuote,
                                           string dataStartQuote,
                                           string dataEndQuote,
                                           string endQuoteEscaped)
        {
            BeginQuote=beginQuote;
            EndQuote = endQuote;

            DataStartQuote = dataStartQuote;
            DataEndQuote = dataEndQuote;

            EndQuoteEscaped = endQuoteEscaped;
            
            PathSeparator = ".";
            DataWildcard = "%";

            DataStartQuoteEscaped = DataStartQuote + DataStartQuote;
            DataEndQuoteEscaped = DataEndQuote + DataEndQuote;
        }
    }
}
