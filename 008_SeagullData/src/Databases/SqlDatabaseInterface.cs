using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using Seagull.Data.Core;
using Seagull.Data.XmlSerialization.XmlSerializationUtility;
using Seagull.Framework.Extensions;
using Seagull.Framework.Logging;

namespace Seagull.Data.Databases
{
	/// <summary>
	/// Builds SELECT statements for SQL providers. Subclasses pick RowLimitStyle, and that choice
	/// decides where the row limit is written.
	/// </summary>
	public abstract class SqlDatabaseInterface : DatabaseInterface
	{
		#region Member Variables

		private static Log _log = new Log();
		/// <summary>
		/// These column names are matched between the provider's DataTypes schema and a reader's
		/// schema table to find each queried column's type. Subclasses may rename them.
		/// </summary>
		protected string DataTypesSchemaProviderTypeColumnName = "ProviderDbType";
		protected string SchemaTableProviderTypeColumnName = "ProviderType";

		#endregion

		#region Constructors and Destructor

		public SqlDatabaseInterface(string connectionString, string credentials)
			: base(connectionString, credentials)
		{
		}

		#endregion

		#region Properties

		public override LimitStyle RowLimitStyle
		{
			get { return LimitStyle.TopN; }
		}

		public override bool IsCustomSqlSupported
		{
			get { return true; }
		}

		public override string FileName
		{
			get { return ""; }
			set { }
		}

		#endregion

		#region Methods

