/*
 * Writes a connection file named Warehouse.xml into a temporary folder and sets
 * SEAGULL_LOCATION_DATABASE_CONNECTIONS to that folder. It then checks that a record set naming
 * "Warehouse", with an empty inline connections list, loads that file and reads the parts rows.
 * Naming "Missing" is expected to give DatabaseConnectionFileNotFound.
 */
using System;
using System.IO;
using Seagull.Data;
using Seagull.Data.Core;
using Xunit;
using static Seagull.Tests.Data.RecordSetTests;

namespace Seagull.Tests.Data
{
    /// <summary>Connections named by a record set: "@name" inline, or "name.xml" in the Database Connections folder.</summary>
    public class NamedConnectionTests
    {
        /// <summary>
        /// {0} takes the connection name. The template starts after the connections element, so
        /// callers prepend &lt;DatabaseSetup&gt; and &lt;DatabaseConnections /&gt;.
        /// </summary>
        private const string Select = "<RecordSets><RecordSet Name=\"Parts\" Connection=\"{0}\" Primary=\"true\"><SelectCommand>" +
            "SELECT \"part\" FROM \"named_parts\" ORDER BY \"part\"</SelectCommand></RecordSet></RecordSets></DatabaseSetup>";

        [Fact]
        public void LoadsConnectionFileFromTheFolderTheLocationSettingNames()
        {
            MakePgParts("named_parts");
            string folder = Path.Combine(Path.GetTempPath(), "seagull-connections-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // The user and password sit in this file's connection string rather than in a
            // Credentials attribute.
            File.WriteAllText(Path.Combine(folder, "Warehouse.xml"), "<DatabaseConnection Type=\"PostgreSQL\">" +
                $"Host={PgHost};Port={PgPort};Database={PgDatabase};User ID={PgUser};Password={PgPassword}</DatabaseConnection>");
            string xml = "<DatabaseSetup><DatabaseConnections />" + string.Format(Select, "Warehouse");
            Environment.SetEnvironmentVariable("SEAGULL_LOCATION_DATABASE_CONNECTIONS", folder);
            try
            {
                Assert.Equal(new[] { "bolt", "nut", "washer" }, Rows(new RecordSet(xml, new RecordSetOptions())));
                Assert.Equal(DatabaseErrorCode.DatabaseConnectionFileNotFound,
                    new RecordSet("<DatabaseSetup><DatabaseConnections />" + string.Format(Select, "Missing"), new RecordSetOptions()).ErrorCode);
            }
            finally
            {
                // Cleared in finally so that no later test looks for connection files in the
                // deleted folder.
                Environment.SetEnvironmentVariable("SEAGULL_LOCATION_DATABASE_CONNECTIONS", null);
                Directory.Delete(folder, true);
            }
        }
    }
}
