using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using Seagull.Framework.Extensions;

namespace Seagull.Data.Core.DataAccess
{
    /// <summary>
    ///     Contains the base Database class.
    /// </summary>
    public abstract class Database
    {
        #region "Private _Fields"

        /// <summary>
        ///     the maximum number of characters in TopN hint, for a positive int
        /// </summary>
        private const int MaxCharactersInAPositiveInt = 10;

        /// <summary>
        ///     log for this class
        /// </summary>
        private static Framework.Logging.Log _log = new Framework.Logging.Log();

        #endregion

        /// <summary>
        ///     The connection type used for ODBC access (if any)
        /// </summary>
        protected ConnectionType _connectionType;

        /// <summary>
        ///     The parsing components.
        /// </summary>
        protected SqlParserComponents _components;

        /// <summary>
        ///     The current begin literal, based data type   
        /// </summary>
        private string _currentBeginLiteral;

        /// <summary>
        ///     The current end literal, based on data type.
        /// </summary>
        private string _currentEndLiteral;

        /// <summary>
        ///     the current DbOperator while parsing
        /// </summary>
        private DbOperator _currentOperator;

        /// <summary>
        ///     Initializes a new instance of the Database class.
        /// </summary>
        /// <param name="connectionType">
        ///     The connection type used for ODBC access (if any)
        /// </param>
        public Database(ConnectionType connectionType)
        {
            _connectionType = connectionType;
        }

        /// <summary>
        ///     Gets a value indicating whether the database supports DISTINCT in SELECT.
        /// </summary>
        public abstract bool IsDistinctKeywordSupported { get; }

        /// <summary>
        ///     Gets a value indicating whether the database supports custom Sql.
        /// </summary>
        public abstract bool IsCustomSqlSupported { get; }

        /// <summary>
        ///     Gets the database supported row limit style.
        /// </summary>
        public abstract LimitStyle RowLimitStyle { get; }

        /// <summary>
        ///     Gets a value indicating whether the database is file based.
        /// </summary>
        public abstract bool IsFileBased { get; }

        /// <summary>
        ///     Gets a value indicating whether the database supports SQL In/Not In and Between/Not Between operators.
        /// </summary>
        public abstract bool SupportsInBetween { get; }

        /// <summary>
        ///     Returns the database specific starting and ending delimiters for literal values.
        /// </summary>
        /// <param name="dbConnection">
        ///     The DbConnection being used.
        /// </param>
        /// <param name="fieldName">
        ///     The FieldName object (including database field name and metadata). 
        /// </param>
        /// <param name="startLiteralDelimiter">
        ///     The begin literal delimiter.
        /// </param>
        /// <param name="endLiteralDelimiter">
        ///     The ending literal delimiter.
        /// </param>
        /// <param name="exception">
        ///     The exception or null.
        /// </param>
        /// <returns>
        ///     true for success.
        /// </returns>
        public abstract bool GetLiteralDelimiters(
            DbConnection dbConnection, 
            FieldName fieldName, 
            out string startLiteralDelimiter, 
            out string endLiteralDelimiter, 
            out Exception exception);

        #region "Public Methods"

        /// <summary>
        ///     Parses a select statement.
        /// </summary>
        /// <param name="statementParseOptions">
        ///     the SQL parse options
        /// </param>
        /// <param name="exception">
        ///     Returns the exception raised, if any
        /// </param>
        /// <returns>
        ///     true for success
        /// </returns>
        public bool ParseSelectStatement(SqlParserComponents statementParseOptions, out Exception exception)
        {
            // Clauses are parsed in a fixed order: SELECT, DISTINCT, TOP/FIRST, fields, FROM,
            // WHERE, ORDER BY, then FETCH or LIMIT. Each step starts where the previous one left
            // ParserIndex, and results go into statementParseOptions, which is kept as
            // _components. exception is only set by a failed GetLiteralDelimiters call.
            exception = null;

            if (statementParseOptions == null)
            {
                HandleParsingError(SqlParserFailurePoint.Unknown, "SqlParserComponents is null");
                return false;
            }

            if (statementParseOptions.DbConnection == null)
            {
                HandleParsingError(SqlParserFailurePoint.Unknown, "connection is null");
                return false;
            }

            _components = statementParseOptions;

            if (_components == null)
            {
                HandleParsingError(SqlParserFailurePoint.Unknown, "null input statementParseOptions");
                return false;
            }

            // A whitespace-only statement returns false without setting FailurePoint or logging.
            if (string.IsNullOrWhiteSpace(_components.SelectStatement))
            {
                return false;
            }

            _log.Assert(_components.IsProperlyInitialized, _components.InitializeErrorMessageForAssert);

            if (!_components.IsProperlyInitialized)
            {
                HandleParsingError(SqlParserFailurePoint.Initial);
                return false;
            }

            // per requirements steal any whitespcae around the input Sql statement

            _components.SelectStatement = _components.SelectStatement.Trim();

            if (string.IsNullOrWhiteSpace(_components.SelectStatement))
            {
                HandleParsingError(SqlParserFailurePoint.Select, "empty trimmed SELECT");
                return false;
            }

            // should start with "SELECT "

            if (!ParseToken("SELECT "))
            {
                // The keyword needs a literal space after it, so "SELECT\t*" fails here. Matching
                // ignores case.
                HandleParsingError(SqlParserFailurePoint.Select, "SELECT expected");
                return false;
            }

            // Exceptions from any later step, including index errors on input that ends early, are
            // caught below and reported as ThrownException.
            try
            {
                SkipSpaces();
                // DISTINCT - optional
                if (IsDistinctKeywordSupported)
                {
                    // AllowDuplicates is written only when the database supports DISTINCT;
                    // otherwise its earlier value stands.
                    _components.AllowDuplicates = !ParseToken("DISTINCT ");
                }

                // per Sql standard, can be more spaces after DISTINCT, even though it is not sensible
                SkipSpaces();
                
                // TopN - optional
                if (RowLimitStyle == LimitStyle.TopN && ParseToken("TOP "))
                {
                    SkipSpaces();
                    ParseTopN();
                }
                else if (RowLimitStyle == LimitStyle.FirstN && ParseToken("FIRST "))
                {
                    SkipSpaces();
                    ParseTopN();
                    SkipSpaces();

                    // DISTINCT - optional, def for Firebird
                    if (IsDistinctKeywordSupported)
                    {
                        // FIRST n may be followed by DISTINCT, so DISTINCT is tested again after
                        // the row count.
                        _components.AllowDuplicates = !ParseToken("DISTINCT ");
                    }
                }

                SkipSpaces();

                // fields
                // allow for parsing error to occur here
                if (!ParseFieldNames())
                {
                    // The caller's failure point replaces whatever HandleParsingError recorded
                    // inside the step, so FailurePoint names the clause that failed.
                    _components.FailurePoint = SqlParserFailurePoint.Fields;
                    return false;
                }

                // FROM clause
                // allow for parsing error to occur here
                if (!ParseFromClause())
                {
                    _components.FailurePoint = SqlParserFailurePoint.From;
                    return false;
                }

                // WHERE clause
                // There is a WHERE, so check how it ends
                // allow for parsing error to occur here
                if (!ParseWhereClause(out exception))
                {
                    _components.FailurePoint = SqlParserFailurePoint.Where;
                    return false;
                }

                // fix up fields that have no table names
                if (DatabaseUtility.IsSingleTable(_components.Joins))
                {
                    // Only WHERE conditions get the table name filled in; Fields and OrderBy keep
                    // what the parser gave them. Joins[0].LeftTable is the one FROM table.
                    foreach (QueryData queryData in _components.Queries)
                    {
                        if (string.IsNullOrEmpty(queryData.FieldName.TableName))
                        {
                            queryData.FieldName.TableName = _components.Joins[0].LeftTable.Name;
                        }
                    }
                }

                // OrderBy Clause
                // allow for parsing error to occur here
                if (!ParseSortClause())
                {
                    _components.FailurePoint = SqlParserFailurePoint.OrderBy;
                    return false;
                }

                // FETCH FIRST N or LIMIT N
                SkipSpaces();

                // Only the clause matching RowLimitStyle is parsed. A clause of the other style
                // stays in the input and fails the end check below.
                if (RowLimitStyle == LimitStyle.FetchFirstN && !ParseFetchClause())
                {
                    _components.FailurePoint = SqlParserFailurePoint.Fetch;
                    return false;
                }

                if (RowLimitStyle == LimitStyle.LimitN && !ParseLimitClause())
                {
                    _components.FailurePoint = SqlParserFailurePoint.Limit;
                    return false;
                }

                // all components parsed, check for extra stuff at end of Sql statement
                if (!IsAtEnd())
                {
                    HandleParsingError(SqlParserFailurePoint.End, "Extra data after Sql statement.");
                    return false;
                }

                // done
                return true;
            }
            catch (Exception e)
            {
                // HandleParsingError is not called here. The flattened message is stored in
                // ParserErrorMessage for the caller.
                _log.Assert(e.FlattenMessage());

                _components.FailurePoint = SqlParserFailurePoint.ThrownException;
                _components.ParserErrorMessage = e.FlattenMessage();
                return false;
            }
        }

