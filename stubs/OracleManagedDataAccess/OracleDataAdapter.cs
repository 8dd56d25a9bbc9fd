// Stand-in for Oracle.ManagedDataAccess.Client.OracleDataAdapter and OracleCommandBuilder (ODP.NET, not served):
// fill through an Npgsql command against PostgreSQL.
using System;
using System.Data;
using System.Data.Common;
using Npgsql;

namespace Oracle.ManagedDataAccess.Client
{
    public class OracleDataAdapter : DbDataAdapter
    {
        public OracleDataAdapter(string selectCommandText, string connectionString)
        {
            // SelectCommand is an NpgsqlCommand on its own new connection, not an OracleCommand as
            // with ODP.NET's adapter.
            SelectCommand = new NpgsqlCommand(selectCommandText, new NpgsqlConnection(OracleConnection.Driver(connectionString)));
        }

        protected override int Fill(DataTable[] dataTables, int startRecord, int maxRecords, IDbCommand command, CommandBehavior behavior)
        {
            try { return base.Fill(dataTables, startRecord, maxRecords, command, behavior); }
            catch (Exception ex) { throw OracleException.From(ex); }
        }

        protected override int Fill(DataSet dataSet, int startRecord, int maxRecords, string srcTable, IDbCommand command, CommandBehavior behavior)
        {
            try { return base.Fill(dataSet, startRecord, maxRecords, srcTable, command, behavior); }
            catch (Exception ex) { throw OracleException.From(ex); }
        }
    }

    public class OracleCommandBuilder : DbCommandBuilder
    {
        public OracleCommandBuilder(OracleDataAdapter adapter)
        {
            QuotePrefix = "\"";
            QuoteSuffix = "\"";
            DataAdapter = adapter;
        }

        protected override void ApplyParameterInfo(DbParameter parameter, DataRow row, System.Data.StatementType statementType, bool whereClause) { }
        protected override string GetParameterName(int parameterOrdinal) => ":p" + parameterOrdinal;
        protected override string GetParameterName(string parameterName) => ":" + parameterName;
        protected override string GetParameterPlaceholder(int parameterOrdinal) => ":p" + parameterOrdinal;
        /// <summary>
        /// This is empty, so unlike ODP.NET's builder it does not hook the adapter's RowUpdating to
        /// supply generated commands during Update.
        /// </summary>
        protected override void SetRowUpdatingHandler(DbDataAdapter adapter) { }
    }
}
