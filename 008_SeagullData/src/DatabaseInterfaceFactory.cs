/*
 * Builds a provider-specific DatabaseInterface from a ConnectionType and a connection string, and
 * keeps a per-type table of DatabaseSyntaxHelper instances that hold the delimiter strings for
 * each database. All three CreateDatabaseInterface overloads follow one pattern: a switch on the
 * type picks a concrete interface, then null is returned unless that object reports IsInstalled.
 * As a result, a missing driver looks the same to callers as an unsupported type. The overloads
 * differ in where credentials and select-command provider parameters come from, and in whether
 * failures are logged. SyntaxHelpers is filled once, by the static constructor.
 */
using System.Collections.Generic;

using Seagull.Data.Core;
using Seagull.Data.Databases;
using Seagull.Data.XmlSerialization;
using Seagull.Data.XmlSerialization.XmlSerializationUtility;
using Seagull.Framework.Logging;

namespace Seagull.Data
{
  public static class DatabaseInterfaceFactory
  {
    private const string Quote = "\"";
    private const string SingleQuote = "'";
    private const string UnicodeQuote = "N'";
    private const string BackTick = "`";
    private const string OpenBracket = "[";
    private const string CloseBracket = "]";
    private const string CloseBracketEscaped = "]]";
    private const string EmptyString = "";
    /// <summary>
    /// Each helper is built from five strings. The Access interface sets its field quotes to the
    /// same backtick that MSACEorJetHelper passes first and second. QuotedHelper uses a double
    /// quote for all five values and is the entry mapped to ConnectionType.Unknown.
    /// </summary>
    public static DatabaseSyntaxHelper QuotedHelper = new DatabaseSyntaxHelper(Quote, Quote, Quote, Quote, Quote);
    public static DatabaseSyntaxHelper TextAndSAPIDocServerHelper = new DatabaseSyntaxHelper(OpenBracket, CloseBracket, SingleQuote, SingleQuote, CloseBracketEscaped);
    public static DatabaseSyntaxHelper MSACEorJetHelper = new DatabaseSyntaxHelper(BackTick, BackTick, SingleQuote, SingleQuote, SingleQuote + SingleQuote); /* wants single quote "''" */
    public static DatabaseSyntaxHelper OracleHelper = new DatabaseSyntaxHelper(Quote, Quote, SingleQuote, SingleQuote, Quote + Quote); /* wants double quote '""' */
    /// <summary>
    /// DB2Helper passes empty strings for the first, second and fifth values, so only the two
    /// single quotes remain.
    /// </summary>
    public static DatabaseSyntaxHelper DB2Helper = new DatabaseSyntaxHelper(EmptyString, EmptyString, SingleQuote, SingleQuote, EmptyString); /* no quotes */
    public static DatabaseSyntaxHelper InformixHelper = new DatabaseSyntaxHelper(Quote, Quote, SingleQuote, SingleQuote, Quote + Quote); /* mostly double quotes but wants some single quotes '""' (likely not needed) */
    /// <summary>
    /// SqlServerHelper is the only helper whose third value differs from its fourth: N' against a
    /// plain single quote.
    /// </summary>
    public static DatabaseSyntaxHelper SqlServerHelper = new DatabaseSyntaxHelper(OpenBracket, CloseBracket, UnicodeQuote, SingleQuote, CloseBracketEscaped); /*  wantshyphens: [ dbo].[somefield - 5] */
    public static DatabaseSyntaxHelper MySQLHelper = new DatabaseSyntaxHelper(BackTick, BackTick, SingleQuote, SingleQuote, EmptyString); /* wants tick '``' */
    public static DatabaseSyntaxHelper PostgreSQLHelper = new DatabaseSyntaxHelper(Quote, Quote, SingleQuote, SingleQuote, Quote + Quote); /* wants double quoted "\"\"" */
    public static DatabaseSyntaxHelper FirebirdHelper = new DatabaseSyntaxHelper(Quote, Quote, SingleQuote, SingleQuote, Quote + Quote); /* wants double quoted "\"\"" */
    /// <summary>
    /// Shares the brackets of SqlServerHelper, but its fifth value is a backslash followed by ],
    /// written as a verbatim string, instead of ]].
    /// </summary>
    public static DatabaseSyntaxHelper DevExpressHelper = new DatabaseSyntaxHelper(OpenBracket, CloseBracket, SingleQuote, SingleQuote, @"\]"); /* DevEx uses ]] to escape but ADO/OLE expects \] - see RST 34008 */