        /// <summary>
        ///     Composes the date time offset in the format as 2002-04-02 11:28:57.855430+02:00.
        /// </summary>
        /// <param name="dbDataReader">
        ///     The open DbDataReader
        /// </param>
        /// <param name="column">
        ///     the zero based column in question
        /// </param>
        /// <returns>
        ///     The string in the format 2000-04-02 11:28:57.8554360+02:00.
        /// </returns>
        public virtual string GetDateTimeOffsetAsString(DbDataReader dbDataReader, int column)
        {
            // The base class has no conversion; it asserts and returns an empty string.
            _log.Assert("GetDateTimeOffsetAsString is not implemented.");
            return "";
        }

        /// <summary>
        /// convert timespan data to time format if needed.
        /// </summary>
        /// <param name="timeData">
        /// data to convert
        /// </param>
        /// <returns>
        /// data in time format if needed.
        /// </returns>
        public virtual string ConvertTimeSpanDataToTimeFormatIfNeeded(string timeData)
        {
            return timeData;
        }

        /// <summary>
        ///     Composes the time span as a string in time format.
        /// </summary>
        /// <param name="dbDataReader">
        ///     The open dataReader
        /// </param>
        /// <param name="column">
        ///     The column
        /// </param>
        /// <returns>
        ///     The string in format 8:20:00
        /// </returns>
        public virtual string GetTimeSpanAsString(DbDataReader dbDataReader, int column)
        {
            // The base class has no conversion; it asserts and returns an empty string.
            _log.Assert("GetTimeSpanAsString is not implemented.");
            return "";
        }

        /// <summary>
        ///     Gets the single (float) from dbDataReader as a string using .NET conventions.
        /// </summary>
        /// <param name="dbDataReader">
        ///     The open dbDataReader.
        /// </param>
        /// <param name="column">
        ///     The column.
        /// </param>
        /// <returns>
        ///     The float string
        /// </returns>
        public virtual string GetSingleAsString(DbDataReader dbDataReader, int column)
        {
            if (dbDataReader == null)
            {
                _log.Assert("null dbDataReader");
                return "";
            }

            // ToString() formats with the current culture, so the decimal separator follows it.
            return dbDataReader.GetFloat(column).ToString();
        }

        /// <summary>
        ///     Called after field names are parsed, base version does nothing.
        /// </summary>
        /// <param name="fieldNames">
        ///     The field names as parsed.
        /// </param>
        public virtual void PostParseFieldNames(List<FieldName> fieldNames)
        {
        }

        #endregion

        #region "Private Methods"

        #region "Parens"

        /// <summary>
        /// count and skip over paren character.
        /// </summary>
        /// <param name="paren">paren like ( or )</param>
        /// <returns>
        /// count of parens skipped
        /// </returns>
        private int CountAndSkipParens(char paren)
        {
            // Whitespace between parens is skipped, so ") )" counts 2.
            int count = 0;
            while (!IsAtEnd() && _components.SelectStatement[_components.ParserIndex] == paren)
            {
                ++count;
                ++_components.ParserIndex;
                SkipSpaces();
            }

            return count;
        }

        /// <summary>
        /// count and skip  over left parens
        /// </summary>
        /// <returns>
        /// count of left parens skipped
        /// </returns>
        private int CountAndSkipLeftParens()
        {
            return CountAndSkipParens('(');
        }

        /// <summary>
        /// count and skip right parens
        /// </summary>
        /// <returns>
        /// count of right parens skipped
        /// </returns>
        private int CountAndSkipRightParens()
        {
            return CountAndSkipParens(')');
        }

        /// <summary>
        /// get left parens and Nots, like ((NOT
        /// </summary>
        /// <returns>
        /// string of left parens and NOTs
        /// </returns>
        private string GetLeftParensAndNots()
        {
            StringBuilder result = new StringBuilder(50);

            // returns ((NOT
            while (!IsAtEnd())
            {

                // Collects the prefix of a condition as text for QueryData. "((NOT(" becomes
                // "((NOT (", with a space put between NOT and a following paren.
                if (_components.SelectStatement[_components.ParserIndex] == '(')
                {
                    // separate a paren that follows NOT
                    if (result.Length > 0 && result[result.Length - 1] == 'T')
                    {
                        result.Append(" ");
                    }

                    result.Append('(');

                    ++_components.ParserIndex;
                }
                else if (IsAtToken("NOT")
                         && _components.ParserIndex + 3 < _components.SelectStatementLength
                         && (char.IsWhiteSpace(_components.SelectStatement[_components.ParserIndex + 3])
                             || _components.SelectStatement[_components.ParserIndex + 3] == '(')
                         && ParseToken("NOT"))
                {
                    // Reached only when NOT is followed by whitespace or '(', so a field whose
                    // name starts with NOT is left for the field parser.
                    result.Append("NOT");
                    SkipSpaces();
                }
                else
                {
                    break;
                }
            }

            return result.ToString();
        }

        #endregion

        /// <summary>
        /// checks whether at end of sql
        /// </summary>
        /// <returns>
        /// true if at end
        /// </returns>
        private bool IsAtEnd()
        {
            return _components.ParserIndex >= _components.SelectStatementLength;
        }

        /// <summary>
        /// check whether this is at order by
        /// </summary>
        /// <returns>
        /// true if this is at order by
        /// </returns>
        private bool IsAtOrderBy()
        {
            return IsAtToken("ORDER BY ");
        }

        /// <summary>
        /// check if this at a token
        /// </summary>
        /// <param name="token">
        /// the token to check 
        /// </param>
        /// <returns>
        /// true if at this token after spaces
        /// </returns>
        private bool IsAtToken(string token)
        {
            // Matching ignores case under the current culture, and the length check keeps
            // Substring in range. A token ending in a space needs an actual space character, not a
            // tab.
            return !IsAtEnd()
                   && _components.SelectStatement.Length - _components.ParserIndex >= token.Length
                   &&
                   _components.SelectStatement.Substring(_components.ParserIndex, token.Length).StartsWith
                       (
                           token, 
                           StringComparison.CurrentCultureIgnoreCase
                       );
        }

