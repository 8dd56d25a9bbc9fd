/*
 * A one-day calendar whose chosen day is exchanged as short-date text, raising BoundValueChanged
 * whenever the date changes.
 */
namespace Seagull.Forms.Controls
{
    using System;
    using Seagull.Data.Formatting;

    /// <summary>
    /// A month calendar; its bound value is the date chosen in the short date pattern.
    /// </summary>
    public class MonthCalendar : System.Windows.Forms.MonthCalendar, IDataEntrySingleBinding
    {
        public MonthCalendar()
        {
            // Keeps SelectionStart the only chosen day, which BoundValue reads.
            MaxSelectionCount = 1;
        }

        public event EventHandler BoundValueChanged;

        public DevExpress.XtraEditors.Controls.WeekNumberRule WeekNumberRule { get; set; }
        public DateTimeDelta Offset { get; set; }

        public string BoundValue
        {
            get { return DatePicker.FormatDate(SelectionStart, "d"); }
            set
            {
                DateTime date;
                // Text that fails to parse, or a date outside MinDate..MaxDate, is ignored and the
                // selection stays as it was.
                if (DatePicker.TryParseDate(value, "d", out date) && date >= MinDate && date <= MaxDate)
                    SetDate(date);
            }
        }

        protected override void OnDateChanged(System.Windows.Forms.DateRangeEventArgs drevent)
        {
            base.OnDateChanged(drevent);
            // Raised after the base handler, so listeners reading BoundValue see the new date;
            // BoundValue's own setter also triggers it through SetDate.
            if (BoundValueChanged != null)
                BoundValueChanged(this, EventArgs.Empty);
        }
    }
}
