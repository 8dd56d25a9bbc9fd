/*
 * Checks that a fixed-width IDoc file can be queried with SQL. Control records appear as table
 * EDI_DC40, and each segment name appears as a table of its own. WriteIDocFile writes the file to
 * the shared temp folder through TextFileClientTests.WriteFile, and Fill runs a SELECT through
 * SAPIDocFileDbDataAdapter. The record-set test goes through setup XML by way of
 * TextFileClientTests.ReadRecordSet. Provider parameters of the form
 * "Segment=...;Fields=name:width,..." split one segment's data area into named columns.
 */
using System.Data;
using System.Linq;
using Seagull.Data.SAPIDocFileClient;
using Xunit;

namespace Seagull.Tests.Data
{
    public class SAPIDocFileClientTests
    {
        /// <summary>A control record: TABNAM, MANDT, DOCNUM, ... IDOCTYP at 39, MESTYP at 99, fixed width.</summary>
        private static string Control(string docnum, string mestyp)
        {
            // The prefix is padded to 39 characters so IDOCTYP starts there. "MATMAS05" is then
            // padded to 60, which puts MESTYP at 39 + 60 = 99.
            return ("EDI_DC40".PadRight(10) + "100" + docnum + "740 30").PadRight(39) + "MATMAS05".PadRight(60) + mestyp;
        }

        private static string Segment(string name, string docnum, string segnum, string data)
        {
            // The fields follow the column order that SELECT * reports: name padded to 30, MANDT
            // "100", a 16-digit DOCNUM, a 6-digit SEGNUM, PSGNUM "000000", HLEVEL "02", then the
            // data area.
            return name.PadRight(30) + "100" + docnum + segnum + "000000" + "02" + data;
        }

        /// <summary>Two IDocs, each with a material segment (MATNR 18, MTART 4) and a text segment.</summary>
        internal static string WriteIDocFile()
        {
            // The empty last element plus the appended CRLF make the file end with a blank line.
            // The second IDoc has no text segment, so E2MAKTM001 holds a single row.
            return TextFileClientTests.WriteFile("matmas.idoc", string.Join("\r\n",
                Control("0000000000000001", "MATMAS"),
                Segment("E2MARAM005", "0000000000000001", "000001", "PUMP-100".PadRight(18) + "FERT"),
                Segment("E2MAKTM001", "0000000000000001", "000002", "EPump"),
                Control("0000000000000002", "MATMAS"),
                Segment("E2MARAM005", "0000000000000002", "000001", "VALVE-7".PadRight(18) + "HALB"),
                "") + "\r\n");
        }

        private static DataTable Fill(string command, string providerParams)
        {
            var adapter = new SAPIDocFileDbDataAdapter("IDocFilePathName=" + WriteIDocFile(), command, providerParams, false);
            // Construction problems are reported through ErrorMessage rather than thrown, as the
            // "PathName=x" case below shows.
            Assert.Null(adapter.ErrorMessage);
            var dataSet = new DataSet();
            adapter.Fill(dataSet);
            return dataSet.Tables[0];
        }

        [Fact]
        public void ReadsControlRecordsAndSegmentsIntoTables()
        {
            // Descending DOCNUM reverses the file order, so IDoc 2 comes first.
            DataTable control = Fill("SELECT [DOCNUM], [IDOCTYP], [MESTYP] FROM [EDI_DC40] ORDER BY [DOCNUM] DESC", null);
            Assert.Equal(new[] { "0000000000000002|MATMAS05|MATMAS", "0000000000000001|MATMAS05|MATMAS" },
                control.Rows.Cast<DataRow>().Select(row => string.Join("|", row.ItemArray)));

            // Without Fields parameters, a segment keeps its raw layout and SDATA holds the whole
            // data area.
            DataTable texts = Fill("SELECT * FROM [E2MAKTM001]", null);
            Assert.Equal("SEGNAM MANDT DOCNUM SEGNUM PSGNUM HLEVEL SDATA", string.Join(" ", texts.Columns.Cast<DataColumn>().Select(column => column.ColumnName)));
            Assert.Equal("EPump", texts.Rows[0]["SDATA"]);
        }

        [Fact]
        public void RecordSetReadsIDocSegmentRowsFromSetupXml()
        {
            // MATNR takes the first 18 data characters and MTART the next 4. Only IDoc 2 has
            // "HALB", and the expected row shows MATNR without its padding.
            var rows = TextFileClientTests.ReadRecordSet("SAPIDocFile", "IDocFilePathName=" + WriteIDocFile(), "Segment=E2MARAM005;Fields=MATNR:18,MTART:4",
                "SELECT * FROM [E2MARAM005] WHERE [MTART] = 'HALB'", "");
            Assert.Equal(new[] { "E2MARAM005|100|0000000000000002|000001|000000|02|VALVE-7|HALB" }, rows);
        }

        [Fact]
        public void ConnectionDescribesTheSegmentOfTheProviderParameters()
        {
            var connection = new SAPIDocFileDbConnection("IDocFilePathName=" + WriteIDocFile(), "Segment=E2MARAM005;Fields=MATNR:18,MTART:4");
            connection.Open();
            Assert.Equal("E2MARAM005", connection.GetSchema(string.Empty).TableName);
            // Index 6 follows the six header columns SEGNAM to HLEVEL (0 to 5), so the declared
            // fields take the place of SDATA.
            Assert.Equal("MATNR", connection.GetSchema().Rows[6]["ColumnName"]);

            // With no provider parameters, the schema describes the control record. This
            // connection is not opened before GetSchema.
            Assert.Equal("EDI_DC40", new SAPIDocFileDbConnection("IDocFilePathName=" + WriteIDocFile(), null).GetSchema(string.Empty).TableName);
            // A connection string without IDocFilePathName is reported as an error.
            Assert.NotNull(new SAPIDocFileDbDataAdapter("PathName=x", "SELECT * FROM [EDI_DC40]", null, false).ErrorMessage);
        }
    }
}
