namespace Seagull.Data.Core
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Data.Common;
	using System.Data.OleDb;
	using System.IO;
	using System.Linq;
	using System.Text;
	using System.Text.RegularExpressions;
	using Microsoft.Win32;
	using Seagull.Data.Core.DataAccess;
	using Seagull.Framework.Extensions;
	using Seagull.Framework.Logging;
	using Seagull.Framework.Utility;

	/// <summary>
	/// Various database operations that are generally useful.
	/// </summary>
	public static class DatabaseUtility
	{
		#region Constants and constant-like readonly fields...

		private static MicrosoftOLEDbEngineType _oleDbType = MicrosoftOLEDbEngineType.Unknown;
		/// <summary>
		/// The trailing backslash lets the connection type name be appended directly to form the
		/// subkey.
		/// </summary>
		private static string DatabaseSetupWizardKey = @"Software\Seagull Scientific\BarTender\Dialog Controls\Database Setup Wizard\";
		private static Log _log = new Log();
		#endregion Constants and constant-like readonly fields...

		#region Public Methods...

		/// <summary>
		/// Create the SQL ORDER BY clause to only include sort criteria.
		/// </summary>
		/// <param name="sortData">
		/// A list of SortData objects to sort by.  That is, the list of columns
		/// to sort by along with the direction for each column.
		/// </param>
		/// <param name="isSingleTable">
		/// A value indicating whether or not the database was a single table or joined table.
		/// </param>
		/// <returns>
		/// Sort clause starting with the word SORT.  No trailing spaces or semicolons.
		/// </returns>
		public static string CreateSortClause(List<SortData> sortData, bool isSingleTable)
		{
			// Null or empty sort data yields an empty string rather than a clause.
			if (sortData == null || sortData.Count() == 0)
			{
				// Avoid trouble by return a default value...
				Log log = new Log();
				log.Assert("missing sort data");
				return "";
			}

			StringBuilder sb = new StringBuilder(200);
			bool isFirst = true;
			foreach (SortData sortItem in sortData)
			{
				if (!isFirst)
				{
					sb.Append(", ");
				}

				if (isSingleTable)
				{
					sb.Append(sortItem.FieldName.ColumnNameQuotedAndEscaped);
				}
				else
				{
					sb.Append(sortItem.FieldName.FullyQualifiedWithQuotesEscaped);
				}

				sb.Append(" ");

				// Only descending is written. Ascending relies on the database default.
				if (sortItem.SortDirection == SortDirection.Descending)
				{
					// The default if the direction is undefined is to make no mention of the sort
					// direction, which then typically goes Ascending.  Unlike the code for select clause's
					// order by, we have no way of specifying ascending in the UI.
					sb.Append("DESC");
				}

				isFirst = false;
			}

			return sb.ToString();
		}

		/// <summary>
		/// Create the entire WHERE clause.
		/// </summary>
		/// <param name="sqlComponents">Database query data.</param>
		/// <param name="connectionType">Database type.</param>
		/// <returns>Where clause starting with the word WHERE.  No trailing spaces or semicolons.</returns>
		public static string CreateWhereClause(SqlComponents sqlComponents, ConnectionType connectionType)
		{
			if (sqlComponents == null || sqlComponents.Queries == null || sqlComponents.Queries.Count() == 0)
			{
				// Avoid trouble by return a default value...
				Log log = new Log();
				log.Assert("Incomplete SqlComponents");
				return "";
			}

			bool isSingleTable = IsSingleTable(sqlComponents.Joins);
			List<QueryData> queryDataList = sqlComponents.Queries;
			StringBuilder sb = new StringBuilder(200);
			int queryCount = 0;
			foreach (QueryData queryData in queryDataList)
			{
				queryCount++;

				sb.Append(queryData.OpenBrace);

				// A space is required if the open brace ends with a letter, such as the T of NOT.
				if (sb.Length > 0 && sb[sb.Length - 1] == 'T')
				{
					sb.Append(" ");
				}

				// 1 = 1 if this was a query prompt
				bool isQueryPromptOrVariable = (queryData.IsPrompted && sqlComponents.IgnoreQueryPrompts)
					|| ((sqlComponents.FilterVariables != null) && !queryData.IsDataValid(sqlComponents.FilterVariables));
				if (isQueryPromptOrVariable)
				{
					sb.Append("1 = 1");
				}
				else
				{
					if (queryData.FieldName == null)
					{
						if (!string.IsNullOrEmpty(queryData.LeftLiteral))
						{
							sb.Append(queryData.LeftLiteral);
						}
					}
					else if (!isSingleTable && !string.IsNullOrEmpty(queryData.FieldName.TableName))
					{
						sb.Append(queryData.FieldName.FullyQualifiedWithQuotesEscaped);
					}
					else
					{
						sb.Append(queryData.FieldName.ColumnNameQuotedAndEscaped);
					}

					if (queryData.Criteria.Count == 0)
					{
						Log log = new Log();
						log.Assert("Missing criteria");
						// Returning here discards the whole clause, including conditions already
						// written, so callers get either a complete clause or an empty string.
						return "";
					}

					// Compare Criteria (six operators) Case.
					if (queryData.Operator <= DbOperator.GreaterThanOrEqual || queryData.Operator == DbOperator.Like || queryData.Operator == DbOperator.NotLike)
					{
						// Only the exact uppercase text NULL is turned into IS NULL, because =
						// NULL never matches in SQL. NotEqual gives IS NOT NULL. Every other
						// operator in this group, including Like, gives IS NULL.
						if (queryData.Criteria[0] == "NULL")
						{
							sb.Append(" IS ");
							if (queryData.Operator == DbOperator.NotEqual)
							{
								sb.Append("NOT ");
							}

							sb.Append(queryData.Criteria[0]);
						}
						else
						{
							sb.Append(" ");
							sb.Append(DatabaseSupport.DbOperatorStrings[(int)queryData.Operator]);
							sb.Append(" ");

							sb.Append(GetEscapedAndQuotedCriteria(sqlComponents, queryData.Criteria[0], queryData, connectionType));
						}
					}

					// Like Case
					else if (queryData.Operator >= DbOperator.BeginsWith && queryData.Operator <= DbOperator.DoesNotContain)
					{
						// Add wildcard pre and post.
						bool wildPre = (queryData.Operator > DbOperator.DoesNotBeginWith);
						bool wildPost = (queryData.Operator < DbOperator.EndsWith || queryData.Operator > DbOperator.DoesNotEndWith);

						sb.Append(" ");
						sb.Append(DatabaseSupport.DbOperatorStrings[(int)queryData.Operator]);
						sb.Append(" ");

						sb.Append(GetEscapedAndQuotedCriteria(sqlComponents, queryData.Criteria[0], queryData, connectionType, (wildPre ? "%" : string.Empty), (wildPost ? "%" : string.Empty)));
					}

					// Begin and End Case.
					else if (queryData.Operator == DbOperator.Between || queryData.Operator == DbOperator.NotBetween)
					{
						// Between and NotBetween require exactly two criteria. The first is the
						// low bound and the second is the high bound.
						if (queryData.Criteria.Count != 2)
						{
							Log log = new Log();
							log.Assert("Missing criteria");
							return "";
						}

						if (queryData.Operator == DbOperator.NotBetween)
						{
							sb.Append(" NOT");
						}

						sb.Append(" BETWEEN ");
						sb.Append(GetEscapedAndQuotedCriteria(sqlComponents, queryData.Criteria[0], queryData, connectionType));
						sb.Append(" AND ");

						sb.Append(GetEscapedAndQuotedCriteria(sqlComponents, queryData.Criteria[1], queryData, connectionType));
					}

					// Default case (In, Not In)...
					else if (queryData.Operator == DbOperator.In || queryData.Operator == DbOperator.NotIn)
					{
						if (queryData.Operator == DbOperator.NotIn)
						{
							sb.Append(" NOT");
						}

						sb.Append(" IN (");

						// This flag turns true once the first value is written. A comma then goes
						// before each later value, so there is never a trailing comma, as in IN
						// ('a','b').
						bool isFirst = false;
						foreach (string criteria in queryData.Criteria)
						{
							// Add a comma if we're not first.
							if (isFirst)
							{
								sb.Append(",");
							}
							else
							{
								isFirst = true;
							}

							sb.Append(GetEscapedAndQuotedCriteria(sqlComponents, criteria, queryData, connectionType));
						}

						sb.Append(")");
					}
					else
					{
						Log log = new Log();
						log.Assert("Operator not found.");
					}
				}

				sb.Append(queryData.CloseBrace);

				// Each condition's LogicalOperator joins it to the next condition. Anything other
				// than Or becomes AND, and nothing is added after the last condition.
				if (queryCount != queryDataList.Count)
				{
					sb.Append(" ");
					sb.Append((queryData.LogicalOperator == LogicalOperator.Or) ? "OR" : "AND");
					sb.Append(" ");
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// Checks whether or not a particular schema collection exists on the database server.
		/// </summary>
		/// <param name="connection">
		/// A database connection (or sub-class) to ask about schema collections on its server.
		/// </param>
		/// <param name="collectionName">
		/// The name of the schema collection to check for.
		/// </param>
		/// <param name="exception">
		/// Set to null unless there was an exception.
		/// </param>
		/// <returns>
		/// True only if the collection exists on the server.  False otherwise, including because
		/// of database issues.
		/// </returns>
		public static bool DoesSchemaCollectionExist(this DbConnection connection, string collectionName, out Exception exception)
		{
			// Assigned first so every return path leaves the out parameter set.
			exception = null;
			if (connection == null)
			{
				Log log = new Log();
				log.Assert("connection is null");
				return false;
			}

			if (string.IsNullOrWhiteSpace(collectionName))
			{
				Log log = new Log();
				log.Assert("collection name invalid");
				return false;
			}

			// The connection is closed only if this method opened it, so a caller's already open
			// connection stays open. The metadata is read before closing.
			bool connectionNeedsClosing = false;
			if (!connection.IsOpen())
			{
				try
				{
					connection.Open();
					connectionNeedsClosing = true;
				}
				catch (Exception e)
				{
					exception = e;
					return false;
				}
			}

			DataTable collections = connection.GetSchema(DbMetaDataCollectionNames.MetaDataCollections);
			if (connectionNeedsClosing)
			{
				connection.Close();
			}

			if (collections == null)
			{
				Log log = new Log();
				log.Assert("no metadata found");
				return false;
			}

			// Single quotes are doubled for the DataTable filter expression. For example, O'X
			// becomes 'O''X', so a name with an apostrophe cannot end the literal early.
			return (collections.Select("[CollectionName] = '" + collectionName.Replace("'", "''") + "'").Length != 0);
		}

		/// <summary>
		/// Is the query accessing a single table or multiple tables?
		/// </summary>
		/// <param name="joinTablesData">null or a collection reference.</param>
		/// <returns>false if it appears to be a multi-table query.  true otherwise as a best guess.</returns>
		public static bool IsSingleTable(List<JoinTablesData> joinTablesData)
		{
			if (joinTablesData == null || joinTablesData.Count < 1)
			{
				return true;
			}

			// Null, empty, or a single entry with JoinMethod.None all count as a single table.
			return (joinTablesData.Count == 1 && joinTablesData[0].JoinMethod == JoinMethod.None);
		}

		/// <summary>
		/// Constructs a connection string that is the concatination of
		/// the user supplied connection (not edited) and the username and password
		/// decrypted from the encrypted credentials string.
		/// </summary>
		/// <param name="connectionType">
		/// The connection type.
		/// </param>
		/// <param name="connectionString">
		/// Any user supplied connection string (without security credentials).  Can't be null.
		/// </param>
		/// <param name="credentials">
		/// A user supplied username and password previously encrypted.  May be null.
		/// </param>
		/// <returns>
		/// The two strings concatinated including a leading semicolon.
		/// </returns>
		public static string GetConnectionStringWithUsernameAndPassword(ConnectionType connectionType, string connectionString, string credentials)
		{
			string passwordKey;
			switch (connectionType)
			{
				case ConnectionType.Excel:
				case ConnectionType.UDL:
					// For Excel and UDL, the password key follows the engine installed on this
					// machine. For Access and OLEDB, it follows the provider named in the
					// connection string.
					passwordKey = GetMicrosoftOLEDbEngineType() == MicrosoftOLEDbEngineType.JET ? "jet oledb:database password" : "Password";
					return GetConnectionStringWithUsernameAndPasswordInternal(connectionType, connectionString, credentials, "User ID", passwordKey, false);

				case ConnectionType.Access:
				case ConnectionType.OLEDB:
					passwordKey = IsJetOrAceOLEDbEngine(connectionString) ? "jet oledb:database password" : "Password";
					// Only the Access and OLEDB branch quotes the password. Every other branch
					// uses the false default.
					bool onlyQuoteIfJetOrAce = true;
					return GetConnectionStringWithUsernameAndPasswordInternal(connectionType, connectionString, credentials, "User ID", passwordKey, onlyQuoteIfJetOrAce);

				case ConnectionType.ODBC:
					return GetConnectionStringWithUsernameAndPasswordInternal(connectionType, connectionString, credentials, "UID", "PWD");

				case ConnectionType.Informix:
				case ConnectionType.Firebird:
				case ConnectionType.DB2:
				case ConnectionType.Oracle:
				case ConnectionType.SqlServer:
				case ConnectionType.PostgreSQL:
					return GetConnectionStringWithUsernameAndPasswordInternal(connectionType, connectionString, credentials, "User ID", "Password");

				case ConnectionType.TextFile:
				case ConnectionType.SAPIDocFile:
					// Types without credentials get their string back unchanged. Azure and
					// unrecognized types yield an empty string.
					return string.Copy(connectionString);

				case ConnectionType.Azure:
					return "";

				case ConnectionType.MySQL:
					// MySQL uses the lowercase key user for the user name.
					return GetConnectionStringWithUsernameAndPasswordInternal(connectionType, connectionString, credentials, "user", "Password");

				default:
					return "";
			}
		}

		/// <summary>
		/// Return a version of the connection string with the user id and password removed.
		/// The purpose if for fail safe protection of those security credentials.
		/// </summary>
		/// <param name="connectionType">
		/// The user supplied connection type.
		/// </param>
		/// <param name="connectionString">
		/// A connection string without the Source prefix (e.g. without the ODBC: prefix).
		/// </param>
		/// <returns>
		/// null or a version of the connection string with any user id and password removed.
		/// Will be an empty string if something about the parameters prevents obtaining
		/// a connection string (e.g. a null or unrecognized input string).
		/// </returns>
		public static string GetConnectionStringWithoutCredentials(ConnectionType connectionType, string connectionString)
		{
			switch (connectionType)
			{
				case ConnectionType.Excel:
				case ConnectionType.UDL:
				case ConnectionType.TextFile:
				case ConnectionType.SAPIDocFile:
					// These types come back unchanged, so DoesConnectionStringContainCredentials
					// always reports false for them.
					return connectionString;
				case ConnectionType.Access:
				case ConnectionType.OLEDB:
					string passwordKey = IsJetOrAceOLEDbEngine(connectionString) ? "jet oledb:database password" : "Password";
					return GetConnectionStringWithoutCredentialsInternal(connectionType, connectionString, "User ID", passwordKey);

				case ConnectionType.ODBC:
					return GetConnectionStringWithoutCredentialsInternal(connectionType, connectionString, "UID", "PWD");

				case ConnectionType.Informix:
				case ConnectionType.Firebird:
				case ConnectionType.DB2:
				case ConnectionType.Oracle:
				case ConnectionType.SqlServer:
				case ConnectionType.PostgreSQL:
					return GetConnectionStringWithoutCredentialsInternal(connectionType, connectionString, "User ID", "Password");

				case ConnectionType.MySQL:
					return GetConnectionStringWithoutCredentialsInternal(connectionType, connectionString, "user", "Password");

				default:
					return "";
			}
		}

		/// <summary>
		/// Helper that wraps GetConnectionStringWithoutCredentials() and answers
		/// whether or not the connection string contains credentials.
		/// </summary>
		/// <param name="connectionType"></param>
		/// <param name="connectionString"></param>
		/// <returns>True if the input connectionString has credentials.  False otherwise.</returns>
		public static bool DoesConnectionStringContainCredentials(ConnectionType connectionType, string connectionString)
		{
			string result = GetConnectionStringWithoutCredentials(connectionType, connectionString);
			// Any difference from the input, ignoring case, is taken to mean credentials were
			// removed.
			if (result.Equals(connectionString, StringComparison.OrdinalIgnoreCase))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Scrubbing function to remove sensitive information from a connection string an encrypt it
		/// when found.
		/// </summary>
		/// <param name="connectionType">
		/// The user supplied connection type.
		/// </param>
		/// <param name="connectionString">
		/// A user supplied connection string without the Source portion (e.g. without the ODBC: prefix).  For
		/// connection types that don't have credentials, this is null ref out param and this should *not* be checked
		/// for null.
		/// </param>
		/// <param name="credentials">
		/// On exit an encrypted version of any user supplied user id and password.
		/// </param>
		/// <returns>
		/// True if a connection string was made and the credentials were encrypted.
		/// False if something about the input parameters were wrong.  Callers *should* check for false and
		/// detect an unusable connection string and credentials.
		/// </returns>
		public static bool GetConnectionStringWithEncryptedCredentials(ConnectionType connectionType, ref string connectionString, ref string credentials)
		{
			string passwordKey;
			switch (connectionType)
			{
				case ConnectionType.Excel:
				case ConnectionType.UDL:
					passwordKey = GetMicrosoftOLEDbEngineType() == MicrosoftOLEDbEngineType.JET ? "jet oledb:database password" : "Password";
					return GetConnectionStringWithEncryptedCredentialsInternal(connectionType, ref connectionString, ref credentials, "User ID", passwordKey);

				case ConnectionType.Access:
				case ConnectionType.OLEDB:
					{
						passwordKey = IsJetOrAceOLEDbEngine(connectionString) ? "jet oledb:database password" : "Password";
						return GetConnectionStringWithEncryptedCredentialsInternal(connectionType, ref connectionString, ref credentials, "User ID", passwordKey);
					}

				case ConnectionType.ODBC:
					return GetConnectionStringWithEncryptedCredentialsInternal(connectionType, ref connectionString, ref credentials, "UID", "PWD");

				case ConnectionType.Informix:
				case ConnectionType.Firebird:
				case ConnectionType.DB2:
				case ConnectionType.Oracle:
				case ConnectionType.SqlServer:
				case ConnectionType.PostgreSQL:
					return GetConnectionStringWithEncryptedCredentialsInternal(connectionType, ref connectionString, ref credentials, "User ID", "Password");

				case ConnectionType.TextFile:
				case ConnectionType.SAPIDocFile:
					// These types carry no credentials, so both ref parameters are left untouched.
					return false;

				case ConnectionType.Azure:
					return false;

				case ConnectionType.MySQL:
					return GetConnectionStringWithEncryptedCredentialsInternal(connectionType, ref connectionString, ref credentials, "user", "Password");

				default:
					return false;
			}
		}

		/// <summary>
		/// Determines the Microsoft OLE DB Engine by the current "JET" or the newer "ACE" engine.
		/// </summary>
		/// <returns>Enum with JET or ACE.  Defaults to and may return None if not installed.</returns>
		public static MicrosoftOLEDbEngineType GetMicrosoftOLEDbEngineType()
		{
			// Unknown means not yet determined. Any other value is cached for the life of the
			// process.
			if (_oleDbType != MicrosoftOLEDbEngineType.Unknown)
			{
				return _oleDbType;
			}

			OleDbDataReader oleDbDataReader = null;
			Log log = new Log();
			try
			{
				oleDbDataReader = OleDbEnumerator.GetRootEnumerator();
			}
			catch (Exception ex)
			{
				log.Assert("OleDbEnumerator.GetRootEnumerator() FAILED: {0}", ex.FlattenMessage());
				// Here the cache is still Unknown, so a later call tries the enumerator again.
				return _oleDbType;
			}

			if (oleDbDataReader == null)
			{
				// With no enumerator reader, the registry decides instead, and the cache stays
				// untouched until that lookup succeeds.
				return GetOLEDBTypeFromRegistry();
			}

			// Set before scanning so that a completed scan with no match is cached as None and not
			// repeated.
			_oleDbType = MicrosoftOLEDbEngineType.None;
			try
			{
				while (oleDbDataReader != null && oleDbDataReader.Read())
				{
					for (int i = 0; i < oleDbDataReader.FieldCount; i++)
					{
						if (oleDbDataReader.GetName(i) == "SOURCES_NAME")
						{
							// ACE wins and ends the scan. JET is only recorded, so a later row can
							// still upgrade the result to ACE.
							if (oleDbDataReader.GetValue(i).ToString() == "Microsoft.ACE.OLEDB.12.0")
							{
								_oleDbType = MicrosoftOLEDbEngineType.ACE;
								return _oleDbType;
							}
							else if (oleDbDataReader.GetValue(i).ToString() == "Microsoft.Jet.OLEDB.4.0")
							{
								_oleDbType = MicrosoftOLEDbEngineType.JET;
							}

							// Each row has one SOURCES_NAME column, so the remaining columns are
							// skipped.
							break;
						}
					}
				}
			}
			catch (Exception ex)
			{
				// On a read failure, whatever was found so far stays cached.
				log.Assert("Read through OleDbEnumerator for provider types FAILED: {0}", ex.FlattenMessage());
			}

			return _oleDbType;
		}

		/// <summary>
		/// Determines if the IBM OLE DB Provider is present to work with a DB2 OLE DB source.
		/// </summary>
		/// <returns>bool if the provider is installed, false if its not or an error occurs.</returns>
		public static bool IsIBMOLEDBProviderAvailable()
		{
			OleDbDataReader oleDbDataReader = null;
			Log log = new Log();
			try
			{
				oleDbDataReader = OleDbEnumerator.GetRootEnumerator();
			}
			catch (Exception ex)
			{
				log.Assert("OleDbEnumerator.GetRootEnumerator() FAILED: {0}", ex.FlattenMessage());
				return false;
			}

			try
			{
				while (oleDbDataReader != null && oleDbDataReader.Read())
				{
					for (int i = 0; i < oleDbDataReader.FieldCount; i++)
					{
						if (oleDbDataReader.GetName(i) == "SOURCES_NAME")
						{
							string providerName = oleDbDataReader.GetValue(i).ToString();
							// This is a prefix match, so any provider name starting with IBMDADB2
							// counts. The comparison is case sensitive.
							if (string.Compare(providerName, 0, "IBMDADB2", 0, "IBMDADB2".Length) == 0)
							{
								return true;
							}
							break;
						}
					}
				}
			}
			catch (Exception ex)
			{
				log.Assert("Error examining OLE DB providers: {0}", ex.FlattenMessage());
			}

			return false;
		}

		/// <summary>
		/// Encrypt user supplied credentials.
		/// </summary>
		/// <param name="userName">Any user supplied user name or empty string or null if none.</param>
		/// <param name="password">Any user supplied user password or empty string or null if none.</param>
		/// <returns>
		/// Empty string if both of the inputs were blank.  Otherwise the special encrypted string will
		/// be returned.
		/// </returns>
		public static string EncryptCredentials(string userName, string password)
		{
			// Encryption is skipped only when both parts are empty. Either part alone is still
			// encrypted.
			if (string.IsNullOrEmpty(password) && string.IsNullOrEmpty(userName))
			{
				Log log = new Log();
				log.Assert("Missing or empty username or password.");
				return string.Empty;
			}

			StringBuilder sb = new StringBuilder();
			sb.Append(userName);
			sb.Append('\u0001');
			sb.Append(password);
			string textToEncrypt = sb.ToString();
			return Base64Encryptor.Encrypt(textToEncrypt);
		}

		/// <summary>
		/// Check if a connection string names the Microsoft JET or ACE OLE DB provider.
		/// </summary>
		/// <param name="connectionString">The connection string to check.</param>
		/// <returns>True if the JET or ACE provider is named.  False otherwise.</returns>
		public static bool IsJetOrAceOLEDbEngine(string connectionString)
		{
			if (string.IsNullOrWhiteSpace(connectionString))
			{
				return false;
			}

			// Cover MDB and ACCDB file time with these version's providers.
			if (connectionString.Contains("Microsoft.Jet.OLEDB.4.0", StringComparison.OrdinalIgnoreCase) ||
				connectionString.Contains("Microsoft.ACE.OLEDB.12.0", StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Absolute paths or just the file name should result in the filename as the database name.
		/// Instance names or logical names that don't look like a file path, should be left alone.
		/// </summary>
		/// <param name="nameOrPath"></param>
		/// <returns>string.Empty if a null ref or empty string passed.</returns>
		public static string ExtractDatabaseName(string nameOrPath)
		{
			if (string.IsNullOrWhiteSpace(nameOrPath))
			{
				return string.Empty;
			}

			// An existing file or a value containing a directory separator yields the file name
			// without extension, so C:\data\Stock.mdb gives Stock. A bare Stock.mdb that does not
			// exist in the current directory is returned as given.
			if (File.Exists(nameOrPath) || nameOrPath.Contains("" + Path.DirectorySeparatorChar))
			{
				return Path.GetFileNameWithoutExtension(nameOrPath);
			}

			// Assume what was passed was a logical name or an instance name and leave it alone.
			return nameOrPath;
		}

		/// <summary>
		/// Does a simple mapping of ConnectionType to ConnectionStringBuilder based on what provider
		/// is in the BuilderStringBuilder if one is found.
		/// </summary>
		/// <param name="connectionStringBuilder">
		/// A builder class initialized witha connection string.
		/// </param>
		/// <returns>
		/// ConnectionType.OLEDB if the provider is unknown.  Otherwise a specialized OLE DB ConnectionType.
		/// </returns>
		public static ConnectionType GetConnectionTypeFromProvider(DbConnectionStringBuilder connectionStringBuilder)
		{
			// Provider names are matched by prefix and ignore case. Anything unmatched falls back
			// to OLEDB.
			if (connectionStringBuilder == null || !connectionStringBuilder.ContainsKey("Provider"))
			{
				return ConnectionType.OLEDB;
			}

			string providerName = connectionStringBuilder["Provider"] as string;

			// Check for no name.
			if (string.IsNullOrWhiteSpace(providerName))
			{
				return ConnectionType.OLEDB;
			}

			// Check for SQL Server...
			if (providerName.StartsWith("SQLOLEDB", StringComparison.OrdinalIgnoreCase) ||
				providerName.StartsWith("SQLNCLI", StringComparison.OrdinalIgnoreCase))
			{
				return ConnectionType.SqlServer;
			}

			// Check for Oracle...
			if (providerName.StartsWith("MSDAORA", StringComparison.OrdinalIgnoreCase) ||
				providerName.StartsWith("OraOleDb.Oracle", StringComparison.OrdinalIgnoreCase))
			{
				return ConnectionType.Oracle;
			}

			// Check for Microsoft Access connections...
			if (providerName.StartsWith("Microsoft.Jet.OLEDB.4.0", StringComparison.OrdinalIgnoreCase) ||
				providerName.StartsWith("Microsoft.ACE.OLEDB.12.0", StringComparison.OrdinalIgnoreCase))
			{
				return ConnectionType.Access;
			}

			// Don't worry about IBM DB2 since it shouldn't be configured, i.e. going through the Database Setup Wizard.
			return ConnectionType.OLEDB;
		}

		/// <summary>
		/// Simple heuristic to determine if an OleDB connection is an Excel connection.  ConnectionType
		/// is not useful to make this determination since it is OLEDB.
		/// </summary>
		/// <param name="connection"></param>
		/// <returns>true if it is an Excel connection.  false otherwise, including for a bogus connection.</returns>
		public static bool IsExcelConnection(DbConnection connection)
		{
			if (connection == null || string.IsNullOrWhiteSpace(connection.DataSource))
			{
				return false;
			}

			// A case-insensitive substring match on DataSource.
			return connection.DataSource.Contains("excel", StringComparison.InvariantCultureIgnoreCase);
		}

		/// <summary>
		/// Return any preserved server names found in the registry for any connection type.
		/// </summary>
		/// <param name="connectionType">The database type.</param>
		/// <returns>Null if not found.</returns>
		public static List<string> LoadServerNamesFromRegistry(ConnectionType connectionType)
		{
			// One subkey is kept per connection type, named by the enum member's text. Renaming an
			// enum member leaves its saved servers under the old name.
			string registryKey = DatabaseSetupWizardKey + connectionType.ToString();
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(registryKey))
			{
				if (key == null)
				{
					return null;
				}

				// The value is written as a multi-string by SaveServerNameToRegistry, which this
				// cast relies on.
				string[] servers = (string[])key.GetValue("Server");
				if (servers == null || servers.Length == 0)
				{
					return null;
				}

				return servers.ToList();
			}
		}

		/// <summary>
		/// Ensure a server name get written to the registry for future reuse.
		/// </summary>
		/// <param name="connectionType"></param>
		/// <param name="serverName"></param>
		public static void SaveServerNameToRegistry(ConnectionType connectionType, string serverName)
		{
			if (string.IsNullOrWhiteSpace(serverName))
			{
				_log.Assert("bad incoming parameters");
				return;
			}

			string registryKey = DatabaseSetupWizardKey + connectionType.ToString();
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(registryKey))
			{
				if (key == null)
				{
					_log.Assert("could not create registry key: " + registryKey);
					return;
				}

				// New names are appended at the end, as in [A] plus B giving [A, B]. A name
				// already present, matched case sensitively, causes no write.
				string[] serverNames = (string[])key.GetValue("Server");
				if (serverNames == null)
				{
					serverNames = new string[1];
				}
				else if (!serverNames.Contains(serverName))
				{
					System.Array.Resize(ref serverNames, serverNames.Length + 1);
				}
				else
				{
					return;
				}

				serverNames[serverNames.Length - 1] = serverName;
				key.SetValue("Server", serverNames, RegistryValueKind.MultiString);
			}
		}

		/// <summary>
		/// Check for the word Jet in the connection string's provider and return an updated
		/// provider string to mean to use ACE instead in addition to whatever new format strings
		/// will eventually be needed.
		/// </summary>
		/// <param name="connectionString">
		/// A ref to a connection string.
		/// </param>
		/// <returns>
		/// False if the connection string appears to be friendly for JET already or something else is wrong.
		/// True if the connection string was updated and and its content changed and will now be friendly with ACE.
		/// </returns>
		public static bool ConvertJetToAce(ref string connectionString)
		{
			if (string.IsNullOrWhiteSpace(connectionString))
			{
				return false;
			}

			DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
			builder.ConnectionString = connectionString;

			if (builder.ContainsKey("Provider"))
			{
				string providerName = builder["Provider"] as string;
				if (string.IsNullOrWhiteSpace(providerName))
				{
					return false;
				}

				// Only the Excel 8.0 token inside Extended Properties is rewritten, ignoring case.
				// For example, Excel 8.0;HDR=YES becomes Excel 12.0 Xml;HDR=YES.
				if (providerName.StartsWith("Microsoft.Jet.OLEDB.4.0", StringComparison.OrdinalIgnoreCase))
				{
					// Note that the Provider key is case insensitive so we don't change the case.  
					// Subsequenent key to key access doesn't need to known the key, though.
					builder["Provider"] = "Microsoft.ACE.OLEDB.12.0";

					// If extended properties is here, we need to deal with the parameters as well.  Excel is the
					// biggest issue but this can be used in other cases.
					if (builder.ContainsKey("Extended Properties"))
					{
						string extendedProperties = builder["Extended Properties"] as string ?? string.Empty;
						builder["Extended Properties"] = Regex.Replace(extendedProperties, @"Excel 8\.0", "Excel 12.0 Xml", RegexOptions.IgnoreCase);
					}

					// The string is regenerated by the builder, so its formatting may differ from
					// the input beyond the changed values.
					connectionString = builder.ConnectionString;

					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Checks the ODBC registry heirarchy for the ODBC name, and, if that provides nothing or is not found,
		/// checks the Wow6432node hierarchy.
		/// </summary>
		/// <param name="dataSourceName">The ODBC DSN name to check for.</param>
		/// <returns>Empty string if not found or error, otherwise the data source type string.</returns>
		public static string GetODBCDataSourceTypeFromRegistry(string dataSourceName)
		{
			object dataSourceType = null;
			try
			{
				// The per-user DSN list is checked before the machine-wide list, so a user DSN
				// with the same name takes precedence.
				using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\ODBC\ODBC.INI\ODBC Data Sources"))
				{
					string[] sourceNames = key.GetValueNames();
					if (sourceNames.Contains(dataSourceName, StringComparer.OrdinalIgnoreCase))
					{
						dataSourceType = key.GetValue(dataSourceName);
					}

					if (dataSourceType != null)
					{
						return dataSourceType.ToString();
					}
				}
			}
			catch (Exception)
			{
				// Don't worry, just go check for the same name on the 64 bit version.  This can happen if the key is missing.
			}

			// Try again but use the 64 bit registry heirarchy.
			try
			{
				// On a 64-bit system, the 64-bit view is opened explicitly, so a 32-bit process
				// still reads the native machine hive.
				RegistryView registryView = Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32;
				using (RegistryKey registryKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView))
				using (RegistryKey key = registryKey.OpenSubKey(@"Software\ODBC\ODBC.INI\ODBC Data Sources"))
				{
					string[] sourceNames = key.GetValueNames();
					if (sourceNames.Contains(dataSourceName, StringComparer.OrdinalIgnoreCase))
					{
						dataSourceType = key.GetValue(dataSourceName);
					}

					if (dataSourceType != null)
					{
						return dataSourceType.ToString();
					}
				}
			}
			catch (Exception)
			{
				// Fine, all we were trying do to was fall back to whether or not this DSN was the Excel type.
			}

			return string.Empty;
		}

		/// <summary>
		/// Given an ODBC Connection string, will find the DSN value in 
		/// the connection string and return it.
		/// </summary>
		/// <param name="connectionString"></param>
		/// <returns>DSN value or Empty String if not found.</returns>
		public static string GetODBCDataSourceNameFromConnectionString(string connectionString)
		{
			try
			{
				if (string.IsNullOrWhiteSpace(connectionString))
				{
					return string.Empty;
				}

				// Any part whose key text contains dsn, ignoring case, is taken. A value that
				// itself contains = is skipped, and the value is returned without trimming. For
				// example, DSN=Sales;UID=x gives Sales.
				string[] keysAndValues = connectionString.Split(';');
				foreach (string keyAndValue in keysAndValues)
				{
					if (keyAndValue.Contains("dsn", StringComparison.OrdinalIgnoreCase))
					{
						string[] keyAndValueArray = keyAndValue.Split('=');
						if (keyAndValueArray.Length == 2)
						{
							return keyAndValueArray[1];
						}
					}
				}
			}
			catch (Exception ex)
			{
				_log.Assert("Exception while parsing connection string - {0}", ex.Message);
			}

			return string.Empty;
		}
		#endregion Public Methods...

		#region Private Methods...

		/// <summary>
		/// Private internal version for easier implementation...
		/// </summary>
		/// <param name="connectionType"></param>
		/// <param name="connectionString"></param>
		/// <param name="credentials"></param>
		/// <param name="userIDKey"></param>
		/// <param name="passwordKey"></param>
		/// <param name="quotePassword">True to add quotes around the password.</param>
		/// <returns>Concatinated user supplied connection string with decrypted credentials.</returns>
		private static string GetConnectionStringWithUsernameAndPasswordInternal(ConnectionType connectionType, string connectionString, string credentials, string userIDKey, string passwordKey, bool quotePassword = false)
		{
			// Without stored credentials, the caller's connection string is returned as the same
			// instance.
			if (string.IsNullOrEmpty(credentials))
			{
				return connectionString;
			}

			StringBuilder sb = new StringBuilder(connectionString);

			string decrypted = Base64Encryptor.Decrypt(credentials);
			string[] split = decrypted.Split(new char[] { '\u0001' });
			// A user name made only of spaces is dropped, but a password made only of spaces is
			// kept. For ODBC with sa and pw, this appends ;UID=sa;PWD=pw, and a quoted password
			// appends ;Password="pw".
			bool hasUserName = !string.IsNullOrWhiteSpace(split[0]);
			bool hasPassword = !string.IsNullOrEmpty(split[1]);

			if (hasUserName)
			{
				sb.Append(";");
				sb.Append(userIDKey);
				sb.Append("=");
				sb.Append(split[0]);
			}

			if (hasPassword)
			{
				sb.Append(";");
				sb.Append(passwordKey);
				sb.Append("=");
				if (quotePassword)
				{
					sb.Append("\"");
				}

				sb.Append(split[1]);
				if (quotePassword)
				{
					sb.Append("\"");
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// Private internal version, which discovers the existence of any userId or password keys
		/// in the connecton string using the OLE DB builder class and, if found, removes them and
		/// returns the results.
		/// </summary>
		/// <param name="connectionType"></param>
		/// <param name="connectionString"></param>
		/// <param name="userIDKey"></param>
		/// <param name="passwordKey"></param>
		/// <returns>The connection string with any security credentials removed.THis  svalue can be null.</returns>
		private static string GetConnectionStringWithoutCredentialsInternal(ConnectionType connectionType, string connectionString, string userIDKey, string passwordKey)
		{
			// Null or blank input is returned unchanged, so null stays null.
			if (string.IsNullOrWhiteSpace(connectionString))
			{
				return connectionString;
			}

			// ODBC strings are parsed with ODBC rules, so braced values such as {a;b} stay whole.
			// Builder keys match without regard to case, so pwd finds PWD.
			DbConnectionStringBuilder builder = connectionType == ConnectionType.ODBC ? new DbConnectionStringBuilder(true) : new DbConnectionStringBuilder();
			builder.ConnectionString = connectionString;

			bool hasUserID = builder.ContainsKey(userIDKey);
			bool hasPassword = builder.ContainsKey(passwordKey);
			// When neither key is present, the original string is returned as is, so callers
			// comparing against the input see no change.
			if (!hasUserID && !hasPassword)
			{
				return connectionString;
			}

			if (hasUserID)
			{
				builder.Remove(userIDKey);
			}

			if (hasPassword)
			{
				builder.Remove(passwordKey);
			}

			return builder.ConnectionString;
		}

		/// <summary>
		/// Final utility to produce the pieces we need to persist.
		/// </summary>
		/// <param name="connectionType"></param>
		/// <param name="connectionString"></param>
		/// <param name="credentials"></param>
		/// <param name="userIDKey"></param>
		/// <param name="passwordKey"></param>
		/// <returns>True if a connection string was formed and it had credentials in it and they were now encrypted.  False otherwise.</returns>
		private static bool GetConnectionStringWithEncryptedCredentialsInternal(ConnectionType connectionType, ref string connectionString, ref string credentials, string userIDKey, string passwordKey)
		{
			if (string.IsNullOrEmpty(connectionString))
			{
				return false;
			}

			DbConnectionStringBuilder builder = connectionType == ConnectionType.ODBC ? new DbConnectionStringBuilder(true) : new DbConnectionStringBuilder();
			builder.ConnectionString = connectionString;

			bool hasUserID = builder.ContainsKey(userIDKey);
			bool hasPassword = builder.ContainsKey(passwordKey);
			// With no credential keys present, both ref parameters are left untouched and false is
			// returned.
			if (!hasUserID && !hasPassword)
			{
				return false;
			}

			string userIDValue = null;
			if (hasUserID)
			{
				// A non-string value reads as null, and EncryptCredentials accepts null for either
				// part.
				userIDValue = builder[userIDKey] as string;
				builder.Remove(userIDKey);
			}

			string passwordValue = null;
			if (hasPassword)
			{
				passwordValue = builder[passwordKey] as string;
				builder.Remove(passwordKey);
			}

			// Credentials are replaced only after at least one key was found. The connection
			// string is then rewritten from the builder without those keys.
			credentials = EncryptCredentials(userIDValue, passwordValue);
			connectionString = builder.ConnectionString;
			return true;
		}

		/// <summary>
		/// Parse a string to fix any quoting issues.
		/// </summary>
		/// <param name="expression"></param>
		/// <returns></returns>
		private static string GetQuoteEscapedExpression(string expression)
		{
			StringBuilder escapedCriteriaToReturn = new StringBuilder(200);

			char quoteToEscape = '\'';

			int len = expression.Length;
			int quoteCount = 0;
			for (int i = 0; i < len; i++)
			{
				quoteCount = expression[i] == quoteToEscape ? (quoteCount + 1) : 0;

				escapedCriteriaToReturn.Append(expression[i]);

				// If we at a location to move the quote, do so.  Also, we
				// need to look ahead to make sure there is no other quote
				// following the current location.
				if (quoteCount % 2 != 0)
				{
					// Are we on the last? Then add the extra quote.
					if (i + 1 == len)
					{
						escapedCriteriaToReturn.Append(quoteToEscape);
					}
					// Else make sure the next characte is not a quote
					// We also have to make sure we are not going outside the length.
					else if (i + 1 < len && expression[i + 1] != quoteToEscape)
					{
						// Two adjacent quotes not allowed, add an extra one.
						escapedCriteriaToReturn.Append(quoteToEscape);
					}
				}
			}

			return escapedCriteriaToReturn.ToString();
		}

		/// <summary>
		/// Tells if an operator is begin or end or contains.
		/// </summary>
		/// <param name="op"></param>
		/// <returns></returns>
		private static bool IsLikeOperation(DbOperator op)
		{
			return (op >= DbOperator.BeginsWith && op <= DbOperator.NotLike);
		}

		/// <summary>
		/// Because we may have gotten a QueryData object that was the result of a query
		/// prompt, we may need to convert the criteria, a symbol, into ced by covnerting
		/// it into the actual data that the user entered on the Supply Values form.
		/// </summary>
		/// <param name="sqlComponents"></param>
		/// <param name="potentialQueryPromptName"></param>
		/// <returns>The actual data entered on the Supply Values form in replacement of a symbol name.</returns>
		private static string GetCriteriaFromQueryPrompt(SqlComponents sqlComponents, string potentialQueryPromptName)
		{
			if (sqlComponents != null && sqlComponents.FilterVariables != null && sqlComponents.FilterVariables.ContainsKey(potentialQueryPromptName))
			{
				return sqlComponents.FilterVariables[potentialQueryPromptName];
			}

			return potentialQueryPromptName;
		}

		/// <summary>
		/// Convert simple criteria by quote escaping even after concatination of wildcard operators.
		/// </summary>
		/// <param name="sqlComponents"></param>
		/// <param name="criteria"></param>
		/// <param name="queryData">QueryData for the Criteria. ColumnInfo and LiteralPrefix/Suffix are the only class members used.</param>
		/// <param name="connectionType">The database type.</param>
		/// <param name="prePercent">Percentage sign for like queries.</param>
		/// <param name="postPercent">Percentage sign for like queries.</param>
		/// <returns>A fully escaped string that is also properly quoted.</returns>
		private static string GetEscapedAndQuotedCriteria(SqlComponents sqlComponents, string criteria, QueryData queryData, ConnectionType connectionType, string prePercent = "", string postPercent = "")
		{
			_log.Assert(queryData != null, "null QueryData");
			if (queryData == null || queryData.ColumnInfo == null)
			{
				return prePercent + criteria + postPercent;
			}

			// Check for DateTime and Timespan fields and properly format the data.

			if (queryData.ColumnInfo != null)
			{
				object dataType = queryData.ColumnInfo.GetColumnValue("DataType");
				if (dataType != null && dataType != DBNull.Value)
				{
					if (string.Compare(dataType.ToString(), typeof(TimeSpan).FullName, true) == 0)
					{
						Database database = DatabaseFactory.CreateDatabase(connectionType);
						// Prompt names are replaced by the entered value before conversion, so the
						// time or date formatting sees real data rather than the symbol name.
						if (sqlComponents.ReplaceFilterVariables)
						{
							criteria = GetCriteriaFromQueryPrompt(sqlComponents, criteria);
						}

						criteria = database.ConvertTimeSpanDataToTimeFormatIfNeeded(criteria);
					}
					else if (string.Compare(dataType.ToString(), typeof(DateTime).FullName, true) == 0)
					{
						if (sqlComponents.ReplaceFilterVariables)
						{
							criteria = GetCriteriaFromQueryPrompt(sqlComponents, criteria);
						}
						
						// DateTime values are reformatted before quoting, so the prefix and suffix
						// wrap the converted text rather than the user's original text.
						criteria = criteria.TryToSortableDatabaseDateTime();
					}
				}
			}

			if (string.IsNullOrWhiteSpace(queryData.LiteralSuffix))
			{
				return queryData.LiteralPrefix + prePercent + criteria + postPercent;
			}
			else
			{
				MultiStringReplacer replacer = new MultiStringReplacer();
				// Only the first character of the suffix is doubled inside the criteria, and the
				// wildcards are added afterwards. With prefix and suffix ' and criteria O'Neil
				// under BeginsWith, the result is 'O''Neil%'.
				char[] cArray = { queryData.LiteralSuffix[0], queryData.LiteralSuffix[0] };
				string escapedString = new string(cArray);
				replacer.Add(queryData.LiteralSuffix[0].ToString(), escapedString);
				replacer.DoReplacementsOriginalTextOnly(ref criteria);
				return queryData.LiteralPrefix + prePercent + criteria + postPercent + queryData.LiteralSuffix;
			}
		}

		/// <summary>
		/// Last resort pais to determine if the OLE DB driver is installed.
		/// </summary>
		/// <returns>The first Jet or ACE engine found or Unknown for neither.</returns>
		private static MicrosoftOLEDbEngineType GetOLEDBTypeFromRegistry()
		{
			Log log = new Log();
			try
			{
				// ACE is checked before JET. If neither key exists, Unknown is returned and
				// nothing is cached, so the next call starts over.
				using (RegistryKey registryKey = Registry.ClassesRoot.OpenSubKey("Microsoft.ACE.OLEDB.12.0"))
				{
					if (registryKey != null)
					{
						_oleDbType = MicrosoftOLEDbEngineType.ACE;
						return _oleDbType;
					}

					try
					{
						using (RegistryKey jetKey = Registry.ClassesRoot.OpenSubKey("Microsoft.Jet.OLEDB.4.0"))
						{
							if (jetKey != null)
							{
								_oleDbType = MicrosoftOLEDbEngineType.JET;
							}
						}
					}
					catch (Exception ex)
					{
						log.Assert("Open Registry Key: {0} FAILED, Error: {1}", "Microsoft.Jet.OLEDB.4.0", ex.FlattenMessage());
					}
				}
			}
			catch (Exception ex)
			{
				log.Assert("Open Registry Key: {0} FAILED, Error: {1}", "Microsoft.ACE.OLEDB.12.0", ex.FlattenMessage());
			}

			return _oleDbType;
		}
		#endregion Private Methods...

		#region Public Nested Types...

		/// <summary>
		/// Exists to remove dependency on commercial component under certain circumstances.  Mostly
		/// used to reflect what is installed locally for convenience.
		/// </summary>
		public enum MicrosoftOLEDbEngineType
		{
			/// <summary>
			/// Unknown must stay zero because it is the cache's not-yet-checked marker. None means
			/// the lookup ran and found neither engine.
			/// </summary>
			Unknown = 0x00,
			ACE = 0x01,
			JET = 0x02,
			None = 0x03,
		}
		#endregion Public Nested Types...
	}
}
