/*
 * Supplies, for each connection type, the SQL literal prefix and suffix and a fixed-length flag
 * for column types. It draws on two sources: a built-in table of type entries per ConnectionType,
 * filled once in the private constructor, and DataTypes schema tables fetched from live
 * connections and cached. A single instance is created lazily and shared through Instance.
 * GetDataTypesSchema is the only path that fills the schema caches. Lookups that fall back to
 * schema rows therefore find something only after it has run for the same connection type, or for
 * OLEDB, ODBC and UDL the same connection string. The caches are guarded by a reader/writer lock,
 * while the built-in table is only read after construction.
 */
namespace Seagull.Data.Core
{
    using Seagull.Framework.Extensions;
    using Seagull.Framework.Logging;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;

    /// <summary>Provider Data Types Singleton.</summary>
    /// <remarks>Column types are sometimes prefixed and/or suffixed.</remarks>
    public class ProviderDataTypesSingleton
    {
        #region Private Fields...

        /// <summary>
        /// Schema column holding the provider's numeric type code. FindColumnSchema scans a table
        /// only if it contains this exact column, and the int overload compares its unboxed value.
        /// </summary>
        private const string ProviderTypeColumnName = "ProviderDbType";
        /// <summary>
        /// Column read for the .NET type name. BuildDataTypeSchema also writes into a column of
        /// this name, and it is the first entry of _columnDotNetTypeNames.
        /// </summary>
        private const string DataTypeColumnName = "DataType";

        /// <summary>
        /// Alternative names for the schema column that carries the database type name. Each of
        /// these lists is handed whole to the GetColumnValue row extension, which is given both
        /// spellings of one schema column.
        /// </summary>
        private readonly List<string> _columnDatabaseTypeNames = new List<string> { "TypeName", "PROVIDER_TYPE_NAME" };
        /// <summary>
        /// .NET type name columns. FindColumnSchema with a list of types filters schema rows by the
        /// value read through these names.
        /// </summary>
        private readonly List<string> _columnDotNetTypeNames = new List<string> { DataTypeColumnName, "FRAMEWORK_TYPE" };
        /// <summary>
        /// Provider type code columns, read only in PrepareColumnInfo, where the value is unboxed
        /// to int.
        /// </summary>
        private readonly List<string> _columnProviderTypeNames = new List<string> { ProviderTypeColumnName, "PROVIDER_TYPE" };
        /// <summary>
        /// Literal prefix columns. The first entry is exposed as PrimaryPrefixColumn and becomes a
        /// column name in tables made by BuildDataTypeSchema.
        /// </summary>
        private readonly List<string> _columnPrefixNames = new List<string> { "LiteralPrefix", "LITERAL_PREFIX" };
        /// <summary>
        /// Literal suffix columns. The first entry is exposed as PrimarySuffixColumn and names the
        /// suffix column in tables made by BuildDataTypeSchema.
        /// </summary>
        private readonly List<string> _columnSuffixNames = new List<string> { "LiteralSuffix", "LITERAL_SUFFIX" };

        /// <summary>
        /// Cache of DataTypes schema tables for connection types kept per type. It is written only
        /// by StoreTypesSchema and read only by FindTypesSchema, both under _collectionLock.
        /// </summary>
        private Dictionary<ConnectionType, DataTable> _dataTypesSchemaDictionary = new Dictionary<ConnectionType, DataTable>();
        /// <summary>
        /// Cache for OLEDB, ODBC and UDL, keyed by the full connection string, since those three
        /// types are stored per connection string rather than per type. The default ordinal
        /// comparer makes two strings that differ in any character, even spacing or case, separate
        /// keys.
        /// </summary>
        private Dictionary<string, DataTable> _dataTypesSchemaDictionaryByConnectionString = new Dictionary<string, DataTable>();


        /// <summary>
        /// Guards both cache dictionaries: lookups take the read lock so several threads can read
        /// at once, and stores take the write lock. The built-in _providerInfo table is read
        /// without it.
        /// </summary>
        private ReaderWriterLockSlim _collectionLock = new ReaderWriterLockSlim();
        /// <summary>
        /// Diagnostics sink; the Assert and Warning calls report bad input or missing entries
        /// alongside the fallback results the methods hand back.
        /// </summary>
        private Log _log = new Log();

        /// <summary>
        /// Built-in type entries per ConnectionType, set once in the constructor. The lookup
        /// methods check ContainsKey before indexing, so a type without an entry yields false or
        /// null; BuildDataTypeSchema is the one place that indexes directly.
        /// </summary>
        private Dictionary<ConnectionType, List<ProviderTypeInfo>> _providerInfo;

        #region Constructor...

