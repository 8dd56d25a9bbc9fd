namespace Seagull.Data.Core
{
    /// <summary>
    /// The SQL text of the comparison operators.
    /// </summary>
    public static class DatabaseSupport
    {
        public const char OperatorEqual = '=';
        public const char OperatorLessThan = '<';
        public const char OperatorGreaterThan = '>';
        public const string OperatorNotEqual = "<>";
        public const string OperatorLessThanOrEqual = "<=";
        public const string OperatorGreaterThanOrEqual = ">=";
        public const string OperatorLike = "LIKE";
        public const string OperatorNotLike = "NOT LIKE";
        public const string OperatorBetween = "BETWEEN";
        public const string OperatorNotBetween = "NOT BETWEEN";
        public const string OperatorIn = "IN";
        public const string OperatorNotIn = "NOT IN";

        /// <summary>
        /// The SQL operator of each <see cref="DbOperator"/>, indexed by its value; the begins/ends with and contains
        /// forms are LIKE patterns.
        /// </summary>
        public static readonly string[] DbOperatorStrings =
        {
            "=", OperatorNotEqual, "<", ">", OperatorLessThanOrEqual, OperatorGreaterThanOrEqual,
            OperatorLike, OperatorNotLike, OperatorLike, OperatorNotLike, OperatorLike, OperatorNotLike,
            OperatorLike, OperatorNotLike, OperatorBetween, OperatorNotBetween, OperatorIn, OperatorNotIn
        };
    }
}
