/*
 * Maps a ConnectionType to the Database subclass that describes that provider's SQL capabilities
 * and metadata lookups. Every created object receives the original connectionType. The subclasses
 * pass it on as _connectionType when they query provider data types. Several values share one
 * class: TextFile and SAPIDocFile both yield TextBaseDatabase, and OLEDB and UDL both yield the
 * generic OleDbBaseDatabase.
 */
using Seagull.Framework.Logging;

namespace Seagull.Data.Core.DataAccess
{
   public class DatabaseFactory
   {
      #region Public methods

      static public Database CreateDatabase(ConnectionType connectionType)
      {
         ConnectionType c = connectionType & connectionType;
         switch (c) {
            case ConnectionType.SqlServer:
               return new SqlServerDatabase(connectionType);

            case ConnectionType.Access:
               return new AccessDatabase(connectionType);

            case ConnectionType.Excel:
               return new ExcelDatabase(connectionType);

            case ConnectionType.Informix:
               return new InformixDatabase(connectionType);

            case ConnectionType.Oracle:
               return new OracleDatabase(connectionType);

            case ConnectionType.TextFile:
               return new TextBaseDatabase(connectionType);

            case ConnectionType.SAPIDocFile:
               return new TextBaseDatabase(connectionType);

            case ConnectionType.Azure:
               return new MySQLDatabase(connectionType);

            case ConnectionType.MySQL:
               return new MySQLDatabase(connectionType);

            case ConnectionType.PostgreSQL:
               return new PostgreSQLDatabase(connectionType);

            case ConnectionType.Firebird:
               return new FirebirdDatabase(connectionType);

            case ConnectionType.DB2:
               return new DB2Database(connectionType);

            case ConnectionType.OLEDB:
            case ConnectionType.UDL:
               return new OleDbBaseDatabase(connectionType);

            case ConnectionType.ODBC:
               return new ODBCDatabase(connectionType);

            // Premium, DevExpress and any value not listed fall through to an assertion and a null
            // result, so callers must check for null before using the returned object.
            case ConnectionType.Premium:
            case ConnectionType.DevExpress:
            default:
               Log log = new Log();
               log.Assert("invalid connection type");
               return null;
         }
      }

      #endregion
   }
}
