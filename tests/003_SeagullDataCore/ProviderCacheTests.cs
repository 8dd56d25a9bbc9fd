/*
 * Checks the process-wide provider metadata singletons. PostgreSQL type and data-source schemas
 * are read once through a live connection and then served from cache, even through a connection
 * that cannot reach any server. Identifier quotes come from a command builder and are then cached
 * by connection type. Built-in type tables give literal prefixes, suffixes and fixed-length flags,
 * looked up by provider type name or by .NET type name. Because the caches are shared, the second
 * half of each test depends on the first half having filled them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Npgsql;
using Seagull.Data.Core;
using Xunit;

namespace Seagull.Tests.DataCore
{
    public class ProviderCacheTests
    {
        /// <summary>
        /// A connection string that is not expected to reach a server, so anything obtained through
        /// it must already be cached.
        /// </summary>
        private const string Unreachable = "Host=127.0.0.1;Port=1;User ID=x;Password=x;Database=x";

        [Fact]
        public void SchemasAreReadOnceFromTheServerAndThenCached()
        {
            Exception exception;
            DataTable types, information;
            using (var connection = new NpgsqlConnection(Pg.ConnectionString))
            {
                types = ProviderDataTypesSingleton.Instance.GetDataTypesSchema(ConnectionType.PostgreSQL, connection, out exception);
                // Reading the schema leaves the passed connection closed, as it was when passed
                // in.
                Assert.Equal(ConnectionState.Closed, connection.State);
                information = ProviderDataSourceInformationSingleton.Instance.GetDataSourceInformationSchema(ConnectionType.PostgreSQL, connection, out exception);
                // PostgreSQL reports all four join kinds, combined as bit flags.
                Assert.Equal(JoinMethod.Inner | JoinMethod.LeftOuter | JoinMethod.RightOuter | JoinMethod.FullOuter,
                    ProviderDataSourceInformationSingleton.Instance.GetJoinSupport(ConnectionType.PostgreSQL, connection, out exception));
                Assert.False(ProviderDataSourceInformationSingleton.Instance.OrderByColumnsInSelect(ConnectionType.PostgreSQL, connection, out exception));
            }
            // WhereClauseTests later picks rows from this same table by TypeName, so the text row
            // with its single-quote prefix matters there too.
            Assert.Contains(types.Rows.Cast<DataRow>(), row => (string)row["TypeName"] == "text" && (string)row["LiteralPrefix"] == "'");

            using (var unreachable = new NpgsqlConnection(Unreachable))
            {
                // Assert.Same requires the very same DataTable instance, proving nothing was
                // re-read through the dead connection.
                Assert.Same(types, ProviderDataTypesSingleton.Instance.GetDataTypesSchema(ConnectionType.PostgreSQL, unreachable, out exception));
                Assert.Same(information, ProviderDataSourceInformationSingleton.Instance.GetDataSourceInformationSchema(ConnectionType.PostgreSQL, unreachable, out exception));
                // No SQL Server schema is cached and none can be fetched here, so the result is
                // null. Join support then comes back as Inner alone.
                Assert.Null(ProviderDataSourceInformationSingleton.Instance.GetDataSourceInformationSchema(ConnectionType.SqlServer, unreachable, out exception));
                Assert.Equal(JoinMethod.Inner, ProviderDataSourceInformationSingleton.Instance.GetJoinSupport(ConnectionType.SqlServer, unreachable, out exception));
            }
        }

        [Fact]
        public void IdentifierQuotesComeFromTheCommandBuilderAndAreCached()
        {
            string begin, end;
            using (var connection = new NpgsqlConnection(Pg.ConnectionString))
            {
                // The command builder supplies the quote characters, and the call stores them for
                // PostgreSQL.
                ProviderIdentifierQuotesSingleton.GetQuotes(ConnectionType.PostgreSQL, connection, new NpgsqlCommandBuilder(), out begin, out end);
            }
            Assert.Equal("\"\"", begin + end);
            // Even a string that is not a connection string now succeeds, because the quotes are
            // found by connection type.
            Assert.True(ProviderIdentifierQuotesSingleton.GetQuotes(ConnectionType.PostgreSQL, "any", out begin, out end));
            Assert.Equal("\"\"", begin + end);
            // This call returns false for ODBC.
            Assert.False(ProviderIdentifierQuotesSingleton.GetQuotes(ConnectionType.ODBC, "DSN=none", out begin, out end));
        }

        /// <summary>
        /// Each expected value is prefix|suffix|fixed-length flag. "||False" marks a type the table
        /// does not know, for which GetColumnPrefixSuffix must also return false. Example: Oracle
        /// DATE wraps a value in TO_DATE(' and ','YYYY-MM-DD HH24:MI:SS').
        /// </summary>
        [Theory]
        [InlineData(ConnectionType.PostgreSQL, "varchar", "'|'|False")]
        [InlineData(ConnectionType.PostgreSQL, "char", "'|'|True")]
        [InlineData(ConnectionType.Oracle, "DATE", "TO_DATE('|','YYYY-MM-DD HH24:MI:SS')|True")]
        [InlineData(ConnectionType.SqlServer, "nvarchar", "N'|'|False")]
        [InlineData(ConnectionType.Firebird, "nosuchtype", "||False")]
        public void ProviderTypeTablesGiveLiteralQuotes(ConnectionType type, string typeName, string expected)
        {
            string prefix, suffix;
            bool found = ProviderDataTypesSingleton.Instance.GetColumnPrefixSuffix(type, typeName, out prefix, out suffix);

            // Found is expected true for every case except the unknown type.
            Assert.Equal(expected != "||False", found);
            Assert.Equal(expected, prefix + "|" + suffix + "|" + ProviderDataTypesSingleton.Instance.IsFixedLengthType(type, typeName));
        }

        [Fact]
        public void PrefixesAreFoundByDotNetType()
        {
            string prefix, suffix;
            // Receives one prefix/suffix pair per .NET type name, in the order the names are
            // given.
            var set = new List<Tuple<string, string>>();

            Assert.True(ProviderDataTypesSingleton.Instance.GetColumnPrefixSuffixViaDotNetType(ConnectionType.Oracle, "System.TimeSpan", out prefix, out suffix));
            Assert.Equal("TO_DSINTERVAL('')", prefix + suffix);
            // For PostgreSQL, String gets single quotes and Int32 gets none, so the joined pairs
            // are '' and an empty string.
            Assert.True(ProviderDataTypesSingleton.Instance.GetPrefixSuffixSet(ConnectionType.PostgreSQL, new List<string> { "System.String", "System.Int32" }, set));
            Assert.Equal(new[] { "''", "" }, set.Select(pair => pair.Item1 + pair.Item2));
            // TextFile knows Int32 and gives it no quotes, while MySQL reports false for the same
            // name.
            Assert.True(ProviderDataTypesSingleton.Instance.FindColumnPrefixSuffix(ConnectionType.TextFile, "System.Int32", out prefix, out suffix));
            Assert.Equal("", prefix + suffix);
            Assert.False(ProviderDataTypesSingleton.Instance.FindColumnPrefixSuffix(ConnectionType.MySQL, "System.Int32", out prefix, out suffix));
        }
    }
}
