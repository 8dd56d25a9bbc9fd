using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using FirebirdSql.Data.FirebirdClient;
using Seagull.Data.Core;
using Seagull.Framework.Extensions;
using Seagull.Framework.Logging;

namespace Seagull.Data.Databases
{
	/// <summary>
	/// Firebird interface: field names are quoted with double quotes, and row limits use the FIRST
	/// n style.
	/// </summary>
	public class FirebirdDatabaseInterface : SqlDatabaseInterface
	{
		#region constructors

		public FirebirdDatabaseInterface(string connectionString, string credentials)
			: base(connectionString, credentials)
		{
			DatabaseType = ConnectionType.Firebird;

			_fieldStartQuote = "\"";
			_fieldEndQuote = "\"";
		}
		#endregion //constructors

		#region properties

		public override LimitStyle RowLimitStyle
		{
			get { return LimitStyle.FirstN; }
		}

		public override bool IsDistinctKeywordSupported
		{
			get { return true; }
		}

		public override string DatabaseName
		{
			get
			{
				// Every property reparses ConnectionStringWithoutCredentials, so nothing is cached
				// between reads.
				FirebirdConnectionStringBuilder builder = new FirebirdConnectionStringBuilder(ConnectionStringWithoutCredentials);
				return builder.Database;
			}
		}

		public override string ServerName
		{
			get
			{
				FirebirdConnectionStringBuilder builder = new FirebirdConnectionStringBuilder(ConnectionStringWithoutCredentials);
				return builder.DataSource;
			}
			set
			{
				// Setters write the whole string back as the builder formats it, so key order and
				// spelling can differ from the input.
				FirebirdConnectionStringBuilder builder = new FirebirdConnectionStringBuilder(ConnectionStringWithoutCredentials);
				builder.DataSource = value;
				ConnectionStringWithoutCredentials = builder.ConnectionString;
			}
		}

		public int PortNumber
		{
			get
			{
				FirebirdConnectionStringBuilder builder = new FirebirdConnectionStringBuilder(ConnectionStringWithoutCredentials);
				return builder.Port;
			}
			set
			{
				FirebirdConnectionStringBuilder builder = new FirebirdConnectionStringBuilder(ConnectionStringWithoutCredentials);
				builder.Port = value;
				ConnectionStringWithoutCredentials = builder.ConnectionString;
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
			// The as-cast yields null for any adapter that is not an FbDataAdapter, so the adapter
			// should come from CreateDbDataAdapter.
			return new FbCommandBuilder(dbDataAdapter as FbDataAdapter);
		}

		public override DbDataAdapter CreateDbDataAdapter(string command, bool getSchemaOnly = false)
		{
			return new FbDataAdapter(command, ConnectionString);
		}

		public override DbConnection CreateDbConnection()
		{
			//
			// Note that the ConnectionStringWithoutCredentials was causing problems, particularly with Access 2010 being
			// able to connect again between doc changes. We need the security info to be embedded here somewhere, so 
			// use the unsecured ConnectionString
			//

			// Firebird requires "User Id=Prompt; Integrated Security=False" if there is no pw or user.
			string connectionString = GetFirebirdConnectionStringForPrompt(ConnectionString);
			return new FbConnection(connectionString);
		}

		/// <summary>
		/// The connection's existing string is always replaced before opening. Open errors are
		/// never thrown; they are reported through ErrorCode and a false return.
		/// </summary>
		public override bool OpenDbConnection(System.Data.Common.DbConnection dbConnection)
		{
			//
			// Note that the ConnectionStringWithoutCredentials was causing problems, particularly with Access 2010 being
			// able to connect again between doc changes. We need the security info to be embedded here somewhere, so 
			// use the unsecured ConnectionString
			//

			// Firebird requires "User Id=Prompt; Integrated Security=False" if there is no pw or user.
			dbConnection.ConnectionString = GetFirebirdConnectionStringForPrompt(ConnectionString);

			try
			{
				dbConnection.Open();
			}
			catch (Exception ex)
			{
				// Only a recognised login failure maps to MissingOrIncorrectCredentials; every
				// other exception counts as connection-not-found.
				ErrorCode = IsLoginFailure(ex) ? DatabaseErrorCode.MissingOrIncorrectCredentials :
					DatabaseErrorCode.DatabaseConnectionNotFound;

				// ErrorMessage is set only for non-login errors; on a login failure it keeps
				// whatever value it had.
				if (ErrorCode != DatabaseErrorCode.MissingOrIncorrectCredentials)
				{
					ErrorMessage = ex.FlattenMessage();
				}

				return false;
			}

			return true;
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
				DataTable viewTable = dbConnection.GetSchema("ViewColumns", new string[] { dbConnection.Database });
				for (int i = 0; i < viewTable.Rows.Count; i++)
				{
					DataRow tablerow = viewTable.Rows[i];

					string viewname = (string)tablerow["VIEW_NAME"];
					// The first row per view wins. Rows with a null VIEW_SCHEMA are skipped, so a
					// later row of the same view can still supply the mapping.
					if (!viewTableMap.ContainsKey(viewname) && tablerow["VIEW_SCHEMA"] != DBNull.Value)
					{
						//Note that the VIEW_SCHEMA column has the fully qualified table name, not the name of the schema... As the column
						//  name seems to indicate.
						viewTableMap.Add(viewname, (string)tablerow["VIEW_SCHEMA"]);
					}
				}
			}
			catch (Exception ex)
			{
				_log.Assert(ex.FlattenMessage());
				ErrorMessage = ex.Message;
			}

			// Null, not an empty map, means no views were found or GetSchema failed; rows read
			// before an exception are still returned.
			return (viewTableMap.Count > 0) ? viewTableMap : null;
		}