        /// <summary>Initializes a new instance of the <see cref="ProviderDataTypesSingleton" /> class.</summary>
        private ProviderDataTypesSingleton()
        {
            // Each entry is built with the argument order PrepareColumnInfo also uses: database
            // type name, .NET type name, provider type number, literal prefix, literal suffix and
            // fixed-length flag. An empty prefix and suffix means values of that type are written
            // bare. Several lists repeat a provider number or a .NET type; for example, two OLEDB
            // entries share 204 and many entries share System.String. Lookups take the first match
            // in list order, so reordering entries can change results. The SqlServer entries with
            // an empty .NET type never match a .NET type query.
            _providerInfo = new Dictionary<ConnectionType, List<ProviderTypeInfo>>
                                {
                                    {
                                        ConnectionType.OLEDB,
                                        new List<ProviderTypeInfo>
                                            {
                                                new ProviderTypeInfo("BigBinary", "System.Byte[]", 204, "0x", "", false),
                                                new ProviderTypeInfo("Bit", "System.Boolean", 11, "", "", true),
                                                new ProviderTypeInfo("Byte", "System.Byte", 17, "", "", true),
                                                new ProviderTypeInfo("Currency", "System.Decimal", 6, "", "", true),
                                                new ProviderTypeInfo("DateTime", "System.DateTime", 7, "#", "#", true),
                                                new ProviderTypeInfo("Decimal", "System.Decimal", 131, "", "", true),
                                                new ProviderTypeInfo("Double", "System.Double", 5, "", "", true),
                                                new ProviderTypeInfo("GUID", "System.Guid", 72, "", "", true),
                                                new ProviderTypeInfo("Long", "System.Int32", 3, "", "", true),
                                                new ProviderTypeInfo("LongBinary", "System.Byte[]", 205, "0x", "", false),
                                                new ProviderTypeInfo("LongText", "System.String", 203, "'", "'", false),
                                                new ProviderTypeInfo("Short", "System.Int16", 2, "", "", true),
                                                new ProviderTypeInfo("Single", "System.Single", 4, "", "", true),
                                                new ProviderTypeInfo("VarBinary", "System.Byte[]", 204, "0x", "", false),
                                                new ProviderTypeInfo("VarChar", "System.String", 202, "'", "'", false)
                                            }
                                    },
                                    {
                                        ConnectionType.DB2,
                                        new List<ProviderTypeInfo>
                                            {
                                                new ProviderTypeInfo("Binary", "System.Byte[]", 15, "'", "'", true),
                                                new ProviderTypeInfo("Char", "System.String", 12, "'", "'", true),
                                                new ProviderTypeInfo("Clob", "System.String", 21, "'", "'", false),
                                                new ProviderTypeInfo("Date", "System.DateTime", 9, "'", "'", true),
                                                new ProviderTypeInfo("DbClob", "System.String", 23, "'", "'", true),
                                                new ProviderTypeInfo("Graphic", "System.String", 18, "G'", "'", true),
                                                new ProviderTypeInfo("LongVarBinary", "System.Byte[]", 17, "'", "'", false),
                                                new ProviderTypeInfo("LongVarChar", "System.String", 14, "'", "'", false),
                                                new ProviderTypeInfo("LongVarGraphic", "System.String", 20, "G'", "'", false),
                                                new ProviderTypeInfo("Time", "System.TimeSpan", 10, "'", "'", true),
                                                new ProviderTypeInfo("Timestamp", "System.DateTime", 11, "'", "'", true),
                                                new ProviderTypeInfo("VarBinary", "System.Byte[]", 16, "'", "'", false),
                                                new ProviderTypeInfo("VarChar", "System.String", 13, "'", "'", false),
                                                new ProviderTypeInfo("VarGraphic", "System.String", 19, "G'", "'", false)
                                            }
                                    },
                                    {
                                        ConnectionType.ODBC,
                                        new List<ProviderTypeInfo>
                                            {
                                                new ProviderTypeInfo("BigBinary", "System.Byte[]", 204, "0x", "", false),
                                                new ProviderTypeInfo("Bit", "System.Boolean", 11, "", "", true),
                                                new ProviderTypeInfo("Byte", "System.Byte", 17, "", "", true),
                                                new ProviderTypeInfo("Currency", "System.Decimal", 6, "", "", true),
                                                new ProviderTypeInfo("DateTime", "System.DateTime", 7, "#", "#", true),
                                                new ProviderTypeInfo("Decimal", "System.Decimal", 131, "", "", true),
                                                new ProviderTypeInfo("Double", "System.Double", 5, "", "", true),
                                                new ProviderTypeInfo("GUID", "System.Guid", 72, "", "", true),
                                                new ProviderTypeInfo("Long", "System.Int32", 3, "", "", true),
                                                new ProviderTypeInfo("LongBinary", "System.Byte[]", 205, "0x", "", false),
                                                new ProviderTypeInfo("LongText", "System.String", 203, "'", "'", false),
                                                new ProviderTypeInfo("Short", "System.Int16", 2, "", "", true),
                                                new ProviderTypeInfo("Single", "System.Single", 4, "", "", true),
                                                new ProviderTypeInfo("VarBinary", "System.Byte[]", 204, "0x", "", false),
                                                new ProviderTypeInfo("VarChar", "System.String", 202, "'", "'", false)
                                            }
                                    },
                                    {
                                        ConnectionType.Firebird,
                                        new List<ProviderTypeInfo>
                                                {
                                                    new ProviderTypeInfo("array", "System.Array", 0, "", "", false),
                                                    new ProviderTypeInfo("bigint", "System.Int64", 1, "", "", false),
                                                    new ProviderTypeInfo("blob", "System.Byte[]", 2, "x'", "'", false),
                                                    new ProviderTypeInfo("char", "System.String", 4, "'", "'", true),
                                                    new ProviderTypeInfo("date", "System.DateTime", 5, "'", "'", false),
                                                    new ProviderTypeInfo("decimal", "System.Decimal", 6, "", "", false),
                                                    new ProviderTypeInfo("double precision", "System.Double", 7, "", "", false),
                                                    new ProviderTypeInfo("float", "System.Single", 8, "", "", false),
                                                    new ProviderTypeInfo("integer", "System.Int32", 10, "", "", false),
                                                    new ProviderTypeInfo("numeric", "System.Decimal", 11, "", "", false),
                                                    new ProviderTypeInfo("smallint", "System.Int16", 12, "", "", false),
                                                    new ProviderTypeInfo("blob sub_type 1", "System.String", 13, "'", "'", false),
                                                    new ProviderTypeInfo("time", "System.TimeSpan", 14, "'", "'", false),
                                                    new ProviderTypeInfo("timestamp", "System.DateTime", 15, "'", "'", false),
                                                    new ProviderTypeInfo("varchar", "System.String", 16, "'", "'", false)
                                                }
                                    },
                                    {
                                        ConnectionType.Informix,
                                        new List<ProviderTypeInfo>
                                            {
                                                new ProviderTypeInfo("Char", "System.String", 12, "'", "'", true),
                                                new ProviderTypeInfo("Date", "System.DateTime", 9, "'", "'", true),
                                                new ProviderTypeInfo("LongVarChar", "System.String", 14, "'", "'", false),
                                                new ProviderTypeInfo("Time", "System.TimeSpan", 10, "'", "'", true),
                                                new ProviderTypeInfo("Timestamp", "System.DateTime", 11, "'", "'", true),
                                                new ProviderTypeInfo("VarChar", "System.String", 13, "'", "'", false)
                                            }
                                    },
                                    {
                                        ConnectionType.MySQL,
                                        new List<ProviderTypeInfo>
                                            {
                                                new ProviderTypeInfo("Boolean", "System.Boolean", 3, "", "", true),
                                                new ProviderTypeInfo("Byte", "System.Byte", 2, "", "", true),
                                                new ProviderTypeInfo("Date", "System.DateTime", 5, "'", "'", true),
                                                new ProviderTypeInfo("DateTime", "System.DateTime", 6, "'", "'", true),
                                                new ProviderTypeInfo("Decimal", "System.Decimal", 7, "", "", true),
                                                new ProviderTypeInfo("Double", "System.Double", 8, "", "", true),
                                                new ProviderTypeInfo("Guid", "System.Guid", 13, "", "", true),
                                                new ProviderTypeInfo("Int16", "System.Int16", 10, "", "", true),
                                                new ProviderTypeInfo("Int32", "System.Int32", 11, "", "", true),
                                                new ProviderTypeInfo("Int64", "System.Int64", 12, "", "", true),
                                                new ProviderTypeInfo("Object", "System.Object", 13, "", "", true),
                                                new ProviderTypeInfo("SByte", "System.SByte", 14, "", "", true),
                                                new ProviderTypeInfo("Single", "System.Single", 15, "", "", true),
                                                new ProviderTypeInfo("String", "System.String", 16, "'", "'", false),
                                                new ProviderTypeInfo("Time", "System.TimeSpan", 17, "'", "'", true),
                                                new ProviderTypeInfo("UInt16", "System.UInt16", 18, "", "", true),
                                                new ProviderTypeInfo("UInt32", "System.UInt32", 19, "", "", true),
                                                new ProviderTypeInfo("UInt64", "System.UInt64", 20, "", "", true)
                                            }
                                    },
                                    {
                                        ConnectionType.Oracle,
                                        new List<ProviderTypeInfo>
                                            {
                                                new ProviderTypeInfo("BFILE", "System.Byte[]", 101, "", "", false),
                                                new ProviderTypeInfo("BINARY_DOUBLE", "System.Double", 132, "", "", true),
                                                new ProviderTypeInfo("BINARY_FLOAT", "System.Single", 133, "", "", true),
                                                new ProviderTypeInfo("BLOB", "System.Byte[]", 102, "", "", false),
                                                new ProviderTypeInfo("CHAR", "System.String", 104, "'", "'", true),
                                                new ProviderTypeInfo("CLOB", "System.String", 105, "'", "'", false),
                                                new ProviderTypeInfo("DATE", "System.DateTime", 106, "TO_DATE('", "','YYYY-MM-DD HH24:MI:SS')", true),
                                                new ProviderTypeInfo("FLOAT", "System.Decimal", 108, "", "", true),
                                                new ProviderTypeInfo("INTERVAL DAY TO SECOND", "System.TimeSpan", 114, "TO_DSINTERVAL('", "')", true),
                                                new ProviderTypeInfo("INTERVAL YEAR TO MONTH", "System.long", 115, "TO_YMINTERVAL('", "')", true),
                                                new ProviderTypeInfo("LONG", "System.String", 109, "'", "'", false),
                                                new ProviderTypeInfo("LONG RAW", "System.Byte[]", 110, "", "", false),
                                                new ProviderTypeInfo("NCHAR", "System.String", 117, "N'", "'", true),
                                                new ProviderTypeInfo("NCLOB", "System.String", 116, "N'", "'", false),
                                                new ProviderTypeInfo("NVARCHAR2", "System.String", 119, "N'", "'", false),
                                                new ProviderTypeInfo("NUMBER", "System.Decimal", 107, "", "", true),
                                                new ProviderTypeInfo("NUMBER(5)", "System.Int16", 111, "", "", true),
                                                new ProviderTypeInfo("NUMBER(9)", "System.Int32", 112, "", "", true),
                                                new ProviderTypeInfo("NUMBER(18)", "System.Int64", 113, "", "", true),
                                                new ProviderTypeInfo("RAW", "System.Byte[]", 120, "HEXTORAW('", "')", false),
                                                new ProviderTypeInfo("ROWID", "System.Decimal", 107, "'", "'", true),
                                                new ProviderTypeInfo("TIMESTAMP", "System.DateTime", 123, "TO_TIMESTAMP('", "','YYYY-MM-DD HH24:MI:SS.FF')", true),
                                                new ProviderTypeInfo("TIMESTAMP WITH LOCAL TIME ZONE", "System.DateTime", 124, "TO_TIMESTAMP_TZ('", "','YYYY-MM-DD HH24:MI:SS.FF')", true),
                                                new ProviderTypeInfo("TIMESTAMP WITH TIME ZONE", "System.DateTime", 125, "TO_TIMESTAMP_TZ('", "','YYYY-MM-DD HH24:MI:SS.FF TZH:TZM')", true),
                                                new ProviderTypeInfo("VARCHAR2", "System.String", 126, "'", "'", false),
                                                new ProviderTypeInfo("XMLTYPE", "System.String", 127, "XMLType('", "')", false)
                                            }
                                    },
                                    {
                                        ConnectionType.PostgreSQL,
                                        new List<ProviderTypeInfo>
                                            {
                                                new ProviderTypeInfo("varchar", "System.String", 0, "'", "'", false),
                                                new ProviderTypeInfo("char", "System.String", 0, "'", "'", true),
                                                new ProviderTypeInfo("text", "System.String", 0, "'", "'", false),
                                                new ProviderTypeInfo("int2", "System.Int16", 0, "", "", true),
                                                new ProviderTypeInfo("int4", "System.Int32", 0, "", "", true),
                                                new ProviderTypeInfo("int8", "System.Int64", 0, "", "", true),
                                                new ProviderTypeInfo("float4", "System.Single", 0, "", "", true),
                                                new ProviderTypeInfo("float8", "System.Double", 0, "", "", true),
                                                new ProviderTypeInfo("bytea", "System.Byte[]", 0, "", "", false),
                                                new ProviderTypeInfo("timestamp", "System.DateTime", 0, "'", "'", true),
                                                new ProviderTypeInfo("timestamptz", "System.DateTime", 0, "'", "'", true),
                                                new ProviderTypeInfo("date", "System.DateTime", 0, "'", "'", true),
                                                new ProviderTypeInfo("time", "System.DateTime", 0, "'", "'", true),
                                                new ProviderTypeInfo("timetz", "System.DateTime", 0, "'", "'", true),
                                                new ProviderTypeInfo("bool", "System.Boolean", 0, "", "", true),
                                                new ProviderTypeInfo("oid", "System.Int32", 0, "", "", true)
                                            }
                                    },
                                    {
                                        ConnectionType.SqlServer,
                                        new List<ProviderTypeInfo>
                                            {
                                                new ProviderTypeInfo("bigint", "System.Int64", 0, "", "", true),
                                                new ProviderTypeInfo("binary", "System.Byte[]", 1, "0x", "", true),
                                                new ProviderTypeInfo("bit", "System.Boolean", 2, "'", "'", true),
                                                new ProviderTypeInfo("char", "System.String", 3, "'", "'", true),
                                                new ProviderTypeInfo("date", "System.DateTime", 31, "{ts '", "'}", true),
                                                new ProviderTypeInfo("datetime", "System.DateTime", 4, "{ts '", "'}", true),
                                                new ProviderTypeInfo("datetime2", "System.DateTime", 33, "{ts '", "'}", false),
                                                new ProviderTypeInfo("datetimeoffset", "System.DateTimeOffset", 34, "{ts '", "'}", false),
                                                new ProviderTypeInfo("decimal", "System.Decimal", 5, "", "", true),
                                                new ProviderTypeInfo("float", "System.Double", 6, "", "", true),
                                                new ProviderTypeInfo("image", "System.Byte[]", 7, "0x", "", false),
                                                new ProviderTypeInfo("int", "System.Int32", 8, "", "", true),
                                                new ProviderTypeInfo("Microsoft.SqlServer.Types.SqlGeography, Microsoft.SqlServer.Types, Version=11.0.0.0, PublicKeyToken=89845dcd8080cc91",
                                                        "", 29, "", "", false),
                                                new ProviderTypeInfo("Microsoft.SqlServer.Types.SqlGeometry, Microsoft.SqlServer.Types, Version=11.0.0.0, PublicKeyToken=89845dcd8080cc91",
                                                        "", 29, "", "", false),
                                                new ProviderTypeInfo("Microsoft.SqlServer.Types.SqlHierarchyId, Microsoft.SqlServer.Types, Version=11.0.0.0, PublicKeyToken=89845dcd8080cc91",
                                                        "", 29, "", "", false),
                                                new ProviderTypeInfo("money", "System.Decimal", 9, "", "", true),
                                                new ProviderTypeInfo("nchar", "System.String", 10, "N'", "'", true),
                                                new ProviderTypeInfo("ntext", "System.String", 11, "N'", "'", false),
                                                new ProviderTypeInfo("nvarchar", "System.String", 12, "N'", "'", false),
                                                new ProviderTypeInfo("numeric", "System.Decimal", 5, "", "", true),
                                                new ProviderTypeInfo("real", "System.Single", 13, "", "", true),
                                                new ProviderTypeInfo("smalldatetime", "System.DateTime", 15, "{ts '", "'}", true),
                                                new ProviderTypeInfo("smallint", "System.Int16", 16, "", "", true),
                                                new ProviderTypeInfo("smallmoney", "System.Decimal", 17, "", "", true),
                                                new ProviderTypeInfo("sql_variant", "System.Object", 23, "", "", false),
                                                new ProviderTypeInfo("text", "System.String", 18, "'", "'", false),
                                                new ProviderTypeInfo("time", "System.TimeSpan", 32, "'", "'", false),
                                                new ProviderTypeInfo("timestamp", "System.Byte[]", 19, "0x", "", true),
                                                new ProviderTypeInfo("tinyint", "System.SByte", 20, "", "", true),
                                                new ProviderTypeInfo("uniqueidentifier", "System.Guid", 14, "'", "'", true),
                                                new ProviderTypeInfo("varbinary", "System.Byte[]", 21, "0x", "", false),
                                                new ProviderTypeInfo("varchar", "System.String", 22, "'", "'", false),
                                                new ProviderTypeInfo("xml", "System.String", 25, "", "", false)
                                            }
                                    }
                                };
        }

