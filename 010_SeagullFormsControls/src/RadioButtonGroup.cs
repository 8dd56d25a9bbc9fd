/*
 * A transparent flow panel that SetItems fills with one radio button per list item, each tagged
 * with its item's value. BoundValue reads or sets the checked button by comparing tags, and a
 * button becoming checked raises BoundValueChanged. The padding properties set every button's
 * margins, both on new buttons and on buttons already present.
 */
namespace Seagull.Forms.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;

    /// <summary>
    /// A group of radio buttons, one per list item; its bound value is the value of the button checked.
    /// </summary>
    public class RadioButtonGroup : FlowLayoutPanel, IDataEntrySingleBinding, IDataEntryListControl, ITransparentControl
    {
        private Orientation _orientation = Orientation.Vertical;
        private int _verticalPadding;
        private int _horizontalPadding;

        public RadioButtonGroup()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            BackColor = Color.Transparent;
            FlowDirection = FlowDirection.TopDown;
            // Without wrapping, buttons stay in a single column, or in a single row when
            // Orientation is Horizontal.
            WrapContents = false;
        }

        public event EventHandler BoundValueChanged;

        public RightToLeft ReadingOrder
        {
            get { return RightToLeft; }
            set { RightToLeft = value; }
        }

        public Orientation Orientation
        {
            get { return _orientation; }
            set
            {
                _orientation = value;
                // Horizontal lays buttons out left to right; any other value lays them out
                // top-down.
                FlowDirection = value == Orientation.Horizontal ? FlowDirection.LeftToRight : FlowDirection.TopDown;
            }
        }

        public int VerticalPadding
        {
            get { return _verticalPadding; }
            // Padding is halved onto opposite sides of each button, so neighbours end up the full
            // amount apart; odd values lose a pixel, e.g. 5 gives 2 per side and 4 between
            // buttons.
            set { _verticalPadding = value; SpaceButtons(); }
        }

        public int HorizontalPadding
        {
            get { return _horizontalPadding; }
            set { _horizontalPadding = value; SpaceButtons(); }
        }

        public string BoundValue
        {
            get
            {
                RadioButton button = Controls.OfType<RadioButton>().FirstOrDefault(b => b.Checked);
                // Returns empty when no button is checked; otherwise returns the tag SetItems
                // stored.
                return button == null ? string.Empty : (string)button.Tag;
            }
            set
            {
                foreach (RadioButton button in Controls.OfType<RadioButton>())
                    button.Checked = (string)button.Tag == value;
            }
        }

        public void SetItems(IEnumerable<DataEntryListItem> items)
        {
            // Replaces every button, so the previously checked value is not kept.
            Controls.Clear();
            foreach (DataEntryListItem item in items)
            {
                RadioButton button = new RadioButton { Text = item.Caption, Tag = item.Value, AutoSize = true, BackColor = Color.Transparent };
                button.CheckedChanged += (sender, e) =>
                {
                    // Only the button becoming checked raises the event, so one change of
                    // selection fires once rather than also for the button being unchecked.
                    if (((RadioButton)sender).Checked && BoundValueChanged != null)
                        BoundValueChanged(this, EventArgs.Empty);
                };
                Controls.Add(button);
            }
            // New buttons take the current padding.
            SpaceButtons();
        }

        private void SpaceButtons()
        {
            foreach (Control button in Controls)
                button.Margin = new Padding(_horizontalPadding / 2, _verticalPadding / 2, _horizontalPadding / 2, _verticalPadding / 2);
        }
    }
}
