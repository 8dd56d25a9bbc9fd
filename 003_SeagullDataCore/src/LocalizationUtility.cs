using System;
using Seagull.Framework.Properties;

namespace Seagull.Data.Core
{
    public static class LocalizationUtility
    {
        /// <summary>
        /// Shared by FieldName when generating and recognising placeholder column names, so
        /// renaming it changes which names are treated as localizable.
        /// </summary>
        public const string WildcardColumnNamePrefix = "__field__";
        private static string prefix
        {
            get
            {
                return Resources.AutoGenColumnNamePrefix;
            }
        }
        public static string LocalizedColumnNamePrefix
        {
            get
            {
                // The trailing space separates the localized prefix from the number that follows
                // it.
                return prefix + " ";
            }
        }

        public static string ConvertWildcardNamesToLocalized(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
            {
                // Blank input gives null here, whereas the Extract methods return an empty string.
                return null;
            }

            return input.Replace(WildcardColumnNamePrefix, LocalizedColumnNamePrefix);
        }

        public static string ExtractNumericSuffix(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
            {
                return "";
            }

            // An all-digit input such as "123" runs the loop to -1, so i becomes 0 and the whole
            // string is taken.
            int i = input.Length - 1;
            for (; i >= 0 && char.IsDigit(input[i]); i--)
            {
            }
            i++;
            //after the loop i is the index of the first digit of the trailing digits,
            //or input.Length when there are none (so "foo" yields the empty string)

            return input.Substring(i);
        }

        public static string ExtractLocalizedNamePrefix(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
            {
                return "";
            }

            int i = input.Length - 1;
            for (; i >= 0 && char.IsDigit(input[i]); i--)
            {
            }
            i++;
            //after the loop i is the index of the first digit of the trailing digits,
            //or input.Length when there are none (so "foo" yields "foo")

            return input.Substring(0, i);
        }


        /// <summary>
        /// Converts "~1" to "__field__1" for example
        /// </summary>
        public static string ConvertLocalizedColumnNameToWildcardName(string columnName)
        {
            if(string.IsNullOrWhiteSpace(columnName))
            {
                return null;
            }

            var suffix = ExtractNumericSuffix(columnName);
            if(string.IsNullOrWhiteSpace(suffix))
            {
                // Only trailing digits are checked, not the prefix, so any name ending in digits,
                // such as "Amount2", becomes "__field__2".
                return columnName;
            }

            return WildcardColumnNamePrefix + ExtractNumericSuffix(columnName);
        }
    }
}
