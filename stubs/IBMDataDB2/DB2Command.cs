// Stand-in for IBM.Data.DB2.DB2Command (IBM Data Server provider, not served): runs its text through an Npgsql
// command on the DB2Connection's PostgreSQL connection.
using System;
using System.Data;
using System.Data.Common;
using Npgsql;

namespace IBM.Data.DB2
{
    public class DB2Command : DbCommand
    {
        private readonly NpgsqlCommand _command;
        private DB2Connection _connection;

        internal DB2Command(NpgsqlCommand command) { _command = command; }

        public override string CommandText { get => _command.CommandText; set => _command.CommandText = value; }
        public override int CommandTimeout { get => _command.CommandTimeout; set => _command.CommandTimeout = value; }
        public override CommandType CommandType { get => _command.CommandType; set => _command.CommandType = value; }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get => _command.UpdatedRowSource; set => _command.UpdatedRowSource = value; }
        protected override DbConnection DbConnection
        {
            get => (DbConnection)_connection ?? _command.Connection;
            set { _connection = value as DB2Connection; _command.Connection = _connection?.Inner ?? (NpgsqlConnection)value; }
        }
        /// <summary>
        /// Parameters is Npgsql's collection and CreateParameter gives an NpgsqlParameter, where
        /// IBM's provider gives DB2Parameter objects, so a cast to DB2Parameter fails here.
        /// </summary>
        protected override DbParameterCollection DbParameterCollection => _command.Parameters;
        protected override DbTransaction DbTransaction { get => _command.Transaction; set => _command.Transaction = (NpgsqlTransaction)value; }

        public override void Cancel() => _command.Cancel();
        public override int ExecuteNonQuery() => Run(() => _command.ExecuteNonQuery());
        public override object ExecuteScalar() => Run(() => _command.ExecuteScalar());
        public override void Prepare() => _command.Prepare();
        protected override DbParameter CreateDbParameter() => _command.CreateParameter();
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => Run(() => _command.ExecuteReader(behavior));

        private static T Run<T>(Func<T> action)
        {
            try { return action(); }
            catch (Exception ex) { throw DB2Exception.From(ex); }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) _command.Dispose();
            base.Dispose(disposing);
        }
    }
}