		public override bool IsLoginFailure(Exception ex)
		{
			return IsLoginFailureException(ex);
		}

		public override List<Seagull.Data.TableInfo> ReadTableNames(out string errorMessage)
		{
			errorMessage = string.Empty;
			_log.Assert("ReadTableNames is not implemented for Firebird");
			return null;
		}

		/// <summary>
		/// NOTE: This only works with Firebird currently!
		/// </summary>
		public static bool IsLoginFailureException(Exception ex)
		{
			FbException fbException = ex as FbException;
			if (fbException == null)
			{
				return false;
			}

			//Note: Firebird Error: login failure
			if ((fbException.ErrorCode == 335544472) && fbException.SQLSTATE == "28000")
			{
				return true;
			}

			// FbExceptions that do not match are logged at warning level before returning false.
			_log.Warning("FirebirdDatabaseInterface.IsLoginFailureException exception.Message = {0}", fbException.Message);
			_log.Warning("FirebirdDatabaseInterface.IsLoginFailureException exception.ErrorCode = {0}", fbException.ErrorCode);

			return false;
		}

		/// <summary>
		/// User ID=Prompt is added only when integrated security is off and both user ID and
		/// password are missing or empty. For example, "Database=x.fdb" gains User ID=Prompt, while
		/// a string with any user ID or password comes back unchanged apart from builder
		/// formatting.
		/// </summary>
		public static string GetFirebirdConnectionStringForPrompt(string connectionString)
		{
			FirebirdConnectionStringBuilder connectionStringBuilder = new FirebirdConnectionStringBuilder(connectionString);

			// ContainsKey is checked first so that absent keys read as empty strings instead of
			// builder defaults.
			string userId = connectionStringBuilder.ContainsKey("User ID") ? connectionStringBuilder.UserID : string.Empty;
			string password = connectionStringBuilder.ContainsKey("Password") ? connectionStringBuilder.Password : string.Empty;

			if (!connectionStringBuilder.IntegratedSecurity && string.IsNullOrEmpty(userId) &&
			      string.IsNullOrEmpty(password))
			{
				connectionStringBuilder.UserID = "Prompt";
			}

			return connectionStringBuilder.ConnectionString;
		}


		private static Log _log = new Log();

		#endregion //methods
	}
}
