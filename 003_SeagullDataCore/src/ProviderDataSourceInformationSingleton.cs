using Seagull.Framework.Extensions;
using System;
using System.Collections.Concurrent;
using System.Data;
using System.Data.Common;

namespace Seagull.Data.Core
{
    /// <summary>
    /// This singleton caches data source information schema based on connetion type
    /// </summary>
    public sealed class ProviderDataSourceInformationSingleton
    {
        #region Singleton Implementation
        /// <summary>
        /// Constructs an instance of <c>ProviderDataSourceInformationSingleton</c>.
        /// </summary>
        private ProviderDataSourceInformationSingleton()
        {
            // These fields are static but are assigned only here. The Lazy instance runs this
            // constructor once, so both caches exist before any Instance method can use them.
            _dataSourceInformationSchemaDictionary = new ConcurrentDictionary<ConnectionType, DataTable>();
            _dataSourceInformationSchemaDictionaryByConnectionString = new ConcurrentDictionary<string, DataTable>();
        }

        /// <summary>
        /// Gets the single instance of the <c>ProviderDataSourceInformationSingleton</c> class.
        /// </summary>
        public static ProviderDataSourceInformationSingleton Instance
        {
            // The default Lazy mode is thread-safe, so concurrent first accesses still build
            // exactly one instance.
            get { return _lazyInstance.Value; }
        }
        #endregion

        /// <summary>
        /// This is the single instance of the singleton.
        /// </summary>
        private static readonly Lazy<ProviderDataSourceInformationSingleton> _lazyInstance = new Lazy<ProviderDataSourceInformationSingleton>(() => { return new ProviderDataSourceInformationSingleton(); });

        /// <summary>
        /// collection of sets of data source information schema.
        /// </summary>
        private static ConcurrentDictionary<ConnectionType, DataTable> _dataSourceInformationSchemaDictionary = null;

        /// <summary>
        /// collection of sets of data source information schema.
        /// </summary>
        private static ConcurrentDictionary<String, DataTable> _dataSourceInformationSchemaDictionaryByConnectionString = null;

        #region Methods
        /// <summary>
        /// This method returns the data source information schema for the specified database provider.
        /// </summary>
        /// <param name="connectionType">indicates which database the connection is from</param>
        /// <param name="dbConnection">database connection object</param>
        /// <param name="exception">return exception if one occurrs</param>
        /// <returns></returns>
        public DataTable GetDataSourceInformationSchema(ConnectionType connectionType, DbConnection dbConnection, out Exception exception)
        {
            exception = null;
            // A null connection returns null and leaves exception null.
            if (dbConnection == null)
            {
                Framework.Logging.Log _log = new Framework.Logging.Log();                
                _log.Assert("Missing DbConnection input parameter.");
                return null;
            }

            DataTable _dt;
            switch (connectionType)
            {
                // OLEDB, ODBC and UDL connections are cached per connection string. Two
                // connections of the same type with different strings therefore keep separate
                // entries, while every other type shares one entry per connection type.
                case ConnectionType.OLEDB:
                case ConnectionType.ODBC:
                case ConnectionType.UDL:
                    // this will return null if it can't find a match
                    if (_dataSourceInformationSchemaDictionaryByConnectionString.TryGetValue(dbConnection.ConnectionString, out _dt))
                        return _dt;
                    break;

                default:
                    if (_dataSourceInformationSchemaDictionary.TryGetValue(connectionType, out _dt))
                        return _dt;
                    break;
            }

            // If the provider lacks this metadata collection, the method returns null with the
            // check's exception. Failures are never cached, so the check repeats on the next call.
            if (!DatabaseUtility.DoesSchemaCollectionExist(dbConnection, DbMetaDataCollectionNames.DataSourceInformation, out exception))
                return null;

            // This flag is true only when this method opened the connection itself. Only then is
            // the connection closed again, so a connection the caller opened stays open.
            bool _isClosed = false;

            try
            {
                // open it, if it isn't already open.
                if (!dbConnection.IsOpen())
                {
                    dbConnection.Open();
                    _isClosed = true;
                }

                _dt = dbConnection.GetSchema(DbMetaDataCollectionNames.DataSourceInformation);
                if (_dt == null)
                {
                    Framework.Logging.Log _log = new Framework.Logging.Log();                    
                    _log.Assert("Unable to GetSchema(DataSourceInformation).");
                    // Every exit after a successful Open closes the connection again, including
                    // the null-table and exception paths.
                    if (_isClosed)
                        dbConnection.Close();                    
                    return null;
                }

                if (_isClosed)
                    dbConnection.Close();
            }
            catch (Exception e)
            {
                Framework.Logging.Log _log = new Framework.Logging.Log();                
                _log.Assert(e.FlattenMessage());
                if (_isClosed)
                    dbConnection.Close();                
                return null;
            }

            // Only a successfully read table is cached. If another thread cached one first, TryAdd
            // keeps that entry, but this call still returns its own table.
            switch (connectionType)
            {
                case ConnectionType.OLEDB:
                case ConnectionType.ODBC:
                case ConnectionType.UDL:
                    _dataSourceInformationSchemaDictionaryByConnectionString.TryAdd(dbConnection.ConnectionString, _dt);
                    break;

                default:
                    _dataSourceInformationSchemaDictionary.TryAdd(connectionType, _dt);
                    break;
            }

            return _dt;
        }

