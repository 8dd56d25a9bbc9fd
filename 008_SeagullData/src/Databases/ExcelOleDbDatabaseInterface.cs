/*
 * Describes an Excel workbook reached through the OLE DB base class. It marks the connection type
 * as Excel, quotes field names with backticks, and treats the "Data Source" entry of the
 * credential-free connection string as the workbook file. Server names, passwords and
 * login-failure detection are switched off. DISTINCT and TOP-N row limits are reported as
 * available, and connections are never shared.
 */
using Seagull.Data.Core;
using System;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlClient;

namespace Seagull.Data.Databases
{
    public class ExcelOleDbDatabaseInterface : OleDbBaseDatabaseInterface
    {
        public ExcelOleDbDatabaseInterface(string connectionString, string credentials)
            : base(connectionString, credentials)
        {
            DatabaseType = ConnectionType.Excel;
            // Set Excel properties here such as querying settings
            _fieldStartQuote = "`";
            _fieldEndQuote = "`";
        }

        public override bool IsLoginFailure(Exception ex)
        {
            return false;
        }

        public override string ServerName
        {
            // Always empty, and the setter discards its value, so the workbook location can only
            // be changed through FileName.
            get { return ""; }
            set { }
        }

        public override string FileName
        {
            get 
            {
                var connectionBuilder = new DbConnectionStringBuilder();
                connectionBuilder.ConnectionString = this.ConnectionStringWithoutCredentials;

                object excelFileName;
                // A connection string without a Data Source key yields an empty file name rather
                // than an error.
                if (!connectionBuilder.TryGetValue("Data Source", out excelFileName))
                    return "";

                return (string) excelFileName;
            }
            set 
            {
                var connectionBuilder = new DbConnectionStringBuilder();
                connectionBuilder.ConnectionString = this.ConnectionStringWithoutCredentials;
                // Writes the new path back into ConnectionStringWithoutCredentials. Other
                // key/value pairs survive the round trip through the builder.
                connectionBuilder["Data Source"] = value;
                this.ConnectionStringWithoutCredentials = connectionBuilder.ToString();
            }
        }

        public override bool IsPasswordSupported
        {
            get { return false; }
        }

        public override bool IsDistinctKeywordSupported
        {
            get { return true; }
        }

        public override LimitStyle RowLimitStyle
        {
            get { return LimitStyle.TopN; }
        }

        public override bool IsShareable()
        {
            // We can't share Excel connections because they don't support multiple clients
            //
            return false;
        }
    }
}