		/// <summary>
		/// Returns an empty string when there are no joins, or when the WHERE clause cannot be
		/// built. The row limit's position depends on RowLimitStyle: FIRST n goes before DISTINCT,
		/// TOP n goes after it, ROWNUM goes in WHERE before ORDER BY, and FETCH FIRST or LIMIT go
		/// after ORDER BY.
		/// </summary>
		public override string CreateSelectStatement(SqlComponents sqlComponents, out Exception exception)
		{
			exception = null;

			if (sqlComponents.Joins.Count() == 0)
			{
				return string.Empty;
			}

			bool isSingleTable = DatabaseUtility.IsSingleTable(sqlComponents.Joins);

			StringBuilder selectStatement = new StringBuilder();

			if (RowLimitStyle == LimitStyle.FirstN)
			{
				//select first X columnNames from a table
				selectStatement.Append("SELECT ");
				if (sqlComponents.TopNRows > 0)
				{
					//Informix does not support TOP. Add FIRST to the SELECT clause instead.
					selectStatement.Append(" FIRST ");
					selectStatement.Append(sqlComponents.TopNRows + " ");
				}

				//only use distinct if we want to eliminate duplicates
				if (! sqlComponents.AllowDuplicates)
				{
					selectStatement.Append(" DISTINCT ");
				}
			}
			else
			{
				//only use distinct if we want to eliminate duplicates
				selectStatement.Append(sqlComponents.AllowDuplicates ? "SELECT " : "SELECT DISTINCT ");

                //add distinct with TOP
                if (RowLimitStyle == LimitStyle.TopN && sqlComponents.TopNRows > 0)
				{
					//select top X columnNames from a table
					selectStatement.Append("TOP ");
					selectStatement.Append(sqlComponents.TopNRows + " ");
				}
			}

			if (sqlComponents.Fields == null || sqlComponents.Fields.Count == 0)
			{
				selectStatement.Append("*");
			}
			else // set the column names to retrieve
			{
				//Append sort columns to the select statement unless we are doing a union.
				//Excel ODBC fails with the additonal column. (But Excel can only have tab name and 
				//column names so this will not apply to Excel).
                //Append sort columns to the select statement unless we are doing a union
                //or if order by columns are already in the select list. Some databases require the fields
                //to be in the select list.
                if (sqlComponents.OrderBy.Count != 0)
                {
                    //database must support it if we are removing duplicates
                    using (DbConnection connection = CreateDbConnection())
                    {
                        // This changes the caller's Fields list. The Contains check keeps repeated
                        // calls from adding a sort column twice. When duplicates are removed, the
                        // provider is not asked, because the OR short-circuits.
                        if (!sqlComponents.AllowDuplicates || ProviderDataSourceInformationSingleton.Instance.OrderByColumnsInSelect(DatabaseType,
                            connection, out exception))
                        {
                            foreach (SortData sort in sqlComponents.OrderBy)
                            {
                                if (!sqlComponents.Fields.Contains(sort.FieldName))
                                {
                                    sqlComponents.Fields.Add(sort.FieldName);
                                }
                            }
                        }
                    }
                }
				bool isFirstColumnInSelectStatement = true;

				List<string> columnNamesToAddToSelectStatement =
					GetFieldsToAddToSelectStatement(sqlComponents);

				foreach (string columnName in columnNamesToAddToSelectStatement)
				{
					if (! isFirstColumnInSelectStatement)
					{
						// Don't add comma to the end of the last field.
						selectStatement.Append(", ");
					}

					else
					{
						isFirstColumnInSelectStatement = false;
					}

					selectStatement.Append(columnName);
				}
			}

			selectStatement.Append(" FROM ");
			selectStatement.Append(CreateFromClause(sqlComponents.Joins));

            // This records whether WHERE was already written, so the ROWNUM limit is joined with
            // AND instead of opening a second WHERE.
            bool isWherePredicateAdded = false;
            if (sqlComponents.Queries.Count() > 0)
			{
				isWherePredicateAdded = true;
				selectStatement.Append(" WHERE ");

				string whereClause = CreateWhereClause(sqlComponents, out exception);
				if (whereClause == null || exception != null)
				{
					return string.Empty;
				}

				bool hasQueryFilter = !string.IsNullOrWhiteSpace(sqlComponents.Filter);
				// With both queries and a filter, each part is bracketed, for example "WHERE (a =
				// 1) AND (b > 2)". Filter text is inserted verbatim after any variable
				// replacement.
				selectStatement.Append(hasQueryFilter ? "(" + whereClause + ")" : whereClause);
                //Filters are applied too if Queries and Filter exist in XML
                if (hasQueryFilter)
                {
                    string queryFilter = sqlComponents.Filter;
                    if (sqlComponents.ReplaceFilterVariables)
                    {
                        sqlComponents.FilterVariables.DoReplacements(ref queryFilter);
                    }

                    selectStatement.Append(" AND (" + queryFilter + ")");
                }
			}
            else if (!string.IsNullOrWhiteSpace(sqlComponents.Filter))
            {
                isWherePredicateAdded = true;
                selectStatement.Append(" WHERE ");

                string filter = sqlComponents.Filter;
                if (sqlComponents.ReplaceFilterVariables)
                {
                    sqlComponents.FilterVariables.DoReplacements(ref filter);
                }

                selectStatement.Append(filter);
            }

			// For example, TopNRows 10 with a query on a and no filter gives "WHERE a = 1 AND
			// ROWNUM <= 10".
			if (RowLimitStyle == LimitStyle.WhereRowNum && sqlComponents.TopNRows > 0)
			{
				//Oracle does not support TOP. Add ROWNUM to the WHERE clause instead.
                if (isWherePredicateAdded)
                {
                    selectStatement.Append(" AND ROWNUM <= ");
                }
                else
                {
                    selectStatement.Append(" WHERE ROWNUM <= ");   
                }

				selectStatement.Append(sqlComponents.TopNRows);
			}

			if (sqlComponents.OrderBy.Count() > 0)
			{
				selectStatement.Append(" ORDER BY ");
				selectStatement.Append(DatabaseUtility.CreateSortClause(sqlComponents.OrderBy, isSingleTable));
			}

			if (RowLimitStyle == LimitStyle.FetchFirstN && sqlComponents.TopNRows > 0)
			{
				//Teradata and MSSQLServer
				selectStatement.Append(" FETCH FIRST ");
				selectStatement.Append(sqlComponents.TopNRows);
				selectStatement.Append(" ROWS ONLY");
			}

			if (RowLimitStyle == LimitStyle.LimitN && sqlComponents.TopNRows > 0)
			{
				selectStatement.Append(" LIMIT ");
				selectStatement.Append(sqlComponents.TopNRows);
			}

			return selectStatement.ToString();
		} //End CreateSelectStatement

