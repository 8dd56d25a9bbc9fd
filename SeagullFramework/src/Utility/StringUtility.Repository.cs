using System.Text.RegularExpressions;

namespace Seagull.Framework.Utility
{
    public static partial class StringUtility
    {
        /// <summary>
        /// Removes one pair of enclosing characters (e.g. quotes) around the trimmed text, if it has them.
        /// </summary>
        public static string RemoveEnclosingChars(string text, char enclosingChar)
        {
            if (text == null) return null;
            string trimmed = text.Trim();
            if (trimmed.Length >= 2 && trimmed[0] == enclosingChar && trimmed[trimmed.Length - 1] == enclosingChar)
                return trimmed.Substring(1, trimmed.Length - 2);
            return text;
        }

        /// <summary>
        /// Turns a file wildcard pattern (* and ?) into an anchored regular expression pattern.
        /// </summary>
        public static string WildcardToRegexPattern(this string wildcard)
        {
            return "^" + Regex.Escape(wildcard ?? string.Empty).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
        }
    }
}
