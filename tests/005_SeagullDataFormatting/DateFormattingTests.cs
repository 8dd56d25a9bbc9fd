using System;
using System.Globalization;
using System.Linq;
using Seagull.Data.Formatting;
using Xunit;

namespace Seagull.Tests.DataFormatting
{
    public class DateFormattingTests
    {
        /// <summary>
        /// A fresh formatter per call keeps settings changed in one test out of the others. The
        /// culture is set explicitly so results do not depend on the machine.
        /// </summary>
        private static DateTimeTypeFormatter Formatter(string culture)
        {
            DateTimeTypeFormatter formatter = new DateTimeTypeFormatter();
            formatter.Settings.Culture = new CultureInfo(culture);
            return formatter;
        }

        [Fact]
        public void FormatsExtendedTokensAndCalendars()
        {
            DateTimeTypeFormatter formatter = Formatter("en-US");
            // 2008-12-30 is a Tuesday and day 365 of a leap year. It already lies in ISO week 1 of
            // 2009, so the week-based year (vvvv) differs from the calendar year (yyyy).
            DateTime day = new DateTime(2008, 12, 30, 17, 6, 34);
            Assert.Equal("2008-365", formatter.Format(day, "yyyy'-'jjj"));
            Assert.Equal("2009-W01-2", formatter.Format(day, "vvvv'-W'VV'-'u"));
            Assert.Equal("08/8/2 52 52 53", formatter.Format(day, "YY/Y/w UU WW WWW"));
            // Quoted text and backslash-escaped characters are copied literally. That is why 'at'
            // and \j print as-is, although j is the day-of-year token above.
            Assert.Equal("Dec 30 at 17:06 j", formatter.Format(day, "MMM dd 'at' HH:mm \\j"));
            // @d and @t expand to the culture's short date and short time patterns; for en-US that
            // gives "12/30/2008" and "5:06 PM".
            Assert.Equal("12/30/2008 5:06 PM", formatter.Format(day, "@d @t"));
            // FormatDate takes no pattern argument and uses Settings.Pattern instead.
            formatter.Settings.Pattern = "yyyyMMdd'T'HHmmss";
            Assert.Equal("20081230T170634", formatter.FormatDate(day));

            formatter.Settings.Culture = new CultureInfo("th-TH");
            // The Thai Buddhist year is the Gregorian year plus 543: 2008 + 543 = 2551.
            formatter.Settings.Calendar = new ThaiBuddhistCalendar();
            Assert.Equal("2551-12-30", formatter.Format(day, "yyyy'-'MM'-'dd"));
            formatter.Settings.Culture = new CultureInfo("ar-SA");
            // With no calendar set, the culture's default calendar applies. The test expects a
            // date outside its supported range to format as an empty string, not an exception.
            formatter.Settings.Calendar = null;
            Assert.Equal("", formatter.Format(new DateTime(1800, 1, 1), "yyyy"));

            // Quoted text and escaped characters do not count as specifiers, so 'yy' and \d do not
            // make "yd" match.
            Assert.True(DateTimeTypeFormatter.PatternContainsSpecifier("HH:mm 'yy'", "H"));
            Assert.False(DateTimeTypeFormatter.PatternContainsSpecifier("HH:mm 'yy' \\d", "yd"));
        }

        [Fact]
        public void LegacyFormatsComeFromTheHost()
        {
            DateTimeTypeFormatter formatter = Formatter("en-US");
            formatter.Settings.CultureID = CustomCultureID.LegacyCultureID;
            formatter.Settings.LegacyPatternIndex = 7;
            // With the legacy culture selected and no handler attached, formatting yields an empty
            // string.
            Assert.Equal("", formatter.FormatDate(DateTime.Today));
            // The handler gets the legacy pattern index, whether a date or a time is wanted, and
            // the value; its return becomes the output verbatim.
            formatter.GetLegacyDateTimeFormatEventHandler = (s, e) => e.LegacyFormatID + (e.IsDate ? "D" : "T") + e.SampleDateTime.Year;
            Assert.Equal("7D2010", formatter.FormatDate(new DateTime(2010, 1, 1)));
            Assert.Equal("7T2010", formatter.FormatTime(new DateTime(2010, 1, 1)));
        }

