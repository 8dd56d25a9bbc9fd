// Stand-in for IBM.Data.DB2.DB2Exception and DB2Error (IBM Data Server provider, not served): made from the
// PostgreSQL error; a failed login (SQL state class 28) has the ErrorCode E_FAIL like the IBM provider's.
using System;
using System.Collections.Generic;
using System.Data.Common;
using Npgsql;

namespace IBM.Data.DB2
{
    public class DB2Error
    {
        public string SQLState { get; internal set; }
        public string Message { get; internal set; }
    }

    public class DB2Exception : DbException
    {
        private DB2Exception(string message, Exception inner, string sqlState, int errorCode) : base(message, inner)
        {
            HResult = errorCode;
            // There is always exactly one error here, whereas IBM's provider can report several.
            Errors = new List<DB2Error> { new DB2Error { SQLState = sqlState, Message = message } };
        }

        public List<DB2Error> Errors { get; }

        internal static Exception From(Exception ex)
        {
            var postgresException = ex as PostgresException;
            if (postgresException == null) return ex;
            bool login = postgresException.SqlState.StartsWith("28");
            return new DB2Exception(ex.Message, ex, postgresException.SqlState, login ? -2147467259 : -2146232009);
        }
    }
}
