using System.Collections.Generic;

namespace Seagull.Data.Formatting
{
    /// <summary>
    /// A list of CalendarListItems
    /// </summary>
    public class CalendarList :
        System.Collections.Generic.List<Seagull.Data.Formatting.CalendarListItem>
    {
        /// <summary>
        /// Starts empty; callers fill it with CalendarListItem entries.
        /// </summary>
        public CalendarList()
        {
        }
    }
}
