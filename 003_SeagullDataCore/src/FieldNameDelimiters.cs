namespace Seagull.Data.Core
{
    /// <summary>
    /// This class contains the delimiters used to format names for a column.
    /// </summary>
    public class FieldNameDelimiters
    {
        #region Members
        /// <summary>
        /// The left delimiter.
        /// </summary>
        public string LeftDelimiter;

        /// <summary>
        /// The right delimiter
        /// </summary>
        public string RightDelimiter;
        #endregion

        #region Constructor
        /// <summary>
        /// Default constructor for an instance of <c>FieldNameDelimiters</c> class.
        /// </summary>
        public FieldNameDelimiters() { }
        #endregion
    }
}
