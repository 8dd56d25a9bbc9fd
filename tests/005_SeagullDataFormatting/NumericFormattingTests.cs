/*
 * Checks how the numeric formatter turns decimals into text under an en-US culture. It covers
 * fixed or limited decimal places, group separators, leading zeros, currency and percentage
 * patterns, and hexadecimal, Roman and scientific output chosen by a custom culture id. It also
 * covers fractions and the static parser that turns fraction text back into a decimal string. Each
 * test gets its formatter from one helper and then changes settings step by step between
 * assertions, so each expectation depends on the settings left by the lines above it.
 */
using System.Globalization;
using System.Threading;
using Seagull.Data.Formatting;
using Xunit;

namespace Seagull.Tests.DataFormatting
{
    public class NumericFormattingTests
    {
        private static NumericTypeFormatter Formatter(NumericType type)
        {
            // The thread culture is pinned as well as the settings culture, so neither culture the
            // formatter might read depends on the machine running the tests.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            NumericTypeFormatter formatter = new NumericTypeFormatter();
            formatter.Settings.Culture = new CultureInfo("en-US");
            formatter.Settings.InitializeType(type);
            return formatter;
        }

        [Fact]
        public void FormatsNumberCurrencyAndPercentageByPrecision()
        {
            NumericTypeFormatter number = Formatter(NumericType.Number);
            // With the default precision, two places pad the value, so 1234.5 prints as 1,234.50.
            number.Settings.DecimalPlaces = 2;
            Assert.Equal("1,234.50", number.Format(1234.5m));
            // LimitedTo makes DecimalPlaces a maximum and drops trailing zeros. 1234.5 keeps one
            // digit, and 12.001 rounds at two places to 12.00, which then loses its zeros and the
            // point.
            number.Settings.Precision = NumericPrecisionType.LimitedTo;
            Assert.Equal("1,234.5", number.Format(1234.5m));
            Assert.Equal("12", number.Format(12.001m));
            // With the leading zero off, 0.5 prints as .5, and with grouping off the comma in
            // 1,234.5 goes.
            number.Settings.LeadingZero = false;
            number.Settings.GroupSeparator = false;
            Assert.Equal(".5", number.Format(0.5m));
            Assert.Equal("1234.5", number.Format(1234.5m));
            // Unlimited ignores the two-place limit and keeps all eight digits of 3.14159265.
            number.Settings.Precision = NumericPrecisionType.Unlimited;
            Assert.Equal("3.14159265", number.Format(3.14159265m));

            NumericTypeFormatter currency = Formatter(NumericType.Currency);
            currency.Settings.DecimalPlaces = 2;
            // Pattern 0 puts the symbol right before the number.
            currency.Settings.PositivePattern = 0;
            Assert.Equal("$1,234.50", currency.FormatCurrency(1234.5m));

            NumericTypeFormatter percent = Formatter(NumericType.Percentage);
            percent.Settings.DecimalPlaces = 1;
            // The value is a ratio, so 0.25 shows as 25, and pattern 1 puts the percent sign
            // straight after the number.
            percent.Settings.PositivePattern = 1;
            Assert.Equal("25.0%", percent.FormatPercentage(0.25m));
            // LimitedTo drops the trailing .0, leaving 25%.
            percent.Settings.Precision = NumericPrecisionType.LimitedTo;
            Assert.Equal("25%", percent.FormatPercentage(0.25m));
        }

