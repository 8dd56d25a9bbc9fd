/*
 * Pairs a track bar with a text box docked beside it that shows the current value, formatted by
 * NumericTypeFormatterSettings when those are set. Moving the slider reshows the value and raises
 * BoundValueChanged, and leaving an editable display parses its text back through BoundValue.
 * Changes to the display's location, width, the maximum or the number settings go through
 * LayoutDisplay, which docks, sizes and refreshes the display.
 */
namespace Seagull.Forms.Controls
{
    using System;
    using System.Globalization;
    using System.Windows.Forms;
    using Seagull.Data.Formatting;

    /// <summary>
    /// A slider with a display of its value beside it (which may take input); its bound value is the number chosen.
    /// </summary>
    public class DataEntrySlider : UserControl, IDataEntrySingleBinding, ITransparentControl
    {
        private readonly TrackBar _track = new TrackBar { Dock = DockStyle.Fill, AutoSize = false };
        private readonly TextBox _display = new TextBox { ReadOnly = true };
        private LinkedDisplayControlLocation _displayLocation = LinkedDisplayControlLocation.Right;
        private NumericTypeFormatterSettings _numericSettings;
        private int _displayWidth = 48;

        public DataEntrySlider()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            BackColor = System.Drawing.Color.Transparent;
            Controls.Add(_track);
            Controls.Add(_display);
            // Every change of the track's value, whether dragged or set through BoundValue,
            // reshows the text and raises BoundValueChanged.
            _track.ValueChanged += (sender, e) =>
            {
                ShowValue();
                if (BoundValueChanged != null)
                    BoundValueChanged(this, EventArgs.Empty);
            };
            // Text that cannot be parsed leaves the value unchanged, and the formatted value is
            // shown again because the setter always calls ShowValue.
            _display.Leave += (sender, e) => BoundValue = _display.Text;
            // Set before the first LayoutDisplay, so the starting width is measured rather than
            // the fixed 48 pixels; later changes of AutoDisplayWidth take effect only at the next
            // LayoutDisplay call.
            AutoDisplayWidth = true;
            LayoutDisplay();
        }

        public event EventHandler BoundValueChanged;

        public Orientation Orientation { get { return _track.Orientation; } set { _track.Orientation = value; } }
        public int Minimum { get { return _track.Minimum; } set { _track.Minimum = value; ShowValue(); } }
        public int Maximum { get { return _track.Maximum; } set { _track.Maximum = value; LayoutDisplay(); } }
        public int TickFrequency { get { return _track.TickFrequency; } set { _track.TickFrequency = value; } }
        public int SmallChange { get { return _track.SmallChange; } set { _track.SmallChange = value; } }
        public int LargeChange { get { return _track.LargeChange; } set { _track.LargeChange = value; } }
        public TickStyle TickStyle { get { return _track.TickStyle; } set { _track.TickStyle = value; } }
        public bool DisplayEditable { get { return !_display.ReadOnly; } set { _display.ReadOnly = !value; } }
        public LinkedDisplayControlLocation DisplayLocation { get { return _displayLocation; } set { _displayLocation = value; LayoutDisplay(); } }
        public bool AutoDisplayWidth { get; set; }
        public int DisplayWidth { get { return _displayWidth; } set { _displayWidth = value; LayoutDisplay(); } }
        /// <summary>
        /// Negative padding is raised to zero and the value applies to all four sides.
        /// </summary>
        public int DisplayPadding { get { return Padding.All; } set { Padding = new Padding(Math.Max(0, value)); } }

        public NumericTypeFormatterSettings NumericSettings
        {
            get { return _numericSettings; }
            set { _numericSettings = value; LayoutDisplay(); }
        }

        public string BoundValue
        {
            get { return _track.Value.ToString(CultureInfo.InvariantCulture); }
            set
            {
                decimal number;
                // Tries the invariant culture first, then the current one. The number is rounded
                // with decimal rounding to even and clamped to Minimum..Maximum; e.g. 12.6 with a
                // maximum of 10 gives 10, and 2.5 gives 2.
                if (decimal.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out number) || decimal.TryParse(value, NumberStyles.Any, CultureInfo.CurrentCulture, out number))
                    _track.Value = (int)Math.Max(_track.Minimum, Math.Min(_track.Maximum, Math.Round(number)));
                ShowValue();
            }
        }

        public void SetToolTip(string text, DataEntryToolTipController toolTipController)
        {
            toolTipController.SetToolTip(_track, text);
            toolTipController.SetToolTip(_display, text);
        }

        private string FormatValue(int value)
        {
            return _numericSettings == null ? value.ToString(CultureInfo.CurrentCulture) : NumberInputBox.FormatNumber(_numericSettings, value);
        }

        private void ShowValue()
        {
            _display.Text = FormatValue(_track.Value);
        }

        private void LayoutDisplay()
        {
            _display.Visible = _displayLocation != LinkedDisplayControlLocation.None;
            // None hides the display; Right and any value not named here dock it on the right.
            _display.Dock = _displayLocation == LinkedDisplayControlLocation.Left ? DockStyle.Left
                : _displayLocation == LinkedDisplayControlLocation.Above ? DockStyle.Top
                : _displayLocation == LinkedDisplayControlLocation.Below ? DockStyle.Bottom : DockStyle.Right;
            // With auto width, measures the formatted Maximum plus one extra digit and adds 8
            // pixels, so the display fits the widest value; otherwise the fixed DisplayWidth is
            // used.
            _display.Width = AutoDisplayWidth ? TextRenderer.MeasureText(FormatValue(_track.Maximum) + "0", _display.Font).Width + 8 : _displayWidth;
            ShowValue();
        }
    }
}