        #endregion Constructor...

        #region Properties...

        #region PrimaryPrefixColumn...

        /// <summary>Primary prefix column.</summary>
        public string PrimaryPrefixColumn
        {
            get
            {
                // Yields "LiteralPrefix", the first entry of _columnPrefixNames.
                // BuildDataTypeSchema uses it as a column name, so changing the list order renames
                // that column.
                return _columnPrefixNames.First();
            }
        }

        #endregion PrimaryPrefixColumn...

        #region PrimarySuffixColumn...

        /// <summary>Primary suffix column.</summary>
        public string PrimarySuffixColumn
        {
            get
            {
                // Yields "LiteralSuffix", the first entry of _columnSuffixNames, which is likewise
                // the suffix column name in tables from BuildDataTypeSchema.
                return _columnSuffixNames.First();
            }
        }

        #endregion PrimarySuffixColumn...

        #endregion Properties...

        #endregion Private Fields...

        #region Public Methods...

        #region Instance...

        /// <summary>
        /// Lazy&lt;T&gt; built with just a factory uses its thread-safe default mode. The factory
        /// runs once even under concurrent first access, so the large constructor table is built a
        /// single time, on the first read of Instance.
        /// </summary>
        private static readonly Lazy<ProviderDataTypesSingleton> LazyInstance = new Lazy<ProviderDataTypesSingleton>(() => new ProviderDataTypesSingleton());

