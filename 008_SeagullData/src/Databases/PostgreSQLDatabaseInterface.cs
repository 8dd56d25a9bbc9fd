/*
 * Adapts the shared SQL database layer to PostgreSQL through the Npgsql client. The constructor
 * sets the connection type, double-quote identifier quoting and the schema column that holds
 * provider types. The overrides return Npgsql connections, adapters and command builders built
 * from the full connection string. Database, host and port are read or written by parsing the
 * credential-free connection string again on each access, so no parsed copy is kept and each
 * setter writes the rebuilt string back. View lookup and login-failure detection turn schema
 * queries and exceptions into a map or a flag instead of throwing.
 */
namespace Seagull.Data.Databases
{
    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    using Npgsql;

    using Seagull.Data.Core;
    using Seagull.Framework.Extensions;
    using Seagull.Framework.Logging;
    using System.Data;

    public class PostgreSQLDatabaseInterface : SqlDatabaseInterface
    {
        #region Static Fields

        private static readonly Log _log = new Log();

        #endregion

        #region Constructors and Destructors

        public PostgreSQLDatabaseInterface(string connectionString, string credentials)
            : base(connectionString, credentials)
        {
            DatabaseType = ConnectionType.PostgreSQL;
            // Identifiers are wrapped in double quotes on both sides, as in "Orders".
            _fieldStartQuote = "\"";
            _fieldEndQuote = "\"";
            // Sets which column of the data types schema table holds the provider type.
            DataTypesSchemaProviderTypeColumnName = "ProviderDbType";
        }

        #endregion

        #region Public Properties

       
        public override LimitStyle RowLimitStyle
        {
            get
            {
                return LimitStyle.LimitN;
            }
        }

        public override bool IsDistinctKeywordSupported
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
                // The string is parsed again on every read, so the result always follows the
                // current credential-free connection string.
                var connectionStringBuilder = new NpgsqlConnectionStringBuilder(ConnectionStringWithoutCredentials);
                return connectionStringBuilder.Database;
            }
        }

        public override string ServerName
        {
            get
            {
                var connectionStringBuilder = new NpgsqlConnectionStringBuilder(ConnectionStringWithoutCredentials);
                return connectionStringBuilder.Host;
            }

            set
            {
                // Only ConnectionStringWithoutCredentials is rebuilt and stored back with the new
                // host; every other key it held is kept.
                var connectionStringBuilder = new NpgsqlConnectionStringBuilder(ConnectionStringWithoutCredentials);
                connectionStringBuilder.Host = value;
                ConnectionStringWithoutCredentials = connectionStringBuilder.ConnectionString;
            }
        }

        public int PortNumber
        {
            get
            {
                var connectionStringBuilder = new NpgsqlConnectionStringBuilder(ConnectionStringWithoutCredentials);
                // If the string names no port, the builder's own default is returned.
                return connectionStringBuilder.Port;
            }

            set
            {
                var connectionStringBuilder = new NpgsqlConnectionStringBuilder(ConnectionStringWithoutCredentials);
                connectionStringBuilder.Port = value;
                ConnectionStringWithoutCredentials = connectionStringBuilder.ConnectionString;
            }
        }

        public override bool IsPasswordSupported
        {
            get
            {
                return true;
            }
        }

        #endregion

        #region Public Methods and Operators

        public override DbCommandBuilder CreateDbCommandBuilder(DbDataAdapter dbDataAdapter)
        {
            // The as cast yields null for any adapter that is not an NpgsqlDataAdapter, so only
            // adapters made by CreateDbDataAdapter should be passed in.
            return new NpgsqlCommandBuilder(dbDataAdapter as NpgsqlDataAdapter);
        }

        public override DbDataAdapter CreateDbDataAdapter(string command, bool getSchemaOnly = default(bool))
        {
            // Each adapter gets the full connection string, credentials included, and builds its
            // own connection from it.
            return new NpgsqlDataAdapter(command, ConnectionString);
        }

        public override DbConnection CreateDbConnection()
        {
            return new NpgsqlConnection(ConnectionString);
        }

        public override JoinMethod GetJoinSupport(out Exception exception)
        {
            exception = null;
            // All four join kinds are reported as supported. Nothing is probed, so the out
            // exception is always null.
            return JoinMethod.Inner | JoinMethod.LeftOuter | JoinMethod.RightOuter | JoinMethod.FullOuter;
        }

        /// <summary>
        /// Maps each view name to its schema, using the Views schema collection limited to the
        /// connection's current database.
        /// </summary>
        public override Dictionary<string, string> GetViewMap(DbConnection dbConnection)
        {
            var viewMap = new Dictionary<string, string>();

            try
            {
                // The restriction array puts the database name first, so only views in the
                // database this connection is attached to are listed.
                var viewsDatatable = dbConnection.GetSchema("Views", new[] { dbConnection.Database });
                for (int i = 0; i < viewsDatatable.Rows.Count; ++i)
                {
                    DataRow row = viewsDatatable.Rows[i];
                    var tableName = (string)row["table_name"];
                    // When one view name appears in two schemas, the first row's schema is kept
                    // and later rows never overwrite it.
                    if (!viewMap.ContainsKey(tableName))
                    {
                        viewMap.Add(tableName, (string)row["table_schema"]);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and stored in ErrorMessage instead of being thrown, and any
                // views read before the failure are still returned.
                _log.Assert(ex.FlattenMessage());
                ErrorMessage = ex.Message;
            }

            // An empty map becomes null, so callers get null both when no views exist and when the
            // query failed before reading any row.
            return viewMap.Count > 0 ? viewMap : null;
        }

        public override bool IsLoginFailure(Exception ex)
        {
            // Delegates to the static check so that code without an instance applies the same
            // rule.
            return PostgreSQLDatabaseInterface.IsLoginFailureException(ex);
        }

        public override List<TableInfo> ReadTableNames(out string errorMessage)
        {
            errorMessage = String.Empty;
            _log.Assert("ReadTableNames is not implemented for PostgreSQL");
            return null;
        }

        #endregion

        /// <summary> Determines whether the exception is a login exception </summary>
        /// <param name="ex">exception instance</param>
        /// <returns>A value indicating whether the exception is a login failure exception</returns>
        public static bool IsLoginFailureException(Exception ex)
        {
            var npGex = ex as NpgsqlException;
            // This counts as a login failure only when the exception is an NpgsqlException with
            // the ErrorCode shown and also a PostgresException whose SqlState is one of the two
            // listed codes. For any other exception the null-conditional comparisons give null,
            // which matches neither code.
            if (npGex != null && npGex.ErrorCode == -2147467259 && ((npGex as PostgresException)?.SqlState == "28P01" || (npGex as PostgresException)?.SqlState == "28000"))
            {
                return true;
            }

            var argumentException = ex as ArgumentException;
            // An ArgumentException whose ParamName is UserName, compared without regard to case,
            // is also a login failure, so "username" matches.
            if (argumentException != null && String.Compare(argumentException.ParamName, "UserName", true) == 0)
            {
                return true;
            }

            // Any other exception is logged as a warning, together with the error code when it is
            // an Npgsql exception, and is reported as not a login failure.
            _log.Warning("PostgreSQLDatabaseInterface.IsLoginFailureException exception.Message = {0}", ex.Message);
            if (npGex != null)
            {
                _log.Warning("PostgreSQLDatabaseInterface.IsLoginFailureException exception.ErrorCode = {0}", npGex.ErrorCode);
            }
            return false;
        }
    }
}
