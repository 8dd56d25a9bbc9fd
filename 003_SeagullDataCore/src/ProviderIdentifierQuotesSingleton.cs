/*
 * Finds and caches the strings a data provider puts around identifiers. The overload that takes a
 * connection and a command builder asks the builder to quote a sample identifier, splits the
 * result into begin and end quotes, and stores them in static concurrent dictionaries. The
 * overload that takes a connection string only reads those caches. OLEDB, ODBC and UDL entries are
 * keyed by connection string, and all other types by connection type. Both overloads read Instance
 * first, because the private constructor is what creates the dictionaries.
 */
using System;
using System.Data.Common;
using System.Data.Odbc;
using System.Diagnostics.CodeAnalysis;
using Seagull.Framework.Extensions;
using Seagull.Framework.Logging;

namespace Seagull.Data.Core
{
  public sealed class ProviderIdentifierQuotesSingleton
  {
    #region Instance

    /// <summary>
    ///   Gets the single instance of ProviderIdentifierQuotesSingleton.
    /// </summary>
    public static ProviderIdentifierQuotesSingleton Instance
    {
      get
      {
        // The unlocked check skips the lock once the instance exists; the second check inside the
        // lock stops two threads that both saw null from each building an instance.
        if (_instance == null)
        {
          lock (_lock)
          {
            if (_instance == null)
              _instance = new ProviderIdentifierQuotesSingleton();
          }
        }

        return _instance;
      }
    }

    #endregion

    #region Private Construction

    /// <summary>
    ///   Hidden constructor to enforce private access
    /// </summary>
    private ProviderIdentifierQuotesSingleton()
    {
      _beginQuoteDictionary = new System.Collections.Concurrent.ConcurrentDictionary<ConnectionType, string>();
      _endQuoteDictionary = new System.Collections.Concurrent.ConcurrentDictionary<ConnectionType, string>();

      _beginQuoteDictionaryByConnectionString = new System.Collections.Concurrent.ConcurrentDictionary<string, string>();
      _endQuoteDictionaryByConnectionString = new System.Collections.Concurrent.ConcurrentDictionary<string, string>();
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Cache lookup only: returns true when both begin and end quotes are cached for the key,
    /// otherwise false with both set to empty. It never asks the provider, so the cache must first
    /// be filled by the overload taking a command builder.
    /// </summary>
    public static bool GetQuotes(ConnectionType connectionType, string connectionString, out string beginQuote, out string endQuote)
    {
      // ReSharper disable once UnusedVariable
      var providerSchemaSingleton = Instance;

      switch (connectionType)
      {
        case ConnectionType.OLEDB:
        case ConnectionType.ODBC:
        case ConnectionType.UDL:
          {
            // These types are cached per connection string, so two connections of the same type to
            // different drivers keep separate quotes.
            if (_beginQuoteDictionaryByConnectionString.TryGetValue(connectionString, out beginQuote) && _endQuoteDictionaryByConnectionString.TryGetValue(connectionString, out endQuote))
              return true;

            break;
          }
        default:
          {
            if (_beginQuoteDictionary.TryGetValue(connectionType, out beginQuote) && _endQuoteDictionary.TryGetValue(connectionType, out endQuote))
              return true;

            break;
          }
      }

      beginQuote = string.Empty;
      endQuote = string.Empty;

      return false;
    }

    /// <summary>
    /// Returns cached quotes when both are present; otherwise it derives them from the command
    /// builder and caches them. The connection is only read here, never opened or disposed.
    /// </summary>
    [SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope")]
    public static void GetQuotes(ConnectionType connectionType, DbConnection dbConnection, DbCommandBuilder dbCommandBuilder, out string beginQuote, out string endQuote)
    {
      // ReSharper disable once UnusedVariable
      var providerSchemaSingleton = Instance;

      switch (connectionType)
      {
        case ConnectionType.OLEDB:
        case ConnectionType.ODBC:
        case ConnectionType.UDL:
          {
            if (_beginQuoteDictionaryByConnectionString.TryGetValue(dbConnection.ConnectionString, out beginQuote) && _endQuoteDictionaryByConnectionString.TryGetValue(dbConnection.ConnectionString, out endQuote))
              return;

            break;
          }
        default:
          {
            if (_beginQuoteDictionary.TryGetValue(connectionType, out beginQuote) && _endQuoteDictionary.TryGetValue(connectionType, out endQuote))
              return;

            break;
          }
      }

      try
      {
        // For an ODBC connection whose driver name contains DB2CLI.DLL, both quotes are set empty,
        // so identifiers go unquoted. The cast expects the ODBC connection type to come with an
        // OdbcConnection.
        if (connectionType == ConnectionType.ODBC &&
            ((OdbcConnection)dbConnection).Driver.Contains("DB2CLI.DLL", StringComparison.OrdinalIgnoreCase))
        {
          beginQuote = string.Empty;
          endQuote = string.Empty;
        }
        else
        {
          // Quoting a one-letter sample and splitting around it yields both quotes. For example, a
          // result of [X] gives index 1, begin [ and end ] (substring from 2 with length 3 - 1 - 1
          // = 1).
          var quotedString = dbCommandBuilder.QuoteIdentifier("X");
          var indexOfX = quotedString.IndexOf('X');

          if (indexOfX == -1)
          {
            var log = new Log();
            log.Assert("dbCommandBuilder.QuoteIdentifier failed");

            beginQuote = "\"";
            endQuote = "\"";
          }

          beginQuote = quotedString.Substring(0, indexOfX);
          endQuote = quotedString.Substring(indexOfX + 1, quotedString.Length - indexOfX - 1);
        }

        // TryAdd keeps any value another thread stored first, while this call still returns the
        // values it computed itself.
        switch (connectionType)
        {
          case ConnectionType.OLEDB:
          case ConnectionType.ODBC:
          case ConnectionType.UDL:
            _beginQuoteDictionaryByConnectionString.TryAdd(dbConnection.ConnectionString, beginQuote);

            break;
          default:
            _beginQuoteDictionary.TryAdd(connectionType, beginQuote);

            break;
        }

        switch (connectionType)
        {
          case ConnectionType.OLEDB:
          case ConnectionType.ODBC:
          case ConnectionType.UDL:
            _endQuoteDictionaryByConnectionString.TryAdd(dbConnection.ConnectionString, endQuote);

            break;
          default:
            _endQuoteDictionary.TryAdd(connectionType, endQuote);

            break;
        }
      }
      catch (Exception ex)
      {
        // On any exception both quotes fall back to a double quote and nothing is cached, so a
        // later call tries the provider again.
        var log = new Log();
        log.Assert(ex.FlattenMessage());

        beginQuote = "\"";
        endQuote = "\"";
      }
    }

    #endregion

    #region Private Members

    /// <summary>
    /// Assigned once, under _lock, by Instance.
    /// </summary>
    private static ProviderIdentifierQuotesSingleton _instance = null;

    private static readonly object _lock = new object();

    /// <summary>
    /// These stay null until Instance is first read, which runs the private constructor that
    /// creates all four dictionaries.
    /// </summary>
    private static System.Collections.Concurrent.ConcurrentDictionary<ConnectionType, string> _beginQuoteDictionary = null;
    private static System.Collections.Concurrent.ConcurrentDictionary<ConnectionType, string> _endQuoteDictionary = null;

    private static System.Collections.Concurrent.ConcurrentDictionary<string, string> _beginQuoteDictionaryByConnectionString = null;
    private static System.Collections.Concurrent.ConcurrentDictionary<string, string> _endQuoteDictionaryByConnectionString = null;

    #endregion
  }
}
