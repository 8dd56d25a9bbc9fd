/*
 * Reads one setup document and checks each lookup helper on DatabaseSetupData. These cover the
 * primary record set, the joins of a multi-record set, nested record sets found by name or by
 * predicate, aliases, provider parameters and the last-known schema. In the Xml constant, both
 * plain record sets sit inside the primary MultiRecordSet's own RecordSets. The lookups by name
 * and by connection therefore have to search that nested level.
 */
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Seagull.Data.Core;
using Seagull.Data.XmlSerialization;
using Seagull.Data.XmlSerialization.XmlSerializationUtility;
using Xunit;

namespace Seagull.Tests.Data
{
    /// <summary>The database setup XML: read into DatabaseSetupData, found through, written back unchanged.</summary>
    public class SetupXmlTests
    {
        /// <summary>
        /// The Credentials attribute is checked later to survive serialization unchanged.
        /// </summary>
        private const string Xml = "<DatabaseSetup><DatabaseConnections>" +
            "<DatabaseConnection Name=\"@Pg\" Type=\"PostgreSQL\" Credentials=\"secret\">Host=db</DatabaseConnection>" +
            "<DatabaseConnection Name=\"@Text\" Type=\"TextFile\">PathName=/tmp/parts.csv</DatabaseConnection>" +
            "</DatabaseConnections><RecordSets><MultiRecordSet Name=\"All\" Primary=\"true\">" +
            "<Join Type=\"LeftOuter\">[Parts].[parts].[customer] = [Customers].[customers.csv].[code]</Join><RecordSets>" +
            "<RecordSet Name=\"Parts\" Connection=\"@Pg\"><SelectCommand Custom=\"true\">SELECT * FROM parts</SelectCommand>" +
            "<Aliases><Alias Name=\"Item\" Type=\"Field\" Target=\"[parts].[part]\" /></Aliases></RecordSet>" +
            "<RecordSet Name=\"Customers\" Connection=\"@Text\"><SelectCommand ProviderParameters=\"Delimiter=;\">SELECT [code] FROM [customers.csv]</SelectCommand>" +
            "<LastKnownSchema><Field Name=\"code\" Type=\"IntString\" /></LastKnownSchema></RecordSet>" +
            "</RecordSets></MultiRecordSet></RecordSets></DatabaseSetup>";

        /// <summary>
        /// Serializing through a StringWriter returns the text itself, so two passes can be
        /// compared string for string.
        /// </summary>
        private static string Write(DatabaseSetupData data)
        {
            var writer = new StringWriter();
            new XmlSerializer(typeof(DatabaseSetupData)).Serialize(writer, data);
            return writer.ToString();
        }

        [Fact]
        public void ReadsFindsAndWritesBackTheSetup()
        {
            var serializer = new XmlSerializer(typeof(DatabaseSetupData));
            var data = (DatabaseSetupData)serializer.Deserialize(new StringReader(Xml));

            Assert.Equal("PostgreSQL TextFile", string.Join(" ", data.DatabaseConnections.Select(connection => connection.Type)));
            // The element marked Primary="true" is the MultiRecordSet, hence the cast.
            var all = (MultiRecordSetData)data.GetPrimaryRecordSetData();
            Assert.Equal(JoinMethod.LeftOuter, all.GetJoinDatas().Single().Type);
            Assert.Equal(AliasType.Field, data.FindRecordSet("Parts").Aliases.Single().Type);
            // Only Customers uses the "@Text" connection, so the predicate picks exactly that
            // record set.
            RecordSetData customers = data.RecordSets.FindRecordSet(recordSet => recordSet.Connection == "@Text");
            Assert.Equal("Delimiter=;", customers.SelectCommand.ProviderParameters);
            Assert.Equal("code:IntString", string.Join(" ", customers.LastKnownSchemaFieldList.Select(field => field.Name + ":" + field.Type)));

            string written = Write(data);
            // The rewritten output is compared with the first output, not with Xml. XmlSerializer
            // adds an XML declaration and namespace attributes, so only stability after one pass
            // can be checked.
            Assert.Equal(written, Write((DatabaseSetupData)serializer.Deserialize(new StringReader(written))));
            Assert.Contains("Credentials=\"secret\"", written);
        }
    }
}
