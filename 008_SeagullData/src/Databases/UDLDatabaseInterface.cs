/*
 * Describes a UDL connection. The name properties are always empty and their setters ignore input.
 * Passwords are unsupported and DISTINCT is reported as available, while connections, table
 * listing, row limits and join support come unchanged from the OLE DB base class.
 */
using Seagull.Data.Core;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlClient;

namespace Seagull.Data.Databases
{
    public class UDLDatabaseInterface : OleDbBaseDatabaseInterface
    {
        public UDLDatabaseInterface(string connectionString, string credentials)
            : base(connectionString, credentials)
        {
            DatabaseType = ConnectionType.UDL;
            GetIdentifierQuotes();
        }

        public override string DatabaseName
        {
            get { return string.Empty; }
        }

        public override string ServerName
        {
            get { return string.Empty; }
            set { }
        }

        public override string FileName
        {
            get { return string.Empty; }
            set { }
        }

        public override bool IsPasswordSupported
        {
            get { return false; }
        }

        public override bool IsDistinctKeywordSupported
        {
            get { return true; }
        }
    }
}
