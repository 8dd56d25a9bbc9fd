/*
 * Provides the SQL database interface for IBM data servers through the IBM.Data.DB2 ADO.NET
 * provider. Whether that provider is present is worked out once per process by
 * IsIBMDataServerDriverInstalled and cached in two static flags. IsInstalled reads that cached
 * answer, and the connection and adapter factories return null while it is false. Server and
 * database names are read from the connection string without credentials, while connections and
 * adapters use the full ConnectionString. Login failures are recognised from DB2Exception error
 * codes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Runtime.InteropServices;

using IBM.Data.DB2;

using Seagull.Data.Core;
using Seagull.Data.XmlSerialization;
using Seagull.Framework.Logging;

namespace Seagull.Data.Databases
{
  public class IBMDatabaseInterface : SqlDatabaseInterface
  {
    /// <summary>
    /// GetModuleHandle only reports a module that is already loaded into this process and never
    /// loads one, so a driver that is installed but not yet loaded gives IntPtr.Zero.
    /// </summary>
    [DllImport("kernel32.dll", EntryPoint = "GetModuleHandle", CharSet = CharSet.Auto)]
    private static extern IntPtr GetModuleHandle(String moduleName);

    // Mono has no kernel32: there the provider assembly being loadable by this process tells.
    private static bool IsModuleLoaded(String moduleName)
    {
      try
      {
        return GetModuleHandle(moduleName) != IntPtr.Zero;
      }
      catch (Exception ex) when (ex is EntryPointNotFoundException || ex is DllNotFoundException)
      {
        try
        {
          // Strips the extension, so IBM.Data.DB2.dll becomes the assembly name IBM.Data.DB2. A
          // successful load counts as present and leaves the assembly loaded. IOException,
          // including FileNotFoundException, counts as absent; other exceptions propagate.
          return System.Reflection.Assembly.Load(Path.GetFileNameWithoutExtension(moduleName)) != null;
        }
        catch (IOException)
        {
          return false;
        }
      }
    }
    private static Log _log = new Log();
    /// <summary>
    /// Once the check has run this is set and the cached value is returned, so a driver installed
    /// or removed later in the process is not seen.
    /// </summary>
    private static bool _isIBMDataServerDriverInstalledValid = false;
    private static bool _isIBMDataServerDriverInstalledValue = false;

    public IBMDatabaseInterface(string connectionString, string credentials)
      : base(connectionString, credentials)
    {
      _tableTypeName = "BASE TABLE";
    }

    public static bool IsIBMDataServerDriverInstalled
    {
      get
      {
        if (_isIBMDataServerDriverInstalledValid)
        {
          return _isIBMDataServerDriverInstalledValue;
        }

        // Either the IBM OLE DB provider being available or IBM.Data.DB2.dll being loaded is
        // enough; the Path variable is scanned only when both fail.
        if (DatabaseUtility.IsIBMOLEDBProviderAvailable() || IsModuleLoaded("IBM.Data.DB2.dll"))
        {
          _isIBMDataServerDriverInstalledValue = true;
        }
        else
        {
          String fullPathEnv = System.Environment.GetEnvironmentVariable("Path");
          // A missing Path variable becomes an empty string, whose single empty entry is skipped.
          String[] fullPathSplit = (fullPathEnv ?? String.Empty).Split(';');

          foreach (String entry in fullPathSplit)
          {
            if (!String.IsNullOrEmpty(entry))
            {
              String fullAssemblyPath;
              // Each directory is probed for a netf40 subfolder: C:\IBM\bin\ and C:\IBM\bin both
              // give C:\IBM\bin\netf40\IBM.Data.DB2.dll. The first file found ends the scan.
              if (entry[entry.Length - 1] == '\\')
                fullAssemblyPath = entry + @"netf40\IBM.Data.DB2.dll";
              else
                fullAssemblyPath = entry + @"\netf40\IBM.Data.DB2.dll";

              if (File.Exists(fullAssemblyPath))
              {
                _isIBMDataServerDriverInstalledValue = true;
                break;
              }
            }
          }
        }

        // Marked valid even when nothing was found, so a negative answer is cached as well.
        _isIBMDataServerDriverInstalledValid = true;

        return _isIBMDataServerDriverInstalledValue;
      }
    }

    public static bool IsLoginFailureException(Exception ex)
    {
      // Anything that is not a DB2Exception, including null, is not a login failure.
      DB2Exception exception = ex as DB2Exception;
      if (exception == null)
      {
        return false;
      }
      // Only this one error code counts as a login failure. For any other DB2Exception, each
      // contained error's SQLState and message is logged as a warning and false is returned.
      if (exception.ErrorCode == -2147467259)
      {
        return true;
      }
      foreach (DB2Error warning in exception.Errors)
      {
        _log.Warning("IBMDatabaseInterface.IsLoginFailureException exception.SQLState = {0}", warning.SQLState);
        _log.Warning("IBMDatabaseInterface.IsLoginFailureException exception.Message = {0}", warning.Message);
      }
      return false;
    }

    #region IDatabaseInterface Properties

    public override bool IsDistinctKeywordSupported
    {
      get
      {
        return true;
      }
    }

    public override bool IsPasswordSupported
    {
      get
      {
        return true;
      }
    }

    public override string DatabaseName
    {
      get
      {
        DbConnectionStringBuilder csBuilder = new DbConnectionStringBuilder() { ConnectionString = ConnectionStringWithoutCredentials };
        object csDataValue;
        if (!csBuilder.TryGetValue("Database", out csDataValue))
        {
          return "";
        }
        return (string)csDataValue;
      }
    }

    public override string ServerName
    {
      get
      {
        DbConnectionStringBuilder csBuilder = new DbConnectionStringBuilder() { ConnectionString = ConnectionStringWithoutCredentials };
        object csDataValue;
        if (!csBuilder.TryGetValue("Server", out csDataValue))
        {
          return "";
        }
        return (string)csDataValue;
      }
      set
      {
        DbConnectionStringBuilder csBuilder = new DbConnectionStringBuilder();
        csBuilder.ConnectionString = ConnectionStringWithoutCredentials;
        csBuilder["Server"] = value;
        ConnectionStringWithoutCredentials = csBuilder.ToString();
      }
    }

    public override string FileName
    {
      get
      {
        return "";
      }
      set
      {   // do nothing
      }
    }

    #endregion

    #region IDatabaseInterface methods

    public override DbCommandBuilder CreateDbCommandBuilder(DbDataAdapter dbDataAdapter)
    {
      DB2DataAdapter db2DataAdapter = dbDataAdapter as DB2DataAdapter;
      return new DB2CommandBuilder(db2DataAdapter);
    }

    public override List<TableInfo> ReadTableNames(out string errorMessage)
    {
      Exception exception = null;
      List<TableInfo> tableNames = new List<TableInfo>();
      errorMessage = String.Empty;

      // tableTypes is fixed at AllTypes, so the first test in the loop is true and every row of
      // the schema table is returned.
      TableTypes tableTypes = TableTypes.AllTypes;
      List<string> tableTypeArray = TableTypesToList(tableTypes);

      try
      {
        using (DbConnection connection = this.CreateDbConnection())
        {
          connection.Open();

          // A missing Tables collection ends the method with that check's message and a null
          // result.
          if (!DatabaseUtility.DoesSchemaCollectionExist(connection, "Tables", out exception))
          {    // indicates that the method is not supported
            errorMessage = exception.Message;
            return null;
          }
          DataTable tableMd = connection.GetSchema("Tables", new string[] { connection.Database } /* table name restrictions per MSDN - in this case, database name only */);
          // No rows is reported as an error, not as an empty list, so a successful call always
          // returns at least one TableInfo.
          if (tableMd == null || tableMd.Rows.Count < 1)
          {
            errorMessage = "No tables loaded.";
            return null;
          }
          foreach (DataRow row in tableMd.Rows)
          {
            var tableType = row["TABLE_TYPE"].ToString();
            // if all tables or (selective and table type selected)
            if ((tableTypes == TableTypes.AllTypes) || (IsTableTypeSelected(tableType, tableTypeArray)))
            {
              tableNames.Add(new TableInfo(row["TABLE_NAME"].ToString(), tableType, row["TABLE_SCHEMA"].ToString()));
            }
          }
        }
      }
      catch (Exception ex)
      {
        // Any exception while opening or reading gives a null result with its message; on success
        // errorMessage stays empty.
        errorMessage = ex.Message;
        return null;
      }
      return tableNames;
    }

    public override DbDataAdapter CreateDbDataAdapter(string command, bool getSchemaOnly = false)
    {
      if (!this.IsInstalled)
      {
        return null;
      }
      // Adapters and connections use ConnectionString, not the ConnectionStringWithoutCredentials
      // read by the name properties.
      return new DB2DataAdapter(command, this.ConnectionString);
    }

    public override DbConnection CreateDbConnection()
    {
      if (!this.IsInstalled)
      {
        return null;
      }
      return new DB2Connection(this.ConnectionString);
    }

    public override JoinMethod GetJoinSupport(out Exception exception)
    {
      // The connection is handed to the shared provider-information singleton and disposed when
      // that call returns; the out exception comes from that call.
      using (DbConnection connection = this.CreateDbConnection())
      {
        exception = null;
        return ProviderDataSourceInformationSingleton.Instance.GetJoinSupport(DatabaseType, connection, out exception);
      }
    }

    public override bool IsLoginFailure(Exception ex)
    {
      return IBMDatabaseInterface.IsLoginFailureException(ex);
    }
    #endregion

    #region IInstallable Properties

    public override bool IsInstalled
    {
      get
      {
        // Reads the cached static check, so only the first call in the process does the probing.
        return IsIBMDataServerDriverInstalled;
      }
    }
    #endregion
  }
}
