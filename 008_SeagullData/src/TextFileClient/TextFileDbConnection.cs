using System.Collections.Generic;
using Seagull.Data.ClientBase;

namespace Seagull.Data.TextFileClient
{
	/// <summary>
	/// Connection to a delimited text file (see TextFileReader for the connection string and provider parameters).
	/// </summary>
	public class TextFileDbConnection : FileDbConnection
	{
		private readonly string _providerParams;
		private readonly List<FieldData> _columns;

		public TextFileDbConnection(string connectionString, string providerParams, List<FieldData> columns) : base(connectionString)
		{
			_providerParams = providerParams;
			_columns = columns;
		}

		internal override FileTable ReadTable()
		{
			return TextFileReader.Read(ConnectionString, _providerParams, _columns);
		}
	}
}