        /// <summary>
        /// ColumnInfo is filled on every query before the base clause is built. If that fails, null
        /// is returned and CreateSelectStatement gives up.
        /// </summary>
        public override string CreateWhereClause(SqlComponents sqlComponents, out Exception exception)
		{
			exception = null;

			if (! SetQueryDataColumnInfo(sqlComponents, out exception))
			{
				return null;
			}

			return base.CreateWhereClause(sqlComponents, out exception);
		}

		/// <summary>
		/// Runs a one-row probe SELECT of the queried columns. It reads the reader's schema table
		/// and attaches the matching DataTypes row to each query as ColumnInfo. It returns false
		/// for null components, no queries, no DataTypes schema, or an open or read failure. It
		/// still returns true when some types could not be matched.
		/// </summary>
		public virtual bool SetQueryDataColumnInfo(SqlComponents sqlComponents, out Exception exception)
		{
			exception = null;

			if (sqlComponents == null)
			{
				_log.Assert("invalid argument");
				return false;
			}

			if (sqlComponents.Queries == null || sqlComponents.Queries.Count <= 0)
			{
				_log.Assert("no queries");
				return false;
			}

			DataTable dataTypesSchema = null;

			using (DbConnection connection = CreateDbConnection())
			{
				//Try to get data type prefix...
				try
				{
					dataTypesSchema = ProviderDataTypesSingleton.Instance.GetDataTypesSchema(DatabaseType,
						connection, out exception);

					if (dataTypesSchema.IsNullOrEmpty())
					{
						_log.Info("ProviderDataTypesSingleton.GetDataTypesSchema returned null.");
						return false;
					}
				}
				catch (Exception ex)
				{
					_log.Assert(ex.FlattenMessage());
					return false;
				}

				using (DbCommand command = connection.CreateCommand())
				{
					//TOP is not supported by Ingres.
					//Teradata does not have Top. Teradata has SAMPLE 1.
					var commandText = new StringBuilder(200);
					commandText.Append("SELECT ");

					//Teradata does not have Top. Teradata has SAMPLE 1.
					//Removed Teradata from this statement and added to below.
					if (RowLimitStyle == LimitStyle.TopN)
					{
						commandText.Append("TOP 1 ");
					}
					else if (RowLimitStyle == LimitStyle.FirstN)
					{
						commandText.Append(" FIRST 1 ");
					}

					List<string> tablesNames = new List<string>();
					List<string> columnNames = new List<string>();

					//first do many joins. must support joins.
					bool isMultiple = false;
					bool isSingleTable = DatabaseUtility.IsSingleTable(sqlComponents.Joins);

					// IndexIntoSchemaTable is the query's column position in the probe SELECT,
					// which is also its row in the reader's schema table.
					int indexIntoSchemaTable = 0;
				    foreach (QueryData queryData in sqlComponents.Queries)
				    {
				        string tableName = queryData.FieldName.TableQuotedAndEscaped;
				        // A single table comes from the first join's left table, and its columns
				        // are left unqualified.
				        if (isSingleTable)
				        {
				            //single table does not need join info.
				            tableName = sqlComponents.Joins[0].LeftTable.FullyQualifiedWithQuotesEscaped;
				        }
				        else if (string.IsNullOrWhiteSpace(tableName))
				        {
				            //If we are deleting or replacing data with a query we may not have table name
				            List<FieldName> fields = sqlComponents.Fields;
				            FieldName field =
				                fields.FirstOrDefault(
				                    field1 => field1.Name == queryData.FieldName.Name);
				            if (field != null)
				            {
				                tableName = field.TableQuotedAndEscaped;
				            }
				        }
				        else
				        {
				            // The base hook returns false, so the quoted table name stays as it is
				            // unless a subclass supplies a non-empty one.
				            string fullyQualifiedTableName;
				            //ODBC multiple queries with join fail
				            //Handle retrieving schema table names manually if the database has not
				            //supplied them.
				            if (
				                GetFullyQualifiedTableName(sqlComponents, tableName, connection.ConnectionString,
				                    out fullyQualifiedTableName))
				            {
				                if (!string.IsNullOrWhiteSpace(fullyQualifiedTableName))
				                {
				                    tableName = fullyQualifiedTableName;
				                }
				            }
				        }

				        if (!tablesNames.Contains(tableName))
				        {
				            tablesNames.Add(tableName);
				        }

				        //ODBC multiple queries with join fail
				        string newFieldName;
				        if (isSingleTable)
				        {
				            newFieldName = queryData.FieldName.ColumnNameQuotedAndEscaped;
				        }
				        else
				        {
				            newFieldName = queryData.FieldName.TableAndColumnQualifiedWithQuotesEscaped;
				        }
				        // A repeated column, as in a range query, reuses the first column's index.
				        // For example, queries on A, B and A get 0, 1 and 0.
				        if (!columnNames.Contains(newFieldName))
				        {
				            columnNames.Add(newFieldName);

				            //set up data structures the first time this column is found
				            queryData.IndexIntoSchemaTable = indexIntoSchemaTable++;
				        }
				        else
				        {
				            //columns can be reused for range querying. if column is found again,
				            //use the first copy of the column for the results.
				            queryData.IndexIntoSchemaTable = columnNames.FindIndex(fieldName => fieldName == newFieldName);
				        }
				    }


				    foreach (string column in columnNames)
					{
						if (isMultiple)
						{
							//only put commas between, not after the last column entry.
							commandText.Append(",");
						}

						//if single table, there will only be the column names, no table names.
						commandText.Append(column);
						isMultiple = true;
					}

					commandText.Append(" FROM ");
					isMultiple = false;

				    // Tables are listed comma-separated with no join condition. The one-row limit
				    // keeps this probe small. For Oracle it reads as SELECT "A","B" FROM "T" WHERE
				    // ROWNUM <= 1.
				    foreach (string table in tablesNames)
					{
						if (isMultiple)
						{
							//only put commas between, not after the last TABLE entry.
							commandText.Append(",");
						}

						commandText.Append(table);

						//don't append a comma unless we have a multi-table join.
						isMultiple = true;
					}

					//Added Teradata row limit style.
					if (RowLimitStyle == LimitStyle.WhereRowNum)
					{
						commandText.Append(" WHERE ROWNUM <= 1");
					}

					if (RowLimitStyle == LimitStyle.FetchFirstN)
					{
						commandText.Append(" FETCH FIRST 1 ROWS ONLY");
					}

					if (RowLimitStyle == LimitStyle.LimitN)
					{
						commandText.Append(" Limit 1");
					}

					command.CommandText = commandText.ToString();

					try
					{
						OpenDbConnection(connection);

						// Don't create reader if connection is not open.
						if (connection.State == ConnectionState.Closed)
						{
							_log.Warning("Could not open connection.");
							return false;
						}
					}
					catch (Exception ex)
					{
						_log.Warning(ex.FlattenMessage());
						return false;
					}

					try
					{
                        // CloseConnection closes the connection when the reader is disposed. The
                        // outer using still disposes it.
                        using (DbDataReader dataReader = command.ExecuteReader(CommandBehavior.CloseConnection))
                        {
							DataTable tableSchema;

                            try
                            {
                                tableSchema = dataReader.GetSchemaTable();
                                if (tableSchema.IsNullOrEmpty())
                                {
                                    return false;
                                }

                                int providerDbTypesDataTypeColumn = dataTypesSchema.Columns.IndexOf(DataTypesSchemaProviderTypeColumnName);
                                int tableSchemaProviderTypeColumn = tableSchema.Columns.IndexOf(SchemaTableProviderTypeColumnName);
                                // If either type column is missing, only an assert is logged. No
                                // ColumnInfo is set, and the method still returns true.
                                if (providerDbTypesDataTypeColumn != -1 && tableSchemaProviderTypeColumn != -1)
                                {
                                    foreach (QueryData queryData in sqlComponents.Queries)
                                    {
                                        DataRow tableSchemaRow = tableSchema.Rows[queryData.IndexIntoSchemaTable];

                                        foreach (DataRow providerDataType in dataTypesSchema.Rows)
                                        {
                                            if (tableSchemaRow[tableSchemaProviderTypeColumn].ToString() ==
                                                providerDataType[providerDbTypesDataTypeColumn].ToString())
                                            {
                                                queryData.ColumnInfo = providerDataType;

                                                //Teradata queries are returning an empty
                                                //string in the column prefixes.
                                                CorrectColumnInfoIfNeeded(queryData);

                                                // The first DataTypes row with an equal provider
                                                // type wins.
                                                break;
                                            }
                                        }

                                        //not all providers set the provider type, so
                                        //try something else to get type information.
                                        if (queryData.ColumnInfo == null)
                                        {
                                            // Only System.Int64 gets a synthesized row, with empty
                                            // literal prefix and suffix. Other unmatched types
                                            // keep ColumnInfo null.
                                            int dataTypeColumn = tableSchema.Columns.IndexOf("DataType");
                                            if (dataTypeColumn != -1)
                                            {
                                                //table schema data type == provider data type.
                                                if (tableSchemaRow[dataTypeColumn].ToString() == "System.Int64")
                                                {
                                                    //create a new column info row based on this generic data type
                                                    DataTable newColumnInfoTable = new DataTable();
                                                    newColumnInfoTable.Columns.Add("DataType", typeof (string));
                                                    newColumnInfoTable.Columns.Add("LiteralPrefix", typeof (string));
                                                    newColumnInfoTable.Columns.Add("LiteralSuffix", typeof (string));
                                                    newColumnInfoTable.Rows.Add("System.Int64", "", "");
                                                    queryData.ColumnInfo = newColumnInfoTable.Rows[0];
                                                }
                                            }
                                        }
                                    }
                                    //if the queries were not found above, we may not be able to determine the correct data type to return
                                }
                                else
                                {
                                    //this is important for troubleshooting so make it an assert.
                                    _log.Assert("ProviderDbType and ProviderType not found.");
                                }
                            }
                            catch (Exception ex)
                            {
                                _log.Assert(ex.FlattenMessage());
                                return false;
                            }
                        }
					}
					catch (Exception ex)
					{
						_log.Assert(ex.FlattenMessage());
						return false;
					}
				}
			}

			return true;
		}

