// Stand-in for System.Data.CData.MySQL.MySQLDataAdapter (CData ADO.NET provider for MySQL, not served):
// fills through a MySqlConnector command on its own connection.
using System.Data.Common;
using MySqlConnector;

namespace System.Data.CData.MySQL
{
    public class MySQLDataAdapter : DbDataAdapter
    {
        public MySQLDataAdapter(string selectCommandText, string connectionString)
        {
            SelectCommand = new MySqlCommand(selectCommandText, new MySqlConnection(MySQLConnectionStringBuilder.Driver(connectionString)));
        }

        protected override int Fill(DataTable[] dataTables, int startRecord, int maxRecords, IDbCommand command, CommandBehavior behavior)
        {
            try { return base.Fill(dataTables, startRecord, maxRecords, command, behavior); }
            catch (Exception ex) { throw MySQLException.From(ex); }
        }

        protected override int Fill(DataSet dataSet, int startRecord, int maxRecords, string srcTable, IDbCommand command, CommandBehavior behavior)
        {
            try { return base.Fill(dataSet, startRecord, maxRecords, srcTable, command, behavior); }
            catch (Exception ex) { throw MySQLException.From(ex); }
        }
    }

    /// <summary>Stand-in for CData's MySQLCommandBuilder: back-tick quoted names, '@' parameters.</summary>
    public class MySQLCommandBuilder : DbCommandBuilder
    {
        public MySQLCommandBuilder(MySQLDataAdapter adapter)
        {
            QuotePrefix = "`";
            QuoteSuffix = "`";
            DataAdapter = adapter;
        }

        protected override void ApplyParameterInfo(DbParameter parameter, DataRow row, StatementType statementType, bool whereClause) { }
        protected override string GetParameterName(int parameterOrdinal) => "@p" + parameterOrdinal;
        protected override string GetParameterName(string parameterName) => "@" + parameterName;
        protected override string GetParameterPlaceholder(int parameterOrdinal) => "@p" + parameterOrdinal;
        /// <summary>
        /// This is empty in this stub, so the builder never hooks the adapter's RowUpdating event
        /// and supplies no commands during Update, unlike the standard provider command builders,
        /// which do.
        /// </summary>
        protected override void SetRowUpdatingHandler(DbDataAdapter adapter) { }
    }
}
