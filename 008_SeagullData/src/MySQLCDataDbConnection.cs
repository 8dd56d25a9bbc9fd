/*
 * Wraps a CData MySQLConnection in the ADO.NET DbConnection base type so it can be used wherever
 * the rest of the code expects a DbConnection. Each property and method forwards to the wrapped
 * connection, which is built from the connection string in the constructor and also exposed
 * through Connection.
 */
using System;
using System.Data;
using System.Data.CData.MySQL;
using System.Data.Common;

namespace Seagull.Data
{
	public class MySQLCDataDbConnection : DbConnection
	{
		MySQLConnection _connection;
		private bool _disposed;

		public MySQLConnection Connection
		{
			get { return _connection; }
		}

		public MySQLCDataDbConnection(string connectionString)
		{
			_connection = new MySQLConnection(connectionString);

			_connection.RuntimeLicense = "YOUR_CDATA_RUNTIME_LICENSE";
		}

		public override String ConnectionString
		{
			get { return _connection.ConnectionString; }
			set { _connection.ConnectionString = value; }
		}

		public override String ServerVersion
		{
			get { return _connection.ServerVersion; }
		}

		public override ConnectionState State
		{
			get { return _connection.State; }
		}

		public override String DataSource
		{
			get { return _connection.DataSource; }
		}

		public override String Database
		{
			get { return _connection.Database; }
		}

		protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
		{
			return _connection.BeginTransaction(isolationLevel);
		}

		public override void ChangeDatabase(String databaseName)
		{
			_connection.ChangeDatabase(databaseName);
		}

		public override void Close()
		{
			_connection.Close();
		}

		/// <summary>
		/// Commands are created by the wrapped connection, so they run against it.
		/// </summary>
		protected override DbCommand CreateDbCommand()
		{
			return _connection.CreateCommand();
		}

		public override DataTable GetSchema()
		{
			return _connection.GetSchema();
		}

		/// <summary>
		/// The flag lets Close run at most once. The finally block still marks the object disposed
		/// and calls the base Dispose even if Close throws or the object was already disposed.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			try
			{
				if (_disposed)
				{
					return;
				}
				Close();
			}
			finally
			{
				_disposed = true;
				base.Dispose(disposing);
			}
		}

		~MySQLCDataDbConnection()
		{
			Dispose(false);
		}

		public override DataTable GetSchema(String collectionName)
		{
			return _connection.GetSchema(collectionName);
		}

		public override DataTable GetSchema(String collectionName, String[] restrictions)
		{
			return _connection.GetSchema(collectionName, restrictions);
		}

		public override void Open()
		{
			_connection.Open();
		}
	}
}