		//Teradata queries are returning an empty
		//string in the column prefixes.
		protected virtual void CorrectColumnInfoIfNeeded(QueryData queryData)
		{
			
		}

		/// <summary>
		/// Returns the select-list names in field order with duplicates dropped. They are bare
		/// column names for a single table and table-qualified otherwise.
		/// </summary>
		protected virtual List<string> GetFieldsToAddToSelectStatement(SqlComponents sqlComponents)
		{
			List<string> columnNamesToAddToSelectStatement = new List<string>();

			bool isSingleTable = DatabaseUtility.IsSingleTable(sqlComponents.Joins);

			foreach (FieldName fieldName in sqlComponents.Fields)
			{
				string columnNameNeeded;

				if (isSingleTable)
				{
					columnNameNeeded = fieldName.ColumnNameQuotedAndEscaped;
				}
				else
				{
					columnNameNeeded = fieldName.TableAndColumnQualifiedWithQuotesEscaped;
				}

				if (! columnNamesToAddToSelectStatement.Contains(columnNameNeeded))
				{
					columnNamesToAddToSelectStatement.Add(columnNameNeeded);
				}
			}

			return columnNamesToAddToSelectStatement;
		}

		/// <summary>
		/// For n joins this opens n-1 brackets and closes one after each ON clause. For example,
		/// joins t1-t2 then t2-t3 give "(t1 INNER JOIN t2 ON t1.a = t2.b) INNER JOIN t3 ON t3.c =
		/// t2.d".
		/// </summary>
		private string CreateFromClause(List<JoinTablesData> joinTablesData)
		{
			if (joinTablesData == null || joinTablesData.Count() == 0)
			{
				return string.Empty;
			}

			StringBuilder fromClause = new StringBuilder(200);
			if (DatabaseUtility.IsSingleTable(joinTablesData))
			{
				//if there is only one table, this is a simple select statement,
				//not a join. Just return the table name. No where clause.		
				return joinTablesData[0].LeftTable.FullyQualifiedWithQuotesEscaped;
			}

			//Putting out multiple joins is harder than a single join.
			//First we need to build the join to look like this:
			//t1 join (t2 join (t3 join t4), t5) , t6

			//create opening parens before tablenames
			int parenCount = 0;
            for (int index = 1; index < joinTablesData.Count(); index++)
			{
				fromClause.Append("(");
				parenCount++;
			}

			//Now, great the ON clauses to look like this:
			//t1 join (t2 join (t3 join t4 ON x=y) AND x = y ) AND x = y , t6

			//Keep track of used tables to create the ON clause properly. During the first join,
			//both the left and right tables are put into this List. Then following unused 
			//tables are added to this list. There are no duplicates allowed on this list.
			//HFSQL tablenames require fully qualifed tablenames
			List<string> usedTables = new List<string>();

			TableName leftTable = null;
			TableName rightTable = null;
			FieldName leftField = null;
			FieldName rightField = null;


			//This loop streamlines the join clause if the join tables are not in numeric order.
			//swap left and right joins if the tables are not used in numeric order.
			foreach (JoinTablesData joinData in joinTablesData)
			{
				//Tables should only on the left or right side of hte join one time.
				bool joinOperandsSwapped = GetLeftRightJoinOperands(usedTables, joinData, out leftTable, out leftField, out rightTable, out rightField);
				
				//All L1R1 are set appropriately. For first join contains Left Table, for all
				//subsequent joins L2 is null.

				if (joinOperandsSwapped)
				{
					//t1 join 
					fromClause.Append(leftTable.FullyQualifiedWithQuotesEscaped);
					fromClause.Append(" ");
				}

				switch (joinData.JoinMethod)
				{
					case JoinMethod.Inner:
						fromClause.Append("INNER JOIN ");
						break;
					case JoinMethod.LeftOuter:
						//Do not use AInvF operator. Not all databases support it.
						fromClause.Append("LEFT OUTER JOIN ");
						break;
					case JoinMethod.RightOuter:
						//Do not use AInvF operator. Not all databases support it.
						fromClause.Append("RIGHT OUTER JOIN ");
						break;
					case JoinMethod.FullOuter:
						fromClause.Append("FULL OUTER JOIN ");
						break;
					// An unsupported join method or operator discards the whole clause and returns
					// an empty string.
					default:
						return string.Empty;
				}

				// Only the first join writes both tables. Later joins write just the newly joined
				// table, after the previous bracketed join.
				if (joinOperandsSwapped)
				{
					//t2 
					fromClause.Append(rightTable.FullyQualifiedWithQuotesEscaped);
				}
				else
				{
					fromClause.Append(leftTable.FullyQualifiedWithQuotesEscaped);
				}

				fromClause.Append(" ");

				//ON t1.f1
				fromClause.Append("ON ");
				fromClause.Append(leftTable.FullyQualifiedWithQuotesEscaped);
				fromClause.Append(".");
				fromClause.Append(leftField.ColumnNameQuotedAndEscaped);
				fromClause.Append(" ");

				switch (joinData.JoinOperator)
				{
					case DbOperator.Equal:
						fromClause.Append(DatabaseSupport.OperatorEqual);
						break;
					case DbOperator.NotEqual:
						fromClause.Append(DatabaseSupport.OperatorNotEqual);
						break;
					case DbOperator.LessThan:
						fromClause.Append(DatabaseSupport.OperatorLessThan);
						break;
					case DbOperator.GreaterThan:
						fromClause.Append(DatabaseSupport.OperatorGreaterThan);
						break;
					case DbOperator.LessThanOrEqual:
						fromClause.Append(DatabaseSupport.OperatorLessThanOrEqual);
						break;
					case DbOperator.GreaterThanOrEqual:
						fromClause.Append(DatabaseSupport.OperatorGreaterThanOrEqual);
						break;

					//Do not use AInvF operator. Not all databases support it.
					default:
						return string.Empty;
				}

				//t1.f1 = t2.f2
				fromClause.Append(" ");
				fromClause.Append(rightTable.FullyQualifiedWithQuotesEscaped);
				fromClause.Append(".");
				fromClause.Append(rightField.ColumnNameQuotedAndEscaped);


				if (parenCount > 0)
				{
					//t1.f1 = t2.f2 )
					fromClause.Append(") ");
					parenCount--;
				}
			}

			return fromClause.ToString();
		}

