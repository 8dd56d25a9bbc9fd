/*
 * Creates the concrete database interface for a connection type, and keeps two obsolete classes,
 * one pairing a connection key with a credential string and one empty. The ConnectionType overload
 * maps each handled type to its interface class, passing the connection string and, where the
 * constructor takes one, null credentials. ODBC and unhandled types return null, with a warning
 * logged for ODBC every time and for other types only when selectCommandData is null. The
 * BaseDatabaseConnectionParameters overload derives a connection string, looks up a credential
 * string, then calls the ConnectionType overload with no selectCommandData. Callers must handle a
 * null result from either overload.
 */
using System;
using System.Data.Common;
using System.Security;
using Seagull.Data.Core;
using Seagull.Data.Databases;
using Seagull.Data.Dialogs;
using Seagull.Data.XmlSerialization;
using Seagull.Framework.Extensions;
using Seagull.Framework.Logging;
using Seagull.Framework.Resources;
using DatabaseInterface = Seagull.Data.Databases.DatabaseInterface;
using ResourceStrings = Seagull.Data.Databases.ResourceStrings;
using Seagull.Data.SapIDocFileClient;


namespace Seagull.Data.Databases
{
    [Obsolete("Not used anymore.  Will go away eventually.")]
    public class ConnectionCredentialSet
    {
        [Obsolete("Not used anymore.  Will go away eventually.")]
        public ConnectionCredentialSet()
        {
        }

        /// <summary>
        /// Sets both properties at once; this constructor has no attribute of its own, but the
        /// class-level obsolete attribute still applies to it.
        /// </summary>
        public ConnectionCredentialSet(string connectionKey, string credentialString)
        {
            ConnectionKey = connectionKey;
            CredentialString = credentialString;
        }

        public string ConnectionKey
        {
            get;
            set;
        }

        public string CredentialString
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Has no members beyond its obsolete parameterless constructor.
    /// </summary>
    [Obsolete("Not used anymore.  Will go away eventually.")]
    public class CredentialsProvider
    {
        [Obsolete("Not used anymore.  Will go away eventually.")]
        public CredentialsProvider()
        {
        }
    }
}

namespace Seagull.Data
{
    /// <summary>
    /// Defines the set of methods used to create a new DatabaseInterface derived object.
    /// </summary>

    public class DatabaseInterfaceFactory
    {
        #region Public Static Methods

        #region DatabaseInterfaceFactory.CreateDatabaseInterface() Method Overloads

        #region (object) Method Overload

