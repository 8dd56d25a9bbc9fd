using System;
using System.Globalization;

namespace Seagull.Framework.Extensions
{
    public static partial class StringExtensions
    {
        public static bool Contains(this string source, string value, StringComparison comparisonType)
        {
            return source.IndexOf(value, comparisonType) >= 0;
        }

        /// <summary>
        /// When the text reads as a date/time (current culture, else invariant), returns it in the
        /// sortable form databases accept ("yyyy-MM-dd HH:mm:ss"); otherwise returns the text unchanged.
        /// </summary>
        public static string TryToSortableDatabaseDateTime(this string text)
        {
            DateTime dateTime;
            if (DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out dateTime) ||
                DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTime))
            {
                return dateTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            }
            return text;
        }
    }
}