        [Fact]
        public void FormatsHexadecimalRomanAndScientificThroughTheirCultureIds()
        {
            NumericTypeFormatter formatter = Formatter(NumericType.Number);
            // A length of 4 pads 255 (FF) to 00FF, and the negative value comes back as four
            // asterisks, one per place of that length.
            formatter.Settings.HexLength = 4;
            formatter.Settings.CultureID = CustomCultureID.HexadecimalCultureID;
            Assert.Equal("00FF", formatter.Format(255m));
            Assert.Equal("****", formatter.Format(-1m));
            formatter.Settings.Lowercase = true;
            Assert.Equal("00ff", formatter.Format(255m));

            // Lowercase is still on from the hex step, so 1999, which is M CM XC IX, comes out in
            // lowercase.
            formatter.Settings.CultureID = CustomCultureID.RomanNumeralsCultureID;
            Assert.Equal("mcmxcix", formatter.Format(1999m));
            formatter.Settings.Lowercase = false;
            // 3944 is MMM CM XL IV.
            Assert.Equal("MMMCMXLIV", formatter.Format(3944m));
            // Zero is written N, and values the numerals do not cover, such as 4000 and -3, come
            // back as three asterisks.
            Assert.Equal("N", formatter.Format(0m));
            Assert.Equal("***", formatter.Format(4000m));
            Assert.Equal("***", formatter.Format(-3m));

            formatter.Settings.CultureID = CustomCultureID.ScientificCultureID;
            // The mantissa gets three places, so 12345 = 1.2345E+4 rounds to 1.235 with a
            // three-digit exponent.
            formatter.Settings.DecimalPlaces = 3;
            Assert.Equal("1.235E+004", formatter.Format(12345m));
            // LimitedTo trims the mantissa's trailing zeros: 1200 is 1.200E+003, shown as
            // 1.2E+003, and 1000 loses the point altogether.
            formatter.Settings.Precision = NumericPrecisionType.LimitedTo;
            Assert.Equal("1.2E+003", formatter.Format(1200m));
            Assert.Equal("1E+003", formatter.Format(1000m));
        }

        [Fact]
        public void FormatsFractionsByPrecisionAndParsesThemBack()
        {
            NumericTypeFormatter formatter = Formatter(NumericType.Fraction);
            // With the defaults for the fraction type, values round to the nearest fraction the
            // precision allows. 0.01 rounds down to 0, 2.99 carries into the whole number 3, and a
            // value with no whole part keeps the sign on the fraction, as in -1/2.
            Assert.Equal("1 3/4", formatter.FormatFraction(1.75m));
            Assert.Equal("-2 1/3", formatter.FormatFraction(-2.3333m));
            Assert.Equal("3", formatter.FormatFraction(3m));
            Assert.Equal("0", formatter.FormatFraction(0.01m));
            Assert.Equal("3", formatter.FormatFraction(2.99m));
            Assert.Equal("-1/2", formatter.FormatFraction(-0.5m));
            // Improper folds the whole part into the numerator, so 1 3/4 becomes (4 + 3)/4 = 7/4.
            formatter.Settings.ImproperFractionType = ImproperFractionType.Improper;
            Assert.Equal("7/4", formatter.FormatFraction(1.75m));
            // Quarters leaves the fraction unreduced, so 0.5 stays 2/4.
            formatter.Settings.FractionPrecision = FractionPrecisionType.Quarters;
            Assert.Equal("2/4", formatter.FormatFraction(0.5m));
            // ReducedSixteenths rounds and reduces: 0.19 × 16 = 3.04 gives 3/16, and 8/16 reduces
            // to 1/2, which the composite setting swaps for the single ½ character.
            formatter.Settings.FractionPrecision = FractionPrecisionType.ReducedSixteenths;
            formatter.Settings.SubstituteCompositeCharacters = true;
            Assert.Equal("½", formatter.FormatFraction(0.5m));
            Assert.Equal("3/16", formatter.FormatFraction(0.19m));
            formatter.Settings.FractionPrecision = FractionPrecisionType.TwoDigit;
            // 17/99 is 0.1717…, a two-digit denominator matching 0.1717.
            Assert.Equal("17/99", formatter.FormatFraction(0.1717m));

            // The parser returns a decimal string: the whole part plus the fraction, with the sign
            // applied to both, so -(2 + 1/2) = -2.5. A trailing character is ignored and a plain
            // decimal passes through. 7/0 comes back as 7, and a fraction missing its denominator
            // as 0.
            Assert.Equal("1.75", NumericTypeFormatter.ParseFraction("1 3/4"));
            Assert.Equal("-0.75", NumericTypeFormatter.ParseFraction("-3/4"));
            Assert.Equal("-2.5", NumericTypeFormatter.ParseFraction("-2 1/2_"));
            Assert.Equal("2.5", NumericTypeFormatter.ParseFraction("2.5"));
            Assert.Equal("7", NumericTypeFormatter.ParseFraction("7/0"));
            Assert.Equal("0", NumericTypeFormatter.ParseFraction("1 2/"));
        }
    }
}
