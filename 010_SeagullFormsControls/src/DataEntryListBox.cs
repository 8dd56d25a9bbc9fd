/*
 * Hosts a list box of DataEntryListItem entries and an optional text box docked above it in one
 * user control. Choosing an item copies its Value into the text box, and both the list selection
 * and text edits raise BoundValueChanged. When the text box is shown, its text is the bound value;
 * otherwise the chosen item's Value is.
 */
namespace Seagull.Forms.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;

    /// <summary>
    /// A list of items, with a text box above it where the value may also be typed; its bound value is the value
    /// of the item chosen (or the text typed).
    /// </summary>
    public class DataEntryListBox : UserControl, IDataEntrySingleBinding, IDataEntryListControl
    {
        private readonly ListBox _list = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
        private readonly TextBox _edit = new TextBox { Dock = DockStyle.Top, Visible = false };

        public DataEntryListBox()
        {
            Controls.Add(_list);
            // The text box is added after the list, so its top docking is laid out first and the
            // list fills the space left below it.
            Controls.Add(_edit);
            _list.SelectedIndexChanged += (sender, e) =>
            {
                DataEntryListItem item = _list.SelectedItem as DataEntryListItem;
                // Only a differing Value is copied; clearing the selection leaves the typed text
                // as it is.
                if (item != null && _edit.Text != item.Value)
                    _edit.Text = item.Value;
                OnBoundValueChanged();
            };
            _edit.TextChanged += (sender, e) => OnBoundValueChanged();
        }

        public event EventHandler BoundValueChanged;

        public DataEntryControlAlignment Alignment { get; set; }

        public bool ShowEditControl
        {
            get { return _edit.Visible; }
            set { _edit.Visible = value; }
        }

        /// <summary>The number of item lines shown (the height follows it).</summary>
        public int NumberOfVisibleLines
        {
            // Counts the whole item rows that fit the list's client area, at least one; e.g. a
            // 100-pixel client with 13-pixel items gives 7.
            get { return Math.Max(1, _list.ClientSize.Height / _list.ItemHeight); }
            set
            {
                if (value > 0)
                    Height = value * _list.ItemHeight + (Height - _list.ClientSize.Height);
            }
        }

        public string BoundValue
        {
            get
            {
                DataEntryListItem item = _list.SelectedItem as DataEntryListItem;
                return ShowEditControl ? _edit.Text : item != null ? item.Value : string.Empty;
            }
            set
            {
                // Selects the first item whose Value matches, or clears the selection when none
                // does, and copies the value into the text box whether it is shown or not.
                _list.SelectedItem = _list.Items.OfType<DataEntryListItem>().FirstOrDefault(i => i.Value == value);
                _edit.Text = value;
            }
        }

        public void SetToolTip(string text, DataEntryToolTipController toolTipController)
        {
            toolTipController.SetToolTip(_list, text);
            toolTipController.SetToolTip(_edit, text);
        }

        public void SetItems(IEnumerable<DataEntryListItem> items)
        {
            _list.Items.Clear();
            _list.Items.AddRange(items.ToArray());
        }

        private void OnBoundValueChanged()
        {
            if (BoundValueChanged != null)
                BoundValueChanged(this, EventArgs.Empty);
        }
    }
}
