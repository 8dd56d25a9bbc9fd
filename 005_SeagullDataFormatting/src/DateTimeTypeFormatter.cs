/*
 * Builds lists of cultures, calendars and date and time pattern choices for a picker, and turns a
 * DateTime into text using a pattern language that extends .NET custom format strings. Each
 * pattern list item pairs a pattern with sample text made by running Format on the fixed
 * SampleDate, so samples follow the current Settings (culture and UTC flag). Format splits a
 * pattern into unquoted runs and quoted or escaped runs. SubstituteExtendedPattern rewrites the
 * extra tokens (@-prefixed standard formats, j, u, U, v, V, w, W, Y) in the unquoted runs, the
 * literal runs are copied untouched, and the result goes to DateTime.ToString with the settings'
 * DateTimeFormatInfo. When Settings.CultureID is the legacy ID, listing and formatting go to two
 * caller-supplied delegates instead, and a missing delegate yields an empty list or an empty
 * string.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Text;

using Seagull.Data.Formatting.Properties;


namespace Seagull.Data.Formatting
{
    /// <summary>    
    /// Serves formats for DateTime types.    
    /// </summary>    
    public class DateTimeTypeFormatter
    {

        #region Member Variables

        /// <summary>
        /// Fixed moment used to render every sample string: a Wednesday, day 73 of 2001, at
        /// 13:30:55. Its Kind is Unspecified, so when Settings.TimeZoneUTC is set, Format treats it
        /// as local time before converting it.
        /// </summary>
        private readonly DateTime SampleDate = new DateTime(2001, 3, 14, 13, 30, 55);
        /// <summary>
        /// Supplies the culture, pattern, format info and UTC choice for every list and format
        /// call. The Settings setter can replace the whole object, and each method reads it at call
        /// time, so results follow whatever object is current when the call is made.
        /// </summary>
        private DateTimeTypeFormatterSettings _settings = new DateTimeTypeFormatterSettings();
        /// <summary>
        /// Culture cache, null until the first GetAvailableCultures call builds it; later calls
        /// only add or remove the legacy entry.
        /// </summary>
        private CultureList _availableCultures;
        /// <summary>
        /// Called to format a date or time in a legacy format; when it is null, legacy formatting
        /// returns an empty string.
        /// </summary>
        private DateTimeTypeFormatter.GetLegacyDateTimeFormatString _getLegacyDateTimeFormatEventHandler;
        /// <summary>
        /// Called to list legacy date or time patterns; when it is null or returns null, the legacy
        /// pattern lists come back empty.
        /// </summary>
        private DateTimeTypeFormatter.GetLegacyPatternList _getLegacyPatternListEventHandler;
        /// <summary>
        /// Read by GetAvailableCultures on every call, so switching it on or off takes effect even
        /// on the already cached list.
        /// </summary>
        private bool _supportLegacyFormats;

        // Delegates

        /// <summary>
        /// DateTimeTypeFormatter.GetLegacyDateTimeFormatString, an event handler.  Gets a date or time string, from a legacy format.
        /// </summary>
        /// <param name="sender">
        /// The formatter making the request.
        /// </param>
        /// <param name="eventArgs">
        /// Which legacy format to use, whether it's a date or a time, and the date or time to format.
        /// </param>
        public delegate string GetLegacyDateTimeFormatString(object sender, LegacyFormatterEventArgs eventArgs);

        /// <summary>
        /// DateTimeTypeFormatter.GetLegacyPatternList, an event handler.  Gets a pattern list from a legacy format.
        /// </summary>
        /// <param name="sender">
        /// The formatter making the request.
        /// </param>
        /// <param name="eventArgs">
        /// Whether date or time patterns are wanted, and the sample date to show.
        /// </param>
        public delegate DateTimePatternList GetLegacyPatternList(object sender, LegacyFormatterEventArgs eventArgs);

        #endregion

        #region Properties

        public GetLegacyDateTimeFormatString GetLegacyDateTimeFormatEventHandler
        {
            get { return _getLegacyDateTimeFormatEventHandler; }
            set { _getLegacyDateTimeFormatEventHandler = value; }
        }

        public GetLegacyPatternList GetLegacyPatternListEventHandler
        {
            get { return _getLegacyPatternListEventHandler; }
            set { _getLegacyPatternListEventHandler = value; }
        }

        public DateTimeTypeFormatterSettings Settings
        {
            get { return _settings; }
            set { _settings = value; }
        }

        public bool SupportLegacyFormats
        {
            get { return _supportLegacyFormats; }
            set { _supportLegacyFormats = value; }
        }

        public string LegacyFormatCultureName
        {
            // Display name of the legacy culture entry, looked up from ManagedStrings on every
            // read.
            get { return ManagedStrings.GetString("IdsLegacyBarTenderFormats"); }
        }

        #endregion

        #region Public Methods

        /// <summary>    
        /// Returns an array of all cultures installed in the operating system, one per language/locale.    
        /// This array is designed for displaying a flat or hierarchical list of CultureListItems.    
        /// </summary>    
        /// <returns></returns>    
        public CultureList GetAvailableCultures()
        {
            // The list is built only once, and every call returns that same object, so callers
            // share it and any changes they make to it carry over to later calls.
            if (_availableCultures == null)
            {
                _availableCultures = new CultureList();

                // Only specific cultures, tied to a region, are taken, so neutral language-only
                // cultures never appear in the list.
                foreach (CultureInfo culture in CultureInfo.GetCultures(CultureTypes.SpecificCultures))
                {
                    // Don't show user-custom cultures.
                    if (!culture.CultureTypes.HasFlag(CultureTypes.UserCustomCulture))
                    {
                        _availableCultures.Add(new CultureListItem(culture));
                    }
                }

                // Sorting runs before the fixed entries are inserted, so those stay on top in this
                // order: current culture at 0, the Windows entry at 1, generic at 2, ISO 8601 at 3
                // and, when enabled, legacy at 4.
                _availableCultures.Sort();

                // The current culture can therefore appear twice, here at the top and again at its
                // sorted position further down.
                _availableCultures.Insert(0, new CultureListItem(CultureInfo.CurrentCulture));

                // These entries carry a CustomCultureID instead of a real culture: the Windows
                // entry wraps the current culture, while the generic and ISO entries wrap the
                // invariant culture.
                _availableCultures.Insert(1, new CustomCultureListItem(Resources.IdsUseWindowsDefault,
                    CustomCultureID.WindowsCultureID, CultureInfo.CurrentCulture));

                _availableCultures.Insert(2, new CustomCultureListItem(Resources.IdsLanguageIndependentGeneric,
                    CustomCultureID.GenericCultureID, CultureInfo.InvariantCulture));

                _availableCultures.Insert(3, new CustomCultureListItem(Resources.IdsLanguageIndependentISO8601,
                    CustomCultureID.ISO8601CultureID, CultureInfo.InvariantCulture));

                // Index 4 is directly after the four fixed entries, the same slot the else branch
                // uses when it re-inserts the entry.
                if (_supportLegacyFormats)
                {
                    _availableCultures.Insert(4, new CustomCultureListItem(LegacyFormatCultureName,
                        CustomCultureID.LegacyCultureID, CultureInfo.InvariantCulture));
                }
            }
            else
            {
                // Since _availableCultures is a member variable (cached) we need to set the state of the
                // "Legacy format" entry as it changes

                Predicate<CultureListItem> findLegacy = delegate(CultureListItem item)
                {
                    return item.ID == CustomCultureID.LegacyCultureID;
                };

                // The legacy entry is found by ID, then inserted at index 4 if legacy support was
                // turned on after the list was built, or removed if it was turned off.
                CultureListItem legacyItem = _availableCultures.Find(findLegacy);
                if (_supportLegacyFormats && legacyItem == null)
                {
                    _availableCultures.Insert(4, new CustomCultureListItem(LegacyFormatCultureName,
                        CustomCultureID.LegacyCultureID, CultureInfo.InvariantCulture));
                }
                else if (!_supportLegacyFormats && legacyItem != null)
                {
                    _availableCultures.Remove(legacyItem);
                }
            }

            return _availableCultures;
        }

        /// <summary>    
        /// Returns the calendars available for the selected culture, the culture's own calendar first.    
        /// </summary>    
        /// <returns></returns>    
        public CalendarList GetAvailableCalendars()
        {
            // A fresh list is built on every call, unlike the cached culture list.
            CalendarList calendars = new CalendarList();

            // With a culture set, its default calendar comes first, followed by each optional
            // calendar whose display name isn't already listed.
            if (Settings.Culture != null)
            {
                // Add the one the current culture uses first
                calendars.Add(new CalendarListItem(Settings.Culture.Calendar));

                // Then add the optionals
                CalendarListItem calendarListItem;
                bool isExistingItem;
                foreach (Calendar c in Settings.Culture.OptionalCalendars)
                {
                    calendarListItem = new CalendarListItem(c);
                    isExistingItem = false;

                    // Linear duplicate check by DisplayName, so two calendars with the same
                    // display name collapse into the first one added.
                    foreach (CalendarListItem existingItem in calendars)
                    {
                        if (existingItem.DisplayName == calendarListItem.DisplayName)
                        {
                            isExistingItem = true;
                            break;
                        }
                    }
                    if (!isExistingItem)
                        calendars.Add(calendarListItem);
                }
            }
            else
            {
                // No culture specified, so just use the current calendar
                calendars.Add(new CalendarListItem(CultureInfo.CurrentCulture.Calendar));
            }

            return calendars;
        }

        /// <summary>    
        /// Returns an array of all PatternListsItems for date formats, based on the _settings.CultureID.    
        /// Creates the patterns adhoc, rather than using a culture, if the index is negative.    
        /// At minimum returns the "custom" PatternListItem.    
        /// </summary>    
        /// <returns></returns>    
        public DateTimePatternList GetAvailableDateFormats()
        {
            // Every branch adds to this list, except the legacy branch, which may replace it with
            // the delegate's own list object.
            DateTimePatternList formats = new DateTimePatternList();

            string resDay = Resources.IdsDay;
            string resMonth = Resources.IdsMonth;
            string resYear = Resources.IdsYear;
            // Composite template for the generic descriptions: {0}, {1} and {2} are the three part
            // names in display order and {3} is the separator, so day, month, year and '.' give
            // the day name, a dot, the month name, a dot and the year name.
            string dateFormat = "{0}{3}{1}{3}{2}";

            if (Settings.CultureID == CustomCultureID.LegacyCultureID)
            {
                // Asks the delegate for date patterns, passing index -1, the date flag true and
                // SampleDate for samples. A null delegate or a null result leaves the list empty,
                // and no custom entry is added for the legacy ID further down.
                if (_getLegacyPatternListEventHandler != null)
                {
                    DateTimePatternList legacyFormats = _getLegacyPatternListEventHandler(this,
                        new LegacyFormatterEventArgs(-1, true, SampleDate));

                    if (legacyFormats != null)
                    {
                        formats = legacyFormats;
                    }
                }
            }
            else if (Settings.CultureID == CustomCultureID.WindowsCultureID)
            {
                // Fixed set rendered with the settings' format info; an empty description shows
                // only the sample, so "MMMM dd, yyyy" under an English culture shows "March 14,
                // 2001".
                AddGenericPattern(ref formats, "MMMM dd, yyyy", "");
                AddGenericPattern(ref formats, "dddd, dd MMMM, yyyy", "");
                AddGenericPattern(ref formats, "dd MMMM, yyyy", "");
                AddGenericPattern(ref formats, "dd-MMM-yy", "");
                AddGenericPattern(ref formats, "MMMM, yy", "");
                AddGenericPattern(ref formats, "MMM, yy", Resources.IdsDateDescMonthAbbreviated + ", " + Resources.IdsYear);
                AddGenericPattern(ref formats, "MMMM", Resources.IdsMonth);
                AddGenericPattern(ref formats, "MMM", Resources.IdsDateDescMonthAbbreviated);
                AddGenericPattern(ref formats, "dddd", "");
                // The @ entries embed .NET standard format letters (d, D, f, F, g, G, m, y);
                // SubstituteExtendedPattern renders each one and quotes the result before the
                // whole pattern reaches ToString.
                AddGenericPattern(ref formats, "@d", Resources.IdsDateDescShortDate);
                AddGenericPattern(ref formats, "@D", Resources.IdsDateDescLongDate);
                AddGenericPattern(ref formats, "@f", Resources.IdsDateDescFullDate + ", " + Resources.IdsTimeDescShortTime);
                AddGenericPattern(ref formats, "@F", Resources.IdsDateDescFullDate + ", " + Resources.IdsTimeDescLongTime);
                AddGenericPattern(ref formats, "@g", Resources.IdsDateDescGeneralDate + ", " + Resources.IdsTimeDescShortTime);
                AddGenericPattern(ref formats, "@G", Resources.IdsDateDescGeneralDate + ", " + Resources.IdsTimeDescLongTime);
                AddGenericPattern(ref formats, "@m", String.Format("{0} + {1}", resMonth, resDay));
                AddGenericPattern(ref formats, "@y", String.Format("{0} + {1}", resMonth, resYear));
            }
            else if (Settings.CultureID == CustomCultureID.GenericCultureID)
            {
                // Slashes are quoted because an unquoted '/' in a .NET custom format is replaced
                // by the culture's date separator; quoting keeps a literal slash for any culture.
                AddGenericPattern(ref formats, "MM'/'dd'/'yy", String.Format(dateFormat, resMonth, resDay, resYear, '/'));
                AddGenericPattern(ref formats, "dd'/'MM'/'yy", String.Format(dateFormat, resDay, resMonth, resYear, '/'));

                AddGenericPattern(ref formats, "MM-dd-yy", String.Format(dateFormat, resMonth, resDay, resYear, '-'));
                AddGenericPattern(ref formats, "dd-MM-yy", String.Format(dateFormat, resDay, resMonth, resYear, '-'));

                AddGenericPattern(ref formats, "dd.MM.yy", String.Format(dateFormat, resDay, resMonth, resYear, '.'));

                AddGenericPattern(ref formats, "yy-MM-dd", String.Format(dateFormat, resYear, resMonth, resDay, '-'));
                AddGenericPattern(ref formats, "yy'/'MM'/'dd", String.Format(dateFormat, resYear, resMonth, resDay, '/'));

                AddGenericPattern(ref formats, "dd.MM.yyyy", String.Format(dateFormat, resDay, resMonth, resYear, '.'));
                AddGenericPattern(ref formats, "yy.MM.dd", String.Format(dateFormat, resYear, resMonth, resDay, '.'));

                // With a space separator, only the description text is spaced. The zeros in yyMM00
                // pass through as fixed digits, giving "010300" for the sample date.
                AddGenericPattern(ref formats, "yyMMdd", String.Format(dateFormat, resYear, resMonth, resDay, ' '));
                AddGenericPattern(ref formats, "yyMM00", String.Format(dateFormat, resYear, resMonth, "00", ' '));
                AddGenericPattern(ref formats, "MMyy", Resources.IdsDateDescMY2);

                // @r embeds the RFC1123 standard format as quoted text.
                AddGenericPattern(ref formats, "@r", "RFC1123");
                // Single-letter patterns such as M and d reach ToString as one character, so
                // Format prefixes them with % to keep them custom specifiers; d alone would
                // otherwise mean the short date.
                AddGenericPattern(ref formats, "MM", String.Format(Resources.IdsDateDescMonth, 2));
                AddGenericPattern(ref formats, "M", String.Format(Resources.IdsDateDescMonth, "1-2"));
                AddGenericPattern(ref formats, "dd", String.Format(Resources.IdsDateDescDay, 2));
                AddGenericPattern(ref formats, "d", String.Format(Resources.IdsDateDescDay, "1-2"));
                // Y, j, w, U and W are not .NET specifiers, and SubstituteExtendedPattern replaces
                // them with digits first. For the sample date, Y gives 1, YY gives 01, YYYY gives
                // 2001, jjj gives 073, w gives 3, UU gives 10 and WW gives 10.
                AddGenericPattern(ref formats, "Y", Resources.IdsDateDescYear1Digit);
                AddGenericPattern(ref formats, "y", String.Format(Resources.IdsDateDescYear, "1-2"));
                AddGenericPattern(ref formats, "YY", String.Format(Resources.IdsDateDescYear, 2));
                AddGenericPattern(ref formats, "YYY", String.Format(Resources.IdsDateDescYear, 3));
                AddGenericPattern(ref formats, "YYYY", String.Format(Resources.IdsDateDescYear, 4));
                AddGenericPattern(ref formats, "jjj", String.Format(Resources.IdsDateDescJulian, 3));
                AddGenericPattern(ref formats, "j", String.Format(Resources.IdsDateDescJulian, "1-3"));
                AddGenericPattern(ref formats, "w", Resources.IdsDateDescWeekDay);
                AddGenericPattern(ref formats, "UU", String.Format(Resources.IdsDateDescWeekOfYear1, 2));
                AddGenericPattern(ref formats, "U", String.Format(Resources.IdsDateDescWeekOfYear1, "1-2"));
                AddGenericPattern(ref formats, "WW", String.Format(Resources.IdsDateDescWeekOfYear2, 2, "00-53"));
                AddGenericPattern(ref formats, "W", String.Format(Resources.IdsDateDescWeekOfYear2, "1-2", "0-53"));
                // Three or four W letters switch to a one-based week padded to two fewer digits,
                // so WWWW and WWW give 11 for the sample date, while WW gives 10.
                AddGenericPattern(ref formats, "WWWW", String.Format(Resources.IdsDateDescWeekOfYear2, 2, "01-54"));
                AddGenericPattern(ref formats, "WWW", String.Format(Resources.IdsDateDescWeekOfYear2, "1-2", "1-54"));
            }
            else if (Settings.CultureID == CustomCultureID.ISO8601CultureID)
            {
                // v, V and u are ISO tokens handled by SubstituteExtendedPattern, and quoted parts
                // pass through, so vvvv'-W'VV'-'u renders the sample date as 2001-W11-3.
                AddGenericPattern(ref formats, "yyyy'-'MM'-'dd", Resources.IdsDate);
                AddGenericPattern(ref formats, "yyyy'-'MM", Resources.IdsMonth);
                AddGenericPattern(ref formats, "yyyy", Resources.IdsYear);
                AddGenericPattern(ref formats, "vvvv'-W'VV", Resources.IdsWeek);
                AddGenericPattern(ref formats, "vvvv'-W'VV'-'u", Resources.IdsWeekDate);
                AddGenericPattern(ref formats, "yyyy'-'jjj", Resources.IdsOrdinalDate);
                // Date and time, middle endian
                AddGenericPattern(ref formats, "yyyy'-'MM'-'dd' 'HH':'mm", ""); // hM 
                AddGenericPattern(ref formats, "yyyy'-'MM'-'dd' 'HH':'mm':'ss", ""); // hMS
                // Date and time, big endian   ISO 8601:2004 section 5.4.2
                AddGenericPattern(ref formats, "yyyy'-'MM'-'dd'T'HH", ""); // hM 
                AddGenericPattern(ref formats, "yyyy'-'MM'-'dd'T'HH':'mm", ""); // hMS
                AddGenericPattern(ref formats, "yyyy'-'MM'-'dd'T'HH':'mm':'ss", "");
                // Date and time, big endian, with time divisions   ISO 8601:2004 section 5.4.3
                AddGenericPattern(ref formats, "yyyy'-'MM'-'dd'T'HH':'mm':'ss.fffK", ""); // hMSc
                AddGenericPattern(ref formats, "yyyy'-'MM'-'dd'T'HH':'mm':'ss.fffffffK", ""); // 100-nanosecond precision
                // Date, big endian   ISO 8601:2004 section 5.4.4
                AddGenericPattern(ref formats, "yyyyMM", "");
                AddGenericPattern(ref formats, "yyyyMMdd", "");
                // Date and time, big endian   ISO 8601:2004 section 5.4.5
                AddGenericPattern(ref formats, "yyyyMMdd'T'HH", ""); // hM
                AddGenericPattern(ref formats, "yyyyMMdd'T'HHmm", ""); // hMS
                AddGenericPattern(ref formats, "yyyyMMdd'T'HHmmss", "");
                // Date, representations with reduced precision (10.1.2)
                AddGenericPattern(ref formats, "vvvv'W'VV", Resources.IdsWeek);
                AddGenericPattern(ref formats, "vvvv'W'VVu", Resources.IdsWeekDate);
                AddGenericPattern(ref formats, "yyyyjjj", Resources.IdsOrdinalDate);
            }
            else
            {
                // The current culture is _settings.CultureID
                // Ignore the numerous redundancies in the _settings.DateTimeFormatInfo info (Date(Format) comes
                // up multiple times even though the formats are identical, etc.)

                DateTimeFormatInfo info = Settings.DateTimeFormatInfo;

                // Get each date pattern
                List<string> patterns = new List<string>();
                #pragma warning disable 612, 618
                foreach (string pattern in info.GetAllDateTimePatterns())
                #pragma warning restore 612, 618
                {
                    // PatternContainsAnyOf ignores quoted or escaped text, so a d that appears
                    // only inside quotes does not make a pattern a date pattern.
                    if (PatternContainsAnyOf(pattern, new char[3] { 'd', 'M', 'y' }))
                    {
                        if (!patterns.Contains(pattern))
                        {
                            patterns.Add(pattern);
                        }
                    }
                }

                // Add each DateTimePatternListItem
                foreach (string pattern in patterns)
                {
                    string sampleText = Format(SampleDate, pattern);
                    // This item uses the two-argument constructor, while AddGenericPattern passes
                    // NonLegacyPattern as a third argument.
                    formats.Add(new DateTimePatternListItem(sampleText, pattern));
                }
            }

            // Every non-legacy list ends with the custom entry, whose pattern is empty, so a
            // non-legacy list is never empty.
            if (Settings.CultureID != CustomCultureID.LegacyCultureID)
            {
                // Create a custom one 
                formats.Add(new DateTimePatternListItem(
                    Resources.IdsCustomBracketed, String.Empty, DateTimePatternListItem.CustomPattern));
            }

            return formats;
        }

        /// <summary>    
        /// Returns an array of all PatternListsItems for time formats, based on the _settings.CultureID.    
        /// Creates the patterns adhoc, rather than using a culture, if the index is negative.    
        /// At minimum returns the "custom" PatternListItem.    
        /// </summary>    
        /// <returns></returns>    
        public DateTimePatternList GetAvailableTimeFormats()
        {
            DateTimePatternList formats = new DateTimePatternList();

            // Same as the date case, but with the date flag false.
            if (Settings.CultureID == CustomCultureID.LegacyCultureID)
            {
                if (_getLegacyPatternListEventHandler != null)
                {
                    DateTimePatternList legacyFormats = _getLegacyPatternListEventHandler(this,
                        new LegacyFormatterEventArgs(-1, false, SampleDate));

                    if (legacyFormats != null)
                    {
                        formats = legacyFormats;
                    }
                }
            }
            else if (Settings.CultureID == CustomCultureID.WindowsCultureID)
            {
                // hd12 and hd24 are the 12-hour and 24-hour descriptions shared by several entries
                // below.
                string hd12 = String.Format(Resources.IdsTimeDescHourFormat, 12);
                string hd24 = String.Format(Resources.IdsTimeDescHourFormat, 24);

                AddGenericPattern(ref formats, "h:mm tt", hd12);
                AddGenericPattern(ref formats, "h:mm", hd12);
                AddGenericPattern(ref formats, "h:mm:ss", hd12);
                AddGenericPattern(ref formats, "hh:mm:ss", String.Format(Resources.IdsTimeDescHourFormatDigits, 12, 2));
                AddGenericPattern(ref formats, "h:mm:ss tt", hd12);
                AddGenericPattern(ref formats, "H:mm", hd24);
                AddGenericPattern(ref formats, "H:mm:ss", hd24);
                AddGenericPattern(ref formats, "HH:mm:ss", String.Format(Resources.IdsTimeDescHourFormatDigits, 24, 2));
                AddGenericPattern(ref formats, "tt", Resources.IdsTimeDescAMPM);
                // @t and @T embed the short and long standard time formats as quoted text.
                AddGenericPattern(ref formats, "@t", Resources.IdsTimeDescShortTime);
                AddGenericPattern(ref formats, "@T", Resources.IdsTimeDescLongTime);
            }
            else if (Settings.CultureID == CustomCultureID.GenericCultureID)
            {
                // Single-letter entries such as h and H become %h and %H in Format, so .NET reads
                // them as custom specifiers.
                AddGenericPattern(ref formats, "hh", String.Format(Resources.IdsTimeDescHourFormatDigits, 12, 2));
                AddGenericPattern(ref formats, "h", String.Format(Resources.IdsTimeDescHourFormatDigits, 12, "1-2"));
                AddGenericPattern(ref formats, "HH", String.Format(Resources.IdsTimeDescHourFormatDigits, 24, 2));
                AddGenericPattern(ref formats, "H", String.Format(Resources.IdsTimeDescHourFormatDigits, 24, "1-2"));
                AddGenericPattern(ref formats, "mm", String.Format(Resources.IdsTimeDescMinuteDigits, 2));
                AddGenericPattern(ref formats, "m", String.Format(Resources.IdsTimeDescMinuteDigits, "1-2"));
                AddGenericPattern(ref formats, "ss", String.Format(Resources.IdsTimeDescSecondDigits, 2));
                AddGenericPattern(ref formats, "s", String.Format(Resources.IdsTimeDescSecondDigits, "1-2"));
                AddGenericPattern(ref formats, "HHmmss", Resources.IdsTimeDesc24HrMinSec);
                // The trailing zeros are fixed digits, so HHmm00 gives 133000 and HH0000 gives
                // 130000 for the sample time.
                AddGenericPattern(ref formats, "HHmm00", Resources.IdsTimeDesc24HrMin);
                AddGenericPattern(ref formats, "HH0000", Resources.IdsTimeDesc24HrHROnly);
                AddGenericPattern(ref formats, "HHmm", Resources.IdsTimeDesc24HrMin);
            }
            else if (Settings.CultureID == CustomCultureID.ISO8601CultureID)
            {
                // Date and time, middle endian
                AddGenericPattern(ref formats, "yyyy'-'MM'-'dd' 'HH':'mm", ""); // hM 
                // The ISO time list repeats the date-and-time patterns from the ISO date list and
                // has no time-only entry.
                AddGenericPattern(ref formats, "yyyy'-'MM'-'dd' 'HH':'mm':'ss", ""); // hMS
                // Date and time, big endian   ISO 8601:2004 section 5.4.2
                AddGenericPattern(ref formats, "yyyy'-'MM'-'dd'T'HH", ""); // hM 
                AddGenericPattern(ref formats, "yyyy'-'MM'-'dd'T'HH':'mm", ""); // hMS
                AddGenericPattern(ref formats, "yyyy'-'MM'-'dd'T'HH':'mm':'ss", "");
                // Date and time, big endian, with time divisions   ISO 8601:2004 section 5.4.3
                AddGenericPattern(ref formats, "yyyy'-'MM'-'dd'T'HH':'mm':'ss.fffK", ""); // hMSc
                AddGenericPattern(ref formats, "yyyy'-'MM'-'dd'T'HH':'mm':'ss.fffffffK", ""); // 100-nanosecond precision
                // Date and time, big endian   ISO 8601:2004 section 5.4.5
                AddGenericPattern(ref formats, "yyyyMMdd'T'HH", ""); // hM
                AddGenericPattern(ref formats, "yyyyMMdd'T'HHmm", ""); // hMS
                AddGenericPattern(ref formats, "yyyyMMdd'T'HHmmss", "");
            }
            else
            {
                // The current culture is _settings.CultureID
                // Ignore the numerous redundancies in the _settings.DateTimeFormatInfo info (ShortTime/ShortTimeFormat come
                // up as "hmm" repeatedly, etc.)

                DateTimeFormatInfo info = Settings.DateTimeFormatInfo;

                // Get each time pattern
                List<string> patterns = new List<string>();
                    #pragma warning disable 612, 618
                foreach (string pattern in info.GetAllDateTimePatterns())
                    #pragma warning restore 612, 618
                {
                    if (!PatternContainsAnyOf(pattern, new char[3] { 'd', 'M', 'y' }))
                    {
                        if (!patterns.Contains(pattern))
                        {
                            patterns.Add(pattern);
                        }
                    }
                }

                // Add each DateTimePatternListItem
                foreach (string pattern in patterns)
                {
                    string sampleText = Format(SampleDate, pattern);
                    formats.Add(new DateTimePatternListItem(sampleText, pattern));
                }
            }

            // As in the date list, the custom entry is added last and only for non-legacy IDs.
            if (Settings.CultureID != CustomCultureID.LegacyCultureID)
            {
                // Create a custom one last
                formats.Add(new DateTimePatternListItem(Resources.IdsCustomBracketed, String.Empty, DateTimePatternListItem.CustomPattern));
            }

            return formats;
        }

        public string FormatDate(DateTime dateTime)
        {
            // The legacy ID goes to the delegate with Settings.LegacyPatternIndex and the date
            // flag. Other IDs use Settings.Pattern, the same property FormatTime uses, so whether
            // a date or a time is printed depends only on the pattern.
            if (Settings.CultureID == CustomCultureID.LegacyCultureID)
            {
                return FormatLegacyDateString(Settings.LegacyPatternIndex, dateTime);
            }

            return Format(dateTime, Settings.Pattern);
        }

        public string FormatTime(DateTime dateTime)
        {
            // Same as FormatDate, except that the time flag is passed to the legacy delegate.
            if (Settings.CultureID == CustomCultureID.LegacyCultureID)
            {
                return FormatLegacyTimeString(Settings.LegacyPatternIndex, dateTime);
            }

            return Format(dateTime, Settings.Pattern);
        }

        /// <summary>    
        /// Applies the pattern to the dateTime, then returns the result in a string.    
        /// A variety of Windows custom patterns are supported, rather than directly supporting    
        /// the pattern sent to .Now.Format(string).    
        /// </summary>    
        public string Format(DateTime dateTime)
        {
            // Uses Settings.Pattern and never the legacy delegate, even when the legacy culture is
            // selected.
            return Format(dateTime, Settings.Pattern);
        }

        /// <summary>    
        /// Applies the pattern to the dateTime, then returns the result in a string.    
        /// A variety of Windows custom patterns are supported, rather than directly supporting    
        /// the pattern sent to .Now.Format(string).    
        /// </summary>    
        public string Format(DateTime dateTime, string pattern)
        {
            // The UTC conversion comes first, so every token, including the extended ones, sees
            // the converted time.
            if (Settings.TimeZoneUTC)
                dateTime = dateTime.ToUniversalTime();

            // Find single quoted and escaped substrings, and don't substitute them.

            StringBuilder result = new StringBuilder();

            // Each pass handles one unquoted run, which is substituted, followed by one quoted or
            // escaped run, which is copied as is. yyyy'-'MM splits into yyyy, then '-', then MM;
            // an empty pattern ends on the first pass with an empty result.
            for (int i = 0; i <= pattern.Length; )
            {
                int patternStart = FindNextLiteral(pattern, i);
                string patternText = pattern.Substring(i, patternStart - i);

                if (!String.IsNullOrEmpty(patternText))
                {
                    patternText = SubstituteExtendedPattern(dateTime, patternText);
                    result.Append(patternText);
                }

                // Once the unquoted run reaches the end there is no literal left to copy.
                if (patternStart >= pattern.Length)
                    break;

                // The literal is copied with its quotes or backslash still in place, so ToString
                // still treats its text as literal.
                int literalStart = FindNextPattern(pattern, patternStart);

                string literalText = pattern.Substring(patternStart, literalStart - patternStart);
                result.Append(literalText);

                // The next pass starts at the first character after the literal, which is either
                // an unquoted run or the end.
                i = literalStart;
            }

            pattern = result.ToString();

            // ToString would read a one-character format as a standard format, so % forces the
            // custom reading: d becomes %d and prints 14 for the sample, not a short date.
            if (pattern.Length == 1)
                pattern = pattern.Insert(0, "%");

            // A date outside the calendar's supported range gives an empty string instead of
            // formatted text.
            if (dateTime >= Settings.DateTimeFormatInfo.Calendar.MinSupportedDateTime
                && dateTime <= Settings.DateTimeFormatInfo.Calendar.MaxSupportedDateTime)
            {
                return dateTime.ToString(pattern, Settings.DateTimeFormatInfo);
            }
            else
            {
                return "";
            }

        }

        public string GetFirstDatePattern()
        {
            // Non-negative IDs are real cultures: the first date-like pattern the format info
            // reports is returned, without removing duplicates. Negative IDs take the first entry
            // of GetAvailableDateFormats, such as MMMM dd, yyyy for the Windows entry; an empty
            // list, possible only for the legacy ID when no delegate list arrives, gives
            // String.Empty.
            if (Settings.CultureID >= 0)
            {
                DateTimeFormatInfo info = Settings.DateTimeFormatInfo;

                foreach (string pattern in info.GetAllDateTimePatterns())
                {
                    if (PatternContainsAnyOf(pattern, new char[3] { 'd', 'M', 'y' }))
                    {
                        return pattern;
                    }
                }
            }
            else
            {
                DateTimePatternList patternList = GetAvailableDateFormats();
                if (patternList.Count > 0)
                {
                    return patternList[0].Pattern;
                }
            }

            return String.Empty;
        }

        public string GetFirstTimePattern()
        {
            // Same scheme as GetFirstDatePattern, but it picks the first pattern without d, M or
            // y.
            if (Settings.CultureID >= 0)
            {
                DateTimeFormatInfo info = Settings.DateTimeFormatInfo;

                foreach (string pattern in info.GetAllDateTimePatterns())
                {
                    if (!PatternContainsAnyOf(pattern, new char[3] { 'd', 'M', 'y' }))
                    {
                        return pattern;
                    }
                }
            }
            else
            {
                DateTimePatternList patternList = GetAvailableTimeFormats();
                if (patternList.Count > 0)
                {
                    return patternList[0].Pattern;
                }
            }

            return String.Empty;
        }

        /// <summary>
        /// Examines the raw pattern string to see if it contains a specifier token.
        /// This is useful when you must choose to use a date format, time format (date placeholder does one thing if the
        /// formatList.Pattern is not a date, time placeholder does one thing if the formatList.Pattern has no date) etc.
        /// </summary>
        /// <param name="pattern">The original datetime pattern to examine.</param>
        /// <param name="specifiers">The specifier characters to look for.</param>
        /// <returns></returns>
        public static bool PatternContainsSpecifier(string pattern, string specifiers)
        {
            // Scans left to right with two states: inside a quoted run, characters up to the
            // closing quote are ignored, and after a backslash, exactly one character is ignored.
            // Any other character found in specifiers returns true at once, so for a backslash, d,
            // a space and d with specifiers "d", the second d gives true.
            int length = pattern.Length;
            bool reservedPatternChar = false;
            bool literalChar = false;

            for (int i = 0; i < length; i++)
            {
                char ch = pattern[i];

                if (literalChar)
                {
                    literalChar = false;
                }
                else
                {
                    // Reserved pattern character
                    if (reservedPatternChar)
                    {
                        if (ch == '\'') // '
                        {
                            reservedPatternChar = false;
                        }
                    }
                    // This character begins a reserved pattern character
                    else if (ch == '\'') // '
                    {
                        reservedPatternChar = true;
                    }
                    // This character delimits the beginning of a literal character
                    else if (ch == '\\')
                    {
                        literalChar = true;
                    }
                    else if (specifiers.Contains(ch.ToString()))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        #endregion

        #region Private Methods

        // Since generic date formatting is complex, create a PatternListItem from a pattern and description separately.
        private void AddGenericPattern(ref DateTimePatternList patternList, string pattern, string description)
        {
            // Sample text comes from Format, so it reflects the current culture and UTC setting. A
            // non-empty description is appended in parentheses, so a sample 14 with the
            // description Day shows as "14 (Day)".
            string sampleText = Format(SampleDate, pattern);
            if (!String.IsNullOrEmpty(description))
                sampleText = sampleText + " (" + description + ")";
            patternList.Add(new DateTimePatternListItem(sampleText, pattern, DateTimePatternListItem.NonLegacyPattern));
        }

        private void AddLegacyTimePattern(ref DateTimePatternList patternList, int legacyFormatIndex, string description)
        {
            // Gets the sample from the legacy delegate by index. If that yields nothing, including
            // when no delegate is set, no entry is added; otherwise the item has an empty pattern
            // and the legacy index as its third argument.
            string sampleText = FormatLegacyTimeString(legacyFormatIndex, SampleDate);

            if (!String.IsNullOrEmpty(sampleText))
            {
                if (!String.IsNullOrEmpty(description))
                    sampleText = sampleText + " (" + description + ")";
                patternList.Add(new DateTimePatternListItem(sampleText, "", legacyFormatIndex));
            }
        }

        private static bool PatternContainsAnyOf(string pattern, char[] anyOf)
        {
            // Find single quoted and escaped substrings, and don't consider them.

            for (int i = 0; i <= pattern.Length; )
            {
                // Looks only at unquoted runs, using the same FindNextLiteral and FindNextPattern
                // walk as Format, so characters inside quotes or after a backslash never count.
                // yyyy'-'MM matches at yyyy; a pattern holding d only inside quotes does not
                // match.
                int patternStart = FindNextLiteral(pattern, i);
                if ((patternStart - i) > 0 && pattern.IndexOfAny(anyOf, i, patternStart - i) >= 0)
                    return true;
                if (patternStart >= pattern.Length)
                    break;

                i = FindNextPattern(pattern, patternStart);
            }

            return false;
        }

        internal static bool IsLiteral(char c)
        {
            // A backslash escapes one character and a single quote opens a quoted run; every
            // literal starts with one of these two.
            return c == '\\' || c == '\'';
        }

        private static int FindNextLiteral(string pattern, int startIndex)
        {
            // Returns the first backslash or quote at or after startIndex, or pattern.Length if
            // there is none; callers treat that index as the end of the unquoted run.
            for (int i = startIndex; i < pattern.Length; i++)
            {
                if (IsLiteral(pattern[i]))
                    return i;
            }

            return pattern.Length;
        }

        internal static int FindNextPattern(string pattern, int startIndex)
        {
            // Callers pass the index of a backslash or quote. A backslash skips itself and the
            // next character; a quote skips to just past its closing quote, stepping over
            // backslash pairs inside it, and an unclosed quote runs to the end. Adjacent literals
            // are skipped by recursion, so in yyyy'-'MM starting at 4 the result is 7.
            int i = startIndex;

            // Skip past the literal
            if (pattern[i] == '\\')
            {
                i += 2;
            }
            else if (pattern[i] == '\'')
            {
                i++;
                while (i < pattern.Length)
                {
                    if (pattern[i] == '\'')
                    {
                        i++;
                        break;
                    }
                    else if (pattern[i] == '\\')
                    {
                        i += 2;
                    }
                    else
                    {
                        i++;
                    }
                }
            }

            // A trailing backslash or an unclosed quote can push i to or past the end, which is
            // reported as pattern.Length.
            if (i >= pattern.Length)
                return pattern.Length;

            // Might be back-to-back literals
            if (IsLiteral(pattern[i]))
                return FindNextPattern(pattern, i);

            return i;
        }

        private String SubstituteExtendedPattern(DateTime dateTime, String pattern)
        {
            for (int i = 0; i < pattern.Length; i++)
            {
                // Rewrites extended tokens in place within one unquoted run. After each rewrite,
                // the index jumps past the inserted text, so inserted digits or quoted text are
                // never scanned again; .NET specifiers fall to the default case and are left for
                // ToString.
                switch (pattern[i])
                {
                    case '@':
                        {
                            const int ExtendedDateFormatLength = 2;

                            // An @ at the very end has no letter after it, so it is left
                            // unchanged.
                            if (i + ExtendedDateFormatLength > pattern.Length)
                                continue;

                            // The letter after @ is formatted as a standard format with the
                            // settings' format info and wrapped in quotes, so ToString later
                            // copies it unchanged; @d becomes the culture's short date text in
                            // quotes.
                            string formattedText = "'" +
                                dateTime.ToString(pattern.Substring(i + 1, 1), Settings.DateTimeFormatInfo)
                                + "'";

                            pattern = pattern.Remove(i, ExtendedDateFormatLength).Insert(i, formattedText);

                            // Lands on the closing quote; the loop's i++ then moves past it.
                            i += formattedText.Length - 1;
                        }
                        break;

                    case 'j': //Julian date
                        {
                            // A run of j letters is one token whose length sets the zero padding,
                            // so j gives 73 and jjj gives 073 for the sample. ReplaceToken returns
                            // the index after the replacement, and the -1 offsets the loop's
                            // increment.
                            int digits = TokenLength(pattern, i);
                            String replaceText = dateTime.DayOfYear.ToString().PadLeft(digits, '0');
                            i = ReplaceToken(ref pattern, i, replaceText) - 1;
                        }
                        break;
                    case 'u': //ISO 8601 day of week ('1' is Monday)
                        {
                            int digits = TokenLength(pattern, i);
                            // u gives 1 for Monday through 7 for Sunday, so 3 for the sample.
                            int val = ISO8601_DayOfWeek(dateTime);
                            String replaceText = val.ToString().PadLeft(digits, '0');
                            i = ReplaceToken(ref pattern, i, replaceText) - 1;
                        }
                        break;
                    case 'U': // Week of year, Sun .. Sat where Sun is first day of week
                        {
                            int digits = TokenLength(pattern, i);
                            // U gives the zero-based week counted from Sunday, so 10 for the
                            // sample.
                            int val = GetWeekNumber(dateTime, DayOfWeek.Sunday);
                            String replaceText = val.ToString().PadLeft(digits, '0');
                            i = ReplaceToken(ref pattern, i, replaceText) - 1;
                        }
                        break;
                    case 'v': // ISO 8601 week-numbering year (4 digits)
                        {
                            int digits = TokenLength(pattern, i);
                            // v gives the year of the ISO week: 2001 for the sample, and vvvv pads
                            // it to four digits.
                            int val = ISO8601_WeekNumberingYear(dateTime);
                            String replaceText = val.ToString().PadLeft(digits, '0');
                            i = ReplaceToken(ref pattern, i, replaceText) - 1;
                        }
                        break;
                    case 'V': // ISO 8601 week number
                        {
                            int digits = TokenLength(pattern, i);
                            // V gives the ISO week number: 11 for the sample, shown as VV.
                            int val = ISO8601_WeekNumber(dateTime);
                            String replaceText = val.ToString().PadLeft(digits, '0');
                            i = ReplaceToken(ref pattern, i, replaceText) - 1;
                        }
                        break;
                    case 'w': // number of the (Sun-based) day of week
                        {
                            int digits = TokenLength(pattern, i);
                            // w gives the DayOfWeek value, Sunday 0 through Saturday 6, so 3 for
                            // the sample.
                            int val = (int)dateTime.DayOfWeek;
                            String replaceText = val.ToString().PadLeft(digits, '0');
                            i = ReplaceToken(ref pattern, i, replaceText) - 1;
                        }
                        break;
                    case 'W': // Week of year, Mon .. Sun 
                        {
                            int digits = TokenLength(pattern, i);
                            // W gives the zero-based week counted from Monday, so 10 for the
                            // sample. With three or more letters the value is raised by one and
                            // padded to two fewer digits, so WWW and WWWW give 11.
                            int weekOffset = GetWeekNumber(dateTime, DayOfWeek.Monday);
                            String replaceText = weekOffset.ToString().PadLeft(digits, '0');
                            if (digits > 2)
                            {
                                weekOffset = weekOffset + 1;
                                replaceText = weekOffset.ToString().PadLeft(digits - 2, '0');
                            }
                            i = ReplaceToken(ref pattern, i, replaceText) - 1;
                        }
                        break;
                    case 'Y': // Year w/ 1..4 digits
                        {
                            int digits = TokenLength(pattern, i);
                            // Y keeps the year's last digits, as many as there are letters,
                            // padding with zeros when the year is shorter: for 2001, Y gives 1, YY
                            // 01, YYY 001, YYYY 2001 and YYYYY 02001.
                            String replaceText = dateTime.Year.ToString();
                            if (replaceText.Length < digits)
                                replaceText = replaceText.PadLeft(digits, '0');
                            if (replaceText.Length > digits)
                                replaceText = replaceText.Substring(replaceText.Length - digits);
                            i = ReplaceToken(ref pattern, i, replaceText) - 1;
                        }
                        break;
                    default:
                        break;
                }
            }

            return pattern;
        }

        internal static int TokenLength(string pattern, int startIndex)
        {
            // Counts how many times the character at startIndex repeats from that position, which
            // is at least 1; in jjj- starting at 0 the count is 3.
            char ch = pattern[startIndex];
            int i;
            for (i = startIndex + 1; i < pattern.Length; i++)
                if (pattern[i] != ch)
                    break;

            return i - startIndex;
        }

        private static int ReplaceToken(ref string pattern, int startIndex, string replaceText)
        {
            // Replaces the whole run of one character with replaceText through the ref parameter
            // and returns the index just after the inserted text.
            int tokenLength = TokenLength(pattern, startIndex);

            pattern = pattern.Remove(startIndex, tokenLength).Insert(startIndex, replaceText);

            // the next token starts after the length of the replacement text
            return startIndex + replaceText.Length;
        }

        // ISO 8601 day of week: Monday 1..Sunday 7
        // API returned sunday 0..saturday 6
        private static int ISO8601_DayOfWeek(DateTime dt)
        {
            // Moves Sunday from 0 to 7 and keeps the other days: Sunday gives 1 + 6 % 7 = 7,
            // Monday 1 + 0 = 1 and Wednesday 3.
            return 1 + ((int)dt.DayOfWeek + 6) % 7;
        }

        // Example: ISO 8601 week-numbering year for 1/1/2001 is just ISO_Year(1/1/2001)
        // Example: ISO 8601 week-numbering year for 12/31/2002 is 2003
        // Example: ISO 8601 week-numbering year for 1/6/2010 through 1/10/2010 is 2009
        private static int ISO8601_WeekNumberingYear(DateTime dt)
        {
            // Moves to the Thursday of the same Monday-based week, whose calendar year is the ISO
            // year. For the sample Wednesday, 4 - 3 = 1 day forward gives Thursday 15 March 2001,
            // so 2001.
            int dayOfWeek = ISO8601_DayOfWeek(dt);
            return dt.AddDays(4 - dayOfWeek).Year;
        }


        // ISO 8601 Week of year where each week begins with Monday; the first week of the
        // year is the one containing the year's first Thursday
        private static int ISO8601_WeekNumber(DateTime dt)
        {
            int dayOfWeek = ISO8601_DayOfWeek(dt);

            // Counts whole weeks from 1 January of the Thursday's year up to that Thursday: 15
            // March 2001 is 73 days after 1 January, 73 / 7 = 10, so week 11.
            DateTime dtThursday = dt.AddDays(4 - dayOfWeek);

            int year = dtThursday.Year;
            DateTime dtJan1 = new DateTime(year, 1, 1);
            TimeSpan ts = dtThursday.Subtract(dtJan1);
            return 1 + (ts.Days / 7);
        }

        /// <summary>
        /// Returns the zero-based week of the year, counting the weeks starting with
        /// the supplied DayOfWeek
        /// </summary>
        internal static int GetWeekNumber(DateTime dt, DayOfWeek firstDayOfWeek)
        {
            // CalendarWeekRule.FirstDay makes the week holding 1 January week 1, however short, so
            // 1 January maps to 0 after the subtraction. With a Monday start, 14 March 2001 is in
            // week 11, giving 10.
            GregorianCalendar gc = new GregorianCalendar(GregorianCalendarTypes.Localized);
            int week = gc.GetWeekOfYear(dt, CalendarWeekRule.FirstDay, firstDayOfWeek);

            return week - 1;
        }

        private string FormatLegacyDateString(int formatID, DateTime sampleDate)
        {
            // With no delegate set, legacy date formatting gives an empty string; otherwise the
            // delegate's text is returned with the date flag true. This path skips the UTC
            // conversion that Format applies.
            if (_getLegacyDateTimeFormatEventHandler == null)
                return "";

            return _getLegacyDateTimeFormatEventHandler(this,
                new LegacyFormatterEventArgs(formatID, true, sampleDate));
        }

        private string FormatLegacyTimeString(int formatID, DateTime sampleTime)
        {
            // Time counterpart of FormatLegacyDateString, passing the date flag false; it also
            // skips the UTC conversion.
            if (_getLegacyDateTimeFormatEventHandler == null)
                return "";

            return _getLegacyDateTimeFormatEventHandler(this,
                new LegacyFormatterEventArgs(formatID, false, sampleTime));
        }

        #endregion

    }
}
