/*
 * Tests several controls on a shown form. These are grid row binding and find-text filtering, the
 * InsertButton menu, DataEntryGroupBox title placement (checked by sampling pixels), the
 * DataGridView selection and paste extensions, and the length fixing in ValidationSettings. Pump
 * is internal because FocusControllerTests and WeighingScaleTests also use it to wait for work
 * that happens through the message loop.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Seagull.Forms.Controls;
using Xunit;

namespace Seagull.Tests.FormsControls
{
    public class GridAndControlsTests
    {
        /// <summary>
        /// Runs DoEvents every 10 ms until the time is up or until returns true. The condition is
        /// tested before each pass, so one that is already true means no pumping at all. A timeout
        /// returns quietly, so callers assert afterwards.
        /// </summary>
        internal static void Pump(int milliseconds, Func<bool> until = null)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < milliseconds && (until == null || !until()))
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
        }

        [Fact]
        public void GridShowsRowsAndTheFindTextFiltersThem()
        {
            DataTable table = new DataTable();
            table.Columns.Add("Name");
            table.Columns.Add("City");
            table.Rows.Add("Alice", "Bergen");
            table.Rows.Add("Bob", "Oslo");
            table.Rows.Add("Carol", "Tromsø");
            using (Form form = new Form())
            {
                DataEntryGridControl grid = new DataEntryGridControl { Dock = DockStyle.Fill, DataSource = table };
                form.Controls.Add(grid);
                form.Show();
                DataEntryGridView view = Assert.IsType<DataEntryGridView>(grid.MainView);
                // The rows are read from the single DataGridView the grid control hosts; Single
                // throws if there is none or more than one.
                DataGridView rows = grid.Controls.OfType<DataGridView>().Single();
                Assert.Equal(3, rows.Rows.Count);
                Assert.Equal("Bob", rows.Rows[1].Cells["Name"].Value);

                Assert.IsType<DataEntryGridFindControl>(grid.Controls.OfType<DataEntryGridFindControl>().Single());
                SearchControl search = (SearchControl)DataEntryControlUtility.FindControl(grid.Controls, "searchControl", true);
                search.Text = "OSL";
                // The filter is not applied at once, so right after the text is set all three rows
                // are still shown.
                Assert.Equal(3, rows.Rows.Count);
                // "OSL" matches "Oslo" regardless of case, so only Bob's row should remain.
                Pump(3000, () => rows.Rows.Count == 1);
                Assert.Equal("Bob", rows.Rows[0].Cells["Name"].Value);
                search.Text = "";
                Pump(3000, () => rows.Rows.Count == 3);
                Assert.Equal(3, rows.Rows.Count);
            }
        }

        [Fact]
        public void InsertButtonMenuRaisesInsertWithTheItemText()
        {
            using (Form form = new Form())
            {
                InsertButton button = new InsertButton();
                form.Controls.Add(button);
                form.Show();
                ContextMenuStrip menu = new ContextMenuStrip();
                menu.Items.Add(new ToolStripMenuItem("Today's date") { Name = "date", Tag = "{DATE}" });
                menu.Items.Add(new ToolStripMenuItem("Heading"));
                button.Menu = menu;
                InsertEventArgs inserted = null;
                button.Insert += (sender, e) => inserted = e;

                // OnClick is protected, so it is invoked by reflection to stand for a user click,
                // which should open the menu.
                typeof(Control).GetMethod("OnClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(button, new object[] { EventArgs.Empty });
                Assert.True(menu.Visible);
                Action<int> click = i => typeof(ToolStrip).GetMethod("OnItemClicked", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .Invoke(menu, new object[] { new ToolStripItemClickedEventArgs(menu.Items[i]) });
                // Item 1 has neither Tag nor Name, and the test expects no Insert event for it.
                click(1);
                Assert.Null(inserted);
                click(0);
                // InsertText is taken from the item's Tag and ItemName from its Name.
                Assert.Equal("{DATE}", inserted.InsertText);
                Assert.Equal("date", inserted.ItemName);
                menu.Close();
                Assert.False(button.Checked);
            }
        }

        [Fact]
        public void GroupBoxPutsItsTitleAsTheAlignmentSays()
        {
            using (Form form = new Form { BackColor = Color.White })
            {
                DataEntryGroupBox box = new DataEntryGroupBox { Text = "WWWWW", Size = new Size(300, 80), FillColor = Color.White, ForeColor = Color.Black };
                form.Controls.Add(box);
                form.Show();
                // The box is drawn to a bitmap, and dark pixels (brightness below 0.3) are counted
                // in rows 2 to 13, skipping the outer columns. The counts are split at half width:
                // on 300 pixels, x below 150 counts as left. The assert makes sure the title was
                // drawn at all.
                Func<bool> titleOnRight = () =>
                {
                    using (Bitmap bitmap = new Bitmap(box.Width, box.Height))
                    {
                        box.DrawToBitmap(bitmap, new Rectangle(Point.Empty, box.Size));
                        int left = 0, right = 0;
                        for (int x = 1; x < box.Width - 1; x++)
                            for (int y = 2; y < 14; y++)
                                if (bitmap.GetPixel(x, y).GetBrightness() < 0.3f) { if (x < box.Width / 2) left++; else right++; }
                        Assert.True(left + right > 0);
                        return right > left;
                    }
                };
                // By default the title is on the left. RightToLeft.Yes moves it right, and an
                // explicit Left alignment brings it back despite RightToLeft.
                Assert.False(titleOnRight());
                box.RightToLeft = RightToLeft.Yes;
                Assert.True(titleOnRight());
                box.Alignment = DataEntryControlAlignment.Left;
                Assert.False(titleOnRight());
            }
        }

        [Fact]
        public void DataGridViewSelectionAndPasteFromClipboard()
        {
            using (Form form = new Form())
            {
                DataGridView grid = new DataGridView { AllowUserToAddRows = false };
                grid.Columns.Add("A", "A");
                grid.Columns.Add("B", "B");
                grid.Rows.Add("1", "2");
                grid.Rows.Add("3", "4");
                grid.Rows.Add("5", "6");
                form.Controls.Add(grid);
                form.Show();

                // Points are (column, row). (5,5) lies outside the grid and is dropped, leaving
                // rows 2 and 0, which come back in ascending order.
                grid.SelectCellAddresses(new[] { new Point(1, 2), new Point(0, 0), new Point(5, 5) });
                Assert.Equal(new[] { 0, 2 }, grid.GetSelectedRowNumbers());
                Assert.Equal(new[] { "1", "5" }, grid.GetSelectedRows().Select(r => (string)r.Cells[0].Value));
                // Column 2 doesn't exist in a two-column grid, so the lookup yields null.
                Assert.Null(grid.GetCellByAddress(new Point(2, 0)));

                // Pasted lines go to the selected rows 0 and 2 in order, not to consecutive rows.
                // "z" has no third column and is dropped.
                Clipboard.SetText("x\ty\tz\r\nu\tv");
                grid.PasteFromClipboard();
                Assert.Equal(new object[] { "x", "y", "3", "4", "u", "v" }, new[] { 0, 1, 2 }.SelectMany(r => new[] { grid.Rows[r].Cells[0].Value, grid.Rows[r].Cells[1].Value }));

                // With the single cell (1,1) selected, the two lines "p" and "q" are expected to
                // insert new rows at index 1. The grid grows from 3 to 5 rows, and old row 1 ("4")
                // shifts down to row 3.
                grid.SelectCellAddresses(new[] { new Point(1, 1) });
                Clipboard.SetText("p\r\nq");
                grid.PasteFromClipboard();
                Assert.Equal(5, grid.Rows.Count);
                Assert.Equal("p", grid.Rows[1].Cells[1].Value);
                Assert.Equal("q", grid.Rows[2].Cells[1].Value);
                Assert.Equal("4", grid.Rows[3].Cells[1].Value);
            }
        }

        [Fact]
        public void ValidationSettingsFixLengthsKeepingLineBreaks()
        {
            ValidationSettings settings = new ValidationSettings { MinLength = 6, MaxLength = 8, ShowMinimumWarning = false, PadCharacter = "-" };
            string value = "ab\r\ncd";
            // With pad character "-", the fix fails and EnforceMinimumConstraint reads false
            // afterwards.
            Assert.False(settings.ValidateAndFix(ref value));
            Assert.False(settings.EnforceMinimumConstraint);
            settings.PadCharacter = "0";
            value = "a\r\nb";
            // The line break counts as one character: "a\r\nb" has length 3, so three zeros are
            // added in front to reach MinLength 6.
            Assert.True(settings.ValidateAndFix(ref value));
            Assert.Equal("000a\r\nb", value);
            value = "abcd\r\nefgh";
            // "abcd\r\nefgh" counts 9, one over MaxLength 8, so the last character is cut and the
            // line break is kept.
            Assert.True(settings.ValidateAndFix(ref value));
            Assert.Equal("abcd\r\nefg", value);
            string none = null;
            Assert.False(settings.ValidateAndFix(ref none));
            // "a" is shorter than MinLength 6, so the check fails.
            Assert.False(settings.ValidateAndReportError("a"));
        }
    }
}
