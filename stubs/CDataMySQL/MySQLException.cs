// Stand-in for System.Data.CData.MySQL.MySQLException (CData ADO.NET provider for MySQL, not served).
// Like CData's, its ErrorCode is E_FAIL and its inner exception's message begins with the "[SQLSTATE]".
using System.Data.Common;
using MySqlConnector;

namespace System.Data.CData.MySQL
{
    public class MySQLException : DbException
    {
        public MySQLException(string message, Exception inner) : base(message, inner) { }

        internal static Exception From(Exception ex)
        {
            var driverException = ex as MySqlException;
            if (driverException == null) return ex;
            return new MySQLException("APPLICATION Failed ERRM:[" + driverException.SqlState + "] " + ex.Message,
                new Exception("[" + driverException.SqlState + "] " + ex.Message, ex));
        }
    }
}
