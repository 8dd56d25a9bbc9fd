using System;
using System.Globalization;
using System.Linq;
using Seagull.Data.Formatting;
using Xunit;

namespace Seagull.Tests.DataFormatting
{
    public class MaskAndSelectionTests
    {
        private static readonly CultureInfo _enUs = new CultureInfo("en-US");

        /// <summary>
        /// Settings are bound to en-US by LCID, and the pattern numbers follow .NET's
        /// NumberFormatInfo numbering: negative 0 is "(n)", 3 is "n-".
        /// </summary>
        private static NumericTypeFormatterSettings Settings(NumericType type, int negativePattern, int positivePattern)
        {
            NumericTypeFormatterSettings settings = new NumericTypeFormatterSettings();
            settings.Type = type;
            settings.CultureID = _enUs.LCID;
            settings.NegativePattern = negativePattern;
            settings.PositivePattern = positivePattern;
            return settings;
        }

        [Fact]
        public void CustomMasksFormatAsTheSettingsAsk()
        {
            NumericTypeFormatterSettings number = Settings(NumericType.Number, 0, 0);
            string mask = MaskHelper.GetCustomMask(number);
            Assert.Equal("1,234.50", 1234.5m.ToString(mask, _enUs));
            Assert.Equal("(0.25)", (-0.25m).ToString(mask, _enUs));
            // LimitedTo treats DecimalPlaces as a maximum, so 1234.50 loses its trailing zero.
            // LeadingZero off turns 0.25 into .25.
            number.Precision = NumericPrecisionType.LimitedTo;
            number.LeadingZero = false;
            number.GroupSeparator = false;
            number.NegativePattern = 3;
            mask = MaskHelper.GetCustomMask(number);
            Assert.Equal("1234.5", 1234.5m.ToString(mask, _enUs));
            Assert.Equal(".25-", (-0.25m).ToString(mask, _enUs));

            // Currency negative pattern 8 is "-n $" and positive pattern 3 is "n $".
            mask = MaskHelper.GetCustomMask(Settings(NumericType.Currency, 8, 3));
            Assert.Equal("12.00 $", 12m.ToString(mask, _enUs));
            Assert.Equal("-12.00 $", (-12m).ToString(mask, _enUs));

            NumericTypeFormatterSettings percent = Settings(NumericType.Percentage, 1, 0);
            percent.DecimalPlaces = 1;
            mask = MaskHelper.GetCustomMask(percent);
            Assert.Equal("25.0 %", 0.25m.ToString(mask, _enUs));
            Assert.Equal("-3.5%", (-0.035m).ToString(mask, _enUs));

            NumericTypeFormatterSettings fraction = Settings(NumericType.Fraction, 0, 0);
            // For fractions the mask is a regular expression, not a .NET format string. OneDigit
            // denominators reject 3/16.
            Assert.Matches("^" + MaskHelper.GetCustomMask(fraction) + "$", "-1 3/4");
            fraction.FractionPrecision = FractionPrecisionType.OneDigit;
            Assert.DoesNotMatch("^" + MaskHelper.GetCustomMask(fraction) + "$", "1 3/16");
            Assert.Equal("", MaskHelper.GetCustomMask(null));
        }

        /// <summary>
        /// ? becomes l and &amp; becomes C. Quoted text such as "cl$" becomes one escaped character
        /// each.
        /// </summary>
        [Theory]
        [InlineData("?99-&&", "l99-CC")]
        [InlineData("C\\?\"cl$\"", "c\\?\\c\\l\\$")]
        [InlineData("(999) 000", "(999) 000")]
        public void ConvertsMasksForTheDevExpressEditor(string mask, string expected)
        {
            Assert.Equal(expected, MaskHelper.ConvertToDevExpressMask(mask));
        }

        /// <summary>
        /// A simple mask becomes a class of its allowed characters, with [ and ] escaped. A C
        /// placeholder or an empty mask allows anything (".").
        /// </summary>
        [Theory]
        [InlineData("(999) 999-9999", "[0-9() -]")]
        [InlineData("LL\\-00", "[0-9a-zA-Z-]")]
        [InlineData("[aa]", "[0-9a-zA-Z\\[\\]]")]
        [InlineData("99C", ".")]
        [InlineData("", ".")]
        public void ConvertsSimpleMasksToRegularExpressions(string mask, string expected)
        {
            Assert.Equal(expected, MaskHelper.ConvertSimpleMaskToRegEx(mask));
            // Escaped characters, quoted text and separators are removed: L\L"x-"L-0 keeps L, L,
            // 0.
            Assert.Equal("LL0", MaskHelper.RemoveLiteralCharacters("L\\L\"x-\"L-0"));
        }