        /// <summary>Gets the Singleton instance of the Provider Data Types.</summary>
        /// <remarks>Provider Data Types are not connection dependent.</remarks>
        /// <value>The instance.</value>
        public static ProviderDataTypesSingleton Instance
        {
            get
            {
                return LazyInstance.Value;
            }
        }

        #endregion Instance...

        /// <summary>Gets the data types schema.</summary>
        /// <param name="connectionType">Type of the connection.</param>
        /// <param name="dbConnection">The database connection.</param>
        /// <param name="exception">The exception.</param>
        /// <returns>Data Table of Data Types Schema, null if error.</returns>
        public DataTable GetDataTypesSchema(ConnectionType connectionType, DbConnection dbConnection, out Exception exception)
        {
            // Cleared up front, so every return leaves exception null unless
            // DoesSchemaCollectionExist sets it below.
            exception = null;
            // A null connection is reported and answered with null; the cache is not consulted
            // here, even if a table for this type is already stored.
            if (dbConnection == null)
            {
                _log.Assert("Missing DbConnection input parameter.");
                return null;
            }

            DataTable dataTypesSchema;

            // The lookup key mirrors StoreTypesSchema: OLEDB, ODBC and UDL are cached per
            // connection string, every other type per ConnectionType. This switch, the one after
            // the try block and the one in StoreTypesSchema must stay in step for a cached table
            // to be found again.
            switch (connectionType)
            {
                case ConnectionType.OLEDB:
                case ConnectionType.ODBC:
                case ConnectionType.UDL:
                    dataTypesSchema = FindTypesSchema(connectionType, dbConnection.ConnectionString);
                    break;

                default:
                    dataTypesSchema = FindTypesSchema(connectionType);
                    break;
            }

            // A cache hit returns the stored DataTable instance itself, so a caller that alters it
            // alters it for every later caller.
            if (dataTypesSchema != null)
                return dataTypesSchema;

            // Set only after Open succeeds. If Open throws, the flag stays false and the finally
            // block does not try to close the connection.
            var openedConnection = false;
            try
            {
                if (!dbConnection.IsOpen())
                {
                    dbConnection.Open();
                    openedConnection = true;
                }

                // check if DataTypes are valid in this connection
                if (!dbConnection.DoesSchemaCollectionExist(DbMetaDataCollectionNames.DataTypes, out exception))
                {
                    // Runs when the provider offers no DataTypes collection: a table is assembled
                    // from the built-in entries instead. BuildDataTypeSchema indexes _providerInfo
                    // directly, so a connection type without entries throws there and ends in the
                    // catch below with a null result.
                    dataTypesSchema = BuildDataTypeSchema(connectionType);
                    if (dataTypesSchema != null)
                    {
                        // Stored right away, together with the connection string. StoreTypesSchema
                        // uses that string only for OLEDB, ODBC and UDL and keys other types by
                        // ConnectionType.
                        StoreTypesSchema(connectionType, dataTypesSchema, dbConnection.ConnectionString);
                    }

                    // Returning from inside try still runs the finally block, so a connection
                    // opened above is closed before the table is handed back.
                    return dataTypesSchema;
                }

                // Fetched while the connection is open; caching happens after the finally block,
                // once the connection has been closed again.
                dataTypesSchema = dbConnection.GetSchema(DbMetaDataCollectionNames.DataTypes);
                if (dataTypesSchema == null)
                {
                    // A null schema counts as failure: nothing is cached, and an opened connection
                    // is still closed by the finally block.
                    _log.Assert("Unable to GetSchema(DataTypes).");
                    return null;
                }
            }
            catch (Exception exc)
            {
                // Any failure while opening or reading the schema, including the
                // KeyNotFoundException path above, is logged as a warning and gives null; it is
                // not copied into the exception out value.
                _log.Warning(exc.FlattenMessage());
                return null;
            }
            finally
            {
                // Closes only a connection this call opened, so a connection the caller passed in
                // already open stays open after the method returns.
                if (openedConnection && dbConnection != null)
                {
                    dbConnection.Close();
                }
            }

            // Same keying as the lookup at the top. If another thread stored a table for the same
            // key in the meantime, StoreTypesSchema keeps the earlier one, and this call still
            // returns its own freshly fetched table.
            switch (connectionType)
            {
                case ConnectionType.OLEDB:
                case ConnectionType.ODBC:
                case ConnectionType.UDL:
                    StoreTypesSchema(connectionType, dataTypesSchema, dbConnection.ConnectionString);
                    break;

                default:
                    StoreTypesSchema(connectionType, dataTypesSchema);
                    break;
            }

            return dataTypesSchema;
        }

