/*
 * Adapts the shared SQL database interface to MySQL. The constructor sets backtick field quoting
 * and the schema column names that hold provider types. The server and port properties parse and
 * rewrite the connection string without credentials through a MySQL connection-string builder. The
 * factory methods return the MySQL adapter, command builder and connection that the base class
 * then uses. Schema helpers map views to tables and mark date and time columns so that their
 * literals get quoted, and a static check decides whether an exception counts as a login failure.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;

using Seagull.Framework;
using Seagull.Framework.Logging;
using Seagull.Framework.Extensions;

using Npgsql;
using FirebirdSql.Data.FirebirdClient;
using System.Data.SqlClient;
using Oracle.ManagedDataAccess.Client;
using IBM.Data.DB2;
using System.Data.CData.MySQL;

namespace Seagull.Data.Databases
{
	public class MySQLDatabaseInterface : SqlDatabaseInterface
	{
		public MySQLDatabaseInterface(string connectionString, string credentials) : base(connectionString, credentials)
		{
			DatabaseType                            = Seagull.Data.Core.ConnectionType.MySQL;

			// Backticks wrap field names in generated SQL, so names that are reserved words or
			// contain spaces still parse.
			_fieldStartQuote = "`";
			_fieldEndQuote   = "`";

			// Both schema lookups read the provider type from the "DataType" column, and
			// CorrectColumnInfoIfNeeded indexes ColumnInfo by this same name.
			DataTypesSchemaProviderTypeColumnName   = "DataType";
			SchemaTableProviderTypeColumnName       = "DataType";
		}

		#region Meta Info Methods

		public override Seagull.Data.Core.LimitStyle RowLimitStyle
		{
			get
			{
				return Seagull.Data.Core.LimitStyle.LimitN;
			}
		}

		public override bool IsDistinctKeywordSupported
		{
			get
			{
				return true;
			}
		}

		public override string DatabaseName
		{
			get
			{
				// Each accessor parses a fresh builder from the connection string without
				// credentials, so nothing is cached and a setter's change is seen at once.
				MySQLConnectionStringBuilder connectionStringBuilder = new MySQLConnectionStringBuilder(ConnectionStringWithoutCredentials);
				return connectionStringBuilder.Database;
			}
		}

		public override string ServerName
		{
			get
			{
				MySQLConnectionStringBuilder connectionStringBuilder = new MySQLConnectionStringBuilder(ConnectionStringWithoutCredentials);
				return connectionStringBuilder.Server;
			}

			set
			{
				MySQLConnectionStringBuilder connectionStringBuilder = new MySQLConnectionStringBuilder(ConnectionStringWithoutCredentials);
				connectionStringBuilder.Server = value;
				// The rebuilt string is written back, which changes Server and keeps the other
				// keys.
				ConnectionStringWithoutCredentials = connectionStringBuilder.ConnectionString;
			}
		}

		public int PortNumber
		{
			get
			{
				MySQLConnectionStringBuilder connectionStringBuilder = new MySQLConnectionStringBuilder(ConnectionStringWithoutCredentials);
				int result = 0;
				// TryParse leaves result at 0 when Port is missing or not numeric; for example, a
				// port of "abc" reads as 0.
				Int32.TryParse(connectionStringBuilder.Port, out result);
				return result;
			}

			set
			{
				MySQLConnectionStringBuilder connectionStringBuilder = new MySQLConnectionStringBuilder(ConnectionStringWithoutCredentials);
				connectionStringBuilder.Port = value.ToString();
				ConnectionStringWithoutCredentials = connectionStringBuilder.ConnectionString;
			}
		}

		public override bool IsPasswordSupported
		{
			get
			{
				return true;
			}
		}
		#endregion

		#region Load/Save/Convert Methods

		public override DbCommandBuilder CreateDbCommandBuilder(DbDataAdapter dbDataAdapter)
		{
			// If the adapter is not a MySQLDataAdapter, the as-cast gives null and that null is
			// passed to the builder.
			MySQLCommandBuilder dbCommandBuilder = new MySQLCommandBuilder(dbDataAdapter as MySQLDataAdapter);
			return (DbCommandBuilder)dbCommandBuilder;
		}

		public override DbDataAdapter CreateDbDataAdapter(string command, bool getSchemaOnly = false)
		{
			// Starts from ConnectionString, which includes credentials, and sets the RTK key only
			// on the copy that the adapter receives.
			MySQLConnectionStringBuilder connectionStringBuilder = new MySQLConnectionStringBuilder(ConnectionString);
			connectionStringBuilder.RTK = @"YOUR_CDATA_RUNTIME_KEY";

			MySQLDataAdapter dbDataAdapter = new MySQLDataAdapter(command, connectionStringBuilder.ConnectionString);
			return dbDataAdapter;
		}

		public override DbConnection CreateDbConnection()
		{
			MySQLCDataDbConnection dbConnection = new MySQLCDataDbConnection(ConnectionString);
			return dbConnection;
		}

		public override Seagull.Data.Core.JoinMethod GetJoinSupport(out Exception exception)
		{
			exception = null;
			return Seagull.Data.Core.JoinMethod.Inner | Seagull.Data.Core.JoinMethod.LeftOuter | Seagull.Data.Core.JoinMethod.RightOuter;
		}

		public override Dictionary<string, string> GetViewMap(DbConnection dbConnection)
		{
			Dictionary<string, string> viewMap = new Dictionary<string, string>();

			try
			{
				// Restricting the query to dbConnection.Database limits rows to views of the
				// current database, with one row per view column.
				DataTable dataTable = dbConnection.GetSchema("ViewColumns", new string[] { dbConnection.Database });
				for (int i = 0; i < dataTable.Rows.Count; ++i)
				{
					DataRow row = dataTable.Rows[i];
					string viewName = (string)row["view_name"];
					// A view over several tables yields several rows, and only the first
					// table_name seen is kept; for example, rows (v1,t1) then (v1,t2) give v1→t1.
					if (viewMap.ContainsKey(viewName)) continue;

					// No good way to know which table was used to create the view, but first instance should suffice
					viewMap.Add(viewName, (string)row["table_name"]);
				}
			}
			catch (Exception exception)
			{
				// A failure is logged and stored in ErrorMessage rather than thrown, and the map
				// built up to that point is still returned.
				_log.Assert(exception.FlattenMessage());
				ErrorMessage = exception.Message;
			}
			
			// An empty map is returned as null, so callers must check for null rather than test
			// Count.
			return viewMap.Count > 0 ? viewMap : null;
		}

		public override bool IsLoginFailure(Exception ex)
		{
			return IsLoginFailureException(ex);
		}

		public override List<TableInfo> ReadTableNames(out String errorMessage)
		{
			errorMessage = string.Empty;
			_log.Assert("ReadTableNames is not implemented for MySQL");
			return null;
		}

		#endregion

		protected override void CorrectColumnInfoIfNeeded(Seagull.Data.Core.QueryData queryData)
		{
			if (queryData == null || queryData.ColumnInfo == null)
			{
				_log.Assert("queryData or queryData.ColumnInfo is null"); return;
			}

			// Only DateTime and TimeSpan columns are changed, and the comparison ignores case.
			if (String.Compare(queryData.ColumnInfo[DataTypesSchemaProviderTypeColumnName].ToString(), "System.DateTime", StringComparison.CurrentCultureIgnoreCase) == 0 ||
				String.Compare(queryData.ColumnInfo[DataTypesSchemaProviderTypeColumnName].ToString(), "System.TimeSpan", StringComparison.CurrentCultureIgnoreCase) == 0)
			{
				// A single quote is added only where the prefix or suffix is missing, so a date
				// value is written as a quoted literal.
				if (string.IsNullOrEmpty(queryData.LiteralPrefix)) queryData.ColumnInfo["LiteralPrefix"] = "'";
				if (string.IsNullOrEmpty(queryData.LiteralSuffix)) queryData.ColumnInfo["LiteralSuffix"] = "'";
			}
		}

		public static bool IsLoginFailureException(Exception ex)
		{
			// Any exception that is not a MySQLException, including null, gives false without
			// logging.
			MySQLException mySQLException = ex as MySQLException;
			if (mySQLException == null) return false;

			// MySQL login failure: "APPLICATION Failed ERRM:[28000] Input string was not in a correct format."
			if (mySQLException.ErrorCode == -2147467259 &&
			    ex.InnerException                != null &&
				ex.InnerException.Message.StartsWith("[28000]")) return true;

			// Other MySQL exceptions are logged with their message and code and are reported as
			// not being login failures.
			_log.Warning("MySQLDatabaseInterface.IsLoginFailureException exception.Message = {0}",   ex.Message);
			_log.Warning("MySQLDatabaseInterface.IsLoginFailureException exception.ErrorCode = {0}", mySQLException.ErrorCode);

			return false;
		}

		/// <summary>
		/// A single static log serves every instance and the static IsLoginFailureException.
		/// </summary>
		private static Log _log = new Log();
	}
}
