namespace Seagull.Forms.Controls
{
    using System;
    using System.Globalization;
    using System.Windows.Forms;
    using Seagull.Data.Formatting;

    /// <summary>
    /// A date input with a drop-down calendar; its bound value is the date written in its format pattern (a one-letter
    /// standard pattern, a custom pattern or an extended one such as the day of the year "j").
    /// </summary>
    public class DatePicker : DateTimePicker, IDataEntrySingleBinding
    {
        /// <summary>The specifiers of the extended patterns, which the date box can't show.</summary>
        private const string ExtendedSpecifiers = "juUvVwWY";

        /// <summary>
        /// "d" is the short date pattern.
        /// </summary>
        private string _format = "d";

        public DatePicker()
        {
            // The box always uses a custom format; the new Format below keeps the bound pattern
            // apart from it.
            base.Format = DateTimePickerFormat.Custom;
            CustomFormat = GetDisplayFormat(_format);
        }

        public event EventHandler BoundValueChanged;

        public DataEntryControlAlignment Alignment { get; set; }
        public bool ShowToday { get; set; }
        public bool ShowWeekNumbers { get; set; }
        public bool ShowClock { get; set; }
        public DevExpress.XtraEditors.Controls.WeekNumberRule WeekNumberRule { get; set; }
        public DateTimeDelta Offset { get; set; }

        /// <summary>The format pattern of the bound value.</summary>
        public new string Format
        {
            get { return _format; }
            set
            {
                // Null or empty falls back to "d".
                _format = string.IsNullOrEmpty(value) ? "d" : value;
                CustomFormat = GetDisplayFormat(_format);
            }
        }

        public string BoundValue
        {
            get { return FormatDate(Value, _format); }
            set
            {
                DateTime date;
                // Unreadable text keeps the current date; a date outside MinDate..MaxDate is
                // clamped, because setting Value out of range throws.
                if (TryParseDate(value, _format, out date))
                    Value = date < MinDate ? MinDate : date > MaxDate ? MaxDate : date;
            }
        }

        /// <summary>Whether the pattern uses a specifier beyond those of .NET (day of year, week numbers...).</summary>
        public static bool IsExtendedDateFormat(string pattern)
        {
            // Alone, 'u', 'U' and 'Y' are .NET standard patterns, so they count as extended only
            // inside longer patterns; "j" alone is extended.
            return !string.IsNullOrEmpty(pattern) && (pattern.Length > 1 || "uUY".IndexOf(pattern[0]) < 0) && DateTimeTypeFormatter.PatternContainsSpecifier(pattern, ExtendedSpecifiers);
        }

        internal static string FormatDate(DateTime value, string pattern)
        {
            // Only a standard one-letter pattern goes through .NET formatting.
            return pattern.Length == 1 && !IsExtendedDateFormat(pattern) ? value.ToString(pattern, CultureInfo.CurrentCulture) : new DateTimeTypeFormatter().Format(value, pattern);
        }

        internal static bool TryParseDate(string text, string pattern, out DateTime value)
        {
            if (string.IsNullOrEmpty(text))
            {
                value = DateTime.MinValue;
                return false;
            }
            // Order: exact pattern, then the extended parser (not for one-letter standard
            // patterns), then a free parse in the current culture.
            return DateTime.TryParseExact(text, pattern, CultureInfo.CurrentCulture, DateTimeStyles.None, out value)
                || ((pattern.Length > 1 || IsExtendedDateFormat(pattern)) && DateTimeExtendedParser.TryParseExtendedPatterns(text, pattern, out value))
                || DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out value);
        }

        /// <summary>The custom format of the box that shows the value: the pattern, or the one it stands for.</summary>
        internal static string GetDisplayFormat(string pattern)
        {
            DateTimeFormatInfo info = CultureInfo.CurrentCulture.DateTimeFormat;
            if (IsExtendedDateFormat(pattern))
                return info.ShortDatePattern;
            // A one-letter pattern becomes the culture's first full pattern for it, e.g. "d" gives
            // "M/d/yyyy" in en-US.
            return pattern.Length == 1 ? info.GetAllDateTimePatterns(pattern[0])[0] : pattern;
        }

        protected override void OnValueChanged(EventArgs eventargs)
        {
            base.OnValueChanged(eventargs);
            if (BoundValueChanged != null)
                BoundValueChanged(this, eventargs);
        }
    }
}
