/*
 * Wraps a System.Globalization.Calendar so it can be shown in a list, and maps the calendar's
 * runtime type to a resource string that serves as its name. ToString returns that name, and
 * CompareTo orders items by it, so sorting a list of these items sorts it alphabetically by
 * display name. The calendar is set once in the constructor and is only read afterwards.
 */
using System;
using System.Linq;

namespace Seagull.Data.Formatting
{
    /// <summary>
    /// This is a data object class to provide a Calendar list box item.
    /// </summary>
    public class CalendarListItem : System.IComparable
    {
        /// <summary>
        /// The calendar for this list item.
        /// </summary>
        private System.Globalization.Calendar _calendar;
        /// <summary>
        /// Returns the exact instance given to the constructor, which may be null.
        /// </summary>
        public System.Globalization.Calendar Calendar
        {
            get
            {
                return _calendar;
            }
        }

		/// <summary>
		/// The display name for the calendar.
		/// </summary>
		public String DisplayName
		{
			get
			{
                // The checks run top to bottom and the first matching type wins.
                // ChineseLunisolarCalendar derives from EastAsianLunisolarCalendar, so it must be
                // tested before the base class, or it would get the generic East Asian name.
                if (_calendar is System.Globalization.GregorianCalendar)
                {
                    return Seagull.Data.Formatting.Properties.Resources.IdsGregorianCalendar;
                }
                else if (_calendar is System.Globalization.ChineseLunisolarCalendar)
                {
                    return Seagull.Data.Formatting.Properties.Resources.IdsChineseLunisolarCalendar;
                }
                else if (_calendar is System.Globalization.EastAsianLunisolarCalendar)
                {
                    return Seagull.Data.Formatting.Properties.Resources.IdsEastAsianLunisolarCalendar;
                }
                else if (_calendar is System.Globalization.HebrewCalendar)
                {
                    return Seagull.Data.Formatting.Properties.Resources.IdsHebrewCalendar;
                }
                else if (_calendar is System.Globalization.HijriCalendar)
                {
                    return Seagull.Data.Formatting.Properties.Resources.IdsArabicHijriCalendar;
                }
                else if (_calendar is System.Globalization.JapaneseCalendar)
                {
                    return Seagull.Data.Formatting.Properties.Resources.IdsJapaneseEmporerReignCalendar;
                }
                else if (_calendar is System.Globalization.JapaneseLunisolarCalendar)
                {
                    return Seagull.Data.Formatting.Properties.Resources.IdsJapaneseLunisolarCalendar;
                }
                else if (_calendar is System.Globalization.JulianCalendar)
                {
                    return Seagull.Data.Formatting.Properties.Resources.IdsJulianCalendar;
                }
                else if (_calendar is System.Globalization.KoreanCalendar)
                {
                    return Seagull.Data.Formatting.Properties.Resources.IdsKoreanCalendar;
                }
                else if (_calendar is System.Globalization.KoreanLunisolarCalendar)
                {
                    return Seagull.Data.Formatting.Properties.Resources.IdsKoreanLunisolarCalendar;
                }
                else if (_calendar is System.Globalization.PersianCalendar)
                {
                    return Seagull.Data.Formatting.Properties.Resources.IdsPersianCalendar;
                }
                else if (_calendar is System.Globalization.TaiwanCalendar)
                {
                    return Seagull.Data.Formatting.Properties.Resources.IdsTaiwanCalendar;
                }
                else if (_calendar is System.Globalization.ThaiBuddhistCalendar)
                {
                    return Seagull.Data.Formatting.Properties.Resources.IdsThaiBuddhistCalendar;
                }
                else if (_calendar is System.Globalization.UmAlQuraCalendar)
                {
                    return Seagull.Data.Formatting.Properties.Resources.IdsUm_al_QuraCalendar;
                }
                else
                {
                    // Reached for any calendar type not tested above. It is also reached for a
                    // null calendar, because every "is" test is false for null.
                    return Seagull.Data.Formatting.Properties.Resources.IdsOther;
                }
			}
		}

        /// <summary>
        /// Create a CalendarListItem from a calendar.
        /// </summary>
        /// <param name="calendar"></param>
        public CalendarListItem(System.Globalization.Calendar calendar)
        {
            _calendar = calendar;
        }

        /// <summary>
        /// Return the display string which is calendar display name.
        /// </summary>
        /// <returns>Returns the calendar display name.</returns>
        public override string ToString()
        {
            return this.DisplayName;
        }

        /// <summary>
        /// Compares display names with the string's culture-sensitive CompareTo. Two items with the
        /// same name, such as two calendars that both fall back to the generic name, therefore
        /// compare as equal (0). The other object is read through its ToString, so its own type is
        /// not checked.
        /// </summary>
        public int CompareTo(object obj)
        {
            return this.ToString().CompareTo(obj.ToString());
        }
    }
}
