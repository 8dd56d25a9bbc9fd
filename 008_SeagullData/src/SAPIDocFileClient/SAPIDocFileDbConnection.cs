using Seagull.Data.ClientBase;

namespace Seagull.Data.SAPIDocFileClient
{
	/// <summary>
	/// Connection to an SAP IDoc flat file, as the table that the provider parameters name (see IDocFileReader).
	/// </summary>
	public class SAPIDocFileDbConnection : FileDbConnection
	{
		private readonly string _providerParams;

		public SAPIDocFileDbConnection(string connectionString, string providerParams) : base(connectionString)
		{
			_providerParams = providerParams;
		}

		internal override FileTable ReadTable()
		{
			return IDocFileReader.Read(ConnectionString, _providerParams, null);
		}
	}
}
