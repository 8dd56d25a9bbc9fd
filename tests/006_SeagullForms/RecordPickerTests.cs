/*
 * Checks the record picker against a live PostgreSQL table. The test fills a four-row table,
 * passes the connection settings into the form document's database setup through environment
 * variables, and scripts a user who picks rows and a copy count before printing. The engine's
 * selected-records string is checked both on the way in and on the way out.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Seagull.Data;
using Seagull.Forms;
using Seagull.Forms.Controls;
using Seagull.IO;
using Seagull.Tests.Data;
using Xunit;

namespace Seagull.Tests.Forms
{
	/// <summary>The record picker of RecordPicker.btx on a PostgreSQL table (.ci/services/postgres.sh).</summary>
	public class RecordPickerTests
	{
		[Fact]
		public void RecordsPickedWithTheirCopiesComeBackAsTheSelection()
		{
			// The table is dropped and rebuilt each run, so the grid shows exactly these four
			// rows.
			RecordSetTests.Execute(RecordSetTests.Postgres(), "DROP TABLE IF EXISTS forms_parts", "CREATE TABLE forms_parts (part text, customer text, qty integer)",
				"INSERT INTO forms_parts VALUES ('bolt', 'ACME', 10), ('nut', 'Zenith', 5), ('screw', 'ACME', 3), ('washer', 'ACME', 7)");
			// Each setting takes its configured value or a local default, and
			// ExpandEnvironmentVariables then writes them into the setup text read from the
			// document.
			foreach (var setting in new[] { "HOST", "PORT", "USER", "PASSWORD", "DATABASE" })
				Environment.SetEnvironmentVariable("SEAGULL_PG_" + setting, Settings.Get("SEAGULL_PG_" + setting, setting == "HOST" ? "127.0.0.1" : setting == "PORT" ? "55432" : "seagull"));
			string setup;
			using (XArchive archive = new XArchive())
			{
				archive.Load(FormsHost.Data("RecordPicker.btx"));
				setup = Environment.ExpandEnvironmentVariables(archive.ExtractText("DatabaseSetup.xml"));
			}

			FormsHost host = new FormsHost("RecordPicker.btx");
			// The engine gets its record set through this delegate; all fields are fetched so the
			// grid has the part and qty columns.
			host.Engine.RefreshDataConnection = () => new RecordSet(setup, new RecordSetOptions { FetchAllFields = true });
			// This incoming selection is what the picker must report before anything changes.
			host.Engine.SelectedRecords = "2";
			string[] shown = null;
			string initial = null;
			Assert.True(host.Run(form =>
			{
				RecordPicker picker = (RecordPicker)form.RecordPicker;
				initial = picker.RecordSelection;
				DataGridView grid = FormsHost.All(picker).OfType<DataGridView>().Single();
				shown = grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells["Parts.forms_parts.part"].Value + "|" + r.Cells["Parts.forms_parts.qty"].Value).ToArray();
				Assert.Equal("Part", grid.Columns["Parts.forms_parts.part"].HeaderText);
				// Rows 0 and 2 end up selected with two copies. The result lists them one-based,
				// with the count in brackets: 1(2),3(2).
				grid.Rows[0].Selected = true;
				grid.Rows[2].Selected = true;
				FormsHost.All(picker).OfType<NumericUpDown>().Single().Value = 2;
				grid.Rows[1].Selected = false;
				FormsHost.Click(form, "Print");
			}));
			Assert.Equal("2", initial);
			Assert.Equal(new[] { "bolt|10", "nut|5", "screw|3", "washer|7" }, shown);
			Assert.Equal("1(2),3(2)", host.Engine.SelectedRecords);
		}
	}
}
