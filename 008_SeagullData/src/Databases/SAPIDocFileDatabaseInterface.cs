/*
 * Presents an SAP IDoc file as a one-table, read-only data source built on the text-based database
 * interface. The file path is stored under the IDocFilePathName key of the connection string
 * without credentials. A separate provider parameter string is passed to every connection and data
 * adapter this class creates. Server, database and password do not apply and report empty or
 * false, joins and command builders are not offered, and ReadTableNames opens a connection and
 * reports the schema's table name as the only table.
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
	public class SAPIDocFileDatabaseInterface : TextBaseDatabaseInterface
	{
		public SAPIDocFileDatabaseInterface(string connectionString, string credentials, string providerParametersString) : base(connectionString, credentials)
		{
			DatabaseType                 = Seagull.Data.Core.ConnectionType.SAPIDocFile;

			// Square brackets quote field names in generated SQL.
			_fieldStartQuote = "[";
			_fieldEndQuote   = "]";

			// Kept so that CreateDbConnection and CreateDbDataAdapter can both pass it to the
			// client classes.
			ProviderParametersString       = providerParametersString;
		}

		public string ProviderParametersString { get; set; }

		public override bool IsLoginFailure(Exception ex)
		{
			// Not applicable
			return false;
		}

		public override bool SupportsForwardReadOnlyRecordSet
		{
			get
			{
				return false;
			}
		}

		public override bool IsPasswordSupported
		{
			get
			{
				return false;
			}
		}

		public override string DatabaseName
		{
			get
			{
				return "";
			}
		}

		public override string ServerName
		{
			get
			{
				return "";
			}

			// The setter is empty, so assigning a server name has no effect.
			set
			{
			}
		}

		public override string FileName
		{
			get
			{
				DbConnectionStringBuilder providerParameters = new DbConnectionStringBuilder();
				// The string is parsed as generic key=value pairs, so the path is read without a
				// provider-specific builder.
				providerParameters.ConnectionString = ConnectionStringWithoutCredentials;

				object providerParameterValue;
				// A missing key yields "" rather than null.
				if (!providerParameters.TryGetValue("IDocFilePathName", out providerParameterValue)) return ""; // providerParameters has no Input file

				return (string)providerParameterValue;
			}

			set
			{
				DbConnectionStringBuilder providerParameters = new DbConnectionStringBuilder();
				providerParameters.ConnectionString = ConnectionStringWithoutCredentials;
				providerParameters["IDocFilePathName"] = value;
				// Only IDocFilePathName is added or replaced; every other key is kept.
				ConnectionStringWithoutCredentials = providerParameters.ToString();
			}
		}

		public override DbCommandBuilder CreateDbCommandBuilder(DbDataAdapter dbDataAdapter)
		{
			_log.Assert("SAP IDoc provider does not support CommandBuilder."); return null;
		}

		public override DbDataAdapter CreateDbDataAdapter(string command, bool getSchemaOnly = false)
		{
			Seagull.Data.SAPIDocFileClient.SAPIDocFileDbDataAdapter dbDataAdapter = new Seagull.Data.SAPIDocFileClient.SAPIDocFileDbDataAdapter(ConnectionString, command, ProviderParametersString, getSchemaOnly);
			// An error raised while building the adapter is copied to ErrorMessage, and the caller
			// gets null.
			if (!String.IsNullOrEmpty(dbDataAdapter.ErrorMessage))
			{
				ErrorMessage = dbDataAdapter.ErrorMessage;
				return null;
			}

			return dbDataAdapter;
		}

		public override DbConnection CreateDbConnection()
		{
			// The assert only logs, and the connection is still created when the parameters are
			// null.
			_log.Assert(ProviderParametersString != null, "ProviderParametersString is null");

			return new Seagull.Data.SAPIDocFileClient.SAPIDocFileDbConnection(ConnectionString, ProviderParametersString);
		}

		public override void GetColumnNames(DbConnection dbConnection, string tableName, out List<String> columns, out List<String> dataTypes, out String adoDotNetErrorMessage)
		{
			columns = new List<String>();
			dataTypes = new List<String>();
			adoDotNetErrorMessage = string.Empty;

			// Each schema row describes one column with ColumnName and DataType fields, so the two
			// lists stay aligned by index.
			DataTable schema = dbConnection.GetSchema();
			foreach (DataRow row in schema.Rows)
			{
				columns.Add(row["ColumnName"].ToString());
				dataTypes.Add(row["DataType"].ToString());
			}
		}

		public override Seagull.Data.Core.JoinMethod GetJoinSupport(out Exception exception)
		{
			exception = null;

			// Zero means that no JoinMethod flag is set.
			return 0;
		}

		public override string CreateWhereClause(Seagull.Data.Core.SqlComponents sqlComponents, out Exception exception)
		{
			exception = null;
			Seagull.Data.Core.SqlParserComponents sqlParserComponents = sqlComponents as Seagull.Data.Core.SqlParserComponents;
			// Column info must be set from the parsed components before the base class builds the
			// clause; if that fails, null is returned along with the exception.
			if (!SetQueryDataColumnInfo(sqlParserComponents, out exception)) return null;

			return base.CreateWhereClause(sqlComponents, out exception);
		}

		public override List<TableInfo> ReadTableNames(out String errorMessage)
		{
			List<TableInfo> tableInfoList = new List<TableInfo>();
			errorMessage = string.Empty;

			try
			{
				using (DbConnection dbConnection = CreateDbConnection())
				{
					dbConnection.Open();
					// The schema's TableName names the only table, and a null schema or a blank
					// name is reported as an error.
					DataTable schema = dbConnection.GetSchema(string.Empty);
					if (schema == null || string.IsNullOrWhiteSpace(schema.TableName))
					{
						errorMessage = "Schema is null.";
						return null;
					}

					// The list therefore has at most one entry, and that entry is typed as a
					// table.
					tableInfoList.Add(new TableInfo(schema.TableName, TableTypeToTypeName(Seagull.Data.Core.TableTypes.Table), string.Empty));
				}
			}
			catch (Exception exception)
			{
				// An exception from opening the connection or reading the schema becomes
				// errorMessage and a null result, the same as a missing schema.
				errorMessage = exception.Message;
				return null;
			}

			return tableInfoList;
		}

		private static Log _log = new Log();
	}
}
