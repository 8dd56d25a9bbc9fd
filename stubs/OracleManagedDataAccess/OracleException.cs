// Stand-in for Oracle.ManagedDataAccess.Client.OracleException and OracleError (ODP.NET, not served): made from the
// PostgreSQL error; a failed login (SQL state 28P01/28000) is ORA-01017.
using System;
using System.Collections.Generic;
using System.Data.Common;
using Npgsql;

namespace Oracle.ManagedDataAccess.Client
{
    public class OracleError
    {
        public int Number { get; internal set; }
        public string Message { get; internal set; }
    }

    public class OracleException : DbException
    {
        private OracleException(string message, Exception inner, int number) : base(message, inner)
        {
            Number = number;
            Errors = new List<OracleError> { new OracleError { Number = number, Message = message } };
        }

        public int Number { get; }
        public List<OracleError> Errors { get; }

        internal static Exception From(Exception ex)
        {
            var postgresException = ex as PostgresException;
            if (postgresException == null) return ex;
            // Any other server error becomes 20000 and Errors holds one entry, where ODP.NET
            // carries the server's ORA numbers.
            int number = postgresException.SqlState.StartsWith("28") ? 1017 : 20000;
            return new OracleException(string.Format("ORA-{0:00000}: {1}", number, ex.Message), ex, number);
        }
    }
}
