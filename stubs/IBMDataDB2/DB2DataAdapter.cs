// Stand-in for IBM.Data.DB2.DB2DataAdapter and DB2CommandBuilder (IBM Data Server provider, not served): fill
// through an Npgsql command against PostgreSQL.
using System;
using System.Data;
using System.Data.Common;
using Npgsql;

namespace IBM.Data.DB2
{
    public class DB2DataAdapter : DbDataAdapter
    {
        public DB2DataAdapter(string selectCommandText, string connectionString)
        {
            // SelectCommand is an NpgsqlCommand on its own new connection, not a DB2Command as
            // with IBM's adapter.
            SelectCommand = new NpgsqlCommand(selectCommandText, new NpgsqlConnection(DB2Connection.Driver(connectionString)));
        }

        protected override int Fill(DataTable[] dataTables, int startRecord, int maxRecords, IDbCommand command, CommandBehavior behavior)
        {
            try { return base.Fill(dataTables, startRecord, maxRecords, command, behavior); }
            catch (Exception ex) { throw DB2Exception.From(ex); }
        }

        protected override int Fill(DataSet dataSet, int startRecord, int maxRecords, string srcTable, IDbCommand command, CommandBehavior behavior)
        {
            try { return base.Fill(dataSet, startRecord, maxRecords, srcTable, command, behavior); }
            catch (Exception ex) { throw DB2Exception.From(ex); }
        }
    }

    public class DB2CommandBuilder : DbCommandBuilder
    {
        public DB2CommandBuilder(DB2DataAdapter adapter)
        {
            QuotePrefix = "\"";
            QuoteSuffix = "\"";
            DataAdapter = adapter;
        }

        protected override void ApplyParameterInfo(DbParameter parameter, DataRow row, System.Data.StatementType statementType, bool whereClause) { }
        protected override string GetParameterName(int parameterOrdinal) => "@p" + parameterOrdinal;
        protected override string GetParameterName(string parameterName) => "@" + parameterName;
        protected override string GetParameterPlaceholder(int parameterOrdinal) => "?";
        /// <summary>
        /// This is empty, so unlike IBM's builder it does not hook the adapter's RowUpdating to
        /// supply generated commands during Update.
        /// </summary>
        protected override void SetRowUpdatingHandler(DbDataAdapter adapter) { }
    }
}