        [Fact]
        public void SelectedRecordsStringsRoundTrip()
        {
            // Rows are zero-based {index, copies} and the string is one-based. Indices 0–2 give
            // "1-3", index 4 with 2 copies gives "5(2)", and a run reaching record 10 of 10 ends
            // in "...".
            int[][] rows = { new[] { 0, 1 }, new[] { 1, 1 }, new[] { 2, 1 }, new[] { 4, 2 }, new[] { 8, 1 }, new[] { 9, 1 } };
            Assert.Equal("1-3,5(2),9...", SelectedRecordsParser.GetSelectedRecordsString(rows, 10, 1));
            Assert.Equal("4(3)", SelectedRecordsParser.GetSelectedRecordsString(new[] { new[] { 3, 3 } }, 10, 1));
            // Rows out of order produce an empty string.
            Assert.Equal("", SelectedRecordsParser.GetSelectedRecordsString(new[] { new[] { 5, 1 }, new[] { 2, 1 } }, 10, 1));

            // Parsing gives zero-based inclusive ranges, and "8..." runs to the last record, index
            // 9.
            var ranges = SelectedRecordsParser.GetSelectedRecordsArray("2-4,6(3),8...", 10, true, 1);
            Assert.Equal(new[] { "1-3x1", "5-5x3", "7-9x1" }, ranges.Select(r => r.StartIndex + "-" + r.EndIndex + "x" + r.Copies));
            // Overlapping ranges, copies when copies are disallowed, reversed ranges and 0 (below
            // the one-based start) each return null.
            Assert.Null(SelectedRecordsParser.GetSelectedRecordsArray("5-8,7-9", 10, true, 1));
            Assert.Null(SelectedRecordsParser.GetSelectedRecordsArray("6(3)", 10, false, 1));
            Assert.Null(SelectedRecordsParser.GetSelectedRecordsArray("4-2", 10, true, 1));
            Assert.Null(SelectedRecordsParser.GetSelectedRecordsArray("0", 10, true, 1));
            Assert.Single(SelectedRecordsParser.GetSelectedRecordsArray("1...", 10, true, 1));

            // Unparseable or out-of-range items (x, 12 of 10) are dropped and "(1)" is removed as
            // redundant. Null comes back when no item survives.
            Assert.Equal("3-5(2),7...", SelectedRecordsParser.ValidateSelectedRecordsString("3-5(2),x,12,7...", 10, 1));
            Assert.Equal("2,4-6", SelectedRecordsParser.ValidateSelectedRecordsString("2,4-6(1)", 10, 1));
            Assert.Null(SelectedRecordsParser.ValidateSelectedRecordsString("11,3-2", 10, 1));
            // Only the first record of the first item is kept; a reversed range falls back to "1".
            Assert.Equal("4", SelectedRecordsParser.ConvertToSingleSelection("4-6,8", 10));
            Assert.Equal("1", SelectedRecordsParser.ConvertToSingleSelection("9-2", 10));
        }

        [Fact]
        public void DateOffsetsMoveByTheirUnits()
        {
            DateTime start = new DateTime(2008, 1, 31, 12, 0, 0);
            // Adding a month clamps Jan 31 to Feb 29 in leap year 2008; 12:00 plus 13 hours rolls
            // into the next day.
            Assert.Equal(new DateTime(2008, 2, 29, 12, 0, 0), start + new DateTimeDelta(1, DateTimeDeltaUnits.Months));
            Assert.Equal(new DateTime(2008, 1, 17, 12, 0, 0), start - new DateTimeDelta(2, DateTimeDeltaUnits.Weeks));
            Assert.Equal(new DateTime(2007, 1, 31, 12, 0, 0), start + new DateTimeDelta(-1, DateTimeDeltaUnits.Years));
            Assert.Equal(new DateTime(2008, 1, 31, 11, 59, 30), start - new DateTimeDelta(30, DateTimeDeltaUnits.Seconds));
            Assert.Equal(new DateTime(2008, 2, 1, 1, 0, 0), start + new DateTimeDelta(13, DateTimeDeltaUnits.Hours));
        }
    }
}
