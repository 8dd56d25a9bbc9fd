/*
 * Turns mask text and numeric formatter settings into mask strings, regex patterns and .NET custom
 * numeric format strings, without keeping any state between calls. The single-pass character
 * helpers each return a new string. ConvertToDevExpressMask chains them in a fixed order to remap
 * the legacy mask alphabet. RemoveLiteralCharacters strips literals so only placeholder characters
 * are left to count. ConvertSimpleMaskToRegEx reduces a mask to one regex character class.
 * GetCustomMask dispatches on the settings' Type to builders that produce a positive section and a
 * negative section joined by ';', or, for fractions, a regular expression.
 */
using System;
using System.Text;
using System.Globalization;

namespace Seagull.Data.Formatting
{
    /// <summary>
    /// A helper class to handle masking for display.
    /// </summary>
    public static class MaskHelper
    {
        /// <summary>
        /// A helper method to change the mask.  It is 
        ///ide because there are legacy masks that used
        /// special characters(?,&,,). When /$/,/. is introduced, 
        /// the escape characters for them are the same 
        /// as the masking character for string format.
        /// This helper method is used to modify the mask to 
        /// avoid the confusion.
        /// </summary>
        /// <param name="mask"></param>
        /// <param name="oldChar"></param>
        /// <param name="newChar"></param>
        /// <returns></returns>
        public static string ReplaceMaskCharacter(String mask,
                                                  char oldChar,
                                                  char newChar)
        {
            // Builds the result in one pass. A character equal to oldChar is swapped for newChar
            // unless the input character just before it is a backslash, so escaped occurrences
            // survive. Example: mask "?\?" with '?' to 'l' gives "l\?".
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < mask.Length; i++)
            {
                if (mask[i] == oldChar && (i == 0 || mask[i - 1] != '\\'))
                {
                    builder.Append(newChar);
                }
                else
                {
                    builder.Append(mask[i]);
                }
            }
            // The builder is empty only when the mask is empty, and in that case the input string
            // itself is returned.
            if (builder.Length > 0)
            {
                return builder.ToString();
            }

            return mask;
        }

        /// <summary>
        /// Escape a masking character in mask pattern.
        /// </summary>
        /// <param name="mask"></param>
        /// <returns></returns>
        public static string EscapeMaskCharacter(String mask,
                                                 char character)
        {
            // Inserts a backslash before each occurrence of the character that is not already
            // preceded by one, and copies every input character. Running it twice therefore does
            // not double-escape. Example: "abc" with 'c' gives "ab\c", and "ab\c" stays "ab\c".
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < mask.Length; i++)
            {
                if (mask[i] == character)
                {
                    // The first character has no predecessor, so it is always escaped when it
                    // matches.
                    if (i == 0)
                    {
                        builder.Append('\\');
                    }
                    else if (mask[i - 1] != '\\')
                    {
                        builder.Append('\\');
                    }
                }
                builder.Append(mask[i]);
            }
            if (builder.Length > 0)
            {
                return builder.ToString();
            }

