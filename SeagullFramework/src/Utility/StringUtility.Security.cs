namespace Seagull.Framework.Utility
{
    using System;

    public static partial class StringUtility
    {
        /// <summary>
        /// True when both strings are equal, compared in the invariant culture ignoring case.
        /// </summary>
        public static bool EqualInvariantCultureIgnoreCase(string a, string b)
        {
            return string.Equals(a, b, StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
