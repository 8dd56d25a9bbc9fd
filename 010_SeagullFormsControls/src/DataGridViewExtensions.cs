/*
 * Extension methods for DataGridView that work with cell addresses as Points, with X the column
 * index and Y the row index. They snapshot and restore the selection, the scroll position and the
 * current cell. They also paste tab-separated clipboard text into the grid. GetCellByAddress is
 * the shared lookup: it turns any invalid address into null, so every setter built on it does
 * nothing for such an address. The getters return (-1,-1) when there is no cell.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace Seagull.Forms.Controls
{
    public static class DataGridViewExtensions
    {
        /// <summary>
        /// Collects each row index that has a selected cell, once. For example, selected cells in
        /// rows 5, 2 and 5 give [2, 5]. An empty selection gives an empty array.
        /// </summary>
        public static int[] GetSelectedRowNumbers(this DataGridView dataGridView)
        {
            var selectedRowNumbers = new List<int>();
            foreach (DataGridViewCell cell in dataGridView.SelectedCells)
            {
                if (!selectedRowNumbers.Contains(cell.RowIndex))
                {
                    selectedRowNumbers.Add(cell.RowIndex);
                }
            }
            // SelectedCells is not in row order, so the list is sorted; callers such as
            // PasteFromClipboard rely on ascending order.
            if (selectedRowNumbers.Count > 1)
            {
                selectedRowNumbers.Sort();
            }
            return selectedRowNumbers.ToArray();
        }

        /// <summary>
        /// Returns one row per distinct selected row, in ascending index order, however many of its
        /// cells are selected.
        /// </summary>
        public static DataGridViewRow[] GetSelectedRows(this DataGridView dataGridView)
        {
            int[] selectedRowNumbers = dataGridView.GetSelectedRowNumbers();
            DataGridViewRow[] result = new DataGridViewRow[selectedRowNumbers.Length];
            for (int i = 0; i < selectedRowNumbers.Length; i++)
            {
                result[i] = dataGridView.Rows[selectedRowNumbers[i]];
            }
            return result;
        }

        /// <summary>
        /// Addresses come back in SelectedCells order, unsorted; pass them to SelectCellAddresses
        /// to restore the selection.
        /// </summary>
        public static Point[] GetSelectedCellAddresses(this DataGridView dataGridView)
        {
            var result = new List<Point>();
            foreach (DataGridViewCell cell in dataGridView.SelectedCells)
            {
                if (cell.Selected)
                {
                    result.Add(cell.GetAddress());
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// The existing selection is always cleared first, so passing null simply deselects
        /// everything. Addresses outside the grid are skipped.
        /// </summary>
        public static void SelectCellAddresses(this DataGridView dataGridView, IEnumerable<Point> selectedAddresses)
        {
            dataGridView.ClearSelection();
            if (selectedAddresses != null)
            {
                foreach (var address in selectedAddresses)
                {
                    var cell = dataGridView.GetCellByAddress(address);
                    if (cell != null)
                    {
                        cell.Selected = true;
                    }
                }
            }
        }

        /// <summary>
        /// Returns null for a negative or out-of-range row or column, and also if any exception is
        /// thrown. The row is bounds-checked before Rows is indexed.
        /// </summary>
        public static DataGridViewCell GetCellByAddress(this DataGridView dataGridView, Point address)
        {
            try
            {
                if ((address.Y < 0) || (address.Y >= dataGridView.Rows.Count))
                {
                    return null;
                }
                var row = dataGridView.Rows[address.Y];
                if ((address.X < 0) || (address.X >= row.Cells.Count))
                {
                    return null;
                }
                return row.Cells[address.X];
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Gives (-1,-1) when no cell is displayed; SetFirstDisplayedCellByAddress accepts the
        /// result to restore scrolling.
        /// </summary>
        public static Point GetFirstDisplayedCellAddress(this System.Windows.Forms.DataGridView dataGridView)
        {
            var cell = dataGridView.FirstDisplayedCell;
            if (cell != null)
            {
                return new Point(cell.ColumnIndex, cell.RowIndex);
            }
            return new Point(-1, -1);
        }

        public static void SetFirstDisplayedCellByAddress(this DataGridView dataGridView, Point address)
        {
            var cell = dataGridView.GetCellByAddress(address);
            if (cell != null)
            {
                dataGridView.FirstDisplayedCell = cell;
            }
        }

        /// <summary>
        /// Adds the displayed column and row counts, including partial ones, to the first displayed
        /// cell. For example, first cell (2,10) with 4 columns and 20 rows shown gives (5,29).
        /// </summary>
        public static Point GetLastDisplayedCellAddress(this System.Windows.Forms.DataGridView dataGridView)
        {
            var cell = dataGridView.FirstDisplayedCell;
            if (cell != null)
            {
                return new Point(cell.ColumnIndex + dataGridView.DisplayedColumnCount(true) - 1, cell.RowIndex + dataGridView.DisplayedRowCount(true) - 1);
            }
            return new Point(-1, -1);
        }

        /// <summary>
        /// Reverses GetLastDisplayedCellAddress to find the first displayed cell. For example,
        /// (5,29) with 4 columns and 20 rows shown scrolls to (2,10). A target too near the start,
        /// such as row 10 with 20 rows shown, gives Y=-9, so scrolling stays unchanged. Point is a
        /// struct, so the caller's address is not modified.
        /// </summary>
        public static void SetLastDisplayedCellByAddress(this DataGridView dataGridView, Point address)
        {
            address.X -= dataGridView.DisplayedColumnCount(true) - 1;
            address.Y -= dataGridView.DisplayedRowCount(true) - 1;
            var cell = dataGridView.GetCellByAddress(address);
            if (cell != null)
            {
                dataGridView.FirstDisplayedCell = cell;
            }
        }

        /// <summary>
        /// The current cell is changed only when the address names an existing cell.
        /// </summary>
        public static void SetCurrentCellByAddress(this DataGridView dataGridView, Point address)
        {
            var cell = dataGridView.GetCellByAddress(address);
            if (cell != null)
            {
                dataGridView.CurrentCell = cell;
            }
        }

        /// <summary>
        /// Pastes Unicode text, falling back to plain text, starting at the top-left of the
        /// selection. Any exception ends the paste silently and leaves already written cells in
        /// place.
        /// </summary>
        public static void PasteFromClipboard(this DataGridView dataGridView)
        {
            try
            {
                IDataObject clipboardData = Clipboard.GetDataObject();
                string clipboardText = null;
                if (clipboardData.GetDataPresent(DataFormats.UnicodeText))
                {
                    clipboardText = clipboardData.GetData(DataFormats.UnicodeText).ToString();
                }
                else if (clipboardData.GetDataPresent(DataFormats.Text))
                {
                    clipboardText = clipboardData.GetData(DataFormats.Text).ToString();
                }
                if (String.IsNullOrEmpty(clipboardText))
                {
                    return;
                }
                // Both CR and LF split lines and empty entries are dropped, so "a\tb\r\nc" gives
                // two lines, and blank lines in the clipboard are lost.
                string[] lines = clipboardText.Split(new char[]{'\n', '\r'}, StringSplitOptions.RemoveEmptyEntries);
                int[] selectedRowNumbers = dataGridView.GetSelectedRowNumbers();
                // Starting at Int32.MaxValue lets Math.Min find the smallest index. With no
                // selection the anchor is (0,0). Row and column minimums are taken separately and
                // may come from different cells.
                int firstSelectedRowNumber = dataGridView.SelectedCells.Count > 0 ? Int32.MaxValue : 0;
                int firstSelectedColumnNumber = dataGridView.SelectedCells.Count > 0 ? Int32.MaxValue : 0;
                foreach (DataGridViewCell cell in dataGridView.SelectedCells)
                {
                    firstSelectedRowNumber = Math.Min(cell.RowIndex, firstSelectedRowNumber);
                    firstSelectedColumnNumber = Math.Min(cell.ColumnIndex, firstSelectedColumnNumber);
                }
                // With one selected cell at row 3 and two lines pasted, two new rows go in at
                // index 3 and are filled. The old row 3 moves to 5. With several selected rows,
                // the lines instead overwrite those rows in order.
                bool insertNewRows = (selectedRowNumbers.Length <= 1) && (lines.Length > 1);
                if (insertNewRows)
                {
                    dataGridView.Rows.Insert(firstSelectedRowNumber, lines.Length);
                }
                for (int i = 0; i < lines.Length; i++)
                {
                    string[] words = lines[i].Split(new char[] { '\t' });
                    int rowNumber = 0;
                    if (insertNewRows)
                    {
                        rowNumber = firstSelectedRowNumber + i;
                    }
                    else
                    {
                        // Extra lines beyond the selected rows are dropped. A single line with no
                        // selection writes nothing.
                        if (i >= selectedRowNumbers.Length)
                        {
                            break;
                        }
                        rowNumber = selectedRowNumbers[i];
                    }
                    for (int j = 0; j < words.Length; j++)
                    {
                        // Words that would fall past the last column are dropped.
                        if (dataGridView.ColumnCount - 1 >= firstSelectedColumnNumber + j)
                        {
                            dataGridView.Rows[rowNumber].Cells[firstSelectedColumnNumber + j].Value = words[j];
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Adds the row's editable cells to the current selection without clearing what is already
        /// selected.
        /// </summary>
        public static void SelectEditableCells(this DataGridViewRow row)
        {
            foreach (DataGridViewCell cell in row.Cells)
            {
                if (!cell.ReadOnly)
                {
                    cell.Selected = true;
                }
            }
        }

        /// <summary>
        /// Returns (-1,-1) for a null cell, matching the other getters' "no cell" address.
        /// </summary>
        public static Point GetAddress(this DataGridViewCell cell)
        {
            if (cell != null)
            {
                return new Point(cell.ColumnIndex, cell.RowIndex);
            }
            return new Point(-1, -1);
        }
    }
}
