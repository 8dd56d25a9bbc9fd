/*
 * Keeps a string bound value over a combo box of DataEntryListItem entries, matching items by
 * Value rather than by the caption shown. Both a selection change and a text change raise
 * BoundValueChanged, so choosing one item can raise it twice.
 */
namespace Seagull.Forms.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;

    /// <summary>
    /// A drop-down list of items; its bound value is the value of the item chosen (or the text typed, where the
    /// list takes input).
    /// </summary>
    public class DataEntryComboBox : ComboBox, IDataEntrySingleBinding, IDataEntryListControl
    {
        public event EventHandler BoundValueChanged;

        public DataEntryControlAlignment Alignment { get; set; }

        public string BoundValue
        {
            get
            {
                DataEntryListItem item = SelectedItem as DataEntryListItem;
                // A chosen item gives its Value; with none chosen, a DropDownList, which takes no
                // typing, yields an empty string, while an editable list yields the typed Text.
                return item != null ? item.Value : DropDownStyle == ComboBoxStyle.DropDownList ? string.Empty : Text;
            }
            set
            {
                // Takes the first item whose Value equals the string, so later duplicates are
                // never chosen. With no match, a DropDownList clears the selection and an editable
                // list shows the value as typed text.
                DataEntryListItem item = Items.OfType<DataEntryListItem>().FirstOrDefault(i => i.Value == value);
                if (item != null)
                    SelectedItem = item;
                else if (DropDownStyle == ComboBoxStyle.DropDownList)
                    SelectedIndex = -1;
                else
                    Text = value;
            }
        }

        public void SetNumberOfVisibleLines(int lines)
        {
            MaxDropDownItems = lines;
        }

        public void SetToolTip(string text, DataEntryToolTipController toolTipController)
        {
            toolTipController.SetToolTip(this, text);
        }

        public void SetItems(IEnumerable<DataEntryListItem> items)
        {
            Items.Clear();
            // Items are listed by ToString, which returns the Caption.
            Items.AddRange(items.ToArray());
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            OnBoundValueChanged();
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            OnBoundValueChanged();
        }

        private void OnBoundValueChanged()
        {
            if (BoundValueChanged != null)
                BoundValueChanged(this, EventArgs.Empty);
        }
    }
}
