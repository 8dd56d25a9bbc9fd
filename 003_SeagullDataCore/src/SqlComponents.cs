using System;
using System.Collections.Generic;

namespace Seagull.Data.Core
{
    /// <summary>
    /// contains the Fields, Query, OrderBy and other miscellaneous data used when using SQL Select
    /// to return data.
    /// </summary>
    public class SqlComponents
    {
        #region Properties
        /// <summary>
        /// This field contains the list of fields that are to be returned from the database.
        /// </summary>
        public List<FieldName> Fields
        {
            // The four lists are created once and only ever cleared, never replaced, so references
            // held by callers stay valid after Clear.
            get { return _fields; }
        }

        /// <summary>
        /// This field contains the list of joins.
        /// </summary>
        public List<JoinTablesData> Joins
        {
            get { return _joins; }
        }

        /// <summary>
        /// This field contains the query conditions.
        /// </summary>
        public List<QueryData> Queries
        {
            get { return _queries; }
        }

        /// <summary>
        /// This field contains the sort/orderby fields.
        /// </summary>
        public List<SortData> OrderBy
        {
            get { return _orderBy; }
        }

        /// <summary>
        /// This field set <c>DISTINCT</c> to <see langword="false"/> if supported the provider.
        /// It defaults to <see langword="true"/>.
        /// </summary>
        public bool AllowDuplicates
        {
            get;
            set;
        }

        /// <summary>
        /// This field, when <see langword="true"/> will ignore Prompts from the queries.
        /// </summary>
        public bool IgnoreQueryPrompts
        {
            get;
            set;
        }

        /// <summary>
        /// This field sets the Top N rows. that should be return from the provider. This should be
        /// greater <c>0</c> to use. If <c>Database.RowLimitStyle</c> is <c>LimitStyle.None</c> then
        /// this field is ignored.
        /// </summary>
        public int TopNRows
        {
            get;
            set;
        }

        /// <summary>
        /// This field is an instance of the <c>FilterVariables</c> class which contains a
        /// <c>string</c> keyed dictionaries holding the <c>FilterVariable</c> values specified in a filter.
        /// </summary>
        public FilterVariables FilterVariables
        {
            get;
            set;
        }

        /// <summary>
        /// This field if <c>true</c> will replace the variable, which is denoted by a prepending @ before
        /// the variable name, with the corresponding values from <c>FilterVariables.FilterVariable</c>.
        /// </summary>
        public bool ReplaceFilterVariables
        {
            // This reads true only when replacement was requested and at least one variable
            // exists. Setting it true with no variables still reads false.
            get { return _doReplacements && (FilterVariables != null) && (FilterVariables.Count > 0); }
            set { _doReplacements = value; }
        }

        /// <summary>
        /// This field contains the query filter expression.
        /// </summary>
        public string Filter
        {
            get;
            set;
        }

        /// <summary>
        /// This field, when set to true, will replace Query types bool, byte, char, DateTime,
        /// TimeSpan, double, float, short, int, long, sbyte, ushort, uint and ulong with an appropriately
        /// escaped parameter value for easier SQL code execution by external programs.
        /// </summary>
        public bool ReplaceNonNullQueryTypes
        {
            // This defaults to true through the backing field.
            get { return _replaceNonNullQueryTypes; }
            set { _replaceNonNullQueryTypes = value; }
        }
        #endregion

        #region Members
        /// <summary>
        /// See the <c>Fields</c> property for more details.
        /// </summary>
        private List<FieldName> _fields = new List<FieldName>();

        /// <summary>
        /// See the <c>Joins</c> property for more details.
        /// </summary>
        private List<JoinTablesData> _joins = new List<JoinTablesData>();

        /// <summary>
        /// See the <c>Queries</c> property for more details.
        /// </summary>
        private List<QueryData> _queries = new List<QueryData>();

        /// <summary>
        /// See the <c>OrderBy</c> property for more details.
        /// </summary>
        private List<SortData> _orderBy = new List<SortData>();

        /// <summary>
        /// See the <c>ReplaceNonNullQueryTypes</c> property for more details.
        /// </summary>
        private bool _replaceNonNullQueryTypes = true;

        /// <summary>
        /// See the <c>ReplaceFilterVariables</c> property for more details.
        /// </summary>
        private bool _doReplacements;
        #endregion

        #region Constructor
        /// <summary>
        /// Default constructor for an instance of <c>SqlComponents</c> class.
        /// </summary>
        public SqlComponents()
        {
            // The default allows duplicates, so DISTINCT is not requested unless a caller sets
            // this false.
            AllowDuplicates = true;
        }
        #endregion

        #region Methods
        /// <summary>
        /// This method clears all the contents of all the lists so that they can be reused later.
        /// </summary>
        public virtual void Clear()
        {
            // Clear empties the lists, the filter variables and Filter. AllowDuplicates,
            // IgnoreQueryPrompts, TopNRows and both replacement flags keep their values.
            Fields.Clear();
            Joins.Clear();
            OrderBy.Clear();
            Queries.Clear();

            // The FilterVariables object is kept and emptied. As a result ReplaceFilterVariables
            // reads false after Clear until variables are added again.
            if (FilterVariables != null)
                FilterVariables.Clear();
            Filter = null;
        }
        #endregion
    }
}
