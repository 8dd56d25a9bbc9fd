/*
 * A NumericUpDown that writes its value through a NumericTypeFormatter when numeric settings are
 * present, reads text back in either that format or the current culture, and clamps every parsed
 * number into Minimum..Maximum. BoundValue exchanges the number as invariant-culture text,
 * independent of how it is shown. Assigning NumericSettings adjusts DecimalPlaces and reformats
 * the text at once. Each change of Value raises BoundValueChanged.
 */
namespace Seagull.Forms.Controls
{
    using System;
    using System.Globalization;
    using System.Windows.Forms;
    using Seagull.Data.Formatting;

    /// <summary>
    /// A number input with step buttons; it shows the number in the numeric format of its data source (number,
    /// currency, percentage or fraction) and keeps it within the range; its bound value is the plain number.
    /// </summary>
    public class NumberInputBox : NumericUpDown, IDataEntrySingleBinding
    {
        public enum ButtonMode
        {
            Vertical,
            Horizontal,
            PlusMinus,
            Calculator,
            None
        }

        /// <summary>
        /// The constructor sets -Limit..Limit as the range; MinValue and MaxValue can change it
        /// later.
        /// </summary>
        private const decimal Limit = 999999999999999m;
        private NumericTypeFormatterSettings _numericSettings;
        private ButtonMode _mode;

        public NumberInputBox()
        {
            Minimum = -Limit;
            Maximum = Limit;
            DecimalPlaces = 2;
        }

        public event EventHandler BoundValueChanged;

        public DataEntryControlAlignment Alignment
        {
            // TextAlign values other than Right or Center read as Left.
            get { return TextAlign == HorizontalAlignment.Right ? DataEntryControlAlignment.Right : TextAlign == HorizontalAlignment.Center ? DataEntryControlAlignment.Center : DataEntryControlAlignment.Left; }
            set { TextAlign = value == DataEntryControlAlignment.Right ? HorizontalAlignment.Right : value == DataEntryControlAlignment.Center ? HorizontalAlignment.Center : HorizontalAlignment.Left; }
        }

        public ButtonMode Mode
        {
            get { return _mode; }
            set
            {
                _mode = value;
                // Only Horizontal puts the step buttons on the left; every other mode, including
                // None, leaves them on the right.
                UpDownAlign = value == ButtonMode.Horizontal ? LeftRightAlignment.Left : LeftRightAlignment.Right;
            }
        }

        public new double Increment
        {
            get { return (double)base.Increment; }
            // Converts to decimal, so a double outside decimal's range throws OverflowException
            // here.
            set { base.Increment = (decimal)value; }
        }

        public decimal MinValue
        {
            get { return Minimum; }
            set { Minimum = value; }
        }

        public decimal MaxValue
        {
            get { return Maximum; }
            set { Maximum = value; }
        }

        /// <summary>The input mask of the numeric format (as made by <see cref="MaskHelper.GetCustomMask"/>).</summary>
        public string Mask { get; set; }

        public NumericTypeFormatterSettings NumericSettings
        {
            get { return _numericSettings; }
            set
            {
                _numericSettings = value;
                // Unlimited precision keeps the current DecimalPlaces; otherwise the settings'
                // places are clamped to 0..99, e.g. -1 becomes 0 and 120 becomes 99.
                if (value != null && value.Precision != NumericPrecisionType.Unlimited)
                    DecimalPlaces = Math.Max(0, Math.Min(99, value.DecimalPlaces));
                // Reformats immediately so new settings show without waiting for a value change;
                // null settings fall back to the base formatting.
                UpdateEditText();
            }
        }

        public string BoundValue
        {
            get { return Value.ToString(CultureInfo.InvariantCulture); }
            set
            {
                decimal number;
                // Invariant text is tried first, matching what the getter writes, then the shown
                // format such as "$1,234.50"; unparsable text leaves Value unchanged, and a parsed
                // -5 with Minimum 0 is stored as 0.
                if (decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out number) || TryParse(value, out number))
                    Value = Math.Max(Minimum, Math.Min(Maximum, number));
            }
        }

        /// <summary>Writes the number in the numeric format given.</summary>
        public static string FormatNumber(NumericTypeFormatterSettings settings, decimal number)
        {
            NumericTypeFormatter formatter = new NumericTypeFormatter { Settings = settings };
            // Settings must not be null since its Type is read; types other than Currency,
            // Percentage or Fraction use plain Format.
            switch (settings.Type)
            {
                case NumericType.Currency:
                    return formatter.FormatCurrency(number);
                case NumericType.Percentage:
                    return formatter.FormatPercentage(number);
                case NumericType.Fraction:
                    return formatter.FormatFraction(number);
                default:
                    return formatter.Format(number);
            }
        }

        protected override void UpdateEditText()
        {
            if (_numericSettings == null)
                base.UpdateEditText();
            else
                Text = FormatNumber(_numericSettings, Value);
        }

        protected override void ValidateEditText()
        {
            decimal number;
            // Typed text that cannot be parsed leaves Value as it was; clearing UserEdit and
            // calling UpdateEditText then rewrites the box from Value, replacing bad input with
            // the last valid number.
            if (TryParse(Text, out number))
                Value = Math.Max(Minimum, Math.Min(Maximum, number));
            UserEdit = false;
            UpdateEditText();
        }

        protected override void OnValueChanged(EventArgs e)
        {
            // Fires for every Value change, from the buttons, typing or BoundValue, and passes on
            // the same event args.
            base.OnValueChanged(e);
            if (BoundValueChanged != null)
                BoundValueChanged(this, e);
        }

        /// <summary>Reads a number as shown (with the currency, percent and group signs of its format) or typed.</summary>
        private bool TryParse(string text, out decimal number)
        {
            // Uses the format's own symbols when settings exist, otherwise the current culture's.
            NumberFormatInfo info = _numericSettings != null ? _numericSettings.NumberFormatInfo : NumberFormatInfo.CurrentInfo;
            // Percent signs are stripped because NumberStyles.Any does not accept them; "12.5 %"
            // reads as 12.5, not 0.125, and null counts as empty text, which fails to parse.
            text = (text ?? string.Empty).Replace(info.PercentSymbol, string.Empty).Trim();
            // Falls back to the current culture so text typed in the user's usual format still
            // parses when the settings use other separators.
            return decimal.TryParse(text, NumberStyles.Any, info, out number) || decimal.TryParse(text, NumberStyles.Any, CultureInfo.CurrentCulture, out number);
        }
    }
}