        /// <summary>
        /// This method returns true by default if support for the <Order By> clause is
        /// not available or if it is marked not supported.
        /// </summary>
        /// <param name="connectionType">indicates which database the connection is from</param>
        /// <param name="dbConnection">database connection object</param>
        /// <param name="exception">return exception if one occurrs</param>
        /// <returns></returns>
        public bool OrderByColumnsInSelect(ConnectionType connectionType, DbConnection dbConnection, out Exception exception)
        {
            // A missing or empty schema defaults to true, which is the conservative answer.
            DataTable _dataSourceInformationSchema = GetDataSourceInformationSchema(connectionType,dbConnection, out exception);

            if (_dataSourceInformationSchema.IsNullOrEmpty())
                return true;

            // Only the first row is read. A missing column or DBNull also defaults to true.
            object _value = _dataSourceInformationSchema.Rows[0].GetColumnValue(DbMetaDataColumnNames.OrderByColumnsInSelect);
            if ((_value == null) || (_value == System.DBNull.Value))
                return true;
            // A non-boolean value throws InvalidCastException, which is not caught here.
            return (bool)_value;
        }

        /// <summary>
        /// This method returns Inner joins for providers which don't provide JoinSupport since they
        /// can't support any outer joins.
        /// </summary>
        /// <param name="connectionType">indicates which database the connection is from</param>
        /// <param name="dbConnection">database connection object</param>
        /// <param name="exception">return exception if one occurrs</param>
        /// <returns></returns>
        public JoinMethod GetJoinSupport(ConnectionType connectionType, DbConnection dbConnection, out Exception exception)
        {
            // A missing or empty schema defaults to inner joins only.
            DataTable _dataSourceInformationSchema = GetDataSourceInformationSchema(connectionType, dbConnection, out exception);

            if (_dataSourceInformationSchema.IsNullOrEmpty())
                return JoinMethod.Inner;

            try
            {
                object _value = _dataSourceInformationSchema.Rows[0].GetColumnValue(DbMetaDataColumnNames.SupportedJoinOperators);
                if ((_value == null) || (_value == System.DBNull.Value))
                    return JoinMethod.Inner;

                // When parsing fails, the value stays 0 and execution continues, so the result is
                // inner joins only.
                int _colValue = 0;
                if (!int.TryParse(_value.ToString(), out _colValue))
                {
                    Framework.Logging.Log _log = new Framework.Logging.Log();
                    _log.Assert("cannot parse Join Types");
                }
                SupportedJoinOperators _joinSupport = (SupportedJoinOperators)_colValue;
                // Inner is always forced on, so every result from the try block includes
                // JoinMethod.Inner.
                if (!_joinSupport.HasFlag(SupportedJoinOperators.Inner))
                    _joinSupport |= SupportedJoinOperators.Inner;

                // Provider flags are translated to JoinMethod bit by bit, so the two enums need
                // not share values. For example, a provider value of 6 (LeftOuter | RightOuter)
                // gains Inner and maps to Inner | LeftOuter | RightOuter.
                return ((_joinSupport.HasFlag(SupportedJoinOperators.Inner) ? JoinMethod.Inner : 0) |
                        (_joinSupport.HasFlag(SupportedJoinOperators.LeftOuter) ? JoinMethod.LeftOuter : 0) |
                        (_joinSupport.HasFlag(SupportedJoinOperators.RightOuter) ? JoinMethod.RightOuter : 0) |
                        (_joinSupport.HasFlag(SupportedJoinOperators.FullOuter) ? JoinMethod.FullOuter : 0));
            }
            catch (Exception e)
            {
                // Any exception yields None and not Inner, unlike the null and empty defaults
                // above.
                exception = e;
                Framework.Logging.Log _log = new Framework.Logging.Log();
                _log.Assert(e.Message);
                return JoinMethod.None;
            }
        }
        #endregion
    }
}
