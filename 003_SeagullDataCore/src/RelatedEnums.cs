/*
 * Small enums used in building queries: alias target, sort direction, comparison operators, and
 * the connective after a condition, where End marks the last.
 */
namespace Seagull.Data.Core
{
    public enum AliasType
    {
        Field,
        Table
    }

    public enum SortDirection
    {
        Ascending = 0,
        Descending
    }

    public enum DbOperator
    {
        Equal = 0,
        NotEqual,
        LessThan,
        GreaterThan,
        LessThanOrEqual,
        GreaterThanOrEqual,
        BeginsWith,
        DoesNotBeginWith,
        EndsWith,
        DoesNotEndWith,
        Contains,
        DoesNotContain,
        Like,
        NotLike,
        /// <summary>
        /// QueryData reads two criteria for Between and NotBetween, and a whole list for In and
        /// NotIn.
        /// </summary>
        Between,
        NotBetween,
        In,
        NotIn
    }

    public enum LogicalOperator
    {
        End = 0,
        And,
        Or
    }
}