        /// <summary>This method can be called w/o opening connection.</summary>
        /// <param name="connectionType">Type of the connection.</param>
        /// <param name="providerColumnType">Type of the provider column.</param>
        /// <param name="prefix">The prefix.</param>
        /// <param name="suffix">The suffix.</param>
        /// <param name="connectionString">The connection string.</param>
        /// <returns>
        ///   <c>true</c> if found, <c>false</c> otherwise.
        /// </returns>
        /// <remarks>IMPORTANT: insure this is called after other code has completed ConnectionFactory because OLEDB literal cannot be retrieved unless .ODBC or .UDL is already in-use.</remarks>
        public bool FindColumnPrefixSuffix(ConnectionType connectionType, int providerColumnType, out string prefix, out string suffix, string connectionString = null)
        {
            // step #1: get ProviderTypeInfo from dictionary
            var providerTypeInfo = FindProviderInfo(connectionType, providerColumnType);
            // The built-in table wins over any cached schema. Example: SqlServer with 31 finds the
            // "date" entry and yields "{ts '" and "'}". OLEDB with 204 takes the first match,
            // BigBinary, giving "0x" and an empty suffix.
            if (providerTypeInfo != null)
            {
                prefix = providerTypeInfo.LiteralPrefix;
                suffix = providerTypeInfo.LiteralSuffix;
                return true;
            }

            // step #2: get schema about column
            var dataRow = FindColumnSchema(connectionType, providerColumnType, connectionString);
            // This step only reads the caches and opens no connection. For types without a
            // built-in entry it finds a row only if GetDataTypesSchema already ran for this type
            // or connection string; otherwise single quotes are handed back along with false.
            if (dataRow == null)
            {
                prefix = "'";
                suffix = "'";
                return false;
            }

            // step #3: get prefix/suffix for column
            prefix = dataRow.GetColumnValue(_columnPrefixNames) as string;
            // Any value that is not a string becomes null through the as cast, and true is still
            // returned, so callers must accept null delimiters on this path.
            suffix = dataRow.GetColumnValue(_columnSuffixNames) as string;

            return true;
        }

        /// <summary>Finds the prefix/suffix for text file type.</summary>
        /// <param name="typeOfConnection">Type of the connection.</param>
        /// <param name="dotNetType">The dot net type.</param>
        /// <param name="prefix">The prefix.</param>
        /// <param name="suffix">The suffix.</param>
        /// <returns>
        ///   <c>true</c> if handled, <c>false</c> otherwise.
        /// </returns>
        public bool FindColumnPrefixSuffix(ConnectionType typeOfConnection, string dotNetType, out string prefix, out string suffix)
        {
            // Defaults to single quotes. They stay in place for string columns and are also what
            // the out values hold when false is returned for other connection types.
            prefix = "'";
            suffix = "'";

            switch (typeOfConnection)
            {
                case ConnectionType.TextFile:
                case ConnectionType.SAPIDocFile:
                    // CSV & XML may have non-string columns specified
                    // literal prefix and suffix are used, but not false declaration
                    if (dotNetType != typeof(string).FullName)
                    {
                        // Compared with the full name "System.String", so a short name such as
                        // "string", or a null dotNetType, counts as non-string and gets empty
                        // delimiters. Example: TextFile with "System.Int32" gives an empty prefix
                        // and suffix and returns true.
                        prefix = string.Empty;
                        suffix = string.Empty;
                    }
                    return true;

                // Connection types other than TextFile and SAPIDocFile are not handled here; false
                // marks that, and the quotes set above remain in the out values.
                default:
                    return false;
            }
        }

        /// <summary>Gets the column prefix suffix.</summary>
        /// <param name="connectionType">Type of the connection.</param>
        /// <param name="typeName">Name of the type.</param>
        /// <param name="prefix">The prefix.</param>
        /// <param name="suffix">The suffix.</param>
        /// <returns>
        ///   <c>true</c> if found, <c>false</c> otherwise.
        /// </returns>
        public bool GetColumnPrefixSuffix(ConnectionType connectionType, string typeName, out string prefix, out string suffix)
        {
            // Out values start empty, so every false return hands back empty strings rather than
            // the quotes FindColumnPrefixSuffix falls back to.
            prefix = "";
            suffix = "";
            // Connection types without a built-in entry, such as UDL or TextFile, are reported and
            // rejected; this method never consults cached schemas.
            if (!_providerInfo.ContainsKey(connectionType))
            {
                _log.Assert("Missing connection type.");
                return false;
            }

            var columnProviders = _providerInfo[connectionType];
            if (columnProviders == null)
            {
                return false;
            }

            // Exact, case-sensitive match on the type name. Oracle "DATE" gives "TO_DATE('" and
            // "','YYYY-MM-DD HH24:MI:SS')", while "date" is not found and returns false.
            var providerTypeInfo = columnProviders.FirstOrDefault(info => info.TypeName == typeName);
            if (providerTypeInfo == null)
            {
                _log.Assert("Missing type " + typeName);
                return false;
            }

            prefix = providerTypeInfo.LiteralPrefix;
            suffix = providerTypeInfo.LiteralSuffix;

            return true;
        }

