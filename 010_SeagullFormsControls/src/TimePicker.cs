/*
 * A time-only DateTimePicker with up-down buttons; its Format pattern drives both the displayed
 * format (through DatePicker.GetDisplayFormat) and the bound-value text, and setting BoundValue
 * changes only the time of day.
 */
namespace Seagull.Forms.Controls
{
    using System;
    using System.Windows.Forms;
    using Seagull.Data.Formatting;

    /// <summary>
    /// A time input with up-down buttons; its bound value is the time written in its format pattern.
    /// </summary>
    public class TimePicker : DateTimePicker, IDataEntrySingleBinding
    {
        /// <summary>
        /// "t" is the default pattern; assigning null or empty to Format restores it.
        /// </summary>
        private string _format = "t";

        public TimePicker()
        {
            base.Format = DateTimePickerFormat.Custom;
            ShowUpDown = true;
            CustomFormat = DatePicker.GetDisplayFormat(_format);
        }

        public event EventHandler BoundValueChanged;

        public DataEntryControlAlignment Alignment { get; set; }
        public DateTimeDelta Offset { get; set; }

        /// <summary>The format pattern of the bound value.</summary>
        public new string Format
        {
            get { return _format; }
            set
            {
                _format = string.IsNullOrEmpty(value) ? "t" : value;
                CustomFormat = DatePicker.GetDisplayFormat(_format);
            }
        }

        public string BoundValue
        {
            get { return DatePicker.FormatDate(Value, _format); }
            set
            {
                DateTime time;
                if (DatePicker.TryParseDate(value, _format, out time))
                    Value = Value.Date + time.TimeOfDay;
            }
        }

        protected override void OnValueChanged(EventArgs eventargs)
        {
            base.OnValueChanged(eventargs);
            // Every change of Value, including one from BoundValue, raises BoundValueChanged.
            if (BoundValueChanged != null)
                BoundValueChanged(this, eventargs);
        }
    }
}