    /// <summary>
    /// Readable by anyone but assignable only inside this class. OLEDB, ODBC and UDL have no entry
    /// even though the factory methods create interfaces for them, so looking those types up with
    /// the indexer throws KeyNotFoundException; use TryGetValue or ContainsKey for them.
    /// </summary>
    public static Dictionary<ConnectionType, DatabaseSyntaxHelper> SyntaxHelpers { get; private set; }

    /// <summary>
    /// Static field initialisers run in textual order before this body, so every helper referenced
    /// below is already non-null. Access and Excel share one helper instance, as do TextFile and
    /// SAPIDocFile, so a change made through either type's entry affects both.
    /// </summary>
    static DatabaseInterfaceFactory()
    {
      SyntaxHelpers = new Dictionary<ConnectionType, DatabaseSyntaxHelper>() {
          { ConnectionType.Access, MSACEorJetHelper},
          { ConnectionType.Excel, MSACEorJetHelper },
          { ConnectionType.DB2, DB2Helper },
          { ConnectionType.Informix, InformixHelper },
          { ConnectionType.Oracle, OracleHelper },
          { ConnectionType.TextFile, TextAndSAPIDocServerHelper }, { ConnectionType.SqlServer, SqlServerHelper },
          { ConnectionType.MySQL, MySQLHelper }, { ConnectionType.PostgreSQL, PostgreSQLHelper },
          { ConnectionType.Firebird, FirebirdHelper }, { ConnectionType.SAPIDocFile, TextAndSAPIDocServerHelper },
          { ConnectionType.DevExpress, DevExpressHelper }, { ConnectionType.Unknown, QuotedHelper }
        }; // taking out Oracle ODBC since it isn't functional/supported, replaced Microsoft with SqlServer and did cleanup (alphabetizing by database name) as well
    }

