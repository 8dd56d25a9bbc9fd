namespace Seagull.Data.Core
{
    public enum SqlParserFailurePoint
    {
        /// <summary>
        /// The other values name the stage where parsing stopped, in clause order.
        /// </summary>
        None = 0,

        Initial, // Failed to find SELECT at beginning
        Select, // Failure parsing SELECT
        Fields, // Failure parsing Fields
        From, // Failure parsing Recordest
        Where, // Failure parsing Where
        OrderBy, // Failure parsing Order By
        Fetch, // DB2 does not use LIMIT
        Limit,
        End,

        ThrownException,
        Unknown
    }
}
