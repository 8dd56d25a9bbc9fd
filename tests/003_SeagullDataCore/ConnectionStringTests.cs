/*
 * Checks how DatabaseUtility takes credentials out of connection strings into an encrypted string
 * and puts them back for several providers. One test connects to a live PostgreSQL database with
 * the restored string. Another checks the credential cache's case-insensitive keys and copying.
 */
using Npgsql;
using Seagull.Data.Core;
using Xunit;

namespace Seagull.Tests.DataCore
{
    public class ConnectionStringTests
    {
        [Fact]
        public void EncryptedCredentialsComeBackAndConnect()
        {
            // Both are passed by ref: the connection string is replaced by its stripped form and
            // credentials receives the encrypted text.
            string connectionString = Pg.ConnectionString, credentials = null;

            Assert.True(DatabaseUtility.GetConnectionStringWithEncryptedCredentials(ConnectionType.PostgreSQL, ref connectionString, ref credentials));
            Assert.False(DatabaseUtility.DoesConnectionStringContainCredentials(ConnectionType.PostgreSQL, connectionString));
            // The encrypted credentials must not carry the plain password.
            Assert.DoesNotContain(Settings.Get("SEAGULL_PG_PASSWORD", "seagull"), credentials);

            string full = DatabaseUtility.GetConnectionStringWithUsernameAndPassword(ConnectionType.PostgreSQL, connectionString, credentials);
            Assert.True(DatabaseUtility.DoesConnectionStringContainCredentials(ConnectionType.PostgreSQL, full));
            using (var connection = new NpgsqlConnection(full))
            {
                connection.Open();
                // SELECT 1 succeeding shows the restored user name and password are accepted by
                // the server.
                Assert.Equal(1, Pg.Execute(connection, "SELECT 1"));
            }
        }

        /// <summary>
        /// Stripping lower-cases the remaining key names. Restoring keeps the ODBC and MySQL
        /// credential keys as written. The Access password key comes back lower-cased with its
        /// value quoted, while the ODBC value "p w" stays unquoted.
        /// </summary>
        [Theory]
        [InlineData(ConnectionType.ODBC, "DSN=inv;UID=u;PWD=p w", "dsn=inv", "dsn=inv;UID=u;PWD=p w")]
        [InlineData(ConnectionType.MySQL, "Server=h;user=u;Password=p", "server=h", "server=h;user=u;Password=p")]
        [InlineData(ConnectionType.Access, "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=a.mdb;Jet OLEDB:Database Password=pw",
            "provider=Microsoft.Jet.OLEDB.4.0;data source=a.mdb", "provider=Microsoft.Jet.OLEDB.4.0;data source=a.mdb;jet oledb:database password=\"pw\"")]
        public void StripsAndAddsEachProvidersKeys(ConnectionType type, string connectionString, string stripped, string restored)
        {
            string credentials = null;

            Assert.Equal(stripped, DatabaseUtility.GetConnectionStringWithoutCredentials(type, connectionString));
            // The call rewrites connectionString to the stripped form, matching what
            // GetConnectionStringWithoutCredentials gave.
            Assert.True(DatabaseUtility.GetConnectionStringWithEncryptedCredentials(type, ref connectionString, ref credentials));
            Assert.Equal(stripped, connectionString);
            Assert.Equal(restored, DatabaseUtility.GetConnectionStringWithUsernameAndPassword(type, connectionString, credentials));
        }

        [Fact]
        public void NothingToEncryptLeavesTheStringsAlone()
        {
            string connectionString = "Host=h;Database=d", credentials = null, file = "c:\\a.csv";

            // False when there is nothing to take out: no credentials in the string, or a text
            // file path.
            Assert.False(DatabaseUtility.GetConnectionStringWithEncryptedCredentials(ConnectionType.PostgreSQL, ref connectionString, ref credentials));
            Assert.False(DatabaseUtility.GetConnectionStringWithEncryptedCredentials(ConnectionType.TextFile, ref file, ref credentials));
            Assert.Equal("Host=h;Database=d", connectionString);
            Assert.Null(credentials);
            // Null credentials add nothing back.
            Assert.Equal("Host=h;Database=d", DatabaseUtility.GetConnectionStringWithUsernameAndPassword(ConnectionType.PostgreSQL, connectionString, null));
            Assert.Equal("", DatabaseUtility.EncryptCredentials(null, ""));
        }

        [Fact]
        public void CredentialCacheIgnoresCaseAndCopies()
        {
            var cache = DatabaseCredentialCacheSingleton.Instance;
            string credentials;
            cache.SetCredentials("Host=A;Database=d", "secret");

            // The lookup matches although key and value case differ ("A" vs "a", "d" vs "D").
            Assert.True(cache.GetCredentials("host=a;database=D", out credentials));
            Assert.Equal("secret", credentials);
            cache.CopyCredentials("Host=A;Database=d", "Host=B;Database=d");
            // The credentials were copied under the new string, so removing the old entry leaves
            // them reachable through Host=B.
            cache.Remove("Host=A;Database=d");
            Assert.False(cache.GetCredentials("Host=A;Database=d", out credentials));
            Assert.True(cache.GetCredentials("Host=B;Database=d", out credentials));
            Assert.Equal("secret", credentials);
        }
    }
}