        /// <summary>Gets the column prefix suffix via dot net type.</summary>
        /// <param name="connectionType">Type of the connection.</param>
        /// <param name="dotNetType">Type of the dot net.</param>
        /// <param name="prefix">The prefix.</param>
        /// <param name="suffix">The suffix.</param>
        /// <returns>
        ///   <c>true</c> if found, <c>false</c> otherwise.
        /// </returns>
        /// <remarks>Should not use ODBC because of no quotes for strings.</remarks>
        public bool GetColumnPrefixSuffixViaDotNetType(ConnectionType connectionType, string dotNetType, out string prefix, out string suffix)
        {
            // Empty out values on every false return, as in GetColumnPrefixSuffix.
            prefix = "";
            suffix = "";
            if (!_providerInfo.ContainsKey(connectionType))
            {
                _log.Assert("Missing connection type.");
                return false;
            }

            var columnProviders = _providerInfo[connectionType];
            if (columnProviders == null)
            {
                return false;
            }

            // FindAll is used because some database have duplicate types (e.g. Oracle)
            // and it's important that at least one of be used for prefix and suffix
            var providerTypeInfos = columnProviders.FindAll(providerTypeInfo => providerTypeInfo.DotNetType == dotNetType);
            // FindAll returns an empty list, not null, when nothing matches, so the Count test
            // decides. The .NET names must equal the table strings exactly, such as
            // "System.Int32".
            if (providerTypeInfos == null || providerTypeInfos.Count == 0)
            {
                _log.Assert("Missing .NET type " + dotNetType);
                return false;
            }

            // The first match in list order decides the result. Example: Oracle with
            // "System.String" matches CHAR first, so "'" and "'" are returned, even though NCHAR,
            // NCLOB and NVARCHAR2 carry "N'" and XMLTYPE carries "XMLType('".
            prefix = providerTypeInfos[0].LiteralPrefix;
            suffix = providerTypeInfos[0].LiteralSuffix;
            if (providerTypeInfos.Count == 1)
            {
                return true;
            }

            // verify all duplicates are the same as subsequent calls to this method
            foreach (var info in providerTypeInfos)
            {
                // Each disagreeing entry makes its own assertion call. In the Oracle string case
                // above that is four calls, for NCHAR, NCLOB, NVARCHAR2 and XMLTYPE. The method
                // still returns true with the first entry's delimiters.
                if (prefix != info.LiteralPrefix || suffix != info.LiteralSuffix)
                {
                    _log.Assert("Different prefix/suffix for .Net type " + dotNetType);
                }
            }

            return true;
        }

        /// <summary>
        /// Gets the set of unique prefixes and suffixes for a list of .NET types.
        /// </summary>
        /// <param name="connectionType">Type of the connection.</param>
        /// <param name="dotNetTypes">The dot net types (not removed if not found!).</param>
        /// <param name="prefixAndSuffix">The prefix and suffix.</param>
        /// <param name="connectionString">The connection string.</param>
        public bool GetPrefixSuffixSet(ConnectionType connectionType, List<string> dotNetTypes, List<Tuple<string, string>> prefixAndSuffix, string connectionString = null)
        {
            // Unknown and Premium are rejected outright, as are null lists. On this path the
            // result list is left untouched, because Clear runs only afterwards.
            if (connectionType == ConnectionType.Unknown
                || connectionType == ConnectionType.Premium
                || dotNetTypes == null
                || prefixAndSuffix == null)
            {
                _log.Assert("bad parameter");
                return false;
            }

            // The caller's list is emptied and refilled, so anything it held before the call is
            // lost.
            prefixAndSuffix.Clear();

            // Types with a built-in entry use only that table, and the cached schema is consulted
            // only for the other types; the two sources are never merged.
            if (_providerInfo.Keys.Contains(connectionType))
            {
                try
                {
                    // Where runs lazily: the filter executes inside the foreach below, so anything
                    // it throws surfaces within this try and is swallowed by the catch.
                    IEnumerable<ProviderTypeInfo> infos =
                        _providerInfo[connectionType].Where(info => dotNetTypes.Contains(info.DotNetType));

                    if (infos != null)
                    {
                        foreach (var info in infos)
                        {
                            // Pairs are kept unique by ordinal string equality, in first-seen
                            // table order, and an entry with an empty prefix and suffix is added
                            // like any other. Example: SqlServer with "System.Int32" and
                            // "System.String" yields ("'","'") from char, ("","") from int, then
                            // ("N'","'") from nchar. The later string entries and xml repeat
                            // existing pairs, so the result is three pairs and true.
                            if (!prefixAndSuffix
                                .Any(
                                    pair => pair.Item1 == info.LiteralPrefix && pair.Item2 == info.LiteralSuffix))
                            {
                                prefixAndSuffix.Add(new Tuple<string, string>(info.LiteralPrefix, info.LiteralSuffix));
                            }
                        }
                    }
                }
                catch
                {
                    // exception can occur if GetDataTypesToPlatform was not called
                }
            }
            else
            {
                // This path needs GetDataTypesSchema to have stored a table for this type or
                // connection string first. With nothing cached, FindColumnSchema returns null and
                // false comes back with the list empty.
                List<DataRow> dataRows = FindColumnSchema(connectionType, dotNetTypes, connectionString);
                if (dataRows == null || dataRows.Count == 0)
                {
                    return false;
                }

                try
                {
                    foreach (DataRow row in dataRows)
                    {
                        var prefix = row.GetColumnValue(_columnPrefixNames) as string;
                        var suffix = row.GetColumnValue(_columnSuffixNames) as string;
                        // Unlike the built-in path, rows whose prefix and suffix are both null or
                        // blank are skipped, so a type written bare adds no pair here. A row with
                        // only one side set still adds a pair, holding null on the other side.
                        if (!string.IsNullOrWhiteSpace(prefix) || !string.IsNullOrWhiteSpace(suffix))
                        {
                            if (
                                !prefixAndSuffix
                                     .Any(pair => pair.Item1 == prefix && pair.Item2 == suffix))
                            {
                                prefixAndSuffix.Add(new Tuple<string, string>(prefix, suffix));
                            }
                        }
                    }
                }
                catch
                {
                    // exception can occur if GetDataTypesToPlatform was not called
                }
            }

            // real prefix is empty string, but some connectionStrings returned a null, so assume otherwise
            return prefixAndSuffix.Count > 0;
        }