    /// <summary>
    /// Overload used when loading a record set: both arguments are required, and every failure path
    /// except the IsInstalled check writes an assertion through a new Log before returning null.
    /// Credentials come from GetCredentials and are passed beside the connection string to each
    /// concrete constructor. On success the record set's LastKnownSchemaFieldList is copied onto
    /// the new interface.
    /// </summary>
    public static DatabaseInterface CreateDatabaseInterface(DatabaseConnectionData databaseConnectionData, RecordSetData recordSetData)
    {
      Log log;
      // A null for either argument ends the call here with an assertion; nothing else is checked
      // up front.
      if (databaseConnectionData == null || recordSetData == null)
      {
        log = new Log();
        log.Assert("null parameter");
        return null;
      }

      // get connection string data
      string credentials = databaseConnectionData.GetCredentials();
      DatabaseInterface databaseInterface;
      switch (databaseConnectionData.Type)
      {
        case ConnectionType.Access:
          databaseInterface = new AccessOleDbDatabaseInterface(databaseConnectionData.ConnectionString, credentials);
          break;
        case ConnectionType.SqlServer:
          databaseInterface = new SqlServerDatabaseInterface(databaseConnectionData.ConnectionString, credentials);
          break;
        case ConnectionType.Excel:
          databaseInterface = new ExcelOleDbDatabaseInterface(databaseConnectionData.ConnectionString, credentials);
          break;
        case ConnectionType.Informix:
          databaseInterface = new InformixDatabaseInterface(databaseConnectionData.ConnectionString, credentials);
          break;
        case ConnectionType.Oracle:
          databaseInterface = new OracleDatabaseInterface(databaseConnectionData.ConnectionString, credentials);
          break;
        case ConnectionType.MySQL:
          databaseInterface = new MySQLDatabaseInterface(databaseConnectionData.ConnectionString, credentials);
          break;
        case ConnectionType.TextFile:
          // TextFile accepts a record set with no select command, in which case it receives null
          // provider parameters.
          databaseInterface = new TextFileDatabaseInterface(databaseConnectionData.ConnectionString, credentials, recordSetData.SelectCommand == null ? null : recordSetData.SelectCommand.ProviderParameters);
          break;
        case ConnectionType.SAPIDocFile:
          // SAPIDocFile is stricter in this overload: without a select command it asserts and
          // returns null instead of passing null parameters as the other two overloads do.
          if (recordSetData.SelectCommand == null)
          {
            log = new Log();
            log.Assert("missing select command");
            return null;
          }
          databaseInterface = new SAPIDocFileDatabaseInterface(databaseConnectionData.ConnectionString, credentials, recordSetData.SelectCommand.ProviderParameters);
          break;
        case ConnectionType.DB2:
          databaseInterface = new DB2DatabaseInterface(databaseConnectionData.ConnectionString, credentials);
          break;
        case ConnectionType.PostgreSQL:
          databaseInterface = new PostgreSQLDatabaseInterface(databaseConnectionData.ConnectionString, credentials);
          break;
        case ConnectionType.Firebird:
          databaseInterface = new FirebirdDatabaseInterface(databaseConnectionData.ConnectionString, credentials);
          break;
        case ConnectionType.OLEDB:
          databaseInterface = new OleDbDatabaseInterface(databaseConnectionData.ConnectionString, credentials);
          break;
        case ConnectionType.ODBC:
          databaseInterface = new ODBCDatabaseInterface(databaseConnectionData.ConnectionString, credentials);
          break;
        case ConnectionType.UDL:
          databaseInterface = new UDLDatabaseInterface(databaseConnectionData.ConnectionString, credentials);
          break;
        // Unknown, and any other value with no case above, asserts and leaves null, which the
        // check below turns into the null return.
        default:
          Log log2 = new Log();
          log2.Assert("Unknown connection type.");
          databaseInterface = null;
          break;
      }
      // IsInstalled is read only after construction, so the concrete constructor always runs even
      // when its driver is absent; a false result discards the object.
      if (databaseInterface == null || !databaseInterface.IsInstalled)
      {
        return null;
      }
      // Only this overload copies the record set's last known field list; the other two leave the
      // property as the constructor set it.
      databaseInterface.LastKnownSchemaFieldList = recordSetData.LastKnownSchemaFieldList;
      return databaseInterface;
    }

    /// <summary>
    /// Used by callers that have connection data and possibly a select command but no record set.
    /// Only null connection data is rejected, and nothing is logged. selectCommandData may be null,
    /// in which case TextFile and SAPIDocFile both get null provider parameters.
    /// </summary>
    public static DatabaseInterface CreateDatabaseInterface(DatabaseConnectionData databaseConnectionData, SelectCommandData selectCommandData)
    {
      if (databaseConnectionData == null)
      {
        return null;
      }
      string credentials = databaseConnectionData.GetCredentials();
      DatabaseInterface databaseInterface;
      switch (databaseConnectionData.Type)
      {
        case ConnectionType.Access:
          databaseInterface = new AccessOleDbDatabaseInterface(databaseConnectionData.ConnectionString, credentials);
          break;
        case ConnectionType.SqlServer:
          databaseInterface = new SqlServerDatabaseInterface(databaseConnectionData.ConnectionString, credentials);
          break;
        case ConnectionType.Excel:
          databaseInterface = new ExcelOleDbDatabaseInterface(databaseConnectionData.ConnectionString, credentials);
          break;
        case ConnectionType.Informix:
          databaseInterface = new InformixDatabaseInterface(databaseConnectionData.ConnectionString, credentials);
          break;
        case ConnectionType.Oracle:
          databaseInterface = new OracleDatabaseInterface(databaseConnectionData.ConnectionString, credentials);
          break;
        case ConnectionType.MySQL:
          databaseInterface = new MySQLDatabaseInterface(databaseConnectionData.ConnectionString, credentials);
          break;
        case ConnectionType.TextFile:
          databaseInterface = new TextFileDatabaseInterface(databaseConnectionData.ConnectionString, credentials, selectCommandData == null ? null : selectCommandData.ProviderParameters);
          break;
        case ConnectionType.SAPIDocFile:
          databaseInterface = new SAPIDocFileDatabaseInterface(databaseConnectionData.ConnectionString, credentials, selectCommandData == null ? null : selectCommandData.ProviderParameters);
          break;
        case ConnectionType.DB2:
          databaseInterface = new DB2DatabaseInterface(databaseConnectionData.ConnectionString, credentials);
          break;
        case ConnectionType.PostgreSQL:
          databaseInterface = new PostgreSQLDatabaseInterface(databaseConnectionData.ConnectionString, credentials);
          break;
        case ConnectionType.Firebird:
          databaseInterface = new FirebirdDatabaseInterface(databaseConnectionData.ConnectionString, credentials);
          break;
        case ConnectionType.OLEDB:
          databaseInterface = new OleDbDatabaseInterface(databaseConnectionData.ConnectionString, credentials);
          break;
        case ConnectionType.ODBC:
          databaseInterface = new ODBCDatabaseInterface(databaseConnectionData.ConnectionString, credentials);
          break;
        case ConnectionType.UDL:
          databaseInterface = new UDLDatabaseInterface(databaseConnectionData.ConnectionString, credentials);
          break;
        default:
          databaseInterface = null;
          break;
      }
      if (databaseInterface == null || !databaseInterface.IsInstalled)
      {
        return null;
      }
      return databaseInterface;
    }