        /// <summary>
        /// Creates a new DatabaseInterface instance.
        /// </summary>
        /// <param name="connectionType">
        /// The type of database to connect to.
        /// </param>
        /// <param name="connectionString">
        /// The connection string for the database.
        /// </param>
        /// <param name="selectCommandData">
        /// A SelectCommandData that contains all information needed for building a query.
        /// </param>
        /// <returns>
        /// A valid DatabaseInterface object.
        /// </returns>
        public static DatabaseInterface CreateDatabaseInterface(ConnectionType connectionType, string connectionString, SelectCommandData selectCommandData)
        {
            // Each case either assigns this and breaks or returns null directly; unmatched types
            // also leave it null.
            DatabaseInterface databaseInterface;

            switch (connectionType)
            {
                #region MS Access

                case ConnectionType.MicrosoftJetAccess:
                    databaseInterface = new JetAccessDatabaseInterface(connectionString, null);
                    break;

                #endregion


                #region MS SQL Server

                case ConnectionType.MicrosoftSqlServer:
                    databaseInterface = new SqlServerDatabaseInterface(connectionString, null);
                    break;

                #endregion


                #region ODBC


                // ODBC returns null whatever selectCommandData holds, after logging the
                // unsupported-connection warning with ODBC as the source.
                case ConnectionType.Odbc:

                    // Currently only MS Access and SQL Server are supported
                    // through ODBC.

                    Log.LogWarning(ResourceStrings.ConnectionUnsupportedWarning(),                                   // msg
                                              ConnectionType.Odbc.ToString(),                                       // source
                                              "(unnumbered)",                                                       // source location
                                              Log.CreateCallStack(1));                                              // call stack

                    return null;

                #endregion


                #region Oracle RDBMS

                case ConnectionType.Oracle:
                    databaseInterface = new Oracle11GDatabaseInterface(connectionString, null);
                    break;

                #endregion

                #region SAP IDoc File Client
                case ConnectionType.SAPIDocFileClientConnectionType:
                    databaseInterface = new SAPIDocDataClientInterface(connectionString, null);
                    break;
                #endregion

                #region MySQL
                // The MySQL, text file client and PostgreSQL constructors take only the connection
                // string, with no credentials argument.
                case ConnectionType.MySql:
                    databaseInterface = new MySqlDatabaseInterface(connectionString);

                     break;
                #endregion

                #region Text File Client
                case ConnectionType.TextFileClient:
                     databaseInterface = new TextFileClientDatabaseInterface(connectionString);

                     break;
                #endregion

                #region Postgre SQL
                    
                case ConnectionType.PostgreSQL:
                    databaseInterface = new PostgreSQLDatabaseInterface(connectionString);

                    break;
                #endregion

                #region IBM DB2 

                // DB2 and Informix share the IBMDatabaseInterface base, and both report themselves
                // installed only when its IBM data server driver check passes.
                case ConnectionType.DB2:
                    databaseInterface = new DB2DatabaseInterface(connectionString, null);

                    break;

                #endregion

                #region IBM Informix

                case ConnectionType.Informix:
                    databaseInterface = new InformixDatabaseInterface(connectionString, null);

                    break;

                #endregion

                #region Firebird

                case ConnectionType.Firebird:
                    databaseInterface = new FirebirdDatabaseInterface(connectionString, null);

                    break;

                #endregion 


                // selectCommandData is only tested for null: when it is null the unsupported type
                // is logged and null returned, and when it is set null is returned without a log
                // entry.
                default:
                    // ORA, ODBC, DB2, OLEDB and any non-supported connections
                    // must use selectStatement to create connection

                    if (null == selectCommandData)
                    {
                        Log.LogWarning(ResourceStrings.ConnectionUnsupportedWarning(),                                 // message
                                                    connectionType.ToString(),						                       // source image stream id
                                                    "(unnumbered)",                                                     // source location
                                                    Log.CreateCallStack(1));                                            // call stack

                        return null;
                    }

                    databaseInterface = null;

                    break;
            } // switch

            // Non-null only for the explicitly handled types above.
            return databaseInterface;
        }
        #endregion


        #region (BaseDatabaseConnectionParameters) Method Overload

        /// <summary>
        /// Creates a new DatabaseInterface instance.
        /// </summary>
        /// <param name="baseDatabaseConnectionParameters">
        /// The parameters that contain all the information needed to connect to a database.
        /// </param>
        /// <returns>
        /// A valid DatabaseInterface object.
        /// </returns>
        public static DatabaseInterface CreateDatabaseInterface(BaseDatabaseConnectionParameters baseDatabaseConnectionParameters)
        {
            // A null parameter set yields null instead of an exception.
            if (null == baseDatabaseConnectionParameters)
            {
                return null;
            }

            string conditionalConnectionString;

            // If building the complete connection string throws ArgumentException, the version
            // without the password is used instead, so an interface can still be created.
            try
            {
                conditionalConnectionString = baseDatabaseConnectionParameters.CompleteConnectionString;
            }
            catch (ArgumentException)
            {
                conditionalConnectionString = baseDatabaseConnectionParameters.CompleteConnectionStringWithoutPassword;
            }

            // An empty or missing connection string ends here with null, before any credential
            // lookup.
            if (String.IsNullOrEmpty(conditionalConnectionString))
            {
                return null;
            }

            string credentialString;

            // Lookup order is the CredentialString of the ConnectionInfo loaded from the plain
            // ConnectionString, then the parameters' own CredentialString when that is null or
            // loading throws ConfigurationException; other exception types reach the caller.
            try
            {
                // also, CredentialsDialogs.SetDatabaseParameters() already calls this
                ConnectionInfo connectionInfo = ConnectionInfo.Load(baseDatabaseConnectionParameters.ConnectionString);

                credentialString = (connectionInfo == null)
                                        ? null
                                        : connectionInfo.CredentialString;

                if (null == credentialString)
                {
                    credentialString = baseDatabaseConnectionParameters.CredentialString;
                }
            }
            catch (ConfigurationException)
            {
                credentialString = baseDatabaseConnectionParameters.CredentialString;
            }

            // The type comes straight from the parameters and selectCommandData is null, so an
            // unhandled type returns null with a logged warning.
            return CreateDatabaseInterface(baseDatabaseConnectionParameters.ConnectionType, 
                                                conditionalConnectionString,
                                                null);
        }

        #endregion

        #endregion // DatabaseInterfaceFactory.CreateDatabaseInterface() Method Overloads

        #endregion Public Static Methods
    }
} // namespace
