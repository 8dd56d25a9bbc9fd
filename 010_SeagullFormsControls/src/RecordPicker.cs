/*
 * Shows a record set's rows in a grid and keeps the chosen records, with copies for each, as a
 * selection string. Setting RecordSet reads the rows once per record set, numbers them in a
 * leading "#" column, binds a copy and reapplies the selection held so far. RecordSelection parses
 * that string into the set of selected record indexes and their copies, and builds the string back
 * from them. ShowSelection pushes the set into the grid while _updating is set, so the grid's
 * SelectionChanged does not rebuild the set in turn.
 */
namespace Seagull.Forms.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Drawing;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;
    using Seagull.Data;
    using Seagull.Data.Formatting;

    /// <summary>
    /// Shows the records of a record set in a grid; the user picks the records to print and the copies of each.
    /// The selection reads as the selected-records string of <see cref="SelectedRecordsParser"/> ("1,3-5(2)").
    /// </summary>
    public class RecordPicker : UserControl, IRecordPicker
    {
        /// <summary>
        /// None, Checkbox and CheckboxAndCopies are only stored here; nothing in this class reads
        /// SelectionColumn.
        /// </summary>
        public enum SelectionColumnEnum
        {
            None,
            Checkbox,
            CheckboxAndCopies
        }

        /// <summary>
        /// In Toggle mode each left click adds or removes one record. In Standard mode the grid's
        /// own row selection is the record selection.
        /// </summary>
        public enum SelectionModeEnum
        {
            Toggle,
            Standard
        }

        /// <summary>The column (hidden unless row numbers are shown) holding each row's record number.</summary>
        private const string RecordNumberColumn = "#";

        /// <summary>The rows read from each record set (a record set is read once).</summary>
        private static readonly ConditionalWeakTable<RecordSet, DataTable> _tables = new ConditionalWeakTable<RecordSet, DataTable>();

        private readonly DataEntryGridControl _grid = new DataEntryGridControl();
        private readonly DataGridView _rows;
        private readonly FlowLayoutPanel _bottom = new FlowLayoutPanel();
        private readonly NumericUpDown _copies = new NumericUpDown { Minimum = 1, Maximum = 99999, Width = 60 };
        private readonly TextBox _selection = new TextBox { Width = 120 };
        private readonly Label _navigator = new Label { AutoSize = true, Margin = new Padding(3, 6, 3, 0) };
        /// <summary>
        /// Zero-based record indexes (the "#" value minus one), kept sorted so that _selected.Min
        /// is the first selected record.
        /// </summary>
        private readonly SortedSet<int> _selected = new SortedSet<int>();
        /// <summary>
        /// Copies per record index. A selected record with no entry falls back to PrintCopies.
        /// </summary>
        private readonly Dictionary<int, int> _rowCopies = new Dictionary<int, int>();
        private RecordSet _recordSet;
        private DataTable _table;
        /// <summary>
        /// The selection string used while no table is bound. It carries the selection across a
        /// change or clearing of the record set.
        /// </summary>
        private string _pendingSelection;
        /// <summary>
        /// While true, the grid's SelectionChanged and the copies box's ValueChanged are ignored,
        /// because those changes come from this code, not the user.
        /// </summary>
        private bool _updating;
        private bool _closed;

        public RecordPicker()
        {
            Body = new Panel { Dock = DockStyle.Fill };
            _grid.Dock = DockStyle.Fill;
            // Takes the first DataGridView inside the grid control. First throws if there is none.
            _rows = _grid.Controls.OfType<DataGridView>().First();
            _rows.MultiSelect = true;
            _rows.SelectionChanged += Rows_SelectionChanged;
            _rows.CellMouseDown += Rows_CellMouseDown;
            _rows.HandleCreated += (sender, e) =>
            {
                // The grid makes its first row current as it is created: the selection shown again replaces it.
                _updating = true;
                // ShowSelection runs after the handle's creation has finished and clears _updating
                // again. Until then, the grid's own choice of a first row cannot overwrite the set
                // in Standard mode.
                BeginInvoke((MethodInvoker)ShowSelection);
            };

            Button refresh = new Button { Text = "Refresh", AutoSize = true };
            refresh.Click += (sender, e) => { if (RefreshDataEvent != null) RefreshDataEvent(this, EventArgs.Empty); };
            _copies.ValueChanged += Copies_ValueChanged;
            // The text is reparsed and the change raised only when it differs from the current
            // selection string.
            _selection.Leave += (sender, e) => { if (_selection.Text != RecordSelection) { RecordSelection = _selection.Text; OnRecordSelectionChanged(); } };
            _bottom.Height = 32;
            _bottom.Dock = DockStyle.Bottom;
            _bottom.Controls.AddRange(new Control[] { new Label { Text = "Copies:", AutoSize = true, Margin = new Padding(3, 6, 0, 0) }, _copies, _selection, _navigator, refresh });
            Body.Controls.Add(_grid);
            Body.Controls.Add(_bottom);
            Controls.Add(Body);

            // PrintCopies goes through SetCopiesBox, so setting it here changes no per-record
            // copies.
            PrintCopies = 1;
            SelectionMode = SelectionModeEnum.Toggle;
            ShowColumnHeaders = true;
            ShowRowNumbers = true;
            AutoGenerateColumns = true;
        }

        public event EventHandler RecordSelectionChanged;
        public event EventHandler RefreshDataEvent;

        /// <summary>The grid and the panel of copies and selection below it.</summary>
        protected Panel Body { get; private set; }

        public string ViewSettingId { get; set; }
        public bool AllowFindPanelVisibilityChange { get; set; }
        public bool ShowFindPanel { get; set; }
        public bool ShowAutoFilterRow { get; set; }
        public bool AllowFilterPanelVisibilityChange { get; set; }
        public bool ShowFilterPanel { get; set; }
        public bool ShowColumnHeaders { get; set; }
        public bool AllowColumnMoving { get; set; }
        public bool AllowColumnResizing { get; set; }
        public string SortByColumn { get; set; }
        public string GroupByColumn { get; set; }
        public bool AllowGrouping { get; set; }
        public bool AllowSorting { get; set; }
        public bool ShowGroupPanel { get; set; }
        public bool HighlightEvenRows { get; set; }
        public bool HighlightOddRows { get; set; }
        public bool ShowRowNumbers { get; set; }
        public bool ShowDataNavigator { get; set; }
        public bool ShowRecordSelection { get; set; }
        public int SetSelectRecordsLeftAndRightMargins { get; set; }
        public bool ShowOnlyUsedColumns { get; set; }
        public List<string> FieldsInUse { get; set; }
        public SelectionColumnEnum SelectionColumn { get; set; }
        public SelectionModeEnum SelectionMode { get; set; }
        public List<RecordPickerColumnInfo> Columns { get; set; }
        public bool AutoGenerateColumns { get; set; }
        public bool ResizeColumnsToFit { get; set; }
        public bool InDesignMode { get; set; }

        /// <summary>The rows shown (one per record, in record order; null before a record set is given).</summary>
        public DataTable Records
        {
            get { return _table; }
        }

        public RecordSet RecordSet
        {
            set
            {
                // The selection is read before the table is replaced, so it can be reapplied to
                // the new rows. If the value is null, the getter later returns this pending
                // string.
                _pendingSelection = RecordSelection;
                _recordSet = value;
                _table = null;
                if (value != null)
                {
                    // Each record set is read only once and then shared, so every picker binds its
                    // own copy. Sorting a copy's view therefore affects no other picker. The
                    // brackets allow column names that contain spaces.
                    _table = _tables.GetValue(value, ReadRecords).Copy();
                    if (!string.IsNullOrEmpty(SortByColumn) && _table.Columns.Contains(SortByColumn))
                        _table.DefaultView.Sort = "[" + SortByColumn + "]";
                }
                _grid.DataSource = _table;
                ApplyView();
                if (_table != null)
                    RecordSelection = _pendingSelection;
            }
        }

        public string RecordSelection
        {
            get
            {
                if (_table == null)
                    return _pendingSelection;
                if (_selected.Count == 0)
                    return string.Empty;
                // Each selected index is paired with its copies. SelectedRecordsParser turns these
                // pairs into the selection string.
                int[][] rows = _selected.Select(i => new[] { i, GetCopies(i) }).ToArray();
                return SelectedRecordsParser.GetSelectedRecordsString(rows, _table.Rows.Count, 1);
            }
            set
            {
                _pendingSelection = value;
                if (_table == null)
                    return;
                _selected.Clear();
                _rowCopies.Clear();
                // A null result from the parser is treated as an empty selection. This setter
                // raises no RecordSelectionChanged event, so callers that need it raise it
                // themselves, as the Leave handler does.
                List<SelectedRecordsParser.RecordRangeData> ranges = SelectedRecordsParser.GetSelectedRecordsArray(value, _table.Rows.Count, true, 1);
                foreach (SelectedRecordsParser.RecordRangeData range in ranges ?? new List<SelectedRecordsParser.RecordRangeData>())
                {
                    for (int i = range.StartIndex; i <= range.EndIndex && i < _table.Rows.Count; i++)
                    {
                        _selected.Add(i);
                        _rowCopies[i] = range.Copies;
                    }
                }
                if (_selected.Count > 0)
                    SetCopiesBox(GetCopies(_selected.Min));
                ShowSelection();
            }
        }

        public int PrintCopies
        {
            get { return (int)_copies.Value; }
            // SetCopiesBox clamps the value to 1..99999; for example, 0 becomes 1. While it runs,
            // _updating is set, so Copies_ValueChanged does not copy the value onto the selected
            // records.
            set { SetCopiesBox(value); }
        }

        public void Clear()
        {
            _selected.Clear();
            _rowCopies.Clear();
            ShowSelection();
            OnRecordSelectionChanged();
        }

        public void CloseRecordSet()
        {
            if (_recordSet != null)
                _recordSet.Close();
            // Clearing the record set keeps the current selection as pending, so a later record
            // set gets it back.
            RecordSet = null;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Once the form is closed, the grid's rows are no longer the user's choice (they go as the grid is disposed).
            Form form = FindForm();
            if (form != null)
                form.FormClosed += (sender, args) => _closed = true;
            ApplyView();
        }

        protected virtual void OnRecordSelectionChanged()
        {
            // The text box and navigator are refreshed before the event, so handlers see them
            // already up to date.
            ShowSelectionText();
            if (RecordSelectionChanged != null)
                RecordSelectionChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Only the data set's first table is used, and a null data set gives an empty table. The
        /// "#" column is placed first and holds 1-based row numbers. These numbers follow each
        /// record through any sort; for example, the third row read gets 3, which is record index
        /// 2.
        /// </summary>
        private static DataTable ReadRecords(RecordSet recordSet)
        {
            DataSet dataSet = recordSet.ToDataSet();
            DataTable table = dataSet == null ? new DataTable() : dataSet.Tables[0];
            DataColumn number = table.Columns.Add(RecordNumberColumn, typeof(int));
            number.SetOrdinal(0);
            for (int i = 0; i < table.Rows.Count; i++)
                table.Rows[i][number] = i + 1;
            return table;
        }

        private int GetCopies(int record)
        {
            int copies;
            // A record with no copies of its own uses the copies box's value.
            return _rowCopies.TryGetValue(record, out copies) ? copies : PrintCopies;
        }

        private void SetCopiesBox(int copies)
        {
            _updating = true;
            _copies.Value = Math.Max(_copies.Minimum, Math.Min(_copies.Maximum, copies));
            _updating = false;
        }

        private int GetRecordIndex(DataGridViewRow row)
        {
            // For example, a row whose "#" cell holds 4 is record index 3, wherever sorting has
            // placed that row.
            return Convert.ToInt32(row.Cells[RecordNumberColumn].Value) - 1;
        }

        /// <summary>Selects in the grid the rows of the selected records.</summary>
        private void ShowSelection()
        {
            // Setting row.Selected raises SelectionChanged. The flag keeps that from rebuilding
            // _selected from a half-updated grid.
            _updating = true;
            foreach (DataGridViewRow row in _rows.Rows)
                row.Selected = _selected.Contains(GetRecordIndex(row));
            _updating = false;
            ShowSelectionText();
        }

        private void ShowSelectionText()
        {
            _selection.Text = RecordSelection;
            // For example, the navigator reads "3 of 120 records". It is empty while no table is
            // bound.
            _navigator.Text = _table == null ? string.Empty : string.Format("{0} of {1} records", _selected.Count, _table.Rows.Count);
        }

        private void ApplyView()
        {
            _rows.ColumnHeadersVisible = ShowColumnHeaders;
            _rows.AllowUserToOrderColumns = AllowColumnMoving;
            _rows.AllowUserToResizeColumns = AllowColumnResizing;
            _rows.AutoSizeColumnsMode = ResizeColumnsToFit ? DataGridViewAutoSizeColumnsMode.Fill : DataGridViewAutoSizeColumnsMode.None;
            // The alternating style covers the second, fourth and later rows. Color.Empty leaves
            // the grid's default color.
            _rows.AlternatingRowsDefaultCellStyle.BackColor = HighlightEvenRows ? Color.AliceBlue : Color.Empty;
            _rows.RowsDefaultCellStyle.BackColor = HighlightOddRows ? Color.AliceBlue : Color.Empty;
            _selection.Visible = ShowRecordSelection;
            _navigator.Visible = ShowDataNavigator;
            _bottom.Padding = new Padding(SetSelectRecordsLeftAndRightMargins, 0, SetSelectRecordsLeftAndRightMargins, 0);
            foreach (Control findPanel in _grid.Controls.OfType<DevExpress.XtraGrid.Controls.FindControl>())
                findPanel.Visible = ShowFindPanel;

            foreach (DataGridViewColumn column in _rows.Columns)
            {
                column.SortMode = AllowSorting ? DataGridViewColumnSortMode.Automatic : DataGridViewColumnSortMode.NotSortable;
                if (column.Name == RecordNumberColumn)
                    column.Visible = ShowRowNumbers;
                else if (!AutoGenerateColumns && Columns != null)
                    column.Visible = Columns.Any(c => c.FieldName == column.Name);
                else if (ShowOnlyUsedColumns && FieldsInUse != null)
                    column.Visible = FieldsInUse.Contains(column.Name);
            }

            // Each entry in Columns then overrides the rules above for its own field, including
            // Visible. Entries naming no field, or a field the table lacks, are skipped.
            foreach (RecordPickerColumnInfo info in Columns ?? new List<RecordPickerColumnInfo>())
            {
                DataGridViewColumn column = string.IsNullOrEmpty(info.FieldName) ? null : _rows.Columns[info.FieldName];
                if (column == null)
                    continue;
                if (!string.IsNullOrEmpty(info.DisplayName))
                    column.HeaderText = info.DisplayName;
                column.Visible = info.Visible;
                if (info.Width > 0)
                    column.Width = info.Width;
                // The column is frozen whenever the entry's HorizontalScrolling is not Default.
                column.Frozen = info.HorizontalScrolling != RecordPickerColumnInfo.HorizontalScrollingEnum.Default;
                DataGridViewCellStyle style = column.DefaultCellStyle;
                style.ForeColor = info.ForegroundColor;
                style.BackColor = info.BackgroundColor;
                style.WrapMode = info.Wrap ? DataGridViewTriState.True : DataGridViewTriState.False;
                // A font is set only when something differs from the control's font. The size is
                // floored at 1; for example, 9 plus a delta of -10 gives 1.
                if (info.Bold || info.Italic || info.FontSizeDelta != 0)
                    style.Font = new Font(Font.FontFamily, Math.Max(1, Font.Size + info.FontSizeDelta), (info.Bold ? FontStyle.Bold : 0) | (info.Italic ? FontStyle.Italic : 0));
                int horizontal = info.Alignment == RecordPickerColumnInfo.AlignmentEnum.Right ? 2 : info.Alignment == RecordPickerColumnInfo.AlignmentEnum.Center ? 1 : 0;
                int vertical = info.VerticalAlignment == RecordPickerColumnInfo.VerticalAlignmentEnum.Top ? 0 : info.VerticalAlignment == RecordPickerColumnInfo.VerticalAlignmentEnum.Bottom ? 2 : 1;
                // DataGridViewContentAlignment values are flags, with four bits per row of
                // alignments. Middle (1) and Right (2) give 1 << 6 = 64, which is MiddleRight. The
                // default, Left and Middle, gives 1 << 4 = MiddleLeft.
                style.Alignment = (DataGridViewContentAlignment)(1 << (vertical * 4 + horizontal));
            }
            // The grid may have been rebound, so the selected rows are shown again.
            ShowSelection();
        }

        private void Rows_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
        {
            // Row index -1 is the header row. Right clicks and Standard mode are left to the grid.
            if (SelectionMode != SelectionModeEnum.Toggle || e.RowIndex < 0 || e.Button != MouseButtons.Left)
                return;
            int record = GetRecordIndex(_rows.Rows[e.RowIndex]);
            if (!_selected.Remove(record))
                _selected.Add(record);
            // Deferred, so the selection is reapplied after the grid has finished handling the
            // click that changed its own selected rows.
            BeginInvoke((MethodInvoker)ShowSelection);
            OnRecordSelectionChanged();
        }

        private void Rows_SelectionChanged(object sender, EventArgs e)
        {
            // Ignored during this code's own updates, in Toggle mode, with no table, or once the
            // form has closed.
            if (_updating || SelectionMode == SelectionModeEnum.Toggle || _table == null || _closed)
                return;
            // The selected rows become the set, while _rowCopies keeps copies for records that
            // come back later.
            _selected.Clear();
            foreach (DataGridViewRow row in _rows.SelectedRows)
                _selected.Add(GetRecordIndex(row));
            OnRecordSelectionChanged();
        }

        private void Copies_ValueChanged(object sender, EventArgs e)
        {
            if (_updating)
                return;
            // The box's value becomes the copies of every record now selected. Records selected
            // later without an entry follow the box through GetCopies.
            foreach (int record in _selected)
                _rowCopies[record] = PrintCopies;
            OnRecordSelectionChanged();
        }
    }
}