        /// <summary>
        /// check whether we are at a where clause
        /// </summary>
        /// <returns>
        /// true if this is at a where clause
        /// </returns>
        private bool IsAtWhere()
        {
            return IsAtToken("WHERE ");
        }

        /// <summary>
        /// check whether we are at a fetch clause
        /// </summary>
        /// <returns>
        /// true if we are at a fetch clause
        /// </returns>
        private bool IsAtFetch()
        {
            return IsAtToken("FETCH ");
        }

        /// <summary>
        /// check whether we are at a limit clause
        /// </summary>
        /// <returns>
        /// true if we are at a limit clause
        /// </returns>
        private bool IsAtLimit()
        {
            return IsAtToken("LIMIT ");
        }

        // Cannot assume that there is a full criteria
        /// <summary>
        /// parse criteria
        /// </summary>
        /// <param name="criteria">
        /// the resultant criteria
        /// </param>
        /// <returns>
        /// true for success
        /// </returns>
        private bool ParseCriteria(out string criteria)
        {
            SkipSpaces();
            // An empty begin literal means the value is unquoted. That is the case after a literal
            // left side cleared the delimiters, or when GetLiteralDelimiters returns none for the
            // field.
            if (string.IsNullOrWhiteSpace(_currentBeginLiteral))
            {
                // no quoting, and no < or > as those are treated elsewhere
                int beginIndex = _components.ParserIndex;
                _components.ParserIndex = _components.ParserIndex;

                // inside an IN list, stop at a comma or the closing paren
                if (_currentOperator == DbOperator.In || _currentOperator == DbOperator.NotIn)
                {
                    // Inside IN ( ... ), only a comma or ')' ends an unquoted value, so spaces
                    // within it stay part of the value. Elsewhere, whitespace or ')' ends it, so
                    // "x = 5)" yields "5" and leaves the paren for CountAndSkipRightParens.
                    while (!IsAtEnd()
                           && _components.SelectStatement[_components.ParserIndex] != ',' 
                           && _components.SelectStatement[_components.ParserIndex] != ')')
                    {
                        ++_components.ParserIndex;
                    }
                }
                else
                {
                    while (!IsAtEnd() && !char.IsWhiteSpace(_components.SelectStatement[_components.ParserIndex])
                           && _components.SelectStatement[_components.ParserIndex] != ')')
                    {
                        ++_components.ParserIndex;
                    }
                }

                criteria = _components.SelectStatement.Substring(beginIndex, _components.ParserIndex - beginIndex);
                SkipSpaces();
                return true;
            }

            // check if required string is not present
            if (!ParseToken(_currentBeginLiteral))
            {
                criteria = "";
                HandleParsingError(SqlParserFailurePoint.Where, "Starting criteria delimiter missing.");
                return false;
            }

            bool foundEmbeddedLiteralDelimiters = false;
            // The value starts after the opening delimiter, and the substring below stops before
            // the closing one, so neither delimiter is part of the criteria.
            int criteriaRealStart = _components.ParserIndex;

            // get criteria
            // keep going until we see an ending literal delimiter
            // or an embedded literal delimiter
            // embedded literal delimiters are doubled.
            while (!IsAtEnd() && !IsAtToken(_currentEndLiteral))
            {
                ++_components.ParserIndex;
            }

            // ParseToken consumes the first end delimiter. If the same single-character delimiter
            // follows at once, the pair is an escaped delimiter inside the value and the scan goes
            // on to the next end delimiter.
            if (!ParseToken(_currentEndLiteral))
            {
                criteria = "";
                HandleParsingError(SqlParserFailurePoint.Where, "Ending criteria delimiter missing.");
                return false;
            }

            // check if there is a second literal that indicates an embedded literal
            while (_currentEndLiteral.Length == 1
                   && _components.ParserIndex < _components.SelectStatementLength
                   && _components.SelectStatement[_components.ParserIndex] == _currentEndLiteral[0])
            {
                // two end literal delimiters adjacent, so skip the second one and keep going
                ++_components.ParserIndex;

                foundEmbeddedLiteralDelimiters = true;

                // after the ++_components.ParserIndex, we may no longer be at the end string
                while (!IsAtEnd() && !IsAtToken(_currentEndLiteral))
                {
                    ++_components.ParserIndex;
                }

                if (!ParseToken(_currentEndLiteral))
                {
                    criteria = "";
                    HandleParsingError(SqlParserFailurePoint.Where, "Ending criteria delimiter missing.");
                    return false;
                }
            }

            // criteria is everything before the (possibly multiple) ending literal delimiters
            criteria = _components.SelectStatement.Substring(
                criteriaRealStart, 
                _components.ParserIndex - criteriaRealStart - _currentEndLiteral.Length);

            // if there were one or more embedded literal delimiters, then change the double delimiters to single delims
            if (foundEmbeddedLiteralDelimiters)
            {
                // With ' as both delimiters, 'O''Brien' first stops after "O", skips the second
                // quote and scans on to the closing one. The substring is O''Brien, and this
                // replace turns it into O'Brien.
                criteria = criteria.Replace(_currentEndLiteral + _currentEndLiteral, _currentEndLiteral);
            }

            // skip over any spaces before the next lexema
            SkipSpaces();
            return true;
        }

        /// <summary>
        /// Parses a field name
        /// </summary>
        /// <returns>
        /// the resulting field name
        /// </returns>
        private FieldName ParseFieldName()
        {
            int parserIndex = _components.ParserIndex;

            // The index goes through a local copy and is written back. A null result means no name
            // could be read, and every caller treats null as failure.
            FieldName ret = DatabaseParser.ParseFieldName(
                _components.SelectStatement, 
                ref parserIndex, 
                _components.FieldStartQuoteFirstChar, 
                _components.FieldEndQuoteFirstChar,
                true);

            _components.ParserIndex = parserIndex;
            return ret;
        }

