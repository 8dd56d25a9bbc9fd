using System;

namespace Seagull.Data.Formatting
{
    /// <summary>
    /// The value of Offset represents number of DeltaUnits to be added or subtracted
    /// from a base DateTime to get a resultant DateTime.
    /// </summary>
    public class DateTimeDelta
    {
        /// <summary>
        /// Offset is the positive or negative offset.
        /// </summary>
        public int Offset { get; set; }

        /// <summary>
        /// Units specify what type of offset to apply.
        /// </summary>
        public DateTimeDeltaUnits Units { get; set; }

        /// <summary>
        /// Default ctor defaults Offset to zero and Units to days.
        /// Zero offset basically makes the resultant DateTime as the original.
        /// </summary>
        public DateTimeDelta()
        {
            // Zero days leaves a DateTime unchanged under both operators.
            this.Offset = 0;
            this.Units = DateTimeDeltaUnits.Days;
        }

        /// <summary>
        /// Initialize Offset and Units.
        /// </summary>
        /// <param name="offset"></param>
        /// <param name="units"></param>
        public DateTimeDelta(int offset, DateTimeDeltaUnits units)
        {
            Offset = offset;
            this.Units = units;
        }

        #region Public static operators

        /// <summary>
        /// Add a DateTime to a DateTimeDelta to get a new DateTime
        /// </summary>
        /// <param name="dateTime">The desired DateTime</param>
        /// <param name="delta">The DateTimeDelta to add.</param>
        public static DateTime operator +(DateTime dateTime, DateTimeDelta delta)
        {
            // A Units value not handled below returns the DateTime unchanged. A null delta throws
            // NullReferenceException. The Add methods throw ArgumentOutOfRangeException when the
            // result falls outside the DateTime range.
            switch (delta.Units)
            {
                case DateTimeDeltaUnits.Seconds:
                    dateTime = dateTime.AddSeconds(delta.Offset);
                    break;
                case DateTimeDeltaUnits.Minutes:
                    dateTime = dateTime.AddMinutes(delta.Offset);
                    break;
                case DateTimeDeltaUnits.Hours:
                    dateTime = dateTime.AddHours(delta.Offset);
                    break;
                case DateTimeDeltaUnits.Days:
                    dateTime = dateTime.AddDays(delta.Offset);
                    break;
                case DateTimeDeltaUnits.Weeks:
                    // Weeks are added as days; an Offset of 3 becomes AddDays(21).
                    dateTime = dateTime.AddDays((delta.Offset) * 7);
                    break;
                case DateTimeDeltaUnits.Months:
                    // AddMonths clamps to the end of the month, so Jan 31 plus 1 month is Feb 28
                    // or 29. Subtracting and then adding back need not give the start: Mar 31 - 1
                    // month = Feb 28, and + 1 month = Mar 28.
                    dateTime = dateTime.AddMonths(delta.Offset);
                    break;
                case DateTimeDeltaUnits.Years:
                    // Feb 29 plus one year becomes Feb 28.
                    dateTime = dateTime.AddYears(delta.Offset);
                    break;
            }
            // DateTime is a value type, so the caller's value is never changed; only the returned
            // copy moves.
            return dateTime;
        }

        /// <summary>
        /// Subtract a DateTimeDelta from a DateTime to get a new DateTime
        /// </summary>
        /// <param name="dateTime">The base DateTime</param>
        /// <param name="delta">The DateTimeDelta to subtract.</param>
        public static DateTime operator -(DateTime dateTime, DateTimeDelta delta)
        {
            // Mirrors operator + with the offset negated, with the same range and null rules.
            switch (delta.Units)
            {
                case DateTimeDeltaUnits.Seconds:
                    dateTime = dateTime.AddSeconds(-delta.Offset);
                    break;
                case DateTimeDeltaUnits.Minutes:
                    dateTime = dateTime.AddMinutes(-delta.Offset);
                    break;
                case DateTimeDeltaUnits.Hours:
                    dateTime = dateTime.AddHours(-delta.Offset);
                    break;
                case DateTimeDeltaUnits.Days:
                    dateTime = dateTime.AddDays(-delta.Offset);
                    break;
                case DateTimeDeltaUnits.Weeks:
                    dateTime = dateTime.AddDays(-(delta.Offset) * 7);
                    break;
                case DateTimeDeltaUnits.Months:
                    dateTime = dateTime.AddMonths(-delta.Offset);
                    break;
                case DateTimeDeltaUnits.Years:
                    dateTime = dateTime.AddYears(-delta.Offset);
                    break;
            }
            return dateTime;
        }
        #endregion
    }
}
