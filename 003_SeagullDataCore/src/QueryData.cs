/*
 * One filter condition of a query: optional braces, the field, a left literal, the comparison
 * operator, its criteria values and the logical operator linking it to the next condition.
 * ColumnInfo, a schema row set by the caller, supplies the literal prefix and suffix. IsDataValid
 * decides whether the criteria still hold a usable value after prompt variables are substituted
 * through FilterVariables.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Seagull.Framework.Extensions;
using Seagull.Framework.Logging;

#endregion

namespace Seagull.Data.Core
{
    public class QueryData
    {
        #region Properties

        public string OpenBrace { get; set; }
        public string CloseBrace { get; set; }
        public FieldName FieldName { get; set; }
        public string LeftLiteral { get; set; }

        public DataRow ColumnInfo { get; set; }

        /// <summary>
        /// Zero when no FieldName is set.
        /// </summary>
        public int DbProviderDataType
        {
            get
            {
                if (FieldName != null)
                {
                    return FieldName.ProviderDataType;
                }
                return 0;
            }
        }

        public int IndexIntoSchemaTable { get; set; }

        public List<string> Criteria { get; set; }

        public DbOperator Operator { get; set; }

        public LogicalOperator LogicalOperator { get; set; }

        /// <summary>
        /// True when any criterion begins with '?', the prompt-variable marker that FilterVariables
        /// also handles, as in "?StartDate"; a null Criteria logs and gives false.
        /// </summary>
        public bool IsPrompted
        {
            get
            {
                if (Criteria == null)
                {
                    _log.Assert("null Criteria");
                }
                else
                {
                    foreach (var criteria in Criteria)
                    {
                        if (!string.IsNullOrEmpty(criteria) &&
                            (criteria [0] == '?'))
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Schema tables name this column either LiteralPrefix or LITERAL_PREFIX, so both are tried
        /// in that order.
        /// </summary>
        private readonly List<String> _columnPrefixNames = new List<String>() {"LiteralPrefix", "LITERAL_PREFIX"};

        /// <summary>
        /// An empty string when ColumnInfo is unset, but null when neither column exists or the
        /// value is a database null, because of the 'as string' cast.
        /// </summary>
        public string LiteralPrefix
        {
            get
            {
                if (ColumnInfo == null)
                {
                    return string.Empty;
                }

                return ColumnInfo.GetColumnValue(_columnPrefixNames) as string;
            }
        }


        private readonly List<String> _columnSuffixNames = new List<String>() {"LiteralSuffix", "LITERAL_SUFFIX"};

        public string LiteralSuffix
        {
            get
            {
                if (ColumnInfo == null)
                {
                    return string.Empty;
                }

                return ColumnInfo.GetColumnValue(_columnSuffixNames) as string;
            }
        }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Criteria starts as a new empty list and ColumnInfo as null until the caller assigns a
        /// schema row.
        /// </summary>
        public QueryData (string openBrace, string closeBrace, FieldName fieldName, string leftLiteral, DbOperator op,
                          LogicalOperator logicalOperator)
        {
            OpenBrace = openBrace;
            CloseBrace = closeBrace;
            FieldName = fieldName;
            LeftLiteral = leftLiteral;

            ColumnInfo = null;
            Criteria = new List<string>();
            Operator = op;
            LogicalOperator = logicalOperator;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// The checks run in order: criteria presence by operator, then the literal bypass, then
        /// blank checks by operator, then blankness after substitution. Calling this runs
        /// DoReplacements on filterVariables, which escapes its values once as a side effect.
        /// </summary>
        public bool IsDataValid (FilterVariables filterVariables)
        {
            if (filterVariables == null)
            {
                _log.Assert("null filterVariables");
                return true;
            }

            if (Criteria == null)
            {
                _log.Assert("null Criteria");
                return true;
            }

            // Is it empty (should have been checked before)
            var hasEmpty = false;
            // Between and NotBetween need two non-null entries; every other operator needs only
            // the first.
            switch (Operator)
            {
                case DbOperator.Between:
                case DbOperator.NotBetween:
                    hasEmpty = ((Criteria.Count < 2) ||
                                (Criteria [0] == null) ||
                                (Criteria [1] == null));
                    break;

                case DbOperator.In:
                case DbOperator.NotIn:
                    hasEmpty = (Criteria.Count == 0) ||
                               (Criteria [0] == null);
                    break;

                default:
                    hasEmpty = ((Criteria.Count == 0) ||
                                (Criteria [0] == null));
                    break;
            }

            if (hasEmpty)
            {
                _log.Assert("empty criteria");
                return true;
            }

            // User may me using literals
            if ((!(string.IsNullOrWhiteSpace(LiteralPrefix))) &&
                (!(string.IsNullOrWhiteSpace(LiteralSuffix))))
            {
                // When both a prefix and a suffix exist the value will be wrapped, so even a blank
                // criterion still forms a literal such as ''; the blank checks below are skipped.
                return true;
            }

            // Between needs both bounds non-blank, In and NotIn fail if any list entry is blank,
            // and other operators look only at the first entry.
            switch (Operator)
            {
                case DbOperator.Between:
                case DbOperator.NotBetween:
                    if ((string.IsNullOrWhiteSpace(Criteria [0])) ||
                        (string.IsNullOrWhiteSpace(Criteria [1])))
                    {
                        return false;
                    }

                    break;

                case DbOperator.In:
                case DbOperator.NotIn:
                    if (Criteria.Any(criteria => (string.IsNullOrWhiteSpace(criteria))))
                    {
                        return false;
                    }

                    break;

                default:
                    if ((string.IsNullOrWhiteSpace(Criteria [0])))
                    {
                        return false;
                    }

                    break;
            }

            // Each criterion is substituted on a local copy so Criteria keeps its raw text; for
            // example "?Region", with Region set to an empty value, becomes blank and fails.
            foreach (var cur in Criteria.Where(c => c != null))
            {
                var copy = string.Copy(cur);
                filterVariables.DoReplacements(ref copy);
                if (string.IsNullOrWhiteSpace(copy))
                {
                    // Just say no!
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Replaces the first criterion, or adds it when the list is empty.
        /// </summary>
        public void SetCriteria (string criteria)
        {
            if (Criteria.Count == 0)
            {
                Criteria.Add(criteria);
            }
            else
            {
                Criteria [0] = criteria;
            }
        }

        /// <summary>
        /// Pads with nulls up to two entries before setting the second; an empty list becomes
        /// [null, value], which IsDataValid treats as missing for Between until SetCriteria fills
        /// slot 0.
        /// </summary>
        public void SetSecondCriteria (string criteria)
        {
            while (Criteria.Count < 2)
            {
                Criteria.Add(null);
            }

            Criteria [1] = criteria;
        }

        /// <summary>
        /// Keeps the caller's list itself, not a copy, so later changes to it show here.
        /// </summary>
        public void SetCriteriaList (List<string> newList)
        {
            Criteria = newList;
        }

        #endregion Methods

        #region Data members

        private static Log _log = new Log();

        #endregion Data members
    }
}
