/*
 * Supplies the Informix-specific parts of a database interface: select-list strings, matching
 * query columns to provider type rows, and the row-limit style and driver check.
 * SetQueryDataColumnInfo loads the cached provider type table for DatabaseType and builds a
 * one-row probe query from sqlComponents.Queries. It runs that query only to read the reader's
 * schema table, then copies the provider row whose PROVIDER_TYPE equals each result column's
 * ProviderType into the matching QueryData.ColumnInfo. With a single table, bare column names and
 * the first join's left table are used; otherwise columns are table-qualified.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Seagull.Data.Core;
using Seagull.Framework.Extensions;
using Seagull.Framework.Logging;

namespace Seagull.Data.Databases
{
    public partial class InformixDatabaseInterface : IBMDatabaseInterface
    {
        private static Log _log = new Log();

        public InformixDatabaseInterface(string connectionString, string credentials)
            : base(connectionString, credentials)
        {
            // DatabaseType picks which cached provider type table SetQueryDataColumnInfo loads.
            DatabaseType = ConnectionType.Informix;

            // Field names are delimited by a double quote on both sides.
            _fieldStartQuote = "\"";
            _fieldEndQuote = "\"";
        }

        /// <summary>
        /// Returns false on null or empty input, a missing provider type table, a connection that
        /// cannot be opened, a failing query or any exception while reading the schema, otherwise
        /// true.
        /// </summary>
        public override bool SetQueryDataColumnInfo(SqlComponents sqlComponents, out Exception exception)
        {
            exception = null;

            if (null == sqlComponents)
            {
                _log.Assert("invalid argument");

                return false;
            }

            // Without queries there are no columns to select, so this returns false before a
            // connection is created.
            if (sqlComponents.Queries == null || sqlComponents.Queries.Count <= 0)
            {
                _log.Assert("no queries");

                return false;
            }

            //
            // Get a cached DataTable to use in the GetColumnInfo call
            //

            using (DbConnection connection = CreateDbConnection())
            {
                DataTable providerDataTypesDataTable = null;

                try
                {
                    // exception only receives what GetDataTypesSchema reports; exceptions caught
                    // later in this method are logged, not stored in it.
                    providerDataTypesDataTable = ProviderDataTypesSingleton.Instance.GetDataTypesSchema(DatabaseType, connection, out exception);

                    if (providerDataTypesDataTable.IsNullOrEmpty())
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

                // 
                // Build a SQL statement out of the columns using a temporary command
                //

                DbDataReader reader;

                using (DbCommand command = connection.CreateCommand())
                {
                    var queryString = new System.Text.StringBuilder(200);

                    queryString.Append("SELECT ");

                    var addedTableNames = new List<string>();

                    bool needsComma = false;

                    bool isSingleTable = DatabaseUtility.IsSingleTable(sqlComponents.Joins);

                    foreach (QueryData queryData in sqlComponents.Queries)
                    {
                        // With a single table every query uses the first join's left table;
                        // otherwise the field's own table is kept, and only a blank one is
                        // replaced by the table of the first Fields entry with the same Name.
                        string tableInfo = queryData.FieldName.TableQuotedAndEscaped;

                        if (isSingleTable)
                        {
                            tableInfo = sqlComponents.Joins[0].LeftTable.FullyQualifiedWithQuotesEscaped;
                        }
                        else if (string.IsNullOrWhiteSpace(tableInfo))
                        {
                            FieldName fieldName = sqlComponents.Fields.FirstOrDefault(field => field.Name == queryData.FieldName.Name);

                            if (null != fieldName)
                            {
                                tableInfo = fieldName.TableQuotedAndEscaped;
                            }
                        }

                        // The FROM list gets each table once, in first-seen order.
                        if (!addedTableNames.Contains(tableInfo))
                        {
                            addedTableNames.Add(tableInfo);
                        }

                        if (needsComma)
                        {
                            queryString.Append(",");
                        }

                        string columnInfo;

                        if (isSingleTable)
                        {
                            columnInfo = queryData.FieldName.ColumnNameQuotedAndEscaped;
                        }
                        else
                        {
                            // Multi-table columns carry their table name, so equal column names
                            // from different tables stay distinct in the SELECT list.
                            columnInfo = queryData.FieldName.TableAndColumnQualifiedWithQuotesEscaped;
                        }

                        queryString.Append(columnInfo);

                        needsComma = true;
                    }

                    // Tables are comma-separated with no join condition; only the reader's schema
                    // is used below and no row is ever read.
                    queryString.Append(" FROM ");

                    needsComma = false;

                    foreach (string tableName in addedTableNames)
                    {
                        if (needsComma)
                        {
                            queryString.Append(",");
                        }

                        queryString.Append(tableName);

                        needsComma = true;
                    }

	                // For columns A and B of table T this yields SELECT A,B FROM T Limit 1 with
	                // the names in quoted form, matching RowLimitStyle LimitN.
	                queryString.Append(" Limit 1");

                    command.CommandText = queryString.ToString();

                    command.Connection = connection;

                    //
                    // The schema table will be available after executing the 
                    // data reader
                    //

                    try
                    {
                        // Besides catching exceptions, the state is checked after
                        // OpenDbConnection, so a connection that stays closed without throwing
                        // also ends the method with false.
                        OpenDbConnection(connection);

                        if (ConnectionState.Closed == connection.State)
                        {
                            _log.Assert("Could not open connection.");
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
                        // CloseConnection makes disposing the reader in the using block below also
                        // close the connection.
                        reader = command.ExecuteReader(CommandBehavior.CloseConnection);
                    }
                    catch (Exception ex)
                    {
                        _log.Assert(ex.FlattenMessage());

                        return false;
                    }
                }

                //
                // Return the schema information
                //
                // The structure we need to mirror is the DataTable return by 
                // ADO's GetProviderTypes.  It is looking for specific information
                // contained in the RowTypes.
                // A schema table contains one row of schema information for each 
                // column in the result set. Each column has properties such as 
                // ColumnName, ColumnSize and DataType. Refer to GetSchemaTable for 
                // references on schema columns and a description of the returned 
                // schema table.
                //


                using (reader)
                {

                    try
                    {
                        // The schema table has one row per selected column in the order of
                        // Queries, which lets fieldIndex index Queries directly.
                        DataTable schemaTable = reader.GetSchemaTable();

                        if (providerDataTypesDataTable.IsNullOrEmpty())
                        {
                            return false;
                        }

                        // If either type column is missing, no ColumnInfo is set, an assert is
                        // logged and the method still returns true.
                        int indexOfProviderType = providerDataTypesDataTable.Columns.IndexOf("PROVIDER_TYPE");

                        int indexOfProviderDbType = schemaTable.Columns.IndexOf("ProviderType");

                        if (-1 != indexOfProviderType && -1 != indexOfProviderDbType)
                        {
                            int fieldIndex = 0;

                            foreach (DataRow schemaRow in schemaTable.Rows)
                            {
                                foreach (DataRow row in providerDataTypesDataTable.Rows)
                                {
                                    // Values are compared as strings; the first provider row with
                                    // an equal type wins, and an unmatched column keeps its
                                    // previous ColumnInfo.
                                    if (schemaRow[indexOfProviderDbType].ToString() == row[indexOfProviderType].ToString())
                                    {
                                        sqlComponents.Queries[fieldIndex].ColumnInfo = row;

                                        break;
                                    }
                                }

                                // fieldIndex advances for every schema row, matched or not,
                                // keeping it aligned with Queries.
                                fieldIndex++;
                            }
                        }
                        else
                        {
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

            return true;
        }

		/// <summary>
		/// Keeps the first occurrence of each rendered field string in Fields order; with joins
		/// each field carries its table, so fields T.A, U.A, T.A give two entries.
		/// </summary>
		protected override List<string> GetFieldsToAddToSelectStatement(SqlComponents sqlComponents)
		{
			var fieldNames = new List<string>();

			bool isSingleTable = DatabaseUtility.IsSingleTable(sqlComponents.Joins);

			string fieldName;

			foreach (FieldName field in sqlComponents.Fields)
			{
				if (isSingleTable)
				{
					// Use the simple defaults.
					fieldName = field.ColumnNameQuotedAndEscaped;
				}
				else
				{
					fieldName = field.TableAndColumnQualifiedWithQuotesEscaped;
				}

				if (!fieldNames.Contains(fieldName))
				{
					fieldNames.Add(fieldName);
				}
			}

			return fieldNames;
		}

        #region Properties

        /// <summary>
        /// LimitN matches the Limit 1 suffix on the probe query.
        /// </summary>
        public override LimitStyle RowLimitStyle
        {
            get { return LimitStyle.LimitN; ; }
        }

        /// <summary>
        /// The static and instance checks return the same driver flag from the IBM base.
        /// </summary>
        public static bool IsInformixInstalled
        {
            get
            {
                return IBMDatabaseInterface.IsIBMDataServerDriverInstalled;
            }
        }

        public override bool IsInstalled
        {
            get
            {
                return IBMDatabaseInterface.IsIBMDataServerDriverInstalled;
            }
        }
        #endregion
    }
}
