/*
 * Adapts the shared SQL database interface to SQL Server. It sets bracket quoting, reads and
 * rewrites the server and catalog values in the credential-free connection string, and builds
 * SqlClient connections, adapters and command builders from the full connection string. Its schema
 * helpers read the ViewColumns and Tables collections for the current database. They report
 * failures through ErrorMessage or an out string instead of throwing. Login failures are
 * recognised by SqlException number, and column metadata for bit and time types is adjusted to use
 * quote literals.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using Seagull.Data.Core;
using Seagull.Framework.Extensions;
using Seagull.Framework.Logging;

namespace Seagull.Data.Databases
{
	public class SqlServerDatabaseInterface : SqlDatabaseInterface
	{
		#region constructors

		public SqlServerDatabaseInterface(string connectionString, string credentials)
			: base(connectionString, credentials)
		{
			DatabaseType = ConnectionType.SqlServer;

			// Field names are quoted with square brackets.
			_fieldStartQuote = "[";
			_fieldEndQuote = "]";

			// SQL Server reports ordinary user tables with the TABLE_TYPE value BASE TABLE, as
			// distinct from views.
			_tableTypeName = "BASE TABLE";
		}

		#endregion //constructors

		#region properties

		public override bool IsDistinctKeywordSupported
		{
			get { return true; }
		}

		public override string DatabaseName
		{
			get
			{
				DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
				builder.ConnectionString = ConnectionStringWithoutCredentials;

				object valueObject;
				// TryGetValue leaves valueObject null when the key is missing, so a string without
				// Initial Catalog yields an empty name. For "Data Source=srv;Initial
				// Catalog=Sales" it yields Sales.
				builder.TryGetValue("Initial Catalog", out valueObject);
				return valueObject == null ? string.Empty : valueObject.ToString();
			}
		}

		public override string ServerName
		{
			get
			{
				DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
				builder.ConnectionString = ConnectionStringWithoutCredentials;

				object valueObject;
				// This is the same lookup as DatabaseName but for Data Source; a missing key gives
				// an empty string.
				builder.TryGetValue("Data Source", out valueObject);
				return valueObject == null ? string.Empty : valueObject.ToString();
			}
			set
			{
				DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
				builder.ConnectionString = ConnectionStringWithoutCredentials;

				// Only Data Source is replaced; every other key already in the credential-free
				// string is kept when the builder writes it back.
				builder["Data Source"] = value;
				ConnectionStringWithoutCredentials = builder.ToString();
			}
		}

		public override bool IsPasswordSupported
		{
			get { return true; }
		}
		#endregion //properties

		#region methods

		public override DbCommandBuilder CreateDbCommandBuilder(DbDataAdapter dbDataAdapter)
		{
			// The as cast yields null for an adapter that is not a SqlDataAdapter.
			return new SqlCommandBuilder(dbDataAdapter as SqlDataAdapter);
		}

		public override DbDataAdapter CreateDbDataAdapter(string command, bool getSchemaOnly = false)
		{
			return new SqlDataAdapter(command, ConnectionString);
		}

		public override DbConnection CreateDbConnection()
		{
			//
			// Note that the ConnectionStringWithoutCredentials was causing problems, particularly with Access 2010 being
			// able to connect again between doc changes. We need the security info to be embedded here somewhere, so 
			// use the unsecured ConnectionString
			//

			return new SqlConnection(ConnectionString);
		}

		public override JoinMethod GetJoinSupport(out Exception exception)
		{
			exception = null;
			return JoinMethod.Inner | JoinMethod.LeftOuter | JoinMethod.RightOuter;
		}

		public override Dictionary<string, string> GetViewMap(DbConnection dbConnection)
		{
			Dictionary<string, string> viewTableMap = new Dictionary<string, string>();
								
			try
			{
				// Passing the connection's database as the first restriction limits the rows to
				// views in the catalog the connection is using.
				DataTable viewTable = dbConnection.GetSchema("ViewColumns", new string[] { dbConnection.Database });
				for (int i = 0; i < viewTable.Rows.Count; i++)
				{
					DataRow tablerow = viewTable.Rows[i];
					string viewname = (string)tablerow["view_name"];

					// ViewColumns returns one row per view column, so only the table name from the
					// first row seen for each view is kept.
					if (!viewTableMap.ContainsKey(viewname))
					{
						viewTableMap.Add(viewname, (string)tablerow["table_name"]);
					}
				}
			}
			catch (Exception ex)
			{
				_log.Assert(ex.FlattenMessage());
				ErrorMessage = ex.Message;
			}

			// Callers get null both when no view exists and when the schema read failed before any
			// row was added; after a partial failure they get the entries gathered so far.
			return (viewTableMap.Count > 0) ? viewTableMap : null;
		}

		public override bool IsLoginFailure(Exception ex)
		{
			return IsLoginFailureException(ex);
		}


		public override List<Seagull.Data.TableInfo> ReadTableNames(out string errorMessage)
		{
			Exception exception = null;

			List<Seagull.Data.TableInfo> list = new List<TableInfo>();

			errorMessage = string.Empty;

			// Because the filter value is AllTypes, the first part of the test in the loop is
			// always true and no row is skipped.
			TableTypes tableTypesExclude = TableTypes.AllTypes;
			List<string> excludeTableTypeKeywords = TableTypesToList(tableTypesExclude);

			try
			{
				// A connection of its own is opened here and disposed by the using block,
				// including on the early returns.
				using (DbConnection dbConnection = CreateDbConnection())
				{
					dbConnection.Open();

					if (!DatabaseUtility.DoesSchemaCollectionExist(dbConnection, "Tables",
						out exception))
					{
						errorMessage = exception.Message;
						return null;
					}

					DataTable table = dbConnection.GetSchema("Tables",
						new string[] { dbConnection.Database });

					// An empty Tables collection is reported with an error message and a null
					// result rather than an empty list.
					if (table == null || table.Rows.Count < 1)
					{
						errorMessage = "No tables loaded.";
						return null;
					}

					foreach (DataRow row in table.Rows)
					{
						string tableType = row["TABLE_TYPE"].ToString();
						if (!(tableTypesExclude == TableTypes.AllTypes || IsTableTypeSelected(tableType, excludeTableTypeKeywords)))
						{
							continue;
						}

						list.Add(new TableInfo(row["TABLE_NAME"].ToString(),
							tableType, row["TABLE_SCHEMA"].ToString()));

					}
				}
			}
			catch (Exception ex)
			{
				errorMessage = ex.Message;
				return null;
			}

			return list;
		}

		/// <summary>
		/// NOTE: THIS ONLY WORKS FOR SQL SERVER CURRENTLY
		/// </summary>
		public static bool IsLoginFailureException(Exception ex)
		{
			// Anything that is not a SqlException, including null, returns false.
			SqlException sqlException = ex as SqlException;
			if (sqlException == null)
			{
				return false;
			}

			//Note: SQL Server Error: login failure
			if (sqlException.Number == 18456 || sqlException.Number == 18452 ||
				sqlException.Number == 18456 || sqlException.Number == 18487 ||
				sqlException.Number == 18488)
			{
				return true;
			}
			
			// Any number outside the login-failure set is logged and the method returns false.
			_log.Warning("SqlServerDatabaseInterface.IsLoginFailureException exception.ErrorCode = {0}", sqlException.ErrorCode);
			_log.Warning("SqlServerDatabaseInterface.IsLoginFailureException exception.Message = {0}", sqlException.Message);
			_log.Warning("SqlServerDatabaseInterface.IsLoginFailureException exception.Number = {0}", sqlException.Number);

			return false;
		}

		protected override void CorrectColumnInfoIfNeeded(QueryData queryData)
		{
			if (queryData == null || queryData.ColumnInfo == null)
			{
				_log.Assert("queryData or queryData.ColumnInfo is null");
				return;
			}

			bool ignoreCase = true;
			// Type names are compared ignoring case, so BIT and bit both match; a bit or time
			// column gets a single quote as its literal prefix and suffix.
			if (string.Compare(queryData.ColumnInfo["TypeName"].ToString(), "bit", ignoreCase) == 0)
			{
				//This appears necessary for Sql server if they have specified Non-QueryField:s in the select statement.
				queryData.ColumnInfo["LiteralPrefix"] = "'";
				queryData.ColumnInfo["LiteralSuffix"] = "'";
				return;
			}

			ignoreCase = true;
			if (string.Compare(queryData.ColumnInfo["TypeName"].ToString(), "time", ignoreCase) == 0)
			{
				queryData.ColumnInfo["LiteralPrefix"] = "'";
				queryData.ColumnInfo["LiteralSuffix"] = "'";

			}
		}

		private static Log _log = new Log();

		#endregion //methods
	}
}
