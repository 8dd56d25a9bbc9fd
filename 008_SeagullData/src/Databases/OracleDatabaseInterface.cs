/*
 * Adapts the shared SQL interface to Oracle. It double-quotes identifiers, limits rows with a
 * ROWNUM predicate, reports four join kinds, and reads and rewrites the server name through the
 * connection string's Data Source key. Table listing opens one connection and loads the Tables
 * schema collection into a list. The distinct owners found there then filter the Views collection.
 * Login failures are recognised from Oracle error 1017, and other Oracle errors are logged as
 * warnings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Seagull.Data.Core;
using Seagull.Framework.Extensions;
using Seagull.Framework.Logging;
using Oracle.ManagedDataAccess.Client;
using Seagull.Framework.Utility;

namespace Seagull.Data.Databases
{
	public class OracleDatabaseInterface : SqlDatabaseInterface
	{
		#region Member Variables

		private static Log _log = new Log();

		#endregion

		#region Constructors and Destructor

		public OracleDatabaseInterface(string connectionString, string credentials)
			: base(connectionString, credentials)
		{
            DatabaseType = ConnectionType.Oracle;
			// Both quote fields hold a double quote, the identifier delimiter Oracle SQL uses.
			_fieldStartQuote = "\"";
			_fieldEndQuote = "\"";
			_tableTypeName = "BASE TABLE";
		} //end constructor

		#endregion

		#region Properties

		public override bool IsDistinctKeywordSupported
		{
			get { return true; }
		}

		public override bool IsPasswordSupported
		{
			get { return true; }
		}

		public override string DatabaseName
		{
			get
			{
				return String.Empty;
			}
		}

		public override string ServerName
		{
			get
			{
				const string dataSourceKey = "Data Source";

				// The generic builder matches keys without regard to case, so "data
				// source=orcl;pooling=true" still yields "orcl".
				var connectionStringParser = new DbConnectionStringBuilder
				{
					ConnectionString =  ConnectionStringWithoutCredentials
				};

				object objectValue;
				if (!connectionStringParser.TryGetValue(dataSourceKey, out objectValue))
				{
					// An absent key gives an empty string rather than null.
					return string.Empty;
				}
				return (string)objectValue;
			}
			set
			{
				const string dataSourceKey = "Data Source";

				// Replace Server Name with new value in connection string
				var connectionStringBuilder = new DbConnectionStringBuilder();
				// The setter round-trips the string: other pairs are kept, Data Source is added or
				// replaced, and the rebuilt string is written back.
				connectionStringBuilder.ConnectionString = ConnectionStringWithoutCredentials;
				connectionStringBuilder[dataSourceKey] = value;
				ConnectionStringWithoutCredentials = connectionStringBuilder.ToString();
			}
		}

		public override string FileName
		{
			get { return ""; }
			set { }
		}

		#endregion

		#region Methods

		public override DbCommandBuilder CreateDbCommandBuilder(DbDataAdapter dbDataAdapter)
		{
			// The adapter is cast with "as", so a non-Oracle adapter reaches the builder as null.
			return new OracleCommandBuilder(dbDataAdapter as OracleDataAdapter);
		}

		public override List<TableInfo> ReadTableNames(out string errorMessage)
		{
			Exception exception = null;
			var tableList = new List<TableInfo>();
			errorMessage = string.Empty;

			TableTypes selectedTableTypes = TableTypes.AllTypes;
			List<string> selectedTableTypesList = TableTypesToList(selectedTableTypes);

			try
			{
				using (DbConnection connection = CreateDbConnection())
				{
					// One open connection serves both schema reads, which append to the same list.
					connection.Open();
					//"Tables" maps to OracleMetaDataCollections.Tables
					if (!GetSchemaCollection(connection, "Tables", tableList,
						"TABLE_NAME", null, out errorMessage))
					{
						if (exception != null)
						{
							return null;
						}
					}

					// Distinct non-blank owners of the tables found become the filter for views;
					// for owners HR, HR, SALES the filter is [HR, SALES]. When there are none,
					// null is passed and views of every owner are kept.
					var nonEmptyScheaNamesEnumerable = tableList.Where(search => !string.IsNullOrWhiteSpace(search.TableSchemaName));
					List<string> schemaList = nonEmptyScheaNamesEnumerable != null && nonEmptyScheaNamesEnumerable.Any()
						? nonEmptyScheaNamesEnumerable.Select(table => table.TableSchemaName).Distinct().ToList()
						: null;

					//"Views" maps to OracleMetaDataCollections.Views
					GetSchemaCollection(connection, "Views", tableList, "VIEW_NAME", schemaList, out errorMessage);
				}
			}
			catch (Exception ex)
			{
				// Any exception, including a failed open, gives null with its message in
				// errorMessage.
				errorMessage = ex.Message;
				return null;
			}

			// errorMessage holds the Views read's message here, since that call overwrote it and
			// its result is not checked, so a list can come back with a message set.
			return tableList;
		}

		public override DbDataAdapter CreateDbDataAdapter(string command, bool getSchemaOnly = false)
		{
			return new OracleDataAdapter(command, ConnectionString);
		}

		public override DbConnection CreateDbConnection()
		{
			return new OracleConnection(ConnectionString);
		}

		public override JoinMethod GetJoinSupport(out Exception exception)
		{
			exception = null;

			// Inner, left, right and full outer joins are all reported, and exception stays null.
			return JoinMethod.Inner |
				   JoinMethod.LeftOuter |
				   JoinMethod.FullOuter |
				   JoinMethod.RightOuter;
		}

        public override bool IsLoginFailure(Exception ex)
        {
            return IsLoginFailureException(ex);
        }

        public override LimitStyle RowLimitStyle
        {
            // With this style the base select builder appends " WHERE ROWNUM <= n", or " AND
            // ROWNUM <= n" after a filter, instead of TOP; TopNRows 10 after a WHERE gives "AND
            // ROWNUM <= 10".
            get { return LimitStyle.WhereRowNum; }
        }

        /// <summary>
        /// 1017 is the Oracle invalid username/password error. Other Oracle errors log each entry
        /// and return false, and non-Oracle exceptions return false without logging.
        /// </summary>
        public static bool IsLoginFailureException(Exception ex)
        {
            OracleException orclEx = ex as OracleException;
            if (orclEx == null)
            {
                return false;
            }

            if (orclEx.Number == 1017)
            {
                return true;
            }

            foreach (OracleError error in orclEx.Errors)
            {
                _log.Warning("OracleDatabaseInterface.IsLoginFailureException exception.Message = {0}", error.Message);
                _log.Warning("OracleDatabaseInterface.IsLoginFailureException exception.Number = {0}", error.Number);
            }

            return false;
        }

        /// <summary>
        /// Appends one collection's rows to tableList and returns whether the list is non-empty
        /// afterwards, so the Views call can return true because of tables added earlier.
        /// </summary>
        private bool GetSchemaCollection(DbConnection connection, string collectionName, List<TableInfo> tableList,
			string nameColumnName, List<string> expectedSchemaList,
			out string errorMessage)
		{
			Exception exception = null;
			errorMessage = string.Empty;

			TableTypes selectedTableTypes = TableTypes.AllTypes;
			List<string> selectedTableTypesList = TableTypesToList(selectedTableTypes);

			try
			{
				// A missing collection returns false; errorMessage is set only if the existence
				// check produced an exception.
				if (!DatabaseUtility.DoesSchemaCollectionExist(connection, collectionName, out exception))
				{
					if (exception != null)
					{
						errorMessage = exception.Message;
					}

					return false;
				}

				DataTable schemaCollection = connection.GetSchema(collectionName,
					new[] { connection.Database });
				// An empty collection returns false with "No tables loaded." even for views.
				if (schemaCollection == null || schemaCollection.Rows.Count < 1)
				{
					errorMessage = "No tables loaded.";
					return false;
				}

				foreach (DataRow table in schemaCollection.Rows)
				{
					//Check the table type against the radio button selection
					object tableTypeObject = table.GetColumnValue("TYPE");
					// selectedTableTypes is fixed at AllTypes, so the type test never skips a row;
					// a null or DBNull TYPE only leaves the type blank.
					if (tableTypeObject != null &&  tableTypeObject != DBNull.Value)
					{
						var tableType = tableTypeObject.ToString();

						if (selectedTableTypes != TableTypes.AllTypes)
						{
							if (!IsTableTypeSelected(tableType, selectedTableTypesList))
							{
								continue;
							}
						}
					}
					
					// OWNER is read by index, so a collection without that column throws, and the
					// catch turns that into false.
					string tableSchemaName = table["OWNER"].ToString();
					//Schema info from Access Source is not useful.
					if (!string.IsNullOrWhiteSpace(tableSchemaName) && expectedSchemaList != null && expectedSchemaList.Any())
					{
						const bool caseInsensitive = true;

						// The owner must be in the expected list, compared with the
						// case-insensitive flag; blank owners and a null list skip the check.
						if (!expectedSchemaList.Contains(tableSchemaName, caseInsensitive))
						{
							continue;
						}
					}

					//Make sure the type is set to the empty string rather than null if its null.
					
					var tableNameType = tableTypeObject == null || tableTypeObject == DBNull.Value
						? String.Empty
						: tableTypeObject.ToString();

					tableList.Add(
						new TableInfo(
							table[nameColumnName].ToString(),
							tableNameType,
							tableSchemaName));
				}
			}
			catch (Exception ex)
			{
				// Rows added before the exception stay in tableList.
				errorMessage = ex.Message;
				return false;
			}

			return tableList.Count > 0;
		}

		#endregion
	}
}