        /// <summary>
        /// parse a field name or literal
        /// </summary>
        /// <param name="fieldName">
        /// the parsed field name, if there is one
        /// </param>
        /// <param name="leftLiteral">
        /// the parsed literal if there is one
        /// </param>
        /// <param name="exception">
        /// any exception raised 
        /// </param>
        /// <returns>
        /// true for success
        /// </returns>
        private bool ParseFieldNameOrLiteral(out FieldName fieldName, out string leftLiteral, out Exception exception)
        {
            exception = null;
            int parserIndex = _components.ParserIndex;

            bool ret = DatabaseParser.ParseFieldNameOrLiteral(
                _components.SelectStatement, 
                ref parserIndex, 
                _components.FieldStartQuoteFirstChar, 
                _components.FieldEndQuoteFirstChar, 
                out fieldName, 
                out leftLiteral,
                true);
            // true: literal strings are quoted

            _components.ParserIndex = parserIndex;

            // failed to get literal delimiters

            if (leftLiteral != null)
            {
                _currentBeginLiteral = null;
                _currentEndLiteral = null;
            }
            else if (!GetLiteralDelimiters(
                _components.DbConnection as DbConnection, 
                fieldName, 
                out _currentBeginLiteral, 
                out _currentEndLiteral, 
                out exception))
            {
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Parses a list of field names
        /// </summary>
        /// <returns>
        /// true for success
        /// </returns>
        private bool ParseFieldNames()
        {
            SkipSpaces();
            _components.Fields.Clear();

            // '*' leaves Fields empty and skips PostParseFieldNames.
            if (_components.SelectStatement[_components.ParserIndex] == '*')
            {
                ++_components.ParserIndex;
                SkipSpaces();
                return true;
            }

            for (; ;)
            {
                FieldName fieldName = ParseFieldName();
                if (fieldName == null)
                {
                    return false;
                }

                _components.Fields.Add(fieldName);
                SkipSpaces();

                // A name not followed by ',' ends the list; FROM is expected next.
                if (_components.SelectStatement[_components.ParserIndex] != ',')
                {
                    break;
                }

                ++_components.ParserIndex;
                SkipSpaces();
            }

            PostParseFieldNames(_components.Fields);

            // parsed field name list successfully
            return true;
        }

        /// <summary>
        /// Parse from clause without any explicit join operators
        /// </summary>
        /// <returns>
        /// true for success
        /// </returns>
        private bool ParseFromClause()
        {
            SkipSpaces();
            if (!ParseToken("FROM "))
            {
                HandleParsingError(SqlParserFailurePoint.Fields, "Error in  fields");
                return false;
            }

            int parenCount = CountAndSkipLeftParens();

            if (parenCount != 0)
            {
                TableName leftTableName = null;
                if (!ParseTableName(ref leftTableName))
                {
                    return false;
                }

                // Nested joins put n leading parens before n + 1 joins. "FROM ((a INNER JOIN b ON
                // a.k = b.k) INNER JOIN c ON b.k = c.k) INNER JOIN d ON c.k = d.k" has 2 parens,
                // so parenCount becomes 3. Each pass parses one join, and every pass but the last
                // must end at ')'.
                ++parenCount;

                while (parenCount > 0)
                {
                    if (!ParsePartialJoin(leftTableName))
                    {
                        return false;
                    }

                    if (parenCount != 1)
                    {
                        // After the first nested join the left table is null, so ParsePartialJoin
                        // takes it from the ON fields.
                        leftTableName = null;
                        SkipSpaces();

                        // now find close paren
                        if (_components.SelectStatement[_components.ParserIndex] == ')')
                        {
                            ++_components.ParserIndex;
                        }
                        else
                        {
                            HandleParsingError(SqlParserFailurePoint.Fields, "missing )");
                            return false;
                        }
                    }

                    --parenCount;
                }
            }
            else
            {
                TableName leftTableName = null;
                if (!ParseTableName(ref leftTableName))
                {
                    return false;
                }

                SkipSpaces();

                // check for single table with no JOINS
                // the final test is for syntax error, force caller to handle this
                if (IsAtEnd()
                    || IsAtWhere()
                    || IsAtOrderBy()
                    || (RowLimitStyle == LimitStyle.FetchFirstN && IsAtFetch())
                    || (RowLimitStyle == LimitStyle.LimitN && IsAtLimit()))
                {
                    AddDefaultJoin(leftTableName);
                    return true;
                }

                return ParsePartialJoin(leftTableName);
            }

            return true;
        }

        /// <summary>
        /// add default join if only one table
        /// </summary>
        /// <param name="leftTableName">
        /// the left table name
        /// </param>
        private void AddDefaultJoin(TableName leftTableName)
        {
            // A one-table FROM is stored as a join with JoinMethod.None and only LeftTable set.
            // ParseSelectStatement later copies this table's name into WHERE fields that lack one.
            JoinTablesData newJoinTable = new JoinTablesData();
            newJoinTable.LeftTable = leftTableName;
            newJoinTable.JoinMethod = JoinMethod.None;
            _components.Joins.Add(newJoinTable);
        }

        /// <summary>
        /// parse on
        /// </summary>
        /// <param name="joinMethod">
        /// the join method, like left outer join
        /// </param>
        /// <param name="leftFieldName">
        /// the left field name
        /// </param>
        /// <param name="rightFieldName">
        /// the right field name
        /// </param>
        /// <param name="op">
        /// the join operator
        /// </param>
        /// <returns>
        /// true for success
        /// </returns>
        private bool ParseOn(JoinMethod joinMethod, out FieldName leftFieldName, out FieldName rightFieldName, out DbOperator op)
        {
            leftFieldName = null;
            rightFieldName = null;
            op = DbOperator.Equal;

            SkipSpaces();
            if (!ParseToken("ON "))
            {
                // WHERE is accepted in place of ON. The condition read here becomes the join
                // condition and is not added to Queries.
                if (!ParseToken("WHERE "))
                {
                    HandleParsingError(SqlParserFailurePoint.From, "ON or WHERE expected");
                    return false;
                }
            }

            leftFieldName = ParseFieldName();
            if (leftFieldName == null)
            {
                return false;
            }

            if (!ParseOperatorForON(out op))
            {
                return false;
            }

            rightFieldName = ParseFieldName();

            return rightFieldName != null;
        }

        /// <summary>
        /// parse operator and criteria, including those at end of query
        /// </summary>
        /// <param name="criteria1">
        /// first criteria, or only criteria if only one is allowed
        /// </param>
        /// <param name="criteria2">
        /// second criteria if there is one
        /// </param>
        /// <param name="criteriaList">
        /// list of criteria for In and Not In
        /// </param>
        /// <returns>
        /// true for success
        /// </returns>
        private bool ParseOperatorAndCriteria(out string criteria1, out string criteria2, out List<string> criteriaList)
        {
            // _currentOperator is a field: ParseCriteria reads it to pick the IN-list stopping
            // rule, and ParseWhereClause copies it into the QueryData, so it has to be set before
            // each ParseCriteria call.
            _currentOperator = DbOperator.Equal;
            criteria1 = "";
            criteria2 = "";
            criteriaList = null;
            SkipSpaces();
            if (_components.SelectStatement[_components.ParserIndex] == DatabaseSupport.OperatorEqual)
            {
                _currentOperator = DbOperator.Equal;
                ++_components.ParserIndex;
                return ParseCriteria(out criteria1);
            }

            // The longer comparison operators are tried before the single-character '<' and '>'
            // checks below, so an operator that begins with one of those characters is not cut
            // short to its first character.
            if (ParseToken(DatabaseSupport.OperatorNotEqual))
            {
                _currentOperator = DbOperator.NotEqual;
                return ParseCriteria(out criteria1);
            }

            if (ParseToken(DatabaseSupport.OperatorLessThanOrEqual))
            {
                _currentOperator = DbOperator.LessThanOrEqual;
                return ParseCriteria(out criteria1);
            }

            if (ParseToken(DatabaseSupport.OperatorGreaterThanOrEqual))
            {
                _currentOperator = DbOperator.GreaterThanOrEqual;
                return ParseCriteria(out criteria1);
            }

            if (_components.SelectStatement[_components.ParserIndex] == DatabaseSupport.OperatorLessThan)
            {
                _currentOperator = DbOperator.LessThan;
                ++_components.ParserIndex;
                return ParseCriteria(out criteria1);
            }

            if (_components.SelectStatement[_components.ParserIndex] == DatabaseSupport.OperatorGreaterThan)
            {
                _currentOperator = DbOperator.GreaterThan;
                ++_components.ParserIndex;
                return ParseCriteria(out criteria1);
            }

            if (ParseToken(DatabaseSupport.OperatorLike))
            {
                _currentOperator = DbOperator.Like;
            }
            else if (ParseToken(DatabaseSupport.OperatorNotLike))
            {
                _currentOperator = DbOperator.NotLike;
            }
            else if (ParseToken(DatabaseSupport.OperatorBetween))
            {
                _currentOperator = DbOperator.Between;
            }
            else if (ParseToken(DatabaseSupport.OperatorNotBetween))
            {
                _currentOperator = DbOperator.NotBetween;
            }
            else if (ParseToken(DatabaseSupport.OperatorIn))
            {
                _currentOperator = DbOperator.In;
            }
            else if (ParseToken(DatabaseSupport.OperatorNotIn))
            {
                _currentOperator = DbOperator.NotIn;
            }
            else
            {
                HandleParsingError(SqlParserFailurePoint.Where, "invalid operator");
                return false;
            }

            SkipSpaces();

            if (_currentOperator == DbOperator.Between || _currentOperator == DbOperator.NotBetween)
            {
                if (!ParseCriteria(out criteria1))
                {
                    return false;
                }

                // BETWEEN a AND b puts the value before AND in criteria1 and the value after it in
                // criteria2. ParseCriteria has already skipped the spaces after the first value.
                if (!ParseToken("AND"))
                {
                    HandleParsingError(SqlParserFailurePoint.Where, "AND expected");
                    return false;
                }

                return ParseCriteria(out criteria2);
            }

            if (_currentOperator == DbOperator.In || _currentOperator == DbOperator.NotIn)
            {
                // get the inner criteria list, allowing literal returns unquoted
                if (_components.SelectStatement[_components.ParserIndex++] != '(')
                {
                    // Reached when the character after IN/NOT IN is not '('. The values are then
                    // read one by one for as long as a ',' follows each.
                    HandleParsingError(SqlParserFailurePoint.Where, "Invalid IN specification.");
                    return false;
                }

                // get the inner criteria list
                criteriaList = new List<string>();
                string currentCriteria;

                for (;;)
                {
                    if (!ParseCriteria(out currentCriteria))
                    {
                        return false;
                    }

                    criteriaList.Add(currentCriteria);
                    if (_components.SelectStatement[_components.ParserIndex] != ',')
                    {
                        break;
                    }

                    ++_components.ParserIndex;
                }

                // make sure the last char was a ')'
                if (_components.SelectStatement[_components.ParserIndex] == ')')
                {
                    ++_components.ParserIndex;
                }
                else
                {
                    HandleParsingError(SqlParserFailurePoint.Where, "Invalid IN specification.");
                    return false;
                }
            }

            // check for beginnign, contains, or ending
            // select * from customers where companyname like "%xyz"
            if (_currentOperator == DbOperator.Like || _currentOperator == DbOperator.NotLike)
            {
                if (!ParseCriteria(out criteria1))
                {
                    return false;
                }

                // now scan the string for signs of Contains, BeginsWith, or EndsWith
                int indexInString = 0;
                int stringLength = criteria1.Length;
                int percentSymbolIndex;

                // at start
                bool foundAtStart = false;
                bool foundAtEnd = false;
                bool foundSomewhereInsideString = false;

                // Classifies the LIKE pattern by where '%' appears. Only a leading '%' lets the
                // scan go on; a '%' in the last position or anywhere in the middle ends it.
                // "%abc%" becomes Contains "abc", "%abc" becomes EndsWith "abc" and "abc%" becomes
                // BeginsWith "abc". "a%c" or "%a%c" keep Like/NotLike with the pattern unchanged.
                // A lone "%" counts only as leading, so it becomes EndsWith with an empty
                // criteria.
                while ((percentSymbolIndex = criteria1.IndexOf('%', indexInString)) != -1)
                {
                    if (percentSymbolIndex == 0)
                    {
                        foundAtStart = true;
                    }
                    else if (percentSymbolIndex == stringLength - 1)
                    {
                        foundAtEnd = true;
                        break;
                    }
                    else
                    {
                        foundSomewhereInsideString = true;
                        break;
                    }

                    indexInString = percentSymbolIndex + 1;
                }

                if (!foundSomewhereInsideString)
                {
                    if (foundAtStart || foundAtEnd)
                    {
                        if (foundAtStart && (foundAtEnd != false))
                        {
                            // contains
                            if (_currentOperator == DbOperator.Like)
                            {
                                _currentOperator = DbOperator.Contains;
                            }
                            else
                            {
                                _currentOperator = DbOperator.DoesNotContain;
                            }

                            // Drops one character from each end: "%abc%" (length 5) gives
                            // Substring(1, 3) = "abc", and "%%" (length 2) gives the empty string.
                            criteria1 = criteria1.Length > 2 ? criteria1.Substring(1, criteria1.Length - 2) : "";
                        }
                        else if (foundAtStart)
                        {
                            // ends with 
                            if (_currentOperator == DbOperator.Like)
                            {
                                _currentOperator = DbOperator.EndsWith;
                            }
                            else
                            {
                                _currentOperator = DbOperator.DoesNotEndWith;
                            }

                            criteria1 = criteria1.Substring(1);
                        }
                        else if (foundAtEnd)
                        {
                            // begins with
                            if (_currentOperator == DbOperator.Like)
                            {
                                _currentOperator = DbOperator.BeginsWith;
                            }
                            else
                            {
                                _currentOperator = DbOperator.DoesNotBeginWith;
                            }

                            criteria1 = criteria1.Length > 1 ? criteria1.Substring(0, criteria1.Length - 1) : "";
                        }
                    }
                }
            }

            SkipSpaces();
            return true;
        }

        /// <summary>
        /// parse the operator of a join condition, eg "on x.company=z.company"
        /// </summary>
        /// <param name="op">
        /// the operator
        /// </param>
        /// <returns>
        /// true for success
        /// </returns>
        private bool ParseOperatorForON(out DbOperator op)
        {
            SkipSpaces();
            op = DbOperator.Equal;
            // A join condition allows only comparison operators; LIKE, BETWEEN and IN are
            // rejected. The longer operators are again tried before '<' and '>'.
            if (_components.SelectStatement[_components.ParserIndex] == DatabaseSupport.OperatorEqual)
            {
                op = DbOperator.Equal;
                ++_components.ParserIndex;
            }
            else if (ParseToken(DatabaseSupport.OperatorNotEqual))
            {
                op = DbOperator.NotEqual;
            }
            else if (ParseToken(DatabaseSupport.OperatorLessThanOrEqual))
            {
                op = DbOperator.LessThanOrEqual;
            }
            else if (ParseToken(DatabaseSupport.OperatorGreaterThanOrEqual))
            {
                op = DbOperator.GreaterThanOrEqual;
            }
            else if (_components.SelectStatement[_components.ParserIndex] == DatabaseSupport.OperatorLessThan)
            {
                op = DbOperator.LessThan;
                ++_components.ParserIndex;
            }
            else if (_components.SelectStatement[_components.ParserIndex] == DatabaseSupport.OperatorGreaterThan)
            {
                op = DbOperator.GreaterThan;
                ++_components.ParserIndex;
            }
            else
            {
                HandleParsingError(SqlParserFailurePoint.From, "invalid operator");
                return false;
            }

            SkipSpaces();
            return true;
        }

        /// <summary>
        /// parse a JOIN 
        /// </summary>
        /// <param name="leftTableName">
        /// the name of the left table
        /// </param>
        /// <returns>
        /// true for success
        /// </returns>
        private bool ParsePartialJoin(TableName leftTableName)
        {
            SkipSpaces();
            TableName rightTableName = null;
            JoinMethod joinMethod;
            if (ParseToken("INNER JOIN "))
            {
                joinMethod = JoinMethod.Inner;
            }
            else if (ParseToken("LEFT OUTER JOIN "))
            {
                joinMethod = JoinMethod.LeftOuter;
            }
            else if (ParseToken("FULL OUTER JOIN "))
            {
                joinMethod = JoinMethod.FullOuter;
            }
            else if (ParseToken("RIGHT OUTER JOIN "))
            {
                joinMethod = JoinMethod.RightOuter;
            }
            else if (_components.SelectStatement[_components.ParserIndex] == ',')
            {
                // A comma is an implicit inner join. Its condition comes from ON or from a
                // following WHERE (see ParseOn), so "FROM a, b WHERE a.k = b.k" uses that WHERE
                // condition as the join.
                joinMethod = JoinMethod.Inner;
                ++_components.ParserIndex;
                SkipSpaces();
            }
            else
            {
                HandleParsingError(SqlParserFailurePoint.From, "join not found");
                return false;
            }

            if (!ParseTableName(ref rightTableName))
            {
                return false;
            }

            SkipSpaces();
            FieldName leftFieldName, rightFieldName;
            DbOperator op;
            if (!ParseOn(joinMethod, out leftFieldName, out rightFieldName, out op))
            {
                return false;
            }

            JoinTablesData newJoinTable = new JoinTablesData();

            if (leftTableName == null)
            {
                // in the form of tbl.x = tdb.c, explicitly swap where required
                if (_components.Joins.Count < 1)
                {
                    // A join without a known left table must follow an earlier join.
                    HandleParsingError(SqlParserFailurePoint.From, "missing tables");
                    return false;
                }

                // assume that the join table and the on table are the same and the order is:
                // ON <joined table>.x = <other table>.y
                if (rightTableName.Schema + rightTableName.Name == rightFieldName.RecordSetName
                                                                    + rightFieldName.TableName)
                {
                    // Tables are matched by Schema + Name against RecordSetName + TableName. Here
                    // the right ON field belongs to the table being joined, so the left table is
                    // the left field's table.
                    leftTableName
                        = new TableName(
                            leftFieldName.RecordSetName, 
                            leftFieldName.TableName, 
                            _components.FieldStartQuote, 
                            _components.FieldEndQuote);
                }
                else if (rightTableName.Schema + rightTableName.Name
                         == leftFieldName.RecordSetName + leftFieldName.TableName)
                {
                    // the ON clause is of form ON <other table>.y = <joined table>.x so 
                    // switch all the items so the join tables get switched
                    leftTableName = rightTableName;
                    // Here the left ON field belongs to the table being joined. That table becomes
                    // LeftTable and the right field's table becomes RightTable, so the tables line
                    // up with the fields as written.
                    rightTableName = new TableName(
                        rightFieldName.RecordSetName, 
                        rightFieldName.TableName, 
                        _components.FieldStartQuote, 
                        _components.FieldEndQuote);
                }
                else
                {
                    // If neither ON field names the joined table, the left field's table is used.
                    leftTableName = new TableName(
                        leftFieldName.RecordSetName, 
                        leftFieldName.TableName, 
                        _components.FieldStartQuote, 
                        _components.FieldEndQuote);
                }
            }

            newJoinTable.LeftTable = leftTableName;
            newJoinTable.LeftField = leftFieldName;
            newJoinTable.RightTable = rightTableName;
            newJoinTable.RightField = rightFieldName;
            newJoinTable.JoinMethod = joinMethod;
            newJoinTable.JoinOperator = op;
            _components.Joins.Add(newJoinTable);
            return true;
        }

        /// <summary>
        /// parse an ORDER BY clause
        /// </summary>
        /// <returns>
        /// true for success
        /// </returns>
        private bool ParseSortClause()
        {
            if (IsAtEnd())
            {
                return true;
            }

            SkipSpaces();
            if (!IsAtOrderBy())
            {
                // ORDER BY is optional
                return true;
            }

            // skip "ORDER BY " including the space
            _components.ParserIndex += 9;

            // Each sort field defaults to Ascending. ASC or DESC may follow, and after it only a
            // comma, the end, or this database's FETCH/LIMIT clause. "ORDER BY a, b DESC" gives
            // (a, Ascending) and (b, Descending).
            while (!IsAtEnd())
            {
                SkipSpaces();
                FieldName fieldName = ParseFieldName();
                if (fieldName == null)
                {
                    return false;
                }

                SkipSpaces();

                bool foundFetch = (RowLimitStyle == LimitStyle.FetchFirstN && IsAtFetch());
                bool foundLimit = (RowLimitStyle == LimitStyle.LimitN && IsAtLimit());
                
                if (IsAtEnd() || foundFetch || foundLimit)
                {
                    SortData sortData = new SortData(fieldName, SortDirection.Ascending);
                    _components.OrderBy.Add(sortData);
                    return true;
                }

                if (_components.SelectStatement[_components.ParserIndex] == ',')
                {
                    SortData sortData = new SortData(fieldName, SortDirection.Ascending);
                    _components.OrderBy.Add(sortData);
                    ++_components.ParserIndex;
                }
                else
                {
                    if (ParseToken("ASC"))
                    {
                        SortData sortData = new SortData(fieldName, SortDirection.Ascending);
                        _components.OrderBy.Add(sortData);
                    }
                    else if (ParseToken("DESC"))
                    {
                        SortData sortData = new SortData(fieldName, SortDirection.Descending);
                        _components.OrderBy.Add(sortData);
                    }
                    else
                    {
                        HandleParsingError(SqlParserFailurePoint.From, "ASC, DESC, comma or end of statement expected");
                        return false;
                    }

                    SkipSpaces();

                    foundFetch = (RowLimitStyle == LimitStyle.FetchFirstN && IsAtFetch());
                    foundLimit = (RowLimitStyle == LimitStyle.LimitN && IsAtLimit());

                    if (IsAtEnd() || foundFetch || foundLimit)
                    {
                        return true;
                    }

                    if (_components.SelectStatement[_components.ParserIndex] == ',')
                    {
                        ++_components.ParserIndex;
                    }
                    else
                    {
                        HandleParsingError(SqlParserFailurePoint.From, ", or end of statement expected");
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Parse table name, presumed as lowest name; also used in field names.
        /// </summary>
        /// <param name="tableName">
        /// the resultant table name
        /// </param>
        /// <returns>
        /// true if parsed.
        /// </returns>
        private bool ParseTableName(ref TableName tableName)
        {
            SkipSpaces();

            bool hasStartQuote = false;

            // per requirements, remove any quote denoting a table name

            if (_components.SelectStatement[_components.ParserIndex] == _components.FieldStartQuoteFirstChar)
            {
                hasStartQuote = true;
                ++_components.ParserIndex;
            }

            // names of name parts
            char[][] table = new char[2][];
            // Two fixed 129-character buffers hold at most a schema and a name. A longer part
            // throws IndexOutOfRangeException, which the try block in ParseSelectStatement reports
            // as ThrownException.
            table[0] = new char[129];
            table[1] = new char[129];
            char[] startName = table[0];
            int currentPart = 0;

            // len of name parts
            int[] tableCurrentLen = new int[2];

            int currentLen = 0;
            int startPos = _components.ParserIndex;

            // iterate through current characters to get the length
            for (; ;)
            {
                // continue as long as we are not at a character that signifies end of table name
                if (_components.ParserIndex < _components.SelectStatementLength
                    && (
                        // quoted: continue until an end quote
                        (hasStartQuote && _components.SelectStatement[_components.ParserIndex] != _components.FieldEndQuoteFirstChar) 
                        || 
                        // unquoted: stop at an end quote, a dot, a comma or whitespace
                        (!hasStartQuote && _components.SelectStatement[_components.ParserIndex] != _components.FieldEndQuoteFirstChar && 
                        _components.SelectStatement[_components.ParserIndex] != '.' && 
                        _components.SelectStatement[_components.ParserIndex] != ',' && 
                        !char.IsWhiteSpace(_components.SelectStatement[_components.ParserIndex]))))
                {
                    startName[currentLen++] = _components.SelectStatement[_components.ParserIndex++];
                }
                else
                {
                    // may be two adjacent closing quotes, in which case we must include the first as part of the name
                    // for example "tb".[cb.xa]]]" must keep the second ] as part of the name, while
                    // tb.cb.xa]] 
                    if (_components.ParserIndex + 1 >= _components.SelectStatementLength)
                    {
                        // our handling of two adjacent closing quotes breaks down if we are at the current last char
                        // for example, consider "tb".[cb.xa]]]", are the second and third contiguous ]] part of the name, or are
                        // one of them part of the name and one of them used to mark the end of the name?
                        tableCurrentLen[currentPart++] = _components.ParserIndex - startPos;
                        ++_components.ParserIndex;
                        break;
                    }

                    // A doubled end quote inside a part is one literal quote. With [ and ] as
                    // quotes, "[a]]b]" yields the name "a]b". The second quote is skipped and
                    // startPos moves up by one, so ParserIndex - startPos still equals the
                    // characters copied (3 here).
                    if (_components.SelectStatement[_components.ParserIndex] == _components.FieldEndQuoteFirstChar
                        && _components.SelectStatement[_components.ParserIndex + 1]
                        == _components.FieldEndQuoteFirstChar)
                    {
                        // we have a closing quote, so we need to embed the quote in the name
                        startName[currentLen++] = _components.SelectStatement[_components.ParserIndex++];
                        ++_components.ParserIndex;
                        ++startPos;
                    }
                    else
                    {
                        // reached the end of this part of the table name
                        tableCurrentLen[currentPart++] = _components.ParserIndex - startPos;
                        // At the end of a part: skip its closing quote, stop at the end of input
                        // or a ' ' character, step over a '.', and re-enter quoted mode if the
                        // next part starts with the start quote.
                        if (_components.SelectStatement[_components.ParserIndex] == _components.FieldEndQuoteFirstChar)
                        {
                            ++_components.ParserIndex;
                        }

                        // do not go past end of input string
                        if (IsAtEnd() || _components.SelectStatement[_components.ParserIndex] == ' ')
                        {
                            break;
                        }

                        // there must be a dot to be a second part, so skip over it
                        if (_components.SelectStatement[_components.ParserIndex] == '.')
                        {
                            ++_components.ParserIndex;
                        }

                        // now move past any quote
                        hasStartQuote = false;

                        if (_components.SelectStatement[_components.ParserIndex] == _components.FieldStartQuoteFirstChar)
                        {
                            hasStartQuote = true;
                            ++_components.ParserIndex;
                        }

                        // swap to "second" fixed length string
                        if (startName == table[0])
                        {
                            startName = table[1];
                        }

                        currentLen = 0;
                        startPos = _components.ParserIndex;

                        // assume not more than two parts
                        if (currentPart >= 2)
                        {
                            // Only two parts are read; anything after the second is left in the
                            // input.
                            break;
                        }
                    }
                }
            }

            // may have been a trailing period, and then somehow there was no second part
            // ignore whether there actually is an empty second table, as there may have been just an "empty"
            // and we want to use it as the Name, not the Schema
            if (currentPart > 0 && tableCurrentLen[currentPart - 1] == 0)
            {
                // A trailing empty part is dropped. For example, "dbo. " ends with parts "dbo" and
                // "", so "dbo" becomes the Name with an empty Schema.
                --currentPart;
            }

            // One part gives an empty schema. Two parts give schema and name. No readable part
            // fails.
            switch(currentPart)
            {
                case 1:
                    tableName
                        = new TableName(
                            "", 
                            new string(table[0], 0, tableCurrentLen[0]), 
                            _components.FieldStartQuote, 
                            _components.FieldEndQuote);
                    break;
       
                case 2:
                    tableName
                        = new TableName(
                            new string(table[0], 0, tableCurrentLen[0]), 
                            new string(table[1], 0, tableCurrentLen[1]), 
                            _components.FieldStartQuote, 
                            _components.FieldEndQuote);
                    break;

                default:
                    HandleParsingError(SqlParserFailurePoint.From, "too many parts to table name");
                    return false;                    
            }

            return true;
        }

        /// <summary>
        /// check to see if the next token is this token, and move past it if so
        /// </summary>
        /// <param name="token">
        /// the token to check
        /// </param>
        /// <returns>
        /// true if there is this token
        /// </returns>
        private bool ParseToken(string token)
        {
            // are we at token
            bool ret = !IsAtEnd() && _components.SelectStatement.Length - _components.ParserIndex >= token.Length
                       &&
                       _components.SelectStatement.Substring(_components.ParserIndex, token.Length).StartsWith(
                           token, StringComparison.CurrentCultureIgnoreCase);

            // move forward
            if (ret)
            {
                // The index advances only on a match.
                _components.ParserIndex += token.Length;
            }

            return ret;
        }

        /// <summary>
        /// parse the number of the topN rows hint
        /// </summary>
        private void ParseTopN()
        {
            // Tries each digit prefix of up to 10 characters (the digit count of int.MaxValue) and
            // keeps the longest that parses. "TOP 25 name" gives 25 and leaves the index after
            // "25". With no digits, TopNRows stays 0 and the index does not move.
            _components.TopNRows = 0;
            int maxIndex = _components.ParserIndex;

            for (int position = 1;
                 position <= Math.Min(MaxCharactersInAPositiveInt, _components.SelectStatement.Length - _components.ParserIndex);
                 ++position)
            {
                if (!char.IsNumber(_components.SelectStatement[_components.ParserIndex + position - 1]))
                {
                    break;
                }

                int topN = 0;
                
                if (!int.TryParse(_components.SelectStatement.Substring(_components.ParserIndex, position), out topN))
                {
                    // A prefix too large for int ends the scan, keeping the previous value and
                    // index.
                    break;
                }

                _components.TopNRows = topN;
                maxIndex = _components.ParserIndex + position;
            }

            _components.ParserIndex = maxIndex;
        }

        /// <summary>
        /// parse the where clause
        /// </summary>
        /// <param name="exception">
        /// the exception raised, if any
        /// </param>
        /// <returns>
        /// return true for success
        /// </returns>
        private bool ParseWhereClause(out Exception exception)
        {
            exception = null;
            if (IsAtEnd())
            {
                return true;
            }

            SkipSpaces();

            if (!IsAtWhere())
            {
                // there is no where, so everything in Sql statement is returned
                return true;
            }

            // including the first space
            _components.ParserIndex += 6;

            while (!IsAtEnd())
            {
                // Each pass parses one condition: leading parens and NOTs, a field or literal, the
                // operator and criteria, the trailing parens, then AND or OR.
                string leftParensAndNots = GetLeftParensAndNots();

                SkipSpaces();

                FieldName fieldName;
                string otherLiteralType = null;

                if (!ParseFieldNameOrLiteral(out fieldName, out otherLiteralType, out exception))
                {
                    return false;
                }

                SkipSpaces();
                if (IsAtEnd())
                {
                    // A field or literal with nothing after it fails without logging. The caller
                    // then records Where as the failure point.
                    return false;
                }

                string criteria1, criteria2;
                List<string> criteriaList;
                if (!ParseOperatorAndCriteria(out criteria1, out criteria2, out criteriaList))
                {
                    return false;
                }

                // count and skip right parens for new query
                string rightParensForCurrentQuery = new string(')', CountAndSkipRightParens());
                SkipSpaces();

                // check for the clauses that may follow the WHERE clause
                bool foundOrderBy = (IsAtOrderBy());
                bool foundFetch = (RowLimitStyle == LimitStyle.FetchFirstN && IsAtFetch());
                bool foundLimit = (RowLimitStyle == LimitStyle.LimitN && IsAtLimit());

                // ORDER BY is tested before AND/OR because ParseToken("OR") would also match the
                // start of "ORDER". A condition followed by anything other than AND, OR, a later
                // clause or the end fails. The last condition keeps LogicalOperator.End.
                LogicalOperator op2 = LogicalOperator.End;
                if (!foundOrderBy && !foundFetch && !foundLimit)
                {
                    if (ParseToken("AND"))
                    {
                        op2 = LogicalOperator.And;
                    }
                    else if (ParseToken("OR"))
                    {
                        op2 = LogicalOperator.Or;
                    }
                    else if (!IsAtEnd())
                    {
                        return false;
                    }
                }

                QueryData queryData
                    = new QueryData(
                        leftParensAndNots, 
                        rightParensForCurrentQuery, 
                        fieldName,
                        otherLiteralType, 
                        _currentOperator, 
                        op2);

                if (criteriaList != null)
                {
                    queryData.SetCriteriaList(criteriaList);
                }
                else
                {
                    queryData.SetCriteria(criteria1);
                    if (_currentOperator == DbOperator.Between || _currentOperator == DbOperator.NotBetween)
                    {
                        queryData.SetSecondCriteria(criteria2);
                    }
                }

                // In WhereRowNum style, "ROWNUM <= n" (any letter case) sets TopNRows and is not
                // added to Queries. For example, "WHERE ROWNUM <= 10 AND x = 1" yields TopNRows 10
                // and the single query x = 1. A non-integer n fails.
                if (RowLimitStyle == LimitStyle.WhereRowNum
                    && String.Compare(fieldName.ColumnName, "ROWNUM", true) == 0
                    && _currentOperator == DbOperator.LessThanOrEqual)
                {
                    int value = 0;
                    if (int.TryParse(criteria1, out value))
                    {
                        _components.TopNRows = value;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    _components.Queries.Add(queryData);
                }

                // A following ORDER BY, FETCH or LIMIT ends the WHERE clause. The index is left at
                // that keyword for the next clause parser.
                if (foundOrderBy || foundFetch || foundLimit)
                {
                    return true;
                }

                SkipSpaces();
            }

            return true;
        }

        /// <summary>
        /// Parse the FETCH FIRST N ROW(S) ONLY clause
        /// </summary>
        /// <returns>
        /// true if successful
        /// </returns>
        private bool ParseFetchClause()
        {
            if (IsAtEnd())
            {
                return true;
            }

            SkipSpaces();
            if (!IsAtFetch())
            {
                return true;
            }

            // introducer FETCH FIRST N ROW or FETCH FIRST N ROWS
            _components.ParserIndex += 6;

            if (!IsAtToken("FIRST "))
            {
                // Failures in this method return false without logging; the caller records Fetch.
                return false;
            }

            _components.ParserIndex += 6;

            int number =0;
            if (!ParseInteger(out number))
            {
                return false;
            }

            SkipSpaces();

            // A count of zero or less is rejected, here and in LIMIT.
            if (number <= 0)
            {
                return false;
            }

            // ROW is accepted only for a count of 1; larger counts need ROWS. "FETCH FIRST 1 ROW
            // ONLY" and "FETCH FIRST 5 ROWS ONLY" pass, and "FETCH FIRST 5 ROW ONLY" fails.
            if (number == 1)
            {
                if (IsAtToken("ROW "))
                {
                    _components.ParserIndex += 4;
                }
                else if (IsAtToken("ROWS "))
                {
                    _components.ParserIndex += 5;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                if (!IsAtToken("ROWS "))
                {
                    return false;
                }

                _components.ParserIndex += 5;
            }

            if (!IsAtToken("ONLY"))
            {
                return false;
            }

            // at end, so parse Sql as legit including ONLY keyword
            _components.ParserIndex += 4;
            SkipSpaces();

            _components.TopNRows = number;

            return true;
        }

        /// <summary>
        /// Parse the LIMIT clause in: select col1,col2 from smalltable1 limit 5
        /// </summary>
        /// <returns>
        /// true if successful
        /// </returns>
        private bool ParseLimitClause()
        {
            if (IsAtEnd())
            {
                return true;
            }

            SkipSpaces();
            if (!IsAtLimit())
            {
                return true;
            }

            // introducer LIMIT N 
            _components.ParserIndex += 6;
            int number = 0;

            if (!ParseInteger(out number))
            {
                return false;
            }

            SkipSpaces();

            if (number <= 0)
            {
                return false;
            }

            _components.TopNRows = number;

            return true;
        }

        /// <summary>
        /// parse an integer
        /// </summary>
        /// <param name="number">
        /// the resultant number
        /// </param>
        /// <returns>
        /// true for success
        /// </returns>
        private bool ParseInteger(out int number)
        {
            // Reads everything up to the next whitespace as one token, so "5ROWS" fails to parse.
            // int.TryParse accepts a leading sign, and the callers then reject a negative count.
            int mark = _components.ParserIndex;

            // scan up to the next whitespace or the end
            while (!IsAtEnd() && !char.IsWhiteSpace(_components.SelectStatement[_components.ParserIndex]))
            {
                ++_components.ParserIndex;
            }

            string text = _components.SelectStatement.Substring(mark, _components.ParserIndex - mark);
            if (!int.TryParse(text, out number))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// skip spaces and tabs
        /// </summary>
        private void SkipSpaces()
        {
            // Skips any whitespace, including tabs and line breaks.
            while (!IsAtEnd() && char.IsWhiteSpace(_components.SelectStatement[_components.ParserIndex]))
            {
                ++_components.ParserIndex;
            }
        }

        /// <summary>
        ///     handle a parsing error, assert in programmer mode
        /// </summary>
        /// <param name="sqlParserFailurePoint">
        ///     the point of failure
        /// </param>
        /// <param name="specificError">
        ///     the specific error text
        /// </param>
        private void HandleParsingError(
            SqlParserFailurePoint sqlParserFailurePoint, string specificError = "")
        {
            // Does nothing until components have been set.
            if (_components == null)
            {
                return;
            }

            _components.FailurePoint = sqlParserFailurePoint;
            // For custom SQL the failure point is still recorded, but nothing is logged.
            if (_components.IsCustomSql)
            {
                return;
            }

            switch (sqlParserFailurePoint)
            {
                case SqlParserFailurePoint.Initial:
                    _log.Assert("Error at start of Sql statement. Statement: {0}", _components.SelectStatement);
                    break;

                case SqlParserFailurePoint.Select:
                    _log.Assert("Error in SELECT part of Sql statement. Statement: {0}", _components.SelectStatement);
                    break;

                case SqlParserFailurePoint.Fields:
                    _log.Assert("Error in fields part of Sql statement. Statement: {0}", _components.SelectStatement);
                    break;

                case SqlParserFailurePoint.From:
                    _log.Assert("Error in FROM part of Sql statement. Statement: {0}", _components.SelectStatement);
                    break;

                case SqlParserFailurePoint.Where:
                    _log.Assert("Error in WHERE part of Sql statement. Statement: {0}", _components.SelectStatement);
                    break;

                case SqlParserFailurePoint.OrderBy:
                    _log.Assert("Error in ORDER BY part of Sql statement. Statement: {0}", _components.SelectStatement);
                    break;

                case SqlParserFailurePoint.End:
                    _log.Assert("Error in end of Sql Statement. Statement: {0}", _components.SelectStatement);
                    break;

                case SqlParserFailurePoint.ThrownException:
                    _log.Assert("Exception during parsing of Sql statement. Statement: {0}", _components.SelectStatement);
                    break;

                default:
                    _log.Assert("Unknown error in Sql statement. Statement: {0}", _components.SelectStatement);
                    break;
            }

            if (!string.IsNullOrWhiteSpace(specificError))
            {
                _log.Assert("Specific Error: {0}", specificError);
            }
        }

        #endregion // Private Metheods
    }
}