        /// <summary>This method is used when prefix/suffix are unknown (e.g. .NET framework)</summary>
        /// <param name="connectionType">Type of the connection.</param>
        /// <param name="providerDataType">Type of the provider data.</param>
        /// <returns><c>true</c> if fixed lenght type, otherwise <c>false</c>.</returns>
        public bool IsFixedLengthType(ConnectionType connectionType, int providerDataType)
        {
            // Every miss, whether an unknown connection type or an unknown number, answers false,
            // the same answer as a known variable-length type.
            if (!_providerInfo.ContainsKey(connectionType))
            {
                return false;
            }

            var columnProviders = _providerInfo[connectionType];
            if (columnProviders == null)
            {
                return false;
            }

            // First match by provider number. All PostgreSQL entries carry 0, so any PostgreSQL
            // query for 0 matches "varchar" and returns false. SqlServer with 0 finds "bigint" and
            // returns true.
            var providerTypeInfo = columnProviders.FirstOrDefault(info => info.ProviderDbType == providerDataType);
            if (providerTypeInfo == null)
            {
                return false;
            }

            return providerTypeInfo.IsFixedLength;
        }

        /// <summary>This method is used when prefix/suffix are unknown (e.g. .NET framework)</summary>
        /// <param name="connectionType">Type of the connection.</param>
        /// <param name="typeName">Name of the type.</param>
        /// <returns><c>true</c> if fixed lenght type, otherwise <c>false</c>.</returns>
        public bool IsFixedLengthType(ConnectionType connectionType, string typeName)
        {
            if (!_providerInfo.ContainsKey(connectionType))
            {
                return false;
            }

            var columnProviders = _providerInfo[connectionType];
            if (columnProviders == null)
            {
                return false;
            }

            // Exact, case-sensitive name match against the built-in table only. Example: Oracle
            // "NUMBER(9)" returns true, "VARCHAR2" returns false, and "varchar2" also returns
            // false because it is not found.
            var providerTypeInfo = columnProviders.FirstOrDefault(info => info.TypeName == typeName);
            if (providerTypeInfo == null)
            {
                return false;
            }

            return providerTypeInfo.IsFixedLength;
        }

        #endregion Public Methods...

        #region Private Methods...

        #region FindTypesSchema...

        /// <summary>
        /// Read-locked lookup in whichever cache matches the connection type; it never fetches from
        /// a connection. For OLEDB, ODBC and UDL a null connection string is treated as a miss
        /// before TryGetValue, which throws on a null key.
        /// </summary>
        private DataTable FindTypesSchema(ConnectionType connectionType, string connectionString = null)
        {
            DataTable dataTypesTable = null;

            // The lock is taken before try, so ExitReadLock in finally runs only once the lock is
            // actually held, and the returns inside try still release it.
            _collectionLock.EnterReadLock();
            try
            {
                switch (connectionType)
                {
                    case ConnectionType.OLEDB:
                    case ConnectionType.ODBC:
                    case ConnectionType.UDL:
                        // is each connection type's providerTypeInfo available?
                        if (connectionString != null && _dataTypesSchemaDictionaryByConnectionString.TryGetValue(connectionString, out dataTypesTable))
                            return dataTypesTable;
                        break;

                    default:
                        if (_dataTypesSchemaDictionary.TryGetValue(connectionType, out dataTypesTable))
                            return dataTypesTable;
                        break;
                }
            }
            finally
            {
                _collectionLock.ExitReadLock();
            }

            // Reached only on a miss, so this is null: TryGetValue sets its out value to null when
            // the key is absent, and the null connection string case never touches it.
            return dataTypesTable;
        }

        /// <summary>Stores the types schema for later retrieval.</summary>
        /// <param name="connectionType">Type of the connection.</param>
        /// <param name="dataTypesSchema">The data types schema.</param>
        /// <param name="connectionString">The connection string.</param>
        private void StoreTypesSchema(ConnectionType connectionType, DataTable dataTypesSchema, string connectionString = null)
        {
            // Same try/finally shape as FindTypesSchema, under the write lock, which waits until
            // no reader holds the lock.
            _collectionLock.EnterWriteLock();
            try
            {
                switch (connectionType)
                {
                    case ConnectionType.OLEDB:
                    case ConnectionType.ODBC:
                    case ConnectionType.UDL:
                        // The first stored table wins: an existing key is left alone, not
                        // replaced, so a schema cannot be refreshed through this method. OLEDB,
                        // ODBC and UDL need a non-null connection string here, since ContainsKey
                        // throws on a null key.
                        if (!_dataTypesSchemaDictionaryByConnectionString.ContainsKey(connectionString))
                        {
                            _dataTypesSchemaDictionaryByConnectionString.Add(connectionString, dataTypesSchema);
                        }

                        break;

                    default:
                        // Other types are keyed by ConnectionType alone, so every connection of
                        // that type shares one table, whatever its connection string.
                        if (!_dataTypesSchemaDictionary.ContainsKey(connectionType))
                        {
                            _dataTypesSchemaDictionary.Add(connectionType, dataTypesSchema);
                        }

                        break;
                }
            }
            finally
            {
                _collectionLock.ExitWriteLock();
            }
        }

        #endregion FindTypesSchema...

        #region FindColumnSchema...

        /// <summary>Finds column schema.</summary>
        /// <param name="connectionType">Type of the connection.</param>
        /// <param name="dotNetTypes">The dot net types.</param>
        /// <param name="connectionString">The connection string.</param>
        /// <returns>List of found data rows.</returns>
        private List<DataRow> FindColumnSchema(ConnectionType connectionType, List<string> dotNetTypes, string connectionString)
        {
            // Bad input returns null, which GetPrefixSuffixSet treats the same as an empty result.
            if (connectionType == ConnectionType.Unknown
                || connectionType == ConnectionType.Premium
                || dotNetTypes == null)
            {
                _log.Assert("bad parameter");
                return null;
            }

            DataTable dataTypesTable;
            switch (connectionType)
            {
                case ConnectionType.OLEDB:
                case ConnectionType.ODBC:
                case ConnectionType.UDL:
                    dataTypesTable = FindTypesSchema(connectionType, connectionString);
                    break;

                default:
                    dataTypesTable = FindTypesSchema(connectionType);
                    break;
            }

            // A table is scanned only if it has a ProviderDbType column, even though the match
            // below uses the .NET type column; a table without it returns null.
            if (dataTypesTable == null || !dataTypesTable.Columns.Contains(ProviderTypeColumnName))
            {
                return null;
            }

            var dataRows = new List<DataRow>();

            foreach (DataRow row in dataTypesTable.Rows)
            {
                // Rows are matched by exact .NET type name; rows without one, or whose value is
                // not a string, are skipped. Duplicate rows in the schema all land in the list,
                // and GetPrefixSuffixSet removes the repeated pairs.
                var dotNetType = row.GetColumnValue(_columnDotNetTypeNames) as string;
                if (dotNetType != null)
                {
                    if (dotNetTypes.Contains(dotNetType))
                    {
                        dataRows.Add(row);
                    }
                }
            }

            // May be an empty list; GetPrefixSuffixSet handles it like null.
            return dataRows;
        }