            return mask;
        }

        /// <summary>
        /// Mask pattern in a quote means to take a character literally, and to prepend each with backslashes in the mask
        /// </summary>
        /// <param name="mask"></param>
        /// <returns></returns>
        public static string EscapeMaskBlock(String mask)
        {
            // Quote characters act as on/off toggles and are themselves dropped. Every character
            // between a pair is copied with a backslash in front, so later steps read it as a
            // literal. Example: A"-/"9 becomes A\-\/9. An unmatched quote escapes everything to
            // the end of the mask.
            StringBuilder builder = new StringBuilder();
            bool escape = false;
            for (int i = 0; i < mask.Length; i++)
            {
                if (mask[i] == '"')
                {
                    escape = !escape;
                }
                else if (escape) 
                {
                    builder.Append('\\');
                    builder.Append(mask[i]);
                }
                else
                {
                    builder.Append(mask[i]);
                }
            }
            if (builder.Length > 0)
            {
                return builder.ToString();
            }
            return mask;
        }

        /// <summary>
        /// Masking pattern might include literal characters. and we should remove then before 
        /// counting them for String Length 
        /// </summary>
        /// <param name="mask"></param>
        /// <returns></returns>
        public static string RemoveLiteralCharacters(String mask)
        {
            String result = mask;
            //search for "blah" strings
            String pattern = @"\\.";
            // Removes each backslash together with the character after it. This runs before the
            // quote pass so that an escaped quote cannot open a quoted block.
            result = System.Text.RegularExpressions.Regex.Replace(result, pattern, "");
            // The lazy match removes each quoted block, with its quotes, separately. For example,
            // "a"X"b" keeps X rather than losing everything between the outer quotes.
            pattern = "\".*?\"";
            result = System.Text.RegularExpressions.Regex.Replace(result, pattern, "");
            // Anything left that is not a placeholder character is a literal and is removed.
            // Example: "ID:"\-AA00 becomes "ID:"AA00 after the first pass, AA00 after the second,
            // and stays AA00 here.
            pattern = @"[^LlAaCc09#<>/:$]";
            result = System.Text.RegularExpressions.Regex.Replace(result, pattern, "");
            return result;
        }

        /// <summary>
        /// Since literal escaper in .net is '\',  '\' is also the 
        /// literal escaper in the devexpress. We need to preprocess
        /// the mask first.
        /// </summary>
        /// <param name="mask"></param>
        /// <returns></returns>
        public static string ConvertToDevExpressMask(String mask)
        {
            // Quoted blocks are escaped first. Existing c, l and $ are then escaped so they stay
            // literals once the remapping below gives c, l and C placeholder meanings. Doing these
            // escapes after the remapping would escape the new placeholders as well.
            String result = mask;
            //escape the Block
            result = EscapeMaskBlock(result);

            //escape 'c', 'l'
            result = EscapeMaskCharacter(result, 'c');
            result = EscapeMaskCharacter(result, 'l');
            //also escape '$' just in case in the future.
            result = EscapeMaskCharacter(result, '$');

            //now convert char
            result = ReplaceMaskCharacter(result, '?', 'l');
            // C becomes c before & becomes C, because in the other order every converted & would
            // then be turned into c. Example: "?&C" becomes "l&C", then "l&c", then "lCc".
            result = ReplaceMaskCharacter(result, 'C', 'c');
            result = ReplaceMaskCharacter(result, '&', 'C');
            return result;
        }

        /// <summary>
        /// Convert the simple mask like "AAA" to a RegEx that devexpress can handle.
        /// </summary>
        /// <param name="simpleMask"></param>
        /// <returns></returns>
        public static string ConvertSimpleMaskToRegEx(String simpleMask)
        {
            // A null or empty mask yields ".", which matches any single character except a
            // newline.
            if (String.IsNullOrEmpty(simpleMask))
            {
                return ".";
            }

            // The scan records which character groups the placeholders allow, plus a deduplicated
            // string of literal characters. The result describes the set of allowed characters
            // only, not their positions or count.
            String noiseCharacters = String.Empty;
            bool numeric = false;    //0,9,#,A,a
            bool alphabetic = false; //A,a,L,l
            bool symbol = false;     //#
            bool ignoreNext = false;

            for (int i = 0; i < simpleMask.Length; i++)
            {
                // The character after a backslash is always taken as a literal, whatever it is,
                // and is added to the literal set once.
                if (ignoreNext)
                {
                    if (noiseCharacters.IndexOf(simpleMask[i]) == -1)
                    {
                        noiseCharacters += simpleMask[i];
                    }
                    ignoreNext = false;
                    continue;
                }

                switch (simpleMask[i])
                {

                    case '9':
                    case '0':
                        numeric = true;
                        break;
                    case '#':
                        numeric = true;
                        symbol = true;
                        break;
                    case 'A':
                    case 'a':
                        numeric = true;
                        alphabetic = true;
                        break;
                    // Case-marking characters add nothing to the allowed set.
                    case '<':
                    case '>':
                        break;
                    case 'C':
                        //No support in devcexpress, return .
                        return ".";
                    case 'L':
                    case 'l':
                        alphabetic = true;
                        break;
                    // Lowercase c stops the scan with the same "." result as C.
                    case 'c':
                        return ".";
                    case '\\':
                        ignoreNext = true;
                        break;
                    // Any other character is a literal that can appear in the input, so it joins
                    // the literal set if it is not already there.
                    default:
                        if (noiseCharacters.IndexOf(simpleMask[i]) == -1)
                        {
                            noiseCharacters += simpleMask[i];
                        }
                        break;
                }
            }

            // Assembles one bracketed character class from the flags and literals. Example: "(999)
            // 999-9999" sets numeric and collects "(", ")", " " and "-", giving "[0-9() -]"; "LL"
            // gives "[a-zA-Z]".
            StringBuilder regEx = new StringBuilder();

            regEx.Append("[");
            if (numeric)
            {
                regEx.Append("0-9");
            }
            if (alphabetic)
            {
                regEx.Append("a-zA-Z");
            }
            if (symbol)
            {
                regEx.Append("-+");
            }
            if (!String.IsNullOrEmpty(noiseCharacters))
            {
                for (int i = 0; i < noiseCharacters.Length; i++)
                {
                    // Square brackets are escaped so a literal bracket cannot end or open the
                    // class. Other literals are appended as they are.
                    if (noiseCharacters[i] == '[' || noiseCharacters[i] == ']')
                    {
                        regEx.Append('\\');
                    }

                    regEx.Append(noiseCharacters[i]);
                }
            }

            regEx.Append("]");

            return regEx.ToString();
        }

        /// <summary>
        /// Used to generate the custom mask string for .net
        /// based on numeric type formatter settings.
        /// </summary>
        /// <param name="settings"></param>
        /// <returns></returns>
        public static String GetCustomMask(NumericTypeFormatterSettings settings)
        {
            // Null settings, or a Type with no case below, yield an empty string.
            if (settings != null)
            {
                switch (settings.Type)
                {
                    case NumericType.Number:
                        return GetCustomNumberMask(settings);
                    case NumericType.Currency:
                        return GetCustomCurrencyMask(settings);
                    case NumericType.Percentage:
                        return GetCustomPercentageMask(settings);
                    case NumericType.Fraction:
                        return GetCustomFractionMask(settings);
                }
            }

            return String.Empty;
        }

        /// <summary>
        /// Builds an integer part of digit placeholders and an optional decimal part.
        /// NegativePattern 0 to 4 also adds a negative section after ';'. Example: DecimalPlaces 2,
        /// FixedAt, GroupSeparator on, LeadingZero on and NegativePattern 1 give
        /// "##################,##0.00;-##################,##0.00".
        /// </summary>
        public static String GetCustomNumberMask(NumericTypeFormatterSettings settings)
        {
            String zeroPattern = String.Empty;//0 or #
            String decimalPattern = String.Empty;//decimal part
            String number = String.Empty;//the whole number string.

            //1. Decimal place
            int decimalCount = settings.DecimalPlaces;
            //When Precision is Unlimited, Pocket PC will add "#" count specific to the current decimal format
            //at runtime.
            //We just need to be consitant with onboard, so we use the number defined in the pocketpc code
            //C# will auto append "#" after the one we specified in the format string ( refer to .NET framework spec.)     
            if (decimalCount > 0)
            {
                // Zero or fewer DecimalPlaces leave the decimal part empty, so no decimal point is
                // added. FixedAt pads with 0, which always shows the digit, while LimitedTo pads
                // with #, which shows it only when it is significant. A precision with no case
                // also leaves it empty.
                switch (settings.Precision)
                {
                    case NumericPrecisionType.FixedAt:
                        for (int i = 0; i < decimalCount; i++)
                        {
                            decimalPattern += '0';
                        }
                        break;
                    case NumericPrecisionType.LimitedTo:
                        for (int i = 0; i < decimalCount; i++)
                        {
                            decimalPattern += '#';
                        }
                        break;
                    case NumericPrecisionType.Unlimited:
                        // Unlimited ignores DecimalPlaces and always uses twelve # characters.
                        decimalPattern += "############";
                        break;
                }
            }

            // In a .NET custom format, a ',' between digit placeholders turns on grouping for the
            // whole integer part, with group sizes taken from the culture, so its position here
            // does not set the group size.
            if (settings.GroupSeparator)
            {
                //We pad enough "#" left for group separators. 
                //We do not use "0' here since 0 will display extra zero in the mask.
                zeroPattern += "##################,###";
            }
            else
            {
                zeroPattern += "#####################";
            }

            // With only # placeholders, a value below 1 shows no integer digit. Making the last
            // one 0 forces a single 0, so 0.5 with two fixed places shows as 0.50 rather than .50.
            if (settings.LeadingZero)
            {
                //change last '#' to '0'
                zeroPattern = zeroPattern.Substring(0, zeroPattern.Length - 1) + '0';
            }

            number = zeroPattern;

            if (decimalPattern.Length > 0)
            {
                number += '.';
                number += decimalPattern;
            }

            // Keeps the unsigned number so the negative section can be built from it after ';' has
            // been appended.
            String numberWithNoSign = number;

            // Once a second section exists, .NET adds no minus sign of its own, so pattern 0 shows
            // (1.00) with no minus. A value outside 0 to 4 adds no section, and negatives then use
            // the positive section with a leading minus.
            switch (settings.NegativePattern)
            {
                case 0:
                    number += ';';
                    number += '(';
                    number += numberWithNoSign;
                    number += ')';
                    break;
                case 1:
                    number += ';';
                    number += '-';
                    number += numberWithNoSign;
                    break;
                case 2:
                    number += ';';
                    number += '-';//Platform sometimes has a space.
                    number += ' ';
                    number += numberWithNoSign;
                    break;
                case 3:
                    number += ';';
                    number += numberWithNoSign;
                    number += '-';
                    break;
                case 4:
                    number += ';';
                    number += numberWithNoSign;
                    number += ' ';
                    number += '-';
                    break;
            }

            return number;
        }

        public static String GetCustomCurrencyMask(NumericTypeFormatterSettings settings)
        {
            String zeroPattern = String.Empty;//0 or #
            String decimalPattern = String.Empty;//decimal part
            String currency = String.Empty;//the whole currency string.

            System.Globalization.CultureInfo cultureInfo;
            // A CultureID above zero selects that culture, while zero or below uses the current
            // culture. The culture only supplies the currency symbol here; the '.' and ',' in the
            // pattern are placeholders filled from the culture used at formatting time.
            if (settings.CultureID > 0)
            {
                cultureInfo = new System.Globalization.CultureInfo(settings.CultureID);
            }
            else
            {
                cultureInfo = System.Globalization.CultureInfo.CurrentCulture;
            }


            String currencySymbol = cultureInfo.NumberFormat.CurrencySymbol;
            //Since we support masking for $ and . since
            //they are not standard currency symbol.
            //The default symbols avaliable in .net is standard.
            //So we need to process each of those special characters
            //within the currencySymbol.
            currencySymbol = currencySymbol.Replace("$", "\\$");
            // Example: a symbol "$" becomes "\$", and any "." inside a symbol becomes "\.".
            currencySymbol = currencySymbol.Replace(".", "\\.");


            //1. Decimal place
            int decimalCount = settings.DecimalPlaces;
            if (decimalCount > 0)
            {
                // Currency always pads with 0, so the number of decimal places shown is fixed
                // whatever the Precision setting.
                for (int i = 0; i < decimalCount; i++)
                {
                    decimalPattern += '0';
                }
            }

            if (settings.GroupSeparator)
            {
                //We pad enough "#" left for group separators. 
                //We do not use "0' here since 0 will display extra zero in the mask.
                zeroPattern += "##################,###";
            }
            else
            {
                zeroPattern += "#####################";
            }

            if (settings.LeadingZero)
            {
                //change last '#' to '0'
                zeroPattern = zeroPattern.Substring(0, zeroPattern.Length - 1) + '0';
            }

            // This string carries no sign or symbol. The switches below wrap it once for positive
            // values and once for negative values.
            currency = zeroPattern;

            if (decimalPattern.Length > 0)
            {
                currency += '.';
                currency += decimalPattern;
            }

            String positiveCurrency = String.Empty;
            string negativeCurrency = String.Empty;


            int positivePattern = settings.PositivePattern;

            // PositivePattern 0 to 3 put the symbol before or after the number, with or without a
            // space. Any other value leaves the positive section empty, so the result starts with
            // ';'.
            switch (positivePattern)
            {
                    // $n
                case 0:
                    positiveCurrency += currencySymbol;
                    positiveCurrency += currency;
                    break;
                    // n$
                case 1:
                    positiveCurrency += currency;
                    positiveCurrency += currencySymbol;
                    break;
                    // $ n
                case 2:
                    positiveCurrency += currencySymbol;
                    positiveCurrency += ' ';
                    positiveCurrency += currency;
                    break;
                    // n $
                case 3:
                    positiveCurrency += currency;
                    positiveCurrency += ' ';
                    positiveCurrency += currencySymbol;
                    break;
            }

            int negativePattern = settings.NegativePattern;

            // NegativePattern 0 to 15 follow the layouts noted on each case, and a value outside
            // that range leaves the section empty. Example: symbol "$", DecimalPlaces 2, no
            // grouping, no leading zero, PositivePattern 0 and NegativePattern 1 give
            // "\$#####################.00;-\$#####################.00".
            switch (negativePattern)
            {
                    //($n)
                case 0:
                    negativeCurrency += '(';
                    negativeCurrency += currencySymbol;
                    negativeCurrency += currency;
                    negativeCurrency += ')';
                    break;
                    //-$n
                case 1:
                    negativeCurrency += '-';
                    negativeCurrency += currencySymbol;
                    negativeCurrency += currency;
                    break;
                    //$-n
                case 2:
                    negativeCurrency += currencySymbol;
                    negativeCurrency += '-';
                    negativeCurrency += currency;
                    break;
                    //$n-
                case 3:
                    negativeCurrency += currencySymbol;
                    negativeCurrency += currency;
                    negativeCurrency += '-';
                    break;
                    //(n$)
                case 4:
                    negativeCurrency += '(';
                    negativeCurrency += currency;
                    negativeCurrency += currencySymbol;
                    negativeCurrency += ')';
                    break;
                    //-n$
                case 5:
                    negativeCurrency += '-';
                    negativeCurrency += currency;
                    negativeCurrency += currencySymbol;
                    break;
                    //n-$
                case 6:
                    negativeCurrency += currency;
                    negativeCurrency += '-';
                    negativeCurrency += currencySymbol;
                    break;
                    //n$-
                case 7:
                    negativeCurrency += currency;
                    negativeCurrency += currencySymbol;
                    negativeCurrency += '-';
                    break;
                    //-n $
                case 8:
                    negativeCurrency += '-';
                    negativeCurrency += currency;
                    negativeCurrency += ' ';
                    negativeCurrency += currencySymbol;
                    break;
                    //-$ n
                case 9:
                    negativeCurrency += '-';
                    negativeCurrency += currencySymbol;
                    negativeCurrency += ' ';
                    negativeCurrency += currency;
                    break;
                    //n $-
                case 10:
                    negativeCurrency += currency;
                    negativeCurrency += ' ';
                    negativeCurrency += currencySymbol;
                    negativeCurrency += '-';
                    break;
                    //$ n-
                case 11:
                    negativeCurrency += currencySymbol;
                    negativeCurrency += ' ';
                    negativeCurrency += currency;
                    negativeCurrency += '-';
                    break;
                    //$ -n
                case 12:
                    negativeCurrency += currencySymbol;
                    negativeCurrency += ' ';
                    negativeCurrency += '-';// while platform sometimes has a space
                    negativeCurrency += currency;
                    break;
                    //n- $
                case 13:
                    negativeCurrency += currency;
                    negativeCurrency += "- ";
                    negativeCurrency += currencySymbol;
                    break;
                    //($ n)
                case 14:
                    negativeCurrency += '(';
                    negativeCurrency += currencySymbol;
                    negativeCurrency += ' ';//platform has no space.
                    negativeCurrency += currency;
                    negativeCurrency += ')';
                    break;
                    //(n $)
                case 15:
                    negativeCurrency += '(';
                    negativeCurrency += currency;
                    negativeCurrency += ' ';//platform has no space.
                    negativeCurrency += currencySymbol;
                    negativeCurrency += ')';
                    break;
            }

            // Both sections are always joined with ';', even when one of them is empty.
            String result = positiveCurrency;
            result += ';';
            result += negativeCurrency;

            return result;
        }

        public static String GetCustomPercentageMask(NumericTypeFormatterSettings settings)
        {
            String zeroPattern = String.Empty;//0 or #
            String decimalPattern = String.Empty;//decimal part
            String percent = String.Empty;//the whole number string.

            //1. Decimal place
            int decimalCount = settings.DecimalPlaces;
            if (decimalCount > 0)
            {
                // Unlike the number mask, only FixedAt pads with 0. LimitedTo and Unlimited both
                // pad with DecimalPlaces # characters, so Unlimited is capped at DecimalPlaces
                // here.
                char pat = (settings.Precision == NumericPrecisionType.FixedAt)
                          ? '0'
                          : '#';
                for (int i = 0; i < decimalCount; i++)
                {
                    decimalPattern += pat;
                }
            }

            if (settings.GroupSeparator)
            {
                //We pad enough "#" left for group separators. 
                //We do not use "0' here since 0 will display extra zero in the mask.
                zeroPattern += "##################,###";
            }
            else
            {
                zeroPattern += "#####################";
            }

            if (settings.LeadingZero)
            {
                //change last '#' to '0'
                zeroPattern = zeroPattern.Substring(0, zeroPattern.Length - 1) + '0';
            }

            percent = zeroPattern;

            if (decimalPattern.Length > 0)
            {
                percent += '.';
                percent += decimalPattern;
            }

            String positivePercent = String.Empty;
            string negativePercent = String.Empty;

            int positivePattern = settings.PositivePattern;

            // PositivePattern 0 to 3 put the percent sign before or after the number, with or
            // without a space. Other values leave the section empty.
            switch (positivePattern)
            {
                    // n %
                case 0: 
                    positivePercent += percent;
                    positivePercent += " %";
                    break;
                    // n%
                case 1: 
                    positivePercent += percent;
                    positivePercent += '%';
                    break;
                    // %n
                case 2: 
                    positivePercent += '%';
                    positivePercent += percent;
                    break;
                    // % n
                case 3:
                    positivePercent += '%';
                    positivePercent += ' ';
                    positivePercent += percent;
                    break;
            }

            int negativePattern = settings.NegativePattern;

            // NegativePattern 0 to 11 follow the layouts noted on each case. Example: no decimals,
            // no grouping, LeadingZero on, PositivePattern 1 and NegativePattern 1 give
            // "####################0%;-####################0%".
            switch (negativePattern)
            {
                    //-n %
                case 0: 
                    negativePercent += '-';
                    negativePercent += percent;
                    negativePercent += " %";
                    break;
                    //-n%
                case 1: 
                    negativePercent += '-';
                    negativePercent += percent;
                    negativePercent += '%';
                    break;
                    //-%n
                case 2:
                    negativePercent += "-%";
                    negativePercent += percent;
                    break;
                    // %-n
                case 3:
                    negativePercent += "%-";
                    negativePercent += percent;
                    break;
                    // %n-
                case 4:
                    negativePercent += '%';
                    negativePercent += percent;
                    negativePercent += '-';
                    break;
                    // n-%
                case 5:
                    negativePercent += percent;
                    negativePercent += "-%";
                    break;

                     // n%-
                case 6:
                    negativePercent += percent;
                    negativePercent += "%-";
                    break;
                     // -% n
                case 7:
                    negativePercent += "-% ";
                    negativePercent += percent;
                    break;
                    // n %-
                case 8:
                    negativePercent += percent;
                    negativePercent += " %-";
                    break;
                    // % n-
                case 9:
                    negativePercent += "% ";
                    negativePercent += percent;
                    negativePercent += '-';
                    break;
                    // % -n
                case 10:
                    negativePercent += "% -"; // platform has a space while it make no diff
                    negativePercent += percent;
                    break;
                    // n- %
                case 11:
                    negativePercent += percent;
                    negativePercent += "- %";
                    break;
            }

            // As with currency, the sections are joined with ';' even if one of them is empty.
            String result = positivePercent;
            result += ';';
            result += negativePercent;

            return result;
        }

        public static String GetCustomFractionMask(NumericTypeFormatterSettings settings)
        {
            String fraction = String.Empty;
            // Returns a regular expression rather than a format string. It matches an optional
            // minus and whole-number digits, followed by one of three things: a decimal part of up
            // to N digits, an optional space and a fraction whose denominator has up to N digits,
            // or a bare /denominator. With TwoDigit it accepts "-2.75", "3 1/16" and "5".
            switch (settings.FractionPrecision)
            {
                case FractionPrecisionType.OneDigit:
                    fraction = @"(-?\d{0,})((\.?\d{0,1})| ?(\d{1,}/\d{1,1})?|(/\d{1,1})?)";
                    break;
                case FractionPrecisionType.TwoDigit:
                // Any value other than OneDigit or ThreeDigit, including TwoDigit itself, gets the
                // two-digit denominator pattern.
                default:
                    fraction = @"(-?\d{0,})((\.?\d{0,2})| ?(\d{1,}/\d{1,2})?|(/\d{1,2})?)";
                    break;
                case FractionPrecisionType.ThreeDigit:
                    fraction = @"(-?\d{0,})((\.?\d{0,3})| ?(\d{1,}/\d{1,3})?|(/\d{1,3})?)";
                    break;
            }

            return fraction;
        }
    }
}