    /// <summary>
    /// Builds an interface from a raw type and connection string, and every constructor receives an
    /// empty credentials string, so any login details must already be inside connectionString. For
    /// example, (MySQL, "Server=db1;Database=sales", null) passes that string and "" to
    /// MySQLDatabaseInterface.
    /// </summary>
    public static DatabaseInterface CreateDatabaseInterface(ConnectionType connectionType, string connectionString, SelectCommandData selectCommandData)
    {
      // Unknown is rejected before the switch; the default branch would also produce null, so this
      // check only skips the switch.
      if (connectionType == ConnectionType.Unknown)
      {
        return null;
      }
      DatabaseInterface databaseInterface;
      switch (connectionType)
      {
        case ConnectionType.Access:
          databaseInterface = new AccessOleDbDatabaseInterface(connectionString, "");
          break;
        case ConnectionType.SqlServer:
          databaseInterface = new SqlServerDatabaseInterface(connectionString, "");
          break;
        case ConnectionType.Excel:
          databaseInterface = new ExcelOleDbDatabaseInterface(connectionString, "");
          break;
        case ConnectionType.Informix:
          databaseInterface = new InformixDatabaseInterface(connectionString, "");
          break;
        case ConnectionType.Oracle:
          databaseInterface = new OracleDatabaseInterface(connectionString, "");
          break;
        case ConnectionType.MySQL:
          databaseInterface = new MySQLDatabaseInterface(connectionString, "");
          break;
        case ConnectionType.TextFile:
          // string.Empty here and "" in the other cases are the same value.
          databaseInterface = new TextFileDatabaseInterface(connectionString, string.Empty, selectCommandData == null ? null : selectCommandData.ProviderParameters);
          break;
        case ConnectionType.SAPIDocFile:
          databaseInterface = new SAPIDocFileDatabaseInterface(connectionString, "", selectCommandData == null ? null : selectCommandData.ProviderParameters);
          break;
        case ConnectionType.DB2:
          databaseInterface = new DB2DatabaseInterface(connectionString, "");
          break;
        case ConnectionType.PostgreSQL:
          databaseInterface = new PostgreSQLDatabaseInterface(connectionString, "");
          break;
        case ConnectionType.Firebird:
          databaseInterface = new FirebirdDatabaseInterface(connectionString, "");
          break;
        case ConnectionType.OLEDB:
          databaseInterface = new OleDbDatabaseInterface(connectionString, "");
          break;
        case ConnectionType.ODBC:
          databaseInterface = new ODBCDatabaseInterface(connectionString, "");
          break;
        case ConnectionType.UDL:
          databaseInterface = new UDLDatabaseInterface(connectionString, "");
          break;
        default:
          databaseInterface = null;
          break;
      }
      // Same install check as the other overloads; LastKnownSchemaFieldList is not set here.
      if (databaseInterface == null || !databaseInterface.IsInstalled)
      {
        return null;
      }
      return databaseInterface;
    }
  }
}
