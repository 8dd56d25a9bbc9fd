/*
 * Tests the text-file provider. It runs a subset of SQL (SELECT, TOP, WHERE, ORDER BY, quoted
 * literals) against delimited files through TextFileDbDataAdapter, TextFileDbConnection,
 * TextFileDatabaseInterface and setup XML. FieldData lists give columns types such as IntString or
 * FloatString, which compare numerically. Undeclared columns stay strings and compare as text.
 * WriteFile and ReadRecordSet are internal so the IDoc tests can reuse them. Every file is written
 * to one shared temp folder and rewritten by each test that uses it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Seagull.Data;
using Seagull.Data.ClientBase;
using Seagull.Data.Core;
using Seagull.Data.Databases;
using Seagull.Data.TextFileClient;
using Xunit;

namespace Seagull.Tests.Data
{
    public class TextFileClientTests
    {
        /// <summary>
        /// The rows are bolt 10, nut 9, washer 010, O'Ring 2 and screw with an empty Qty. The Note
        /// values include a quoted comma, doubled quotes and a quoted bare LF.
        /// </summary>
        private const string Items = "Name,Qty,Note\r\nbolt,10,\"steel, zinc\"\r\nnut,9,\"say \"\"hi\"\"\"\r\nwasher,010,\"two\nlines\"\r\n\"O'Ring\",2,\r\nscrew,,\r\n";

        /// <summary>
        /// The file is overwritten on each call, and its full path is returned.
        /// </summary>
        internal static string WriteFile(string name, string text)
        {
            string folder = Path.Combine(Path.GetTempPath(), "seagull_textclient");
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, text);
            return path;
        }

        private static DataTable Fill(string command, string connectionString, string providerParams = null, List<FieldData> columns = null)
        {
            // By default Qty is declared IntString, so its comparisons and sorting are numeric.
            // Passing a list replaces this default entirely.
            columns = columns ?? new List<FieldData> { new FieldData { Name = "Qty", ShortTypeName = "IntString" } };
            var adapter = new TextFileDbDataAdapter(connectionString, command, providerParams, columns, false);
            Assert.Null(adapter.ErrorMessage);
            var dataSet = new DataSet();
            adapter.Fill(dataSet);
            return dataSet.Tables[0];
        }

        private static List<string> Names(string where, string qtyType = "IntString")
        {
            string path = WriteFile("items.csv", Items);
            // Qty's type is a parameter, so the same WHERE clause can be run as a numeric or as a
            // text comparison.
            DataTable table = Fill("SELECT [Name] FROM [items.csv] WHERE " + where + " ORDER BY [Name]", "PathName=" + path, null, new List<FieldData> { new FieldData { Name = "Qty", ShortTypeName = qtyType } });
            return table.Rows.Cast<DataRow>().Select(row => row[0].ToString()).ToList();
        }

        [Fact]
        public void ReadsQuotedFieldsWithTopWhereAndNumericOrder()
        {
            string path = WriteFile("items.csv", Items);
            // Qty > 2 keeps bolt 10, nut 9 and washer 010, while O'Ring 2 and the empty screw
            // fail. Bolt and washer tie at 10, and Name breaks the tie in ascending order. TOP 2
            // then drops nut, and washer keeps its written "010".
            DataTable table = Fill("SELECT TOP 2 [Name], [Qty], [items.csv].[Note] FROM [items.csv] WHERE [Qty] > 2 ORDER BY [Qty] DESC, [Name] ", "PathName=" + path);

            Assert.Equal(new[] { "Name", "Qty", "Note" }, table.Columns.Cast<DataColumn>().Select(column => column.ColumnName));
            Assert.Equal(typeof(IntString), table.Columns["Qty"].DataType);
            Assert.Equal(new[] { "bolt|10|steel, zinc", "washer|010|two\nlines" },
                table.Rows.Cast<DataRow>().Select(row => string.Join("|", row.ItemArray)));
        }

        /// <summary>Opens a record set from setup XML with RecordSet and reads all rows as "a|b" lines.</summary>
        internal static List<string> ReadRecordSet(string type, string connectionString, string providerParameters, string select, string schema)
        {
            // The connection string and the SELECT are escaped because they can hold '&', '<' and
            // quotes. The schema argument is XML markup and goes in as is.
            string xml = "<DatabaseSetup><DatabaseConnections><DatabaseConnection Name=\"@Data\" Type=\"" + type + "\">" + System.Security.SecurityElement.Escape(connectionString) +
                "</DatabaseConnection></DatabaseConnections><RecordSets><RecordSet Name=\"Data\" Connection=\"@Data\" Primary=\"true\"><SelectCommand ProviderParameters=\"" +
                providerParameters + "\">" + System.Security.SecurityElement.Escape(select) + "</SelectCommand><LastKnownSchema>" + schema + "</LastKnownSchema></RecordSet></RecordSets></DatabaseSetup>";
            return RecordSetTests.Rows(new RecordSet(xml, new RecordSetOptions { DatabaseConnectionsPath = Path.GetTempPath() }));
        }

        [Fact]
        public void RecordSetReadsTextFileRowsFromSetupXml()
        {
            string path = WriteFile("items.csv", Items);
            // The header row is switched on through the connection string, and the schema element
            // declares Qty as IntString. The sort gives bolt and washer (both 10), then nut.
            List<string> rows = ReadRecordSet("TextFile", "PathName=" + path + ";FirstRecordIsHeader=True", "",
                "SELECT [Name], [Qty] FROM [items.csv] WHERE [Qty] > 2 ORDER BY [Qty] DESC, [Name]", "<Field Name=\"Qty\" Type=\"IntString\" />");
            Assert.Equal(new[] { "bolt|10", "washer|010", "nut|9" }, rows);
        }

        [Fact]
        public void InterfaceQuotesTextCriteriaOnlyAndItsStatementRuns()
        {
            string path = WriteFile("items.csv", Items);
            var databaseInterface = new TextFileDatabaseInterface("PathName=" + path, "", "");
            databaseInterface.LastKnownSchemaFieldList = new List<Seagull.Data.XmlSerialization.FieldData> { new Seagull.Data.XmlSerialization.FieldData { Name = "Qty", Type = "IntString" } };
            var components = new SqlComponents();
            components.Fields.Add(new FieldName("", "items.csv", "Name", "[", "]"));
            components.Joins.Add(new JoinTablesData { LeftTable = new TableName("", "items.csv", "[", "]") });
            // Each criterion carries the operator that joins it to the next one: Or here, and End
            // on the last.
            var name = new QueryData("", "", new FieldName("", "items.csv", "Name", "[", "]"), null, DbOperator.Equal, LogicalOperator.Or);
            // Name is a text field, so "O'Ring" is quoted with its apostrophe doubled. Qty is
            // declared IntString, so 9 stays unquoted.
            name.SetCriteria("O'Ring");
            var qty = new QueryData("", "", new FieldName("", "items.csv", "Qty", "[", "]"), null, DbOperator.GreaterThan, LogicalOperator.End);
            qty.SetCriteria("9");
            components.Queries.AddRange(new[] { name, qty });
            components.OrderBy.Add(new SortData(new FieldName("", "items.csv", "Name", "[", "]"), SortDirection.Descending));

            string select = databaseInterface.CreateSelectStatement(components, out Exception exception);
            Assert.Null(exception);
            Assert.Equal("SELECT [Name] FROM [items.csv] WHERE [Name] = 'O''Ring' OR [Qty] > 9 ORDER BY [Name] DESC", select);
            var dataSet = new DataSet();
            databaseInterface.CreateDbDataAdapter(select).Fill(dataSet);
            // The WHERE clause matches bolt, washer and O'Ring. Descending order puts O'Ring
            // between washer and bolt, so names are not compared ordinally; an ordinal comparison
            // would rank "O" below "b".
            Assert.Equal("washer O'Ring bolt", string.Join(" ", dataSet.Tables[0].Rows.Cast<DataRow>().Select(row => row[0])));
        }

        [Theory]
        [InlineData("[Qty] BETWEEN 3 AND 10", "bolt nut washer")]
        [InlineData("[Qty] NOT BETWEEN 3 AND 9 OR [Name] = 'O''Ring'", "bolt O'Ring washer")]
        [InlineData("([Name] LIKE 'b%' OR [Name] LIKE '%sh%') AND NOT [Qty] = 1", "bolt washer")]
        [InlineData("[Name] NOT IN ('bolt','nut') AND [Qty] IS NOT NULL", "O'Ring washer")]
        [InlineData("1 = 1 AND [Qty] <> 9", "bolt O'Ring washer")]
        public void FiltersLikeSql(string where, string expected)
        {
            Assert.Equal(expected, string.Join(" ", Names(where)));
        }

        [Fact]
        public void ComparesUndeclaredFieldsAsText()
        {
            // As text, "9" > "2", while "10", "010", "" and "2" itself are not, so only nut
            // remains.
            Assert.Equal("nut", string.Join(" ", Names("[Qty] > '2'", "String")));
        }

        [Fact]
        public void NamesHeaderlessColumnsAndDescribesTheFile()
        {
            // This file is tab-delimited with no provider parameters, and its second line has
            // three fields. Headerless columns are therefore named __field__1 to __field__3.
            string path = WriteFile("plain.txt", "a\t1\nb\t2\tx\n");
            var columns = new List<FieldData> { new FieldData { Name = "__field__2", ShortTypeName = "FloatString" } };
            var connection = new TextFileDbConnection("PathName=" + path + ";FirstRecordIsHeader=False", null, columns);
            connection.Open();

            Assert.Equal("plain.txt", connection.GetSchema(string.Empty).TableName);
            Assert.Equal(new[] { "__field__1:System.String", "__field__2:Seagull.Data.ClientBase.FloatString", "__field__3:System.String" },
                connection.GetSchema().Rows.Cast<DataRow>().Select(row => row["ColumnName"] + ":" + row["DataType"]));
            // Both qualified and bare field names are accepted. Only the column declared
            // FloatString is a non-string field.
            Assert.False(connection.IsStringField("[plain.txt].[__field__2]"));
            Assert.True(connection.IsStringField("[__field__3]"));

            // Compared as floats, 1 fails and 2 passes, so only the three-field row b is returned.
            DataTable table = Fill("SELECT * FROM [plain.txt] WHERE [__field__2] >= 1.5", "PathName=" + path + ";FirstRecordIsHeader=False", null, columns);
            Assert.Equal("b|2|x", string.Join("|", table.Rows[0].ItemArray));
        }

        [Fact]
        public void UsesTheDelimiterAndQuoteOfTheProviderParameters()
        {
            string path = WriteFile("semi.txt", "K;V\n'a;b';x,y\n");
            // The provider parameters set the delimiter to ';' and the quote to '\''. The quote
            // keeps 'a;b' as one field, and "x,y" stays whole because the comma is no longer a
            // delimiter.
            DataTable table = Fill("SELECT [V], [K] FROM [semi.txt]", "PathName=" + path, "Delimiter=\";\";Quote=\"'\"");
            Assert.Equal("x,y|a;b", string.Join("|", table.Rows[0].ItemArray));
        }

        [Fact]
        public void ReportsBadStatementsMissingFilesAndUnknownFields()
        {
            string path = WriteFile("items.csv", Items);
            // A non-SELECT statement and a missing file are both reported at construction. With
            // the last argument true, an empty command is not an error.
            Assert.NotNull(new TextFileDbDataAdapter("PathName=" + path, "DELETE FROM [items.csv]", null, null, false).ErrorMessage);
            Assert.NotNull(new TextFileDbDataAdapter("PathName=" + path + ".gone", "SELECT * FROM [x]", null, null, false).ErrorMessage);
            Assert.Null(new TextFileDbDataAdapter("PathName=" + path, "", null, null, true).ErrorMessage);

            var adapter = new TextFileDbDataAdapter("PathName=" + path, "SELECT [Price] FROM [items.csv]", null, null, false);
            // An unknown field is not caught at construction. It only fails at Fill, with an
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => adapter.Fill(new DataSet()));
        }
    }
}