        /// <summary>
        /// Cache-only lookup of the schema row whose ProviderDbType equals the given number. It
        /// opens no connection and returns null on any miss.
        /// </summary>
        private DataRow FindColumnSchema(ConnectionType connectionType, int providerColumnType, string connectionString = null)
        {
            DataTable dataTypesTable;
            switch (connectionType)
            {
                case ConnectionType.OLEDB:
                case ConnectionType.ODBC:
                case ConnectionType.UDL:
                    dataTypesTable = FindTypesSchema(connectionType, connectionString);
                    break;

                default:
                    dataTypesTable = FindTypesSchema(connectionType);
                    break;
            }

            if (dataTypesTable == null || !dataTypesTable.Columns.Contains(ProviderTypeColumnName))
            {
                return null;
            }

            foreach (DataRow row in dataTypesTable.Rows)
            {
                // Null and DBNull are skipped before the unboxing cast, which requires the stored
                // value to be a boxed Int32; another numeric type in that column throws
                // InvalidCastException. The first matching row in table order wins.
                if (row[ProviderTypeColumnName] != null && row[ProviderTypeColumnName] != DBNull.Value && ((int)row[ProviderTypeColumnName]) == providerColumnType)
                {
                    return row;
                }
            }

            return null;
        }

        #endregion FindColumnSchema...

        #region FindProviderInfo...

        /// <summary>Finds the provider type info.</summary>
        /// <param name="connectionType">Type of the connection.</param>
        /// <param name="providerColumnType">Type of the provider column.</param>
        /// <returns>The provider type info, <c>null</c> if not found.</returns>
        private ProviderTypeInfo FindProviderInfo(ConnectionType connectionType, int providerColumnType)
        {
            // A connection type without built-in entries gives null rather than throwing.
            if (!_providerInfo.Keys.Contains(connectionType))
            {
                return null;
            }

            var columnProviders = _providerInfo[connectionType];
            if (columnProviders == null)
            {
                return null;
            }

            // Returns the first entry with the matching number, or null when none matches, which
            // sends FindColumnPrefixSuffix on to the schema cache.
            return columnProviders.FirstOrDefault(item => item.ProviderDbType == providerColumnType);
        }

        #endregion FindProviderInfo...

        #region BuildDataTypeSchema...

        /// <summary>
        /// Assembles a DataTypes-style table from the built-in entries when the provider exposes no
        /// DataTypes collection. The table has three string columns, named by DataTypeColumnName,
        /// PrimaryPrefixColumn and PrimarySuffixColumn, and one row per entry in list order.
        /// </summary>
        private DataTable BuildDataTypeSchema(ConnectionType connectionType)
        {
            if (connectionType != ConnectionType.PostgreSQL)
            {
                _log.Assert("Building schema for non-PostgreSQL");
            }

            IEnumerable<ProviderTypeInfo> columnTypeValues = null;
            // Direct indexing throws KeyNotFoundException for a type with no entry.
            // GetDataTypesSchema, the only caller, catches it and returns null.
            columnTypeValues = _providerInfo[connectionType];

            if (columnTypeValues == null || !columnTypeValues.Any())
            {
                return null;
            }

            var result = new DataTable();
            result.Columns.Add(new DataColumn(DataTypeColumnName, typeof(string)));
            result.Columns.Add(new DataColumn(PrimaryPrefixColumn, typeof(string)));
            result.Columns.Add(new DataColumn(PrimarySuffixColumn, typeof(string)));
            foreach (var info in columnTypeValues)
            {
                var row = result.NewRow();
                // The DataType column receives the database type name, such as "int4". The .NET
                // type, provider number and fixed-length flag are not copied into the table.
                row[DataTypeColumnName] = info.TypeName;
                row[PrimaryPrefixColumn] = info.LiteralPrefix;
                row[PrimarySuffixColumn] = info.LiteralSuffix;
                result.Rows.Add(row);
            }

            return result;
        }

        #endregion BuildDataTypeSchema...

        #region ProviderDataTypesSingleton...

        /// <summary>
        /// Because of Conditional("DEBUG"), calls to this method are kept only where the DEBUG
        /// symbol is defined; the attribute requires the void return it has.
        /// </summary>
        [Conditional("DEBUG")]
        private void PrintProviderTypeInfo(ConnectionType connectionType, DataTable dataTypesSchema)
        {
            if (dataTypesSchema == null)
            {
                return;
            }

            var allInfo = new Dictionary<string, ProviderTypeInfo>();
            foreach (DataRow row in dataTypesSchema.Rows)
            {
                _ = row;
            }

            // sort
            IEnumerable<ProviderTypeInfo> values = allInfo
                                                    .OrderBy(pair => pair.Key)
                                                    .Select(pair => pair.Value);

            foreach (var info in values)
            {
                _ = info;
            }
        }

        /// <summary>
        /// Also limited to DEBUG. It turns one schema row into a ProviderTypeInfo and adds it to
        /// columnTypeValues, keyed by database type name and marked fixed-length.
        /// </summary>
        [Conditional("DEBUG")]
        private void PrepareColumnInfo(ConnectionType connectionType, DataRow row, Dictionary<string, ProviderTypeInfo> columnTypeValues)
        {
            var prefix = row.GetColumnValue(_columnPrefixNames) as string;
            var suffix = row.GetColumnValue(_columnSuffixNames) as string;
            // Rows with neither prefix nor suffix are ignored, so types written bare never enter
            // the dictionary.
            if (string.IsNullOrWhiteSpace(prefix) && string.IsNullOrWhiteSpace(suffix))
            {
                return;
            }

            // check to see if this can be added
            var columnDatabaseType = row.GetColumnValue(_columnDatabaseTypeNames) as string;
            var dotNetType = row.GetColumnValue(_columnDotNetTypeNames) as string;
            // Unboxing cast: the provider type value must be a boxed Int32; null or another
            // numeric type throws before the name check below.
            var providerType = (int)row.GetColumnValue(_columnProviderTypeNames);
            if (string.IsNullOrWhiteSpace(columnDatabaseType))
            {
                return;
            }

            // skip types that previously occurred (some drivers contain duplicates)
            if (!columnTypeValues.Keys.Contains(columnDatabaseType))
            {
                // The first row seen for a name is kept, and later rows with that name are dropped
                // without comparing their delimiters.
                columnTypeValues.Add(columnDatabaseType, new ProviderTypeInfo(columnDatabaseType, dotNetType, providerType, prefix, suffix, true));
            }
        }

        #endregion ProviderDataTypesSingleton...

        #endregion Private Methods...
    }
}
