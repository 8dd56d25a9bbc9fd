/*
 * Moves the base picker's Body out of this control into a ToolStripDropDown, leaving a read-only
 * text box and an arrow button in its place. The button opens the drop-down below the box, and
 * each change of the record selection rewrites the box with the displayed field of the chosen
 * rows. The drop-down is not a child control, so it is disposed when the owning form closes.
 */
namespace Seagull.Forms.Controls
{
    using System;
    using System.Data;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;
    using Seagull.Data.Formatting;

    /// <summary>
    /// A record picker folded into a drop-down: the box shows the displayed field of the records picked, and its
    /// button opens the grid of records below it.
    /// </summary>
    public class DropDownRecordPicker : RecordPicker
    {
        private readonly TextBox _text = new TextBox { ReadOnly = true, Dock = DockStyle.Fill };
        private readonly Button _button = new Button { Text = "\u25BC", Dock = DockStyle.Right, Width = DataEntryControlUtility.ArrowButtonWidth };
        private readonly ToolStripDropDown _dropDown = new ToolStripDropDown { AutoSize = false, Padding = Padding.Empty };

        public DropDownRecordPicker()
        {
            // Body is taken out of this control's Controls so that it lives only inside the
            // drop-down host.
            Controls.Remove(Body);
            _dropDown.Items.Add(new ToolStripControlHost(Body) { AutoSize = false, Margin = Padding.Empty, Padding = Padding.Empty });
            Controls.Add(_text);
            Controls.Add(_button);
            _button.Click += (sender, e) => ShowDropDown();
            SelectionMode = SelectionModeEnum.Standard;
            DropdownWidth = 400;
            DropdownHeight = 240;
        }

        public int DropdownWidth { get; set; }
        public int DropdownHeight { get; set; }
        public string DisplayedFieldName { get; set; }
        public bool AllowFindPanel { get; set; }

        protected override void OnRecordSelectionChanged()
        {
            base.OnRecordSelectionChanged();
            ShowSelectedRecords();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            Form form = FindForm();
            if (form != null)
                form.FormClosed += (sender, args) => _dropDown.Dispose();
            // The control shrinks to the height of one text box line, since the grid now lives in
            // the drop-down.
            Height = _text.PreferredHeight;
            ShowSelectedRecords();
        }

        /// <summary>Writes the displayed field of the records picked in the box.</summary>
        private void ShowSelectedRecords()
        {
            DataTable records = Records;
            // Without records or a valid displayed field, the raw selection string is shown
            // instead.
            if (records == null || string.IsNullOrEmpty(DisplayedFieldName) || !records.Columns.Contains(DisplayedFieldName))
            {
                _text.Text = RecordSelection;
                return;
            }
            // Parses the selection into index ranges over the row count, and a null result counts
            // as no ranges. Indexes past the last row are dropped; e.g. ranges 0..1 and 4..4 over
            // three rows show the field of rows 0 and 1.
            var ranges = SelectedRecordsParser.GetSelectedRecordsArray(RecordSelection, records.Rows.Count, true, 1) ?? new System.Collections.Generic.List<SelectedRecordsParser.RecordRangeData>();
            _text.Text = string.Join(", ", ranges.SelectMany(r => Enumerable.Range(r.StartIndex, r.EndIndex - r.StartIndex + 1))
                .Where(i => i < records.Rows.Count).Select(i => Convert.ToString(records.Rows[i][DisplayedFieldName])));
        }

        private void ShowDropDown()
        {
            // The drop-down is at least as wide as the control and at least 120 pixels high. Both
            // the host item and the drop-down are given that size because their AutoSize is off.
            Size size = new Size(Math.Max(Width, DropdownWidth), Math.Max(120, DropdownHeight));
            _dropDown.Items[0].Size = size;
            _dropDown.Size = size;
            _dropDown.Show(this, new Point(0, Height));
        }
    }
}
