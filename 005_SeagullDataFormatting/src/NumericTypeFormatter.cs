/*
 * Turns decimal values into display text according to a mutable settings object. It handles
 * culture-formatted numbers, currency and percentages, plus hexadecimal, Roman numeral, scientific
 * and fractional forms, and separately parses typed fraction text back into a decimal string. The
 * culture-based paths build a standard .NET format string first, then post-process it in a fixed
 * order: strip trailing zeroes, strip a lone leading zero, then swap in native digits. Format
 * picks the special forms by comparing Settings.CultureID with three negative ids that
 * GetAvailableNumberCultures also puts into the culture list. Settings is read on every call, so
 * changing it affects later results; ParseFraction is static and ignores it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;

namespace Seagull.Data.Formatting
{
    public class NumericTypeFormatter
    {
        #region public properties

        /// <summary>
        /// Starts as a default settings instance; the setter stores whatever it is given, and every
        /// Format method reads Settings at call time rather than caching its values.
        /// </summary>
        private NumericTypeFormatterSettings _settings = new NumericTypeFormatterSettings();
        public NumericTypeFormatterSettings Settings
        {
            get { return _settings; }
            set { _settings = value; }
        }

        #endregion

        #region special culture ids

        /// <summary>
        /// Negative values keep these apart from the positive identifiers of real cultures; Format
        /// switches on them and GetAvailableNumberCultures puts them into the list.
        /// </summary>
        private const int HexadecimalCultureID = -5;
        private const int RomanNumeralsCultureID = -6;
        private const int ScientificNotationCultureID = -7;

        #endregion

        #region public methods

        /// <summary>
        /// Lists the installed specific cultures except user-defined custom ones, sorted, with the
        /// current culture placed first.
        /// </summary>
        public CultureList GetAvailableCultures()
        {
            CultureList availableCultures = new CultureList();
            CultureInfo[] specificCultures = CultureInfo.GetCultures(CultureTypes.SpecificCultures);
            foreach (CultureInfo culture in specificCultures)
            {
                if (!culture.CultureTypes.HasFlag(CultureTypes.UserCustomCulture))
                {
                    availableCultures.Add(new CultureListItem(culture));
                }
            }
            availableCultures.Sort();
            // The current culture is inserted after sorting so that it stays at the top; it can
            // also appear a second time at its sorted position.
            availableCultures.Insert(0, new CultureListItem(CultureInfo.CurrentCulture));
            return availableCultures;
        }

        public CultureList GetAvailableNumberCultures()
        {
            CultureList availableCultures = GetAvailableCultures();
            // The three special forms go at indexes 1 to 3, directly after the current culture and
            // ahead of all real cultures; each is built on the current culture.
            availableCultures.Insert(1, new CustomCultureListItem(Properties.Resources.IdsHexadecimalSpecial, HexadecimalCultureID, CultureInfo.CurrentCulture));
            availableCultures.Insert(2, new CustomCultureListItem(Properties.Resources.IdsRomanNumeralsSpecial, RomanNumeralsCultureID, CultureInfo.CurrentCulture));
            availableCultures.Insert(3, new CustomCultureListItem(Properties.Resources.IdsScientificNotationSpecial, ScientificNotationCultureID, CultureInfo.CurrentCulture));
            return availableCultures;
        }

        /// <summary>
        /// Uses the NumberFormatInfo held by Settings; the overload below lets callers supply
        /// another one.
        /// </summary>
        public string Format(decimal number)
        {
            return Format(number, Settings.NumberFormatInfo);
        }

        public string Format(decimal number, NumberFormatInfo formatInfo)
        {
            // The special ids return early, so they ignore formatInfo and skip the zero-stripping
            // and native-digit steps of the default branch, applying only their own Settings.
            switch (Settings.CultureID)
            {
                case HexadecimalCultureID:

                    return FormatHexadecimal(number);
                case RomanNumeralsCultureID:
                    return FormatRomanNumerals(number);
                case ScientificNotationCultureID:
                    return FormatScientificNotation(number);
                default:
                    // "N" takes its digit count from formatInfo.NumberDecimalDigits; Unlimited
                    // asks for 30 places so that nothing is lost before stripping.
                    string formatString = "N";
                    if (Settings.Precision == NumericPrecisionType.Unlimited)
                    {
                        formatString = "N30";
                    }
                    string result = number.ToString(formatString, formatInfo);
                    // Example with en-US separators, Precision not FixedAt and LeadingZero off:
                    // 0.50 formats as "0.50", trailing-zero stripping gives "0.5", and
                    // leading-zero stripping gives ".5". With FixedAt the places are kept exactly
                    // as formatted.
                    if (Settings.Precision != NumericPrecisionType.FixedAt)
                    {
                        result = StripTrailingZeroes(result, formatInfo.NumberDecimalSeparator);
                    }
                    if (!Settings.LeadingZero)
                    {
                        result = StripLeadingZero(result, formatInfo.NumberDecimalSeparator);
                    }
                    // Native digits are substituted last because both strip helpers look only for
                    // ASCII digits and would find nothing after substitution.
                    if (Settings.NativeDigits)
                    {
                        result = SubstituteNativeDigits(result, Settings.Culture.NumberFormat.NativeDigits);
                    }
                    return result;
            }
        }

        /// <summary>
        /// Shows the value as a hex integer padded to Settings.HexLength digits, or as HexLength
        /// asterisks when the value cannot be converted.
        /// </summary>
        public string FormatHexadecimal(decimal number)
        {
            string formatString;
            if (Settings.Lowercase)
            {
                formatString = "x";
            }
            else
            {
                formatString = "X";
            }
            // For example, Lowercase off and HexLength 4 give "X4", so 255 becomes "00FF"; a
            // number needing more digits than the length is shown in full.
            formatString += Settings.HexLength;

            string result;

            ulong value;
            try
            {
                // Convert.ToUInt64 rounds to the nearest integer, ties to even, and throws
                // OverflowException when the result is negative or above ulong.MaxValue, which
                // sends control to the asterisk mask.
                value = Convert.ToUInt64(number);
                result = value.ToString(formatString);
            }
            catch (Exception)
            {
                string starString = "";
                for (int i = 0; i < Settings.HexLength; i++)
                {
                    starString += "*";
                }
                result = starString;
            }
            return result;
        }

        /// <summary>
        /// Writes whole numbers from 1 to 3999 as Roman numerals; larger or negative values give
        /// "***", and zero gives the fixed text "N", which Lowercase leaves as it is.
        /// </summary>
        public string FormatRomanNumerals(decimal number)
        {
            try
            {
                // Convert.ToUInt32 rounds with ties to even, so 2.5 becomes II; negative values
                // throw and are caught below.
                uint value = Convert.ToUInt32(number);

                if (value > 3999)
                {
                    return "***";
                }
                else if (value == 0)
                {
                    return "N";
                }

                // create the list of numbers to use
                uint[] arabicNumbers = { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };

                // create a list of the Roman Numerals to be used in place of the above
                string[] romanNumerals = { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };

                StringBuilder romanNumber = new StringBuilder();

                // Greedy subtraction runs over the 13 value-symbol pairs, largest first: 1994
                // takes M (994 left), CM (94), XC (4) and IV, giving "MCMXCIV". The loop bound
                // must match the length of both arrays.
                for (int i = 0; i < 13; i++)
                {
                    while (value >= arabicNumbers[i])
                    {
                        value -= arabicNumbers[i];
                        romanNumber.Append(romanNumerals[i]);
                    }
                }

                // return the final result
                if (Settings.Lowercase)
                {
                    // Invariant lowercasing keeps the letters the same whatever the current
                    // culture's casing rules are.
                    return romanNumber.ToString().ToLowerInvariant();
                }
                else
                {
                    return romanNumber.ToString();
                }
            }
            catch
            {
                return "***";
            }
        }

        public string FormatScientificNotation(decimal number)
        {
            string formatString;
            if (Settings.Lowercase)
            {
                formatString = "e";
            }
            else
            {
                formatString = "E";
            }
            // Settings.DecimalPlaces sets the mantissa digits: under a culture using ".", "E3"
            // formats 12340 as "1.234E+004", and the exponent has at least three digits.
            formatString += Settings.DecimalPlaces;

            string result = number.ToString(formatString);

            if (Settings.Precision != NumericPrecisionType.FixedAt)
            {
                // Unless Precision is FixedAt, the text is split at the last E or e and only the
                // mantissa loses trailing zeroes, found by looking for "." as the separator:
                // "1.200E+004" becomes "1.2E+004" and "1.000E+004" becomes "1E+004".
                int exponentLocation = result.LastIndexOfAny("Ee".ToCharArray());
                string mantissa = result.Substring(0, exponentLocation);
                string exponent = result.Substring(exponentLocation);
                mantissa = StripTrailingZeroes(mantissa, ".");
                result = mantissa + exponent;
            }
            return result;
        }

        /// <summary>
        /// Approximates the value as a fraction whose denominator comes from
        /// Settings.FractionPrecision, optionally as a mixed number, and adds the sign back only
        /// when something nonzero is printed.
        /// </summary>
        public string FormatFraction(decimal number)
        {
            decimal integerPortion = 0;

            //Store and remove the sign
            bool isNegative = number < 0;
            if (isNegative)
            {
                number = -number;
            }

            //Extract the integer portion for mixed fractions
            if (Settings.ImproperFractionType == ImproperFractionType.Mixed)
            {
                // Mixed mode splits off the floor of the absolute value, leaving 0 <= number < 1.
                // Otherwise the whole value is approximated and comes out improper; for example,
                // 2.75 with Quarters gives "11/4".
                integerPortion = Math.Floor(number);
                number -= integerPortion;
            }

            decimal numerator = 0;
            int denominator = 0;
            // A candidate must be closer than 0.1 to be accepted at all; if none is, numerator
            // stays 0 and only the integer part, or "0", is shown.
            decimal bestError = 0.1M;

            List<int> divisorsToTry = new List<int>();
            // Candidates are listed in ascending order, so for an exact value the smallest
            // matching denominator wins: OneDigit turns 0.5 into 1/2. Fixed-denominator modes such
            // as Quarters offer one divisor and keep it unreduced (0.5 gives 2/4), while the
            // Reduced modes also offer the smaller powers of two (0.5 gives 1/2).
            switch (Settings.FractionPrecision)
            {
                case FractionPrecisionType.OneDigit:
                    for (int i = 1; i <= 9; i++)
                    {
                        divisorsToTry.Add(i);
                    }
                    break;
                case FractionPrecisionType.TwoDigit:
                    for (int i = 1; i <= 99; i++)
                    {
                        divisorsToTry.Add(i);
                    }
                    break;
                case FractionPrecisionType.ThreeDigit:
                    for (int i = 1; i <= 999; i++)
                    {
                        divisorsToTry.Add(i);
                    }
                    break;
                case FractionPrecisionType.Halves:
                    divisorsToTry.Add(2);
                    break;
                case FractionPrecisionType.Quarters:
                    divisorsToTry.Add(4);
                    break;
                case FractionPrecisionType.Eighths:
                    divisorsToTry.Add(8);
                    break;
                case FractionPrecisionType.Sixteenths:
                    divisorsToTry.Add(16);
                    break;
                case FractionPrecisionType.Tenths:
                    divisorsToTry.Add(10);
                    break;
                case FractionPrecisionType.Hundredths:
                    divisorsToTry.Add(100);
                    break;
                case FractionPrecisionType.ReducedQuarters:
                    divisorsToTry.Add(1);
                    divisorsToTry.Add(2);
                    divisorsToTry.Add(4);
                    break;
                case FractionPrecisionType.ReducedEighths:
                    divisorsToTry.Add(1);
                    divisorsToTry.Add(2);
                    divisorsToTry.Add(4);
                    divisorsToTry.Add(8);
                    break;
                case FractionPrecisionType.ReducedSixteenths:
                    divisorsToTry.Add(1);
                    divisorsToTry.Add(2);
                    divisorsToTry.Add(4);
                    divisorsToTry.Add(8);
                    divisorsToTry.Add(16);
                    break;
                default:
                    for (int i = 1; i <= 9; i++)
                    {
                        divisorsToTry.Add(i);
                    }
                    break;
            }
            foreach (int candidate in divisorsToTry)
            {
                // Adding 0.5 before Floor rounds halves up, since number is non-negative here.
                // Example with OneDigit and 0.3: divisor 3 gives 1/3 (error 0.0333), divisor 7
                // gives 2/7 (error 0.0143), and no later divisor does better, so the result is
                // "2/7".
                decimal candidateNumerator = Math.Floor(number * candidate + 0.5M);
                decimal candidateValue = candidateNumerator / candidate;

                decimal candidateError = Math.Abs(candidateValue - number);

                if (candidateError < bestError)
                {
                    numerator = candidateNumerator;
                    denominator = candidate;
                    bestError = candidateError;
                    // Ends the search once a candidate is within 0.0001, even if a later divisor
                    // would be closer.
                    if (candidateError < 0.0001M)
                    {
                        break;
                    }
                }
            }

            // Rounding can reach a whole unit: 0.97 in Mixed OneDigit is best matched by 1/1
            // (error 0.03), so the integer part becomes 1, the fraction is dropped, and the result
            // is "1".
            if (Settings.ImproperFractionType == ImproperFractionType.Mixed && numerator != 0 && numerator == denominator)
            {
                integerPortion += 1;
                numerator = 0;
            }

            string result = "";
            // In improper mode integerPortion stays 0, so whole values appear through the
            // numerator over 1: 2.0 gives "2".
            if (integerPortion != 0)
            {
                result += integerPortion.ToString();
            }

            if (numerator != 0)
            {
                if (!string.IsNullOrEmpty(result))
                {
                    result += " ";
                }
                string fractionString = numerator.ToString();
                if (denominator != 1)
                {
                    fractionString += "/" + denominator;
                }
                // Replacement applies only when the whole fraction text matches exactly, so "2
                // 3/4" becomes "2 ¾" but an unreduced "2/4" stays as it is.
                if (Settings.SubstituteCompositeCharacters)
                {
                    if (fractionString == "1/4")
                        fractionString = "¼";
                    if (fractionString == "1/2")
                        fractionString = "½";
                    if (fractionString == "3/4")
                        fractionString = "¾";
                    if (fractionString == "1/3")
                        fractionString = "⅓";
                    if (fractionString == "2/3")
                        fractionString = "⅔";
                    if (fractionString == "1/5")
                        fractionString = "⅕";
                    if (fractionString == "2/5")
                        fractionString = "⅖";
                    if (fractionString == "3/5")
                        fractionString = "⅗";
                    if (fractionString == "4/5")
                        fractionString = "⅘";
                    if (fractionString == "1/6")
                        fractionString = "⅙";
                    if (fractionString == "5/6")
                        fractionString = "⅚";
                    if (fractionString == "1/8")
                        fractionString = "⅛";
                    if (fractionString == "3/8")
                        fractionString = "⅜";
                    if (fractionString == "5/8")
                        fractionString = "⅝";
                    if (fractionString == "7/8")
                        fractionString = "⅞";
                }
                result += fractionString;
            }

            // The sign is added only when something nonzero is printed, so -0.01 with Halves gives
            // "0" rather than "-0".
            if (isNegative && (integerPortion != 0 || numerator != 0))
            {
                result = "-" + result;
            }

            if (Settings.NativeDigits)
            {
                result = SubstituteNativeDigits(result, Settings.Culture.NumberFormat.NativeDigits);
            }

            // If the result is blank - which can happen with e.g. uint values < 1, simply return the integer portion.
            if (string.IsNullOrEmpty(result))
            {
                // This fallback runs after native-digit substitution, so the "0" it returns keeps
                // ASCII digits.
                result = integerPortion.ToString();
            }

            return result;
        }

        public string FormatCurrency(decimal number)
        {
            return FormatCurrency(number, Settings.NumberFormatInfo);
        }

        /// <summary>
        /// Uses the same pipeline as the default branch of Format but with the "C" pattern, so the
        /// currency digits, symbol and negative pattern come from formatInfo; stripping still looks
        /// for NumberDecimalSeparator. With en-US, 1.50 gives "$1.50" and then "$1.5".
        /// </summary>
        public string FormatCurrency(decimal number, NumberFormatInfo formatInfo)
        {
            string formatString = "C";
            if (Settings.Precision == NumericPrecisionType.Unlimited)
            {
                formatString = "C30";
            }
            string result = number.ToString(formatString, formatInfo);
            if (Settings.Precision != NumericPrecisionType.FixedAt)
            {
                result = StripTrailingZeroes(result, formatInfo.NumberDecimalSeparator);
            }
            if (!Settings.LeadingZero)
            {
                result = StripLeadingZero(result, formatInfo.NumberDecimalSeparator);
            }
            if (Settings.NativeDigits)
            {
                result = SubstituteNativeDigits(result, Settings.Culture.NumberFormat.NativeDigits);
            }
            return result;
        }

        public string FormatPercentage(decimal number)
        {
            return FormatPercentage(number, Settings.NumberFormatInfo);
        }

        /// <summary>
        /// "P" multiplies by 100 and uses the percent digit count: 0.125 formats as 12.50 with the
        /// percent symbol, and stripping leaves 12.5.
        /// </summary>
        public string FormatPercentage(decimal number, NumberFormatInfo formatInfo)
        {
            string formatString = "P";
            if (Settings.Precision == NumericPrecisionType.Unlimited)
            {
                formatString = "P30";
            }
            string result = number.ToString(formatString, formatInfo);
            if (Settings.Precision != NumericPrecisionType.FixedAt)
            {
                result = StripTrailingZeroes(result, formatInfo.NumberDecimalSeparator);
            }
            if (!Settings.LeadingZero)
            {
                result = StripLeadingZero(result, formatInfo.NumberDecimalSeparator);
            }
            if (Settings.NativeDigits)
            {
                result = SubstituteNativeDigits(result, Settings.Culture.NumberFormat.NativeDigits);
            }
            return result;
        }



        /// <summary>
        /// Rewrites typed fractions as decimal text in the current culture; with en-US, "3/4"
        /// returns "0.75" and "-1 3/4" returns "-1.75". Input that holds the current decimal
        /// separator, or has neither a space nor a slash, comes back unchanged. A space ends the
        /// integer part, a slash ends a numerator, and an underscore ends scanning.
        /// </summary>
        public static string ParseFraction(string valueStr)
        {
            // Only proceed if there isn't a decimal separator present... this might actually be a fraction.
            if (valueStr.Contains(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator))
            {
                return valueStr;
            }

            // This is where we store any fraction part that we find in the value.
            bool hasFractionElement = false;
            string integerPart = string.Empty;
            string numeratorPart = string.Empty;
            string denominatorPart = string.Empty;

            // If the value contains a fraction then the negative sign appears at the start.  We need to
            // record it to negate the value later.
            bool negateAtEnd = false;

            // Use a string builder to build up our value...
            StringBuilder elementValue = new StringBuilder();

            // Parse the passed in value char by char and build up our integer, numerator and denominator
            // values.
            for (int index = 0; index < valueStr.Length; index++)
            {
                char c = valueStr[index];
                if (c == '-')
                {
                    // A minus sign anywhere, not only at the start, marks the whole result
                    // negative and is left out of the digits.
                    negateAtEnd = true;
                }
                else if (c == ' ')
                {
                    // A space indicates that the preceeding characters are an integer part which needs
                    // to be remembered...
                    if (string.IsNullOrEmpty(integerPart))
                    {
                        integerPart = elementValue.ToString();
                        elementValue = new StringBuilder();
                    }
                }
                else if (c == '/')
                {
                    // A slash can mean two things.  Without a preceeding integer part the preceeding characters
                    // are the numerator of a simple fraction; otherwise they are the numerator of a mixed fraction.
                    if (string.IsNullOrEmpty(integerPart))
                    {
                        // For a simple fraction the numerator is held in integerPart;
                        // hasFractionElement tells the later code to read integerPart and
                        // numeratorPart as numerator and denominator.
                        hasFractionElement = true;
                        integerPart = elementValue.ToString();
                    }
                    else
                    {
                        numeratorPart = elementValue.ToString();
                    }

                    elementValue = new StringBuilder();
                }
                else if (c == '_')
                {
                    // An underscore means we've reached the end of the data we're interested in.
                    break;
                }
                else
                {
                    // Just add the character on to our value
                    elementValue.Append(c);
                }
            }

            if (string.IsNullOrEmpty(integerPart))
            {
                // If we don't have a non-decimal value then there can't be a fraction part so we bail out - it might actually
                // be a decimal number.
                return valueStr;
            }
            else
            {
                // Whatever follows the last separator fills the next empty slot: the denominator
                // of a simple fraction lands in numeratorPart, and that of a mixed fraction in
                // denominatorPart.
                if (string.IsNullOrEmpty(numeratorPart))
                {
                    // We only have one more value so we record it in the second slot...
                    numeratorPart = elementValue.ToString();
                }
                else
                {
                    // We have a numerator and a denominator.
                    denominatorPart = elementValue.ToString();
                }
            }

            if (hasFractionElement)
            {
                // We've only found a value and a denominator - this is a simple fraction.
                if (string.IsNullOrEmpty(integerPart))
                {
                    return "0";
                }
                else if (string.IsNullOrEmpty(numeratorPart))
                {
                    // A trailing slash with nothing after it, as in "3/", returns the numerator
                    // text.
                    return integerPart.Trim();
                }

                // Having reached this point its now safe to convert the values we've found to integers.
                decimal numeratorVal = decimal.Parse(integerPart.Trim());
                // decimal.Parse uses the current culture and throws FormatException for text such
                // as "a/4"; a zero denominator yields the numerator alone, so "3/0" returns "3".
                decimal denominatorVal = decimal.Parse(numeratorPart.Trim());
                decimal value = denominatorVal != 0 ? numeratorVal / denominatorVal : numeratorVal;
                if(negateAtEnd)
                {
                    value = -value;
                }
                return value.ToString();
            }
            else
            {
                // We've found a value, numerator and denominator - this is a mixed fraction
                if (string.IsNullOrEmpty(integerPart))
                {
                    return "0";
                }
                else if (string.IsNullOrEmpty(numeratorPart))
                {
                    // Text such as "5 ", with nothing after the space, returns the integer text
                    // alone.
                    return integerPart.Trim();
                }
                else if (string.IsNullOrEmpty(denominatorPart))
                {
                    return "0";
                }

                // Having reached this point its now safe to convert the values we've found to integers.
                decimal integerPortion = decimal.Parse(integerPart.Trim());
                decimal numeratorPortion = decimal.Parse(numeratorPart.Trim());
                decimal denomitorPortion = decimal.Parse(denominatorPart.Trim());

                // Trace for "-1 3/4": the space stores "1", the slash stores "3", and "4" becomes
                // the denominator, giving 1 + 0.75 = 1.75, which is negated to -1.75.
                decimal value = denomitorPortion != 0 ? integerPortion + (numeratorPortion / denomitorPortion) : integerPortion;

                if (negateAtEnd)
                {
                    value = -value;
                }
                return value.ToString();
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// Removes the zero before the decimal separator only when no other digit comes before it:
        /// "0.5" becomes ".5" and "-0.5" becomes "-.5", while "10.5" is left alone because the
        /// search back from index 0 finds the 1.
        /// </summary>
        private string StripLeadingZero(string text, string decimalSeparator)
        {
            int decimalLocation = text.LastIndexOf(decimalSeparator);
            if (decimalLocation > 0 && text[decimalLocation - 1] == '0')
            {
                bool remove = false;
                if (decimalLocation > 1)
                {
                    if (text.LastIndexOfAny(_digitArray, decimalLocation - 2) < 0)
                    {
                        // No other numbers, remove 0
                        remove = true;
                    }
                }
                else
                {
                    // No other numbers, remove 0
                    remove = true;
                }

                if (remove)
                {
                    text = text.Remove(decimalLocation - 1, 1);
                }
            }
            return text;
        }

        /// <summary>
        /// Deletes '0' digits from the end while they lie after the separator, skipping non-digits
        /// such as a trailing currency or percent symbol, then drops the separator if no digit
        /// remains after it: "12.000" becomes "12" and "$1.50" becomes "$1.5". Text without the
        /// separator comes back unchanged.
        /// </summary>
        private string StripTrailingZeroes(string text, string decimalSeparator)
        {
            int decimalLocation = text.LastIndexOf(decimalSeparator);
            if (decimalLocation >= 0)
            {
                int lastNumber = text.LastIndexOfAny(_digitArray);
                while (lastNumber > decimalLocation)
                {
                    if (text[lastNumber] != '0')
                    {
                        break;
                    }
                    text = text.Remove(lastNumber, 1);
                    lastNumber = text.LastIndexOfAny(_digitArray);
                }
                if (lastNumber >= 0 && lastNumber < decimalLocation)
                {
                    text = text.Remove(decimalLocation, 1);
                }
            }
            return text;
        }

        /// <summary>
        /// Holds ASCII digits only; the strip helpers use it to find digits while stepping over
        /// group separators, signs and symbols.
        /// </summary>
        private readonly char[] _digitArray = "0123456789".ToCharArray();

        /// <summary>
        /// Maps each ASCII digit c to nativeDigits[c - '0'] and copies every other character;
        /// nativeDigits needs at least ten entries, as NumberFormatInfo.NativeDigits has.
        /// </summary>
        private string SubstituteNativeDigits(string text, string[] nativeDigits)
        {
            StringBuilder newString = new StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                int digit = text[i] - '0';
                if (digit >= 0 && digit <= 9)
                {
                    newString.Append(nativeDigits[digit]);
                }
                else
                {
                    newString.Append(text[i]);
                }
            }
            return newString.ToString();
        }
        #endregion
    }
}
