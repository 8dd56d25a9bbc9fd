/*
 * Adapts the OLE DB base interface to file-based Access databases: the database is identified by
 * the Data Source entry of the connection string, there is no server name, and field names are
 * quoted with backticks.
 */
using System;
using System.Data.Common;

using Seagull.Data.Core;

namespace Seagull.Data.Databases
{
  public class AccessOleDbDatabaseInterface : OleDbBaseDatabaseInterface
  {
    public AccessOleDbDatabaseInterface(string connectionString, string credentials)
      : base(connectionString, credentials)
    {
      DatabaseType = ConnectionType.Access;
      // These match the identifier quotes of the MSACEorJetHelper that the factory registers for
      // Access.
      _fieldStartQuote = "`";
      _fieldEndQuote = "`";
    }
    public override string ServerName
    {
      get
      {
        return string.Empty;
      }
      set
      {   // do nothing
      }
    }

    public override String FileName
    {
      get
      {
        // Keys match case-insensitively, so "data source=C:\db\sales.accdb" returns
        // C:\db\sales.accdb; a string without that key yields "".
        DbConnectionStringBuilder csBuilder = new DbConnectionStringBuilder() { ConnectionString = ConnectionStringWithoutCredentials };
        object csDataValue;
        if (!csBuilder.TryGetValue("Data Source", out csDataValue))
        {
          return "";
        }
        return (String)csDataValue;
      }
      set
      {
        DbConnectionStringBuilder csBuilder = new DbConnectionStringBuilder();
        csBuilder.ConnectionString = ConnectionStringWithoutCredentials;
        // Adds the key if it is absent or replaces its value, then writes the rebuilt string back
        // with its other entries kept.
        csBuilder["Data Source"] = value;
        ConnectionStringWithoutCredentials = csBuilder.ToString();
      }
    }

    public override bool IsPasswordSupported
    {
      get
      {
        return true;
      }
    }

    public override bool IsDistinctKeywordSupported
    {
      get
      {
        return true;
      }
    }

    public override LimitStyle RowLimitStyle
    {
      get
      {
        return LimitStyle.TopN;
      }
    }

    public override bool IsShareable()
    {
      return false; // no integrated security at Jet 4.0 or ACE 12.0 level for this connection
    }
  }
}