        /// <summary>
        /// For "2008W012": ISO week 1 of 2008 starts on Monday 2007-12-31, so weekday 2 is
        /// 2008-01-01. "12:05 AM" must map to hour 0.
        /// </summary>
        [Theory]
        [InlineData("2009-W01-2", "vvvv'-W'VV'-'u", "2008-12-30")]
        [InlineData("2008-366", "yyyy'-'jjj", "2008-12-31")]
        [InlineData("2008W012", "vvvv'W'VVu", "2008-01-01")]
        [InlineData("Dec 5, 2008 07:08:09.25 PM", "MMM d, yyyy hh:mm:ss.ff tt", "2008-12-05 19:08:09.250")]
        [InlineData("2008/01/1", "yyyy/WW/w", "2008-01-07")]
        [InlineData("2008 02 1", "yyyy UU w", "2008-01-14")]
        [InlineData("2023/01/1", "yyyy/WW/w", "2023-01-02")]
        [InlineData("2024/01/1", "yyyy/WW/w", "2024-01-08")]
        [InlineData("Dec 5, 2008 12:05:09.05 AM", "MMM d, yyyy hh:mm:ss.ff tt", "2008-12-05 00:05:09.050")]
        [InlineData("2008-366 13:45", "yyyy'-'jjj HH:mm", "2008-12-31 13:45:00.000")]
        [InlineData("2008-12-05 10:00", "yyyy-MM-dd HH:mmK", "2008-12-05 10:00:00.000")]
        public void ParsesExtendedPatterns(string text, string pattern, string expected)
        {
            DateTime parsed;
            Assert.True(DateTimeExtendedParser.TryParseExtendedPatterns(text, pattern, out parsed));
            // Expectations longer than ten characters (yyyy-MM-dd) carry a time, so those are
            // compared to the millisecond and the rest by date only.
            Assert.Equal(expected, parsed.ToString(expected.Length > 10 ? "yyyy-MM-dd HH:mm:ss.fff" : "yyyy-MM-dd"));
        }

        /// <summary>
        /// Each case must fail: day 367 exceeds a leap year's 366, month 13, trailing text, minute
        /// 61 and an unknown month name.
        /// </summary>
        [Theory]
        [InlineData("2008-367", "yyyy'-'jjj")]
        [InlineData("2008-13-01", "yyyy-MM-dd")]
        [InlineData("2008-12-01x", "yyyy-MM-dd")]
        [InlineData("12:61", "HH:mm")]
        [InlineData("Foo 1", "MMM d")]
        public void RejectsTextThatDoesNotFitThePattern(string text, string pattern)
        {
            DateTime parsed;
            Assert.False(DateTimeExtendedParser.TryParseExtendedPatterns(text, pattern, out parsed));
        }

        [Fact]
        public void PickListsOfCulturesPatternsAndCalendars()
        {
            DateTimeTypeFormatter formatter = Formatter("en-US");
            CultureList cultures = formatter.GetAvailableCultures();
            // Positions in the culture list are fixed: index 1 is the system-settings entry and
            // index 3 is ISO 8601.
            Assert.Equal("<Use Windows Settings>", cultures[1].ToString());
            Assert.Equal(CustomCultureID.ISO8601CultureID, cultures[3].ID);
            Assert.Contains(cultures, c => c.ID == new CultureInfo("de-DE").LCID);
            // The legacy entry appears, at index 4, only while SupportLegacyFormats is on.
            formatter.SupportLegacyFormats = true;
            Assert.Equal(CustomCultureID.LegacyCultureID, formatter.GetAvailableCultures()[4].ID);
            formatter.SupportLegacyFormats = false;
            Assert.DoesNotContain(formatter.GetAvailableCultures(), c => c.ID == CustomCultureID.LegacyCultureID);

            formatter.Settings.CultureID = CustomCultureID.ISO8601CultureID;
            DateTimePatternList dates = formatter.GetAvailableDateFormats();
            // Display names use the sample date 2001-03-14, a Wednesday in ISO week 11, hence
            // "2001-W11-3".
            Assert.Equal("2001-03-14 (Date)", dates[0].DisplayName);
            Assert.Equal("2001-W11-3 (Week date)", dates.First(p => p.Pattern == "vvvv'-W'VV'-'u").DisplayName);
            // The last entry is always the custom-pattern slot.
            Assert.True(dates.Last().IsCustom());
            Assert.Equal("<Two digits per character>", dates.Last().DisplayName);
            formatter.Settings.CultureID = CustomCultureID.GenericCultureID;
            Assert.Equal("130000 (The current time in HH (0 - 23) key format)", formatter.GetAvailableTimeFormats().First(p => p.Pattern == "HH0000").DisplayName);
            Assert.Equal("03/14/01 (mm/DD/yyyy)", formatter.GetAvailableDateFormats()[0].DisplayName);
            formatter.Settings.Culture = new CultureInfo("de-DE");
            Assert.Contains(formatter.GetAvailableDateFormats(), p => p.Pattern == "dd.MM.yyyy" && p.DisplayName == "14.03.2001");
            // Time format lists never contain year tokens.
            Assert.DoesNotContain(formatter.GetAvailableTimeFormats(), p => p.Pattern.Contains("y"));

            formatter.Settings.Culture = new CultureInfo("th-TH");
            CalendarList calendars = formatter.GetAvailableCalendars();
            Assert.Equal("Thai Buddhist calendar", calendars[0].DisplayName);
            Assert.Single(calendars);

            CultureList numberCultures = new NumericTypeFormatter().GetAvailableNumberCultures();
            Assert.Equal(new[] { "Hexadecimal", "Roman Numerals", "Scientific Notation" }, numberCultures.Skip(1).Take(3).Select(c => c.ToString()));
        }
    }
}
