using System;
using System.Data;
using System.Data.Common;
using Seagull.Data.Core;

namespace Seagull.Data.ClientBase
{
	/// <summary>
	/// Connection to a file read as one table: opening reads the file; GetSchema gives its columns (ColumnName,
	/// DataType) in a table named after it. Files take no commands or transactions; their adapters read them.
	/// </summary>
	public abstract class FileDbConnection : DbConnection, IFieldTypeProvider
	{
		private ConnectionState _state = ConnectionState.Closed;
		private FileTable _table;

		internal FileDbConnection(string connectionString)
		{
			ConnectionString = connectionString;
		}

		public override string ConnectionString { get; set; }

		public override string Database
		{
			get { return string.Empty; }
		}

		public override string DataSource
		{
			get { return Table.PathName; }
		}

		public override string ServerVersion
		{
			get { return string.Empty; }
		}

		public override ConnectionState State
		{
			get { return _state; }
		}

		private FileTable Table
		{
			get { return _table ?? (_table = ReadTable()); }
		}

		internal abstract FileTable ReadTable();

		public override void Open()
		{
			_table = ReadTable();
			_state = ConnectionState.Open;
		}

		public override void Close()
		{
			_state = ConnectionState.Closed;
		}

		public override void ChangeDatabase(string databaseName)
		{
			throw new NotSupportedException();
		}

		protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
		{
			throw new NotSupportedException();
		}

		protected override DbCommand CreateDbCommand()
		{
			throw new NotSupportedException();
		}

		public override DataTable GetSchema()
		{
			return Table.GetSchema();
		}

		/// <summary>
		/// Any name but MetaDataCollections (of which a file has none) gives the columns.
		/// </summary>
		public override DataTable GetSchema(string collectionName)
		{
			if (collectionName == DbMetaDataCollectionNames.MetaDataCollections)
			{
				DataTable collections = new DataTable(collectionName);
				collections.Columns.Add("CollectionName", typeof(string));
				return collections;
			}

			return Table.GetSchema();
		}

		public Type GetFieldType(string fieldName)
		{
			int index = Table.IndexOf(DatabaseParser.ParseBracketedFieldName(fieldName ?? string.Empty)?.ColumnName);
			return (index < 0) ? null : Table.ColumnTypes[index];
		}

		public bool IsStringField(string fieldName)
		{
			return (GetFieldType(fieldName) ?? typeof(string)) == typeof(string);
		}
	}
}
