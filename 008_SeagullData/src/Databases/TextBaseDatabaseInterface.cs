using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Seagull.Data.Core;
using Seagull.Framework.Extensions;
using Seagull.Framework.Logging;

namespace Seagull.Data.Databases
{
	/// <summary>
	/// database interface for handling text based data sources which don't have a database schema or contain
	/// their own joins and relationships
	/// 
	/// in this case, a TextBaseDatabaseInterface - was just a text file, like a CSV or TXT
	/// </summary>
	public abstract class TextBaseDatabaseInterface : DatabaseInterface
	{
		#region properties

		public override bool IsCustomSqlSupported
		{
			get { return false; }
		}

		public override bool IsDistinctKeywordSupported
		{
			get { return false; }
		}

		public override LimitStyle RowLimitStyle
		{
			get { return LimitStyle.TopN; }
		}

		private static Log _log = new Log();

		#endregion //properties

		#region constructors

		/// <summary>
		/// base database interface for text based data sources
		/// 
		/// in this case, a TextBaseDatabaseInterface - was just a text file, like a CSV or TXT
		/// </summary>
		public TextBaseDatabaseInterface(string connectionString, string credentials) : base(
			connectionString, credentials)
		{
		}

		#endregion //constructors

		#region methods

		/// <summary>
		/// Builds SELECT [TOP n] fields FROM table [WHERE ...] [ORDER BY ...]. For example,
		/// TopNRows 10 with fields a and b gives "SELECT TOP 10 a, b FROM t".
		/// </summary>
		public override string CreateSelectStatement(SqlComponents sqlComponents, out Exception exception)
		{
			exception = null;

			//the select statement that will be returned
			System.Text.StringBuilder selectStatement = new System.Text.StringBuilder();

			//Create the Select keyword
			selectStatement.Append("SELECT ");

			//Create the Top clause
			if (sqlComponents.TopNRows > 0)
			{
				selectStatement.Append("TOP ");
				selectStatement.Append(sqlComponents.TopNRows.ToString());
				selectStatement.Append(" ");
			}

			//Create the Fields Clause
			bool firstTime = true;
			// Null or empty Fields selects every column.
			if (sqlComponents.Fields == null || sqlComponents.Fields.Count == 0)
			{
				selectStatement.Append("*");
			}
			else
			{
				List<string> fieldNames = GetFieldsToAddToSelectStatement(sqlComponents);

				foreach (string name in fieldNames)
				{
					if (!firstTime)
					{
						selectStatement.Append(", ");
					}
					else
					{
						firstTime = false;
					}

					selectStatement.Append(name);
				}
			}

			//Create the FROM clause
			selectStatement.Append(" FROM ");
			// Joins must hold at least one entry; only the left table of the first join is used,
			// because text sources carry no relationships.
			selectStatement.Append(sqlComponents.Joins[0].LeftTable.FullyQualifiedWithQuotesEscaped);


			//Create the Where clause and it's associated member variables

			if (sqlComponents.Queries != null && sqlComponents.Queries.Count > 0)
			{
				string startQuote = SyntaxHelper.BeginQuote;
				string endQuote = SyntaxHelper.EndQuote;
				string dataStartQuote = SyntaxHelper.DataStartQuote;
				string dataEndQuote = SyntaxHelper.DataEndQuote;

				// The parser is given a live connection, which is disposed as soon as the where
				// clause is built.
				using (DbConnection connection = CreateDbConnection())
				{
					SqlParserComponents components = new SqlParserComponents(string.Empty, connection, DatabaseType,
						startQuote, endQuote, dataStartQuote, dataEndQuote, false);

					//
					// Add the Queries
					//
					components.Queries.AddRange(sqlComponents.Queries);
					//
					//  Add the Join
					//
					components.Joins.Add(new JoinTablesData());
					//
					//  Add the FilterVariables & ReplaceFilterVariables
					//
					components.FilterVariables = sqlComponents.FilterVariables;
					components.ReplaceFilterVariables = sqlComponents.ReplaceFilterVariables;

					//the where clause may have to be modified so don't pass it until we've set
					//the proper values
					components.ReplaceNonNullQueryTypes = false;

					//
					// Create Where Clause
					//
					string whereClause = CreateWhereClause(components, out exception);

					// If building the where clause fails, the failure is logged and the statement
					// is returned without WHERE, with the exception still passed out.
					if (!string.IsNullOrWhiteSpace(whereClause) &&
						(exception == null))
					{
						selectStatement.Append(" WHERE ");
						selectStatement.Append(whereClause);
					}
					else if (exception != null)
					{
						_log.Assert("DbInterface.CreateWhereClause failed: {0}", exception.FlattenMessage());
					}
				}
			}

			//
			// Create the OrderBy or Sort Clause
			//
			if (sqlComponents.OrderBy.Count() > 0)
			{
				// OrderBy must be non-null; Count() is called on it unconditionally.
				selectStatement.Append(" ORDER BY ");

				selectStatement.Append(DatabaseUtility.CreateSortClause(sqlComponents.OrderBy, true));
			}

			return selectStatement.ToString();
		}

		/// <summary>
		/// Removes duplicates by exact, case-sensitive quoted name and keeps first-seen order: [a],
		/// [b], [a] becomes [a], [b].
		/// </summary>
		protected virtual List<string> GetFieldsToAddToSelectStatement(SqlComponents sqlComponents)
		{
			List<string> fieldNames = new List<string>();

			foreach (FieldName fieldName in sqlComponents.Fields)
			{
				string columnName = fieldName.ColumnNameQuotedAndEscaped;

				//some file database drivers add duplicate columns when you request all columns
				//from a particular table with "SELECT * ...", which if they're added in the
				//form "tablename.fieldname", then you don't get to see which table it is used
				//in. You just get 2 columns at the same level of the datatable with the same name,
				//which can't be accessed by name without exceptions up the ying yang.
				if (!fieldNames.Contains(columnName))
				{
					fieldNames.Add(columnName);
				}

			}

			return fieldNames;
		}
		
		#endregion //methods
	}
}
