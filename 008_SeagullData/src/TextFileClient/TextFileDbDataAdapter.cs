using System.Collections.Generic;
using Seagull.Data.ClientBase;

namespace Seagull.Data.TextFileClient
{
	/// <summary>
	/// Runs a SELECT statement on a delimited text file.
	/// </summary>
	public class TextFileDbDataAdapter : FileDbDataAdapter
	{
		public TextFileDbDataAdapter(string connectionString, string command, string providerParams, List<FieldData> columns, bool getSchemaOnly)
			: base(command, getSchemaOnly, tableName => TextFileReader.Read(connectionString, providerParams, columns))
		{
		}
	}
}
