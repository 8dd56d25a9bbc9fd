using Seagull.Data.ClientBase;

namespace Seagull.Data.SAPIDocFileClient
{
	/// <summary>
	/// Runs a SELECT statement on the table of an SAP IDoc flat file that its FROM clause names.
	/// </summary>
	public class SAPIDocFileDbDataAdapter : FileDbDataAdapter
	{
		public SAPIDocFileDbDataAdapter(string connectionString, string command, string providerParams, bool getSchemaOnly)
			: base(command, getSchemaOnly, tableName => IDocFileReader.Read(connectionString, providerParams, tableName))
		{
		}
	}
}