		//This function puts the join operands in the left or right based on
		//their alpha-numeric sequence number. The preferred order is: t1 join t2
		//if t2 is used first, the order is flipped to the following order: t2 join t1
		private Boolean   GetLeftRightJoinOperands(List<string> usedTables, JoinTablesData joinData, out TableName leftTable, out FieldName leftField, out TableName rightTable, out FieldName rightField)
		{
			// The return value is true only for the first join, when usedTables is empty. Null
			// arguments give false with every out value null.
			leftTable = null;
			leftField = null;
			rightTable = null;
			rightField = null;

			if (usedTables == null || joinData == null)
			{
				return false;
			}

			bool isJoinOperandSwapped = false;
			leftTable = joinData.LeftTable;
			leftField = joinData.LeftField;
			rightTable = joinData.RightTable;
			rightField = joinData.RightField;

			if (usedTables.Count == 0)
			{
				isJoinOperandSwapped = true;

				//This is the main complicated logic in this mess of a function.
				//For the first join, the right table drives all subsequent joins. So the first join
				//should put the cart before the horse, i.e. flip the tables to put the driver (t2) in left spot.
				//HFSQL join requrires fully qualified tablenames in ON clause.
				usedTables.Add(rightTable.FullyQualifiedWithQuotesEscaped);
			}

			else if (usedTables.Contains(joinData.LeftTable.FullyQualifiedWithQuotesEscaped))
			{
				// The table already joined moves to the right of ON, and the new table to the
				// left. If neither table is already used, the operands keep their order.
				leftTable = joinData.RightTable;
				leftField = joinData.RightField;
				rightTable = joinData.LeftTable;
				rightField = joinData.LeftField;
			}

			//Add left table only for the first join. For subsequent joins on the left
			//hand side, the table will already be there, so this artifact becomes benign after the
			//first iteration.
			usedTables.Add(leftTable.FullyQualifiedWithQuotesEscaped);

			return isJoinOperandSwapped;
		}

		//HFSQL tablenames cannot be identified by schema information.
		//ODBC multiple queries with join fail
		//Handle retrieving table/schema names manually if the database has not supplied them.
		protected virtual bool GetFullyQualifiedTableName(SqlComponents sqlComponents, string tableName,
		string connectionString, out string fullyQualifiedTableName)
		{
			// The base has no lookup. Subclasses return true with a qualified name, and an empty
			// name is ignored.
			fullyQualifiedTableName = string.Empty;
			return false;
		}

		#endregion
	}  // end class
}  // end namespace
